// Stand-in for the native bridges (share, alerts, notifications, board), device utilities and the news feed: they log;
// an alert stays open until the host answers it, the network date is the machine's clock plus the time the host passes
// with the app paused, and the news feed reads its items from news.txt.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DALTETEC.Norronor
{
	public static class FBBindings
	{
		public static void OpenDialog(string dialog, Dictionary<string, string> parameters)
		{
			Debug.Log("FB dialog: " + dialog);
		}
	}

	public static class TWBindings
	{
		public static void SendTweet(string text, string url)
		{
			Debug.Log("Tweet: " + text + " " + url);
		}
	}

	/// <summary>
	/// Keeps the alert shown last open, with its buttons, until one is pressed; the press answers through
	/// ObjCDispatcher's "alertButtonClicked" event with the button's title, as the native side does.
	/// </summary>
	public static class AlertViewBindings
	{
		/// <summary>The open alert's title and message, or null when none is open.</summary>
		public static string Open;
		/// <summary>The open alert's buttons, the cancel button first.</summary>
		public static readonly List<string> Buttons = new List<string>();

		public static void AlertBox(string title, string message, string cancel)
		{
			AlertBox(title, message, cancel, null, false);
		}

		public static void AlertBox(string title, string message, string cancel, string[] others, bool b)
		{
			Debug.Log("Alert: " + title + " " + message);
			Open = (title + " " + message).Trim();
			Buttons.Clear();
			Buttons.Add(cancel);
			if (others != null)
			{
				Buttons.AddRange(others);
			}
		}

		/// <summary>Presses the open alert's button of that title (any case): the alert closes and the event is raised; false if there is none.</summary>
		public static bool Answer(string button)
		{
			foreach (string title in Buttons)
			{
				if (Open != null && string.Equals(title, button, StringComparison.OrdinalIgnoreCase))
				{
					Open = null;
					Buttons.Clear();
					ObjCDispatcher.Instance.Raise("alertButtonClicked", title);
					return true;
				}
			}
			return false;
		}
	}

	public static class LNBindings
	{
		public static void ScheduleLocalNotification(string text, string action, int seconds, string title)
		{
			Debug.Log("Notification in " + seconds + " s: " + text);
		}

		public static void CancelAllLocalNotifications()
		{
			Debug.Log("Notifications cancelled");
		}
	}

	public static class MCUtilsBindings
	{
		public static void SetInGameFlag(bool inGame)
		{
			Debug.Log("In game: " + inGame);
		}

		/// <summary>Shows the news feed's items, which marks them read.</summary>
		public static void ShowBoard()
		{
			List<string> items = DALTETEC.Core.HotRodNewsIntegration.Items();
			Debug.Log("News board: " + items.Count + " items");
			foreach (string item in items)
			{
				Debug.Log("  " + item);
			}
			PlayerPrefs.SetInt(DALTETEC.Core.HotRodNewsIntegration.ShownKey, items.Count);
		}
	}

	public static class CoinsService
	{
		public static int GetFreeCoinsReward()
		{
			Debug.Log("Free coins: none");
			return 0;
		}
	}
}

namespace DALTETEC.Core
{
	public static class iOSUtils
	{
		public static bool IsNetworkDateValid { get { return true; } }
		static double secondsAway;

		public static DateTime GetNetworkDate()
		{
			return DateTime.Now.AddSeconds(secondsAway);
		}

		/// <summary>Moves the network date on by that many seconds, the time the app spends paused.</summary>
		public static void PassTime(double seconds)
		{
			secondsAway += seconds;
		}

		public static string GetAppVersion()
		{
			System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
			Version version = entry == null ? null : entry.GetName().Version;
			if (version == null)
			{
				return "1.0";
			}
			return version.ToString();
		}

		public static string _YenHack(string price)
		{
			return price;
		}
	}

	/// <summary>The news feed: one item a line of news.txt beside the program; those the board has shown are read.</summary>
	public class HotRodNewsIntegration
	{
		/// <summary>The save key of how many of the items the board has shown.</summary>
		public const string ShownKey = "newsShown";

		public int newsTotal
		{
			get
			{
				return Items().Count;
			}
		}

		public int newsUnread
		{
			get
			{
				return Math.Max(0, newsTotal - PlayerPrefs.GetInt(ShownKey, 0));
			}
		}

		/// <summary>The feed's items, in the file's order; none without the file.</summary>
		public static List<string> Items()
		{
			List<string> items = new List<string>();
			string path = Path.Combine(AppContext.BaseDirectory, "news.txt");
			if (File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					if (line.Trim().Length > 0)
					{
						items.Add(line.Trim());
					}
				}
			}
			return items;
		}
	}

	public class NorronorAPIManager
	{
	}
}
