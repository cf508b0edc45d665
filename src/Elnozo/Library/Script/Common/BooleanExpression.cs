/*
 * Wraps a bool as a script literal and turns other literal values into truth values. The nested
 * parser accepts true and false in lower or leading-capital form and builds a BooleanExpression
 * from them; the static helpers convert ObjectExpression and IntegerExpression operands to
 * booleans, each by its own rule.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;

    public class BooleanExpression : ObjectExpression
    {
        public BooleanExpression()
        {
            this._value = false;
        }

        public BooleanExpression(bool value)
        {
            this._value = value;
        }

        public static BooleanExpression ConvertFrom(ObjectExpression objExpr)
        {
            return new BooleanExpression(GetBoolValue(objExpr));
        }

        /// <summary>
        /// Chosen over the ObjectExpression overload only when the argument's static type is
        /// IntegerExpression; 0 maps to false, any other number to true, and null to false.
        /// </summary>
        public static BooleanExpression ConvertFrom(IntegerExpression objExpr)
        {
            return new BooleanExpression(objExpr != null && (int)objExpr.DirectValueObject != 0);
        }

        /// <summary>
        /// Tests run in order: a null expression gives false, a bool value gives itself, and any
        /// other value counts as true when not null. So an IntegerExpression holding 0 yields true
        /// here, unlike through the IntegerExpression overload of ConvertFrom.
        /// </summary>
        public static bool GetBoolValue(ObjectExpression objExpr)
        {
            if (objExpr == null)
            {
                return false;
            }
            if (objExpr is BooleanExpression)
            {
                return (bool)objExpr.DirectValueObject;
            }
            if (objExpr.DirectValueObject is bool)
            {
                return (bool)objExpr.DirectValueObject;
            }
            return objExpr.DirectValueObject != null;
        }

        public override string ToStringExpression()
        {
            // bool.ToString gives True or False, both of which the parser's pattern accepts back.
            return this._value.ToString();
        }

        public static BooleanExpression False
        {
            get
            {
                // Each access builds a new instance, so changing one through Value never affects
                // another.
                return new BooleanExpression(false);
            }
        }

        public override string Name
        {
            get
            {
                return "Boolean";
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new BooleanExpressionParser();
            }
        }

        public static BooleanExpression True
        {
            get
            {
                return new BooleanExpression(true);
            }
        }

        internal class BooleanExpressionParser : IExpressionParser
        {
            public const string REGEX = "^(true|false|True|False)$";

            public virtual bool CheckGrammar(string code)
            {
                return Regex.IsMatch(code, REGEX);
            }

            public virtual bool CheckGrammar(string[] words)
            {
                // Only the first word is checked; later words are ignored.
                return ((words != null) && (words.Length != 0)) && Regex.IsMatch(words[0], REGEX);
            }

            public virtual Expression Parse(string code)
            {
                try
                {
                    Match match = Regex.Match(code, REGEX);
                    // For code outside the pattern bool.Parse throws, and the catch turns that
                    // into ExpressionParseFailedException.
                    return new BooleanExpression(bool.Parse(match.Value));
                }
                catch (Exception exception)
                {
                    throw new ExpressionParseFailedException(this, "unrecognized bool string", exception);
                }
            }

            public virtual Expression Parse(string[] words)
            {
                if ((words == null) || (words.Length == 0))
                {
                    throw new ExpressionParseFailedException(this, "no word found");
                }
                try
                {
                    // bool.Parse alone decides here and ignores case, so TRUE parses as well.
                    return new BooleanExpression(bool.Parse(words[0]));
                }
                catch (Exception exception)
                {
                    throw new ExpressionParseFailedException(this, "unrecognized bool string", exception);
                }
            }

            public ExpressionPriority Priority
            {
                get
                {
                    return ExpressionPriority.AtomLow;
                }
            }
        }
    }
}
