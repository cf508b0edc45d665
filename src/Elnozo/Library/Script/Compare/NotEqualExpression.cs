/**
 * NotEqual(!=)
 * 
 * ie. $length != 6
 *     $date != [7,24,2001]
 */
using System;
using System.Text.RegularExpressions;
using Elnozo.Library.Script.Common;

namespace Elnozo.Library.Script.Compare
{
    /// <summary>
    /// Node for "!=" whose left and right operands are _subExpressions[0] and [1], filled by the
    /// nested parser. Unlike the ordering nodes it uses Equals, so operands need not be
    /// IComparable.
    /// </summary>
    public class NotEqualExpression : Expression
    {
        public NotEqualExpression() : base() { }

        override public string Name
        {
            get
            {
                return "NotEqual";
            }
        }

        /// <summary>
        /// The left operand is evaluated before the right, and each failure is rewrapped with the
        /// side named. Only the first two sub-expressions are used.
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

                // Two nulls count as equal, so they are not unequal.
                if (lo == null && ro == null)
                {
                    return BooleanExpression.False;
                }

                // With exactly one null the values differ.
                if (lo == null || ro == null)
                {
                    return BooleanExpression.True;
                }

                try
                {
                    // The left value's Equals override decides. A boxed int 6 against a boxed long
                    // 6 compares as not equal under Int32.Equals(object), so the result is true.
                    return new BooleanExpression(! lo.Equals(ro));
                }
                catch (Exception e)
                {
                    throw new ExpressionException(this, "two operands cannot be compared", e);
                }

            }

            // Reached when either result lacks the ObjectExpression form, such as the null an
            // empty Expression evaluates to.
            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new NotEqualExpressionParser();
            }
        }

        internal class NotEqualExpressionParser : IExpressionParser
        {
            public const string REGEX2 = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))[ ]*(!=)[ ]*([A-Za-z]+\(@[A-Za-z0-9_]+\))$";
            /// <summary>
            /// '!' is in the operand class, so group 1 first grabs "a !" in "a != b" and then
            /// backtracks to "a " to let "!=" match. An operand may therefore start with '!', as in
            /// "!x != y", which gives "!x " and "y".
            /// </summary>
            public const string REGEX = @"([\w.!,""@\(\)& ]+)[ ]*(!=)[ ]*([\w.!,""@\(\)& ]+)";
            public NotEqualExpressionParser() : base() { }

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

                NotEqualExpression exp = new NotEqualExpression();
                try
                {
                    // Each operand goes back through the general parser as a single segment, since
                    // the class has no ';'. A parse failure is rewrapped naming this parser and
                    // the side.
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

                // Unanchored, so the operator may sit anywhere in the segment, and Parse uses the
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
