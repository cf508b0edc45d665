/*
 * Tracks progress toward a fixed set of achievements, each stored under a key built from its type
 * and target level. Game code calls AchievementEvent with a type, and that bumps every achievement
 * of the same type by one. When an achievement's counter reaches its level, it is marked done and
 * reported once to HotRodSocial. LoadAchievements and SaveAchievements move counters and flags to
 * and from EncryptedPlayerPrefs, so LoadAchievements must follow construction to restore progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class Achievements
{	
	
	public enum AchievementType {
		EPISODE_COMPLETED, BOUGHT_CAR, CHALLENGE, CRASH, JUMP, TWOWHEELS, DRIFT, TIMEATTACK, SLALOM
	}
	
	public class Achievement {
		
		public AchievementType type;
		public int levelToReach;
		
		
		protected bool done;
		public bool Done {
			get { return done; }
			set { done = value;
				// Writes only the done flag at once, under a key such as EPISODE_COMPLETED_7_d;
				// the counter is stored only by Save.
				string key = type.ToString()+"_"+levelToReach.ToString();
				EncryptedPlayerPrefs.SetInt(key+"_d",done?1:0);
			}
		}
		
		protected float counter;		
		public float Counter {
			get { return counter; }
			set { counter = value;}
		}
			
		
		public Achievement (AchievementType _type, int _levelToReach = 0) {
			type = _type;
			levelToReach = _levelToReach;
			done = false;
			counter = 0;
		}
		
		
		public void Update(int increaseQuantity = 1) {
			// A done achievement stops counting, and the report fires only on the step that first
			// reaches the level; for level 2, that is the second event of one each.
			if ( ! done) {						
				counter += increaseQuantity;				
			}

			if (counter >= levelToReach) {				
				if (! done) {	
					done = true;
					if (HotRodSocial.Instance != null)
						HotRodSocial.Instance.ReportAchievement(type, levelToReach);
				}
			}
		}
		
		public void Load() {
			string key = type.ToString()+"_"+levelToReach.ToString();
			done =  EncryptedPlayerPrefs.GetInt(key+"_d",0) == 1 ? true : false;
			counter = EncryptedPlayerPrefs.GetFloat(key+"_c",0.0f);
		}
		
		public void Save() {
			string key = type.ToString()+"_"+levelToReach.ToString();
			EncryptedPlayerPrefs.SetInt(key+"_d",done?1:0);
			EncryptedPlayerPrefs.SetFloat(key+"_c",counter);
		}
		
	};
	
	
	protected Dictionary<string, Achievement> achievements;
	
	public Achievements()
	{
		Init();
	}
	
	protected void Init () {
		achievements = new Dictionary<string, Achievement>();
		// Type and level together form the storage key, so no two entries may share both; the
		// dictionary names are never stored.
		achievements.Add("firstEpisodeCompleted", new Achievement(AchievementType.EPISODE_COMPLETED, 2));		
		achievements.Add("sixthEpisodeCompleted", new Achievement(AchievementType.EPISODE_COMPLETED, 7));		
		achievements.Add("allEpisodeCompleted", new Achievement(AchievementType.EPISODE_COMPLETED, 13));		
		achievements.Add("boughtCar", new Achievement(AchievementType.BOUGHT_CAR, 1));		
		achievements.Add("boughtAllCars", new Achievement(AchievementType.BOUGHT_CAR, 5));		
		achievements.Add("challenge50", new Achievement(AchievementType.CHALLENGE, 50));		
		achievements.Add("crash50", new Achievement(AchievementType.CRASH, 50));		
		achievements.Add("jump50", new Achievement(AchievementType.JUMP, 50));		
		achievements.Add("drift50", new Achievement(AchievementType.DRIFT, 50));	
		achievements.Add("slalom50", new Achievement(AchievementType.SLALOM, 50));		
		achievements.Add("timeattack50", new Achievement(AchievementType.TIMEATTACK, 50));
		achievements.Add("twowheels50", new Achievement(AchievementType.TWOWHEELS, 50));
	}
	
	public void LoadAchievements() {	
		foreach (KeyValuePair<string,Achievement> pair in achievements) {
			pair.Value.Load();
		}
	}
	
	/// <summary>
	/// Rebuilds fresh in-memory entries only; stored values remain until SaveAchievements
	/// overwrites them.
	/// </summary>
	public void DeleteAll() {
		Init();
	}
	
	public void SaveAchievements() {
		foreach (KeyValuePair<string,Achievement> pair in achievements) {
			pair.Value.Save();
		}
	}
	
	/// <summary>
	/// One event moves every matching entry by one, so an EPISODE_COMPLETED event advances the 2, 7
	/// and 13 counters together.
	/// </summary>
	public void AchievementEvent(AchievementType _type) {
		foreach (KeyValuePair<string,Achievement> pair in achievements) {
			if (pair.Value.type == _type)
				pair.Value.Update();
		}

	}
	
};
