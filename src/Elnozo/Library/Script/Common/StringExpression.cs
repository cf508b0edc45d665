/*
 * Holds a text literal for scripts. The nested parser accepts text wrapped in double quotes and
 * stores what lies between them, and ToStringExpression returns that raw text without the quotes.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;

    public class StringExpression : ObjectExpression
    {
        /// <summary>
        /// Leaves the value null, unlike Empty, which holds an empty string.
        /// </summary>
        public StringExpression()
        {
        }

        public StringExpression(string value)
        {
            this._value = value;
        }

        public override string ToStringExpression()
        {
            // Throws InvalidCastException if Value has been set to something other than a string.
            return (string)this._value;
        }

        public static StringExpression Empty
        {
            get
            {
                return new StringExpression(string.Empty);
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new StringExpressionParser();
            }
        }

        public override string Name
        {
            get
            {
                return "String";
            }
        }

        internal class StringExpressionParser : IExpressionParser
        {
            /// <summary>
            /// Greedy and anchored: the capture runs from the first quote to the last, so the text
            /// "a"b" yields a"b; the dot does not match a newline.
            /// </summary>
            public const string REGEX = "^\"(.*)\"$";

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
                if (match.Groups.Count < 2)
                {
                    throw new ExpressionParseFailedException(this, "not a valid string");
                }
                // Group 1 is the text between the outer quotes.
                return new StringExpression(match.Groups[1].Value);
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
