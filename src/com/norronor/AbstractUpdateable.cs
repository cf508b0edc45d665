using System;

namespace com.norronor
{
	/// <summary>
	/// Abstract for a blank behaviour that contains a collection of update methods.
	/// <see cref="UpdatesService"/>
	/// </summary>
	public abstract class AbstractUpdateable
	{
		/// <summary>
		/// Internal event, due to the specific architecture of 
		/// <c>UpdatesService</c>. This will be triggered when the status of 
		/// <c>currentUpdatePool</c> is changed, requesting the 
		/// <c>UpdatesService</c> to remove this instance from the pool in 
		/// which it was before and register it in the new pool.
		/// This is usually triggered by <c>AbstractUpdateableService.Updateable</c>, 
		/// which notifies that the instance has been created.
		/// </summary>
		internal abstract event EventHandler<UpdateEventArgs> updatePoolRequested;
		
		/// <summary>
		/// Id of the pool where the method <c>Update()</c> is inserted. Can be 
		/// <c>-1</c> if no pool is set. This internal int represents the 
		/// status of the AbstractUpdateable derived. Whenever this is changed,
		/// the <c>UpdatesService</c> removes this instance from the pool in which it was 
		/// before and register it in the new pool.
		/// </summary>
		internal int currentUpdatePool = UpdatePoolId.NONE;
		
		/// <summary>
		/// Process tasks that need to update every update call.
		/// </summary>
		internal abstract void Update ();
	}
}
