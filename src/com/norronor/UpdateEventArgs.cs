using System;

namespace com.norronor
{
	/// <summary>
	/// Carries the id of the update pool that an updateable asks to be moved to.
	/// </summary>
	public class UpdateEventArgs : EventArgs
	{
		public readonly int updatePool;

		public UpdateEventArgs(int updatePool)
		{
			this.updatePool = updatePool;
		}
	}
}
