/*
 * Logical AND node of the script expression tree, together with the parser that builds it from
 * text. The parser splits source at an "&&" with a regular expression and hands both halves back
 * to the general Expression parser, so each operand can be any parsable expression. Evaluation
 * runs the left child first and evaluates the right child only when the left is true.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Elnozo.Library.Script;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Logic
{
	/// <summary>
	/// And expression.
	/// </summary>
	public class AndExpression : Expression
	{
		#region Constructors
		
		public AndExpression () : base ()
		{
		}
		
		#endregion
		
		#region Expression implementation
		public override string Name
		{
			get
			{
				return "And";
			}
		}
		
		public override Expression Evaluate (ScriptContext context)
		{
			// At least two children are needed, and only the first two are used.
			if (_subExpressions.Count < 2)
			{
				throw new ExpressionException (this, "lack of operand");
			}
			Expression leftOperand;
			try
			{
				leftOperand = _subExpressions[0].Evaluate (context);
			}
			catch (Exception e)
			{
				// Failures inside an operand are wrapped so the message names this And node, with
				// the original as the inner exception.
				throw new ExpressionException (this, "left operand evaluate failed", e);
			}
			if (leftOperand is ObjectExpression)
			{
				// Short circuit: a false left value returns the shared BooleanExpression.False and
				// the right operand is never evaluated, so script actions inside it do not run.
				if (!BooleanExpression.GetBoolValue ((ObjectExpression)leftOperand))
				{
					return BooleanExpression.False;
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
		
		#region And expression parser
		
		/// <summary>
		/// Get parser of and expression.
		/// </summary>
		/// <value>
		/// The and expression parser.
		/// </value>
		public static IExpressionParser Parser
		{
			get
			{
				return new AndExpressionParser ();
			}
		}
		
		/// <summary>
		/// The parser realization for and expression.
		/// </summary>
		internal class AndExpressionParser : IExpressionParser
		{
			public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(&&)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
			/// <summary>
			/// The pattern is not anchored, and the greedy first group may contain '&amp;' and
			/// spaces, so the split lands on the last "&amp;&amp;". "a &amp;&amp; b &amp;&amp; c"
			/// gives left "a &amp;&amp; b " and right "c", so chains nest to the left. '|' is
			/// outside both groups.
			/// </summary>
			public const string REGEX = "([\\w.<>=!,\"@\\(\\)& ]+)[ ]*(&&)[ ]*([\\w.<>=!,\"@\\(\\)& ]+)";

			#region IExpressionParser Members
			
			public ExpressionPriority Priority
			{
				get
				{
					return ExpressionPriority.OperatorIntermediate;
				}
			}
			
			public virtual Expression Parse (string code)
			{
				Match match = Regex.Match (code, REGEX);
				if (match.Groups.Count < 3)
				{
					throw new ExpressionParseFailedException (this, "code not match");
				}
				AndExpression expression = new AndExpression ();
				try
				{
					// Group 1 becomes the left child and group 3 the right; group 2 holds the
					// operator itself.
					expression._subExpressions.Add (Expression.Parser.Parse (match.Groups[1].Value));
				}
				catch (Exception e)
				{
					throw new ExpressionParseFailedException (this, "left operand expression cannot be parse", e);
				}
				try
				{
					expression._subExpressions.Add (Expression.Parser.Parse (match.Groups[3].Value));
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
