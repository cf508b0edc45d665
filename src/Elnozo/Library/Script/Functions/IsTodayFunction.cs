/*
 * Script function that returns true when the date in its first argument has the same year, month
 * and day as the local current date. The argument may be a DateTime or a string parsed by
 * DateTime.Parse. Other types, an unreadable string or a missing argument throw ArgumentException.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of IsToday
	/// </summary>
	public class IsTodayFunction : IFunction
	{
		#region Constructors
		
		public IsTodayFunction () 
		{
		}
		
		#endregion
		
		#region IFunction Members
		
		public string Name 
        {
            get { return "IsToday"; }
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
                    // DateTime.Parse follows the current culture, so the order of day and month in
                    // a slash-separated string depends on the machine's settings.
                    time = DateTime.Parse((string)paras[0]);
                }
                catch (Exception e)
                {
                    throw new ArgumentException("para string cannot convert to date");
                }
            }
            else
            {
                throw new ArgumentException("para data type is invalid");
            }
            // Only the three date fields are compared, so the argument's time of day and its
            // DateTimeKind play no part. A value at any hour of the current date matches.
            return DateTime.Today.Year == time.Year && DateTime.Today.Month == time.Month && DateTime.Today.Day == time.Day;
        }
        
        #endregion
    }
}
