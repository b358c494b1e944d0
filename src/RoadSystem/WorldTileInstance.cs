using System.Collections.Generic;
using UnityEngine;

namespace RoadSystem
{
    /// <summary>
    /// One placement of a WorldTile on the endless road: the bahn positions and the world pose its road
    /// takes, the road parts it gives Autobahn, and copies of its scenery clusters put into place as
    /// the road reaches them. The first tile of a road ends at bahn position 0, at the world origin
    /// heading along +z; each later one starts where the previous one ends.
    /// </summary>
    public class WorldTileInstance : IReusable
    {
        private WorldTile mTile;
        private float mStart;
        private float mEnd;
        private Vector3 mStartPos;
        private float mStartRot;
        private Vector3 mEndPos;
        private float mEndRot;
        private bool mWithScenery;
        private bool mFirst;
        private int mNextCluster;
        private GameObject mRoot;

        public WorldTile WorldTile
        {
            get { return mTile; }
        }

        internal float Start
        {
            get { return mStart; }
        }

        internal float End
        {
            get { return mEnd; }
        }

        internal bool IsFirst
        {
            get { return mFirst; }
        }

        /// <summary>
        /// Places the tile after prev, or as the first tile of a new road when prev is null. With
        /// withScenery false only the road is laid, and SpawnClusters places nothing.
        /// </summary>
        public void Create(WorldTile tile, WorldTileInstance prev, bool withScenery)
        {
            mTile = tile;
            mWithScenery = withScenery;
            mFirst = prev == null;
            mNextCluster = 0;

            Vector3 endLocalPos;
            float endLocalRot;
            GetEndPose(tile.tileInfo, out endLocalPos, out endLocalRot);

            float length = tile.tileInfo.roadLength;
            if (prev != null)
            {
                mStart = prev.mEnd;
                mStartPos = prev.mEndPos;
                mStartRot = prev.mEndRot;
            }
            else
            {
                // Solves start ∘ end-local = identity, so the road of the tile ends at the origin.
                mStart = -length;
                mStartRot = -endLocalRot;
                mStartPos = -(Quaternion.Euler(0.0f, mStartRot, 0.0f) * endLocalPos);
            }
            mEnd = mStart + length;
            mEndPos = mStartPos + Quaternion.Euler(0.0f, mStartRot, 0.0f) * endLocalPos;
            mEndRot = mStartRot + endLocalRot;

            WorldTilePool.ReleaseOldTiles(this);
        }

        /// <summary>
        /// Places every cluster from index firstCluster on whose stretch of road starts before
        /// upToBahnPos and that is not placed yet. Clusters before firstCluster are skipped for good,
        /// so the first tile, of which only the back end is laid, shows only its last cluster.
        /// </summary>
        public void SpawnClusters(float upToBahnPos, int firstCluster)
        {
            if (mNextCluster < firstCluster)
            {
                mNextCluster = firstCluster;
            }
            int n = mTile.numClusters;
            while (mNextCluster < n && mStart + (mEnd - mStart) * mNextCluster / n < upToBahnPos)
            {
                if (mWithScenery)
                {
                    SpawnCluster(mTile.clusters[mNextCluster]);
                }
                ++mNextCluster;
            }
        }

        /// <summary>
        /// Queues the straight parts at the back end of the tile, at least length metres of them when
        /// the tile has that much straight road before its end, and gives the world pose where the
        /// first of them starts. Returns their length, which ends at the tile's end.
        /// </summary>
        public int GetStraightPartsFromBack(LinkedList<AutobahnPartSpawnInfo> parts, int length, out Vector3 pos, out float rot)
        {
            List<RoadPartInfo> info = mTile.tileInfo.roadPartInfo;
            int first = info.Count;
            float taken = 0.0f;
            while (first > 0 && taken < length && !info[first - 1].curved)
            {
                --first;
                taken += info[first].length;
            }
            for (int i = first; i < info.Count; ++i)
            {
                parts.AddLast(new AutobahnPartSpawnInfo(info[i]));
            }
            pos = mEndPos - Quaternion.Euler(0.0f, mEndRot, 0.0f) * new Vector3(0.0f, 0.0f, taken);
            rot = mEndRot;
            return (int)taken;
        }

        /// <summary>
        /// Queues all road parts of the tile, in road order.
        /// </summary>
        public void GetParts(LinkedList<AutobahnPartSpawnInfo> parts)
        {
            List<RoadPartInfo> info = mTile.tileInfo.roadPartInfo;
            for (int i = 0; i < info.Count; ++i)
            {
                parts.AddLast(new AutobahnPartSpawnInfo(info[i]));
            }
        }

        /// <summary>
        /// Destroys the placed scenery; the instance goes back to WorldTilePool.
        /// </summary>
        public void Reset()
        {
            if (mRoot != null)
            {
                UnityEngine.Object.Destroy(mRoot);
            }
            mRoot = null;
            mTile = null;
            mNextCluster = 0;
        }

        /// <summary>
        /// The pose at the end of the road, in the tile's own space, walked with the same arc
        /// geometry as Autobahn.AppendPart and AppendCurve.
        /// </summary>
        private static void GetEndPose(TileInfo tileInfo, out Vector3 pos, out float rot)
        {
            pos = Vector3.zero;
            rot = 0.0f;
            List<RoadPartInfo> info = tileInfo.roadPartInfo;
            for (int i = 0; i < info.Count; ++i)
            {
                RoadPartInfo part = info[i];
                Quaternion or = Quaternion.Euler(0.0f, rot, 0.0f);
                if (part.curved)
                {
                    float radius = 0.63661975f / part.curveDegree * 90.0f * part.length;
                    float angle = part.curveDegree * Mathf.Deg2Rad;
                    pos += or * new Vector3((1.0f - Mathf.Cos(angle)) * radius, 0.0f, Mathf.Sin(angle) * radius);
                    rot += part.curveDegree;
                }
                else
                {
                    pos += or * new Vector3(0.0f, 0.0f, part.length);
                }
            }
        }

        private void SpawnCluster(Transform template)
        {
            if (template == null)
            {
                return;
            }
            if (mRoot == null)
            {
                mRoot = new GameObject(mTile.name);
                mRoot.transform.position = mStartPos;
                mRoot.transform.rotation = Quaternion.Euler(0.0f, mStartRot, 0.0f);
            }
            // The copy keeps the template's pose relative to the tile, now relative to this placement.
            Transform tileTransform = mTile.transform;
            Vector3 localPos = tileTransform.InverseTransformPoint(template.position);
            Quaternion localRot = Quaternion.Inverse(tileTransform.rotation) * template.rotation;

            Transform cluster = UnityEngine.Object.Instantiate(template);
            cluster.SetParent(mRoot.transform, false);
            cluster.localPosition = localPos;
            cluster.localRotation = localRot;
            cluster.localScale = template.localScale;
            cluster.gameObject.SetActive(true);
        }
    }
}
