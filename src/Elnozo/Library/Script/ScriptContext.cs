using System;
using System.Collections.Generic;
namespace Elnozo.Library.Script
{
	/// <summary>
	/// The logic processor runtime context.
	/// Handle the context operation for logic processor.
	/// </summary>
	public class ScriptContext
	{
		/// <summary>
		/// The runtime portal collection.
		/// </summary>
		public List<IRuntimePortal> _portals;
		
		public ScriptContext ()
		{
			_portals = new List<IRuntimePortal> ();
		}
		
		/// <summary>
		/// Add the specified portal.
		/// </summary>
		/// <param name='portal'>
		/// Portal.
		/// </param>
		public void AddPortal (IRuntimePortal portal)
		{
			// Every access locks the list, so portals can be added while other threads read them.
			lock (_portals)
			{
				_portals.Add (portal);
			}
		}
		
		/// <summary>
		/// Gets the portals.
		/// </summary>
		/// <returns>
		/// The portals.
		/// </returns>
		/// <param name='type'>
		/// Type of portals where will be get.
		/// If type is null, any type of portal will be return.
		/// </param>
		/// <typeparam name='T'>
		/// Type of portal where as return value.
		/// </typeparam>
		public T[] GetPortals<T> (Type type) where T : IRuntimePortal
		{
			List<T> list = new List<T> ();
			lock (_portals)
			{
				foreach (IRuntimePortal portal in _portals)
				{
					// A null type accepts every portal, but the cast to T then throws if a portal
					// is not a T.
					if (type == null || type.IsInstanceOfType (portal))
					{
						list.Add ((T)portal);
					}
				}
			}
			return list.ToArray ();
		}
		
		/// <summary>
		/// Get portal of the specified type.
		/// </summary>
		/// <returns>
		/// The portal.
		/// </returns>
		/// <param name='type'>
		/// Type which is specified.
		/// </param>
		/// <typeparam name='T'>
		/// Type of value which function will be return.
		/// </typeparam>
		public T GetPortal<T> (Type type) where T : IRuntimePortal
		{
			lock (_portals)
			{
				foreach (IRuntimePortal portal in _portals)
				{
					// Unlike GetPortals, a null type throws here. The first match in insertion
					// order wins; no match yields default(T).
					if (type.IsInstanceOfType (portal))
					{
						return (T)portal;
					}
				}
			}
			return default(T);
		}
	}
}
