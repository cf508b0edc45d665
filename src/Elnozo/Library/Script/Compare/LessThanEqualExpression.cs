/**
 * LessThanEqual(<=)
 * 
 * ie. $date <= today
 *     $length <= 6
 */
using System;
using System.Text.RegularExpressions;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Compare
{
    /// <summary>
    /// Node for "&lt;=" that keeps its left operand at _subExpressions[0] and its right at [1].
    /// Both are set only by the nested parser.
    /// </summary>
    public class LessThanEqualExpression : Expression
    {
        public LessThanEqualExpression() : base() { }

        override public string Name
        {
            get
            {
                return "LessThanEqual";
            }
        }

        /// <summary>
        /// The left operand is evaluated first, then the right. An exception from either is
        /// rewrapped with "left" or "right" in the message and the original kept as the inner
        /// exception.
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

                // Null is treated as the lowest value, so a null left side is <= anything,
                // including another null.
                if (lo == null && ro == null || lo == null && ro != null)
                {
                    return BooleanExpression.True;
                }

                // A non-null value is never <= null.
                if (lo != null && ro == null)
                {
                    return BooleanExpression.False;
                }

                if (lo is IComparable && ro is IComparable)
                {
                    // 5 <= 6 gives a negative CompareTo and so true. A boxed 5 against the string
                    // "6" makes Int32.CompareTo throw ArgumentException, which passes through
                    // without an ExpressionException around it.
                    return new BooleanExpression(((IComparable)lo).CompareTo(ro) <= 0);
                }
                else
                {
                    throw new ExpressionException(this, "operands cannot be comparable");
                }
            }
            // Reached when either evaluated operand is not an ObjectExpression, such as the null
            // from an empty Expression.
            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new LessThanEqualExpressionParser();
            }
        }

        internal class LessThanEqualExpressionParser : IExpressionParser
        {
            public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(<=)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
            /// <summary>
            /// The operand class excludes '&lt;', '&gt;' and '='. For "count &lt;= 3" this gives
            /// group 1 "count " and group 3 "3". The plain "&lt;" parser rejects the same text
            /// because '=' cannot begin its right operand.
            /// </summary>
            public const string REGEX = @"([\w.!,""@\(\)& ]+)[ ]*(<=)[ ]*([\w.!,""@\(\)& ]+)";
            public LessThanEqualExpressionParser() : base() { }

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

                LessThanEqualExpression exp = new LessThanEqualExpression();
                try
                {
                    // Each operand string is parsed on its own by the general parser. A failure
                    // becomes an ExpressionParseFailedException naming this parser type and the
                    // side, with the cause as the inner exception.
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
                // Unanchored, so text around the operator does not block acceptance, and Parse
                // then works on the first match.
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
