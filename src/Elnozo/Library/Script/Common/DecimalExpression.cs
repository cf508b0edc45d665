/*
 * Holds a floating-point literal for scripts. The nested parser matches a signed digit run, one
 * middle character and another digit run, then converts the text to a double with
 * invariant-culture parsing.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;
    using UnityEngine;

    public class DecimalExpression : ObjectExpression
    {
        public DecimalExpression()
        {
            // Stores a float zero, while the other constructor stores a double.
            this._value = 0f;
        }

        public DecimalExpression(double value)
        {
            this._value = value;
        }

        public override string ToStringExpression()
        {
            return this._value.ToString();
        }

        public static DecimalExpression Default
        {
            get
            {
                return new DecimalExpression();
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new DecimalExpressionParser();
            }
        }

        public override string Name
        {
            get
            {
                return "Decimal";
            }
        }

        internal class DecimalExpressionParser : IExpressionParser
        {
            /// <summary>
            /// Examples: -3.25 and +0.5 match; 12, .5 and 3. do not, as both digit runs need at
            /// least one digit.
            /// </summary>
            public const string REGEX = "^[+-]?[\\d]+.[\\d]+$";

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
                // A null code makes Regex.IsMatch throw before the try, so that
                // ArgumentNullException is not wrapped.
                if (Regex.IsMatch(code, REGEX))
                {
                    Match match = Regex.Match(code, REGEX);
                    try
                    {
                        // Parsed with the invariant culture and no group separators, so the dot
                        // is always the decimal separator.
                        return new DecimalExpression(double.Parse(match.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception exception)
                    {
                        // Writes the rejected text to the Unity console before wrapping the
                        // exception.
                        Debug.Log("bad decimal string " + code);
                        throw new ExpressionParseFailedException(this, "bad decimal string", exception);
                    }
                }
                // Reached when the text does not fit the pattern.
                throw new ExpressionParseFailedException(this, "not a decimal");
            }

            public virtual Expression Parse(string[] words)
            {
                throw new NotImplementedException();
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
