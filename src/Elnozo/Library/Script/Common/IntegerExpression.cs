/*
 * Holds a whole-number literal for scripts. The nested parser accepts an optional sign followed by
 * digits and stores the value as an int, and a new IntegerExpression defaults to zero.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;

    public class IntegerExpression : ObjectExpression
    {
        public IntegerExpression()
        {
            this._value = 0;
        }

        public IntegerExpression(int value)
        {
            this._value = value;
        }

        public override string ToStringExpression()
        {
            // Null only when Value has been set to null, since both constructors store an int.
            return (this._value != null) ? this._value.ToString() : null;
        }

        public static IntegerExpression Default
        {
            get
            {
                return new IntegerExpression();
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new IntegerExpressionParser();
            }
        }

        public override string Name
        {
            get
            {
                return "Integer";
            }
        }

        internal class IntegerExpressionParser : IExpressionParser
        {
            /// <summary>
            /// +7, -0 and 42 match; 4.2 and 1e3 do not.
            /// </summary>
            public const string REGEX = "^[+-]?[\\d]+$";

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
                // A null code makes Regex.IsMatch throw ahead of the try, so that exception is not
                // wrapped.
                if (Regex.IsMatch(code, REGEX))
                {
                    Match match = Regex.Match(code, REGEX);
                    try
                    {
                        // Text that fits the pattern can still overflow int: 99999999999 matches,
                        // int.Parse throws OverflowException and the catch wraps it.
                        return new IntegerExpression(int.Parse(match.Value));
                    }
                    catch (Exception exception)
                    {
                        throw new ExpressionParseFailedException(this, "bad integer string", exception);
                    }
                }
                // Reached when the text is not a signed run of digits.
                throw new ExpressionParseFailedException(this, "not an integer");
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
