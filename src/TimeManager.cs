using UnityEngine;

/// <summary>
/// The game clock. MasterSource advances once a frame by the engine's frame time, scaled by
/// its TimeMultiplier (slow motion) and stopped while paused; the engine's time scale follows it, so
/// physics slows and stops with it. A hidden object that survives level loads ticks it in the normal
/// update loop; it is made on first use, and again when the engine was reset.
/// </summary>
public class TimeManager
{
	public class TimeSource
	{
		float multiplier = 1f;

		/// <summary>Seconds of game time since the clock was made.</summary>
		public float TotalTime { get; private set; }

		/// <summary>Game time of the last frame: 0 while paused.</summary>
		public float DeltaTime { get; private set; }

		public bool IsPaused { get; private set; }

		public float TimeMultiplier
		{
			get { return multiplier; }
			set
			{
				multiplier = value < 0f ? 0f : value;
				if (!IsPaused)
					Time.timeScale = multiplier;
			}
		}

		/// <summary>
		/// Stops the clock and sends OnPause to every active object.
		/// </summary>
		public void Pause()
		{
			if (IsPaused)
				return;
			IsPaused = true;
			DeltaTime = 0f;
			Time.timeScale = 0f;
			Notify("OnPause");
		}

		/// <summary>
		/// Restarts the clock and sends OnResume to every active object.
		/// </summary>
		public void Resume()
		{
			if (!IsPaused)
				return;
			IsPaused = false;
			Time.timeScale = multiplier;
			Notify("OnResume");
		}

		internal void Advance(float frameTime)
		{
			DeltaTime = IsPaused ? 0f : frameTime * multiplier;
			TotalTime += DeltaTime;
		}

		static void Notify(string message)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(GameObject)))
				((GameObject)o).SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}

	class Ticker : MonoBehaviour
	{
		void Update()
		{
			instance.MasterSource.Advance(Time.deltaTime);
		}
	}

	static TimeManager instance;
	Ticker ticker;

	public readonly TimeSource MasterSource = new TimeSource();

	public static TimeManager Instance
	{
		get
		{
			if (instance == null || instance.ticker == null)
				instance = new TimeManager();
			if (instance.ticker == null)
			{
				GameObject go = new GameObject("TimeManager");
				Object.DontDestroyOnLoad(go);
				instance.ticker = go.AddComponent<Ticker>();
			}
			return instance;
		}
	}
}
