/*
 * Builds every prefab the game's assets point to. The constructor's order matters: road parts,
 * pickups and text come first, then explosions, then traffic, the hacking effects and the
 * power-ups, because later prefabs hold references to crashExplosion and the hacking effects made
 * before them. Each prefab comes from EngineHost.Prefab, mostly with a lambda that adds components
 * and named children, and CarBase gives traffic and player cars the same layout. PlayerCarPrefab
 * and the Parts methods are instance members that read these fields, so GameAssets calls them only
 * after the constructor has run, and it fills playerCars itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The game's prefabs, made as the project holds them: road parts, traffic and the player's cars,
	/// coins and cones, explosions and the power-ups. The art is missing, so meshes are empty
	/// objects; what the scripts read (components, children, serialized fields) is there. Built
	/// inside EngineHost.BuildAsset, so none of them is live.
	/// </summary>
	public class Prefabs
	{
		/// <summary>
		/// Road prefabs kept as Transforms; each carries an AutobahnPartInfo whose length, open
		/// flag and curve values the constructor sets.
		/// </summary>
		public Transform partBase, partBaseStretched, partOpen, partOpenToBase, partBaseToOpen, partBridge, partCurve15, partCurveOpen15;
		public Collectable coin;
		public GameObject cone;
		public TextMesh infoText;
		public GameObject hitListItem;
		public Explosion tntExplosion, crashExplosion, shellExplosion;
		public GameObject waterSplashHeavy, waterSplashLight;
		/// <summary>
		/// Private because only HijackPowerUp and HackervanParts read them, and both run after
		/// these are assigned.
		/// </summary>
		GameObject hackingParticles, hackingGround;
		/// <summary>
		/// Kept in the order added; GameAssets copies it as is into the Cars collection, and the
		/// truck is added last on purpose.
		/// </summary>
		public readonly List<Car> traffic = new List<Car>();
		/// <summary>
		/// Empty after construction; GameAssets adds the player cars it builds through
		/// PlayerCarPrefab.
		/// </summary>
		public readonly List<PlayerCar> playerCars = new List<PlayerCar>();
		/// <summary>
		/// Keyed by power-up id; GameAssets.PowerUp indexes it with the same strings, so a key that
		/// is not here throws KeyNotFoundException.
		/// </summary>
		public readonly Dictionary<string, GameObject> powerUps = new Dictionary<string, GameObject>();

		public Prefabs()
		{
			// All straight parts share a length of 15; they differ only in the isOpen flag and,
			// for the bridge, a BridgePart.
			partBase = RoadPart("PartBase", 15.0f);
			partBaseStretched = RoadPart("PartBaseStretched", 15.0f);
			partOpen = RoadPart("PartOpen", 15.0f);
			partOpen.GetComponent<AutobahnPartInfo>().isOpen = true;
			partOpenToBase = RoadPart("PartOpenToBase", 15.0f);
			partBaseToOpen = RoadPart("PartBaseToOpen", 15.0f);
			partBridge = RoadPart("PartBridge", 15.0f);
			BridgePart bridge = partBridge.gameObject.AddComponent<BridgePart>();
			// The transition point sits at local z 7.5, half of the 15 given as the part's length.
			bridge.transition = Obj("Transition", partBridge, new Vector3(0.0f, 0.0f, 7.5f)).transform;
			// Curves go through Curve, which replaces the length with 74.
			partCurve15 = Curve("PartCurve15");
			partCurveOpen15 = Curve("PartCurveOpen15");
			partCurveOpen15.GetComponent<AutobahnPartInfo>().isOpen = true;

			// The coin is worth 1 coin and 0 cones and the cone the reverse; only the coin is kept
			// as its Collectable.
			coin = PickupPrefab("Coin", 1, 0).GetComponent<Collectable>();
			cone = PickupPrefab("Cone", 0, 1);

			infoText = EngineHost.Prefab("InfoText").AddComponent<TextMesh>();
			hitListItem = EngineHost.Prefab("HitListItem", go =>
			{
				go.AddComponent<RectTransform>();
				go.AddComponent<Image>();
				Label("Count", go.transform);
			});

			// One effect prefab is shared by all three explosions, which differ only by radius;
			// AutoDespawn removes each spawned effect after 3 seconds.
			GameObject effect = EngineHost.Prefab("ExplosionEffect", go =>
			{
				go.AddComponent<ParticleSystem>();
				go.AddComponent<AutoDespawn>().despawnTime = 3.0f;
			});
			// Made before any car or power-up, since Pickup, PowerUpExplosive and the player-car
			// parts take crashExplosion from here.
			tntExplosion = ExplosionPrefab("TNTExplosion", effect, 12.0f);
			crashExplosion = ExplosionPrefab("CrashExplosion", effect, 8.0f);
			shellExplosion = ExplosionPrefab("ShellExplosion", effect, 6.0f);
			waterSplashHeavy = EngineHost.Prefab("WaterExplosionHeavy", go => go.AddComponent<ParticleSystem>());
			waterSplashLight = EngineHost.Prefab("WaterExplosionLight", go => go.AddComponent<ParticleSystem>());

			traffic.Add(TrafficCar("Atilog", 1.0f, 1100.0f));
			traffic.Add(TrafficCar("Cubara", 1.0f, 1300.0f));
			traffic.Add(TrafficCar("Liga", 0.8f, 1000.0f));
			// The cars whose abilities the hijack and the Hackervan take.
			traffic.Add(TrafficCar("CopCar", 0.3f, 1400.0f, CopCarParts));
			// special runs after TrafficCar's setup, so this drag replaces what CarBase left in
			// bodyProperties.
			traffic.Add(TrafficCar("CandyCopCar", 0.2f, 1400.0f, car =>
			{
				car.gameObject.AddComponent<CandyCopCar>();
				car.bodyProperties.drag = 0.3f;
			}));
			traffic.Add(TrafficCar("Pickup", 0.4f, 1600.0f, car => car.gameObject.AddComponent<Pickup>().crashExplosion = crashExplosion));
			// Trucks last: Autobahn keeps them out of the lanes beside the median by leaving their
			// share off the end of the sum.
			traffic.Add(TruckPrefab("WoodTruck", 0.4f));

			// Made before HijackPowerUp (below) and HackervanParts, which copy these references.
			hackingParticles = EngineHost.Prefab("HackingParticles", go => go.AddComponent<ParticleSystem>());
			hackingGround = EngineHost.Prefab("HackingGround", go => go.AddComponent<GroundEffect>());

			// The keys must match the ids GameAssets passes to PowerUp: boost, jump, magnet, blow,
			// explosive and hijack.
			powerUps["boost"] = BoostPowerUp();
			powerUps["jump"] = JumpPowerUp();
			powerUps["magnet"] = EngineHost.Prefab("PowerUpMagnet", go => go.AddComponent<PowerUpMagnet>());
			powerUps["blow"] = BlowPowerUp();
			powerUps["explosive"] = EngineHost.Prefab("PowerUpExplosive", go => go.AddComponent<PowerUpExplosive>().crashExplosion = crashExplosion);
			powerUps["hijack"] = HijackPowerUp();
		}

		// ------------------------------------------------------------ road

		static Transform RoadPart(string name, float length)
		{
			GameObject go = EngineHost.Prefab(name);
			// The layer is looked up by name, so the project needs a layer called Road.
			go.layer = LayerMask.NameToLayer("Road");
			go.AddComponent<AutobahnPartInfo>().length = length;
			return go.transform;
		}

		static Transform Curve(string name)
		{
			// A curve is a road part with length 74, a 15-degree bend, posExtra 6 and rot 180;
			// partCurveOpen15 also sets isOpen.
			Transform t = RoadPart(name, 74.0f);
			AutobahnPartInfo info = t.GetComponent<AutobahnPartInfo>();
			info.curved = true;
			info.curveDegree = 15.0f;
			info.posExtra = 6.0f;
			info.rot = 180.0f;
			return t;
		}

		/// <summary>
		/// A coin or a cone: a trigger the player drives through; the prefab's height is where it
		/// floats.
		/// </summary>
		static GameObject PickupPrefab(string name, int coins, int cones)
		{
			return EngineHost.Prefab(name, go =>
			{
				go.tag = Tags.Collectable;
				// The y of 1 is the floating height the summary mentions, since the prefab's own
				// position is its position.
				go.transform.position = new Vector3(0.0f, 1.0f, 0.0f);
				Collectable c = go.AddComponent<Collectable>();
				c.coins = coins;
				c.cones = cones;
				c.length = 2.0f;
				// TriggerContacts only sends OnTriggerEnter to a pickup whose collider is a
				// trigger, so isTrigger must stay set; the 1.5 cube's bounds are what it tests
				// against the car's body colliders.
				BoxCollider trigger = go.AddComponent<BoxCollider>();
				trigger.isTrigger = true;
				trigger.size = new Vector3(1.5f, 1.5f, 1.5f);
				Obj("Mesh", go.transform);
			});
		}

		static Explosion ExplosionPrefab(string name, GameObject effect, float radius)
		{
			return EngineHost.Prefab(name, go =>
			{
				Explosion e = go.AddComponent<Explosion>();
				// autoExplode is set on each explosion, and the effect prefab is what it spawns.
				e.autoExplode = true;
				e.explosion = effect;
				e.explosionRadius = radius;
				e.audioId = "Explosion";
			}).GetComponent<Explosion>();
		}

		// ------------------------------------------------------------ cars

		/// <summary>
		/// The parts every car has: a mesh (with its shadow) at local identity, a body with its
		/// collider, the wheels.
		/// </summary>
		static Car CarBase(GameObject go, string model, float mass)
		{
			// PlayerCarPrefab calls this and then retags the root as Player, so this Car tag
			// remains only on traffic.
			go.tag = Tags.Car;
			Car car = go.AddComponent<Car>();
			car.carType = model;
			car.actualCarType = model;
			car.bodyProperties.mass = mass;
			car.meshTransform = Obj(model + "Mesh", go.transform).transform;
			car.shadow = Obj("Shadow", car.meshTransform).transform;
			// The box's center y of 0.7 is half its height of 1.4, so its bottom sits at the car's
			// local origin. TriggerContacts counts this non-trigger collider as the car's body.
			car.body = Obj("Body", go.transform);
			BoxCollider box = car.body.AddComponent<BoxCollider>();
			box.center = new Vector3(0.0f, 0.7f, 0.0f);
			box.size = new Vector3(1.9f, 1.4f, 4.4f);
			car.wheels = Obj("Wheels", go.transform);
			// Wheels sit at x ±0.8 and z ±1.3, at a y of 0.35 equal to their radius, so each wheel
			// touches local y 0.
			car.wheelFrontLeft = Wheel("FrontLeft", car.wheels.transform, -0.8f, 1.3f);
			car.wheelFrontRight = Wheel("FrontRight", car.wheels.transform, 0.8f, 1.3f);
			car.wheelBackLeft = Wheel("BackLeft", car.wheels.transform, -0.8f, -1.3f);
			car.wheelBackRight = Wheel("BackRight", car.wheels.transform, 0.8f, -1.3f);
			car.honkAudioSource = Child<AudioSource>("Honk", go.transform);
			return car;
		}

		static WheelCollider Wheel(string name, Transform parent, float x, float z)
		{
			WheelCollider w = Child<WheelCollider>(name, parent);
			w.transform.localPosition = new Vector3(x, 0.35f, z);
			w.radius = 0.35f;
			return w;
		}

		/// <summary>
		/// Traffic gets a kinematic Rigidbody with the same mass as bodyProperties; special runs
		/// last so it can add components or change values already set.
		/// </summary>
		static Car TrafficCar(string model, float spawnFact, float mass, System.Action<Car> special = null)
		{
			return EngineHost.Prefab(model, go =>
			{
				Car car = CarBase(go, model, mass);
				car.carSpawnFact = spawnFact;
				Rigidbody body = go.AddComponent<Rigidbody>();
				body.isKinematic = true;
				body.mass = mass;
				if (special != null)
				{
					special(car);
				}
			}).GetComponent<Car>();
		}

		/// <summary>
		/// The cop car's siren with its five lights, and its horn, in the mesh (where Hackervan looks
		/// for them when it takes the car over).
		/// </summary>
		static void CopCarParts(Car car)
		{
			CopCar cop = car.gameObject.AddComponent<CopCar>();
			cop.siren = Child<AudioSource>("Siren", car.meshTransform);
			// 44100 samples at 44100 Hz in one channel make a one-second clip; loop keeps it
			// sounding.
			cop.siren.clip = AudioClip.Create("Siren", 44100, 1, 44100, false);
			cop.siren.loop = true;
			cop.h1 = Obj("H1", cop.siren.transform);
			cop.h2 = Obj("H2", cop.siren.transform);
			cop.h3 = Obj("H3", cop.siren.transform);
			cop.h4 = Obj("H4", cop.siren.transform);
			cop.h5 = Obj("H5", cop.siren.transform);
			// A second horn under the mesh, apart from the Honk child CarBase puts on the root for
			// honkAudioSource.
			cop.honk = Child<AudioSource>("Honk", car.meshTransform);
		}

		/// <summary>
		/// A tractor and its trailer, kinematic bodies joined by a hinge; the trailer hands its hits
		/// to the car.
		/// </summary>
		static Car TruckPrefab(string model, float spawnFact)
		{
			// Trucks skip CarBase: no root Rigidbody, no body box and no wheel colliders, but two
			// bodies of 4500 each, which make up the 9000 given as mass.
			return EngineHost.Prefab(model, go =>
			{
				go.tag = Tags.Car;
				Car car = go.AddComponent<Car>();
				Truck truck = go.AddComponent<Truck>();
				car.carType = model;
				car.actualCarType = model;
				car.length = 14.0f;
				car.carSpawnFact = spawnFact;
				car.bodyProperties.mass = 9000.0f;
				car.meshTransform = Obj(model + "Mesh", go.transform).transform;
				car.shadow = Obj("Shadow", car.meshTransform).transform;
				truck.hangerLength = 0.0f;
				truck.tractor = TruckBody("Tractor", go.transform, 4.5f, car);
				truck.trailer = TruckBody("Trailer", go.transform, -2.5f, car);
				// The hinge sits on the tractor and links to the trailer's body.
				truck.tractor.gameObject.AddComponent<HingeJoint>().connectedBody = truck.trailer;
				truck.tractorMesh = Obj("TractorMesh", car.meshTransform, new Vector3(0.0f, 0.0f, 4.5f)).transform;
				truck.trailerMesh = Obj("TrailerMesh", car.meshTransform, new Vector3(0.0f, 0.0f, -2.5f)).transform;
				// Find relies on TruckBody naming these children Wheels and Colliders; a different
				// name there makes these lines throw.
				truck.tractorWheels = truck.tractor.transform.Find("Wheels").gameObject;
				truck.trailerWheels = truck.trailer.transform.Find("Wheels").gameObject;
				truck.tractorColliders = truck.tractor.transform.Find("Colliders").gameObject;
				truck.trailerColliders = truck.trailer.transform.Find("Colliders").gameObject;
			}).GetComponent<Car>();
		}

		static Rigidbody TruckBody(string name, Transform parent, float z, Car car)
		{
			GameObject go = Obj(name, parent, new Vector3(0.0f, 0.0f, z));
			go.tag = Tags.Car;
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.isKinematic = true;
			rb.mass = 4500.0f;
			// Only the trailer gets a CarBodyDelegate pointing back at the Car, as the summary
			// above says.
			if (name != "Tractor")
			{
				go.AddComponent<CarBodyDelegate>().Delegate = car;
			}
			Obj("Wheels", go.transform);
			BoxCollider box = Obj("Colliders", go.transform).AddComponent<BoxCollider>();
			// The tractor's box is 5 deep and the trailer's 9.
			box.size = new Vector3(2.5f, 3.0f, name == "Tractor" ? 5.0f : 9.0f);
			return rb;
		}

		/// <summary>
		/// A player's car: the car, its rigidbody and engine sound, and the unlock info of its model.
		/// </summary>
		public PlayerCar PlayerCarPrefab(UnlockableCarInfo info, float speedGainPerMinute, float maxSpeed, System.Action<PlayerCar> special = null)
		{
			return EngineHost.Prefab(info.modelName, go =>
			{
				// Every player car starts at 1200 on both the Car and the Rigidbody; special runs
				// after, so TankParts can raise both.
				Car car = CarBase(go, info.modelName, 1200.0f);
				go.tag = Tags.Player;
				car.carInfo.speedGainPerMinute = speedGainPerMinute;
				car.carInfo.maxSpeed = maxSpeed;
				car.engineAudioSource = go.AddComponent<AudioSource>();
				// Added before special runs, since TankParts reads it with GetComponent.
				go.AddComponent<Rigidbody>().mass = 1200.0f;
				PlayerCar player = go.AddComponent<PlayerCar>();
				player.unlockable = info;
				player.engineStartAudioSource = Child<AudioSource>("EngineStart", go.transform);
				player.tntExplosion = tntExplosion;
				if (special != null)
				{
					special(player);
				}
			}).GetComponent<PlayerCar>();
		}

		/// <summary>
		/// The hacker van: takes over the car ahead (HUD action button, swipe up, double tap) and gains
		/// its ability; a sports car's nitro comes from BoostPrefab.
		/// </summary>
		public void HackervanParts(PlayerCar player)
		{
			Hackervan van = player.gameObject.AddComponent<Hackervan>();
			// The dish hangs under the car's mesh, found through the Car component CarBase added.
			van.SateliteDish = Child<Animator>("SateliteDish", player.GetComponent<Car>().meshTransform);
			van.ParticleSys = hackingParticles;
			van.GroundParticleSys = hackingGround;
			van.inRangeEffect = Child<AudioSource>("InRange", player.transform);
			van.progressEffect = Child<AudioSource>("Progress", player.transform);
			van.cancelEffect = Child<AudioSource>("Cancel", player.transform);
			van.maxHackingDist = 40.0f;
			van.minSpeedClamping = 20.0f;
			van.crashExplosion = crashExplosion;
			// Each call builds a new CarBoost prefab; its smoke sits at z -2.2, the same depth as
			// the nitro points of PowerUpBoost.
			van.BoostPrefab = EngineHost.Prefab("CarBoost", go =>
			{
				CarBoost boost = go.AddComponent<CarBoost>();
				boost.crashExplosion = crashExplosion;
				boost.nitroAudio = Child<AudioSource>("NitroAudio", go.transform);
				boost.nitroSmoke = Child<ParticleSystem>("NitroSmoke", go.transform);
				boost.nitroSmoke.transform.localPosition = new Vector3(0.0f, 0.5f, -2.2f);
				boost.nitroTrail = Obj("NitroTrail", go.transform);
			});
		}

		/// <summary>
		/// The tank: a tap fires a shell from the barrel, engine damage makes smoke; it drives over
		/// the median.
		/// </summary>
		public void TankParts(PlayerCar player)
		{
			// The mass is set on both the Car and the Rigidbody so the two values stay equal at
			// 30000.
			player.GetComponent<Car>().bodyProperties.mass = 30000.0f;
			player.GetComponent<Rigidbody>().mass = 30000.0f;
			Tank tank = player.gameObject.AddComponent<Tank>();
			tank.smallExplosionWithSmoke = EngineHost.Prefab("MuzzleFlash", go =>
			{
				go.AddComponent<ParticleSystem>().loop = false;
				GameObject flash = Obj("Flash", go.transform);
				flash.AddComponent<Light>().intensity = 4.0f;
				flash.AddComponent<LightFlash>();
			});
			tank.fireOrigin = Obj("FireOrigin", player.transform, new Vector3(0.0f, 2.0f, 0.5f)).transform;
			tank.fireExitPoint = Obj("FireExit", player.transform, new Vector3(0.0f, 2.0f, 4.0f)).transform;
			tank.tankHit = shellExplosion;
			tank.shotAudioSource = Child<AudioSource>("Shot", player.transform);
			// A one-second clip, made the same way as the siren's.
			tank.shotAudioSource.clip = AudioClip.Create("Shot", 44100, 1, 44100, false);
			tank.jumpSound = Child<AudioSource>("Jump", player.transform);
			tank.engineSmoke = Obj("EngineSmoke", player.GetComponent<Car>().meshTransform, new Vector3(0.0f, 1.5f, 2.0f));
			tank.engineSmoke.AddComponent<ParticleSystem>();
			tank.engineSmoke.AddComponent<MeshRenderer>();
			// The shader is looked up by name, so it must be one the build contains.
			tank.engineSmokeMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
			tank.crashExplosion = crashExplosion;
		}

		/// <summary>
		/// The pickup: the player detonates it (Space, swipe up, double tap, HUD).
		/// </summary>
		public void PickupParts(PlayerCar player)
		{
			// The same component traffic pickups get, with the same crashExplosion.
			player.gameObject.AddComponent<Pickup>().crashExplosion = crashExplosion;
		}

		// ------------------------------------------------------------ power-ups

		GameObject BoostPowerUp()
		{
			// An instance method because it reads crashExplosion; the nitro points sit at x ±0.6,
			// y 0.5 and z -2.2.
			return EngineHost.Prefab("PowerUpBoost", go =>
			{
				PowerUpBoost p = go.AddComponent<PowerUpBoost>();
				p.leftWheel = Obj("NitroLeft", go.transform, new Vector3(-0.6f, 0.5f, -2.2f));
				p.rightWheel = Obj("NitroRight", go.transform, new Vector3(0.6f, 0.5f, -2.2f));
				p.nitroSmoke = Child<ParticleSystem>("NitroSmoke", go.transform);
				p.boostSound = Child<AudioSource>("BoostSound", go.transform);
				p.crashExplosion = crashExplosion;
			});
		}

		static GameObject JumpPowerUp()
		{
			// The effect is made first so PowerUpJump can hold its CoinsEarnedEffect; Small and
			// Big each have a Text label for the two sizes.
			GameObject effect = EngineHost.Prefab("CoinsEarnedEffect", go =>
			{
				go.AddComponent<RectTransform>();
				CoinsEarnedEffect e = go.AddComponent<CoinsEarnedEffect>();
				e.smallEffect = Panel("Small", go.transform);
				e.smallText = Label("Text", e.smallEffect.transform);
				e.bigEffect = Panel("Big", go.transform);
				e.bigText = Label("Text", e.bigEffect.transform);
			});
			return EngineHost.Prefab("PowerUpJump", go =>
			{
				PowerUpJump p = go.AddComponent<PowerUpJump>();
				p.coinsEarnedEffect = effect.GetComponent<CoinsEarnedEffect>();
				p.jumpSoundID = "Jump";
			});
		}

		static GameObject BlowPowerUp()
		{
			return EngineHost.Prefab("PowerUpBlow", go =>
			{
				PowerUpBlow p = go.AddComponent<PowerUpBlow>();
				p.engine = Obj("BlowEngine", go.transform, new Vector3(0.0f, 0.8f, -2.0f)).transform;
				GameObject sensor = Obj("BlowSensor", go.transform);
				// TriggerContacts treats any trigger collider under the active player's car as a
				// sensor and sends it OnTriggerEnter and OnTriggerExit for traffic it overlaps;
				// blowRange is set separately from the sphere's size.
				sensor.tag = Tags.Sensor;
				p.sensor = sensor.AddComponent<SphereCollider>();
				p.sensor.isTrigger = true;
				sensor.AddComponent<PowerUpBlowSensor>();
				p.blowRange = 25.0f;
				p.blowForce = 40.0f;
				p.blowAngle = 15.0f;
				p.blowAngleMax = 30.0f;
			});
		}

		/// <summary>
		/// Shares the hacking effects, the 40 range and the 20 minimum speed with HackervanParts.
		/// </summary>
		GameObject HijackPowerUp()
		{
			return EngineHost.Prefab("PowerUpHijack", go =>
			{
				PowerUpHijack p = go.AddComponent<PowerUpHijack>();
				p.ParticleSys = hackingParticles;
				p.GroundParticleSys = hackingGround;
				p.inRangeEffect = Child<AudioSource>("InRange", go.transform);
				p.progressEffect = Child<AudioSource>("Progress", go.transform);
				p.cancelEffect = Child<AudioSource>("Cancel", go.transform);
				p.maxHackingDist = 40.0f;
				p.minSpeedClamping = 20.0f;
			});
		}
	}
}
