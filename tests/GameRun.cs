using System.IO;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game from its first scene, as the host does, on a fresh save (or on prefs a test sets first).
	/// </summary>
	public static class GameRun
	{
		/// <summary>A new world: engine, interface and save emptied, then the host's scenes and start.</summary>
		public static void Start(params string[] prefs)
		{
			PlayerLoop.Reset();
			typeof(HotRodInterface).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(TimeManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId + ".prefs");
			PlayerPrefs.DeleteAll();
			for (int i = 0; i + 1 < prefs.Length; i += 2)
			{
				int n;
				if (int.TryParse(prefs[i + 1], out n))
				{
					PlayerPrefs.SetInt(prefs[i], n);
				}
				else
				{
					PlayerPrefs.SetString(prefs[i], prefs[i + 1]);
				}
			}
			Random.seed = 1;
			Scenes.Register();
			Scenes.Start();
		}

		/// <summary>Runs host commands, one a line, and returns what they printed.</summary>
		public static string Do(params string[] lines)
		{
			string output = "";
			foreach (string line in lines)
			{
				output += Commands.Run(line);
			}
			return output;
		}

		public static int Page
		{
			get { return HotRodInterface.Instance.State; }
		}
	}
}
