/*
 * Splits a line of script text into words one call at a time: Start loads the characters and
 * rewinds the pointer, and each NextWord call reads on from where the previous one stopped. Only
 * whitespace, semicolons and quotes end a word; letters, digits and other symbols are collected
 * together, so a+b comes back as one word. NextNonblankWord repeats NextWord until it gets a word
 * with visible text.
 */
using System;
using System.Collections.Generic;

namespace Elnozo.Library.Script
{
    internal class CodeSeparator
    {
        private char[] _buffer;
        private int _curPointer = -1;

        /// <summary>
        /// Says only that characters remain, not that a word does: after "ab  " has yielded ab this
        /// is still true, yet the next NextNonblankWord returns null.
        /// </summary>
        public bool HasMoreWord
        {
            get
            {
                return ((this._buffer != null) && (this._curPointer < this._buffer.Length));
            }
        }

        /// <summary>
        /// Runs of separators produce empty words, so for a;;b NextWord gives a, an empty string,
        /// then b; this loop skips the empty and whitespace-only ones and returns null at the end
        /// of the buffer.
        /// </summary>
        public string NextNonblankWord()
        {
            string word = null;
            do
            {
                word = this.NextWord();
                if (word == null)
                {
                    return null;
                }
            }
            while (word.Trim() == string.Empty);
            return word;
        }

        /// <summary>
        /// Reads from the current pointer; the state is reset per call and decides whether to
        /// emit, skip or collect each char.
        /// </summary>
        public string NextWord()
        {
            if (this._buffer == null)
            {
                return null;
            }
            Queue<char> queue = new Queue<char>();
            int state = 0;
            while (this._curPointer < this._buffer.Length)
            {
                char c = this._buffer[this._curPointer++];
                // The separator is consumed and left out of the word; for "ab 12;" successive
                // calls return ab, 12, then null.
                if (((c == ' ') || (c == '\n')) || ((c == '\t') || (c == '\r')) || (c == ';'))
                {
                    state = 1;
                }
                else if (c == '"')
                {
                    // A quote at the start of a word enters string mode (10); any later quote ends
                    // the word (11) and is dropped.
                    state = (state == 0) ? 10 : 11;
                }
                else if (char.IsLetter(c))
                {
                    if (state == 0)
                    {
                        state = 3;
                    }
                }
                else if (char.IsDigit(c))
                {
                    if (state == 0)
                    {
                        state = 5;
                    }
                }
                else if (!char.IsLetterOrDigit(c))
                {
                    state = 7;
                }
                else if (c == '(')
                {
                    state = 20;
                }
                else if (c == ')')
                {
                    state = 21;
                }
                else
                {
                    state = 0;
                }
                switch (state)
                {
                    case 1:
                        return new string(queue.ToArray());

                    case 10:
                        // The opening quote is kept because the queue is still empty when it
                        // arrives, so a quoted word begins with the quote character.
                        if ((queue.Count == 0) || (c != '"'))
                        {
                            queue.Enqueue(c);
                        }
                        break;

                    case 11:
                        return new string(queue.ToArray());

                    default:
                        queue.Enqueue(c);
                        break;
                }
            }
            // Text left over when the buffer runs out without a separator is returned as the last
            // word; null is returned when nothing is left.
            return (queue.Count > 0) ? new string(queue.ToArray()) : null;
        }

        public void Start(string line)
        {
            // A null line throws here, since ToCharArray is called on it.
            this._buffer = line.ToCharArray();
            this._curPointer = 0;
        }
    }
}
