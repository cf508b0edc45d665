using System;
using DALTETEC.Core;
using pumpkin.display;
using UnityEngine;

namespace DALTETEC.uniSWF
{
	/// <summary>
	/// A display container that scrolls its children and snaps to evenly spaced stops, snapSpace
	/// apart. Stop i of snapXInterval [min, max] puts the container at x = i * snapSpace.x, so
	/// stop 0 shows the children laid out from x = 0 and stop min the farthest right one.
	/// snapX counts the stops from the left end: snapX = i - min, from 0 to max - min. Dragging
	/// (through ScrollersBehaviour) moves the content freely; let go, a spring carries it to the
	/// nearest stop. With circularOnX, stops past one end wrap to the other.
	/// </summary>
	public class ScrollingController : Sprite
	{
		[Flags]
		public enum Settings
		{
			HORIZONTAL = 1,
		}

		/// <summary>Screen area (stage coordinates) where a press starts a drag.</summary>
		public Rect area;
		public Settings settings;
		public bool active = true;
		public bool circularOnX;
		public Vector2 snapSpace;
		public Vector2 offset;
		public Vector2 offsetVelocity;

		Interval<int> interval;
		int stop;
		float damping = 0.8f, stiffness = 175f, overshoot, restSpeed = 25f;

		public ScrollingController(Rect area, Settings settings)
		{
			this.area = area;
			this.settings = settings;
		}

		/// <summary>True from easeToSnapX until the content rests on its stop.</summary>
		public bool isEasing { get; private set; }

		public Interval<int> snapXInterval
		{
			get { return interval; }
			set
			{
				interval = value;
				stop = Fit(stop);
			}
		}

		/// <summary>
		/// The stop the content is at or heading to; setting it jumps there at once.
		/// </summary>
		public int snapX
		{
			get { return stop - interval.min; }
			set
			{
				stop = Fit(value + interval.min);
				offset.x = stop * snapSpace.x;
				offsetVelocity = Vector2.zero;
				isEasing = false;
				Apply();
			}
		}

		public void easeToSnapX(int value)
		{
			stop = Fit(value + interval.min);
			isEasing = true;
		}

		/// <summary>
		/// damping: fraction of critical damping (below 1 the content bounces a little on its
		/// stop); stiffness: spring constant, per second squared; overshoot: how far a drag may
		/// go past the end stops; restSpeed: speed under which the content settles on its stop.
		/// </summary>
		public void setSpringParameters(float damping, float stiffness, float overshoot, float restSpeed)
		{
			this.damping = damping;
			this.stiffness = stiffness;
			this.overshoot = overshoot;
			this.restSpeed = restSpeed;
		}

		/// <summary>
		/// Moves the content by a drag of dx this step (dt seconds).
		/// </summary>
		internal void Drag(float dx, float dt)
		{
			isEasing = false;
			offset.x += dx;
			if (!circularOnX && snapSpace.x != 0f)
			{
				float a = interval.min * snapSpace.x, b = interval.max * snapSpace.x;
				offset.x = Mathf.Clamp(offset.x, Mathf.Min(a, b) - overshoot, Mathf.Max(a, b) + overshoot);
			}
			if (dt > 0f)
				offsetVelocity = new Vector2(dx / dt, 0f);
			stop = Nearest(offset.x);
			Apply();
		}

		/// <summary>
		/// Picks the stop for a released drag: where the content would coast to in a quarter of a
		/// second.
		/// </summary>
		internal void Release()
		{
			stop = Nearest(offset.x + offsetVelocity.x * 0.25f);
		}

		/// <summary>
		/// Runs the spring towards the current stop for dt seconds.
		/// </summary>
		internal void Step(float dt)
		{
			float goal = stop * snapSpace.x;
			float c = 2f * Mathf.Sqrt(stiffness) * damping;
			for (; dt > 0f; dt -= 0.005f)
			{
				float h = Mathf.Min(dt, 0.005f);
				offsetVelocity.x += (stiffness * (goal - offset.x) - c * offsetVelocity.x) * h;
				offset.x += offsetVelocity.x * h;
			}
			if (Mathf.Abs(goal - offset.x) < 0.5f && Mathf.Abs(offsetVelocity.x) < restSpeed)
			{
				offset.x = goal;
				offsetVelocity = Vector2.zero;
				isEasing = false;
			}
			Apply();
		}

		void Apply()
		{
			x = offset.x;
			y = offset.y;
		}

		int Nearest(float position)
		{
			return snapSpace.x == 0f ? stop : Fit(Mathf.RoundToInt(position / snapSpace.x));
		}

		/// <summary>
		/// Brings a stop into the interval: wrapped when circular, clamped otherwise.
		/// </summary>
		int Fit(int i)
		{
			int n = interval.max - interval.min + 1;
			if (n <= 0)
				return interval.min;
			if (circularOnX)
				return interval.min + ((i - interval.min) % n + n) % n;
			return Mathf.Clamp(i, interval.min, interval.max);
		}
	}
}
