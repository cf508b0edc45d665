using System;
namespace Elnozo.Library.Script
{
	/// <summary>
	/// Invalid expression logic error.
	/// </summary>
	/// <remarks>
	/// This exception will be thrown while logic processor
	/// be checking an invalid logical expression.
	/// This exception class designed as super and parent class of
	/// all exception on checking logic expression, that means,
	/// such logical expression cannot available on processing.
	/// For instance, some function may return no value when check function expression.
	/// </remarks>
	public class InvalidExpressionException : ApplicationException
	{
		public InvalidExpressionException (Expression le, string expr, string message) : this (le, expr, message, null)
		{
		}
		
		/// <summary>
		/// The expression text and the node name, or "unknown" when le is null, are put into the
		/// message so the failing fragment shows in logs.
		/// </summary>
		public InvalidExpressionException (Expression le, string expr, string message, Exception e) : base ("Logic processor met invalid logic expression [" + expr + "] in " + (le == null ? "unknown" : le.Name) + ": " + message, e)
		{
		}
	}
}
