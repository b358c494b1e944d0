/*
 * Road-following helpers for a Unity driving scene, built around AutobahnPart, a road segment that
 * maps a scalar road distance plus a lane value to world positions and headings for straight or
 * curved pieces and back again. AutobahnCamera and AutobahnLabel use those mappings: the camera
 * advances a distance every frame and asks the Autobahn for the covering part, and the label keeps
 * three pooled text meshes across the road. Parts also spawn text, trees, collectables, cones and
 * decor from PathologicalGames pools and track them until Despawn. The remaining components are
 * small per-camera render overrides, a fade image, breakable glass, bridge transitions and a
 * head-tracking camera rotation.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using PathologicalGames;

/// <summary>
/// Moves its own transform along the road centre at ground level and keeps cameraTransform trailing
/// behind it on the road, looking at it.
/// </summary>
public class AutobahnCamera : MonoBehaviour
{

    [SerializeField]
    private Autobahn m_Autobahn;

    /// <summary>
    /// Last part found for bahnPosition; it is passed back into GetPart and kept whenever GetPart
    /// returns null, so positioning continues from the last known part.
    /// </summary>
    private AutobahnPart m_AutobahnPart;
    public Transform cameraTransform;
    /// <summary>
    /// Road distance in the same units as AutobahnPart.Start and Length; it grows by speed *
    /// deltaTime each LateUpdate, even when no Autobahn is assigned.
    /// </summary>
    public float bahnPosition = 0;
    /// <summary>
    /// Added to bahnPosition to place the camera, so the default -20 puts it 20 units behind the
    /// target along the road.
    /// </summary>
    public float cameraBahnOffset = -20;
    public float speed = 10;

    public Autobahn autobahn
    {
        get { return m_Autobahn; }
    }

    void Start()
    {
        if (m_Autobahn == null)
        {
            return;
        }
    }

    void LateUpdate()
    {
        bahnPosition += speed * Time.deltaTime;
        if (m_Autobahn)
        {
            AutobahnPart part = m_Autobahn.GetPart(bahnPosition, m_AutobahnPart);
            if (part != null)
            {
                m_AutobahnPart = part;
            }
            if (m_AutobahnPart != null)
            {
                Vector3 pos = m_AutobahnPart.GetCarPosition(bahnPosition, 0.0f);
                // The target is flattened to y = 0 so the camera looks at ground level regardless
                // of road height.
                pos.y = 0;
                this.transform.position = pos;
                // Only the camera's horizontal position follows the road; its current height is
                // kept.
                float cameraY = this.cameraTransform.position.y;
                float bahnPos = bahnPosition + cameraBahnOffset;
                AutobahnPart cameraPart = m_Autobahn.GetPart(bahnPos, m_AutobahnPart);
                // When no part covers the trailing distance, the target's part is used and
                // extrapolates; on a straight part the position simply extends backwards past
                // Start.
                if (cameraPart == null)
                {
                    cameraPart = m_AutobahnPart;
                }
                Vector3 cVec = cameraPart.GetCarPosition(bahnPos, 0.0f);
                cVec.y = cameraY;
                this.cameraTransform.position = cVec;
                this.cameraTransform.LookAt(this.transform, Vector3.up);
            }
        }
    }

}

/// <summary>
/// Road-side text shown as three pooled TextMesh copies across the road; at lanes -4, 0 and 4,
/// GetRelPosX gives x = -15.8, 0 and 15.8, each 3 units above the road.
/// </summary>
public class AutobahnLabel
{
    public string StickyText = "NEW BEST!";
    /// <summary>
    /// Seconds accumulated by Update; once it reaches StickyDuration, Update stops moving the
    /// label, which then stays at its last position.
    /// </summary>
    public float StickyTime = 0;
    public float StickyDuration = 3;
    public bool StickToPlayer = true;
    public bool Sticked = false;

    private bool mSpawned = false;

    private float mPosition;
    private string mText;
    private List<TextMesh> meshes = new List<TextMesh>();

    public AutobahnLabel(float pos, string text)
    {
        mPosition = pos;
        mText = text;
    }

    public float Position { get { return mPosition; } }
    public string Text { get { return mText; } }
    public bool Spawned { get { return mSpawned; } }

    /// <summary>
    /// Does nothing when already spawned; the part decides where the meshes go, and the meshes stay
    /// owned by this label until Despawn.
    /// </summary>
    public void Spawn(AutobahnPart part, TextMesh prefab)
    {
        if (mSpawned)
        {
            return;
        }
        meshes.Add(part.SpawnText(prefab, mPosition, -4, 3, mText + " -"));
        meshes.Add(part.SpawnText(prefab, mPosition, 0, 3, "- " + mText + " -"));
        meshes.Add(part.SpawnText(prefab, mPosition, 4, 3, "- " + mText));
        mSpawned = true;
    }

    /// <summary>
    /// Sets Sticked on every call; before Spawn only mPosition changes, so a later Spawn appears at
    /// the followed position.
    /// </summary>
    public void Update(AutobahnPart part, float newPos)
    {
        Sticked = true;
        StickyTime += Time.deltaTime;
        if (StickyTime >= StickyDuration)
        {
            return;
        }
        mPosition = newPos;
        if (!mSpawned)
        {
            return;
        }
        // Each follow step swaps the spawned text for StickyText at 0.3 scale.
        UpdateText(StickyText, 0.3f);
        // Indices 0 to 2 match the order the meshes were added in Spawn.
        part.UpdateText(meshes[0], mPosition, -4, 3);
        part.UpdateText(meshes[1], mPosition, 0, 3);
        part.UpdateText(meshes[2], mPosition, 4, 3);
    }

    public void UpdateText(string text, float scale)
    {
        for (int i = 0; i < meshes.Count; i++)
        {
            TextMesh mesh = meshes[i];
            mesh.text = text;
            mesh.transform.localScale = Vector3.one * scale;
        }
    }

    /// <summary>
    /// Returns the meshes to the "Text" pool and clears the list so Spawn can create a fresh set.
    /// </summary>
    public void Despawn()
    {
        if (!mSpawned)
        {
            return;
        }
        for (int i = 0; i < meshes.Count; i++)
        {
            TextMesh mesh = meshes[i];
            PoolManager.Pools["Text"].Despawn(mesh.transform);
        }
        meshes.Clear();
        mSpawned = false;
    }
}

/// <summary>
/// A road segment covering road distances from Start to Start + Length; a curved part turns by
/// curveDegree degrees evenly over its length, with the sign giving the turn direction.
/// </summary>
public class AutobahnPart : IReusable
{
    /// <summary>
    /// Width added per lane beyond the road edges at lanes -1 and 1; see GetRelPosX.
    /// </summary>
    public static readonly float LaneWidth = 3.65f;

    private int mId;
    private float mStart;
    private float mLength;
    private Vector3 mStartPos;
    private Quaternion mRotation;
    private GameObject mObject;
    private Vector3 mObjectPos;
    /// <summary>
    /// Places the part's rotation at the object's pivot; its inverse maps world points into
    /// part-local space for GetBahnPosition and GetCarSteering.
    /// </summary>
    private Matrix4x4 mTransform;
    private Matrix4x4 mInvTransform;
    public bool curved = false;
    public bool dummy = false;
    public float curveDegree = 0;
    public bool isOpen = false;
    public bool isBridge = false;
    public float centerHeight = 0.75f;
    /// <summary>
    /// Distance from the segment start point to the object's pivot, set in Init; adding it to local
    /// z makes z count from the start point.
    /// </summary>
    private float mCenterOffset = 0;
    public AutobahnPart Prev = null;
    public AutobahnPart Next = null;
    public bool Removed = false;
    private List<Collectable> mCollectables = new List<Collectable>();
    private List<Transform> mTrees = new List<Transform>();
    private List<Decor> mDecor = new List<Decor>();

    /// <summary>
    /// Must run before any geometry call; obj is dereferenced, and its position is copied once, so
    /// later moves of the object are not seen.
    /// </summary>
    public void Init(int id, float start, float len, Vector3 startPos, Quaternion rotation, GameObject obj)
    {
        mId = id;
        mStart = start;
        mLength = len;
        mStartPos = startPos;
        mRotation = rotation;
        mObject = obj;
        mObjectPos = obj.transform.position;
        mCenterOffset = (obj.transform.position - startPos).magnitude;
        mTransform = Matrix4x4.TRS(obj.transform.position, rotation, Vector3.one);
        mInvTransform = mTransform.inverse;
        Removed = false;
    }

    /// <summary>
    /// Clears the tracking lists without returning their objects to pools, which is Despawn's job;
    /// Removed and the Init values are left as they are.
    /// </summary>
    public void Reset()
    {
        mCollectables.Clear();
        mTrees.Clear();
        mDecor.Clear();
        curved = false;
        dummy = false;
        curveDegree = 0;
        centerHeight = 0.75f;
        isOpen = false;
        isBridge = false;
        mObject = null;
        Prev = null;
        Next = null;
    }

    public int Id { get { return mId; } }
    public float Start { get { return mStart; } }
    public float Length { get { return mLength; } }
    public Vector3 StartPos { get { return mStartPos; } }
    public Quaternion Rotation { get { return mRotation; } }
    public GameObject Object { get { return mObject; } }

    /// <summary>
    /// Inverse of GetCarPosition. For curves R = Length * 180 / (π * curveDegree), the arc radius,
    /// so curveDegree 90 with Length 15.708 gives R = 10; the angle swept around the centre at
    /// local (R, 0) becomes a share of Length.
    /// </summary>
    public float GetBahnPosition(Vector3 pos, out float relX)
    {
        Vector3 tPos = mInvTransform.MultiplyPoint(pos);
        tPos.z += mCenterOffset;
        float bahnPos;
        if (curved)
        {
            float R = 2.0f / Mathf.PI / curveDegree * 90.0f * mLength;
            float angle = Mathf.Atan2(tPos.z, Mathf.Abs(R - tPos.x));
            bahnPos = mStart + mLength * (angle / (Mathf.Abs(curveDegree) * Mathf.Deg2Rad));
            float R2 = Mathf.Abs(R);
            Vector2 vec = new Vector2(tPos.z, R - tPos.x);
            // Lateral offset is the radius minus the point's distance from the curve centre,
            // signed by the turn direction.
            relX = (R2 - vec.magnitude) * Mathf.Sign(curveDegree);
        }
        else
        {
            // Straight parts: road distance is just Start plus local z measured from the start
            // point.
            bahnPos = Start + tPos.z;
            relX = tPos.x;
        }
        return bahnPos;
    }

    /// <summary>
    /// Same mapping as the overload above without the lateral offset; the two must stay in step.
    /// </summary>
    public float GetBahnPosition(Vector3 pos)
    {
        Vector3 tPos = mInvTransform.MultiplyPoint(pos);
        tPos.z += mCenterOffset;
        float bahnPos;
        if (curved)
        {
            float R = 2.0f / Mathf.PI / curveDegree * 90.0f * mLength;
            float angle = Mathf.Atan2(tPos.z, Mathf.Abs(R - tPos.x));
            bahnPos = mStart + mLength * (angle / (Mathf.Abs(curveDegree) * Mathf.Deg2Rad));
        }
        else
        {
            bahnPos = Start + tPos.z;
        }
        return bahnPos;
    }

    /// <summary>
    /// Lane to lateral offset: values between -1 and 1 scale linearly across the 4.85 half-width,
    /// and beyond that each lane adds LaneWidth, e.g. 0.5 → 2.425, 2 → 8.5, -1 → -4.85.
    /// </summary>
    public static float GetRelPosX(float lane)
    {
        float laneWidth = LaneWidth;
        float roadHalfWidth = 4.85f;
        float x;
        if (lane <= -1.0f)
        {
            x = -roadHalfWidth - (-1.0f - lane) * laneWidth;
        }
        else if (lane < 1.0f)
        {
            x = lane * roadHalfWidth;
        }
        else
        {
            x = roadHalfWidth + (lane - 1.0f) * laneWidth;
        }
        return x;
    }

    /// <summary>
    /// World position for a road distance and lane. Curved example: curveDegree 90, Length 15.708,
    /// pos = Start + 7.854, lane 0 gives R = 10 and angle π/4, so local (2.93, 0, 7.07) is rotated
    /// and added to mStartPos.
    /// </summary>
    public Vector3 GetCarPosition(float pos, float lane)
    {
        float x = GetRelPosX(lane);
        if (curved)
        {
            // Subtracting x turns each lane into its own concentric arc with a radius shifted by
            // the lateral offset.
            float R = 2.0f / Mathf.PI / curveDegree * 90.0f * mLength - x;
            float angle = (pos - mStart) / mLength * curveDegree * Mathf.Deg2Rad;
            return mStartPos + mRotation * new Vector3((1.0f - Mathf.Cos(angle)) * R + x, 0, Mathf.Sin(angle) * R);
        }
        else
        {
            // Dummy parts measure from mStartPos; others from the object pivot minus
            // mCenterOffset, which give the same point when the pivot lies mCenterOffset ahead of
            // the start along the part's forward axis.
            if (dummy)
            {
                return mStartPos + mRotation * new Vector3(x, 0, pos - mStart);
            }
            else
            {
                float z = pos - mStart - mCenterOffset;
                return mObjectPos + mRotation * new Vector3(x, 0, z);
            }
        }
    }

    /// <summary>
    /// Curved parts return asin(L / Rp) in degrees, where Rp is the point's distance from the curve
    /// centre signed by turn direction; straight parts return 0.
    /// </summary>
    public float GetCarSteering(float L, Vector3 pos)
    {
        if (curved)
        {
            Vector3 tPos = mInvTransform.MultiplyPoint(pos);
            tPos.z += mCenterOffset;
            float R = 2.0f / Mathf.PI / curveDegree * 90.0f * mLength;
            Vector2 vec = new Vector2(tPos.x, tPos.z) - new Vector2(R, 0);
            float Rp = vec.magnitude * Mathf.Sign(curveDegree);
            return Mathf.Asin(L / Rp) * Mathf.Rad2Deg;
        }
        else
        {
            return 0;
        }
    }

    public Quaternion GetCarRotation(float pos)
    {
        if (curved)
        {
            // Yaw grows linearly from 0 at Start to curveDegree at Start + Length.
            float rot = (pos - mStart) / mLength * curveDegree;
            return mRotation * Quaternion.Euler(0, rot, 0);
        }
        else
        {
            return mRotation;
        }
    }

    public Vector3 GetCarDirection(float pos)
    {
        return GetCarRotation(pos) * Vector3.forward;
    }

    /// <summary>
    /// Moves the camera's parent, not the camera: its current y is reused as height, it is pushed
    /// cameraDistance along the road heading, and when asked it is pitched 33 degrees about the
    /// heading.
    /// </summary>
    public void UpdateCamera(GameObject camera, Vector3 carPos, float pos, float lane, bool setRotation, float cameraDistance)
    {
        if (camera == null)
        {
            return;
        }
        Transform camT = camera.transform.parent;
        Quaternion carRot = GetCarRotation(pos);
        camT.position = carPos + carRot * new Vector3(0, camT.position.y, cameraDistance);
        if (setRotation)
        {
            camT.rotation = carRot * Quaternion.Euler(33, 0, 0);
        }
    }

    /// <summary>
    /// Spawns from the "Text" pool at the lane position raised by vOff and facing along the road;
    /// the caller must despawn the mesh, as AutobahnLabel does.
    /// </summary>
    public TextMesh SpawnText(TextMesh prefab, float pos, float lane, float vOff, string text)
    {
        Vector3 tPos = GetCarPosition(pos, lane);
        tPos.y += vOff;
        TextMesh mesh = PoolManager.Pools["Text"].Spawn(prefab.transform, tPos, GetCarRotation(pos)).GetComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }

    public void UpdateText(TextMesh mesh, float pos, float lane, float vOff)
    {
        Vector3 tPos = GetCarPosition(pos, lane);
        tPos.y += vOff;
        Transform meshT = mesh.transform;
        meshT.position = tPos;
        meshT.rotation = GetCarRotation(pos);
    }

    /// <summary>
    /// Returns null once the part is Removed; trees are tracked so DespawnVegetation can return
    /// them.
    /// </summary>
    public Transform SpawnTree(Transform prefab, float pos, float lane)
    {
        if (Removed)
        {
            return null;
        }

        Vector3 tPos = GetCarPosition(pos, lane);
        // Casts down from height 100 for up to 100 units against layer 9 only; without a hit the
        // tree stands at y = 0.
        tPos.y = 100f;

        RaycastHit info;

        const int layerMask = 1 << 9;
        Vector3 treePos;

        if (Physics.Raycast(tPos, Vector3.down, out info, 100f, layerMask))
        {
            treePos = info.point;
            tPos.y = treePos.y;
        }
        else tPos.y = 0f;

        Quaternion rot = Quaternion.identity;
        Transform tree = Autobahn.Instance.VegetationPool.Spawn(prefab, tPos, rot);
        // Each tree gets a random uniform scale between 0.9 and 1.1 of the prefab's scale.
        tree.localScale = prefab.localScale * UnityEngine.Random.Range(0.9f, 1.1f);
        mTrees.Add(tree);
        return tree;
    }

    public Collectable SpawnCollectable(Collectable prefab, float pos, Lane l)
    {
        if (Removed)
        {
            return null;
        }
        // A null lane places the item at lane value 0, the road centre, and gives it no lane
        // entry.
        int laneId = l == null ? 0 : l.LaneId;
        Vector3 tPos = GetCarPosition(pos, laneId);
        Quaternion tRot = GetCarRotation(pos);
        // Height comes from the prefab, not the road, so the item keeps the prefab's authored y.
        tPos.y = prefab.transform.position.y;
        Collectable c = Autobahn.Instance.CollectablesPool.Spawn(prefab.transform, tPos, tRot).GetComponent<Collectable>();
        mCollectables.Add(c);
        Lane.Entry<Collectable> entry = null;
        if (l != null)
        {
            entry = l.Collectables.SpawnEntry();
            // The lane entry spans the collectable's length centred on pos, e.g. pos 100 with
            // length 4 covers 98 to 102.
            entry.Init(l, pos - c.length * 0.5f, c.length, c);
            l.Collectables.Insert(entry);
        }
        c.Init(this, entry);
        return c;
    }

    public Collectable SpawnCone(float pos, Lane l, GameObject conePrefab)
    {
        if (Removed)
        {
            return null;
        }
        // r is 0 to 3, so one spawn in four puts the cone midway between the road edges at lanes
        // -1 and 1, while its lane entry still uses l.
        int r = UnityEngine.Random.Range(0, 4);
        int laneId = l == null ? 0 : l.LaneId;
        Vector3 tPos;
        if (r > 2)
        {
            tPos = GetCarPosition(pos, -1);
            tPos = (tPos + GetCarPosition(pos, 1)) / 2;
        }
        else
        {
            tPos = GetCarPosition(pos, laneId);
        }
        Quaternion tRot = GetCarRotation(pos);
        tPos.y = conePrefab.transform.position.y;
        Collectable c = Autobahn.Instance.CollectablesPool.Spawn(conePrefab.transform, tPos, tRot).GetComponent<Collectable>();
        mCollectables.Add(c);
        Lane.Entry<Collectable> entry = null;
        if (l != null)
        {
            entry = l.Collectables.SpawnEntry();
            entry.Init(l, pos - c.length * 0.5f, c.length, c);
            l.Collectables.Insert(entry);
        }
        c.Init(this, entry);
        return c;
    }

    /// <summary>
    /// Decor keeps the prefab's local rotation on top of the road heading and is never entered into
    /// a lane.
    /// </summary>
    public Decor SpawnDecor(Decor decorPrefab, float pos, int laneId)
    {
        if (Removed)
        {
            return null;
        }

        Vector3 tPos = GetCarPosition(pos, laneId);
        Quaternion tRot = GetCarRotation(pos) * decorPrefab.transform.localRotation;
        Transform d = Autobahn.Instance.DecorPool.Spawn(decorPrefab.transform, tPos, tRot);
        Decor decor = d.GetComponent<Decor>();
        mDecor.Add(decor);
        return decor;
    }

    /// <summary>
    /// Only stops tracking; the collectable itself stays spawned.
    /// </summary>
    public void RemoveCollectable(Collectable c)
    {
        mCollectables.Remove(c);
    }

    /// <summary>
    /// Each collectable is released from this part before it goes back to the pool; the list is
    /// cleared after the loop.
    /// </summary>
    private void DespawnCollectables()
    {
        SpawnPool pool = Autobahn.Instance.CollectablesPool;
        for (int i = 0; i < mCollectables.Count; i++)
        {
            Collectable c = mCollectables[i];
            c.ReleaseFromPart();
            pool.Despawn(c.transform);
        }
        mCollectables.Clear();
    }

    private void DespawnVegetation()
    {
        SpawnPool pool = Autobahn.Instance.VegetationPool;
        for (int i = 0; i < mTrees.Count; i++)
        {
            Transform tree = mTrees[i];
            pool.Despawn(tree);
        }
        mTrees.Clear();
    }

	/// <summary>
	/// Decor is not despawned here; it is flagged CanDespawn and untracked, and null entries
	/// (destroyed objects) are skipped.
	/// </summary>
	private void DespawnDecor()
	{
		for( int i = 0; i < mDecor.Count; ++i )
		{
			Decor decor = mDecor[i];
			if( decor != null )
			{
				decor.CanDespawn = true;
			}
		}
		mDecor.Clear();
	}

	/// <summary>
	/// Returns or releases all three kinds of tracked objects.
	/// </summary>
	public void Despawn()
	{
		DespawnCollectables();
		DespawnVegetation();
		DespawnDecor();
	}
}

/// <summary>
/// Inspector data on a part prefab, read into AutobahnPartSpawnInfo.
/// </summary>
public class AutobahnPartInfo : MonoBehaviour
{
    public bool curved = false;
    public float curveDegree = 0;
    public bool isOpen = false;
    public float rot = 0;
    public float posExtra = 0;
    public bool bridge = false;
    public float centerHeight = 0.75f;
	public float length = 15.0f;
    public int bridgeGroup = -1;
}

/// <summary>
/// Plain value copy of the spawn settings, taken from either a prefab's info or a road-system part.
/// </summary>
public struct AutobahnPartSpawnInfo
{
    public bool curved;
    public float curveDegree;
    public float length;
    public float rot;
    public float posExtra;
    public bool bridge;
    public int bridgeGroup;

    public AutobahnPartSpawnInfo(AutobahnPartInfo info)
    {
        this.curved = info.curved;
        this.curveDegree = info.curveDegree;
        this.length = info.length;
        this.rot = info.rot;
        this.posExtra = info.posExtra;
        this.bridge = info.bridge;
        this.bridgeGroup = info.bridgeGroup;
    }

    public AutobahnPartSpawnInfo(RoadSystem.RoadPartInfo part)
    {
        this.curved = part.curved;
        // A non-curved road-system part always gets curveDegree 0, and rotation, extra position
        // and bridge flags are zeroed.
        this.curveDegree = part.curved ? part.curveDegree : 0;
        this.length = part.length;
        this.rot = 0;
        this.posExtra = 0;
        this.bridge = false;
        this.bridgeGroup = 0;
    }

}

/// <summary>
/// Fades the image's alpha up to 1 over duration seconds of real time, so it keeps going when
/// Time.timeScale is 0.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Image))]
public class BlackOutImage : MonoBehaviour
{
	public float duration = 0.5f;
	public UnityEngine.UI.Image referenceImage = null;

	private UnityEngine.UI.Image mImage = null;
	private float mStartTime = 0;

    void Awake()
    {
		mImage = base.GetComponent<UnityEngine.UI.Image>();
    }

    void Start()
    {
        mStartTime = Time.realtimeSinceStartup;
		// A reference image hands over its colour and is hidden, so the fade continues from where
		// it was.
		if( referenceImage != null )
		{
			mImage.color = referenceImage.color;
			referenceImage.enabled = false;
		}
    }

    void Update()
    {
        float t = (Time.realtimeSinceStartup - mStartTime) / duration;
		if( t > 1 )
		{
			t = 1;
		}
		Color c = mImage.color;
		if( referenceImage != null )
		{
			// Remaps progress to start at the reference alpha, e.g. alpha 0.4 at half time gives
			// 0.7.
			t = Mathf.Lerp( referenceImage.color.a, 1, t );
		}
		c.a = t;
		mImage.color = c;
    }
}

/// <summary>
/// Glass that breaks once: it hides its renderer, spawns a particle effect carrying a velocity, and
/// plays a sound.
/// </summary>
public class BreakableGlass : MonoBehaviour
{
	public ParticleSystem breakEffect;
	public string audioId;

	private bool mCrashed = false;

	private float kExpVelocity = 50f;
    private float kAirResistance = 0.05f;

	/// <summary>
	/// Pool spawn callback: a reused glass starts whole and visible again.
	/// </summary>
	void OnSpawned()
	{
	    mCrashed = false;
	    GetComponent<Renderer>().enabled = true;
	}

	private void DoBreak( Vector3 vel )
	{
		if( mCrashed )
		{
			return;
		}

		Transform tr = GetComponent<Transform>();
		Vector3 pos = tr.position;

		if( breakEffect != null )
		{
			ParticleSystem g = Autobahn.Instance.ShurikenPool.Spawn( breakEffect, pos, tr.rotation * breakEffect.transform.localRotation );
			if( g != null )
			{
				VelocityAnimator va = g.GetComponent<VelocityAnimator>();
				if( va != null )
				{
					va.SetVelocity( vel, kAirResistance );
				}
			}
		}

		AudioController.Play( audioId, pos, null );

		GetComponent<Renderer>().enabled = false;

		mCrashed = true;
	}

    void OnTriggerEnter( Collider col )
    {
		if( mCrashed )
		{
			return;
		}

		// Colliders tagged Decor or Sensor never break the glass.
		if( col.CompareTag( Tags.Decor ) || col.CompareTag( "Sensor" ) )
		{
			return;
		}

		Vector3 vel = Vector3.zero;

		// The hitting body's velocity carries over to the particles; colliders without a rigidbody
		// give zero.
		if( col != null && col.attachedRigidbody != null )
		{
			vel = col.attachedRigidbody.velocity;
		}

		DoBreak( vel );
    }

	void OnExplode( Explosion exp )
	{
		if( mCrashed )
		{
			return;
		}
		
		// Explosions push the fragments straight away from the explosion centre at kExpVelocity.
		Vector3 direction = (transform.position - exp.transform.position).normalized;
		
		Vector3 vel = direction * kExpVelocity;
		
		DoBreak( vel );
	}
}

/// <summary>
/// Shows a transition piece at whichever end of a bridge part meets a non-bridge part.
/// </summary>
public class BridgePart : MonoBehaviour
{
	public Transform transition;

    private static readonly Quaternion kRotation180 = Quaternion.Euler(0, 180, 0);

    void Awake()
    {
        // Hidden on creation and on despawn so a reused part never shows a stale transition.
        transition.gameObject.SetActive(false);
    }

    void OnDespawned()
    {
        transition.gameObject.SetActive(false);
    }

    public void SetTransition(bool prevPartIsBridge, bool nextPartIsBridge)
    {
        Quaternion rotation;
        float flipZPos;
        // If neither neighbour is a bridge, the end transition wins; the start one is never shown
        // as well.
        if (!nextPartIsBridge)
        {
            flipZPos = 1;
            rotation = kRotation180;
        }
        else if (!prevPartIsBridge)
        {
            flipZPos = -1;
            rotation = Quaternion.identity;
        }
        else
        {
            transition.gameObject.SetActive(false);
            return;
        }
        Vector3 pos = transition.localPosition;
        // The sign of local z picks the end: positive with a 180° turn for the far end, negative
        // unrotated for the near end.
        pos.z = Mathf.Abs(pos.z) * flipZPos;
        transition.localPosition = pos;
        transition.localRotation = rotation;
        transition.gameObject.SetActive(true);
    }

}

/// <summary>
/// Turns the curved-world bend off only while this camera renders and back on afterwards.
/// </summary>
public class CameraCurvedWorldOverwrite : MonoBehaviour {

	void OnPreRender() {
		if(VacuumShaders.CurvedWorld.CurvedWorld_Controller.get != null){
			VacuumShaders.CurvedWorld.CurvedWorld_Controller.get.DisableBend();
		}
	}

	void OnPostRender() {
		if(VacuumShaders.CurvedWorld.CurvedWorld_Controller.get != null){
			VacuumShaders.CurvedWorld.CurvedWorld_Controller.get.EnableBend();
		}
	}
}

/// <summary>
/// Each frame turns the object so its forward is the main camera's backward direction and its up
/// matches the camera's up, keeping it facing the screen; the camera transform is cached in Start.
/// </summary>
public class CameraFacingBillboard : MonoBehaviour
{
	private Transform mTransform;
	private Transform mMainCameraTransform;

    void Start()
	{
		mTransform = GetComponent<Transform>();
        mMainCameraTransform = GameCamera.mainCameraTransform;
	}
	
	void Update()
	{
        Quaternion mainCamR = mMainCameraTransform.rotation;
		transform.LookAt( mTransform.position + mainCamR * new Vector3( 0, 0, -1 ), mainCamR * new Vector3( 0, 1, 0 ) );
	}
}

/// <summary>
/// Overrides flat ambient colour and one light's intensity only for this camera's render, then
/// restores them.
/// </summary>
[RequireComponentAttribute(typeof(Camera))]
public class CameraLighting : MonoBehaviour
{
	public bool overwriteAmbient = false;
	public bool overwriteLight = false;
	public Color ambientColor = Color.black;
	[Range(0,1)]
	public float intensity = 0.5f;
	public Light light = null;
	
	private Color mSavedAmbientColor;
	private UnityEngine.Rendering.AmbientMode mSavedAmbientMode;
	private float mSavedIntensity;

	void Start()
	{
		if( light != null )
		{
			// Intensity is captured once here; LateUpdate and OnPostRender write this value back,
			// so changes made to the light elsewhere after Start do not last.
			mSavedIntensity = light.intensity;
		}
	}

	void LateUpdate()
	{
		if( light != null )
		{
			light.intensity = overwriteLight ? intensity : mSavedIntensity;
		}
	}

	void OnPreRender()
	{
		if( overwriteAmbient )
		{
			// Saving just before the override lets OnPostRender put back whatever other cameras
			// had set.
			mSavedAmbientMode = RenderSettings.ambientMode;
			mSavedAmbientColor = RenderSettings.ambientSkyColor;
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			RenderSettings.ambientSkyColor = ambientColor;
		}
	}

	void OnPostRender()
	{
		if( overwriteLight && light != null )
		{
			light.intensity = mSavedIntensity;
		}
		if( overwriteAmbient )
		{
			RenderSettings.ambientMode = mSavedAmbientMode;
			RenderSettings.ambientSkyColor = mSavedAmbientColor;
		}
	}
}

/// <summary>
/// Turns this transform, and perspectivePoint if set, from head-tracking input within angle limits,
/// using the locked limits when locked is set.
/// </summary>
public class CameraRotate : MonoBehaviour {
    public float minimumX = -360F;
    public float maximumX = 360F;
    
    public float minimumY =  -60F;
    public float maximumY =   60F;
    
    public bool locked = false;

    public float minimumLockedX;
    public float maximumLockedX;

    public float minimumLockedY;
    public float maximumLockedY;

    public Transform perspectivePoint = null;

    public float deviceTiltX = 45f;
    public float deviceTiltY = 45f;

	private static readonly float PEEK_ROTATION_SPEED = 150f;

    private float rotationX = 0F;
    private float rotationY = 0F;

    private float smooth = 16;
    private float tiltAngle = 90.0f;

    private float lastTime;

    void Update()
    {
        float now = Time.realtimeSinceStartup;
        float dt = now - lastTime;
        lastTime = now;
        float minX = minimumX;
        float minY = minimumY;
        float maxX = maximumX;
        float maxY = maximumY;
        if ( locked )
        {
            minX = minimumLockedX;
            minY = minimumLockedY;
            maxX = maximumLockedX;
            maxY = maximumLockedY;
        }
		// Real-time delta capped at one second so a long stall cannot jump the smoothing past its
		// target.
		if ( dt > 1f )
        {
			dt = 1f;
		}

		float xAngle;
		float yAngle;

		if( HeadTrackingReceiver.isAvailable && ( HeadTrackingReceiver.lastEvent != null ) && HeadTrackingReceiver.lastEvent.isTracking )
		{
			float maxTiltAngle = 90f;
			float minTiltSpeedFactor = 0.35f;
			// With the default limits both results cap at 54°, so the speed factor is max(0.6,
			// 0.35) = 0.6 and the smoothing factor is dt * 16 * 0.6, about 0.16 at 60 fps.
			float maxTiltResultX = Mathf.Min( Mathf.Max( -minX, maxX ), 0.6f * maxTiltAngle );
			float maxTiltResultY = Mathf.Min( Mathf.Max( -minY, maxY ), 0.6f * maxTiltAngle );
			float tiltSpeedFactor = Mathf.Max( Mathf.Max( maxTiltResultX / maxTiltAngle, maxTiltResultY / maxTiltAngle ), minTiltSpeedFactor );
			// Head angles come from atan2 of the tracked offset over its z distance, negated and
			// scaled by the speed factor.
			float deviceX = -Mathf.Atan2( HeadTrackingReceiver.lastEvent.x, HeadTrackingReceiver.lastEvent.z ) * Mathf.Rad2Deg * tiltSpeedFactor;
			float deviceY = -Mathf.Atan2( HeadTrackingReceiver.lastEvent.y, HeadTrackingReceiver.lastEvent.z ) * Mathf.Rad2Deg * tiltSpeedFactor;

			xAngle = deviceX;
			yAngle = deviceY;

			rotationX = Mathf.Lerp(rotationX, xAngle, Mathf.Min( dt * smooth * tiltSpeedFactor, 1f));
			rotationY = Mathf.Lerp(rotationY, yAngle, Mathf.Min( dt * smooth * tiltSpeedFactor, 1f));
		}

		// Without tracking the last rotation is kept and only clamped, so toggling locked can snap
		// it to the new limits.
		rotationX = ClampAngle(rotationX, minX, maxX);
		rotationY = ClampAngle (rotationY, minY, maxY);

        Quaternion yQuaternion = Quaternion.AngleAxis (rotationY, Vector3.left);
        Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);

        // Yaw is applied outside pitch so looking up or down never tilts the horizon.
        Quaternion finalRotation = xQuaternion * yQuaternion;

        transform.localRotation = finalRotation;

        if( perspectivePoint )
        {
            perspectivePoint.localRotation = finalRotation;
        }
    }
    
    public static float ClampAngle (float angle, float min, float max) {
        // The remainder keeps the sign, so 370 becomes 10 and -400 becomes -40 before clamping to
        // min and max.
        angle %= 360;
        
        if ((angle >= -360F) && (angle <= 360F)) {
            if (angle < -360F) {
                angle += 360F;
            }
            if (angle > 360F) {
                angle -= 360F;
            }
        }
        return Mathf.Clamp (angle, min, max);
    }
}
