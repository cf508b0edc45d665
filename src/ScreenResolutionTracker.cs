/*
 * A persistent singleton that logs screen and interface stage sizes. An on-screen button toggles
 * per-frame logging, and pause and resume are always logged.
 */
using UnityEngine;
using DALTETEC.Core;

public class ScreenResolutionTracker : MonoBehaviour
{
	#region SINGLETON
	
	protected static ScreenResolutionTracker instance = null;
	
	public static ScreenResolutionTracker Instance
	{
		get { return instance; }
	}
	
	#endregion SINGLETON
	
	private void Awake()
	{
		// Only one instance may exist, and it survives scene loads.
		Asserts.Assert(null == instance);
		
		instance = this;

		DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// Off at start, and Update logs every frame while it is on.
	/// </summary>
	bool trackingIsEnabled = false;
	
	void Update () 
	{
		if (trackingIsEnabled)
			PrintData();
	}
	
	public void PrintData ()
	{
		Vector2 stageSize = HotRodInterface.Instance.GetStageSize();
		Vector2 stageStageSize = HotRodInterface.Instance.GetStage_StageSize();
		Vector2 stageScreenSize = HotRodInterface.Instance.GetStageScreenSize();
		Vector2 scaleStage = HotRodInterface.Instance.GetStageScale ();
		Debug.Log ("######### RESOLUTION TRACKER - Screen = (" + Screen.width + ", " + Screen.height + ") - Stage = (" + stageSize.x + ", " + stageSize.y + ") - StageStageSize(" + stageStageSize.x + ", " + stageStageSize.y + ") - StageScreen = (" + stageScreenSize.x + ", " + stageScreenSize.y + ") - StageScale = (" + scaleStage.x + ", " + scaleStage.y + ")");
	}
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			Debug.Log("######### RESOLUTION TRACKER - PAUSING -----------------------------------");
		}
		else // Resume
		{
			Debug.Log("######### RESOLUTION TRACKER - RESUMING ..................................");
		}
	}
	
	void OnGUI ()
	{
		// The label names the state the button switches to: "ON" while tracking is off.
		string state = trackingIsEnabled? "OFF" : "ON";
		// A 100×100 button centred on the screen.
		if (GUI.Button (new Rect(Screen.width/2f - 50, Screen.height/2f - 50, 100, 100), "TRACK " + state))
			trackingIsEnabled = !trackingIsEnabled;
	}
}
