/*
 * Holds the shared list of expression parsers for the script language, built once in the static
 * constructor and ordered by each parser's Priority. Callers get a copy of that ordered list
 * through GetSortedParsers. The nested comparer defines the ordering, and WordTreeNode holds a
 * word and its sub-words.
 */
using System;
using System.Collections.Generic; 

namespace Elnozo.Library.Script
{
    internal class ScriptParser
    {
        /// <summary>
        /// Private and filled only by the static constructor, which the runtime runs once before
        /// first use, so every caller sees the same sorted set.
        /// </summary>
        private static List<IExpressionParser> _parsers;

        public ScriptParser()
        {
        }

        static ScriptParser()
        {
            _parsers = new List<IExpressionParser>();
            _parsers.Add(Common.BooleanExpression.Parser);
            _parsers.Add(Common.StringExpression.Parser);
            _parsers.Add(Common.IntegerExpression.Parser);
            _parsers.Add(Common.DecimalExpression.Parser);
            _parsers.Add(Common.AvailableExpression.Parser);
            _parsers.Add(Common.ExternalAvailableExpression.Parser);
            _parsers.Add(Logic.NotExpression.Parser);
            _parsers.Add(Common.FunctionExpression.Parser);
            _parsers.Add(Logic.AndExpression.Parser);
            _parsers.Add(Logic.OrExpression.Parser);
            _parsers.Add(Compare.EqualExpression.Parser);
            _parsers.Add(Compare.NotEqualExpression.Parser);
            _parsers.Add(Compare.GreaterThanExpression.Parser);
            _parsers.Add(Compare.LessThanExpression.Parser);
            _parsers.Add(Compare.GreaterThanEqualExpression.Parser);
            _parsers.Add(Compare.LessThanEqualExpression.Parser);
            // Sorting follows ExpressionPriority's CompareTo in ascending order. List.Sort is not
            // stable, so parsers that share a priority may not keep the order they were added in.
            _parsers.Sort(new ExpressionParserByPriorityComparer());
        }

        /// <summary>
        /// Get sorted parsers for logic processor.
        /// </summary>
        /// <returns>
        /// Parsers ready for logic processor.
        /// </returns>
        public static IExpressionParser[] GetSortedParsers()
        {
            // ToArray returns a new array on each call, so callers cannot change the shared list
            // through the result.
            return _parsers.ToArray();
        }
        
        /// <summary>
        /// Parses the line.
        /// </summary>
        /// <param name='line'>
        /// Line.
        /// </param>
        public static Expression ParseLine (string line)
        {
        	UnityEngine.Debug.Log ("Expression ParseLine " + line);
            if (line == null)
            {
                // A null line yields Expression.Null without further work.
                return Expression.Null;
            }
            throw new NotSupportedException ();
        }
        
        /// <summary>
        /// Register this instance.
        /// Regist all logical expression handler. 
        /// </summary>
        public static void Register ()
        {

        }
        
        /// <summary>
        /// Word tree node.
        /// </summary>
        internal class WordTreeNode
        {
            private string _word;
            private List<string> _subWords;
            
            public WordTreeNode (string word)
            {
                _word = word;
                _subWords = new List<string> ();
            }
            
            public string Word
            {
                get
                {
                    return _word;
                }
            }
            
            public string[] SubWords
            {
                get
                {
                    // Returns a copy, so the caller's array does not follow later changes to the
                    // list.
                    return _subWords.ToArray ();
                }
            }
            
            public bool HasAnySubWord
            {
                get
                {
                    return _subWords.Count > 0;
                }
            }
        }
        
        /// <summary>
        /// Logic expression parser by priority comparer.
        /// </summary>
        internal class ExpressionParserByPriorityComparer : IComparer<IExpressionParser>
        {
            public ExpressionParserByPriorityComparer ()
            {
            }
            
            #region IComparer Members
            
            public int Compare (IExpressionParser x, IExpressionParser y)
            {
                // Null parsers sort before non-null ones and two nulls count as equal, so Priority
                // is never read from a null entry.
                if (x == null && y != null)
                {
                    return -1;
                }
                else if (x != null && y == null)
                {
                    return 1;
                }
                else if (x == null && y == null)
                {
                    return 0;
                }
                return x.Priority.CompareTo (y.Priority);
            }
            #endregion
        }
    }
}
