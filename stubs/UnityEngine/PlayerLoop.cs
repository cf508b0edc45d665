// Stand-in for the Unity engine: the host's handle on the engine (not Unity API): scenes, prefabs, frames, reset.
using System;
using System.IO;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		/// <summary>Where Debug writes; Console.Out unless the host changes it.</summary>
		public static TextWriter Log = Console.Out;
		/// <summary>Count of Debug.LogError lines, exceptions in scripts included.</summary>
		public static int ErrorCount;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		/// <summary>A scene that Application.LoadLevel/LoadLevelAsync can load by name; the builder creates its objects.</summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!EngineLoop.scenes.ContainsKey(name))
			{
				EngineLoop.sceneNames.Add(name);
			}
			EngineLoop.scenes[name] = build;
		}

		/// <summary>A prefab that Resources.Load(path) builds once as an inactive template; Instantiate of it calls the builder again.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			EngineLoop.prefabBuilders[path] = build;
		}

		/// <summary>Runs one frame of dt simulated seconds.</summary>
		public static void Step(float dt)
		{
			EngineLoop.Step(dt);
		}

		/// <summary>Runs frames of frameDt until the given simulated time has passed or the game quits.</summary>
		public static void Run(float seconds, float frameDt = 1f / 30f)
		{
			for (float t = 0f; t < seconds - 1e-5f && !QuitRequested; t += frameDt)
			{
				EngineLoop.Step(frameDt);
			}
		}

		/// <summary>Sends OnApplicationPause(paused) to every script; pausing saves PlayerPrefs.</summary>
		public static void Pause(bool paused)
		{
			EngineLoop.Phase("OnApplicationPause", paused);
			if (paused)
			{
				PlayerPrefs.Save();
			}
		}

		/// <summary>Destroys every object and clears registries, pending work, Time, Input, Screen, quit state and the PlayerPrefs in memory.</summary>
		public static void Reset()
		{
			foreach (GameObject g in GameObject.all.ToArray())
			{
				if (g.transform.parent == null)
				{
					EngineLoop.DestroyNow(g);
				}
			}
			GameObject.all.Clear();
			EngineLoop.coroutines.Clear();
			EngineLoop.pendingDestroy.Clear();
			EngineLoop.pendingLoads.Clear();
			EngineLoop.scenes.Clear();
			EngineLoop.sceneNames.Clear();
			EngineLoop.prefabBuilders.Clear();
			EngineLoop.prefabOf.Clear();
			EngineLoop.loaded.Clear();
			EngineLoop.fixedAcc = 0f;
			Time.time = Time.deltaTime = 0f;
			Time.frameCount = 0;
			Time.fixedDeltaTime = 0.02f;
			Time.timeScale = 1f;
			Input.Clear();
			Screen.width = 1024;
			Screen.height = 768;
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			PlayerPrefs.Forget();
			QuitRequested = false;
			ErrorCount = 0;
		}
	}
}
