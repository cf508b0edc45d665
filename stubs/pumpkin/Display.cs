// Stand-in for the uniSWF plug-in: the display tree (DisplayObject, containers, Stage).
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

namespace pumpkin.display
{
	public class DisplayObject : EventDispatcher
	{
		public string name = "";
		public bool visible = true, mouseEnabled = true;
		public float x, y, scaleX = 1f, scaleY = 1f, alpha = 1f, rotation, width = 100f, height = 100f;
		public object userData;
		public Rect clipRect;
		public bool hasClipRect;
		public Color colorTransform = Color.white;
		public DisplayObjectContainer parent { get; internal set; }
		internal readonly List<DisplayObject> kids = new List<DisplayObject>();

		/// <summary>
		/// The direct child of that name; made on first use (a TextField for "tf*" names, else a MovieClip).
		/// A look-up while the parent stands on a frame it was sent to by number puts the child on that frame.
		/// </summary>
		public DisplayObject getChildByName(string name)
		{
			DisplayObject n = kids.Find(c => c.name == name);
			if (n == null)
			{
				n = name.StartsWith("tf") ? new TextField() : new MovieClip();
				n.name = name;
				Add(n, kids.Count);
			}
			MovieClipPlayer p = this as MovieClipPlayer;
			if (p != null && p.numbered)
			{
				if (n.frames == null) n.frames = new List<int>();
				if (!n.frames.Contains(p.currentFrame)) n.frames.Add(p.currentFrame);
			}
			return n;
		}

		/// <summary>The parent's frames (gone to by number) this child was looked up on.</summary>
		internal List<int> frames;

		/// <summary>False when the parent stands on a frame where other children were looked up, but not this one.</summary>
		internal bool onFrame
		{
			get
			{
				MovieClipPlayer p = parent as MovieClipPlayer;
				if (frames == null || p == null || frames.Contains(p.currentFrame)) return true;
				return !p.kids.Exists(k => k.frames != null && k.frames.Contains(p.currentFrame));
			}
		}

		public T getChildByName<T>(string name) where T : DisplayObject
		{
			return getChildByName(name) as T;
		}

		internal void Add(DisplayObject c, int i)
		{
			if (c.parent != null) c.parent.kids.Remove(c);
			c.parent = this as DisplayObjectContainer;
			kids.Insert(System.Math.Clamp(i, 0, kids.Count), c);
		}

		public Vector2 localToGlobal(Vector2 p)
		{
			for (var d = this; d != null; d = d.parent)
			{
				p.x += d.x;
				p.y += d.y;
			}
			return p;
		}

		public Vector2 globalToLocal(Vector2 p)
		{
			for (var d = this; d != null; d = d.parent)
			{
				p.x -= d.x;
				p.y -= d.y;
			}
			return p;
		}

		/// <summary>Sets target and currentTarget, calls the listeners, then passes a bubbling event up the parents.</summary>
		public void fireEvent(CEvent e)
		{
			e.target = this;
			for (DisplayObject d = this; d != null; d = e.bubbles ? d.parent : null)
			{
				e.currentTarget = d;
				d.Call(e);
			}
		}
	}

	public class DisplayObjectContainer : DisplayObject
	{
		public bool mouseChildrenEnabled = true;

		public int numChildren
		{
			get { return kids.Count; }
		}

		public DisplayObject addChild(DisplayObject c)
		{
			if (c != null) Add(c, kids.Count);
			return c;
		}

		public DisplayObject addChildAt(DisplayObject c, int i)
		{
			if (c != null) Add(c, i);
			return c;
		}

		public DisplayObject removeChild(DisplayObject c)
		{
			if (c != null && kids.Remove(c)) c.parent = null;
			return c;
		}

		public void removeAllChildren()
		{
			foreach (var c in kids) c.parent = null;
			kids.Clear();
		}

		public T getChildAt<T>(int i) where T : DisplayObject
		{
			return i >= 0 && i < kids.Count ? kids[i] as T : null;
		}

		public int getChildIndex(DisplayObject c)
		{
			return kids.IndexOf(c);
		}

		public void setChildIndex(DisplayObject c, int i)
		{
			if (kids.Remove(c)) kids.Insert(System.Math.Clamp(i, 0, kids.Count), c);
		}

		public bool contains(DisplayObject c)
		{
			for (; c != null; c = c.parent)
				if (c == this) return true;
			return false;
		}
	}

	public class Sprite : DisplayObjectContainer
	{
	}

	public class Stage : DisplayObjectContainer
	{
		public float stageWidth = 960f, stageHeight = 640f, screenWidth = 960f, screenHeight = 640f, stageMouseX, stageMouseY;
		public DisplayObject mouseOver;

		public Stage()
		{
			width = stageWidth;
			height = stageHeight;
		}

		public DisplayObject getObjectUnderPoint(Vector2 p)
		{
			return null;
		}

		/// <summary>One frame of the timeline of every playing clip on the stage.</summary>
		internal void Tick()
		{
			var all = new List<MovieClipPlayer>();
			Collect(this, all);
			foreach (var mc in all)
				if (contains(mc)) mc.Step();
		}

		static void Collect(DisplayObject d, List<MovieClipPlayer> all)
		{
			foreach (var c in d.kids)
			{
				MovieClipPlayer p = c as MovieClipPlayer;
				if (p != null && p.playing) all.Add(p);
				Collect(c, all);
			}
		}
	}

	/// <summary>The screen-size settings of a clip.</summary>
	public class MovieClipLayout
	{
		public Vector2 localScreenSize;
	}
}
