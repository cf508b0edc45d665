/*
 * Entry point that parses an expression string with Expression.Parser and evaluates it against one
 * ScriptContext kept for the processor's lifetime. The parameterless constructor starts with an
 * empty context that has no portals.
 */
using System;
using UnityEngine;
namespace Elnozo.Library.Script
{
	/// <summary>
	/// The logic processor.
	/// </summary>
	public class ScriptProcessor
	{
		private readonly ScriptContext _context;
		
		public ScriptProcessor ()
		{
			_context = new ScriptContext ();
		}
		
		public ScriptProcessor (ScriptContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException ("context cannot be null");
			}
			_context = context;
		}
		
		public T Evaluate<T> (string expr)
		{
		
			Expression expression = Expression.Parser.Parse (expr);
			Expression rst = expression.Evaluate (_context);
			// A null result, or one without a direct value, gives default(T). A value of a
			// different type makes the cast throw InvalidCastException.
			return (rst != null && rst.HasDirectValueObject) ? (T)rst.DirectValueObject : default(T);
		}
	}
}
