using DALTETEC.Core;
using UnityEngine;

/// <summary>
/// The root object of a level: the level's props sit under it and the vehicles are put under
/// it, so one broadcast from it reaches the whole level. One a level; Instance is set while it
/// lives.
/// </summary>
public class LevelRoot : MonoBehaviour
{
	static LevelRoot instance;

	public static LevelRoot Instance
	{
		get { return instance; }
	}

	/// <summary>The level's root object.</summary>
	public GameObject Root
	{
		get { return gameObject; }
	}

	/// <summary>
	/// Called by the gameplay once the level's props are cleared for the event being played;
	/// wakes the objects left under the root.
	/// </summary>
	public void Initialize()
	{
		gameObject.SetActive(true);
	}

	void Awake()
	{
		Asserts.Assert(null == instance, "LevelRoot: a second level root");
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
