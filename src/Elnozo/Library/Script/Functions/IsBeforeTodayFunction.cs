/*
 * Script function that returns true when the date in its first argument falls on a calendar day
 * earlier than the local current date. The argument may be a DateTime or a string, which
 * DateTime.Parse reads under the current culture. A null or empty argument list, or any other
 * argument type, throws ArgumentException.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
    /// <summary>
    /// The function of IsBeforeToday
    /// </summary>
    public class IsBeforeTodayFunction : IFunction
    {
        #region Constructors

        public IsBeforeTodayFunction () 
		{
		}

		#endregion

		#region IFunction Members

		public string Name 
        {
            get { return "IsBeforeToday"; }
        }

        public Type ReturnType
        {
            get { return typeof(bool); }
        }

        public object Execute(params object[] paras)
        {
            if (paras == null || paras.Length == 0)
            {
                throw new ArgumentException("lack date time para");
            }
            DateTime time;
            if (paras[0] is DateTime)
            {
                time = (DateTime)paras[0];
            }
            else if (paras[0] is string)
            {
                try
                {
                    time = DateTime.Parse((string)paras[0]);
                }
                catch (Exception e)
                {
                    // Any parse failure becomes an ArgumentException, so callers see the same
                    // exception type for an unreadable string as for a wrong argument type.
                    throw new ArgumentException("para string cannot convert to date");
                }
            }
            else
            {
                throw new ArgumentException("para data type is invalid");
            }
			// Dates are packed as year*10000 + month*100 + day, so only the day counts. An earlier
			// time on the current date still returns false, and a value from the previous day
			// returns true.
			return DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day
					> time.Year * 10000 + time.Month * 100 + time.Day;
        }

        #endregion
    }
}
