// Stand-in for the native bridges (share, alerts, notifications, board) and device utilities: they log and do nothing else.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Norronor
{
	public static class FBBindings
	{
		public static void OpenDialog(string dialog, Dictionary<string, string> parameters) { Debug.Log("FB dialog: " + dialog); }
	}

	public static class TWBindings
	{
		public static void SendTweet(string text, string url) { Debug.Log("Tweet: " + text + " " + url); }
	}

	/// <summary>Shows nothing and never answers.</summary>
	public static class AlertViewBindings
	{
		public static void AlertBox(string title, string message, string cancel) { Debug.Log("Alert: " + title + " " + message); }
		public static void AlertBox(string title, string message, string cancel, string[] others, bool b) { AlertBox(title, message, cancel); }
	}

	public static class LNBindings
	{
		public static void ScheduleLocalNotification(string text, string action, int seconds, string title) { Debug.Log("Notification in " + seconds + " s: " + text); }
		public static void CancelAllLocalNotifications() { Debug.Log("Notifications cancelled"); }
	}

	public static class MCUtilsBindings
	{
		public static void SetInGameFlag(bool inGame) { Debug.Log("In game: " + inGame); }
		public static void ShowBoard() { Debug.Log("News board"); }
	}

	public static class CoinsService
	{
		public static int GetFreeCoinsReward() { Debug.Log("Free coins: none"); return 0; }
	}
}

namespace DALTETEC.Core
{
	public static class iOSUtils
	{
		public static bool IsNetworkDateValid { get { return true; } }
		public static DateTime GetNetworkDate() { return DateTime.Now; }
		public static string GetAppVersion() { return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "1.0"; }
		public static string _YenHack(string price) { return price; }
	}

	public class HotRodNewsIntegration
	{
		public int newsTotal, newsUnread;
	}

	public class NorronorAPIManager { }
}
