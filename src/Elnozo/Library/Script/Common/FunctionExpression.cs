/*
 * Represents a call written as name(arg, ...) in script text. The parser splits the argument list
 * on commas and parses each argument as its own sub-expression; Evaluate then looks the name up
 * first in BuiltInFunctions.Current and, failing that, in the IFunctionExecutor portals of the
 * ScriptContext. Either way the sub-expressions go through EvaluateSubExpressionsAsObjects and the
 * result is wrapped in an ObjectExpression.
 */
namespace Elnozo.Library.Script.Common
{
    using System;
    using System.Text.RegularExpressions;
    using Elnozo.Library.Script.Functions;
    using UnityEngine;

    public class FunctionExpression : Expression
    {
        private string _fnName;

        public FunctionExpression()
        {
        }

        public FunctionExpression(string fnName)
        {
            if (string.IsNullOrEmpty(fnName))
            {
                // A null or empty name is refused here; the parameterless constructor leaves the
                // name null, which Evaluate then reports as an invalid function name.
                throw new ArgumentNullException("function name cannot be null");
            }
            this._fnName = fnName;
        }

        public override Expression Evaluate(ScriptContext context)
        {
            if (string.IsNullOrEmpty(this._fnName))
            {
                throw new ExpressionException(this, "invalid function name");
            }
            // Built-ins are tried first, so a built-in name hides any external executor that
            // offers the same name.
            if (BuiltInFunctions.Current.Contains(this._fnName))
            {
                try
                {
                    // Argument evaluation runs inside this try, so a failing argument is reported
                    // as a failed execution of the function.
                    return new ObjectExpression(BuiltInFunctions.Current.Execute(this._fnName, EvaluateSubExpressionsAsObjects(context)));
                }
                catch (Exception exception)
                {
                    Debug.Log("failed to execute the function " + this._fnName + " " + exception.Data);
                    throw new ExpressionException(this, "failed to execute the function " + this._fnName, exception);
                }
            }
            IFunctionExecutor[] portals = context.GetPortals<IFunctionExecutor>(typeof(IFunctionExecutor));
            if (portals.Length == 0)
            {
                throw new ExpressionException(this, "no external function executor found in context");
            }
            IFunctionExecutor executor = null;
            // The first executor in portal order that contains the name handles the call; later
            // ones are not asked.
            foreach (IFunctionExecutor candidate in portals)
            {
                if (candidate.Contains(this._fnName))
                {
                    executor = candidate;
                    break;
                }
            }
            if (executor == null)
            {
                throw new ExpressionException(this, "no executor support the function");
            }
            try
            {
                return new ObjectExpression(executor.Execute(this._fnName, EvaluateSubExpressionsAsObjects(context)));
            }
            catch (Exception exception)
            {
                throw new ExpressionException(this, "executor failed to execute the function " + this._fnName, exception);
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new FunctionExpressionParser();
            }
        }

        public string FunctionName
        {
            get
            {
                return this._fnName;
            }
        }

        public override string Name
        {
            get
            {
                return "Function";
            }
        }

        internal class FunctionExpressionParser : IExpressionParser
        {
            /// <summary>
            /// The name is letters only, and the argument list needs at least one character from
            /// the listed set, so f() and nested calls such as f(g(x)) do not match.
            /// </summary>
            public const string REGEX = "^([A-Za-z]+)\\(([@ ,\"A-Za-z0-9._]+)\\)$";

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
                if (match.Groups.Count > 2)
                {
                    try
                    {
                        FunctionExpression expression = new FunctionExpression(match.Groups[1].Value);
                        if (!string.IsNullOrEmpty(match.Groups[2].Value))
                        {
                            char[] separator = new char[]{','};
                            // Example: max(@a, 2) gives the name max and the pieces @a and " 2",
                            // which are trimmed below to @a and 2.
                            string[] arguments = match.Groups[2].Value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string argument in arguments)
                            {
                                if (argument.Trim() != string.Empty)
                                {
                                    // Each argument goes through the general Expression.Parser and
                                    // is appended in text order; any argument that fails to parse
                                    // aborts the whole call as a bad function expression.
                                    expression._subExpressions.Add(Expression.Parser.Parse(argument.Trim()));
                                }
                            }
                        }
                        return expression;
                    }
                    catch (Exception exception)
                    {
                        throw new ExpressionParseFailedException(this, "bad function expression", exception);
                    }
                }
                throw new ExpressionParseFailedException(this, "invalid function expression");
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
