/*
 * Script action that stores the upper-cased argument as the proposal manager's
 * secondRewardNegProposalId. It does so only when the manager's dictionary lookup finds a proposal
 * with that id.
 */
using UnityEngine;
using Elnozo.Library.Script.Logic;
using Elnozo.Library.Script.Common;
using Elnozo.Library.Script;

namespace Elnozo.Library.Script.Functions
{
	public class SetSecondRewardNegProposal : IFunction 
	{
		#region Constructors
		public SetSecondRewardNegProposal ()
		{
		
		}
		#endregion

		#region IFunction implementation
		public string Name
		{
			get
			{
				return "SetSecondRewardNegProposal";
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
			// Upper-casing happens before the lookup, so "abc" is looked up and stored as "ABC".
			string id = paras[0].ToString().ToUpper();
			
			GameCore core = GameCore.Instance;
			if(core.proposalManager.GetProposalFromDictionaryById(id)!=null)
			{
				core.proposalManager.secondRewardNegProposalId =id;
				return true;
			}
			// An unknown id leaves the stored id unchanged and returns false.
			return false;
		}
		#endregion
	}
}
