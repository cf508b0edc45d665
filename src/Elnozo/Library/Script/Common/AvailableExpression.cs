/*
 * Represents a bare identifier in script text: the nested parser recognises a name that starts
 * with a letter and builds an AvailableExpression holding it. Evaluating wraps the stored value
 * through ObjectExpression.Create, and ToStringExpression gives the name back.
 */
using System.Text.RegularExpressions;
using System;

namespace Elnozo.Library.Script.Common
{
    public class AvailableExpression : Expression
    {
        private string _availableName;
        private object _value;

        public AvailableExpression()
        {
        }

        public AvailableExpression(string availableName)
        {
            this._availableName = availableName;
        }

        public override Expression Evaluate(ScriptContext context)
        {
            // Create turns a null value into an empty ObjectExpression and a bool into a
            // BooleanExpression; other values get a plain ObjectExpression.
            return ObjectExpression.Create(this._value);
        }

        public override string ToStringExpression()
        {
            return this._availableName;
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new AvailableExpressionParser();
            }
        }

        public override bool HasDirectValueObject
        {
            get
            {
                return true;
            }
        }

        public override object DirectValueObject
        {
            get
            {
                return this._value;
            }
        }

        public override string Name
        {
            get
            {
                return "Available";
            }
        }

        internal class AvailableExpressionParser : IExpressionParser
        {
            public const string REGEX = "^[a-zA-Z]\\w*$";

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
                try
                {
                    Match match = Regex.Match(code, REGEX);
                    return new AvailableExpression(match.Value);
                }
                catch (Exception exception)
                {
                    // A null code makes Regex.Match throw, and that is rethrown as
                    // ExpressionParseFailedException.
                    throw new ExpressionParseFailedException(this, "cannot recognize", exception);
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
                    // AtomHigh, where the other atom parsers shown report AtomLow.
                    return ExpressionPriority.AtomHigh;
                }
            }
        }
    }
}
