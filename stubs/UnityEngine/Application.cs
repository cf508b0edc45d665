// Stand-in for the Unity engine: Application, Resources, TextAsset, Time, Screen, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }
		public static bool isLoadingLevel { get { return EngineLoop.pendingLoads.Count > 0; } }
		public static bool isWebPlayer { get { return false; } }
		public static RuntimePlatform platform { get; set; }
		public static int targetFrameRate { get; set; }
		/// <summary>
		/// Gives the program's own folder, unlike Unity, which gives the game's data folder.
		/// </summary>
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		static Application()
		{
			loadedLevelName = "";
			platform = RuntimePlatform.Android;
			targetFrameRate = -1;
		}

		/// <summary>Unloads the current scene (keeping DontDestroyOnLoad objects) and runs the registered builder.</summary>
		public static void LoadLevel(string name)
		{
			EngineLoop.LoadScene(name);
		}

		/// <summary>The load happens at the start of the next frame; then isDone turns true.</summary>
		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		public static bool CanStreamedLevelBeLoaded(string name)
		{
			return EngineLoop.scenes.ContainsKey(name);
		}

		/// <summary>
		/// Only logs the address, unlike Unity, which opens it in the browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		/// <summary>
		/// Only logs, unlike a Unity web player, which runs the script in the hosting page.
		/// </summary>
		public static void ExternalEval(string script)
		{
			Debug.Log("ExternalEval " + script);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			Debug.Log("ExternalCall " + functionName);
		}

		/// <summary>Sends OnApplicationQuit, saves PlayerPrefs and sets PlayerLoop.QuitRequested.</summary>
		public static void Quit()
		{
			if (PlayerLoop.QuitRequested)
			{
				return;
			}
			PlayerLoop.QuitRequested = true;
			EngineLoop.Phase("OnApplicationQuit");
			PlayerPrefs.Save();
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		/// <summary>
		/// A registered prefab path gives an inactive prefab object (built once, kept); Instantiate of it runs the builder again.
		/// Otherwise a TextAsset read from Resources/&lt;path&gt;.* under the program folder, or null.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			Object o;
			if (EngineLoop.loaded.TryGetValue(path, out o) && o)
			{
				return type.IsInstanceOfType(o) ? o : null;
			}
			Func<GameObject> build;
			if (EngineLoop.prefabBuilders.TryGetValue(path, out build) && type.IsAssignableFrom(typeof(GameObject)))
			{
				GameObject.prefabMode = true;
				try
				{
					o = build();
				}
				finally
				{
					GameObject.prefabMode = false;
				}
				EngineLoop.prefabOf[(GameObject)o] = build;
			}
			else if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				string dir = Path.GetDirectoryName(full);
				string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*") : new string[0];
				if (files.Length == 0 && !File.Exists(full))
				{
					return null;
				}
				o = new TextAsset(File.ReadAllText(files.Length > 0 ? files[0] : full)) { name = Path.GetFileName(full) };
			}
			else
			{
				return null;
			}
			EngineLoop.loaded[path] = o;
			return o;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Unloads nothing and returns an operation that is already done, unlike Unity, which
			// frees unused assets over later frames.
			return new AsyncOperation { isDone = true, progress = 1f };
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; }
		/// <summary>Scales the physics steps only (0 stops them); frame time and Update are not scaled.</summary>
		public static float timeScale { get; set; }
		/// <summary>
		/// The summed frame time, unlike Unity, which reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; internal set; }

		static Time()
		{
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1, SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; }
		public static int height { get; set; }
		public static int sleepTimeout { get; set; }

		static Screen()
		{
			// Settable and fixed at 1024 by 768, unlike Unity, where these are read-only and give
			// the real screen size.
			width = 1024;
			height = 768;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Always false, unlike Unity, which gives true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message)
		{
			PlayerLoop.Log.WriteLine(message);
		}

		public static void LogError(object message)
		{
			PlayerLoop.ErrorCount++;
			PlayerLoop.Log.WriteLine("Error: " + message);
		}

		public static void LogException(Exception e)
		{
			LogError(e);
		}
	}

	/// <summary>Key/value store kept in memory, read from FilePath at first use and written back by Save().</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;
		/// <summary>Where the values are saved; set it before first use to isolate a run.</summary>
		public static string FilePath
		{
			get { return path; }
			set
			{
				path = value;
				data = null;
			}
		}
		/// <summary>
		/// Values are kept in a text file, unlike Unity, which uses platform storage such as the
		/// registry or shared preferences.
		/// </summary>
		static string path = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");

		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null)
				{
					return data;
				}
				data = new Dictionary<string, object>();
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						string[] p = line.Split('\t');
						if (p.Length < 3)
						{
							continue;
						}
						string v = Unescape(p[2]);
						data[Unescape(p[1])] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				}
				return data;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				b.Append(c);
			}
			return b.ToString();
		}

		public static void SetInt(string key, int value)
		{
			Data[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			Data[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Data[key] = value ?? "";
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			if (Data.TryGetValue(key, out v) && v is int)
			{
				return (int)v;
			}
			return defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			object v;
			if (Data.TryGetValue(key, out v) && v is float)
			{
				return (float)v;
			}
			return defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			if (Data.TryGetValue(key, out v) && v is string)
			{
				return (string)v;
			}
			return defaultValue;
		}

		public static void DeleteKey(string key)
		{
			Data.Remove(key);
		}

		public static void DeleteAll()
		{
			Data.Clear();
		}

		public static void Save()
		{
			if (data == null)
			{
				return;
			}
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in data)
			{
				string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				b.Append(t).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			File.WriteAllText(path, b.ToString());
		}

		internal static void Forget()
		{
			data = null;
		}
	}
}
