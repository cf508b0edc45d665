/*
 * Logical OR node of the script expression tree, with its parser. The parser splits code at an
 * "||" by regular expression and parses each side with the general Expression parser. Evaluation
 * runs the left child first and returns true without touching the right child when the left is
 * already true.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Elnozo.Library.Script;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Logic
{
	/// <summary>
	/// Or expression.
	/// </summary>
	public class OrExpression : Expression
	{
		#region Constructors
		
		public OrExpression () : base ()
		{
		}
		
		#endregion
		
		#region Expression implementation
		public override string Name
		{
			get
			{
				return "Or";
			}
		}
		
		public override Expression Evaluate (ScriptContext context)
		{
			// At least two children are needed. Only the first two are used, and each must
			// evaluate to an ObjectExpression.
			if (_subExpressions.Count < 2)
			{
				throw new ExpressionException (this, "lack of operand");
			}
			Expression leftOperand;
			try
			{
				// Logs the left operand through Unity's Debug.Log on every evaluation, before the
				// operand runs.
				Debug.Log ("left " + _subExpressions[0].ToString ());
				leftOperand = _subExpressions[0].Evaluate (context);
			}
			catch (Exception e)
			{
				throw new ExpressionException (this, "left operand evaluate failed", e);
			}
			if (leftOperand is ObjectExpression)
			{
				if (BooleanExpression.GetBoolValue ((ObjectExpression)leftOperand))
				{
					// Short circuit: a true left value returns the shared BooleanExpression.True,
					// so the right operand and any script actions in it are skipped.
					return BooleanExpression.True;
				}
			}
			else
			{
				throw new ExpressionException (this, "left operand has invalid bool value");
			}
			Expression rightOperand;
			try
			{
				rightOperand = _subExpressions[1].Evaluate (context);
			}
			catch (Exception e)
			{
				throw new ExpressionException (this, "right operand evaluate failed", e);
			}
			if (rightOperand is ObjectExpression)
			{
				return new BooleanExpression (BooleanExpression.GetBoolValue ((ObjectExpression)rightOperand));
			}
			else
			{
				throw new ExpressionException (this, "right operand has invalid bool value");
			}
		}
		
		#endregion
		#region Or expression parser
		
		/// <summary>
		/// Get parser of or expression
		/// </summary>
		/// <value>
		/// The or expression parser.
		/// </value>
		public static IExpressionParser Parser
		{
			get
			{
				return new OrExpressionParser ();
			}
		}
		
		/// <summary>
		/// The parser realization for Or expression.
		/// </summary>
		internal class OrExpressionParser : IExpressionParser
		{
			public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(\|\|)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
			/// <summary>
			/// The operand classes include '|', and the leading group is greedy, so with several
			/// "||" the split falls at the last one; '&amp;' is allowed so And fragments stay
			/// inside operands.
			/// </summary>
			public const string REGEX = "([\\w=<>.!,\"@\\(\\)&| ]+)[ ]*(\\|\\|)[ ]*([\\w=<>.!,\"@\\(\\)&| ]+)";

			#region IExpressionParser Members
			
			public ExpressionPriority Priority
			{
				get
				{
					// ScriptParser sorts the registered parsers by this value, which sets where Or
					// sits relative to And (OperatorIntermediate) and Not (OperatorHigh).
					return ExpressionPriority.OperatorLow;
				}
			}
			
			public virtual Expression Parse (string code)
			{
				// Because '&' is inside the operand groups, "a && b || c" splits into left "a && b
				// " and right "c". The And part is then parsed as one operand of this Or.
				Match m = Regex.Match (code, REGEX);
				if (m.Groups.Count < 3)
				{
					throw new ExpressionParseFailedException (this, "code not match");
				}
				OrExpression expression = new OrExpression ();
				try
				{
					expression._subExpressions.Add (Expression.Parser.Parse (m.Groups[1].Value));
				}
				catch (Exception e)
				{
					throw new ExpressionParseFailedException (this, "left operand expression cannot be parse", e);
				}
				try
				{
					expression._subExpressions.Add (Expression.Parser.Parse (m.Groups[3].Value));
				}
				catch (Exception e)
				{
					throw new ExpressionParseFailedException (this, "right operand expression cannot be parse", e);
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
