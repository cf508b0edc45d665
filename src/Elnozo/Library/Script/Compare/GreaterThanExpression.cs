/**
 * GreaterThan(>)
 * 
 * ie. $date > today
 *     $length > 6
 */
using System;
using System.Text.RegularExpressions;

using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Compare
{
    /// <summary>
    /// Node for "&gt;" with its left operand in _subExpressions[0] and its right in [1], both
    /// filled by the nested parser.
    /// </summary>
    public class GreaterThanExpression : Expression
    {
        public GreaterThanExpression() : base() { }

        override public string Name
        {
            get
            {
                return "GreaterThan";
            }
        }

        /// <summary>
        /// Operands are evaluated left then right, and each failure is rewrapped with the side that
        /// failed. Sub-expressions past the second are never read.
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

            if (leftOperand is ObjectExpression
                && rightOperand is ObjectExpression)
            {
                object lo = ((ObjectExpression)leftOperand).DirectValueObject;
                object ro = ((ObjectExpression)rightOperand).DirectValueObject;

                // A null left value is never greater, not even against null. A non-null left value
                // always beats a null right one.
                if (lo == null)
                {
                    return BooleanExpression.False;
                }

                if (ro == null)
                {
                    return BooleanExpression.True;
                }

                if (lo is IComparable && ro is IComparable)
                {
                    // 7 > 6 gives a positive CompareTo and so true, while 6 > 6 gives 0 and so
                    // false. Mixed types such as a string left and an int right make
                    // String.CompareTo throw ArgumentException, which is not wrapped here.
                    return new BooleanExpression(((IComparable)lo).CompareTo(ro) > 0);
                }
                else
                {
                    throw new ExpressionException(this, "operands cannot be comparable");
                }
            }

            // Reached whenever either operand's result is not an ObjectExpression, for example the
            // null returned by an empty Expression.
            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new GreaterThanExpressionParser();
            }
        }

        internal class GreaterThanExpressionParser : IExpressionParser
        {
            public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(>)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
            /// <summary>
            /// For "a &gt;= b" this pattern finds '&gt;', but '=' is outside the operand class and
            /// cannot start the right operand, so there is no match. Text with "&gt;=" is therefore
            /// left to the GreaterThanEqual parser, while "a &gt; b" yields groups "a " and "b".
            /// </summary>
            public const string REGEX = @"([\w.!,""@\(\)& ]+)[ ]*(>)[ ]*([\w.!,""@\(\)& ]+)";
            public GreaterThanExpressionParser() : base() { }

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

                GreaterThanExpression exp = new GreaterThanExpression();
                try
                {
                    // Operand text may carry surrounding spaces. It holds no ';', so the general
                    // parser treats it as one segment and trims it before picking a parser.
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
                // Uses the same pattern as Parse, so acceptance here means Parse will find groups
                // 1 and 3.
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
