using System.Collections.Generic;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The project's assets: the GameDataManager asset with its player data, title data (the store
	/// catalogue, read from Resources/Data/TitleData.json), social data (Resources/Data/SocialData.json)
	/// and the collections of player cars, traffic, wheels and power-ups, with the prefabs they list.
	/// All are built in one EngineHost.BuildAsset, so the assets wake (OnEnable) once their fields are
	/// set, as when Unity loads them.
	/// </summary>
	public class GameAssets
	{
		public readonly Prefabs prefabs;
		public readonly GameDataManager gameData;
		public readonly PlayerData playerData;
		public readonly TitleData titleData;
		public readonly SocialData socialData;
		public readonly PlayerCarPrefabCollection playerCars;
		public readonly CarsPrefabCollection cars;
		public readonly WheelsPrefabCollection wheels;
		public readonly PowerUpCollection powerUps;

		public static GameAssets Build()
		{
			return EngineHost.BuildAsset(() => new GameAssets());
		}

		GameAssets()
		{
			prefabs = new Prefabs();

			playerCars = Asset<PlayerCarPrefabCollection>("PlayerCars");
			Set(playerCars, "m_Prefabs", new[] {
				prefabs.PlayerCarPrefab(CarInfo("Cubara", 0), 10.0f, 80.0f),
				// The cars a test drive offers (PlayerCar.ksTestableCars), each bought with coins.
				prefabs.PlayerCarPrefab(CarInfo("Coupe", 2000), 12.0f, 90.0f),
				prefabs.PlayerCarPrefab(CarInfo("CopCar", 3000), 12.0f, 90.0f),
				prefabs.PlayerCarPrefab(CarInfo("Pickup", 4000), 11.0f, 85.0f, prefabs.PickupParts),
				prefabs.PlayerCarPrefab(CarInfo("IceTruck", 5000), 10.0f, 80.0f),
				prefabs.PlayerCarPrefab(CarInfo("Hackervan", 6000), 12.0f, 90.0f, prefabs.HackervanParts),
				prefabs.PlayerCarPrefab(CarInfo("Hovercraft", 8000), 13.0f, 95.0f),
				prefabs.PlayerCarPrefab(CarInfo("Tank", 10000), 8.0f, 60.0f, prefabs.TankParts),
			});
			prefabs.playerCars.AddRange(Get<PlayerCar[]>(playerCars, "m_Prefabs"));

			cars = Asset<CarsPrefabCollection>("Cars");
			Set(cars, "m_Prefabs", prefabs.traffic.ToArray());

			wheels = Asset<WheelsPrefabCollection>("Wheels");
			Set(wheels, "m_Prefabs", new WheelMesh[0]);

			powerUps = Asset<PowerUpCollection>("PowerUps");
			Set(powerUps, "m_PowerUps", new[] {
				PowerUp("boost", 1500), PowerUp("jump", 2500), PowerUp("magnet", 3000),
				PowerUp("blow", 4000), PowerUp("explosive", 2000), PowerUp("hijack", 5000),
			});

			playerData = Asset<PlayerData>("PlayerData");
			titleData = Asset<TitleData>("TitleData");
			JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Data/TitleData").text, titleData);
			socialData = Asset<SocialData>("SocialData");
			JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Data/SocialData").text, socialData);

			// An asset in a Resources folder, loaded by its path.
			Resources.Register(PlayerPrefsManager.kResourcePath, Asset<PlayerPrefsManager>("PlayerPrefs"));

			gameData = Asset<GameDataManager>("GameData");
			Set(gameData, "m_PlayerData", playerData);
			Set(gameData, "m_TitleData", titleData);
			Set(gameData, "m_SocialData", socialData);
			Set(gameData, "m_PlayerCars", playerCars);
			Set(gameData, "m_Cars", cars);
			Set(gameData, "m_Wheels", wheels);
			Set(gameData, "m_PowerUps", powerUps);
			Set(gameData, "m_GameSceneName", Scenes.Game);
			Set(gameData, "m_MenuSceneName", Scenes.Menu);
		}

		static UnlockableCarInfo CarInfo(string model, int price)
		{
			UnlockableCarInfo info = Asset<UnlockableCarInfo>(model);
			info.modelName = model;
			info.unlockPrice = price;
			UnlockableCarInfo.SerializedCarMaterial paint = new UnlockableCarInfo.SerializedCarMaterial();
			paint.key = "White";
			Set(info, "m_SerializedMaterials", new[] { paint });
			return info;
		}

		PowerUpInfo PowerUp(string id, int price)
		{
			PowerUpInfo info = Asset<PowerUpInfo>(id);
			info.id = id;
			info.unlockPrice = price;
			info.powerUpPrefab = prefabs.powerUps[id];
			return info;
		}
	}
}
