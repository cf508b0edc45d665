using UnityEngine;

namespace com.norronor
{
	/// <summary>
	/// AbstractService that has update methods.
	/// </summary>
	public abstract class AbstractUpdateableService : AbstractService
	{	
		/// <summary>
		/// Gets an instance of <see cref="AbstractUpdateable"/> so it can be placed in the updates pool.
		/// </summary>
		internal abstract AbstractUpdateable Updateable { get; }
	}
}
