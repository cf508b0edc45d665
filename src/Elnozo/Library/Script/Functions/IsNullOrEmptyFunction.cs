/*
 * Script function that tests its first argument for emptiness. A string counts when it is null or
 * has zero length; any other object counts only when it is null.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
    /// <summary>
    /// The function IsNullOrEmpty
    /// </summary>
    public class IsNullOrEmptyFunction : IFunction
    {
        #region Constructors

        public IsNullOrEmptyFunction () 
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "IsNullOrEmpty"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
            // A null or empty argument list throws rather than returning true.
            if (paras == null || paras.Length == 0)
            {
                throw new ArgumentException("lack date time para");
            }
            if (paras[0] is string)
            {
                return string.IsNullOrEmpty((string)paras[0]);
            }
            // A null argument also ends here, because null never passes the string type test, so
            // it returns true. A non-string such as 0 returns false.
            return paras[0] == null;
        }

        #endregion
    }
}
