/*
 * Holds a character's name, id, vehicle id, numeric coefficients and flags, plus a protected copy
 * of each tunable value. SaveDefaultValues copies the current public values into those copies, and
 * LoadDefaultValues copies them back, so runtime changes can be undone. Calling LoadDefaultValues
 * before any save restores the field initializers: an empty vehicle id, skill values of 1, zero
 * coefficients and false flags.
 */
namespace Classes {
	public class Character {
		public string name;
		public string id;
	
		public string vehicleId= string.Empty;
		
		public float aggressiveCoeff;
		
		public float avoidAttackCoeff;
		
		public float skill = 1f;
		
		public float skillStart = 1f;
		
		public float skillVel = 1f;
		
		public float skillAcc = 1f;
		
		protected string vehicleIdOrig= string.Empty;
		
		protected float aggressiveCoeffOrig;
		
		protected float avoidAttackCoeffOrig;
		
		protected float strengthOrig;
		
		protected float skillOrig = 1f;
		
		protected float skillStartOrig = 1f;
		
		protected float skillVelOrig = 1f;
		
		protected float skillAccOrig = 1f;
		
		protected bool antisurpassOrig= false;
		
		protected bool centerofroadOrig= false;
		
		protected bool boostForReachOrig= false;
		
		protected bool skillBalanceExtremeOrig= false;
		
		public float strength;
		
		public bool antisurpass;
		
		public bool centerofroad;
		
		public bool boostForReach;
		
		public bool skillBalanceExtreme;
		
		/// <summary>
		/// Only name and id are set here; every other field keeps its initializer until it is
		/// assigned.
		/// </summary>
		public Character(string _name, string _id) {
			name = _name;
			id = _id;
		}
		
		/// <summary>
		/// The snapshot covers all twelve tunable fields but not name or id, and each call
		/// overwrites the previous snapshot.
		/// </summary>
		public void SaveDefaultValues() {
			vehicleIdOrig= vehicleId;
			
			aggressiveCoeffOrig = aggressiveCoeff;
			
			avoidAttackCoeffOrig = avoidAttackCoeff;
			
			strengthOrig = strength;
			
			antisurpassOrig = antisurpass;
			
			centerofroadOrig = centerofroad;
			
			boostForReachOrig = boostForReach;
			
			skillBalanceExtremeOrig = skillBalanceExtreme;
			
			skillOrig = skill;
			
			skillStartOrig = skillStart;
			
			skillVelOrig = skillVel;
			
			skillAccOrig = skillAcc;
		}
		
		public void LoadDefaultValues() {
			vehicleId= vehicleIdOrig;
			
			aggressiveCoeff = aggressiveCoeffOrig;
			
			avoidAttackCoeff = avoidAttackCoeffOrig;
			
			strength = strengthOrig;
			
			antisurpass = antisurpassOrig;
			
			centerofroad= centerofroadOrig;
			
			boostForReach = boostForReachOrig;
			
			skillBalanceExtreme= skillBalanceExtremeOrig;
			
			skill= skillOrig;
			
			skillStart= skillStartOrig;
			
			skillVel= skillVelOrig;
			
			skillAcc= skillAccOrig;
		}
	}
}
