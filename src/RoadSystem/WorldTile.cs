using UnityEngine;

namespace RoadSystem
{
    /// <summary>
    /// Root object of a world tile in the static world-tile scene: a stretch of road (tileInfo), which
    /// starts at this object's origin heading along +z, and the scenery beside it, split into
    /// clusters in road order. Cluster i stands beside the i-th of numClusters equal stretches of the
    /// road. The objects here are only templates that WorldTileInstance copies into place, so they are
    /// hidden.
    /// </summary>
    public class WorldTile : MonoBehaviour
    {
        public TileInfo tileInfo = new TileInfo();
        public Transform[] clusters = new Transform[0];

        public int numClusters
        {
            get { return clusters.Length; }
        }

        void Awake()
        {
            for (int i = 0; i < clusters.Length; ++i)
            {
                if (clusters[i] != null)
                {
                    clusters[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
