using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;
using DALTETEC.Core;
using Classes;

namespace Host
{
	/// <summary>
	/// The scenes and prefabs that the game loads by name, built the way the editor would have laid them
	/// out: the objects, names, tags, components and inspector fields that the code looks up. Missing art
	/// is a blank placeholder.
	/// </summary>
	public static class Scenes
	{
		/// <summary>The scene the build starts with.</summary>
		public const string First = "preloader";

		/// <summary>Registers every scene and prefab with the engine.</summary>
		public static void Register()
		{
			PlayerLoop.RegisterScene(First, BuildFirst);
			PlayerLoop.RegisterScene("hot_rod", BuildStartPage);
			PlayerLoop.RegisterScene("empty_scene", BuildEmpty);
			PlayerLoop.RegisterScene("garage", BuildGarage);
			PlayerLoop.RegisterScene("showroom", BuildShowroom);
			PlayerLoop.RegisterScene("level", BuildLevel);
			PlayerLoop.RegisterScene("level_special", BuildLevel);
			foreach (string id in VehicleIds())
			{
				TextAsset gfx = Text(id + "_gfx");
				if (gfx == null)
				{
					continue;
				}
				XElement root = XElement.Parse(gfx.text);
				string car = (string)root.Attribute("src"), carId = id;
				PlayerLoop.RegisterPrefab(car, () => Car(car, carId));
				foreach (XElement a in root.Descendants("Addon"))
				{
					string src = (string)a.Attribute("src");
					VehicleInfo.ConfsetType type = (VehicleInfo.ConfsetType)Enum.Parse(typeof(VehicleInfo.ConfsetType), ((string)a.Attribute("type")).ToUpper());
					int value = int.Parse((string)a.Attribute("value"));
					if (!string.IsNullOrEmpty(src))
					{
						PlayerLoop.RegisterPrefab(src, () => AddonPrefab(src, type, value));
					}
				}
			}
		}

		/// <summary>Loads the first scene, as the player does on launch, and runs frames until the start page is up.</summary>
		public static void Start()
		{
			Application.LoadLevel(First);
			for (float t = 0f; t < 10f && !PlayerLoop.QuitRequested && !OnStartPage(); t += Commands.Frame)
			{
				PlayerLoop.Step(Commands.Frame);
			}
			PlayerLoop.Run(0.5f, Commands.Frame);
		}

		static bool OnStartPage()
		{
			return HotRodInterface.Instance != null && HotRodInterface.Instance.State == HotRodInterface.StartPage;
		}

		static TextAsset Text(string name)
		{
			return Resources.Load(name, typeof(TextAsset)) as TextAsset;
		}

		static List<string> VehicleIds()
		{
			List<string> ids = new List<string>();
			foreach (Match m in Regex.Matches(Text("Vehicles").text, "<Vehicle\\s+id=\"([^\"]+)\""))
			{
				ids.Add(m.Groups[1].Value);
			}
			return ids;
		}

		static GameObject Make(string name, Transform parent = null, string tag = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			if (tag != null)
			{
				go.tag = tag;
			}
			return go;
		}

		static GameObject Make(string name, Transform parent, Vector3 position)
		{
			GameObject go = Make(name, parent);
			go.transform.position = position;
			return go;
		}

		/// <summary>Placeholder clips for every AudioClip field, array and list of a sound script.</summary>
		static T Sounds<T>(GameObject go) where T : Component
		{
			T c = go.AddComponent<T>();
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (f.FieldType == typeof(AudioClip))
				{
					f.SetValue(c, new AudioClip { name = f.Name });
				}
				else if (f.FieldType == typeof(AudioClip[]))
				{
					f.SetValue(c, new AudioClip[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() });
				}
				else if (f.FieldType == typeof(List<AudioClip>))
				{
					f.SetValue(c, new List<AudioClip> { new AudioClip { name = f.Name } });
				}
			}
			return c;
		}

		static MeshRenderer Mesh(GameObject go, string texture)
		{
			MeshRenderer r = go.AddComponent<MeshRenderer>();
			r.material.mainTexture = new Texture2D(512, 512) { name = texture };
			return r;
		}

		// ---- scenes ----

		/// <summary>
		/// The first scene: the preloader, the social and rate-it singletons, the persistent UI camera and
		/// the persistent "Managers" object with the game core.
		/// </summary>
		static void BuildFirst()
		{
			Make("HotRodSocial").AddComponent<HotRodSocial>();
			Make("Preloader").AddComponent<Preloader>();
			GameObject ui = Make("UICamera");
			ui.AddComponent<Camera>().clearFlags = CameraClearFlags.Depth;
			ui.AddComponent<MovieClipOverlayCameraBehaviour>();
			ui.AddComponent<ScrollersBehaviour>();
			ui.AddComponent<UICameraBehaviour>();
			UnityEngine.Object.DontDestroyOnLoad(ui);

			GameObject managers = Make("Managers", null, "Managers");
			GameCore core = managers.AddComponent<GameCore>();
			core.proposalsXml = core.proposalsXmlWeb = Text("Proposals");
			core.episodesXml = core.episodesXmlWeb = Text("Episodes");
			core.charactersXml = core.charactersXmlWeb = Text("Characters");
			core.vehiclesXml = Text("Vehicles");
			core.vehicleConfigs = new List<GameCore.VehicleConfigs>();
			foreach (string id in VehicleIds())
			{
				core.vehicleConfigs.Add(new GameCore.VehicleConfigs { id = id, xmlConfigGfx = Text(id + "_gfx"), xmlConfig = Text(id + "_addons") ?? Text("Addons") });
			}
			managers.AddComponent<EnergyManager>();
			managers.AddComponent<AudioSource>();
			Sounds<GameSounds>(managers);
			Sounds<HotRodOffgameSoundsManager>(managers);
			managers.AddComponent<HotRodInAppManager>();
			Make("HotRodRateIt", managers.transform).AddComponent<HotRodRateIt>();
		}

		/// <summary>The 3D camera of the menu scenes: the garage orbit driven by the camera state machine.</summary>
		static GameObject OrbitCamera()
		{
			GameObject cam = Make("Main Camera", null, "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<GameCamera>();
			cam.AddComponent<FiniteStateMachine>().stateNames = new string[] { "GarageCam" };
			cam.AddComponent<GarageCam>();
			return cam;
		}

		/// <summary>The start page: the selected car on its placeholder.</summary>
		static void BuildStartPage()
		{
			OrbitCamera();
			GameObject root = Make("LevelRoot");
			root.AddComponent<LevelRoot>();
			Make("VehiclePlaceHolder", root.transform, "VehiclePlaceHolder").transform.position = new Vector3(0f, 0.6f, 0f);
			Make("StartPage", root.transform).AddComponent<StartPageController>().startPageEnv = new Cubemap();
			Fx(root.transform);
		}

		/// <summary>An ambient particle effect of the menu sets, started when the page opens.</summary>
		static void Fx(Transform root)
		{
			GameObject fx = Make("ParticleFx", root);
			fx.AddComponent<ParticleSystem>();
			fx.AddComponent<ParticleFxDeSync>();
		}

		/// <summary>No 3D: the map, reward, stats and credits pages; the camera only serves the page code.</summary>
		static void BuildEmpty()
		{
			GameObject cam = Make("Main Camera", null, "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<GarageCam>();
		}

		/// <summary>The garage: the camera stands under the level root, which the item pages send CameraDef through.</summary>
		static void BuildGarage()
		{
			GameObject root = Make("LevelRoot");
			root.AddComponent<LevelRoot>();
			OrbitCamera().transform.parent = root.transform;
			Make("Garage", root.transform).AddComponent<GarageController>().garageEnv = new Cubemap();
			Fx(root.transform);
		}

		static void BuildShowroom()
		{
			OrbitCamera();
			GameObject root = Make("LevelRoot");
			root.AddComponent<LevelRoot>();
			Make("Showroom", root.transform).AddComponent<ShowroomController>().showroomEnv = new Cubemap();
		}

		// ---- level ----

		/// <summary>A marker on the straight track at distance z from the origin, x to the side, facing along it.</summary>
		static VehicleTrackData Marker(string name, Transform parent, float x, float z)
		{
			return Make(name, parent, new Vector3(x, 0f, z)).AddComponent<VehicleTrackData>();
		}

		/// <summary>A track object the cars hit: a loose box with its track data.</summary>
		static GameObject Obstacle(string name, Transform parent, float x, float z, float mass)
		{
			GameObject go = Marker(name, parent, x, z).gameObject;
			go.transform.position = new Vector3(x, 0.5f, z);
			go.AddComponent<Rigidbody>().mass = mass;
			go.AddComponent<BoxCollider>();
			return go;
		}

		/// <summary>A box the car drives into, reporting itself with the given trigger script.</summary>
		static GameObject Trigger<T>(string name, Transform parent, float z, Vector3 size) where T : Component
		{
			GameObject go = Marker(name, parent, 0f, z).gameObject;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			go.AddComponent<T>();
			return go;
		}

		/// <summary>
		/// A level: the race camera with its behaviours, and the level root holding the race logic with its
		/// markers, the ground the loose props rest on (just below the cars, which ride on the vehicle model's
		/// own ground plane) and the props of every special mode, which the gameplay thins out for the event
		/// played.
		/// The track runs from the origin along +Z; the start is at 50 m. The drift run starts 375 m further
		/// on, so its wall stands past the half-mile finish, which a car too slow to brake crosses first. The
		/// wall's origin, from which the drift code times the braking (40 m before it) and the handbrake turn
		/// (30 to 10 m before), stands 20 m short of its face, the room the drift takes to shed the speed; the
		/// wall closes the lot from side to side. The jump ramps carry a solid top the cars run up and leave
		/// in the air. Nothing clears the fire ramp for the other modes, so it stands out of their way past
		/// the half-mile finish, after the run-up to the 160 km/h its code wants; its ring slides to 118 m
		/// from its root (28 m past the ramp) when the run starts.
		/// </summary>
		static void BuildLevel()
		{
			GameObject cam = Make("Main Camera", null, "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<GameCamera>();
			cam.AddComponent<FiniteStateMachine>().updateFunction = FiniteStateMachine.UpdateFunction.None;
			cam.AddComponent<FollowVehicleClassic>();
			cam.AddComponent<FollowVehicleLateral>();
			cam.AddComponent<FinishCam>();
			cam.AddComponent<FollowVehicleBack>();
			cam.AddComponent<SlideShow>();
			cam.AddComponent<PhotoFinishCam>();
			cam.AddComponent<BrakeFinishCam>();
			cam.AddComponent<FixedCam>();

			GameObject root = Make("LevelRoot");
			root.AddComponent<LevelRoot>();
			Gameplay gameplay = Make("Gameplay", root.transform).AddComponent<Gameplay>();
			gameplay.carEnv = new Cubemap();
			gameplay.gameObject.AddComponent<CheatsManager>();
			Transform markers = Make("Markers", root.transform).transform;
			gameplay.start = Marker("start", markers, 0f, 50f);
			gameplay.finishQuarterMile = Marker("finishQuarterMile", markers, 0f, 50f + 402f);
			gameplay.finishHalfMile = Marker("finishHalfMile", markers, 0f, 50f + 804f);
			gameplay.finishMile = Marker("finishMile", markers, 0f, 50f + 1609f);
			gameplay.driftTrackEnd = Marker("driftTrackEnd", markers, 0f, 50f + 880f);

			Make("Ground", root.transform, new Vector3(0f, -0.55f, 1000f)).AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 2200f);
			Transform slalom = Make("SLALOM", root.transform).transform;
			for (int n = 2; n <= 8; n++)
			{
				Transform layout = Make("Slalom" + n, slalom).transform;
				for (int i = 0; i < n; i++)
				{
					GameObject pin = Obstacle("Pin" + i, layout, 0f, 150f + 240f / (n - 1) * i, 5f);
					pin.AddComponent<ObstacleCollisionHandler>();
					Sounds<PinSound>(pin);
					Make("Light", pin.transform);
				}
			}
			Transform bales = Make("HAYBALES", root.transform).transform;
			for (int n = 1; n <= 8; n++)
			{
				Transform layout = Make("Crash" + n, bales).transform;
				for (int i = 0; i < n; i++)
				{
					GameObject bale = Obstacle("obstacle_hay_bale" + i, layout, 0f, 175f + 100f * i, 50f);
					bale.AddComponent<ExplosiveObject>();
					Sounds<HayBaleSound>(bale);
					Mesh(Make("gfx", bale.transform), "hay_bale");
				}
			}
			Trigger<RampTrigger>("Ramp", Make("RAMPS", root.transform).transform, 250f, new Vector3(6f, 6f, 8f)).AddComponent<RampSurface>().height = 1f;
			Trigger<RampTrigger>("Ramp", Make("TWOWHEELSRAMP", root.transform).transform, 250f, new Vector3(6f, 2f, 8f));
			GameObject wall = Marker("Wall", Make("DRIFT", root.transform).transform, 0f, 50f + 850f).gameObject;
			BoxCollider wallBox = wall.AddComponent<BoxCollider>();
			wallBox.size = new Vector3(80f, 4f, 1f);
			wallBox.center = new Vector3(0f, 0f, 20f);
			wall.AddComponent<WallCollision>();
			Transform bonuses = Make("BONUSES", root.transform).transform;
			for (int i = 0; i < 5; i++)
			{
				GameObject bonus = Marker("Bonus" + i, bonuses, 0f, 150f + 60f * i).gameObject;
				SphereCollider sphere = bonus.AddComponent<SphereCollider>();
				sphere.radius = 2f;
				sphere.isTrigger = true;
				bonus.AddComponent<BonusTrigger>();
			}
			Transform fire = Make("FIRERAMP", root.transform, new Vector3(0f, 0f, 1100f)).transform;
			Transform ring = Make("Ring", Marker("FireRingStructure", fire, 0f, 1400f).transform, new Vector3(0f, 7f, 1400f)).transform;
			Mesh(Make("RingGfx", ring, new Vector3(0f, 7f, 1400f)), "fire_ring");
			Trigger<FireRingTrigger>("FireRing", ring, 1400f, new Vector3(6f, 6f, 1f)).transform.position = new Vector3(0f, 7f, 1400f);
			Trigger<RampTrigger>("Ramp", fire, 1190f, new Vector3(6f, 6f, 8f)).AddComponent<RampSurface>().height = 1.5f;
			Make("connectedRb", root.transform, new Vector3(0f, 0f, 150f));
			Transform slides = Make("SlideShow", root.transform).transform;
			for (int i = 0; i < 2; i++)
			{
				Transform slide = Make("SlideShow" + i, slides).transform;
				Make("source1", slide, new Vector3(8f, 3f, 30f));
				Make("target1", slide, new Vector3(0f, 1f, 50f));
				Make("source2", slide, new Vector3(-8f, 2f, 70f));
				Make("target2", slide, new Vector3(0f, 1f, 50f));
			}
		}

		// ---- prefabs ----

		/// <summary>
		/// A car: the root with its setup controller; the physics object with the vehicle scripts; the
		/// chassis graphics, which the addons hang from; and four wheels.
		/// </summary>
		static GameObject Car(string path, string id)
		{
			GameObject root = Make(path.Substring(path.LastIndexOf('/') + 1));
			root.AddComponent<VehicleSetupController>().vehicleId = id;

			GameObject rb = Make("veh_chassis_rb", root.transform);
			rb.AddComponent<Rigidbody>().mass = 1200f;
			rb.AddComponent<BoxCollider>().size = new Vector3(1.8f, 1f, 4f);
			VehiclePhysics physics = rb.AddComponent<VehiclePhysics>();
			rb.AddComponent<VehicleInputs>();
			rb.AddComponent<VehicleTrackData>();
			rb.AddComponent<GameVehicleAI>();
			rb.AddComponent<FiniteStateMachine>();
			rb.AddComponent<VehicleController>();
			Sounds<HotRodsVehicleSounds>(rb);
			rb.AddComponent<VehicleRestore>();
			rb.AddComponent<VehicleCollisionHandler>();
			rb.AddComponent<VehicleTracer>();
			NitroController nitro = rb.AddComponent<NitroController>();
			nitro.chassisRb = rb;
			nitro.nitroPositions = nitro.nitroFxPositions = new Transform[0];
			rb.AddComponent<GasSmokeController>().chassisRb = rb;
			rb.AddComponent<ShadowController>();
			rb.AddComponent<VehicleSparkles>().sparkleParticleSystem = Make("Sparkles", rb.transform).AddComponent<ParticleSystem>();
			rb.AddComponent<VehicleInputSignaler>();
			Make("Sensor", rb.transform).AddComponent<Sensor>();

			Mesh(Make("veh_chassis", root.transform), "livery");
			Transform wheels = Make("wheel_set", root.transform).transform;
			string[] names = { "wheel_FL", "wheel_FR", "wheel_RL", "wheel_RR" };
			for (int i = 0; i < 4; i++)
			{
				GameObject w = Make(names[i], wheels);
				Mesh(w, "wheel");
				HotRodWheelGraphics g = w.AddComponent<HotRodWheelGraphics>();
				g.index = i;
				g.vehiclePhysics = physics;
				physics.SetWheelGraphics(i, w.transform);
			}
			return root;
		}

		/// <summary>
		/// An addon: wheels carry four wheel graphics; the strength consumable its side pieces, whole and
		/// broken; liveries, decals and tyres are a texture only;
		/// the others a blank mesh.
		/// </summary>
		static GameObject AddonPrefab(string path, VehicleInfo.ConfsetType type, int value)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			GameObject go = Make(type == VehicleInfo.ConfsetType.WHEELS && !name.Contains("wheel_") ? "wheel_" + name : name);
			Addon addon = go.AddComponent<Addon>();
			addon.type = type;
			addon.value = value;
			addon.srcRect = addon.dstRect = new Rect(0f, 0f, 1f, 1f);
			if (type == VehicleInfo.ConfsetType.WHEELS)
			{
				for (int i = 0; i < 4; i++)
				{
					GameObject w = Make("wheel_" + i, go.transform);
					Mesh(w, "wheel");
					w.AddComponent<HotRodWheelGraphics>().index = i;
				}
			}
			else if (type == VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE)
			{
				foreach (string side in new string[] { "left", "left_broken", "right", "right_broken" })
				{
					Mesh(Make(side, go.transform), side);
				}
				go.AddComponent<StrengthConsumableController>();
			}
			else if (type == VehicleInfo.ConfsetType.LIVERY || type == VehicleInfo.ConfsetType.DECAL || type == VehicleInfo.ConfsetType.TYRES)
			{
				addon.texture = new Texture2D(512, 512) { name = type == VehicleInfo.ConfsetType.LIVERY ? "livery" + value : name };
			}
			else
			{
				Mesh(go, name);
			}
			return go;
		}
	}
}
