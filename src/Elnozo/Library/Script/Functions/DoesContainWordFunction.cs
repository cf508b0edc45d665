/*
 * Script function that reports whether the first string argument contains the second.
 */
using System;

namespace Elnozo.Library.Script.Functions {
    /// <summary>
    ///  doesContainWord( "Hell O World", "O" )  // true
    /// </summary>
	public class DoesContainWordFunction : IFunction {
		public DoesContainWordFunction() { }

		public string  Name
		{
			get { return "DoesContainWord"; }
		}

		public Type ReturnType
		{
			get { return typeof(bool); }
		}

		public object Execute(params object[] paras)
		{
			if (paras == null || paras.Length < 2 || paras[0] == null || paras[1] == null)
			{
				throw new ArgumentException("lack parameters or bad parameters");
			}

		    // string.IndexOf(string) compares case-sensitively under the current culture, and an
		    // empty second string returns index 0, giving true. Non-string arguments skip this
		    // check and throw ArgumentException.
		    if (paras[0] is string && paras[1] is string)
		        return ((string) paras[0]).IndexOf((string) paras[1]) > -1;

			throw new ArgumentException("parameters' data type is not matched");
		}
	}
}
