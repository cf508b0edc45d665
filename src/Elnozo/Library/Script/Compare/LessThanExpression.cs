/**
 * LessThan(<)
 * 
 * ie. $date < today
 *     $length < 6
 */
using System;
using System.Text.RegularExpressions;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Compare
{
    /// <summary>
    /// Node for "&lt;" that reads its left operand from _subExpressions[0] and its right from [1].
    /// Only the nested parser fills them.
    /// </summary>
    public class LessThanExpression : Expression
    {
        public LessThanExpression() : base() { }

        override public string Name
        {
            get
            {
                return "LessThan";
            }
        }

        /// <summary>
        /// Operands are evaluated in order, left then right. Each failure is rewrapped naming the
        /// side, and any sub-expression past the second is ignored.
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

            // Only results that carry a direct value take part. Anything else ends at the final
            // throw.
            if (leftOperand is ObjectExpression
                && rightOperand is ObjectExpression)
            {
                object lo = ((ObjectExpression)leftOperand).DirectValueObject;
                object ro = ((ObjectExpression)rightOperand).DirectValueObject;

                // Null sorts lowest: null < any non-null value is true; null < null is false.
                if (lo == null)
                {
                    return ro == null ? BooleanExpression.False : BooleanExpression.True;
                }

                // Past the null-left case, a null right value can never be greater than a real
                // left value.
                if (ro == null)
                {
                    return BooleanExpression.False;
                }

                if (lo is IComparable && ro is IComparable)
                {
                    // 3 < 6 gives a negative CompareTo and so true, while 6 < 6 gives 0 and so
                    // false. The left value's CompareTo decides, so differing boxed types such as
                    // int and double throw ArgumentException unwrapped.
                    return new BooleanExpression(((IComparable)lo).CompareTo(ro) < 0);
                }
                else
                {
                    throw new ExpressionException(this, "operands cannot be comparable");
                }
            }

            // Reached when either operand's result is not an ObjectExpression, including the null
            // an empty Expression returns.
            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new LessThanExpressionParser();
            }
        }

        internal class LessThanExpressionParser : IExpressionParser
        {
            public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(<)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
            /// <summary>
            /// Because '=' is not in the operand class, "a &lt;= b" cannot match here: after '&lt;'
            /// the right operand would have to start with '='. For "x &lt; 10" the groups are "x "
            /// and "10".
            /// </summary>
            public const string REGEX = @"([\w.!,""@\(\)& ]+)[ ]*(<)[ ]*([\w.!,""@\(\)& ]+)";
            public LessThanExpressionParser() : base() { }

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

                LessThanExpression exp = new LessThanExpression();
                try
                {
                    // The operand holds no ';', so Expression.Parser handles it as a single
                    // segment, trims it and picks the first parser that accepts it. If none does,
                    // the result is an empty node.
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
                // Same pattern as Parse, so when this accepts, Parse gets groups 1 and 3 from the
                // first match.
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
