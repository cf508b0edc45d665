using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

namespace Host
{
	/// <summary>
	/// The player's hands: one command a line, run against the live game.
	/// tap NAME, hold NAME SECONDS, key KEY, tilt X, wait SECONDS, pause SECONDS, answer BUTTON, screen, quit.
	/// A touch holds the pointer down and enters the clip, presses it, releases it and, a frame later,
	/// leaves it, as a finger does.
	/// </summary>
	public static class Commands
	{
		/// <summary>Length of one frame, in simulated seconds.</summary>
		public const float Frame = 1f / 30f;

		/// <summary>Runs one command line and returns what it printed.</summary>
		public static string Run(string line)
		{
			StringWriter w = new StringWriter();
			Execute(line, w);
			return w.ToString();
		}

		/// <summary>Runs one command line, writing its output; false once the game quits.</summary>
		public static bool Execute(string line, TextWriter output)
		{
			string[] p = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0)
			{
				return !PlayerLoop.QuitRequested;
			}
			try
			{
				switch (p[0].ToLowerInvariant() + "/" + p.Length)
				{
				case "tap/2":
				case "hold/3":
					MovieClip mc = StageDriver.FindVisible(p[1]);
					if (mc == null)
					{
						output.WriteLine("no visible clip named " + p[1]);
						break;
					}
					Input.SetMouseButton(0, true);
					mc.fireEvent(new MouseEvent(MouseEvent.MOUSE_ENTER, true, false));
					StageDriver.Press(p[1]);
					if (p.Length == 3)
					{
						PlayerLoop.Run(Number(p[2]), Frame);
					}
					Input.SetMouseButton(0, false);
					StageDriver.Release(p[1]);
					PlayerLoop.Step(Frame);
					mc.fireEvent(new MouseEvent(MouseEvent.MOUSE_LEAVE, true, false));
					PlayerLoop.Run((p.Length == 3 ? 0.1f : 0.5f) - Frame, Frame);
					break;
				case "key/2":
					KeyCode key;
					if (!Enum.TryParse(p[1], true, out key))
					{
						output.WriteLine("unknown key " + p[1]);
						break;
					}
					Input.SetKey(key, true);
					PlayerLoop.Step(Frame);
					Input.SetKey(key, false);
					PlayerLoop.Run(0.2f, Frame);
					break;
				case "tilt/2":
					Vector3 a = Input.acceleration;
					Input.acceleration = new Vector3(Number(p[1]), a.y, a.z);
					PlayerLoop.Step(Frame);
					break;
				case "wait/2":
					PlayerLoop.Run(Number(p[1]), Frame);
					break;
				case "pause/2":
					PlayerLoop.Pause(true);
					DALTETEC.Core.iOSUtils.PassTime(Number(p[1]));
					PlayerLoop.Pause(false);
					PlayerLoop.Run(0.2f, Frame);
					break;
				case "answer/2":
					if (!DALTETEC.Norronor.AlertViewBindings.Answer(p[1]))
					{
						output.WriteLine("no open alert with a button " + p[1]);
						break;
					}
					PlayerLoop.Run(0.2f, Frame);
					break;
				case "screen/1":
					Screen(output);
					break;
				case "quit/1":
					Application.Quit();
					break;
				default:
					output.WriteLine("unknown command: " + line.Trim());
					break;
				}
			}
			catch (Exception e)
			{
				output.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
			}
			return !PlayerLoop.QuitRequested;
		}

		static float Number(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		/// <summary>The current page, the visible clips and texts in tree order, in a level the track ahead, then an open alert with its buttons.</summary>
		static void Screen(TextWriter output)
		{
			HotRodInterface ui = HotRodInterface.Instance;
			output.WriteLine(ui == null ? "page: none" : "page: " + ui.State + " " + PageName(ui.State));
			foreach (string l in StageDriver.Describe())
			{
				output.WriteLine(l);
			}
			Track.Describe(output);
			if (DALTETEC.Norronor.AlertViewBindings.Open != null)
			{
				output.WriteLine("alert: " + DALTETEC.Norronor.AlertViewBindings.Open);
				foreach (string button in DALTETEC.Norronor.AlertViewBindings.Buttons)
				{
					output.WriteLine("  button: " + button);
				}
			}
		}

		static string PageName(int state)
		{
			string any = "";
			foreach (FieldInfo f in typeof(HotRodInterface).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetValue(null) == state)
				{
					if (f.Name.EndsWith("Page"))
					{
						return f.Name;
					}
					any = f.Name;
				}
			}
			return any;
		}
	}
}
