/*
 * Script function that returns true when the date in its first argument falls on a calendar day
 * later than the local current date. The argument may be a DateTime or a string accepted by
 * DateTime.Parse. Anything else throws ArgumentException.
 */
using System;
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	/// <summary>
	/// The function of IsAfterToday
	/// </summary>
	public class IsAfterTodayFunction : IFunction
	{
		#region Constructors

		public IsAfterTodayFunction ()
		{
		}

		#endregion

		#region IFunction Members

		public string Name
		{
			get { return "IsAfterToday"; }
		}

		public Type ReturnType
		{
			get { return typeof (bool); }
		}

		public object Execute (params object[] paras)
		{
			if (paras == null || paras.Length == 0)
			{
				throw new ArgumentException ("lack date time para");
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
					time = DateTime.Parse ((string)paras[0]);
				}
				catch (Exception e)
				{
					throw new ArgumentException ("para string cannot convert to date");
				}
			}
			else
			{
				throw new ArgumentException ("para data type is invalid");
			}
			// Both dates are packed as year*10000 + month*100 + day, so integer order matches
			// calendar order and the time of day is dropped. A value later on the current date
			// still returns false.
			return DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day
				< time.Year * 10000 + time.Month * 100 + time.Day;
		}

		#endregion
	}
}
