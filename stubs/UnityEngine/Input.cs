// Stand-in for the Unity engine: Input (state set by the host, with per-frame down edges), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, Space = 32, H = 104, K = 107, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
		/// <summary>
		/// Always empty, so touchCount is 0 and touches is empty, unlike Unity, which reports the
		/// device's touches.
		/// </summary>
		static readonly Touch[] touchList = new Touch[0];

		public static Vector3 acceleration { get; set; }
		public static Vector3 mousePosition { get; set; }

		public static Touch[] touches
		{
			get { return (Touch[])touchList.Clone(); }
		}

		public static int touchCount
		{
			get { return touchList.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return touchList[index];
		}

		public static bool anyKey
		{
			get { return held.Count > 0; }
		}

		static string Name(KeyCode k)
		{
			switch (k)
			{
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				case KeyCode.LeftArrow: return "left";
				case KeyCode.RightArrow: return "right";
				case KeyCode.Mouse0: return "mouse 0";
				default: return k.ToString().ToLowerInvariant();
			}
		}

		public static bool GetKey(string name)
		{
			return held.Contains(name);
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(Name(key));
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(Name(key));
		}

		public static bool GetButton(string name)
		{
			return held.Contains(name);
		}

		public static bool GetMouseButton(int button)
		{
			return held.Contains("mouse " + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return down.Contains("mouse " + button);
		}

		public static float GetAxis(string name)
		{
			// Always 0 whatever keys are held, unlike Unity, which reads the named axis from its
			// input settings.
			return 0f;
		}

		// ---- host side ----

		/// <summary>Presses or releases a key, button ("Fire1") or mouse button ("mouse 0") by name; a press is 'down' until the end of the next frame.</summary>
		public static void SetKey(string name, bool pressed)
		{
			if (!pressed) held.Remove(name);
			else if (held.Add(name)) down.Add(name);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			SetKey(Name(key), pressed);
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			SetKey("mouse " + button, pressed);
		}

		internal static void EndFrame()
		{
			down.Clear();
		}

		internal static void Clear()
		{
			EndFrame();
			held.Clear();
			acceleration = mousePosition = Vector3.zero;
		}
	}
}
