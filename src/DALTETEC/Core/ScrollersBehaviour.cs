using System.Collections.Generic;
using DALTETEC.uniSWF;
using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// Sits on the interface camera, owns the scrolling lists and feeds them the pointer: a
	/// press inside an active list's area and a move of more than DragThreshold pixels starts a
	/// drag; releasing hands the list over to its spring.
	/// </summary>
	public class ScrollersBehaviour : MonoBehaviour
	{
		const float DragThreshold = 10f;

		readonly List<ScrollingController> controllers = new List<ScrollingController>();
		ScrollingController pressed;
		Vector2 pressPoint, lastPoint;
		bool dragging;

		/// <summary>True while the pointer drags a list.</summary>
		public bool IsDragging
		{
			get { return dragging; }
		}

		public ScrollingController CreateController(Rect area, ScrollingController.Settings settings)
		{
			ScrollingController c = new ScrollingController(area, settings);
			controllers.Add(c);
			return c;
		}

		public void DestroyController(ScrollingController c)
		{
			controllers.Remove(c);
			if (pressed == c)
			{
				pressed = null;
				dragging = false;
			}
		}

		/// <summary>
		/// Lays the lists out now, without waiting for the next frame.
		/// </summary>
		public void ForceUpdate()
		{
			foreach (ScrollingController c in controllers)
				c.Step(0f);
		}

		void Update()
		{
			float dt = Time.deltaTime;
			Vector2 p = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (Input.GetMouseButtonDown(0))
			{
				pressed = null;
				foreach (ScrollingController c in controllers)
					if (c.active && c.area.Contains(p))
						pressed = c;
				pressPoint = lastPoint = p;
			}
			if (pressed != null && !Input.GetMouseButton(0))
			{
				if (dragging)
					pressed.Release();
				pressed = null;
				dragging = false;
			}
			if (pressed != null && !dragging && (p - pressPoint).magnitude > DragThreshold)
				dragging = true;
			foreach (ScrollingController c in controllers.ToArray())
			{
				if (c == pressed && dragging)
					c.Drag(p.x - lastPoint.x, dt);
				else
					c.Step(dt);
			}
			lastPoint = p;
		}
	}
}
