using System;

namespace com.norronor
{
	/// <summary>
	/// Carries an updateable's request to be moved to another update pool.
	/// </summary>
	public class UpdateEventArgs : EventArgs
	{
	}
}
