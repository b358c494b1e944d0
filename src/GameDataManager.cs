using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using PathologicalGames;
using UniRx;

//-----------------------------------------------------------------------------
// GameDataManager
//-----------------------------------------------------------------------------
/// <summary>
/// The game's central data asset: player data, store and social data, the car, wheel and power-up
/// collections. It spawns the player car, launches the game and menu scenes and creates the
/// persistent spawn pools.
/// </summary>
[CreateAssetMenu]
public class GameDataManager : SingletonDataObject<GameDataManager>
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	/// <summary>
	/// The PoolManager pools the scenes look up by name (Autobahn, NFSU_Sim, Explosion,
	/// CoinsEarnedEffect, PowerUpJump). A pool instantiates a prefab on its first Spawn.
	/// </summary>
	public static readonly string[] ksPoolNames = new string[]
	{
		"Bahn", "Vehicles", "Collectables", "Vegetation", "Decor", "Shuriken", "Particles", "Text"
	};

	//---------------------------------------------------------------------
	// Members
	//---------------------------------------------------------------------
	[SerializeField]
	private PlayerData m_PlayerData;
	[SerializeField]
	private TitleData m_TitleData;
	[SerializeField]
	private SocialData m_SocialData;
	/// <summary>
	/// Folder of the store images under the streaming assets; keys are appended to it.
	/// </summary>
	[SerializeField]
	private string m_TextureCachePath = "Store";

	[SerializeField]
	private PlayerCarPrefabCollection m_PlayerCars;
	[SerializeField]
	private CarsPrefabCollection m_Cars;
	[SerializeField]
	private WheelsPrefabCollection m_Wheels;
	[SerializeField]
	private PowerUpCollection m_PowerUps;

	[SerializeField]
	private Font m_DamageFont;
	[SerializeField]
	private Material m_DamageFontMaterial;

	[SerializeField]
	private string m_GameSceneName = "Game";
	[SerializeField]
	private string m_MenuSceneName = "Menu";

	[NonSerialized]
	private TextureCache mTextureCache;

	//---------------------------------------------------------------------
	// Properties
	//---------------------------------------------------------------------
	public PlayerData playerData
	{
		get { return m_PlayerData; }
	}

	public TitleData titleData
	{
		get { return m_TitleData; }
	}

	public SocialData socialData
	{
		get { return m_SocialData; }
	}

	public TextureCache textureCache
	{
		get
		{
			// Built on first use, when the streaming assets path is known.
			if (mTextureCache == null)
			{
				mTextureCache = new TextureCache(m_TextureCachePath);
			}
			return mTextureCache;
		}
	}

	public PlayerCarPrefabCollection PlayerCars
	{
		get { return m_PlayerCars; }
	}

	public CarsPrefabCollection Cars
	{
		get { return m_Cars; }
	}

	public WheelsPrefabCollection Wheels
	{
		get { return m_Wheels; }
	}

	public PowerUpCollection PowerUps
	{
		get { return m_PowerUps; }
	}

	public Font DamageFont
	{
		get { return m_DamageFont; }
	}

	public Material DamageFontMaterial
	{
		get { return m_DamageFontMaterial; }
	}

	/// <summary>
	/// A new selection of the car being test-driven (PlayerData.TestDrive), else of the car model the
	/// player chose (PlayerData.CarModel), with its saved and unlocked colour, wheels and power-up.
	/// Without a chosen model it is the default player car.
	/// </summary>
	public CarSelection SelectedCar
	{
		get
		{
			string modelName = string.IsNullOrEmpty(m_PlayerData.TestDrive.Value) ? m_PlayerData.CarModel.Value : m_PlayerData.TestDrive.Value;
			if (string.IsNullOrEmpty(modelName) && m_PlayerCars != null)
			{
				PlayerCar defaultCar = m_PlayerCars.GetObjectOrDefault(string.Empty);
				if (defaultCar != null)
				{
					modelName = defaultCar.modelName;
				}
			}
			return new CarSelection(modelName);
		}
	}

	//---------------------------------------------------------------------
	// Public Methods
	//---------------------------------------------------------------------
	/// <summary>
	/// Instantiates the selection's player car and applies its paint, wheels and power-up.
	/// </summary>
	public PlayerCar SpawnCar(CarSelection selection, Vector3 position, Quaternion rotation)
	{
		PlayerCar playerCar = UnityEngine.Object.Instantiate<PlayerCar>(selection.playerCarPrefab, position, rotation);
		CarConfiguration config = selection.configuration;

		ApplyPaint(playerCar, config.color);
		ApplyWheels(playerCar, config.wheels);
		ApplyPowerUp(playerCar, config.powerup);

		return playerCar;
	}

	public IObservable<Solvaro.SceneManager> LaunchGame()
	{
		return LaunchScene(m_GameSceneName);
	}

	public IObservable<Solvaro.SceneManager> LaunchMenu()
	{
		return LaunchScene(m_MenuSceneName);
	}

	/// <summary>
	/// Creates the persistent spawn pools and the ads manager unless they exist already, so calling
	/// it again from every scene's loader does nothing.
	/// </summary>
	public void CreateManagersAndSpawnPools()
	{
		if (AdsManager.Instance == null)
		{
			new GameObject("AdsManager").AddComponent<AdsManager>();
		}

		if (SpawnPools.Active == null)
		{
			GameObject root = new GameObject("SpawnPools");
			for (int i = 0; i < ksPoolNames.Length; ++i)
			{
				// A SpawnPool named by its object registers itself with the PoolManager in Awake.
				GameObject poolObject = new GameObject(ksPoolNames[i]);
				poolObject.transform.SetParent(root.transform, false);
				poolObject.AddComponent<SpawnPool>();
			}
			// Added last: SpawnPools.Instance releases the waiting Autobahn, which looks the pools up
			// at once.
			root.AddComponent<SpawnPools>();
		}
	}

	//---------------------------------------------------------------------
	// Private Methods
	//---------------------------------------------------------------------
	/// <summary>
	/// Loads the scene in Single mode and returns its scene manager once it has woken up. The load
	/// happens at the start of the next frame; the returned observable keeps the manager for late
	/// subscribers.
	/// </summary>
	private IObservable<Solvaro.SceneManager> LaunchScene(string sceneName)
	{
		DespawnPooledObjects();

		AsyncSubject<Solvaro.SceneManager> sceneManager = new AsyncSubject<Solvaro.SceneManager>();
		Solvaro.SceneManager.NextScene.Subscribe(sceneManager);

		UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);

		return sceneManager;
	}

	/// <summary>
	/// The pools outlive the scenes, so everything still spawned under them (road, traffic,
	/// labels) goes back to its pool before the next scene starts.
	/// </summary>
	private static void DespawnPooledObjects()
	{
		SpawnPools spawnPools = SpawnPools.Active;
		if (spawnPools == null)
		{
			return;
		}

		foreach (SpawnPool pool in spawnPools.GetComponentsInChildren<SpawnPool>(true))
		{
			List<Transform> spawned = new List<Transform>();
			for (int i = 0; i < pool.transform.childCount; ++i)
			{
				Transform child = pool.transform.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					spawned.Add(child);
				}
			}
			for (int i = 0; i < spawned.Count; ++i)
			{
				pool.Despawn(spawned[i]);
			}
		}
	}

	/// <summary>
	/// The paint's texture replaces the main texture of the car's body material on every renderer of
	/// the car mesh; without a body material every renderer of the mesh is painted.
	/// </summary>
	private static void ApplyPaint(PlayerCar playerCar, string color)
	{
		if (string.IsNullOrEmpty(color))
		{
			return;
		}

		UnlockableCarInfo.CarMaterial paint = playerCar.unlockable.GetMaterial(color);
		if (paint == null || paint.material.texture == null)
		{
			return;
		}

		Transform mesh = GetCarMesh(playerCar);
		Material bodyMaterial = playerCar.material;
		Dictionary<Material, Material> painted = new Dictionary<Material, Material>();

		foreach (Renderer renderer in mesh.GetComponentsInChildren<Renderer>(true))
		{
			Material[] materials = renderer.sharedMaterials;
			bool changed = false;
			for (int i = 0; i < materials.Length; ++i)
			{
				Material original = materials[i];
				if (original == null || (bodyMaterial != null && original != bodyMaterial))
				{
					continue;
				}

				// One painted copy per original material, shared by the renderers that used it.
				Material paintedMaterial;
				if (!painted.TryGetValue(original, out paintedMaterial))
				{
					paintedMaterial = new Material(original);
					paintedMaterial.mainTexture = paint.material.texture;
					painted[original] = paintedMaterial;
				}
				materials[i] = paintedMaterial;
				changed = true;
			}
			if (changed)
			{
				renderer.sharedMaterials = materials;
			}
		}
	}

	private void ApplyWheels(PlayerCar playerCar, string wheels)
	{
		if (string.IsNullOrEmpty(wheels) || m_Wheels == null)
		{
			return;
		}

		WheelMesh wheelMesh = m_Wheels.FindObject(wheels);
		if (wheelMesh == null)
		{
			return;
		}

		foreach (WheelMeshController wheel in playerCar.GetComponentsInChildren<WheelMeshController>(true))
		{
			wheel.ReplaceWheelMesh(wheelMesh);
		}
	}

	/// <summary>
	/// The car takes the power-up; Car.ReplacePowerUp places its parts at the anchors saved for this
	/// car mesh.
	/// </summary>
	private void ApplyPowerUp(PlayerCar playerCar, string powerup)
	{
		if (string.IsNullOrEmpty(powerup) || m_PowerUps == null)
		{
			return;
		}

		PowerUpInfo info = m_PowerUps.FindObject(powerup);
		if (info == null)
		{
			return;
		}

		playerCar.GetComponent<Car>().ReplacePowerUp(info, playerCar);
	}

	private static Transform GetCarMesh(PlayerCar playerCar)
	{
		Car car = playerCar.GetComponent<Car>();
		if (car != null && car.meshTransform != null)
		{
			return car.meshTransform;
		}
		return playerCar.transform;
	}
}
