/*
 * Maps input words to tokens through ordered regex tables: a route holds one start token and a
 * list of WordTokenMap entries, each pairing a token with its patterns. Accept scans the maps
 * front to back and returns the first token whose patterns match the word. DoesMatchStartToken
 * tells whether a token of the start token's class opens this route, and subclasses supply
 * Priority.
 */
namespace Elnozo.Library.Script
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public abstract class AbstractParseRout
    {
        /// <summary>
        /// Order matters: Accept and AvailableEndToken both walk this list front to back, and the
        /// first matching map wins.
        /// </summary>
        private readonly List<WordTokenMap> _maps;
        private readonly IToken _startToken;

        public AbstractParseRout(IToken startToken)
        {
            if (startToken == null)
            {
                throw new ArgumentNullException("start token cannot be null");
            }
            this._startToken = startToken;
            this._maps = new List<WordTokenMap>();
        }

        public IToken Accept(string word)
        {
            foreach (WordTokenMap map in this._maps)
            {
                if (map.DoesAnyWordMatch(word))
                {
                    return map.Token;
                }
            }
            // Returned when no map matches, which includes an empty map list.
            return null;
        }

        public IToken[] AvailableEndToken
        {
            get
            {
                // Builds a fresh array on each call, one entry per map in list order, so a token
                // held by two maps appears twice.
                List<IToken> list = new List<IToken>();
                foreach (WordTokenMap map in this._maps)
                {
                    list.Add(map.Token);
                }
                return list.ToArray();
            }
        }

        public bool DoesMatchStartToken(IToken token)
        {
            // Compares runtime types only, so any instance of the start token's class matches, not
            // just the stored instance.
            return ((token != null) && this._startToken.GetType().Equals(token.GetType()));
        }

        public abstract int Priority { get; }

        public IToken StartToken
        {
            get
            {
                return this._startToken;
            }
        }

        internal class WordTokenMap
        {
            private List<string> _regexs;
            private IToken _token;

            public WordTokenMap(IToken token)
            {
                if (token == null)
                {
                    throw new ArgumentNullException("token cannot be null");
                }
                this._token = token;
                this._regexs = new List<string>();
            }

            public void AddWord(string regex)
            {
                // Null or empty patterns are dropped without notice.
                if (!string.IsNullOrEmpty(regex))
                {
                    this._regexs.Add(regex);
                }
            }

            public bool DoesAnyWordMatch(string str)
            {
                foreach (string regex in this._regexs)
                {
                    // Patterns are used as given, so one without ^ and $ anchors matches any
                    // substring of the word.
                    if (Regex.IsMatch(str, regex))
                    {
                        return true;
                    }
                }
                return false;
            }

            public string[] Regexs
            {
                get
                {
                    // Returns a copy, so changing the array leaves the map's own pattern list as
                    // it was.
                    return this._regexs.ToArray();
                }
            }

            public IToken Token
            {
                get
                {
                    return this._token;
                }
            }
        }
    }
}
