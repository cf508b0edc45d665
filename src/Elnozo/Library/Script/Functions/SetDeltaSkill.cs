/*
 * Script action that scales the enemy's skill by a percentage from the first argument, multiplied
 * by the current proposal's n_current.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetDeltaSkill : IFunction 
	{
		#region Constructors
		public SetDeltaSkill ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetDeltaSkill";
			}
		}
		
		public System.Type ReturnType
		{
			get
			{
				return typeof(bool);
			}
		}
		
		public object Execute (params object[] paras)
		{
			GameCore core = GameCore.Instance;
			int PID = core.proposalManager.GetProposalId ();
			Classes.Proposal p = core.proposalManager.GetProposalById (PID);
			// Skill becomes skill * (1 + pct * 0.01 * n_current). With skill 10, argument 5 and
			// n_current 2 this gives 10 + 10 * 0.1 = 11. The change builds on the present skill,
			// so repeated calls compound.
			core.Enemy.skill = core.Enemy.skill + (core.Enemy.skill * (float.Parse (paras[0].ToString ())*0.01f*p.n_current));
			return true;
		}
		#endregion
	}
}
