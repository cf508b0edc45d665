/*
 * Script function that tests the first argument, as input, against the second, as a .NET regular
 * expression pattern.
 */
using System;
using System.Text.RegularExpressions;

namespace Elnozo.Library.Script.Functions {
    public class DoesMatchRegexFunction : IFunction {
        public DoesMatchRegexFunction() { }

        public string Name
        {
            get { return "DoesMatchRegex"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
            if (paras == null || paras.Length < 2)
            {
                throw new ArgumentException("lack parameter");
            }

            // The pattern is unanchored, so ("abc","b") is true. Null arguments fail the type
            // check and throw ArgumentException, and Regex throws ArgumentException for an invalid
            // pattern.
            if (paras[0] is string && paras[1] is string)
            {
                return Regex.IsMatch((string)paras[0], (string)paras[1]);
            }
            else
            {
                throw new ArgumentException("parameters' data type is not matched");
            }
        }
    }
}
