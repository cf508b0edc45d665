/*
 * Data classes for a proposal: its character, type, cost, prizes, objectives, links to other
 * proposals by id, progress flags, and the enter, stay and exit texts. Proposal derives values
 * from those fields. GetCost discounts a FIX confset prize by the selected vehicle's _energy, and
 * GetCostToBuy scales the cost. GetDescr picks one of the three texts from the requirements and
 * the play history, and GetTitle maps the type to a short key string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Classes {
	/// <summary>
	/// One prize: a win type, a ConfsetType and an amount. Trace logs winType and value but not
	/// confsetType.
	/// </summary>
	public class ProposalPrize {
		public WinType winType;
		public VehicleInfo.ConfsetType confsetType;
		public int value;
		
		public ProposalPrize() {
		}
		
		public void Trace() {
			Debug.Log("winType: " + winType + " with value: " + value);
		}
	}
	
	public class ProposalObjective {
		public float[] timeLimit;
		public float[] minObjective;
		
		public ProposalObjective() {
		}
	}
	
	public class Proposal {
		public string id;
		public Character character;
		public ProposalType type;
	
		public bool hard;
		
		public bool completed;
		
		public int n_times;
			
		public int n_done;
		
		public int n_current;
		
		public bool no_accomplishedpopup= false;
		
		public VehicleInfo.ConfsetType look_what;
		
		public int cost;
		
		public List<ProposalPrize> proposalPrizes;

		public bool begin_stars;
		
		public bool end_stars;
		
		public int starsStep;
		
		public int starsTot;
		
		public int stars;
		
		public int crowns;
		
		public ProposalObjective proposalObjective;
		
		public List<string> next;
		
		public List<string> prev;
		
		public bool alreadyPlayed;
		
		public bool alreadyShown;
		
		public bool alreadyWon;
		
		public bool unlockShowed;
		
		public bool starsDoneShowed;
		
		public List<bool> alreadyShiftWon;
		
		public List<bool> alreadyStartWon;
		
		public List<bool> alreadySafetyWon;
		
		public List<bool> alreadySpeedWon;
		
		public List<bool> alreadyControlWon;
		
		public bool bought;
		
		public Proposal joinProposal;
		
		public Proposal showdownProposalStart;
		
		public int showdownRaceNum;
		
		public List<string> pilots;
		
		public List<string> showdownPilotsRandomized;
		
		public List<string> changeCannel;
		
		public string enter_str = string.Empty;
	
		public string stay_str = string.Empty;
		
		public string exit_str = string.Empty;
		
		public int required_respect = -1;
		
		public List<string> requirements = new List<string>();
		
		public List<string> opponent_configurations = new List<string>();
	
		public List<string> code_onaccept = new List<string>();
		
		public string showdown= string.Empty;
		
		public string channel= string.Empty;
			
		public Proposal() {
		}

		/// <summary>
		/// Reads proposalPrizes[0], so the list must hold at least one prize. For a CONFSET prize
		/// of type FIX, the cost scales by the share of _energy that is missing. For example, cost
		/// 150 with _energy 25 gives 150 * 75 * 0.01 = 112.5, floored to 112.
		/// </summary>
		public int GetCost() {
			float cost_to_return= cost;
			if(proposalPrizes[0].winType == WinType.CONFSET && proposalPrizes[0].confsetType == VehicleInfo.ConfsetType.FIX) {
				cost_to_return= cost * (100 - GameCore.Instance.showRoom.selectedVehicle._energy) * 0.01f;
			}
			return Mathf.FloorToInt(cost_to_return);
		}
		
		/// <summary>
		/// Five times the cost, floored, so cost 37 gives 185. A cost of zero or less gives a fixed
		/// 500.
		/// </summary>
		public int GetCostToBuy() {
			return cost > 0 ? Mathf.FloorToInt(cost*5f) : 500;
		}
		
		/// <summary>
		/// Only TALK proposals check requirements. Each requirement whose function name is
		/// MissionDone is run through GameCore, and each run overwrites missionDone, so the last
		/// one in the list decides. If it returns true, exit_str is returned.
		/// </summary>
		public string GetDescr() {
			if(type == ProposalType.TALK) {
				bool alreadyCompleted = false;
				bool missionDone = false;
				
				if(requirements.Count > 0) {
					GameCore gameCore = GameCore.Instance;

					for(int i= 0; i < requirements.Count; i++) {
						string functionName= gameCore.GetFunctionName(requirements[i]);
						if(functionName == "MissionDone") {
							alreadyCompleted = true;
							missionDone = gameCore.ExecuteFunction(requirements[i]);
						}
					}
				}
				
				if(alreadyCompleted && missionDone) {
					return exit_str;
				}
			}
					
			// Because && binds tighter than ||, alreadyPlayed alone selects stay_str for any type,
			// while alreadyShown selects it only for the five listed types.
			if(alreadyPlayed || (type == ProposalType.LOOK_GARAGE || type == ProposalType.TALK || type == ProposalType.TALK_STATIC  || type == ProposalType.FIX || type == ProposalType.BUY) && alreadyShown)
				return stay_str;
			
			return enter_str;
		}
		
		/// <summary>
		/// Some types share a key: TALK and TALK_STATIC, and JOIN_CHALLENGE and CHALLENGE.
		/// SPECIAL_DRIFT maps to WALL, and any type without a case returns an empty string.
		/// </summary>
		public string GetTitle() {
			string title = string.Empty;
			
			switch(type) {
				case ProposalType.NONE:
					title = string.Empty;
				break;
				case ProposalType.CASH_IN:
					title = "CASH_IN";
				break;
				case ProposalType.LOOK_GARAGE:
					title = "LOOK";
				break;
				case ProposalType.BUY_CAR:
					title = "BUY_CAR";
				break;
				case ProposalType.TALK:
					title = "TALK";
				break;
				
				case ProposalType.TALK_STATIC:
					title = "TALK";
				break;
				
				case ProposalType.BUY:
					title= "BUY";
				break;
				case ProposalType.JOIN_CHALLENGE:
					title = "CHALLENGE";
				break;
				case ProposalType.CHALLENGE:
					title = "CHALLENGE";
				break;
				case ProposalType.SHOWDOWN:
					title = "SHOWDOWN";
				break;
				case ProposalType.SPECIAL_FIRERING:
					title = "FIRERING";
				break;
				case ProposalType.SPECIAL_TIMEATTACK:
					title = "TIMEATTACK";
				break;
				case ProposalType.SPECIAL_SLALOM:
					title = "SLALOM";
				break;
				
				case ProposalType.SPECIAL_CRASH:
					title = "CRASH";
				break;
				
				case ProposalType.SPECIAL_RAMP:
					title = "RAMP";
				break;
				
				case ProposalType.SPECIAL_BONUS:
					title = "BONUS";
				break;
				
				case ProposalType.SPECIAL_TWOWHEELS:
					title = "TWOWHEELS";
				break;
				case ProposalType.SPECIAL_DRIFT:
					title= "WALL";
				break;
				case ProposalType.FIX:
					title= "FIX";
				break;
			}
			
			return title;
		}
	}
}
