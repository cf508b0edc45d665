/*
 * Represents an @-prefixed name whose value comes from outside the script. The parser strips the @
 * and stores the bare name; Evaluate asks each IExternalValueProvider in the ScriptContext, in the
 * order GetPortals returns them, and wraps the value from the first provider that contains the
 * name. ToStringExpression puts the prefix back, so @speed parses to the name speed and prints as
 * @speed.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;

    internal class ExternalAvailableExpression : Expression
    {
        private string _availableName;
        public const string PREFIX = "@";

        public ExternalAvailableExpression()
        {
        }

        public ExternalAvailableExpression(string availableName)
        {
            this._availableName = availableName;
        }

        public override Expression Evaluate(ScriptContext context)
        {
            try
            {
                foreach (IExternalValueProvider provider in context.GetPortals<IExternalValueProvider>(typeof(IExternalValueProvider)))
                {
                    if (provider.Contains(this._availableName))
                    {
                        // Wrapped in a plain ObjectExpression, so a bool value does not become a
                        // BooleanExpression here.
                        return new ObjectExpression(provider.GetAvailable(this._availableName));
                    }
                }
                // Thrown inside the try, so the catch below wraps it again: callers see the
                // value-provider message, with this one as the inner exception.
                throw new ExpressionException(this, "failed to get available from all value providers in context");
            }
            catch (Exception exception)
            {
                // Also wraps errors from a null context or from a provider that throws.
                throw new ExpressionException(this, "failed to get available from value provider", exception);
            }
        }

        public override string ToStringExpression()
        {
            // A null or empty name prints as an empty string rather than a lone @.
            return (!string.IsNullOrEmpty(this._availableName) ? ("@" + this._availableName) : string.Empty);
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new ExternalAvailableExpressionParser();
            }
        }

        public override string Name
        {
            get
            {
                return "ExternalAvailable";
            }
        }

        internal class ExternalAvailableExpressionParser : IExpressionParser
        {
            /// <summary>
            /// Group 1 captures the name after @, which must start with a letter.
            /// </summary>
            public const string REGEX = "^\\@([a-zA-Z]\\w*)$";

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
                if (code == null)
                {
                    throw new ExpressionParseFailedException(this, "empty code");
                }
                try
                {
                    Match match = Regex.Match(code, REGEX);
                    return new ExternalAvailableExpression(match.Groups[1].Value);
                }
                catch (Exception exception)
                {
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
                    return ExpressionPriority.AtomLow;
                }
            }
        }
    }
}
