/**
 * GreaterThanEqual(>=)
 * 
 * ie. $date >= today
 *     $length >= 6
 */
using System;
using System.Text.RegularExpressions;

using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Compare
{
    /// <summary>
    /// Node for "&gt;=" whose left and right operands are _subExpressions[0] and [1]. The nested
    /// parser fills them, and evaluation turns them into a BooleanExpression.
    /// </summary>
    public class GreaterThanEqualExpression : Expression
    {
        public GreaterThanEqualExpression() : base() { }

        override public string Name
        {
            get
            {
                return "GreaterThanEqual";
            }
        }

        /// <summary>
        /// The left operand is evaluated before the right, so its side effects come first. Only the
        /// first two sub-expressions are read, and any extra ones are ignored.
        /// </summary>
        public override Expression Evaluate(ScriptContext context)
        {
            if (_subExpressions.Count < 2)
            {
                throw new ExpressionException(this, "lack of operand");
            }

            Expression leftOperand;
            Expression rightOperand;

            try
            {
                leftOperand = _subExpressions[0].Evaluate(context);
            }
            catch (Exception e)
            {
                throw new ExpressionException(this, "left operand evaluate failed", e);
            }

            try
            {
                rightOperand = _subExpressions[1].Evaluate(context);
            }
            catch (Exception e)
            {
                throw new ExpressionException(this, "right operand evaluate failed", e);
            }

            // Only value-carrying results are compared. Any other result kind, including the null
            // from an empty Expression, falls through to the final throw.
            if (leftOperand is ObjectExpression
                && rightOperand is ObjectExpression)
            {
                object lo = ((ObjectExpression)leftOperand).DirectValueObject;
                object ro = ((ObjectExpression)rightOperand).DirectValueObject;

                // Null sorts lowest here, so null >= null and value >= null are both true.
                if (lo == null && ro == null || lo != null && ro == null)
                {
                    return BooleanExpression.True;
                }

                if (lo == null && ro != null)
                {
                    return BooleanExpression.False;
                }

                if (lo is IComparable && ro is IComparable)
                {
                    // CompareTo is called on the left value, so its type decides the outcome: 6 >=
                    // 6 gives 0 and so true. A boxed int against a boxed long makes
                    // Int32.CompareTo throw ArgumentException, which leaves this method without
                    // the ExpressionException wrapper.
                    return new BooleanExpression(((IComparable)lo).CompareTo(ro) >= 0);
                }
                else
                {
                    throw new ExpressionException(this, "operands cannot be comparable");
                }
            }

            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new GreaterThanEqualExpressionParser();
            }
        }

        internal class GreaterThanEqualExpressionParser : IExpressionParser
        {
            public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(>=)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
            /// <summary>
            /// An operand is a run of word characters, spaces and . ! , " @ ( ) &amp;. Because
            /// '&lt;', '&gt;' and '=' are excluded, an operand never holds another comparison. For
            /// "length &gt;= 6", group 1 is "length " (the greedy class keeps the space, and
            /// ParseLine trims it later) and group 3 is "6".
            /// </summary>
            public const string REGEX = @"([\w.!,""@\(\)& ]+)[ ]*(>=)[ ]*([\w.!,""@\(\)& ]+)";
            public GreaterThanEqualExpressionParser() : base() { }

            #region IExpressionParser Members

            public ExpressionPriority Priority
            {
                get
                {
                    return ExpressionPriority.OperatorHigh;
                }
            }

            public virtual Expression Parse(string code)
            {
                Match match = Regex.Match(code, REGEX);
                if (match.Groups.Count < 3)
                {
                    throw new ExpressionParseFailedException(
                        this, "code not match");
                }

                GreaterThanEqualExpression exp = new GreaterThanEqualExpression();
                try
                {
                    // The operand class has no ';', so Expression.Parser sees one segment and
                    // returns ParseLine's result directly. If no parser accepts the text, that
                    // result is an empty Expression, and the failure only appears at Evaluate as
                    // "any operand has invalid value".
                    exp._subExpressions.Add(Expression.Parser.Parse(match.Groups[1].Value));
                }
                catch (Exception e)
                {
                    throw new ExpressionParseFailedException(
                        this, "left operand expression cannot be parse", e);
                }

                try
                {
                    exp._subExpressions.Add(Expression.Parser.Parse(match.Groups[3].Value));
                }
                catch (Exception e)
                {
                    throw new ExpressionParseFailedException(
                            this, "right operand expression cannot be parse", e);
                }

                return exp;
            }

            public virtual Expression Parse(string[] words)
            {
                throw new NotImplementedException();
            }

            public virtual bool CheckGrammar(string code)
            {
                // Unanchored, so a match anywhere in the segment is enough, and Parse then uses
                // the first match of the same pattern.
                return Regex.IsMatch(code, REGEX);
            }

            public virtual bool CheckGrammar(string[] words)
            {
                throw new NotImplementedException();
            }

            #endregion
        }
    }
}
