/*
 * Builds the show-room vehicle catalog and keeps the player's vehicle and addon state in
 * EncryptedPlayerPrefs. Initialize reads the vehicles XML asset into a dictionary keyed by vehicle
 * id. For each vehicle, GameCore supplies two per-vehicle XML assets, which a VehicleConfigurator
 * merges into AddonDescription entries grouped by confset type. Selection, visibility, unlock and
 * ownership changes write straight back through SavePlayerPrefs, which reads selectedVehicle, so a
 * vehicle must be selected (by ChangeVehicle or LoadPlayerPrefs) before any save. AddonDescription
 * times a delivery from buyTime and buyDelayTime, and persists the remaining time under keys built
 * from vehicle id, confset type and value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.XML;





namespace Classes
{
	/// <summary>
	/// This Class contains the show room vehicles
	/// </summary>
	public class ShowRoom
	{
		/// <summary>
		/// Created empty by the constructor; the shown methods build delivery lists from the
		/// vehicles instead of reading this one.
		/// </summary>
		public List<DeliveryInfo> deliveryList;

		/// <summary>
		/// This Class contains the vehicles info
		/// </summary>
		public Dictionary<string, VehicleInfo> vehicles;
		/// <summary>
		/// Set by ChangeVehicle and LoadPlayerPrefs; SavePlayerPrefs writes its id as "carId", and
		/// LoadPlayerPrefs equips starter addons on it.
		/// </summary>
		public VehicleInfo selectedVehicle;
		/// <summary>
		/// Must be assigned before Initialize; its document element must be &lt;Vehicles&gt;.
		/// </summary>
		public TextAsset vehiclesXml;		


		/// <summary>
		/// Constructor.
		/// </summary>
		public ShowRoom()
		{
			// Only empty containers are made here; vehicles appear once Initialize parses the XML.
			this.vehicles = new Dictionary<string, VehicleInfo>();
			this.deliveryList = new List<DeliveryInfo>();
		}

		//this function must be called when all of the internal objects 
		//has been loaded (Unity objects mean)
		public void Initialize()
		{

	
			// Each call adds every vehicle again, and Dictionary.Add throws ArgumentException on
			// an id already present, so this runs once per ShowRoom.
			this.ParseVehiclesXml( vehiclesXml.text );
		}
			
	
		#region public methods

		/// <summary>
		/// Takes the first child of the parsed document as the root and hands each &lt;Vehicle&gt;
		/// child to ParseVehicle; the tag match here is case-sensitive and other tags are skipped.
		/// </summary>
		protected void ParseVehiclesXml( string xml )
        {
            XMLReader reader = new XMLReader();
            XMLNode root = reader.read( xml ).children[0] as XMLNode;

            Asserts.Assert( string.Equals( "Vehicles", root.tagName ), "Invalid Vehicles xml" );

            foreach (XMLNode node in root.children)
            {
                switch (node.tagName)
                {
					case "Vehicle":
						ParseVehicle(node);
						break;
				}
			}

		}

		/// <summary>
		/// Loads the vehicle information into a vehicle data structure object.
		/// </summary>
		private void ParseVehicle(XMLNode vehXml)
		{
			// Nodes without a tag name are skipped, so no vehicle is created for them.
			if (vehXml.tagName != null)
			{
				// The id attribute becomes the dictionary key; a second vehicle with the same id
				// makes vehicles.Add throw.
				string id = vehXml.attributes["id"];
                string name = string.Empty;
				
				float powerBase = 0;
				float strengthBase = 0;
				float gripBase = 0;
				float handlingBase = 0;
				float gearBase = 0;							
					
				float fakePowerBase = 0;
				float fakeStrengthBase = 0;
				float fakeGripBase = 0;
				float fakeHandlingBase = 0;
				float fakeGearBase = 0;
		
                bool owned = false;
                bool locked = false;
				
				// Stays -1 when delivery_time is missing or blank.
				int deliveryTime = -1;
				string plate = "plate";
				int cost = 0;
				int sortOrder = 0;
				string requiredEpisode = string.Empty;
				
				// Both default to false: a vehicle without <save>true</save> is skipped by every
				// load, save, delivery and delete loop below.
				bool visible = false;
				bool save = false;

                // Tags not handled in the switch are ignored; a tag given twice keeps the later
                // value.
                foreach (XMLNode n in vehXml.children)
                {
					// Lower-casing makes child tag names case-insensitive, e.g. <Power_Base>
					// matches "power_base".
					string tag = n.tagName.ToLower();
					// Every case below reads this trimmed text except "name", which keeps the raw
					// cdata with its whitespace.
					string value = n.cdata.Trim();	// Get Text (Node's CData)
					
					switch (tag)
					{
						case "name":
							name = n.cdata;
							break;				
					
						// Stats:
	
						case "power_base":
							// InvariantCulture makes "1.5" parse as one and a half whatever the
							// device language; text that is not a number throws FormatException.
							powerBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
	
						case "strength_base":
							strengthBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "grip_base":
							gripBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "handling_base":
							handlingBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "gear_base":
							gearBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
											
						// The fake_* stats are stored next to the real ones in separate fields.
						case "fakepower_base":
							fakePowerBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
	
						case "fakestrength_base":
							fakeStrengthBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "fakegrip_base":
							fakeGripBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "fakehandling_base":
							fakeHandlingBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						case "fakegear_base":
							fakeGearBase = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
							break;
					
						// Car Features
						case "owned":
							// bool.Parse accepts "true" or "false" in any letter case and throws
							// on anything else, including an empty tag.
							owned = bool.Parse(value);
							break;
					
						case "locked":
							locked = bool.Parse(value);
							break;

						case "plate":
							plate = value;
							break;		
					
						case "cost":
							// Unlike delivery_time, an empty cost tag is not guarded and makes
							// int.Parse throw.
							cost = int.Parse(value);
							break;

						case "delivery_time":
							if (value.Length > 0)
							{
								deliveryTime = int.Parse(value);
							}
							break;
					
						case "sort_order":
							sortOrder = int.Parse(value);
							break;
					
						case "required_episode":
							// A blank value leaves required_episode empty, which
							// GetUnlockedVehicles never matches.
							if (value.Length > 0)
							{
								requiredEpisode = value;
							}
							break;
						
						case "visible":
							visible = bool.Parse(value);
							break;

						case "save":
							save = bool.Parse(value);
							break;
					}
				}

                //Create vehicle
				VehicleInfo vehInfo = new VehicleInfo(name, id);

				// Assign stats
				TextAsset xmlAddonConfig = GameCore.Instance.GetVehicleConfigXml(id);
			    // Either asset may be null; the configurator then skips that file, and with both
			    // null the vehicle has no addons.
			    TextAsset xmlAddonGfxConfig = GameCore.Instance.GetVehicleConfigGfxXml(id);
			    // The gfx asset is parsed first and the addon asset second, both into the same
			    // AddonDescription objects, so attributes in the second file override those in the
			    // first.
			    vehInfo.vehicleConfigurator = new VehicleConfigurator(id, xmlAddonGfxConfig, xmlAddonConfig);

				vehInfo.powerBase = powerBase;
				vehInfo.strengthBase = strengthBase;
				vehInfo.gripBase = gripBase;
				vehInfo.handlingBase = handlingBase;
				vehInfo.gearBase = gearBase;
				
				vehInfo.fakePowerBase = fakePowerBase;
				vehInfo.fakeStrengthBase = fakeStrengthBase;
				vehInfo.fakeGripBase = fakeGripBase;
				vehInfo.fakeHandlingBase = fakeHandlingBase;
				vehInfo.fakeGearBase = fakeGearBase;

				vehInfo.cost = cost;

				vehInfo.deliveryTime = deliveryTime;
				
				// Car Features
				vehInfo.sort_order = sortOrder;
				vehInfo.required_episode = requiredEpisode;
				vehInfo.owned = owned;
				vehInfo.locked = locked;
				// The *Orig fields keep the XML values while owned and locked change during play.
				vehInfo.ownedOrig = owned;
				vehInfo.lockedOrig = locked;
				vehInfo.visible = visible;

				vehInfo.save = save;
				
				// Runs only after every stat and the configurator are set, so anything these calls
				// read from the VehicleInfo sees the XML values.
				vehInfo.InitializeMaxValues();
				vehInfo.InitializeNotLevelUpConfsets();

				vehInfo.Trace();
				
				//Add info to list

				vehicles.Add(vehInfo.id, vehInfo);


			}
        }
		
		/// <summary>
		/// Changes the Vehicle.
		/// </summary>
		/// <param name="_id">The Vehicle Id.</param>
		public void ChangeVehicle(string _id)
		{
			VehicleInfo veh;
			// An unknown id leaves the current selection as it is, but prefs are still saved
			// below.
			if (vehicles.TryGetValue(_id, out veh))
			{						
				// The old vehicle's flag is cleared first so that only one vehicle has selected
				// set.
				if (selectedVehicle != null)
				{
					selectedVehicle.selected = false;
				}
				
				this.selectedVehicle = veh;
				selectedVehicle.selected = true;			
			}
			// Saves on every call, whether or not the id was found.
			SavePlayerPrefs();
		}

		/// <summary>
		/// Returns the vehicles whose required_episode equals episodeId, in dictionary order and
		/// unsorted; vehicles with an empty required_episode are never returned, even for an empty
		/// episodeId.
		/// </summary>
		public List<VehicleInfo> GetUnlockedVehicles(string episodeId)
		{
			List<VehicleInfo> vehList = new List<VehicleInfo>();

			foreach (KeyValuePair<string,VehicleInfo> pair in vehicles)
			{
				if(pair.Value.required_episode.Length > 0 && pair.Value.required_episode.Equals(episodeId))
				{
					vehList.Add(pair.Value);
				}
			}

			return vehList;
		}

		/// <summary>
		/// Sets the Vehicle Visibility.
		/// </summary>
		/// <param name="_id">The vehicle id.</param>
		/// <param name="value">The visibility value.</param>
		public void SetVehicleVisibility(string _id, bool value)
		{
			VehicleInfo veh;
			// An unknown id changes nothing, but prefs are still saved.
			if (vehicles.TryGetValue(_id, out veh))
			{
				veh.visible = value;
			}
			SavePlayerPrefs();
		}

		/// <summary>
		/// Unlocks the vehicle.
		/// </summary>
		/// <param name="_id">The vehicle Id.</param>
		public void UnlockVehicle(string _id)
		{
			VehicleInfo veh;
			if (vehicles.TryGetValue(_id, out veh))
			{
				// Only the lock is cleared; ownership is unchanged.
				veh.locked = false;
			}
			SavePlayerPrefs();
		}
		
		/// <summary>
		/// Sets the Vehicle to owned.
		/// </summary>
		/// <param name="_id">The Vehicle Id.</param>
		public void SetOwnedVehicle(string _id)
		{
			VehicleInfo veh;
			if (vehicles.TryGetValue(_id, out veh))
			{
				veh.owned = true;
				// The vehicle is passed to the energy manager on each call, including a repeat
				// call for a vehicle that is already owned.
				GameCore.Instance.energyManager.AddVehicle(veh.id);
			}
			SavePlayerPrefs();
		}

		/// <summary>
		/// Gets the Vehicle Info.
		/// </summary>
		/// <param name="_id">The Vehicle Id.</param>
		public VehicleInfo GetVehicleInfo(string _id)
		{
			VehicleInfo veh;
			// TryGetValue sets veh to null on a miss, so an unknown id returns null.
			vehicles.TryGetValue(_id, out veh);
			return veh;
		}	

		// Get a generic vehicle info for the deliveries UI 
		public VehicleInfo GetGenericVehicleInfo()
		{
			// This instance is not added to vehicles, so later calls such as ChangeVehicle("g") do
			// not find it.
			VehicleInfo veh = new VehicleInfo("generic", "g");
			veh.SetMaxValues();	// Set Generic values based on the max values among the available cars
			return veh;
		}

		private int VehicleSort(VehicleInfo a, VehicleInfo b)
		{
			// Gives ascending sort_order: a=1, b=3 returns -2, so a comes first. List.Sort is not
			// stable, so vehicles with equal sort_order may come out in any order.
			return a.sort_order - b.sort_order;
		}

		/// <summary>
		/// Gets the available vehicles that are owned or selected.
		/// </summary>
		public List<VehicleInfo> GetAvailableVehicles()
		{
			// This local list hides the vehicles field, so the loop must go through this.vehicles.
			List<VehicleInfo> vehicles = new List<VehicleInfo>();			
			
			foreach (KeyValuePair<string, VehicleInfo> pair in this.vehicles)
			{
                // A vehicle that is selected but not owned is also included.
                if (pair.Value.owned || pair.Value.selected)
                {
                    vehicles.Add(pair.Value);
                }
            }
			
			vehicles.Sort( new Comparison<VehicleInfo>( VehicleSort ));
			return vehicles;
		}
		
		/// <summary>
		/// Gets the available vehicles exposed in the ShowRoom.
		/// </summary>
		/// <returns>The available vehicles for show room list.</returns>
		public List<VehicleInfo> GetAvailableVehiclesForShowRoom()
		{
			List<VehicleInfo> vehicles = new List<VehicleInfo>();			
			
			foreach(KeyValuePair<string, VehicleInfo> pair in this.vehicles)
			{
				
				// Only the visible flag counts here; locked and owned vehicles are listed alike.
				if(pair.Value.visible)
				{					
					vehicles.Add(pair.Value);									
				}
			}
			
			vehicles.Sort( new Comparison<VehicleInfo>( VehicleSort ));
			return vehicles;
		}

		/// <summary>
		/// Calls DeleteAll only on vehicles with save set; the "carId" key is left untouched.
		/// </summary>
		public void DeleteAll()
		{			
			foreach(KeyValuePair<string, VehicleInfo> pair in vehicles)
            {
				VehicleInfo veh = pair.Value;
				if (veh.save)
				{
					veh.DeleteAll();
				}
		    }
		}

		public void LoadPlayerPrefs(long timePassed)
		{
			// An empty read means "carId" was never stored, which triggers the starter addons at
			// the end.
			bool playerPrefsClean = EncryptedPlayerPrefs.GetString("carId", string.Empty).Length == 0;
			// With nothing stored, the vehicle with id "bender" becomes the selected one.
			string selectedCar = EncryptedPlayerPrefs.GetString("carId", "bender");

			foreach(KeyValuePair<string, VehicleInfo> pair in vehicles)
			{
				VehicleInfo veh = pair.Value;			

				// Vehicles without save are skipped entirely, so they can never become the
				// selected vehicle here.
				if(veh.save)
				{
					veh.LoadPlayerPrefs();

					if(veh.id == selectedCar)
					{
						veh.selected = true;
						// The stored vehicle is always unlocked, whatever its saved lock state.
						veh.locked = false;
						selectedVehicle = veh;
					}
					else
					{
						veh.selected = false;
					}

					// Zero or negative elapsed time is passed as 0, so a backward clock never adds
					// time back to a delivery.
					if(timePassed > 0)
					{
						veh.UpdateCarDeliveryTime((int)timePassed);
						veh.UpdateDeliveryTime((int)timePassed);
					}
					else
					{
						veh.UpdateCarDeliveryTime(0);
						veh.UpdateDeliveryTime(0);
					}
				}

			}
			
			// On a first run the selected vehicle is given WINGS level 2 and ENGINE level 1, each
			// marked owned before it is equipped.
			if(playerPrefsClean)
			{
                selectedVehicle.SetAddonOwned(VehicleInfo.ConfsetType.WINGS, 2);
                selectedVehicle.EquipAddon(VehicleInfo.ConfsetType.WINGS, 2);

				selectedVehicle.SetAddonOwned(VehicleInfo.ConfsetType.ENGINE, 1);
                selectedVehicle.EquipAddon(VehicleInfo.ConfsetType.ENGINE, 1);
			}
		}

		public void SavePlayerPrefs()
		{
			// Throws if no vehicle has been selected yet.
			EncryptedPlayerPrefs.SetString("carId", selectedVehicle.id);
			
			
			foreach(KeyValuePair<string, VehicleInfo> pair in vehicles)
			{
                VehicleInfo veh = pair.Value;
			 
				if (veh.save)
				{
					veh.SavePlayerPrefs();													
					veh.Trace ();
				}
			}
		}

		/// <summary>
		/// Joins the per-vehicle delivery lists of all saved vehicles, in dictionary order.
		/// </summary>
		public List<DeliveryInfo> GetDeliveries()
		{
			float now = TimeManager.Instance.MasterSource.TotalTime;

			List<DeliveryInfo> deliveries = new List<DeliveryInfo>();	

			foreach(KeyValuePair<string, VehicleInfo> pair in vehicles)
			{
				VehicleInfo veh = pair.Value;
				if (veh.save)
				{
					List<DeliveryInfo> vehDeliveries = veh.GetDeliveries ();
					for(int i=0; i<vehDeliveries.Count; i++)
					{
						deliveries.Add(vehDeliveries[i]);
					}
				}
			}

			return deliveries;
		}

		public void ResetCarDeliveryReadyAdvises()
		{
            float now = TimeManager.Instance.MasterSource.TotalTime;
			
			foreach(KeyValuePair<string, VehicleInfo> pair in this.vehicles)
			{
				VehicleInfo veh = pair.Value;
                // Only a car delivery that is pending and already ready at the current time gets
                // its advice flag set and saved.
                if (veh.save && veh.IsWaitingForCarDelivery() && veh.IsCarDeliveryReady(now))
				{
					veh.deliveryReadyAdviseShowed = true;
					veh.SavePlayerPrefs();
				}
			}
		}

		public void ResetAddonDeliveryReadyAdvises()
		{
            float now = TimeManager.Instance.MasterSource.TotalTime;
			
			foreach(KeyValuePair<string, VehicleInfo> pair in this.vehicles)
			{
				VehicleInfo veh = pair.Value;
				if (veh.save)
				{
					// Every saved vehicle is checked against the same "now", read once before the
					// loop.
					veh.ResetAddonDeliveryReadyAdvises(now);
				}
			}
		}

		/// <summary>
		/// Unknown ids return 0, as jaguar does; the table rises 0, 10, 20, 30, 40 from jaguar to
		/// bender.
		/// </summary>
		public int GetImmediatelyDeliveryCarCrowns(string vehicleId )
		{
			int crowns = 0;

			// Crowns for buying each car
			switch(vehicleId)
			{
				case "jaguar":
					crowns = 0;
					break;
				case "cadillac":
					crowns = 10;
					break;
				case "charger":
					crowns = 20;
					break;
				case "zenvo":
					crowns = 30;
					break;
				case "bender":
					crowns = 40;
					break;
			}

			return crowns;
		}
		
		/// <summary>
		/// For base x = 1 to 5 (jaguar, cadillac, charger, zenvo, bender), level 3 costs x, level 4
		/// costs 2x and level 5 costs 4x; charger level 4 gives 6. Any other level or id gives 0.
		/// </summary>
		public int GetImmediatelyDeliveryAddonCrowns(string vehicleId, int level )
		{
			int crowns = 0;

			// Crowns for the 3,4,5 enhances of each vehicle
			switch(vehicleId)
			{
				case "jaguar":
					if(level == 3)
					{
						crowns = 1;
					}
					else if(level == 4)
					{
						crowns = 2;
					}
					else if(level == 5)
					{
						crowns = 4;
					}
					break;
				case "cadillac":
					if(level == 3)
					{
						crowns = 2;
					}
					else if(level == 4)
					{
						crowns = 4;
					}
					else if(level == 5)
					{
						crowns = 8;
					}
					break;
				case "charger":
					if(level == 3)
					{
						crowns = 3;
					}
					else if(level == 4)
					{
						crowns = 6;
					}
					else if(level == 5)
					{
						crowns = 12;
					}
					break;
				case "zenvo":
					if(level == 3)
					{
						crowns = 4;
					}
					else if(level == 4)
					{
						crowns = 8;
					}
					else if(level == 5)
					{
						crowns = 16;
					}
					break;
				case "bender":
					if(level == 3)
					{
						crowns = 5;
					}
					else if(level == 4)
					{
						crowns = 10;
					}
					else if(level == 5)
					{
						crowns = 20;
					}
					break;
			}

			return crowns;
		}


		#endregion public methods


		/// <summary>
		/// One pending delivery: a whole vehicle, or an addon given by confset type and value, with
		/// ready and advice-shown flags.
		/// </summary>
		public class DeliveryInfo
		{
			public enum DeliveryType
			{
				VEHICLE, ADDON
			}
			
			public DeliveryType deliveryType;
			public string vehicleId;
			public Classes.VehicleInfo.ConfsetType confsetType;
			public int confsetValue;
			public bool isReady;
			public bool adviseShowed;
		}

    }


	/// <summary>
	/// This Class contains the addon description
	/// </summary>
	public class AddonDescription
	{
	    /// <summary>
	    /// Also the first part of every prefs key this class writes.
	    /// </summary>
	    public string vehicleId;
		public VehicleInfo.ConfsetType confsetType;
		public int		value;
		public int		cost;
		/// <summary>
		/// Stays -1 when the addon XML has no delivery_time attribute.
		/// </summary>
		public int		deliveryTime = -1;

		public float		cameraRotX;
		public float		cameraRotY;
		public float		cameraRotZ;
		/// <summary>
		/// ParseCameraPreview sets -1 here when the tag is missing or empty.
		/// </summary>
		public float		cameraDistance = -1;
		public float		cameraFOV = -1;


		/// <summary>
		/// buyTime below zero means no delivery is pending; every check below tests buyTime &gt;=
		/// 0.
		/// </summary>
		public float		buyTime = -1;
		public float		buyDelayTime = -1;
		/// <summary>
		/// Set to false by a purchase, and restored from prefs by UpdateDeliveryTime.
		/// </summary>
		public bool			deliveryReadyAdviseShowed = true;


		/// <summary>
		/// Filled from the confsets attributes; they stay 0 when none are given.
		/// </summary>
		public float power;
		public float strength;
		public float grip;
		public float handling;
		public float gear;		
		
		public string 	title;
		public string 	descr;

		public string 	offgameMovieClipId;

	    /// <summary>
	    /// Placement defaults: no offset, no rotation, unit scale, until gfxposition sets them.
	    /// </summary>
	    public string	src = string.Empty;
        public Vector3	offset = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public Vector3	scale = Vector3.one;
		
		//functions: Function_FUNTIONS_1_PARAM ; Function_FUNTIONS_2_PARAMS
		public List<string> requirements;


		public AddonDescription(string _vehicleId)
		{
			vehicleId = _vehicleId;
		}


		/// <summary>
		/// Starts a delivery now: bought at 100 with deliveryTime 30 means ready once the time
		/// passes 130. With deliveryTime still -1 the delay is -1, so it is ready almost at once.
		/// </summary>
		public void BuyAddonWithDeliveryTime()
		{
			buyTime = TimeManager.Instance.MasterSource.TotalTime;
			buyDelayTime = deliveryTime;
			deliveryReadyAdviseShowed = false;
		}
		
		public bool IsWaitingForDelivery()
        {
			return buyTime >= 0;
		}
		
		public bool IsDeliveryReady(float now)
        {
			if(buyTime >= 0)
			{
				// The test is strict, so at exactly 130 in that example the delivery is not ready
				// yet.
				return now > buyTime + buyDelayTime;
			}
			return false;
		}		

		public float GetDeliveryRemainingTime(float now)
        {
			if(buyTime >= 0)
			{
				// Bought at 100, delay 30, now 110 gives 20; overdue deliveries go negative, and
				// -1 is also what is returned when nothing is pending.
				return (buyDelayTime - (now - buyTime));
			}
			return -1;
		}
		
		public void SaveDeliveryTime()
        {
			if (buyTime >= 0)
			{
				float now = TimeManager.Instance.MasterSource.TotalTime;
				// The remaining time is stored rather than buyTime; UpdateDeliveryTime turns it
				// back into a fresh buyTime on load.
				float remainingTime = buyDelayTime - (now - buyTime);

				// Keys look like "jaguar_ENGINE_3_remainingT". The float is written with the
				// current culture, which matches the culture-dependent float.Parse in
				// UpdateDeliveryTime.
				EncryptedPlayerPrefs.SetString(vehicleId + "_" + confsetType.ToString() + "_" + value + "_remainingT", remainingTime.ToString());
				EncryptedPlayerPrefs.SetInt(vehicleId + "_" + confsetType.ToString() + "_" + value + "_deliveryReadyAdviseShowed", deliveryReadyAdviseShowed ? 1 : 0);
			}
		}
		
		/// <summary>
		/// Rewrites only the advice flag under the same key that SaveDeliveryTime uses.
		/// </summary>
		public void SaveDeliveryReadyAdviseShowed()
		{
			EncryptedPlayerPrefs.SetInt(vehicleId + "_" + confsetType.ToString() + "_" + value + "_deliveryReadyAdviseShowed", deliveryReadyAdviseShowed ? 1 : 0);
		}

		public void UpdateDeliveryTime(float timePassed)
		{
			// Does nothing unless a remaining time was saved for this vehicle, type and value.
			string remainingPrefs = EncryptedPlayerPrefs.GetString(vehicleId + "_" + confsetType.ToString() + "_" + value + "_remainingT", string.Empty);

			if (remainingPrefs.Length > 0)
			{
				float remainingTime = float.Parse(remainingPrefs);				
				// Saved remaining 50 with 20 passed gives a delay of 30, counted from the current
				// time.
				remainingTime -= timePassed;

				buyTime = TimeManager.Instance.MasterSource.TotalTime;
				buyDelayTime = remainingTime;
				// A missing advice key reads as 1, so the advice counts as already shown.
				deliveryReadyAdviseShowed = (EncryptedPlayerPrefs.GetInt(vehicleId + "_" + confsetType.ToString() + "_" + value + "_deliveryReadyAdviseShowed", 1) == 1);
			}
		}

		public void OnDeliveryDone()
		{
			ResetDelivery();
		}
		
		/// <summary>
		/// Deleting both keys stops UpdateDeliveryTime from restoring the delivery;
		/// deliveryReadyAdviseShowed itself is not changed.
		/// </summary>
		public void ResetDelivery()
		{
			EncryptedPlayerPrefs.DeleteKey(vehicleId + "_" + confsetType.ToString() + "_" + value + "_remainingT");
			buyTime = -1;
			buyDelayTime = -1;
			EncryptedPlayerPrefs.DeleteKey(vehicleId + "_" + confsetType.ToString() + "_" + value + "_deliveryReadyAdviseShowed");
		}
	}


	/// <summary>
	/// This Class contains the addon config properties
	/// </summary>
	public class VehicleConfigurator
	{
		/// <summary>
		/// Read from the src attribute of the gfx file's root element.
		/// </summary>
		public string vehicleSrcPath = string.Empty;
		
		public string vehicleId;
        /// <summary>
        /// The outer key is the confset type; the inner key is the upper-cased type attribute plus
        /// the value, e.g. "WINGS2".
        /// </summary>
        public Dictionary<VehicleInfo.ConfsetType, Dictionary<string, AddonDescription>> addonsDictionary;
		

		public VehicleConfigurator(string _vehicleId, TextAsset _xmlAddonGfxConfig, TextAsset _xmlAddonConfig)
		{
			vehicleId = _vehicleId;
			addonsDictionary = new Dictionary<VehicleInfo.ConfsetType, Dictionary<string, AddonDescription>>();
			
		    // Gfx data is parsed before addon data; a null asset is simply skipped.
		    if (_xmlAddonGfxConfig != null)
			{
				this.ParseXmlConfigGfx(_xmlAddonGfxConfig.text);
		    }

		    if (_xmlAddonConfig != null)
			{
				this.ParseXmlConfig(_xmlAddonConfig.text);
		    }
		}
		
		/// <summary>
		/// Gets the addon description.
		/// </summary>
		/// <param name="confsetType">The vehicle addon type.</param>
		/// <param name="value">The addon modifier value.</param>
        public AddonDescription GetAddonDescription(VehicleInfo.ConfsetType confsetType, int value)
		{
			Dictionary<string, AddonDescription> addonsDict;
			AddonDescription addonDesc = null;
			if (addonsDictionary.TryGetValue(confsetType, out addonsDict))
			{
				// Finds an entry only if ConfsetTypeToString produces the same text that
				// ParseAddon built from the upper-cased attribute; either miss returns null.
				addonsDict.TryGetValue(VehicleInfo.ConfsetTypeToString(confsetType) + value, out addonDesc);
			}
			return addonDesc;
		}

		public VehicleConfigurator Duplicate()
		{
			// MemberwiseClone copies shallowly: the copy shares the same addonsDictionary and
			// AddonDescription objects, so a change made through either one shows in both.
			VehicleConfigurator newVehConf = (VehicleConfigurator)MemberwiseClone();
			return newVehConf;
		}
				
		/// <summary>
		/// gets the confset max value.
		/// </summary>
		/// <param name="confsetType">The addon type.</param>
		public int GetConfsetMaxValue(VehicleInfo.ConfsetType confsetType)
		{
			int maxValue = 0;
			Dictionary<string, AddonDescription> addonsDict;
			if (addonsDictionary.TryGetValue(confsetType, out addonsDict))
			{
				// Returns how many addons of that type exist, e.g. 5 for levels 1 to 5; this
				// equals the highest level only when the levels run without gaps from 1.
				return addonsDict.Count;
			}
			return maxValue;
		}


		public static Quaternion ParseQuaternion( XMLNode element )
	    {
			if (element == null)
			{
				Asserts.Assert( false );
				return Quaternion.identity;
			}
			
			// Parses "x,y,z" as Euler angles in degrees; empty parts are dropped, so "10,,20,30"
			// reads as 10, 20, 30, and parts after the third are ignored.
			char[] delimiterChars = { ',' };
			string[] result = element.innerText.Split( delimiterChars, System.StringSplitOptions.RemoveEmptyEntries );
			
			// Fewer than three numbers fail the assertion.
			if ( result.Length < 3 )
			{
				Asserts.Assert( false );
			}
		
	        float rx = float.Parse( result[0], System.Globalization.CultureInfo.InvariantCulture );
	        float ry = float.Parse( result[1], System.Globalization.CultureInfo.InvariantCulture );
	        float rz = float.Parse( result[2], System.Globalization.CultureInfo.InvariantCulture );
	        Quaternion quat = Quaternion.Euler( rx, ry, rz );
	       
		    return quat;
	    }



		#region Parsing

        /// <summary>
        /// The root must be &lt;Vehicle&gt;, and its src attribute is required; only &lt;Addons&gt;
        /// children are read.
        /// </summary>
        protected void ParseXmlConfigGfx(string xml)
        {
			XMLReader reader = new XMLReader();
            XMLNode root = reader.read( xml ).children[0] as XMLNode;

            Asserts.Assert( string.Equals( "Vehicle", root.tagName ), "Invalid VehicleConfig xml" );
			
			vehicleSrcPath = root.attributes["src"];
			
            foreach (XMLNode node in root.children)
            {
                switch (node.tagName)
                {
					case "Addons":
						ParseGfxAddons(node);
						break;
				}
			}

		}
		
        /// <summary>
        /// The root must be &lt;VehicleAddons&gt;, and its &lt;Addon&gt; children are parsed
        /// directly, with no wrapping element.
        /// </summary>
        protected void ParseXmlConfig(string xml)
        {
			XMLReader reader = new XMLReader();
            XMLNode root = reader.read( xml ).children[0] as XMLNode;

            Asserts.Assert( string.Equals( "VehicleAddons", root.tagName ), "Invalid VehicleConfig xml" );

            foreach (XMLNode node in root.children)
            {
                switch (node.tagName)
                {
					case "Addon":
						ParseAddon(node);
						break;
				}
			}

		}

		
		/// <summary>
		/// Loads the addons gfx configurations.
		/// </summary>
		private void ParseGfxAddons(XMLNode vehXml)
		{
			if (vehXml.tagName != null)
			{
	            // Tags are lower-cased, so <Addon> and <addon> both count.
	            foreach (XMLNode n in vehXml.children)
                {
					string tag = n.tagName.ToLower();
									
					switch (tag)
					{
						case "addon":
							ParseAddon(n);
							break;
					}
				}
			}
		}

		
		/// <summary>
		/// Sets the addon confsets.
		/// </summary>
		private void ParseConfsets(XMLNode node, ref AddonDescription addonDescription)
		{				
			// A missing or blank attribute leaves the stat as it was, so a value set from the
			// other config file survives.
			if(node.HasAttribute("power"))
			{
				string powerValue = node.GetAttributeAsString("power").Trim();
				if (powerValue != string.Empty)			
				{
					addonDescription.power = float.Parse(powerValue, System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			if(node.HasAttribute("strength"))
			{
				string strengthValue = node.GetAttributeAsString("strength").Trim();
				if (strengthValue != string.Empty)	
				{
					addonDescription.strength = float.Parse(strengthValue, System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			if(node.HasAttribute("grip"))
			{
				string gripValue = node.GetAttributeAsString("grip").Trim();
				if (gripValue != string.Empty)	
				{
					addonDescription.grip = float.Parse(gripValue, System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			if(node.HasAttribute("handling"))
			{
				string handlingValue = node.GetAttributeAsString("handling").Trim();
				if (handlingValue != string.Empty)	
				{
					addonDescription.handling = float.Parse(handlingValue, System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			if(node.HasAttribute("gear"))
			{
				string gearValue = node.GetAttributeAsString("gear").Trim();
				if (gearValue != string.Empty)	
				{
					addonDescription.gear = float.Parse(gearValue, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}
		
		/// <summary>
		/// Sets the addon camera preview data.
		/// </summary>
		private void ParseCameraPreview(XMLNode node, ref AddonDescription addonDescription)
		{				
			// All five fields are written at the end even when their tags are missing, so a later
			// camerapreview without camerafov resets FOV to -1.
			float camera_rotX = 0.0f;
			float camera_rotY = 0.0f;
			float camera_rotZ = 0.0f;
			float camera_dist = -1.0f;
			float camera_fov  = -1.0f;
			
			Vector3 cameraRot = Vector3.zero;
			
	        foreach (XMLNode n in node.children)
            {
				string tag = n.tagName.ToLower();
				string value = n.innerText.Trim();
								
				switch (tag)
				{
					case "camerarot":
						if(value.Length > 0)
						{
							cameraRot = XMLUtils.ParseVector3(n);
							camera_rotX = cameraRot.x;
							camera_rotY = cameraRot.y;
							camera_rotZ = cameraRot.z;
						}
						break;
					case "camerafov":
						if (value.Length > 0)
		                {
							camera_fov = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
					case "cameradistance":
						if (value.Length > 0)
		                {
							camera_dist = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
						}
						break;
				}
			}

			addonDescription.cameraRotX = camera_rotX;
			addonDescription.cameraRotY = camera_rotY;
			addonDescription.cameraRotZ = camera_rotZ;
			addonDescription.cameraDistance = camera_dist;
			addonDescription.cameraFOV = camera_fov;
			
		}
		
		/// <summary>
		/// Sets the addon gfx placement.
		/// </summary>
		private void ParseGfxPlacementData(XMLNode node, ref AddonDescription addonDescription)
		{				
	        // Only non-empty offset, rotation and scale tags change the placement; the others keep
	        // their earlier values.
	        foreach (XMLNode n in node.children)
            {
				string tag = n.tagName.ToLower();
				string value = n.innerText.Trim();
								
				switch (tag)
				{
					case "offset":
						if(value.Length > 0)
						{
							addonDescription.offset = XMLUtils.ParseVector3(n);
						}
						break;
					case "rotation":
						if(value.Length > 0)
						{
							addonDescription.rotation = ParseQuaternion(n);
						}
						break;
					case "scale":
						if(value.Length > 0)
						{
							addonDescription.scale = XMLUtils.ParseVector3(n);
						}
						break;
				}
			}
		}


		/// <summary>
		/// Splits a ';' separated list of requirement functions,
		/// e.g. "Function_FUNTIONS_1_PARAM_description; Function_FUNTIONS_2_PARAMS_description".
		/// </summary>
		private List<string> ParseFunctions(string functions_str)
        {
			List<string> functions = new List<string>();
			char[] delimiterChars = { ';' }; // separator
			// Empty entries are removed, so "A; B;" yields "A" and "B".
			string[] result = functions_str.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(string s in result)
			{
				functions.Add(s.Trim()); //"Function_FUNTIONS_1_PARAM_description"
			}
			return functions;
		}


		/// <summary>
		/// Sets the addon data.
		/// </summary>
		private void ParseAddon(XMLNode node)
		{				
			// The type and value attributes are required; upper-casing makes "wings" and "WINGS"
			// share a key, and value must be an integer.
			string typeStr = node.attributes["type"].ToUpper();
			string valueStr = node.attributes["value"];
			
			VehicleInfo.ConfsetType confsetType = VehicleInfo.StringToConfsetType(typeStr);
			int value = int.Parse( valueStr );

			string valueKey = typeStr + value;

			Dictionary<string, AddonDescription> addonsDict;
			// The inner dictionary for a confset type is created on the first addon of that type.
			if (!addonsDictionary.TryGetValue(confsetType, out addonsDict))
			{
				addonsDict = new Dictionary<string, AddonDescription>();
				addonsDictionary.Add(confsetType, addonsDict);
			}

			AddonDescription addonDescription;
			// An existing entry is reused, which is how the gfx file and the addon file merge into
			// one AddonDescription.
			if (!addonsDict.TryGetValue(valueKey, out addonDescription))
			{
				addonDescription = new AddonDescription(vehicleId);
				addonsDict.Add(valueKey, addonDescription);
			}

			addonDescription.confsetType = confsetType;
			addonDescription.value = value;


			if(node.HasAttribute("cost"))
			{
				string costValue = node.attributes["cost"];
				costValue = costValue.Trim();
				// A blank cost leaves any earlier value; text that is not a number throws.
				if (costValue.Length > 0)
				{
					addonDescription.cost = int.Parse(costValue);
				}
			}

			if (node.HasAttribute("delivery_time"))
			{
				string deliveryTime = node.attributes["delivery_time"];
				deliveryTime = deliveryTime.Trim();
				if (deliveryTime.Length > 0)
                {
					addonDescription.deliveryTime = int.Parse(deliveryTime);
				}
			}


			if(node.HasAttribute("src"))
			{
				// Copied as given, even when the attribute is empty.
				addonDescription.src = node.attributes["src"];
			}


			//iterate childs
	        foreach (XMLNode n in node.children)
            {
				string tag = n.tagName.ToLower();
								
				// Child tags are lower-cased before matching; text children take trimmed cdata.
				switch (tag)
				{
					case "confsets":
						ParseConfsets(n, ref addonDescription);
						break;
					case "camerapreview":
						ParseCameraPreview(n, ref addonDescription);
					break;
					case "gfxposition":
						ParseGfxPlacementData(n, ref addonDescription);
						break;
					case "title":
						addonDescription.title = n.cdata.Trim();
						break;
					case "descr":
						addonDescription.descr = n.cdata.Trim();
						break;
					case "offgamemovieclipid":
						addonDescription.offgameMovieClipId = n.cdata.Trim();
						break;
					case "requirements":
						// A requirements tag replaces the whole list rather than adding to it.
						addonDescription.requirements = ParseFunctions(n.cdata.Trim());
						break;
				}
			}
			
		}
		
		#endregion
		
	}
}
