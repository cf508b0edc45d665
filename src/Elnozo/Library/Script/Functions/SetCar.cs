/*
 * Script action that chooses the enemy's vehicle id from its argument list, using the current
 * proposal's n_current as the index.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetCar : IFunction 
	{
		#region Constructors
		public SetCar ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetCar";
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
			// With n_current 1 and arguments (a, b, c) the enemy gets b. When n_current is past
			// the last argument, the vehicle id stays unchanged but true is still returned.
			if (p.n_current < paras.Length)
			{
				core.Enemy.vehicleId = paras[p.n_current].ToString ();
			}
			return true;
		}
		#endregion
	}
}
