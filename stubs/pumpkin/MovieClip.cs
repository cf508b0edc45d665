// Stand-in for the uniSWF plug-in: movie clips and their timeline.
using System.Collections.Generic;
using pumpkin.events;
using UnityEngine;

namespace pumpkin.display
{
	/// <summary>
	/// A timeline without SWF data: labels get frame numbers in order of first use; frame scripts
	/// fire only from the stage's per-frame tick, never inside gotoAndStop/gotoAndPlay.
	/// </summary>
	public class MovieClipPlayer : Sprite
	{
		/// <summary>Frames a clip with no script ahead runs to before it stops (at least its last known frame).</summary>
		const int Length = 40;

		readonly Dictionary<string, int> labels = new Dictionary<string, int>();
		readonly SortedDictionary<int, EventDispatcher.EventCallback> scripts = new SortedDictionary<int, EventDispatcher.EventCallback>();
		int frame = 1, last, dir = 1;
		internal bool playing, numbered;
		public bool looping;

		public int currentFrame
		{
			get { return frame; }
			set
			{
				frame = value;
				Known(value);
			}
		}

		public int totalFrames
		{
			get { return last; }
		}

		/// <summary>The label at or before the current frame; "" if none.</summary>
		public string currentLabel
		{
			get
			{
				string s = "";
				int best = int.MinValue;
				foreach (var kv in labels)
					if (kv.Value <= frame && kv.Value > best)
					{
						best = kv.Value;
						s = kv.Key;
					}
				return s;
			}
		}

		int Known(int f)
		{
			if (f > last) last = f;
			return f;
		}

		int Frame(string label)
		{
			int f;
			if (!labels.TryGetValue(label, out f)) labels[label] = f = ++last;
			return f;
		}

		public int getFrameLabel(string label)
		{
			int f;
			return labels.TryGetValue(label, out f) ? f : 0;
		}

		public void gotoAndStop(int f)
		{
			frame = Known(f);
			playing = false;
			numbered = true;
		}

		public void gotoAndStop(string label)
		{
			frame = Frame(label);
			playing = numbered = false;
		}

		public void gotoAndPlay(int f)
		{
			frame = Known(f);
			play();
		}

		public void gotoAndPlay(string label)
		{
			frame = Frame(label);
			play();
		}

		public void play()
		{
			playing = true;
			numbered = false;
			dir = 1;
		}

		public void playBackwards()
		{
			playing = true;
			dir = -1;
		}

		public void stop()
		{
			playing = false;
		}

		public void addFrameScript(int f, EventDispatcher.EventCallback cb)
		{
			Script(Known(f), cb);
		}

		public void addFrameScript(string label, EventDispatcher.EventCallback cb)
		{
			Script(Frame(label), cb);
		}

		void Script(int f, EventDispatcher.EventCallback cb)
		{
			if (cb == null) scripts.Remove(f);
			else scripts[f] = cb;
		}

		public void setColorTransformChildren(Color c)
		{
		}

		/// <summary>
		/// One tick of a playing clip: it moves to the next scripted frame in its direction (wrapping
		/// round the ends, as a looping timeline does) and fires that script; with no other script it
		/// runs one frame on and stops at its end.
		/// </summary>
		internal void Step()
		{
			int next = 0;
			bool found = false;
			foreach (int f in dir > 0 ? scripts.Keys : Reverse())
				if (dir > 0 ? f > frame : f < frame)
				{
					next = f;
					found = true;
					break;
				}
			if (!found)
				foreach (int f in dir > 0 ? scripts.Keys : Reverse())
					if (f != frame)
					{
						next = f;
						found = true;
						break;
					}
			if (found)
			{
				frame = next;
				var e = new CEvent("frameScript") { target = this, currentTarget = this };
				scripts[next](e);
				return;
			}
			frame += dir;
			int end = dir > 0 ? System.Math.Max(last, Length) : 1;
			if (dir > 0 ? frame >= end : frame <= end)
			{
				frame = end;
				playing = false;
			}
		}

		IEnumerable<int> Reverse()
		{
			var l = new List<int>(scripts.Keys);
			l.Reverse();
			return l;
		}
	}

	public class MovieClip : MovieClipPlayer
	{
		MovieClipLayout layout;

		/// <summary>Keeps only the linkage ("Flash/x.swf:Symbol"), as its name.</summary>
		public MovieClip(string linkage = null)
		{
			name = linkage ?? "";
		}

		public MovieClip newInstance()
		{
			return new MovieClip(name);
		}

		public MovieClipLayout getMovieClipLayout()
		{
			if (layout == null) layout = new MovieClipLayout();
			return layout;
		}
	}
}
