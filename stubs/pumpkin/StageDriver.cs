// Stand-in for the uniSWF plug-in: the touch input and screen listing, for the host.
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.text;

namespace pumpkin.display
{
	/// <summary>Touches clips of the Stage by name and lists what is visible.</summary>
	public static class StageDriver
	{
		static MovieClip pressed;

		static Stage stage { get { return MovieClipOverlayCameraBehaviour.instance.stage; } }

		/// <summary>The top-most visible clip of that name whose ancestors are all visible, or null; "a/b" is a b inside an a.</summary>
		public static MovieClip FindVisible(string name)
		{
			DisplayObject d = stage;
			foreach (string part in name.Split('/'))
			{
				if (d == null)
				{
					return null;
				}
				d = Find(d, part);
			}
			return (MovieClip)d;
		}

		static MovieClip Find(DisplayObject d, string name)
		{
			for (int i = d.kids.Count - 1; i >= 0; i--)
			{
				DisplayObject c = d.kids[i];
				if (!c.visible || !c.onFrame)
				{
					continue;
				}
				MovieClip r = Find(c, name);
				if (r != null)
				{
					return r;
				}
				if (c.name == name && c is MovieClip)
				{
					return (MovieClip)c;
				}
			}
			return null;
		}

		public static bool Press(string name)
		{
			pressed = FindVisible(name);
			if (pressed == null)
			{
				return false;
			}
			pressed.fireEvent(new MouseEvent(MouseEvent.MOUSE_DOWN, true, false));
			return true;
		}

		/// <summary>MOUSE_UP then CLICK on the pressed clip of that name, else on the visible one.</summary>
		public static bool Release(string name)
		{
			MovieClip mc = pressed != null && pressed.name == name ? pressed : FindVisible(name);
			pressed = null;
			if (mc == null)
			{
				return false;
			}
			mc.fireEvent(new MouseEvent(MouseEvent.MOUSE_UP, true, false));
			mc.fireEvent(new MouseEvent(MouseEvent.CLICK, true, false));
			return true;
		}

		/// <summary>The visible clips ("name") and text fields ("name: text") in tree order, two spaces a level.</summary>
		public static List<string> Describe()
		{
			List<string> lines = new List<string>();
			List(stage, "", lines);
			return lines;
		}

		static void List(DisplayObject d, string indent, List<string> lines)
		{
			foreach (DisplayObject c in d.kids)
			{
				if (!c.visible || !c.onFrame)
				{
					continue;
				}
				lines.Add(indent + (c is TextField ? c.name + ": " + ((TextField)c).text : c.name));
				List(c, indent + "  ", lines);
			}
		}
	}
}
