using System.IO;
using UnityEngine;

namespace DALTETEC.Core
{
	public static class CoreUtils
	{
		/// <summary>
		/// Full path of a file given relative to the application's data folder; as a file:// URL
		/// (for WWW) when asUrl is set.
		/// </summary>
		public static string GetFullPath(string relativePath, bool asUrl)
		{
			string path = Path.GetFullPath(Path.Combine(Application.dataPath, relativePath));
			return asUrl ? "file://" + path.Replace('\\', '/') : path;
		}
	}
}
