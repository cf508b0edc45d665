// Stand-in for the Unity engine: yield instructions, Coroutine, AsyncOperation and WWW (local files only).
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int frame;
		internal float until;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	/// <summary>Reads a local path or file:// URL at once; isDone is true after the constructor.</summary>
	public class WWW : AsyncOperation
	{
		public string text { get; private set; }
		public string error { get; private set; }

		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			try
			{
				text = File.ReadAllText(path);
			}
			catch (System.Exception e)
			{
				error = e.Message;
				text = "";
			}
			isDone = true;
			progress = 1f;
		}
	}
}
