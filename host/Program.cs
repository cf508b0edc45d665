using System;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The start: plays Unity's part for the game. Loads the first scene, runs the loop and reads commands
	/// from standard input, or from the file given as the argument. The engine's log goes to standard error.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			PlayerPrefs.FilePath = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");
			PlayerLoop.Log = Console.Error;
			Scenes.Register();
			Scenes.Start();
			TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null && Commands.Execute(line, Console.Out))
			{
			}
			Application.Quit();
			return 0;
		}
	}
}
