// Stand-in for the Play game services plug-in and the native event dispatcher: never signed in; native events are
// raised only for the stand-ins that play the native side (an alert's answer).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayGameServices
{
	public static void init(string clientId, bool a, bool b, bool c)
	{
	}

	public static bool isSignedIn()
	{
		return false;
	}

	public static void authenticate()
	{
		Debug.Log("PlayGameServices.authenticate: not signed in");
	}

	public static void submitScore(string id, long score)
	{
	}

	public static void unlockAchievement(string id, bool showNotification)
	{
	}

	public static void showAchievements()
	{
		Debug.Log("PlayGameServices.showAchievements");
	}

	public static void showLeaderboards()
	{
		Debug.Log("PlayGameServices.showLeaderboards");
	}
}

/// <summary>The Play game services events; nothing here raises them.</summary>
public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent, authenticationFailedEvent;
	public static event Action licenseCheckFailedEvent, userSignedOutEvent;
	public static event Action<string, string> submitScoreFailedEvent, unlockAchievementFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
}

/// <summary>Keeps the handlers of native events by name; raises an event only when the native side's stand-in answers.</summary>
public class ObjCDispatcher
{
	public static readonly ObjCDispatcher Instance = new ObjCDispatcher();

	readonly Dictionary<string, Action<string>> handlers = new Dictionary<string, Action<string>>();

	public void RegisterEvent(string name, Action<string> handler)
	{
		handlers[name] = handler;
	}

	public void RemoveEvent(string name)
	{
		handlers.Remove(name);
	}

	/// <summary>Calls the handler of that event, if one is registered, with the native side's argument.</summary>
	public void Raise(string name, string argument)
	{
		Action<string> handler;
		if (handlers.TryGetValue(name, out handler))
		{
			handler(argument);
		}
	}
}
