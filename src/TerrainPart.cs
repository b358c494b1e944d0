/*
 * Streams an endless terrain by keeping two copies of the same tile, a current one and a next one
 * placed one finalTransform step further, and moving each terrain and tree part between them.
 * Start skins the terrain, hides the templates, reparents every part under a root named Root.0,
 * computes per-part centers for both tiles and then runs CullTerrain every half second for as long
 * as the component lives. CullTerrain shows each part on whichever copy is nearer the camera and
 * lets the nearest terrain part receive shadows. Once no part is nearer its current copy, the next
 * tile becomes current and a new next root is built. Each tile index gets a cached random seed
 * that VariantPart components use to choose their look.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TerrainPart : MonoBehaviour
{
    public static readonly string RootTag = "TerrainRoot";
    private static readonly float cullingInterval = 0.5f;

    public GameObject parts;

    public Transform finalTransform;
    /// <summary>
    /// Parts are split by index: the first mTerrainPartCount entries of mParts are terrain children
    /// and the rest are tree children, so only the terrain entries compete for shadow receiving.
    /// </summary>
    private Matrix4x4 mPartTransform;

    public Transform trees;
    public Transform terrain;
    public bool disableTrees;

    public float cullingDistance = 300;
    public float shadowDistance = 150;

    public Vector3 centerOffset = Vector3.zero;

    public List<float> groupFactors = new List<float>();
    private Transform mCurTransform;
    private Transform mNextTransform;
    /// <summary>
    /// Roots the parts have moved away from; each one is destroyed once it has no children left.
    /// </summary>
    private LinkedList<Transform> mPastTransforms = new LinkedList<Transform>();
    private int mTerrainPartCount;
    private int mTransformId;
    private Transform[] mParts;
    /// <summary>
    /// World-space centers of each part on the current and next tile, with indices matching mParts;
    /// CullTerrain swaps the two arrays when the tiles advance.
    /// </summary>
    private Vector3[] mCurCenter;
    private Vector3[] mNextCenter;
    private Renderer mClosestPart;
    private static System.Random msSeedGenerator = new System.Random();
    /// <summary>
    /// Seed per tile index, filled lazily so that asking again for the same tile gives the same
    /// seed.
    /// </summary>
    private List<int> mSeeds = new List<int>();
    private int mCurSeed;
    private int mNextSeed;

    /// <summary>
    /// Starts from a random int and then forces bit i on with probability groupFactors[i],
    /// otherwise off. For example, groupFactors [0.3] sets bit 0 in about 30% of seeds and leaves
    /// the higher bits random.
    /// </summary>
    private int RandomSeed()
    {
        int seed = msSeedGenerator.Next();
        for (int i = 0; i < groupFactors.Count; ++i)
        {
            if (groupFactors[i] > UnityEngine.Random.value)
            {
                seed |= 1 << i;
            }
            else
            {
                seed &= ~(1 << i);
            }
        }
        return seed;
    }

    /// <summary>
    /// Negative indices yield 0. Otherwise the list grows up to n, so GetSeed(3) on an empty list
    /// generates and keeps four seeds.
    /// </summary>
    public int GetSeed(int n)
    {
        if (n < 0)
        {
            return 0;
        }

        while (mSeeds.Count <= n)
        {
            mSeeds.Add(RandomSeed());
        }
        return mSeeds[n];
    }

    private IEnumerator Start()
    {
        TerrainSkinner skinner = terrain.GetComponent<TerrainSkinner>();
        if (skinner != null)
        {
            skinner.SkinTerrain();
        }

        // The template containers are hidden, and their children are moved under Root.0 below and
        // then activated one by one by CullTerrain.
        parts.SetActive(false);
        trees.gameObject.SetActive(false);
        terrain.gameObject.SetActive(false);
        GameObject rootObj = new GameObject("Root.0");
        rootObj.tag = TerrainPart.RootTag;
        rootObj.transform.parent = transform;
        rootObj.transform.localPosition = Vector3.zero;
        rootObj.transform.localRotation = Quaternion.identity;
        rootObj.transform.localScale = Vector3.one;
        mCurTransform = rootObj.transform;
        mCurSeed = GetSeed(0);
        mTransformId = 1;

        // Counted before the tree parts are appended so that CullTerrain can tell terrain entries
        // from tree entries.
        mTerrainPartCount = terrain.childCount;

        int terrainPartCount = terrain.childCount;
        int treePartCount = disableTrees ? 0 : trees.childCount;
        int total = terrainPartCount + treePartCount;
        mParts = new Transform[total];
        mCurCenter = new Vector3[mParts.Length];
        mNextCenter = new Vector3[mParts.Length];
        int partCount = 0;
        for (int i = 0; i < terrainPartCount; ++i)
        {
            Transform t = terrain.GetChild(i);
            UnityEngine.Renderer renderer = t.GetComponent<UnityEngine.Renderer>();
            if (renderer != null)
            {
                // Shadow receiving starts off everywhere; CullTerrain turns it on for one terrain
                // part at a time.
                renderer.receiveShadows = false;
            }
            mParts[partCount++] = t;
        }

        for (int i = 0; i < treePartCount; ++i)
        {
            mParts[partCount++] = trees.GetChild(i);
        }

        for (int i = 0; i < partCount; ++i)
        {
            Transform t = mParts[i];
            // Parts start hidden, so the first CullTerrain call activates them and applies the
            // variant for their tile's seed.
            t.gameObject.SetActive(false);
            t.parent = mCurTransform;
        }

        UpdateCurCenter();
        CreateNextTransform();

        while (true)
        {
            CullTerrain();
            yield return new WaitForSeconds(TerrainPart.cullingInterval);
        }
    }

    /// <summary>
    /// Center = root position + root rotation × (part local position + centerOffset). Root scale is
    /// ignored. Local positions are the same under any root because CullTerrain restores them after
    /// reparenting.
    /// </summary>
    private void UpdateCurCenter()
    {
        for (int i = 0; i < mParts.Length; ++i)
        {
            mCurCenter[i] = mCurTransform.position +
                (mCurTransform.rotation *
                 (mParts[i].localPosition + centerOffset));
        }
    }

    /// <summary>
    /// Advances the parts object by one finalTransform step in its own rotated frame, the same
    /// composition CreateNextTransform uses for tile roots.
    /// </summary>
    public void MoveParts()
    {
        parts.transform.localPosition += (parts.transform.localRotation * finalTransform.localPosition);
        parts.transform.localRotation *= finalTransform.localRotation;
    }

    /// <summary>
    /// The next root's local pose is the current pose composed with finalTransform. For example,
    /// with the current root at the origin and a finalTransform local position of (0,0,100), the
    /// next root sits at (0,0,100) and the one after it at (0,0,200).
    /// </summary>
    private void CreateNextTransform()
    {
        bool mirror = false;
        GameObject rootObj = new GameObject(string.Format("Root.{0}",
                                                          mTransformId));
        rootObj.tag = TerrainPart.RootTag;
        Transform t = rootObj.transform;
        Vector3 localPos = mCurTransform.localPosition + (mCurTransform.localRotation * finalTransform.localPosition);
        Quaternion localRot = mCurTransform.localRotation * finalTransform.localRotation;
        if (mirror)
        {
            localPos = mCurTransform.localPosition;
            localRot = mCurTransform.localRotation * finalTransform.localRotation * finalTransform.localRotation;
        }
        t.parent = transform;
        t.localPosition = localPos;
        t.localRotation = localRot;

        mNextTransform = t;

        mNextSeed = GetSeed(mTransformId);
        ++mTransformId;

        // Only the next-center array is refilled here, so it must run after mNextTransform has
        // been placed.
        for (int i = 0; i < mParts.Length; ++i)
        {
            t = mParts[i];
            mNextCenter[i] = mNextTransform.position +
                (mNextTransform.rotation * (t.localPosition + centerOffset));
        }
    }

    private void CullTerrain()
    {
        Vector3 pos = GameCamera.mainCamera.transform.position;
        // Distances are compared squared to avoid square roots; a culling distance of 300 gives
        // 90000.
        float cullingSqRadius = cullingDistance * cullingDistance;
        float shadowSqRadius = shadowDistance * shadowDistance;
        Renderer closestPart = null;
        bool usesCurTile = false;
        bool usesNextTile = false;
        for (int i = 0,
            n = mParts == null ? 0 : mParts.Length; i < n; ++i)
        {
            Transform t = mParts[i];
            float curSqDist = (mCurCenter[i] - pos).sqrMagnitude;
            float nextSqDist = (mNextCenter[i] - pos).sqrMagnitude;
            // A part is hidden only when it is beyond the radius from both of its possible
            // positions.
            if (curSqDist > cullingSqRadius && nextSqDist > cullingSqRadius)
            {
                t.gameObject.SetActive(false);
            }
            else
            {
                float sqDist;
                Transform container = null;
                int curSeed = 0;
                // A tie goes to the current tile.
                if (nextSqDist < curSqDist)
                {
                    sqDist = nextSqDist;
                    usesNextTile = true;
                    container = mNextTransform;
                    curSeed = mNextSeed;
                }
                else
                {
                    sqDist = curSqDist;
                    usesCurTile = true;
                    container = mCurTransform;
                    curSeed = mCurSeed;
                }

                bool setVariant = false;
                // Assigning parent keeps world position, so the local pose is saved and restored
                // to place the part at the same spot within the new tile.
                if (t.parent != container)
                {
                    Vector3 localPos = t.localPosition;
                    Quaternion localRot = t.localRotation;

                    t.parent = container;

                    t.localPosition = localPos;
                    t.localRotation = localRot;
                    setVariant = true;
                }
                if (!t.gameObject.activeSelf)
                {
                    t.gameObject.SetActive(true);
                    setVariant = true;
                }

                // Variants are re-rolled only when a part changes tile or reappears, so a visible
                // part keeps its look while it stays on one tile.
                if (setVariant)
                {
                    VariantPart variant = t.GetComponent<VariantPart>();
                    if (variant != null)
                    {
                        variant.UpdateVariant(curSeed);
                    }
                }

                if (i < mTerrainPartCount)
                {
                    // shadowSqRadius shrinks to each closer hit, so after the loop closestPart is
                    // the nearest terrain part within shadowDistance, or null.
                    if (sqDist < shadowSqRadius)
                    {
                        shadowSqRadius = sqDist;
                        closestPart = t.GetComponent<Renderer>();
                    }
                }
            }
        }

        if (closestPart != mClosestPart)
        {
            if (mClosestPart != null)
            {
                mClosestPart.receiveShadows = false;
            }
            if (closestPart != null)
            {
                closestPart.receiveShadows = true;
            }
            mClosestPart = closestPart;
        }

        // Advances only when some visible part is nearer its next-tile copy and none is nearer its
        // current copy. The old current-center array is reused as the next buffer and refilled by
        // CreateNextTransform.
        if (usesNextTile && !usesCurTile)
        {
            mPastTransforms.AddLast(mCurTransform);
            mCurTransform = mNextTransform;
            mCurSeed = mNextSeed;
            Vector3[] swapTemp = mCurCenter;
            mCurCenter = mNextCenter;
            mNextCenter = swapTemp;
            CreateNextTransform();
        }

        LinkedListNode<Transform> node = mPastTransforms.First;
        while (node != null)
        {
            // Next is read before Remove so that the walk can continue after the node is unlinked.
            var next = node.Next;
            if (node.Value.childCount == 0)
            {
                UnityEngine.Object.Destroy(node.Value.gameObject);
                mPastTransforms.Remove(node);
            }

            node = next;
        }
    }

    /// <summary>
    /// Appends one spawn info per child of parts that has an AutobahnPartInfo, in child order; pOut
    /// is not cleared first.
    /// </summary>
    public void GetParts(LinkedList<AutobahnPartSpawnInfo> pOut)
    {
        bool mirrored = false;

        Transform t = parts.transform;
        int t_count_minus_1 = t.childCount - 1;
        for (int i = 0, n = t_count_minus_1; i <= n; i++)
        {
            int index = mirrored ? t_count_minus_1 - i : i;
            Transform child = t.GetChild(index);
            AutobahnPartInfo info = child.GetComponent<AutobahnPartInfo>();
            if (info != null)
            {
                AutobahnPartSpawnInfo pi = new AutobahnPartSpawnInfo(info);
                if (pi.curved)
                {
                    if (mirrored)
                    {
                        pi.curveDegree = -pi.curveDegree;
                    }
                }

                pOut.AddLast(pi);
            }
        }
    }
}
