// Stand-in for the uniSWF plug-in: events, listeners and dispatch.
using System.Collections.Generic;

namespace pumpkin.events
{
	public class CEvent
	{
		public string type;
		public bool bubbles;
		public object target;
		public object currentTarget;

		public CEvent(string type, bool bubbles = false, bool cancelable = false)
		{
			this.type = type;
			this.bubbles = bubbles;
		}
	}

	public class MouseEvent : CEvent
	{
		public const string CLICK = "click", MOUSE_DOWN = "mouseDown", MOUSE_UP = "mouseUp",
			MOUSE_ENTER = "mouseEnter", MOUSE_LEAVE = "mouseLeave", MOUSE_MOVE = "mouseMove";
		public float stageX, stageY;

		public MouseEvent(string type, bool bubbles = true, bool cancelable = false) : base(type, bubbles, cancelable)
		{
		}
	}

	public static class LayoutGUIEvent
	{
		public const string LAYOUT_GUI = "layoutGUI";
	}

	/// <summary>Listeners per event type, called in the order they were added.</summary>
	public class EventDispatcher
	{
		public delegate void EventCallback(CEvent e);

		readonly Dictionary<string, List<EventCallback>> listeners = new Dictionary<string, List<EventCallback>>();

		public void addEventListener(string type, EventCallback cb)
		{
			if (cb == null) return;
			List<EventCallback> l;
			if (!listeners.TryGetValue(type, out l)) listeners[type] = l = new List<EventCallback>();
			if (!l.Contains(cb)) l.Add(cb);
		}

		public void removeEventListener(string type, EventCallback cb)
		{
			List<EventCallback> l;
			if (listeners.TryGetValue(type, out l)) l.Remove(cb);
		}

		public bool hasEventListener(string type)
		{
			List<EventCallback> l;
			return listeners.TryGetValue(type, out l) && l.Count > 0;
		}

		public void removeAllEventListeners(string type)
		{
			listeners.Remove(type);
		}

		public void dispatchEvent(CEvent e)
		{
			if (e.target == null) e.target = this;
			e.currentTarget = this;
			Call(e);
		}

		/// <summary>Calls a copy of the list, so listeners may add or remove listeners.</summary>
		internal void Call(CEvent e)
		{
			List<EventCallback> l;
			if (listeners.TryGetValue(e.type, out l))
				foreach (var cb in l.ToArray()) cb(e);
		}
	}
}
