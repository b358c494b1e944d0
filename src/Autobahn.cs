/*
 * Builds and streams an endless road: pieces are appended ahead of the player from world-tile part
 * lists, a terrain part batch, or random choice, and removed behind, while traffic, coins, cones
 * and trees are spawned onto them. Start waits for the spawn pools, then DoStart creates the six
 * lanes, lays the initial road and completes OnReady; pools and lanes are null before that. Each
 * frame Update advances cars and labels, and LateUpdate moves lane offsets, trims and extends the
 * road and fills each lane's spawn queue. Every append reads and advances the cursor
 * mNextPartOffset, mNextPartPosition and mNextPartRotation, and mParts keeps the live parts in
 * road order, which GetPart's binary search depends on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Advertisements.Android;
using UnityEngine.SceneManagement;

using UniRx;

using PathologicalGames;

using VacuumShaders.CurvedWorld;

using RoadSystem;


public class Autobahn : MonoBehaviour
{
	// Singleton
	private static Transform msCarMeshParent;
	private static Autobahn msInstance;

    /// <summary>
    /// The AsyncSubject emits only after DoStart calls OnNext and OnCompleted, and replays that
    /// single value to late subscribers, so a subscription made after the road is built still fires
    /// once.
    /// </summary>
    public IObservable<Autobahn> OnReady
    {
        get { return mOnReady; }
    }
    private AsyncSubject<Autobahn> mOnReady = new AsyncSubject<Autobahn>();

	public Transform partOpen;
	public Transform partOpenToBase;
	public Transform partBaseToOpen;

	public Transform partBase;
	public Transform partBaseStretched;
	public Transform partBridge;

	public Transform partCurve15;
	public Transform partCurveOpen15;

	public Transform partParkingSpace;

	/// <summary>
	/// When false, GetWorldTile cycles through the tiles in order instead of picking at random.
	/// </summary>
	public bool randomizeWorldTiles = true;
	[SerializeField] private WorldTile[] mWorldTiles;
	public WorldTile[] worldTiles { get { return mWorldTiles; } }
	/// <summary>
	/// Index into mSelectedWorldTiles of the tile CreateNextWorldTile creates next;
	/// NumStraightsAhead peeks at the same index.
	/// </summary>
	private int mNextWorldTileIdx = 0;
	/// <summary>
	/// Grown on demand by GetWorldTile, so once a position in the sequence has a tile it always
	/// resolves to that same tile.
	/// </summary>
	private List<int> mSelectedWorldTiles = new List<int>();
	/// <summary>
	/// Most recently created tile instance; when non-null AppendNextPart refills its queue from
	/// world tiles and this instance receives cluster spawns as parts are appended.
	/// </summary>
	private WorldTileInstance mLastWorldTile;

	public Transform carMeshParent { get { return msCarMeshParent; } }

	public float partLength = 15.0f;

	public List<Collectable> collectables = new List<Collectable>();
	public List<Transform> trees = new List<Transform>();

	public PhysicMaterial asphaltMaterial = null;

	public bool tutorialMode = false;

	public bool spawnTraffic = true;
	public bool spawnCollectables = true;

	public int openRoadLength = 15;

	public GameObject conePrefab;

	public TerrainPart terrainPart;

	private int mNextPartId = 0;
	private float mNextPartOffset = 0.0f;
	private float mNextPartRotation = 0.0f;
	private Vector3 mNextPartPosition = Vector3.zero;
	/// <summary>
	/// Road position of the next coin slot; SpawnCollectables advances it in 15-unit steps, so the
	/// first coin can appear at 50.
	/// </summary>
	private float mNextCoin = 50.0f;
	/// <summary>
	/// Road position of the next cone; only IceTruck players get cones in SpawnCollectables, but
	/// the value moves forward even when no cone is placed.
	/// </summary>
	private float mNextCone = 70.0f;
	/// <summary>
	/// Lane number rolled for the previous coin slot, 0 for none; a negative roll in
	/// SpawnCollectables repeats it to form coin rows.
	/// </summary>
	private int mLastCoinLane = 0;
	/// <summary>
	/// Coin side multiplier: 1 puts coins on lanes 1..3, -1 on -1..-3, 0 while the middle of an
	/// open stretch runs. mPrevCoinLaneSign keeps the last nonzero side so each flip goes to the
	/// other one.
	/// </summary>
	private int mCoinLaneSign = 1;
	private int mPrevCoinLaneSign = 1;

	/// <summary>
	/// Summed carSpawnFact of car and of truck prefabs, filled in DoStart; LateUpdate adds the
	/// truck sum only on lanes where trucks may spawn.
	/// </summary>
	private float mCarFactSum = 0.0f;
	private float mTruckFactSum = 0.0f;
	/// <summary>
	/// When set, every car LateUpdate queues uses this prefab instead of the weighted pick.
	/// </summary>
	public Car overwriteCar;

	private float mCollectableDistributionSum = 0.0f;
	private float mCollectableDistributionFact = 1.0f;
	private Collectable mNextCollectable;

	/// <summary>
	/// All car and truck prefabs, in the order the weighted pick walks them.
	/// </summary>
	private List<Car> mCarsAndTrucks = new List<Car>();

	public GameObject cameraObj;
	public GameObject backgroundPlane;

	public TextMesh infoTextPrefab;

	/// <summary>
	/// mTerrainPartRound counts rounds handed to GetSeed; the bits of the resulting mTerrainSeed
	/// decide which bridge groups become bridges in AppendNextPart.
	/// </summary>
	private int mTerrainPartRound = 0;
	private int mTerrainSeed = 0;

	private int mTutorialModeCoinsSpawned = 0;
	public static readonly int ksTutorialModeCoinsRightLane = 3;
	public enum TutorialModePhase { Initial = 1, ChangedLane = 2 };
	private TutorialModePhase  mTutorialModePhase = TutorialModePhase.Initial;

	private CarAvatar mActiveCarAvatar;
	private List<SocialManagerLegacy.IProfile> mFriendSet = new List<SocialManagerLegacy.IProfile>();

	public Car playerCar { get { return mPlayerCar; } }
	private Car mPlayerCar;
	protected bool mGameStarted = false;
	private int mCarsAfterCrash = 0;

	/// <summary>
	/// Scratch list reused each frame by UpdateCars, so collecting cars from the lanes needs no new
	/// list.
	/// </summary>
	private List<Car> mCarList = new List<Car>();

	/// <summary>
	/// Indexes 0..2 hold lanes -3..-1 and 3..5 hold lanes 1..3; GetLane converts a lane id to its
	/// entry.
	/// </summary>
	private Lane[] mLanes = new Lane[6];
	/// <summary>
	/// Live road parts, ordered and contiguous by Start; LateUpdate removes from the front and the
	/// append methods add at the back.
	/// </summary>
	private List<AutobahnPart> mParts = new List<AutobahnPart>();

	/// <summary>
	/// Parts since the road last opened or closed; opening needs at least 10, and on open road it
	/// measures the stretch against its length.
	/// </summary>
	private int mRoadTypeCounter = 0;
	private bool mRoadOpen = false;
	/// <summary>
	/// Set by a random roll and kept across parts until enough straight road lies ahead to hold an
	/// opening.
	/// </summary>
	private bool mRoadOpeningQueued = false;

	// For collision demo
	private bool mCollisionMode = false;
	/// <summary>
	/// -1, 1 or 0 for the player's side when collision mode began; 0 makes LateUpdate discard
	/// queued cars on both sides.
	/// </summary>
	private int mCollisionSide = 0;

	// For accessing lanes
	public Lane GetLane(int laneId)
	{
		// Valid ids are -3..-1 and 1..3; anything else returns null. Example: id 2 maps to index
		// 4, id -3 to index 0.
		if (laneId < -3 || laneId == 0 || laneId > 3) {
			return null;
		}
		if (laneId >= 0) {
			return mLanes[laneId + 2];
		} else {
			return mLanes[laneId + 3];
		}
	}

	/// <summary>
	/// Parts ending more than mRoadBehind behind the player are removed, and the road is extended
	/// while less than mRoadAhead lies ahead.
	/// </summary>
	float mRoadBehind = 120.0f;
	float mRoadAhead = 250.0f;
	/// <summary>
	/// Fallback spawn point far above the road, used when no part covers a car's position.
	/// </summary>
	Vector3 objectSpawnPos = new Vector3(0.0f, 1000.0f, 0.0f);

	/// <summary>
	/// CreateCar refuses further cars once this many were created after the player crashed.
	/// </summary>
	int mMaxCarsAfterCrash = int.MaxValue;

	/// <summary>
	/// LateUpdate ends the spawn window this far before the start of the last part.
	/// </summary>
	float mRoadAheadSpawnBuffer = 10.0f;
	/// <summary>
	/// Extra road kept around a crashed player; InitPlayerCar sets it to 0.
	/// </summary>
	float mRoadExtraCrashed = 50.0f;

	/// <summary>
	/// Removed parts wait in mDespawnQueue until this many are pending, so road just behind the
	/// player stays reachable through Prev links and CanDespawn.
	/// </summary>
	int mDespawnQueueMax = 8;
	private List<AutobahnLabel> mLabels = new List<AutobahnLabel>();

	PathologicalGames.SpawnPool mBahnPool;
	public PathologicalGames.SpawnPool VehiclesPool
	{
		get { return mVehiclesPool; }
	}
	PathologicalGames.SpawnPool mVehiclesPool;
	public PathologicalGames.SpawnPool CollectablesPool
	{
		get { return mCollectablesPool; }
	}
	PathologicalGames.SpawnPool mCollectablesPool;
	public PathologicalGames.SpawnPool VegetationPool
	{
		get { return mVegetationPool; }
	}
	PathologicalGames.SpawnPool mVegetationPool;
	public PathologicalGames.SpawnPool ParticlesPool
	{
		get {
			// Looked up on first access rather than in DoStart.
			if (mParticlesPool == null) {
				mParticlesPool = PathologicalGames.PoolManager.Pools["Particles"];
			}
			return mParticlesPool;
		}
	}
	PathologicalGames.SpawnPool mParticlesPool;
	public PathologicalGames.SpawnPool DecorPool
	{
		get { return mDecorPool; }
	}
	PathologicalGames.SpawnPool mDecorPool;
	public PathologicalGames.SpawnPool ShurikenPool
	{
		get { return mShurikenPool; }
	}
	PathologicalGames.SpawnPool mShurikenPool;

	public AutobahnCamera autobahnCamera;
	/// <summary>
	/// Pool of AutobahnPart records, kept apart from the scene objects spawned from mBahnPool.
	/// </summary>
	private Pool<AutobahnPart> mAutobahnPartPool = new Pool<AutobahnPart>();
	private List<AutobahnPart> mDespawnQueue = new List<AutobahnPart>();
	/// <summary>
	/// mStretchedPart is one long dummy segment kept after the last part, mStretchedPartBack a
	/// reversed copy before the first; both exist only if partBaseStretched is set.
	/// </summary>
	private Transform mStretchedPartBack;
	private Transform mStretchedPart;
	private AutobahnPart mStretchedPartInfo;

	/// <summary>
	/// Pending collectables keyed by road position; LateUpdate spawns each once the spawn window
	/// reaches its key.
	/// </summary>
	private PriorityQueue<float, QueuedCollectable> mCollectableSpawnQueue = new PriorityQueue<float, QueuedCollectable>();

	// For the tutorial mode
	private float savedSpeed;

	// Curved World
	public Transform curvedWorldPivot;
	public CurvedWorld_Controller curvedWorldController;

    private void Awake()
    {
        // Set singleton instance
        msInstance = this;

		if (msCarMeshParent == null) {
			var obj = new GameObject("CarMeshes");
			GameObject.DontDestroyOnLoad(obj);
			msCarMeshParent = obj.transform;
		}

		// Calculate distribution fact
		mCollectableDistributionSum = 0.0f;
		// The sum is inverted once so ChooseNextCollectable can compare normalized cumulative
		// weights with a random value in [0,1]; with an empty list ChooseNextCollectable returns
		// before using it.
		for (int i = 0; i < collectables.Count; ++i)
		{
			mCollectableDistributionSum += collectables[i].distributionFact;
		}
		mCollectableDistributionFact = 1.0f / mCollectableDistributionSum;
		// Init first next collectable
		ChooseNextCollectable();

        // Renderers are cached here so RemoveParkingSpace can hide them later.
        foreach (var po in parkingSpaceObjects)
        {
            mParkingSpaceRenderers.Add(po.GetComponentsInChildren<Renderer>());
        }
    }

	private void OnDestroy()
	{
		// Clears the singleton only if it still points here, so a newer instance stays registered.
		if (msInstance == this) {
			msInstance = null;
		}
	}

	// Singleton accessor
	public static Autobahn Instance
	{
		get {
			return msInstance;
		}
	}

	/// <summary>
	/// Weighted pick: walks the normalized cumulative weights until they reach a random value.
	/// Example: weights 1 and 3 give 0.25 then 1.0, so a roll of 0.3 passes the first and picks the
	/// second. An empty list leaves mNextCollectable unchanged.
	/// </summary>
	void ChooseNextCollectable()
	{
		if (collectables.Count == 0) {
			return;
		}
		float r = UnityEngine.Random.value;
		int i = 0;
		float distSum = 0.0f;
		Collectable collPrefab = null;
		do {
			collPrefab = collectables[i];
			distSum += collPrefab.distributionFact * mCollectableDistributionFact;
			++i;
		} while (distSum < r && i < collectables.Count);
		mNextCollectable = collPrefab;
	}

	void Start()
	{
		// The road needs the pools, so DoStart runs only once SpawnPools.Instance emits.
		SpawnPools.Instance.Subscribe(_ =>
		{
			DoStart();
		});
	}

	void DoStart()
	{
		// A player with no recorded game time starts in tutorial mode, which keeps lanes 1..3
		// blocked below.
		if (PlayerData.Instance.GameTime.TotalValue == 0) {
			tutorialMode = true;
		}

		mBahnPool = PathologicalGames.PoolManager.Pools["Bahn"];
		mVehiclesPool = PathologicalGames.PoolManager.Pools["Vehicles"];
		mCollectablesPool = PathologicalGames.PoolManager.Pools["Collectables"];
		mVegetationPool = PathologicalGames.PoolManager.Pools["Vegetation"];
		mDecorPool = PathologicalGames.PoolManager.Pools["Decor"];
		mShurikenPool = PathologicalGames.PoolManager.Pools["Shuriken"];

		for (int i = 0; i < mLanes.Length; ++i) {
			// Maps index to id as GetLane expects: i=0 gives -3, i=3 gives 1, i=5 gives 3.
			// Negative lanes move at -35, so they carry oncoming traffic.
			int laneId = (i >= 3 ? 1 + (i - 3) : -3 + i);
			float speed = (laneId <= 0 ? -35.0f : 35.0f);
			mLanes[i] = new Lane(laneId, speed);
			if (tutorialMode && laneId > 0) {
				mLanes[i].Blocked = true;
			}
		}

		mCarFactSum = 0.0f;
		mTruckFactSum = 0.0f;
		if (GameDataManager.Active != null && GameDataManager.Active.Cars != null) {
			foreach (var prefab in GameDataManager.Active.Cars.GetPrefabs()) {
				// Trucks and cars are summed separately so LateUpdate can leave truck weight out
				// on lanes where trucks must not spawn.
				if (prefab.GetComponent<Truck>() != null) {
					mTruckFactSum += prefab.carSpawnFact;
				} else {
					mCarFactSum += prefab.carSpawnFact;
				}
				mCarsAndTrucks.Add(prefab);
			}
		} else {
			Debug.LogError("[Autobahn] GameDataManager instance missing or no CarsPrefabCollection set");
		}

		if (backgroundPlane != null) {
			backgroundPlane.SetActive(true);
		}

		if (partParkingSpace != null) {
			// The parking space is one 240-long part from -240 to 0, so the road after it still
			// starts at offset 0.
			mNextPartOffset = -240.0f;
			mNextPartPosition = new Vector3(0.0f, 0.0f, mNextPartOffset);
			var part = AppendPart(partParkingSpace, 240.0f, 0.0f);
		} else {
			mNextPartOffset = 0.0f;
			mNextPartPosition = Vector3.zero;
		}

        if (worldTileLoader != null && worldTileLoader.staticScene != null)
        {
            if (worldTileLoader.staticScene.rootObjects == null)
            {
                worldTileLoader.staticScene.rootObjects = worldTileLoader.staticScene.scene.GetRootGameObjects();
            }
            // Only root objects carrying a WorldTile component become selectable tiles.
            mWorldTiles = worldTileLoader.staticScene.rootObjects.Select(obj => obj.GetComponent<WorldTile>()).Where(t => t != null).ToArray();

            mSelectedWorldTiles.Clear();

            {
                // The first tile spawns all its clusters at once and hands over straight parts
                // from its back covering mRoadBehind; the returned offset, negated, becomes the
                // starting road offset so these parts lie behind the origin.
                var worldTile = CreateNextWorldTile();
                worldTile.SpawnClusters(0.0f, worldTile.WorldTile.numClusters - 1);
                int offset = worldTile.GetStraightPartsFromBack(nextParts, (int)mRoadBehind, out mNextPartPosition, out mNextPartRotation);
				mNextPartOffset = -offset;
                while (nextParts.Count > 0)
                {
                    AppendNextPart();
                }
            }

            {
                // Queues the second tile's parts, then appends until half of mRoadAhead (125 by
                // default) is laid; LateUpdate adds the rest one part per frame.
                var worldTile = CreateNextWorldTile();
                worldTile.GetParts(nextParts);
            }

            while (mNextPartOffset < mRoadAhead * 0.5f)
            {
                AppendNextPart();
            }

        }
        else
        {
            if (terrainPart != null)
            {
                // Terrain mode: one batch of parts and the seed for round 0, with six parts
                // appended up front.
                terrainPart.GetParts(nextParts);
                mTerrainSeed = terrainPart.GetSeed(mTerrainPartRound++);
                for (int i = 0; i < 6; ++i)
                {
                    AppendNextPart();
                }
            }
            else
            {
                // Without tile or terrain, ten straight parts (150 units) are laid, and later
                // parts come from AppendRandomPart.
                Debug.LogError("World tile is missing");
                for (int i = 0; i < 10; ++i)
                {
                    AppendPart(partBase, 15.0f, 0.0f);
                }
            }
        }
        // Completing the subject tells subscribers that pools, lanes and the initial road exist.
        mOnReady.OnNext(this);
        mOnReady.OnCompleted();
    }

    public SceneLoader worldTileLoader;
	private LinkedList<AutobahnPartSpawnInfo> nextParts = new LinkedList<AutobahnPartSpawnInfo>();

	/// <summary>
	/// Extends the selection list up to index without picking the same tile twice in a row: a
	/// repeat is bumped to the next tile modulo N. Example with N=4 in random mode: last 2, roll 2,
	/// becomes 3. Since the list only grows, NumStraightsAhead and CreateNextWorldTile agree on the
	/// tile at any index.
	/// </summary>
	WorldTile GetWorldTile(int index)
	{
		for (int N = mWorldTiles.Length; mSelectedWorldTiles.Count() <= index;)
		{
			int selected = randomizeWorldTiles ? UnityEngine.Random.Range(0, N) : (mSelectedWorldTiles.Count() % N);

			if (mSelectedWorldTiles.Count() > 0)
			{
				int last = mSelectedWorldTiles.Last();

				if (selected == last)
				{
					selected = (selected + 1) % N;
				}
			}

			mSelectedWorldTiles.Add(selected);
		}
		return mWorldTiles[mSelectedWorldTiles[index]];
	}

	/// <summary>
	/// Create receives the previous instance before mLastWorldTile is replaced, so tiles chain in
	/// order.
	/// </summary>
	WorldTileInstance CreateNextWorldTile()
	{
		var wt = GetWorldTile(mNextWorldTileIdx);
		++mNextWorldTileIdx;

		var wti = WorldTilePool.Spawn();
		wti.Create(wt, mLastWorldTile, true);
		mLastWorldTile = wti;

		return wti;
	}

    /// <summary>
    /// Counts straight, non-bridge parts at the head of the queue; if the queue runs out first it
    /// continues into the next tile's road part list up to its first curve, where bridges are not
    /// checked. AppendNextPart uses it to decide whether an open stretch fits before a curve.
    /// </summary>
    private int NumStraightsAhead()
	{
		int numParts = 0;

		var p = nextParts.First;
		while (p != null) {
			var i = p.Value;
			if (i.curved || i.bridge)
				return numParts;
			++numParts;
			p = p.Next;
		}

		if (mLastWorldTile != null) {
			var wt = GetWorldTile(mNextWorldTileIdx);
			var parts = wt.tileInfo.roadPartInfo;
			foreach (var part in parts) {
				if (part.curved) {
					break;
				}
				++numParts;
			}
		}

		return numParts;
	}

	/// <summary>
	/// Reports true when nothing is known about the next part (no tile), and AppendNextPart then
	/// closes open road unless an open curve prefab exists.
	/// </summary>
	bool IsNextPartCurvedOrUnknown()
	{
		if (nextParts.First != null) {
			return nextParts.First.Value.curved;
		}

		if (mLastWorldTile == null)
			return true;

		return NumStraightsAhead() == 0;
	}

	/// <summary>
	/// Used when neither tiles nor terrain supply parts. On closed road a roll of 0..99 gives 5%
	/// left curve, 5% right curve, 3% opening once ten parts have passed, otherwise straight. Open
	/// road runs 15 open parts then closes; coins are suppressed for counters 4..10 and switch side
	/// at 11.
	/// </summary>
	void AppendRandomPart()
	{
		if (mRoadOpen) {
			if (mRoadTypeCounter >= 4) {
				if (mRoadTypeCounter < 11) {
					mCoinLaneSign = 0;
				} else if (mRoadTypeCounter == 11) {
					mCoinLaneSign = -mPrevCoinLaneSign;
					mPrevCoinLaneSign = mCoinLaneSign;
				}
			}
			if (mRoadTypeCounter < 15) {
				var part = AppendPart(partOpen, 15.0f, 0.0f);
				part.centerHeight = 0.0f;
				part.isOpen = true;
				++mRoadTypeCounter;
			} else {
				// Close street
				var part = AppendPart(partOpenToBase, 15.0f, 0.0f);
				part.centerHeight = 0.0f;
				mRoadOpen = false;
				mRoadTypeCounter = 0;
			}
		} else {
			int r = UnityEngine.Random.Range (0, 100);
			if (r < 5) {
				// Curve left
				AppendCurve(partCurve15, 74.0f, 6.0f, 180.0f , -15.0f);
				++mRoadTypeCounter;
			} else if (r < 10) {
				// Curve right
				AppendCurve(partCurve15, 74.0f, 6.0f, 180.0f, 15.0f);
				++mRoadTypeCounter;
			} else if (r < 13 && mRoadTypeCounter >= 10) {
				// Open street
				var part = AppendPart(partOpenToBase, 15.0f, 180.0f);
				part.centerHeight = 0.0f;
				mRoadOpen = true;
				mRoadTypeCounter = 0;
			} else {
				// Straight
				AppendPart(partBase, 15.0f, 0.0f);
				++mRoadTypeCounter;
			}
		}
	}

	/// <summary>
	/// Takes the next queued part, refilling the queue from the next world tile or terrain batch
	/// when empty, and appends the matching prefab while updating open or closed road state and the
	/// coin side. Returns the new part, or null on the random-part path, when the queue stays
	/// empty, and after an opening transition even though one was appended.
	/// </summary>
	AutobahnPart AppendNextPart()
	{
		if (nextParts.Count == 0)
		{
			if (mLastWorldTile != null)
			{
                var nextWorldTile = CreateNextWorldTile();
                nextWorldTile.GetParts(nextParts);
            } else {
				if (terrainPart != null)
				{
					// Terrain mode reuses the same terrainPart: MoveParts, then a new batch and
					// the next round's seed.
					terrainPart.MoveParts();
					terrainPart.GetParts(nextParts);
					mTerrainSeed = terrainPart.GetSeed(mTerrainPartRound++);
                }
                else
                {
                    AppendRandomPart();
                    return null;
                }
			}


            if (nextParts.Count == 0)
				return null;
		}

		var p = nextParts.First.Value;
		nextParts.RemoveFirst();

		var cluster = mLastWorldTile;
		if (cluster != null)
		{
			// Lets the current tile spawn clusters up to the end of the part about to be appended.
			cluster.SpawnClusters(mNextPartOffset + p.length, 0);
		}

		if (p.curved)
		{
			AutobahnPart part;
			if (mRoadOpen && partCurveOpen15 != null)
			{
				part = AppendCurve(partCurveOpen15, p.length, p.posExtra, p.rot, p.curveDegree);
				// An open curve counts as five parts toward the open stretch and suppresses coins.
				mRoadTypeCounter += 5;
				mCoinLaneSign = 0;
				part.isOpen = true;
			}
			else
			{
				part = AppendCurve(partCurve15, p.length, p.posExtra, p.rot, p.curveDegree);
				++mRoadTypeCounter;
			}
			return part;
		} else
		{
			// orl is the open stretch length, at least 4; third marks where coin rules change.
			// Example: openRoadLength 15 gives third 4, so coins are suppressed for counters 4..10
			// and the side is negated on each part from 11 on.
			int orl = openRoadLength;
			if (orl < 4) {
				orl = 4;
			}
			int third = orl / 3 - 1;
			if (third < 1) {
				third = 1;
			}

			if (mRoadOpen) {
				if (mRoadTypeCounter >= third) {
					if (mRoadTypeCounter < orl - third) {
						mCoinLaneSign = 0;
					} else if (mRoadTypeCounter >= orl - third) {
						mCoinLaneSign = -mPrevCoinLaneSign;
						mPrevCoinLaneSign = mCoinLaneSign;
					}
				}
				// Stays open while short of orl, unless the next part is a curve, or unknown, and
				// no open curve prefab can carry it.
				if (mRoadTypeCounter < orl && (!IsNextPartCurvedOrUnknown() || partCurveOpen15 != null))
				{
				    var part = AppendPart(partOpen, 15.0f, 0.0f);
				    part.centerHeight = 0.0f;
				    part.isOpen = true;
				    ++mRoadTypeCounter;
					return part;
				} else
				{
					// Close road
					if (mCoinLaneSign == 0) {
						mCoinLaneSign = -mPrevCoinLaneSign;
						mPrevCoinLaneSign = mCoinLaneSign;
					}
					AutobahnPart part;
					part = AppendPart(partOpenToBase, 15.0f, 0.0f);
					part.centerHeight = 0.0f;
					mRoadOpen = false;
					mRoadTypeCounter = 0;
					return part;
				}
			} else {
				int r = UnityEngine.Random.Range (0, 100);
				// A roll below roadOpenProbability, in percent, queues an opening once ten parts
				// have passed.
				if (r < roadOpenProbability && mRoadTypeCounter >= 10) {
					mRoadOpeningQueued = true;
				}
				// Opening needs orl straight parts ahead, or just one when an open curve prefab
				// exists; collision and tutorial modes leave it queued.
				if (mRoadOpeningQueued && (NumStraightsAhead() >= orl || (partCurveOpen15 != null && (NumStraightsAhead() > 0)))) {
					// Open road
					if (!mCollisionMode && !tutorialMode) {
						mRoadOpeningQueued = false;
						if (partBaseToOpen != null)
						{
							var part = AppendPart(partBaseToOpen, 15.0f, 0.0f);
							part.centerHeight = 0.0f;
						} else
						{
							// Without a dedicated prefab the closing transition is reused, turned
							// 180 degrees.
							var part = AppendPart(partOpenToBase, 15.0f, 180.0f);
							part.centerHeight = 0.0f;
						}
						mRoadOpen = true;
						mRoadTypeCounter = 0;
						return null;
					}
				}

				// A bridge part becomes a bridge only when bit bridgeGroup of the terrain seed is
				// set. Example: bridgeGroup 2 with seed 5 (binary 101) gives a bridge; seed 3 does
				// not.
				if (p.bridge && p.bridgeGroup >= 0 && ((mTerrainSeed >> p.bridgeGroup) & 1) != 0) {
					var part = AppendPart(partBridge, 15.0f, 0.0f);
					part.isBridge = true;
					++mRoadTypeCounter;
					return part;
				} else {
					var part = AppendPart(partBase, 15.0f, 0.0f);
					++mRoadTypeCounter;
					return part;
				}
			}
		}
	}

	/// <summary>
	/// Registers the player car at the given road position and lane. Outside the tutorial the lane
	/// is unblocked, which clears its queues and resets its cars' speeds; in the tutorial the speed
	/// is saved. Zeroing mRoadExtraCrashed removes the extra road kept around a crash.
	/// </summary>
	public void InitPlayerCar(GameObject playerCar, float bahnPos, int lane)
	{
		var car = playerCar.GetComponent<Car>();
		mPlayerCar = car;
		car.Init(this, null, bahnPos, lane, car.speed, false);
        if (!tutorialMode)
        {
            UnblockLane(lane);
        }
        else
        {
            savedSpeed = mPlayerCar.speed;
        }
		mRoadExtraCrashed = 0;
	}

	private void RemoveParkingSpace()
	{
        // Hides the cached parking space renderers rather than despawning their objects.
        for (int i=0;i<mParkingSpaceRenderers.Count;++i)
        {
            foreach (var r in mParkingSpaceRenderers[i])
            {
                r.enabled = false;
            }
        }
	}

	/// <summary>
	/// Delays despawning: parts queue until mDespawnQueueMax are pending, then the oldest returns
	/// to its pools. One with a negative Start lies in the parking area, whose renderers are
	/// hidden. The reversed stretched part moves to the start of the following part, and that
	/// part's Prev link is cut so backward walks stop there.
	/// </summary>
	private void DespawnPart(AutobahnPart t)
	{
		if (t == null) {
			return;
		}
		if (mDespawnQueue.Count >= mDespawnQueueMax) {
			var apb = mDespawnQueue[0];
			if (apb.Start < 0.0f) {
				RemoveParkingSpace();
			}
			mDespawnQueue.RemoveAt(0);
			if (apb.Object != null) {
				mBahnPool.Despawn(apb.Object.transform);
			}
			apb.Despawn();

			UpdateStretchedPartBack(apb.Next);
			if (apb.Next != null) {
				apb.Next.Prev = null;
			}

			mAutobahnPartPool.Despawn(apb);
		}
		mDespawnQueue.Add(t);
	}

	public Car CreateCarFromQueueElement(SpawnQueue.Element e, Lane l)
	{
		if (mPlayerCar != null) {
			// SpawnCounter counts only while a player exists; LateUpdate compares it between
			// neighbouring lanes.
			l.SpawnCounter += 1;
		}
		// Queue positions are lane-relative, so the lane offset is added to get the road position.
		return CreateCar(e.prefab, e.pos + l.LaneOffset, l.LaneId);
	}

	// Update is called once per frame
	void UpdateCars () {

		float deltaTime = TimeManager.smoothDeltaTime;

		// Collect cars
		int n = 0;
		// Each lane appends its cars into mCarList starting at n and returns the new count, so all
		// lanes share one list.
		for (int i = 0; i < mLanes.Length; ++i)
		{
			n = mLanes[i].UpdateCars(deltaTime, mCarList, n);
		}
		// Update Cars
		for (int i = 0; i < n; ++i)
		{
			var car = mCarList[i];
			// Entries are nulled as they are used so the scratch list holds no cars between
			// frames.
			mCarList[i] = null;
			if (car != null) {
				car.DoUpdate(deltaTime);
			}
		}
	}

	void Update()
	{
		UpdateCars();

		if (tutorialMode) {
			UpdateTutorialMode();
		}

		// Update labels
        {
            // Labels live only between the first part's start and the last part's end; the
            // defaults 1 and 0 make that range empty when there are no parts.
            float firstPartOffset = 1f;
            float lastPartOffset = 0f;
            if (mParts.Count > 0)
            {
                firstPartOffset = mParts[0].Start;
                lastPartOffset = mParts[mParts.Count - 1].Start + mParts[mParts.Count - 1].Length;
            }
            float playerOffset = 27;
            float posmin = 0;
            float posmax = 0;

            if (mPlayerCar != null && mPlayerCar.AutobahnPart != null)
            {
                // posmin is the player's scored position, posmax the actual position on its
                // current part; sticky labels follow posmax.
                posmin = mPlayerCar.ScoredBahnPosition;
                float s;
                posmax = mPlayerCar.AutobahnPart.GetBahnPosition(mPlayerCar.transform.position, out s);
            }


            if (firstPartOffset < lastPartOffset) {
                int n = mLabels.Count;
                for (int i = 0; i < n; ++ i) {
                    var label = mLabels[i];
                    float pos = posmin;
                    if (label.Sticked) {
                        // A sticky label eases out to 27 units ahead of posmax over a quarter
                        // second of StickyTime, then stays there. Example: StickyTime 0.1 gives
                        // 0.4 of 27, about 10.8 ahead.
                        pos = posmax + playerOffset * Mathf.Min(label.StickyTime * 4.0f, 1.0f);
                    }
                    if (label.StickToPlayer && mPlayerCar != null) {
                        // A label bound to the player only moves forward.
                        if (pos > label.Position) {
                            label.Update(GetPart(pos), pos);
                        }
                    }
                    if (label.Position < firstPartOffset || label.Position > lastPartOffset) {
                        label.Despawn();
                    } else if (!label.Spawned) {
                        label.Spawn(GetPart(label.Position), infoTextPrefab);
                    }
                }
            }
        }
	}

	/// <summary>
	/// Spacing multiplier that shrinks with play time: with defaults it falls from 3 to its floor
	/// of 1 in two minutes, giving denser traffic, and a crash resets it to 3.
	/// </summary>
	public float trafficDistanceFact = 3.0f;
	public float trafficDistanceFactLossPerMinute = 1.0f;
	float mTimeForHonks;
	public int roadOpenProbability = 3;
	public float maxTimeBetweenHonks = 8.0f;
	public float minTimeBetweenHonks = 3.0f;

	void LateUpdate()
	{
		float playerSpeed = 0.0f;

		if (mPlayerCar != null)
		{
			trafficDistanceFact -= trafficDistanceFactLossPerMinute * Time.deltaTime / 60.0f;
			if (trafficDistanceFact <= 1.0f) {
				trafficDistanceFact = 1.0f;
			}
			playerSpeed = mPlayerCar.speed;
            if (mPlayerCar.HasCrashed) {
                trafficDistanceFact = 3.0f;
            }
			// While the player is in an oncoming lane, the car GetNextCar returns for its position
			// honks: never before minTimeBetweenHonks, then with 20% chance per frame, and always
			// after maxTimeBetweenHonks.
			if (mPlayerCar.Lane < 0)
			{
				mTimeForHonks += Time.deltaTime;
				if (mTimeForHonks > minTimeBetweenHonks) {
					if (mTimeForHonks > maxTimeBetweenHonks || UnityEngine.Random.Range(0.0f, 1.0f) > 0.8f) {
						var lane = GetLane(mPlayerCar.Lane);
						if (lane != null) {
							var nextCar = lane.GetNextCar(mPlayerCar.BahnPosition);
							if (nextCar != null) {
								nextCar.Honk();
								mTimeForHonks = 0.0f;
							} else {
								Debug.Log("Car not null");
							}
						}
					}
				}
			}
		}

		// Move lane camera positions for next lane speed
		for (int i = 0; i < mLanes.Length; ++i)
		{
			var lane = mLanes[i];
			// Lane offsets advance at lane speed, so queue elements stored relative to a lane move
			// along with its traffic.
			lane.LaneOffset += Time.deltaTime * lane.LaneSpeed;
		}

		// Get bahn position
		float bahnPos = 0.0f;
		Car pCar = mPlayerCar;
		if (pCar != null) {
			bahnPos = pCar.BahnPosition;

			pCar.UpdateCamera(cameraObj, curvedWorldPivot);
		} else if (autobahnCamera != null) {
			bahnPos = autobahnCamera.bahnPosition;
		}

		// Move background
		if (pCar != null && backgroundPlane != null)
		{
			Vector3 pos = pCar.transform.position;
			// Snaps the background to a 40-unit grid under the player so it follows in steps.
			// Example: x 93 gives 80.
			float x = Mathf.Floor(pos.x / 40.0f) * 40.0f;
			float z = Mathf.Floor(pos.z / 40.0f) * 40.0f;
			backgroundPlane.transform.position = new Vector3 (x, backgroundPlane.transform.position.y, z);
		}

		// Keeps at least one part; removed parts are flagged and go through DespawnPart's delay
		// queue.
		while (mParts.Count > 1 && mParts[0].Start + mParts[0].Length < bahnPos - mRoadBehind) {
			var apb = mParts [0];
			mParts.RemoveAt (0);
			apb.Removed = true;
			DespawnPart (apb);
		}

		// At most one part is appended per frame.
		if (mNextPartOffset < bahnPos + mRoadAhead) {
			AppendNextPart ();
		}

		// Spawn cars
		float firstPartOffset = 1.0f;
		float lastPartOffset = 0.0f;
		float lastPartMiddle = 0.0f;
		if (mParts.Count > 0) {
			firstPartOffset = mParts [0].Start;
			lastPartOffset = mParts [mParts.Count - 1].Start - mRoadAheadSpawnBuffer;
			lastPartMiddle = mParts [mParts.Count - 1].Start + mParts [mParts.Count - 1].Length * 0.5f;
		}

		if (firstPartOffset < lastPartOffset) {
			// Player crashed sets lastPartOffset further back and firstPartOffset further ahead
			if (mPlayerCar != null && mPlayerCar.HasCrashed && mPlayerCar.AutobahnPart != null) {
				var camOrient = GameCamera.mainCameraTransform.TransformDirection(Vector3.forward);
				camOrient.y = 0.0f;
				camOrient.Normalize();

				var bahnOrient = mPlayerCar.AutobahnPart.GetCarDirection(mPlayerCar.BahnPosition);

				var d = Vector3.Dot(camOrient, bahnOrient);
				if (d < 0.0f && mDespawnQueue.Count > 0) {
					firstPartOffset -= mRoadAhead + mRoadExtraCrashed;
				} else {
					lastPartOffset += mRoadExtraCrashed;
					lastPartMiddle += mRoadExtraCrashed;
				}
			}

			for (int laneIndex = 5; laneIndex >= 0; --laneIndex) {
				var lane = mLanes [laneIndex];
				SpawnQueue queue;
				float queueStart;
				float queueDir;
				float queueRoadOffset;
				// Lanes faster than the player fill from behind the window (queueDir 1), slower
				// ones, including every oncoming lane, from ahead (queueDir -1), and the unused
				// queue is cleared. queueRoadOffset is the point new elements are placed beyond.
				if (lane.LaneSpeed > playerSpeed) {
					queue = lane.QueueBehind;
					lane.QueueAhead.Clear ();
					queueStart = firstPartOffset;
					queueDir = 1.0f;
					queueRoadOffset = ((mPlayerCar != null) ? queueStart : lastPartOffset) - lane.LaneOffset;
				} else {
					queue = lane.QueueAhead;
					lane.QueueBehind.Clear ();
					queueStart = lastPartOffset;
					if (lane.LaneSpeed < 0.0f) {
						queueStart = lastPartMiddle;
					}
					queueDir = -1.0f;
					queueRoadOffset = ((mPlayerCar != null) ? queueStart : firstPartOffset) - lane.LaneOffset;
				}
				const int CarsInRow = 2;
				float trafficDistanceFactForLane = 1.0f;
				// Oncoming lanes (indexes 0..2) always keep at least triple spacing. Example:
				// trafficDistanceFact 1.5 gives minDistance 112.5 on lanes 1..3 but 225 on
				// oncoming ones.
				if (laneIndex < 3) {
					trafficDistanceFactForLane = 3.0f;
				}
				float trafficLimit = Mathf.Max(trafficDistanceFact, trafficDistanceFactForLane);
				float minDistance = 75.0f * trafficLimit;
				// Loops until an iteration neither creates a car nor queues a new element, so
				// several cars can enter in one frame.
				while (true) {
					bool didSpawn = false;
					if (queue.Empty == false) {
						var next = queue.First;
						// True once the queued element lies wholly inside the window: its edge
						// nearest the window, pos minus half its length along queueDir, has passed
						// queueStart.
						if (queueDir * (next.pos + lane.LaneOffset - next.length * 0.5f * queueDir) > queueDir * queueStart) {
							queueRoadOffset = next.pos - next.length * 0.5f * queueDir;

							bool spawn = !lane.Blocked;

							// A crashed lane still lets cars through while CrashCounter counts
							// down, then stops.
							if (spawn == true && lane.Crashed) {
								if ((lane.CrashCounter--) <= 0) {
									spawn = false;
								}
							}

							bool deleteFirst = false;
							// Collision mode discards queued cars on the player's side, or on both
							// sides when mCollisionSide is 0.
							if (mCollisionMode) {
								if (lane.LaneId < 0 && mCollisionSide <= 0) {
									deleteFirst = true;
								}
								if (lane.LaneId > 0 && mCollisionSide >= 0) {
									deleteFirst = true;
								}
							} else {
								var posOnRoad = next.pos + lane.LaneOffset;
								var minDistYet = minDistance + next.length;

								var prevLane = GetLane(lane.LaneId - 1);
								var nextLane = GetLane(lane.LaneId + 1);
								if (mPlayerCar == null || !mPlayerCar.HasCrashed) {
									// A lane more than CarsInRow spawns ahead of a neighbour drops
									// its queued car, which keeps the lanes roughly even.
									deleteFirst = deleteFirst || (((prevLane != null) && (lane.SpawnCounter > prevLane.SpawnCounter + CarsInRow)));
									deleteFirst = deleteFirst || (((nextLane != null) && (lane.SpawnCounter > nextLane.SpawnCounter + CarsInRow)));

									if (spawn == true) {
										if (mPlayerCar == null) {
											spawn = !(((prevLane != null && prevLane.HasCarInRange(posOnRoad - minDistYet * 0.5f, posOnRoad + minDistYet * 0.5f)) || 
												((nextLane != null && nextLane.HasCarInRange(posOnRoad - minDistYet * 0.5f, posOnRoad + minDistYet * 0.5f)))));
                                        } else
                                        {
                                            // With a player, the other two lanes of the same
                                            // carriageway are checked, wrapping within the group
                                            // of three. Example: index 0 checks 2 and 1, index 4
                                            // checks 3 and 5.
                                            int prevLaneId = (laneIndex / 3 * 3) + (laneIndex + 3 - 1) % 3;
                                            int nextLaneId = (laneIndex / 3 * 3) + (laneIndex + 3 + 1) % 3;
                                            Lane superPrevLane = mLanes[prevLaneId];
                                            Lane superNextLane = mLanes[nextLaneId];

                                            // The checked range scales with index distance: 0.75
                                            // of half the spacing for an adjacent lane, 1.5 for
                                            // the lane two away. Spawning is refused only when
                                            // both other lanes have a car in range.
                                            var prevFac = minDistYet * 0.5f * (1.0f + ((0.75f * (float)(Mathf.Abs(laneIndex - prevLaneId))) - 1));
                                            var nextFac = minDistYet * 0.5f * (1.0f + ((0.75f * (float)(Mathf.Abs(laneIndex - nextLaneId))) - 1));
                                            spawn = !(superPrevLane.HasCarInRange(posOnRoad - prevFac, posOnRoad + prevFac) &&
                                                    superNextLane.HasCarInRange(posOnRoad - nextFac, posOnRoad + nextFac));
                                        }
									}

								}

							}				

							if (spawn == true && deleteFirst == false) {
								var d = CreateCarFromQueueElement (next, lane);
								queue.RemoveFirst ();
								didSpawn = true;
							} else if (deleteFirst == true) {
								queue.RemoveFirst ();
							} else {
								// A car that may not spawn is held at the window edge, in lane
								// coordinates, and retried next frame.
								next.pos = queueStart - lane.LaneOffset;
							}
						}
					}
					if (queue.Empty == true) {

						float r = UnityEngine.Random.Range (0.0f, 2.0f);
						// The new element goes outside the window, 15 to 65 units times
						// trafficLimit beyond queueRoadOffset against queueDir. Example:
						// trafficLimit 1 and r 1 place it 40 units out.
						float srp = queueRoadOffset - 15.0f * queueDir * trafficLimit - r * 25.0f * queueDir * trafficLimit;
						var carType = overwriteCar;
						if (carType == null) {
							float carFactSum = mCarFactSum;
							float currentCarFact = 0.0f;
							// Truck weight is added only outside indexes 2 and 3 (lanes -1 and 1),
							// and on index 5 (lane 3) only at non-negative positions.
							if(laneIndex != 2 && laneIndex != 3) {
								if (laneIndex != 5 || srp >= 0.0f) {
									carFactSum += mTruckFactSum;
								}
							}
							float r2 = UnityEngine.Random.value * carFactSum;

							// Keeps the last prefab whose running weight before it is not above
							// r2. Example: weights 2 then 1 with r2 1 pick the first, with r2 2.5
							// the second.
							for (int i = 0; i < mCarsAndTrucks.Count; ++i) {
								if (r2 < currentCarFact) {
									break;
								}
								carType = mCarsAndTrucks[i];
								currentCarFact += carType.carSpawnFact;
							}
						}
                        if (carType != null)
                        {
                            var l = carType.length;
                            var e = SpawnQueue.Element.Spawn();
                            e.Init(srp, l, carType, UnityEngine.Random.Range(0, SemiRandom.MaxSeed));
                            queue.AddFirst(e);
                            didSpawn = true;
                        }
					}
					if (didSpawn == false) {
						break;
					}
				}
			}

            // Collectables		
            while (!mCollectableSpawnQueue.IsEmpty && mCollectableSpawnQueue.Peek().Key < lastPartOffset) {
				var kv = mCollectableSpawnQueue.Peek();
				float pos = kv.Key;
				var qc = mCollectableSpawnQueue.DequeueValue();
				var part = GetPart(pos);
				if (part != null) {
					part.SpawnCollectable(qc.prefab, pos, qc.lane);
				}
			}
		}
	}

	GameObject AppendEditorObject(Transform baseObj, Vector3 pos, Quaternion rot)
	{
		// Editor objects are plain instances under this transform, named by a zero-padded counter
		// such as Road007.
		var obj = GameObject.Instantiate(baseObj.gameObject, pos, rot);
		obj.transform.parent = this.transform;
		obj.name = "Road" + mChildObjectId.ToString("D3");
		++mChildObjectId;
		return obj;
	}

	AutobahnPartInfo AppendEditorPart(Transform baseObj, float len, float rot)
	{
		// Same placement as AppendPart, without pools or part records.
		var pos = mNextPartPosition;
		var or = Quaternion.Euler(0.0f, mNextPartRotation, 0.0f);
		var or0 = or;
		pos += or * new Vector3(0.0f, 0.0f, len * 0.5f);
		or = Quaternion.Euler(0.0f, rot, 0.0f) * or;
		var obj = AppendEditorObject(baseObj, pos, or);
		mNextPartOffset += len;
		mNextPartPosition += or0 * new Vector3(0.0f, 0.0f, len);

		return obj.GetComponent<AutobahnPartInfo>();
	}

	AutobahnPartInfo AppendEditorCurve(Transform baseObj, float len, float posExtra, float rot, float curveDegree)
	{
		// Same geometry as AppendCurve, where the radius and end point are worked through.
		var pos = mNextPartPosition;
		var or = Quaternion.Euler(0.0f, mNextPartRotation, 0.0f);
		var or0 = or;
		pos += or * new Vector3(0.0f, 0.0f, (len + posExtra) * 0.5f);
		or = Quaternion.Euler(0.0f, rot, 0.0f) * or;
		var obj = AppendEditorObject(baseObj, pos, or);
		if (curveDegree < 0.0f) {
			obj.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		} else {
			obj.transform.localScale = Vector3.one;
		}
		var info = obj.GetComponent<AutobahnPartInfo>();
		info.curveDegree = curveDegree;
		float radius = 0.63661975f / curveDegree * 90.0f * len;
		mNextPartOffset += len;
		mNextPartPosition += or0 * new Vector3((1.0f - Mathf.Cos(curveDegree * Mathf.Deg2Rad)) * radius, 0.0f, Mathf.Sin(curveDegree * Mathf.Deg2Rad) * radius);
		mNextPartRotation += curveDegree;

		return info;
	}

	// Only used for project-building
	int mChildObjectId = 0;

	public void BuildEditorRoad()
	{
		// Replaces this object's children with a random road of at least 16 parts, continuing
		// until the net count of 15-degree curves is a multiple of six, a heading in 90-degree
		// steps, and the road is closed. An empty RoadZZZ marker is left at the end position and
		// the build cursor is reset.
		int partsToBuild = 16;
		int i = 0;
		int dir = 0;
		mChildObjectId = 0;
		mNextPartPosition = Vector3.zero;
		mNextPartRotation = 0.0f;
		bool roadOpen = false;
		int roadCounter = 0;	// increased for each road part

		var children = new List<GameObject>();
		foreach (Transform child in this.transform) {
			children.Add(child.gameObject);
		}
		children.ForEach(child => GameObject.DestroyObject(child.gameObject));

		while (i < partsToBuild || ((Mathf.Abs(dir) % 6) != 0) || roadOpen) {
			if (roadOpen) {
				if (roadCounter < 15) {
					AppendEditorPart(partOpen, 15.0f, 0.0f);
					++roadCounter;
				} else {
					AppendEditorPart(partOpenToBase, 15.0f, 0.0f);
					roadOpen = false;
					roadCounter = 0;
				}
			} else {
				int r = UnityEngine.Random.Range (0, 100);
				if (r < 5) {
					AppendEditorCurve(partCurve15, 74.0f, 6.0f, 180.0f , -15.0f);
					--dir;
					++roadCounter;
				} else if (r < 10) {
					AppendEditorCurve(partCurve15, 74.0f, 6.0f, 180.0f, 15.0f);
					++dir;
					++roadCounter;
				} else if (r < 13 && roadCounter >= 10) {
					AppendEditorPart(partOpenToBase, 15.0f, 180.0f);
					roadOpen = true;
					roadCounter = 0;
				} else {
					AppendEditorPart(partBase, 15.0f, 0.0f);
					++roadCounter;
				}
			}
			++i;
		}

		var go = new GameObject();
		go.name = "RoadZZZ";
		go.transform.parent = this.transform;
		go.transform.position = mNextPartPosition;

		mNextPartPosition = Vector3.zero;
		mNextPartRotation = 0.0f;
	}

	/// <summary>
	/// Binary search over mParts by Start and Length, relying on order and contiguity. A miss
	/// returns null unless the player has crashed: then a position past the end resolves to the
	/// stretched dummy part, and one before the start walks back through Prev links of parts still
	/// waiting in the despawn queue.
	/// </summary>
	public AutobahnPart GetPart(float pos)
	{
		// binary search for the part
		int min = 0;
		int max = mParts.Count - 1;
		while (max >= min) {
			int m = min + (max - min) / 2;
			var part = mParts [m];
			if (pos < part.Start) {
				max = m - 1;
			} else if (pos >= part.Start + part.Length) {
				min = m + 1;
			} else {
				return part;
			}
		}

		if (mParts.Count > 0 && mPlayerCar != null && mPlayerCar.HasCrashed)
		{
			if (max != -1) {
				return mStretchedPartInfo;
			} else
			{
				var part = mParts[0];
				while (pos < part.Start && part.Prev != null)
				{
					part = part.Prev;
				}
				return part;
			}
		}

		return null;
	}

	public AutobahnPart GetPart(float pos, AutobahnPart cur)
	{
		// Walks Prev and Next from a nearby part, cheap when the target is close; running off the
		// linked list falls back to the binary search.
		if (cur == null) {
			return GetPart(pos);
		}
		if (pos < cur.Start) {
			return GetPart(pos, cur.Prev);
		} else if (pos >= cur.Start + cur.Length) {
			return GetPart(pos, cur.Next);
		} else {
			return cur;
		}
	}

    private void MoveStretchedPartTo(AutobahnPart prev, Vector3 pos, Quaternion rot)
    {
        // Re-creates the dummy record after each append: it starts where prev ends and is 100000
        // long, so far-off positions still resolve. The scene object is instantiated once and
        // moved afterwards.
        if (mStretchedPart == null) {
            if (partBaseStretched == null) {
                return;
            }
            mStretchedPart = GameObject.Instantiate(partBaseStretched.gameObject, pos, rot).transform;
        } else
        {
            mStretchedPart.position = pos;
            mStretchedPart.rotation = rot;
        }

        mAutobahnPartPool.Despawn(mStretchedPartInfo);
        mStretchedPartInfo = mAutobahnPartPool.Spawn();
        mStretchedPartInfo.Init(prev.Id + 1, prev.Start + prev.Length, 100000.0f, pos, rot, mStretchedPart.gameObject);
        mStretchedPartInfo.dummy = true;
        mStretchedPartInfo.Prev = prev;
    }

    private void UpdateStretchedPartBack(AutobahnPart nextPart)
    {
        var pos = nextPart.StartPos;
        // Turned 180 degrees at the start of the new first part, so it extends backwards behind
        // the road.
        var rot = Quaternion.Euler(0.0f, 180.0f, 0.0f) * nextPart.Rotation;
        if (mStretchedPartBack == null) {
            if (partBaseStretched == null) {
                return;
            }
            mStretchedPartBack = GameObject.Instantiate(partBaseStretched.gameObject, pos, rot).transform;
        } else
        {
            mStretchedPartBack.position = pos;
            mStretchedPartBack.rotation = rot;
        }
    }

	private AutobahnPart AppendPart(Transform baseObj, float len, float rot)
	{
		// The model is centred half a length ahead along the current heading; rot turns only the
		// model, while the record and cursor use the unturned heading. Example: heading 0 at z 30
		// and len 15 put the model at z 37.5 and the next start at z 45.
		var pos = mNextPartPosition;
		var or = Quaternion.Euler(0.0f, mNextPartRotation, 0.0f);
		var or0 = or;
		pos += or * new Vector3(0.0f, 0.0f, len * 0.5f);
		or = Quaternion.Euler(0.0f, rot, 0.0f) * or;
		var obj = mBahnPool.Spawn (baseObj, pos, or).gameObject;
		AutobahnPart part = mAutobahnPartPool.Spawn();
		part.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, or0, obj);
		if (mParts.Count > 0)
		{
			part.Prev = mParts[mParts.Count - 1];
			part.Prev.Next = part;
		}
		mParts.Add(part);
		mNextPartOffset += len;
		mNextPartPosition += or0 * new Vector3(0.0f, 0.0f, len);

        MoveStretchedPartTo(part, mNextPartPosition, Quaternion.Euler(0, mNextPartRotation, 0));

		SpawnCollectables(part);
		SpawnTrees(part);

		// The previous bridge's transition is set once its successor exists; the new part is
		// tested by its BridgePart component because AppendNextPart sets isBridge only after this
		// returns.
		if (part.Prev != null && part.Prev.isBridge) {
			var prevPart = part.Prev;
			var prevBridge = prevPart.Object.GetComponent<BridgePart>();
			if (prevBridge != null) {
				bool prevIsBridge = prevPart.Prev != null && prevPart.Prev.isBridge;
				bool nextIsBridge = obj.GetComponent<BridgePart>() != null;
				prevBridge.SetTransition(prevIsBridge, nextIsBridge);
			}
		}
		return part;
	}

	public bool CanDespawn(AutobahnPart oldPart, AutobahnPart newPart, bool reversed, float bahnPos)
	{
		// Before a crash everything may despawn. Afterwards a forward-moving object must be
		// mRoadExtraCrashed past the last part's end, and a reversed one that far before the
		// earliest part, counting parts pending despawn.
		if (mPlayerCar == null || !mPlayerCar.HasCrashed) {
			return true;
		}
		var last = LastActivePart;
		if (!reversed) {
			if (last == null) {
				return true;
			}
			return bahnPos > last.Start + last.Length + mRoadExtraCrashed;
		} else {
			float first;
			if (mDespawnQueue.Count > 0) {
				first = mDespawnQueue[0].Start;
			} else {
				if (mParts.Count > 0) {
					first = mParts[0].Start;
				} else {
					return true;
				}
			}
			return bahnPos < first - mRoadExtraCrashed;
		}
	}

	public AutobahnPart LastActivePart
	{
		get
		{
			if (mParts.Count > 0) {
				return mParts [mParts.Count - 1];
			} else {
				return null;
			}
		}
	}

    private List<Renderer[]> mParkingSpaceRenderers = new List<Renderer[]>();
    public List<GameObject> parkingSpaceObjects = new List<GameObject>();

	private static float GetTimeForDistance(float s, float v, float a)
	{
        // Solves s = v t + a t^2 / 2 for t, or s / v without acceleration. Example: s 100, v 20, a
        // 2 give (sqrt(800) - 20) / 2, about 4.14 s.
        if (a > Mathf.Epsilon) {
            return (Mathf.Sqrt(2.0f * a * s + v * v) - v) / a;
        } else {
            return s / v;
        }
	}

	private void SpawnCollectables(AutobahnPart newPart)
	{
		// Fills 15-unit coin slots up to the new part's end: each slot rolls a lane, skips the
		// coin if traffic will be there when the player arrives, and otherwise places it, adding a
		// nearby cone for IceTruck players.
		if (spawnCollectables == false) {
			return;
		}

		bool coneOnly = mPlayerCar != null && mPlayerCar.GetComponent<IceTruck>() != null;

		float newPartEnd = newPart.Start + newPart.Length;
		while (mNextCoin < newPartEnd) {
			// The roll is -5..3: negative repeats the last lane (5 in 9), 0 leaves the slot empty,
			// 1..3 picks a lane. On the left side after a coin it widens to -10..3, so rows repeat
			// 10 times in 14.
			int maxFact = -5;
			if (mCoinLaneSign == -1 && mLastCoinLane != 0) {
				maxFact = -10;
			}
			int r = UnityEngine.Random.Range(maxFact, 4);
			if (r < 0) {
				r = mLastCoinLane;
			}
			if (r > 0) {
				bool noCoins = false;
				// Only positive-side lanes are checked. t is when the player reaches the slot, and
				// diff is where a lane car must be now to be there at t, tested over the
				// collectable's length.
				if (r * mCoinLaneSign > 0 && mPlayerCar != null) {
					var lane = GetLane(r * mCoinLaneSign);
					float deltaS = mNextCoin - mPlayerCar.BahnPosition;
					float playerSpeed = mPlayerCar.speed;
					float playerA = mPlayerCar.acceleration;
					// find time t: s = (v + a/2 * t) * t
					// a = 0 -> t = s / v
					// a != 0 -> t = (sqrt(2 * a * s + v^2) - v)/a
					float t = GetTimeForDistance(deltaS, playerSpeed, playerA); //Time

					float diff = mNextCoin - lane.LaneSpeed * t;
					noCoins = lane.HasCarInRange(diff - mNextCollectable.length * 0.5f, diff + mNextCollectable.length * 0.5f);
				} else if (mPlayerCar == null) {
					noCoins = true;
				}
				if (mCollisionMode) {
					noCoins = true;
				}
				// Tutorial mode places no coins, returning before the slot advances.
				if (tutorialMode) {
					return;
				}
				if (noCoins == false) {
					var part = GetPart(mNextCoin, newPart);
					part.SpawnCollectable(mNextCollectable, mNextCoin, GetLane(r * mCoinLaneSign));
					ChooseNextCollectable();
					// A cone follows a coin only within 10 units of mNextCone and then jumps 300
					// ahead; each skipped slot pushes the cone 15 further.
					if (coneOnly && mNextCone < newPartEnd) {
						if (Mathf.Abs(mNextCone - mNextCoin) <= 10.0f) {
							part.SpawnCone(mNextCone, GetLane(UnityEngine.Random.Range(0, 3) * mCoinLaneSign), conePrefab);
							mNextCone += 300.0f;
						}
					}
				} // spawn coins not in traffic
				else {
					mNextCone += 15.0f;
				}
			} else {
				mNextCone += 15.0f;
			}
			mLastCoinLane = r;
			mNextCoin += 15.0f;
		}
	}

	private void ExitTutorialMode() {
		if (tutorialMode == false) {
			return;
		}
		// Unblocks lanes 1..3 (indexes 3..5), hides the arrows and resets the multiplier reducer
		// to the current scored position.
		tutorialMode = false;
		for (int i = 3; i < mLanes.Length; ++ i) {
			mLanes[i].Blocked = false;
		}
		Tooltip.Instance.HideTooltiparrow();
		CandyInGameUI.Instance.HideArrow();
		// reset multiplicator deduction
		mPlayerCar.playerCar.MultiplicatorReducer = mPlayerCar.ScoredBahnPosition;
	}

	private void UpdateTutorialMode() {
		// Holds the player at initial speed each frame. The Initial phase shows the lane arrow
		// while in lane 3 and flips its direction once the player leaves it; in ChangedLane,
		// leaving lane 2 ends the tutorial.
		if (mPlayerCar != null) {
			mPlayerCar.speed = mPlayerCar.initialSpeed;

			// reset multiplicator deduction
			mPlayerCar.playerCar.MultiplicatorReducer = mPlayerCar.ScoredBahnPosition;
		}

		if (mTutorialModePhase == TutorialModePhase.Initial) {
			if (mPlayerCar != null) {
				if (mPlayerCar.Lane == 3) {
                    if (Tooltip.Instance != null && Tooltip.Instance.switchLaneArrow != null)
                    {
						Tooltip.Instance.switchLaneArrow.gameObject.SetActive(true);
                    }
                    if (CandyInGameUI.Instance != null) {
						CandyInGameUI.Instance.ShowArrow();
                    }
				} else {
					mTutorialModePhase = TutorialModePhase.ChangedLane;

                    if (Tooltip.Instance != null && Tooltip.Instance.switchLaneArrow != null)
                    {
						Tooltip.Instance.SwitchDirection();
                    }
                    if (CandyInGameUI.Instance != null) {
						CandyInGameUI.Instance.SwitchDirection();
                    }
				}
			}
		} else if (mTutorialModePhase == TutorialModePhase.ChangedLane) {
			if (mPlayerCar != null && mPlayerCar.Lane != 2) {
				ExitTutorialMode();
			}
		}
	}

	private void SpawnTrees(AutobahnPart newPart)
	{
		// Skips the parking area, where Start is negative. For each of the six lanes, trees go
		// every 4.2 to 4.5 units along the part on that lane's side, with a lateral offset from
		// 4.2 up to 15 + 1.5 * |laneId|, so lane 3 reaches 19.5.
		if (trees.Count == 0 || newPart.Start < 0.0f) {
			return;
		}
		const float MinOffset = 4.2f;
		const float MaxOffset = 4.5f;
		float offsetLimit = MinOffset;
		float minDistOnRoad = offsetLimit;
		float maxDistOnRoad = 15.0f;
		for (int laneId = -3; laneId <= 3; ++laneId) {
			if (laneId == 0) {
				continue;
			}
			float posOnRoad = newPart.Start + UnityEngine.Random.Range(MinOffset, MaxOffset);
			while (posOnRoad < newPart.Start + newPart.Length) {
				float side = laneId <= 0 ? -1.0f : 1.0f;
				float posBeside = side * UnityEngine.Random.Range(minDistOnRoad, maxDistOnRoad + Mathf.Abs(laneId) * 1.5f);
				newPart.SpawnTree(trees[UnityEngine.Random.Range(0, trees.Count)], posOnRoad, posBeside);

				posOnRoad += UnityEngine.Random.Range(MinOffset, MaxOffset);
			}
		}
	}

	void SpawnCones(AutobahnPart newPart)
	{
		// Places a cone every 500 units in a random lane -3..2.
		float newPartEnd = newPart.Start + newPart.Length;
		while (mNextCone < newPartEnd) {
			var part = GetPart(mNextCone, newPart);
			part.SpawnCone(mNextCone, GetLane(UnityEngine.Random.Range(-3, 3)), conePrefab);
			mNextCone += 500.0f;
		}
	}

	public Car CreateCar(Car carType, float pos, int lane)
	{
		// Returns null when traffic is off or the after-crash cap is hit; with no covering part
		// the car spawns at objectSpawnPos.
		if (spawnTraffic == false) {
			return null;
		}

		if (mPlayerCar != null && mPlayerCar.HasCrashed) {
			if ((++mCarsAfterCrash) > mMaxCarsAfterCrash) {
				return null;
			}
		}

		bool reverse = lane < 0;
		var part = GetPart(pos);

		var spawnPos = objectSpawnPos;
		var spawnRot = Quaternion.identity;

		if (part != null) {
			float posBoost = pos;
			var spawnPart = part;
			var truck = carType.GetComponent<Truck>();
			// Trucks are placed half their hanger length further along their driving direction,
			// while Init still gets the unshifted position.
			if (truck != null) {
				float ld = reverse ? -1.0f : 1.0f;
				posBoost += truck.hangerLength * 0.5f * ld;
				spawnPart = GetPart(posBoost, part);
				if (spawnPart == null) {
					spawnPart = part;
				}
			}
			spawnPos = spawnPart.GetCarPosition(posBoost, lane);
			spawnRot = spawnPart.GetCarRotation(posBoost);

			spawnRot *= lane < 0 ? carType.modelRotationReversed : carType.modelRotation;
		}

		var laneObj = GetLane(lane);

		var carObj = mVehiclesPool.Spawn (carType.transform, spawnPos, spawnRot).gameObject;
		var car = carObj.GetComponent<Car> ();
		car.Init (this, part, pos, lane, Mathf.Abs(laneObj.LaneSpeed), reverse);

		car.LaneEntry = laneObj.InsertCarEntry (car);

		// For oncoming cars, collectables where the car will meet the player are removed. Example:
		// 200 ahead, player 30, lane -35 give closing speed 65, about 3.08 s without acceleration,
		// so meetPos lies about 108 before pos.
		if (mPlayerCar != null && lane < 0) {
			float playerSpeed = mPlayerCar.speed;
			float laneSpeed = laneObj.LaneSpeed;
			float playerA = mPlayerCar.acceleration;

			float dist = pos - mPlayerCar.BahnPosition;
			float diffSpeed = playerSpeed - laneSpeed;

			float meetTime = GetTimeForDistance(dist, diffSpeed, playerA);

			float meetPos = pos + laneSpeed * meetTime;

			laneObj.RemoveCollectablesInRange(meetPos - car.length * 0.5f, meetPos + car.length * 0.5f);
		}

        // With friend profiles loaded, one car at a time on the coin side gets a random friend
        // avatar, with a 25% chance per eligible car.
        if (mPlayerCar != null && mFriendSet.Count != 0)
        {
            bool showProfile = false;

            if (mCoinLaneSign > 0)
            {
                showProfile = lane > 0;
            }
            else if (mCoinLaneSign < 0)
            {
                showProfile = lane < 0;
            }

            if (mActiveCarAvatar == null || mActiveCarAvatar.Active == false)
            {
                CarAvatar newCarAvatar = car.GetComponent<CarAvatar>();
                if (newCarAvatar != null)
                {
                    if (showProfile)
                    {
                        float p = 0.25f;
                        float r = UnityEngine.Random.value;
                        if (r < p)
                        {
                            newCarAvatar.SetProfile(mFriendSet[UnityEngine.Random.Range(0, mFriendSet.Count)]);
                            mActiveCarAvatar = newCarAvatar;
                        }
                    }
                }
            }
        }

		return car;

	}

	private AutobahnPart AppendCurve(Transform baseObj, float len, float posExtra, float rot, float curveDegree)
	{
		var pos = mNextPartPosition;
		var or = Quaternion.Euler(0.0f, mNextPartRotation, 0.0f);
		var or0 = or;
		// Like AppendPart, but the model centre uses len + posExtra and a negative angle mirrors
		// the model on x.
		pos += or * new Vector3(0.0f, 0.0f, (len + posExtra) * 0.5f);
		or = Quaternion.Euler(0.0f, rot, 0.0f) * or;
		var obj = mBahnPool.Spawn (baseObj, pos, or).gameObject;
		if (curveDegree < 0.0f) {
			obj.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		} else {
			obj.transform.localScale = Vector3.one;
		}
		AutobahnPart part = mAutobahnPartPool.Spawn();
		part.Init(mNextPartId++, mNextPartOffset, len, mNextPartPosition, or0, obj);
		if (mParts.Count > 0)
		{
			part.Prev = mParts[mParts.Count - 1];
			part.Prev.Next = part;
		}

		part.curved = true;
		part.curveDegree = curveDegree;

		mParts.Add(part);

		SpawnCollectables(part);
		SpawnTrees(part);

		// The end point follows a circular arc of radius len * (180 / pi) / curveDegree. Example:
		// len 74 at 15 degrees gives radius about 282.7, an end offset of about 9.6 sideways and
		// 73.2 forward, and the heading turns by 15.
		float radius = 0.63661975f / curveDegree * 90.0f * len;
		mNextPartOffset += len;
		mNextPartPosition += or0 * new Vector3((1.0f - Mathf.Cos(curveDegree * Mathf.Deg2Rad)) * radius, 0.0f, Mathf.Sin(curveDegree * Mathf.Deg2Rad) * radius);
		mNextPartRotation += curveDegree;

        MoveStretchedPartTo(part, mNextPartPosition, Quaternion.Euler(0, mNextPartRotation, 0));

		return part;
	}

	IEnumerator DecelerateCars(IList<Car> cars, float a, float duration)
	{
		// Lowers each car's speed by a per second every frame until duration has passed;
		// UnblockLane restores lane speed.
		int numCars = cars.Count;
		for (float time = 0.0f; time < duration; ) {
			float deltaTime = Time.deltaTime;
			time += deltaTime;
			for (int i = 0; i < numCars; ++i) {
				cars[i].speed -= deltaTime * a;
			}
			yield return null;
		}
	}

	public void BlockLaneForPlayer(float duration, int lane, PlayerCar playerCar)
	{
		// Blocks spawns and predicts each car's position after duration at lane speed. The last
		// car overlapping a window of four car lengths around the player, found before one lies
		// wholly beyond it, is the obstacle; it and every earlier car get a = 2 (d - e) / T^2 so
		// the obstacle covers only e. Example: T 2, speed 35, e 50 give a = 10.
		var laneObj = GetLane(lane);
		laneObj.Blocked = true;
		float distToTravel = laneObj.LaneSpeed * duration;
		float distLower = playerCar.car.BahnPosition - playerCar.car.length * 4.0f;
		float distUpper = playerCar.car.BahnPosition + playerCar.car.length * 4.0f;
		Car firstObstacle = null;
		for (var en = laneObj.First; en != null; en = en.Next) {
			float pos = en.Car.BahnPosition + distToTravel;
			float carLength = en.Car.length * 0.5f;
			if (pos + carLength > distLower && pos - carLength < distUpper) {
				firstObstacle = en.Car;
			} else if (pos - carLength > distUpper) {
				break;
			}
		}
		if (firstObstacle != null) {
			float expectedPlayerDistance = distLower - firstObstacle.length * 0.5f - firstObstacle.BahnPosition;
			float a = 2.0f * (distToTravel - expectedPlayerDistance) / (duration * duration);
			var list = new List<Car>();
			for (var en = laneObj.First; en != null; en = en.Next) {
				list.Add(en.Car);
				if (en.Car == firstObstacle) {
					break;
				}
			}
			StartCoroutine(DecelerateCars(list, a, duration));
		}
	}

	public void UnblockLane(int lane)
	{
		var laneObj = GetLane(lane);
		if (laneObj == null) {
			return;
		}
		// Clearing both queues drops cars queued while blocked, and resetting speeds undoes any
		// deceleration from BlockLaneForPlayer.
		laneObj.QueueAhead.Clear();
		laneObj.QueueBehind.Clear();
		laneObj.Blocked = false;
		for (var entry = laneObj.First; entry != null; entry = entry.Next) {
			entry.Car.speed = laneObj.LaneSpeed;
		}
	}

    public void StartGame()
    {
        mGameStarted = true;
    }

	public void EnterCollisionMode()
	{
		if (mCollisionMode) {
			return;
		}
		mCollisionMode = true;
		// The side follows the player's lane sign, and lane 0 leaves 0, clearing both sides. While
		// on, coins are suppressed and road openings stay queued.
		mCollisionSide = 0;
		if (mPlayerCar != null) {
			if (mPlayerCar.Lane != 0) {
				mCollisionSide = mPlayerCar.Lane > 0 ? 1 : -1;
			}
		}
	}

	public void LeaveCollisionMode()
	{
		if (mCollisionMode == false)
			return;
		mCollisionMode = false;
	}

	public void SpawnTestCar()
	{
		if (mPlayerCar == null) {
			return;
		}
		// Creates an unpooled car 100 ahead in the player's lane at the player's speed, flagged
		// reversed, without inserting it into a lane list.
		var prefab = MainMenu.Instance.GetCarPrefab(null, false);
		var pos = objectSpawnPos;
		GameObject obj = GameObject.Instantiate(prefab.gameObject, pos, Quaternion.identity);
		var car = obj.GetComponent<Car>();
		car.Init(this, null, mPlayerCar.BahnPosition + 100.0f, mPlayerCar.Lane, mPlayerCar.speed, true);
	}

	/// <summary>
	/// Pairs a collectable prefab with its lane for mCollectableSpawnQueue.
	/// </summary>
	private struct QueuedCollectable
	{
		public Lane lane;
		public Collectable prefab;

		public QueuedCollectable(Collectable prefab, Lane lane) {
			this.prefab = prefab;
			this.lane = lane;
		}
	}
}
