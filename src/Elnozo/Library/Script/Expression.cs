/*
 * Holds the base node of the script expression tree and the general statement parser. An
 * Expression owns an ordered list of child nodes, and the default Evaluate runs them all and
 * returns the last result; operator subclasses instead read specific children as operands.
 * ExpressionParser splits text on ';', trims each segment and gives it to the first parser from
 * ScriptParser.GetSortedParsers whose CheckGrammar accepts it, and operator parsers call back into
 * Expression.Parser for their operands. Failures surface as ExpressionException while evaluating
 * and ExpressionParseFailedException while parsing, each naming the node or parser involved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Elnozo.Library.Script
{

    public class Expression
    {
        /// <summary>
        /// Children in source order. Nested parsers add to this list directly, and Evaluate,
        /// EvaluateSubExpressionsAsObjects and ToStringExpression all walk it in that order.
        /// </summary>
        protected List<Expression> _subExpressions;

        public Expression()
        {
            _subExpressions = new List<Expression>();
        }

        virtual public string Name
        {
            get
            {
                return "Common";
            }
        }

        virtual public int RequiredOperandNum
        {
            get
            {
                return 0;
            }
        }

        public bool HasAnySubExpression
        {
            get
            {
                return _subExpressions.Count > 0;
            }
        }

        virtual public bool HasDirectValueObject
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The base getter always throws, so callers check HasDirectValueObject first, as
        /// EvaluateSubExpressionsAsObjects does.
        /// </summary>
        virtual public object DirectValueObject
        {
            get
            {
                throw new ExpressionException(this, "no DirectValueObject");
            }
        }
        
        /// <summary>
        /// With no children the loop never runs and null is returned. A failure is logged through
        /// UnityEngine.Debug.Log and rewrapped, so an error deep in the tree arrives as nested
        /// ExpressionExceptions.
        /// </summary>
        virtual public Expression Evaluate(ScriptContext context)
        {
            try
            {
                Expression lastExpression = null;
                foreach (Expression exp in _subExpressions)
                {
                    lastExpression = exp.Evaluate(context);
                }
                return lastExpression;
            }
            catch (Exception e)
            {
              UnityEngine.Debug.Log("expression evaluate failed " + e.Message);
               throw new ExpressionException(this, "expression evaluate failed", e);
            }
        }

        protected virtual object[] EvaluateSubExpressionsAsObjects(ScriptContext context)
        {
            List<object> objects = new List<object>(_subExpressions.Count);
            try
            {
                foreach (Expression exp in _subExpressions)
                {
                    Expression o = exp.Evaluate(context);
                    // A null result, or one without a direct value, becomes a null entry, so the
                    // array has one slot per child in the same order.
                    objects.Add(o != null && o.HasDirectValueObject ? o.DirectValueObject : null);
                }
            }
            catch (Exception e)
            {
                throw new ExpressionException(this, "expression evaluate failed", e);
            }
            return objects.ToArray();
        }

        virtual public string ToStringExpression()
        {
            StringBuilder sb = new StringBuilder();

            foreach (Expression exp in _subExpressions)
            {
                sb.Append(exp.ToStringExpression()).Append(";").Append("\n");
            }

            return sb.ToString();
        }

        override public string ToString()
        {
            return ToStringExpression();
        }

        /// <summary>
        /// Builds a new empty node on every access. Its Evaluate returns null and its ToString
        /// returns "".
        /// </summary>
        public static Expression Null
        {
            get
            {
                return new Expression();
            }
        }

        public static IExpressionParser Parser
        {
            get
            {
                return new ExpressionParser();
            }
        }

        internal class ExpressionParser : IExpressionParser
        {
            public const string REGEX = @"^([A-Za-z]+\(@[A-Za-z0-9_]+\))([ ]?(\|\||&&)[ ]?([A-Za-z]+\(@[A-Za-z0-9_]+\)))*[;]?$";
            public ExpressionParser()
            {
            }

            public ExpressionPriority Priority
            {
                get
                {
                    return ExpressionPriority.Block;
                }
            }

            public virtual Expression Parse(string code)
            {
                if (string.IsNullOrEmpty(code))
                {
                    return Expression.Null;
                }

                // "a >= 1; b < 2" splits into two segments and returns a wrapper node with two
                // children. "a >= 1;" leaves one segment, returned without a wrapper because
                // RemoveEmptyEntries drops the empty tail. ";;" leaves none and returns an empty
                // node.
                string[] codeSegs = code.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (codeSegs.Length > 1)
                {
                    Expression exp = new Expression();
                    foreach (string seg in codeSegs)
                    {
                        exp._subExpressions.Add(ParseLine(seg));
                    }
                    return exp;
                }
                else if (codeSegs.Length == 1)
                {
                    return ParseLine(codeSegs[0]);
                }

                return Expression.Null;
            }

            private Expression ParseLine(string seg)
            {
                if (string.IsNullOrEmpty(seg))
                {
                    return Expression.Null;
                }

                // Trimming removes the spaces that operator regexes leave on captured operands.
                // The first parser whose CheckGrammar accepts the segment wins, so list order
                // decides between parsers that both accept, and a segment no parser accepts
                // becomes an empty node.
                seg = seg.Trim();
                IExpressionParser[] parsers = ScriptParser.GetSortedParsers();
                foreach (IExpressionParser parser in parsers)
                {
                    if (parser.CheckGrammar(seg))
                    {
                        return parser.Parse(seg);
                    }
                }
                return Expression.Null;
            }

            public virtual Expression Parse(string[] words)
            {
                throw new NotImplementedException();
            }

            public virtual bool CheckGrammar(string code)
            {
                return Regex.IsMatch(code, REGEX);
            }

            public virtual bool CheckGrammar(string[] words)
            {
                throw new NotImplementedException();
            }
        }
    }

    public class ExpressionException : System.ApplicationException
    {
        public ExpressionException(string message)
            : this(message, null)
        {
        }

        public ExpressionException(string message, Exception e)
            : base("Logic processor met exception when computing expression(s): " + message, e)
        {
        }

        public ExpressionException(Expression le, string message)
            : this(le, message, null)
        {
        }

        /// <summary>
        /// The message carries the node's Name, as in "...computing expression GreaterThanEqual:
        /// lack of operand". A null node is shown as "unknown".
        /// </summary>
        public ExpressionException(Expression le, string message, Exception e)
            : base("Logic processor met exception when computing expression " + (le != null ? le.Name : "unknown") + ": " + message, e)
        {
        }
    }

    public class ExpressionParseFailedException : System.ApplicationException
    {
        public ExpressionParseFailedException(IExpressionParser parser, string message)
            : this(parser, message, null)
        {
        }

        /// <summary>
        /// The parser's runtime type name is put in brackets, for example "Parser
        /// [LessThanExpressionParser] failed to parse: code not match".
        /// </summary>
        public ExpressionParseFailedException(IExpressionParser parser, string message, Exception innerException)
            : base("Parser [" + ((parser != null) ? parser.GetType().Name : "unknown") + "] failed to parse: " + message, innerException)
        {
        }
    }

}
