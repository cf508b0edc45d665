using System;

namespace Host
{
	/// <summary>
	/// The start: plays Unity's part for the game.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			return 0;
		}
	}
}
