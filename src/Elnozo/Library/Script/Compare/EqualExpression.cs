/*
 * Compares two script operands for equality. The parser splits code around an == sign into left
 * and right texts and parses each through the general Expression.Parser; Evaluate evaluates the
 * two sub-expressions in that order, requires both to yield ObjectExpression values, and compares
 * their stored objects into a BooleanExpression.
 */
namespace Elnozo.Library.Script.Compare
{
    using System;
    using System.Text.RegularExpressions;
    using Elnozo.Library.Script.Common;

    public class EqualExpression : Expression
    {
        public override Expression Evaluate(ScriptContext context)
        {
            // Only the first two sub-expressions are used; any further ones are ignored.
            if (base._subExpressions.Count < 2)
            {
                throw new ExpressionException(this, "lack of operand");
            }
            Expression leftOperand = null;
            Expression rightOperand = null;
            try
            {
                leftOperand = base._subExpressions[0].Evaluate(context);
            }
            catch (Exception e)
            {
                throw new ExpressionException(this, "left operand evaluate failed", e);
            }
            try
            {
                rightOperand = base._subExpressions[1].Evaluate(context);
            }
            catch (Exception e)
            {
                throw new ExpressionException(this, "right operand evaluate failed", e);
            }
            // Subclasses count, so Boolean, Integer, Decimal and String results all pass; any
            // other expression type ends in the exception below.
            if ((leftOperand is ObjectExpression) && (rightOperand is ObjectExpression))
            {
                object lo = ((ObjectExpression)leftOperand).DirectValueObject;
                object ro = ((ObjectExpression)rightOperand).DirectValueObject;
                // Two nulls are equal, and a null against a value is not.
                if ((lo == null) && (ro == null))
                {
                    return BooleanExpression.True;
                }
                if ((lo == null) || (ro == null))
                {
                    return BooleanExpression.False;
                }
                try
                {
                    // object.Equals on boxed values also compares types: int 3 equals int 3, but
                    // int 1 and double 1.0 are not equal.
                    return new BooleanExpression(lo.Equals(ro));
                }
                catch (Exception e)
                {
                    throw new ExpressionException(this, "two operands cannot be compared", e);
                }
            }
            throw new ExpressionException(this, "any operand has invalid value");
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new EqualExpressionParser();
            }
        }

        public override string Name
        {
            get
            {
                return "Equal";
            }
        }

        internal class EqualExpressionParser : IExpressionParser
        {
            public const string REGEX = "([\\w.!,\"@\\(\\)& ]+)[ ]*(==)[ ]*([\\w.!,\"@\\(\\)& ]+)";
            public const string REGEX2 = "^([A-Za-z]+\\(@[A-Za-z0-9_]+\\))[ ]*(==)[ ]*([A-Za-z]+\\(@[A-Za-z0-9_]+\\))$";

            public virtual bool CheckGrammar(string code)
            {
                return Regex.IsMatch(code, REGEX);
            }

            public virtual bool CheckGrammar(string[] words)
            {
                throw new NotImplementedException();
            }

            public virtual Expression Parse(string code)
            {
                Match match = Regex.Match(code, REGEX);
                if (match.Groups.Count < 3)
                {
                    throw new ExpressionParseFailedException(this, "code not match");
                }
                EqualExpression expression = new EqualExpression();
                try
                {
                    // The left side is parsed and added before the right, so sub-expression 0 is
                    // the left operand and 1 the right.
                    expression._subExpressions.Add(Expression.Parser.Parse(match.Groups[1].Value));
                }
                catch (Exception exception)
                {
                    throw new ExpressionParseFailedException(this, "left operand expression cannot be parse", exception);
                }
                try
                {
                    expression._subExpressions.Add(Expression.Parser.Parse(match.Groups[3].Value));
                    return expression;
                }
                catch (Exception exception2)
                {
                    throw new ExpressionParseFailedException(this, "right operand expression cannot be parse", exception2);
                }
            }

            public virtual Expression Parse(string[] words)
            {
                throw new NotImplementedException();
            }

            public ExpressionPriority Priority
            {
                get
                {
                    return ExpressionPriority.OperatorHigh;
                }
            }
        }
    }
}
