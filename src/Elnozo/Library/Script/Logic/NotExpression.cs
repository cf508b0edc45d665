/*
 * Logical NOT node of the script expression tree, with its parser. The parser accepts a "!"
 * directly before a single variable name or function call and parses that operand through the
 * general Expression parser. Evaluation returns a new BooleanExpression holding the inverse of the
 * operand's bool value.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Elnozo.Library.Script;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Logic
{
	/// <summary>
	/// Not expression.
	/// </summary>
	public class NotExpression : Expression
	{
		#region Constructors
		
		public NotExpression () : base ()
		{
		}
		
		#endregion
		
		#region Expression implementation
		public override string Name
		{
			get
			{
				return "Not";
			}
		}
		
		public override Expression Evaluate (ScriptContext context)
		{
			// Only the first child is used, and a node with no children throws.
			if (_subExpressions.Count < 1)
			{
				throw new ExpressionException (this, "lack of operand");
			}
			Expression operand = null;
			
			try
			{
				operand = _subExpressions[0].Evaluate (context);
			}
			catch (Exception e)
			{
				throw new ExpressionException (this, "operand evaluate failed", e);
			}
			// The operand must evaluate to an ObjectExpression for its bool value to be read. Any
			// other result throws ExpressionException.
			if (operand is ObjectExpression)
			{
				return new BooleanExpression (!BooleanExpression.GetBoolValue ((ObjectExpression)operand));
			}
			else
			{
				throw new ExpressionException (this, "bad value from operand");
			}
		}
		
		#endregion
		#region Not expression parser
		
		/// <summary>
		/// Get parser of not expression
		/// </summary>
		/// <value>
		/// The not expression parser.
		/// </value>
		public static IExpressionParser Parser
		{
			get
			{
				return new NegateExpressionParser ();
			}
		}
		
		/// <summary>
		/// Negate expression parser.
		/// </summary>
		internal class NegateExpressionParser : IExpressionParser
		{
			public const string REGEX = "^!([@]?[a-zA-Z][a-zA-Z0-9_]*|[A-Za-z]+\\([@ ,.\"A-Za-z0-9_]+\\))$";

			#region IExpressionParser Members
			
			public ExpressionPriority Priority
			{
				get
				{
					// ScriptParser sorts its registered parsers by this value, which places Not
					// relative to And (OperatorIntermediate) and Or (OperatorLow).
					return ExpressionPriority.OperatorHigh;
				}
			}
			
			public virtual Expression Parse (string code)
			{
				Match m = Regex.Match (code, REGEX);
				if (m.Groups.Count < 2)
				{
					throw new ExpressionParseFailedException (this, "code not match");
				}
				NotExpression expression = new NotExpression ();
				try
				{
					expression._subExpressions.Add (Expression.Parser.Parse (m.Groups[1].Value));
				}
				catch (Exception e)
				{
					throw new ExpressionParseFailedException (this, "cannot parse the operand part", e);
				}
				return expression;
			}
			
			public virtual Expression Parse (string[] words)
			{
				throw new NotSupportedException ();
			}
			
			public virtual bool CheckGrammar (string code)
			{
				return Regex.IsMatch (code, REGEX);
			}
			
			public virtual bool CheckGrammar (string[] words)
			{
				throw new NotSupportedException ();
			}
			#endregion
		}
		
		#endregion
	}
}
