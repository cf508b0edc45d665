/*
 * Tracks one vehicle's stats, upgrade and cosmetic levels, owned items, consumable race counts and
 * delivery timers, and stores them through EncryptedPlayerPrefs under keys derived from the
 * vehicle id. The constructor builds the fixed key table. InitializeMaxValues then reads per-type
 * maximums from vehicleConfigurator, caches the stat maximums and builds the per-item keys.
 * InitializeNotLevelUpConfsets creates the cosmetic equipment lists, and LoadPlayerPrefs needs
 * both steps done first. Each stat is a base value plus the bonuses of the AddonDescription that
 * the configurator returns for each type at its current level. Car purchases wait on buyTime and
 * buyDelayTime, while upgrade deliveries are kept by the AddonDescription one level above the
 * current one.
 */
using System.Collections.Generic;

namespace Classes
{
	public class VehicleInfo
	{
		/// <summary>
		/// StringToConfsetType and ConfsetTypeToString map every member except FIX by its exact
		/// name; FIX converts to "NONE", which converts back to NONE.
		/// </summary>
		public enum	ConfsetType
		{
			NONE		= 0,
			FIX			= 1,
			ENGINE		= 2,
			GEARBOX		= 3,
			SUSPENSION	= 4,
			BUMPERS		= 5,
			WHEELS		= 6,
			AIRSCOOP	= 7,
			WINGS		= 8,
			BODYWORK	= 9,
			TYRES 		= 10,
			NITRO 		= 11,
			STRENGTH_CONSUMABLE		= 12,
			LIVERY		= 13,
			DECAL		= 14,
			DASHBOARD	= 15
		}

		/// <summary>
		/// Levels passed for the consumables: NONE unequips, NEXT is the bought level.
		/// </summary>
		public static class Level
		{
			public const int NONE = 0;
			public const int NEXT = 1;
		}

		public string	name;
		public string	id;
		/// <summary>
		/// Copied into buyDelayTime by BuyCarWithDeliveryTime, so it is the wait applied to the
		/// next car purchase.
		/// </summary>
		public int		deliveryTime				= -1;
		/// <summary>
		/// A negative value means no car delivery is pending: every car delivery check tests
		/// buyTime &gt;= 0, and ResetCarDelivery sets it back to -1.
		/// </summary>
		public float	buyTime						= -1;
		/// <summary>
		/// Length of the wait counted from buyTime; UpdateCarDeliveryTime replaces it with the
		/// remaining time restored from storage and moves buyTime to the current time.
		/// </summary>
		public float	buyDelayTime				= -1;
		/// <summary>
		/// True means no car-ready notice is outstanding. BuyCarWithDeliveryTime clears it and
		/// ResetCarDelivery sets it. It is stored under keys[23], and LoadPlayerPrefs yields false
		/// when that key is absent.
		/// </summary>
		public bool		deliveryReadyAdviseShowed	= true;
		public VehicleConfigurator	vehicleConfigurator;
		/// <summary>
		/// Base stats that GetPower, GetStrength, GetGrip, GetHandling and GetGear add addon
		/// bonuses to.
		/// </summary>
		public float powerBase;
		public float strengthBase;
		public float gripBase;
		public float handlingBase;
		public float gearBase;
		/// <summary>
		/// Cached results of the Compute*Max methods, filled by InitializeMaxValues and returned by
		/// the Get*Max accessors.
		/// </summary>
		public float powerMax;
		public float strengthMax;
		public float gripMax;
		public float handlingMax;
		public float gearMax;
		
		public float fakePowerBase;
		public float fakeStrengthBase;
		public float fakeGripBase;
		public float fakeHandlingBase;
		public float fakeGearBase;
		public int cost;
		public string required_episode = string.Empty;
		public int sort_order;
		
		public bool owned;
		public bool selected;
		public bool locked;
		/// <summary>
		/// Defaults for owned and locked, used by LoadPlayerPrefs when keys[21] or keys[22] has
		/// nothing stored.
		/// </summary>
		public bool ownedOrig;
		public bool lockedOrig;
		
		public bool visible;
		
		public bool save;

		/// <summary>
		/// Energy is stored under keys[13]; LoadPlayerPrefs and SetMaxValues both fall back to 100.
		/// </summary>
		public int _energy			= 100;
		/// <summary>
		/// Current level per confset type, used as the value passed to the configurator's
		/// GetAddonDescription; GetConfsetValue and EquipAddon map each type to one of these
		/// fields.
		/// </summary>
		public int _engineLevel		= 0;
		public int _gearboxLevel	= 0;
		public int _suspensionLevel = 0;
		public int _bumpersLevel	= 0;
		public int _wheelsLevel		= 0;
		public int _airscoopLevel	= 0;
		public int _wingsLevel		= 0;
		public int _bodyWorkLevel	= 0;
		public int _tyresLevel		= 0;
		/// <summary>
		/// Race counts accumulate through the BuyConsumable methods and are stored separately from
		/// the levels (keys[9], keys[11], keys[20]).
		/// </summary>
		public int _tyresRaces		= 0;
		public int _nitroLevel		= 0;
		public int _nitroRaces		= 0;
		public int _strengthConsumableLevel = 0;
		public float _energyTimer	= 0.0f;
		public int _strengthConsumableRaces	= 0;
		public int _liveryLevel		= 0;
		public int _decalLevel		= 0;
		public int _dashBoardLevel	= 0;


		/// <summary>
		/// Set by InitializeMaxValues. For upgrade types the Compute*Max methods treat max - 1 as
		/// the top level; for livery, decal and dashboard the value is the item count that sizes
		/// the equipment lists and item key arrays.
		/// </summary>
		public int _engineLevelMax;
		public int _gearboxLevelMax;
		public int _suspensionLevelMax;
		public int _bumpersLevelMax;
		public int _wheelsLevelMax;
		public int _airscoopLevelMax;
		public int _wingsLevelMax;
		public int _bodyWorkLevelMax;
		public int _tyresLevelMax;
		public int _nitroLevelMax;
		public int _strengthConsumableLevelMax;
		public int _liveryLevelMax;
		public int _decalLevelMax;
		public int _dashBoardLevelMax;

		/// <summary>
		/// One Equipment per item index. LoadPlayerPrefs rebuilds each list with item 0 marked
		/// owned, and EquipAddon leaves only the chosen index equipped.
		/// </summary>
		public List<Equipment>	_liveryEquipments;
		public List<Equipment>	_decalEquipments;
		public List<Equipment>	_dashBoardEquipments;

		/// <summary>
		/// EquipAddon sets these flags when it gives the matching consumable a positive level, and
		/// nothing in this class clears them; they are stored under keys[17] to keys[19].
		/// </summary>
		public bool nitroSpecialOwned;
		public bool tyresSpecialOwned;
		public bool strengthConsumableSpecialOwned;
	
		/// <summary>
		/// Holds 24 entries, where keys[n] is (n + 1) followed by the id. Indexes 0 to 7 store
		/// upgrade levels, 8 and 9 tyres level and races, 10 and 11 nitro level and races, and 12
		/// the strength level. Index 13 is energy, 14 to 16 the cosmetic levels, 17 to 19 the
		/// special flags, 20 strength races, 21 owned, 22 locked and 23 the advise flag.
		/// </summary>
		protected string[] keys;
		/// <summary>
		/// Two keys per item: even index for owned, odd index for equipped. The prefix pairs 1/2,
		/// 3/4 and 5/6 separate livery, decal and dashboard; for example, livery item 2 of id "v"
		/// uses "1_2_v" and "2_2_v".
		/// </summary>
		protected string[] liveryItemKeys;
		protected string[] decalItemKeys;
		protected string[] dashBoardItemKeys;
		
		#region VEHICLE INFO METHODS

		/// <summary>
		/// Only the fixed key table is built here. The equipment lists, the item key arrays and the
		/// maximums stay unset until the two Initialize methods run, and Duplicate and
		/// LoadPlayerPrefs index into them.
		/// </summary>
		public VehicleInfo(string _name, string _id)
		{
			name = _name;
			id = _id;

			
			keys = new string[] {
				"1" + id,
				"2" + id,
				"3" + id,
				"4" + id,
				"5" + id,
				"6" + id,
				"7" + id,
				"8" + id,
				"9" + id,
				"10" + id,
				"11" + id,
				"12" + id,
				"13" + id,
				"14" + id,
				"15" + id,
				"16" + id,
				"17" + id,
				"18" + id,
				"19" + id,
				"20" + id,
				"21" + id,
				"22" + id,
				"23" + id,
				"24" + id
			};
		}

		/// <summary>
		/// MemberwiseClone copies every field shallowly, so the key arrays stay shared with the
		/// original. The configurator is replaced by its own Duplicate, and the three equipment
		/// lists are rebuilt from new Equipment objects, so changing owned or equipped on the copy
		/// leaves the original untouched. Only owned and equipped are carried over to each new
		/// Equipment.
		/// </summary>
		public VehicleInfo	Duplicate()
		{
			VehicleConfigurator	duplicatedVehicleConf = vehicleConfigurator.Duplicate();
			VehicleInfo	duplicatedVehicle = (VehicleInfo)MemberwiseClone();
			duplicatedVehicle.vehicleConfigurator = duplicatedVehicleConf;
			Equipment	newEquipment;
			List<Equipment>	duplicatedEquipment = new List<Equipment>();
			for (int i = 0; i < _liveryEquipments.Count; i++)
			{
				newEquipment = new Equipment();
				newEquipment.owned = _liveryEquipments[i].owned;
				newEquipment.equipped = _liveryEquipments[i].equipped;
				duplicatedEquipment.Add(newEquipment);
			}
			duplicatedVehicle._liveryEquipments = duplicatedEquipment;
			
			duplicatedEquipment = new List<Equipment>();
			for (int i = 0; i < _decalEquipments.Count; i++)
			{
				newEquipment = new Equipment();
				newEquipment.owned = _decalEquipments[i].owned;
				newEquipment.equipped = _decalEquipments[i].equipped;
				duplicatedEquipment.Add(newEquipment);
			}
			duplicatedVehicle._decalEquipments = duplicatedEquipment;
			
			duplicatedEquipment = new List<Equipment>();
			for (int i = 0; i < _dashBoardEquipments.Count; i++)
			{
				newEquipment = new Equipment();
				newEquipment.owned = _dashBoardEquipments[i].owned;
				newEquipment.equipped = _dashBoardEquipments[i].equipped;
				duplicatedEquipment.Add(newEquipment);
			}
			duplicatedVehicle._dashBoardEquipments = duplicatedEquipment;
			return duplicatedVehicle;
		}
		
		/// <summary>
		/// Item keys from InitializeMaxValues and lists from InitializeNotLevelUpConfsets must
		/// exist before this runs. Every level read passes 0 as the default, and energy passes 100.
		/// </summary>
		public void	LoadPlayerPrefs()
		{
			
			_engineLevel = EncryptedPlayerPrefs.GetInt(keys[0], 0);
			_gearboxLevel = EncryptedPlayerPrefs.GetInt(keys[1], 0);
			_suspensionLevel = EncryptedPlayerPrefs.GetInt(keys[2], 0);
			_bumpersLevel = EncryptedPlayerPrefs.GetInt(keys[3], 0);
			_wheelsLevel = EncryptedPlayerPrefs.GetInt(keys[4], 0);
			_airscoopLevel = EncryptedPlayerPrefs.GetInt(keys[5], 0);
			_wingsLevel = EncryptedPlayerPrefs.GetInt(keys[6], 0);
			_bodyWorkLevel = EncryptedPlayerPrefs.GetInt(keys[7], 0);
			_tyresLevel = EncryptedPlayerPrefs.GetInt(keys[8], 0);
			_tyresRaces = EncryptedPlayerPrefs.GetInt(keys[9], 0);
			_nitroLevel = EncryptedPlayerPrefs.GetInt(keys[10], 0);
			_nitroRaces = EncryptedPlayerPrefs.GetInt(keys[11], 0);
			_strengthConsumableLevel = EncryptedPlayerPrefs.GetInt(keys[12], 0);
			// Strength races live at keys[20], after the cosmetic and flag indexes, so the read
			// order here does not follow the key order.
			_strengthConsumableRaces = EncryptedPlayerPrefs.GetInt(keys[20], 0);
			_energy = EncryptedPlayerPrefs.GetInt(keys[13], 100);
			_liveryLevel = EncryptedPlayerPrefs.GetInt(keys[14], 0);
			_decalLevel = EncryptedPlayerPrefs.GetInt(keys[15], 0);
			_dashBoardLevel = EncryptedPlayerPrefs.GetInt(keys[16], 0);
			nitroSpecialOwned = EncryptedPlayerPrefs.GetInt(keys[17], 0) == 1;
			tyresSpecialOwned = EncryptedPlayerPrefs.GetInt(keys[18], 0) == 1;
			strengthConsumableSpecialOwned = EncryptedPlayerPrefs.GetInt(keys[19], 0) == 1;
			deliveryReadyAdviseShowed = EncryptedPlayerPrefs.GetInt(keys[23], 0) == 1;
			
			Equipment	equipment;
			Equipment	equippedEquipment = null;
			// Clearing first means a second load replaces the items instead of appending. Item 0
			// is always owned and never read from storage; for example, with _liveryLevelMax 3,
			// owned is read from liveryItemKeys[2] and [4], and equipped from [1], [3] and [5].
			_liveryEquipments.Clear();
			for (int i = 0; i < _liveryLevelMax; i++)
			{
				equipment = new Equipment();
				equipment.owned = i == 0 ? true : EncryptedPlayerPrefs.GetInt(liveryItemKeys[i * 2], 0) == 1;
				equipment.equipped = EncryptedPlayerPrefs.GetInt(liveryItemKeys[i * 2 + 1], 0) == 1;
				if (equipment.equipped)
					equippedEquipment = equipment;
				_liveryEquipments.Add(equipment);
			}
			// When no stored livery item is equipped, item 0 becomes equipped, so a vehicle with
			// nothing saved still shows a livery.
			if (equippedEquipment == null && _liveryEquipments.Count > 0)
			{
				_liveryEquipments[0].equipped = true;
			}
			
			equippedEquipment = null;
			_decalEquipments.Clear();
			for (int i = 0; i < _decalLevelMax; i++)
			{
				equipment = new Equipment();
				equipment.owned = i == 0 ? true : EncryptedPlayerPrefs.GetInt(decalItemKeys[i * 2], 0) == 1;
				equipment.equipped = EncryptedPlayerPrefs.GetInt(decalItemKeys[i * 2 + 1], 0) == 1;
				if (equipment.equipped)
					equippedEquipment = equipment;
				_decalEquipments.Add(equipment);
			}
			
			equippedEquipment = null;
			_dashBoardEquipments.Clear();
			for (int i = 0; i < _dashBoardLevelMax; i++)
			{
				equipment = new Equipment();
				equipment.owned = i == 0 ? true : EncryptedPlayerPrefs.GetInt(dashBoardItemKeys[i * 2], 0) == 1;
				equipment.equipped = EncryptedPlayerPrefs.GetInt(dashBoardItemKeys[i * 2 + 1], 0) == 1;
				if (equipment.equipped)
					equippedEquipment = equipment;
				_dashBoardEquipments.Add(equipment);
			}
			// Same fallback as for livery: with nothing stored as equipped, dashboard item 0
			// becomes equipped.
			if (equippedEquipment == null && _dashBoardEquipments.Count > 0)
			{
				_dashBoardEquipments[0].equipped = true;
			}

			// Any stored value above 0 counts as true; with no stored value, the ownedOrig and
			// lockedOrig defaults decide.
			owned = EncryptedPlayerPrefs.GetInt(keys[21], ownedOrig ? 1 : 0) > 0;
			locked = EncryptedPlayerPrefs.GetInt(keys[22], lockedOrig ? 1 : 0) > 0;
		}
		
		public void	TraceDecals()
		{}
		
		/// <summary>
		/// Only delivery state is reset here; levels, items and other stored keys are left as they
		/// are.
		/// </summary>
		public void	DeleteAll()
		{
			ResetAllDelivery();
		}

		/// <summary>
		/// Each of these single-value savers writes one key with the same index LoadPlayerPrefs
		/// reads, so a value can be stored without a full SavePlayerPrefs.
		/// </summary>
		public void	SaveEnergyPlayerPrefs()
		{
			EncryptedPlayerPrefs.SetInt(keys[13], _energy);
		}
		
		public void	SaveConsumableStrengthPlayerPrefs()
		{
			EncryptedPlayerPrefs.SetInt(keys[20], _strengthConsumableRaces);
		}
		
		public void	SaveConsumableNitroPlayerPrefs()
		{
			EncryptedPlayerPrefs.SetInt(keys[11], _nitroRaces);
		}
		
		public void	SaveConsumableTyresPlayerPrefs()
		{
			EncryptedPlayerPrefs.SetInt(keys[9], _tyresRaces);
		}

		/// <summary>
		/// Loops run over the current list counts, so items are written only after LoadPlayerPrefs
		/// has filled the lists; the special-owned flags and the car advise flag are saved here as
		/// well.
		/// </summary>
		public void SaveEquippedPlayerPrefs()
		{
			for (int i = 0; i < _liveryEquipments.Count; i++)
			{
				EncryptedPlayerPrefs.SetInt(liveryItemKeys[i * 2], _liveryEquipments[i].owned ? 1 : 0);
				EncryptedPlayerPrefs.SetInt(liveryItemKeys[i * 2 + 1], _liveryEquipments[i].equipped ? 1 : 0);
			}
			for (int i = 0; i < _decalEquipments.Count; i++)
			{
				EncryptedPlayerPrefs.SetInt(decalItemKeys[i * 2], _decalEquipments[i].owned ? 1 : 0);
				EncryptedPlayerPrefs.SetInt(decalItemKeys[i * 2 + 1], _decalEquipments[i].equipped ? 1 : 0);
			}
			for (int i = 0; i < _dashBoardEquipments.Count; i++)
			{
				EncryptedPlayerPrefs.SetInt(dashBoardItemKeys[i * 2], _dashBoardEquipments[i].owned ? 1 : 0);
				EncryptedPlayerPrefs.SetInt(dashBoardItemKeys[i * 2 + 1], _dashBoardEquipments[i].equipped ? 1 : 0);
			}
			EncryptedPlayerPrefs.SetInt(keys[17], nitroSpecialOwned ? 1 : 0);
			EncryptedPlayerPrefs.SetInt(keys[18], tyresSpecialOwned ? 1 : 0);
			EncryptedPlayerPrefs.SetInt(keys[19], strengthConsumableSpecialOwned ? 1 : 0);
			EncryptedPlayerPrefs.SetInt(keys[23], deliveryReadyAdviseShowed ? 1 : 0);
		}
		
		/// <summary>
		/// Writes every level and race count, then energy, items and flags, owned and locked, and
		/// finally the delivery timers through SaveDeliveryTime, which reads the current time from
		/// TimeManager.
		/// </summary>
		public void	SavePlayerPrefs()
		{
			EncryptedPlayerPrefs.SetInt(keys[0], _engineLevel);
			EncryptedPlayerPrefs.SetInt(keys[1], _gearboxLevel);
			EncryptedPlayerPrefs.SetInt(keys[2], _suspensionLevel);
			EncryptedPlayerPrefs.SetInt(keys[3], _bumpersLevel);
			EncryptedPlayerPrefs.SetInt(keys[4], _wheelsLevel);
			EncryptedPlayerPrefs.SetInt(keys[5], _airscoopLevel);
			EncryptedPlayerPrefs.SetInt(keys[6], _wingsLevel);
			EncryptedPlayerPrefs.SetInt(keys[7], _bodyWorkLevel);
			EncryptedPlayerPrefs.SetInt(keys[8], _tyresLevel);
			EncryptedPlayerPrefs.SetInt(keys[9], _tyresRaces);
			EncryptedPlayerPrefs.SetInt(keys[10], _nitroLevel);
			EncryptedPlayerPrefs.SetInt(keys[11], _nitroRaces);
			EncryptedPlayerPrefs.SetInt(keys[12], _strengthConsumableLevel);
			EncryptedPlayerPrefs.SetInt(keys[14], _liveryLevel);
			EncryptedPlayerPrefs.SetInt(keys[15], _decalLevel);
			EncryptedPlayerPrefs.SetInt(keys[16], _dashBoardLevel);
			EncryptedPlayerPrefs.SetInt(keys[20], _strengthConsumableRaces);
			SaveEnergyPlayerPrefs();
			SaveEquippedPlayerPrefs();
			EncryptedPlayerPrefs.SetInt(keys[21], owned ? 1 : 0);
			EncryptedPlayerPrefs.SetInt(keys[22], locked ? 1 : 0);
			SaveDeliveryTime();
		}
		
		public void	Trace()
		{
		}

		/// <summary>
		/// NONE and FIX, which no case matches, return 0.
		/// </summary>
		public int	GetConfsetValue(ConfsetType confsetType)
		{
			int value = 0;
			switch (confsetType)
			{
				case ConfsetType.ENGINE:
					value = _engineLevel;
					break;
				case ConfsetType.GEARBOX:
					value = _gearboxLevel;
					break;
				case ConfsetType.SUSPENSION:
					value = _suspensionLevel;
					break;
				case ConfsetType.BUMPERS:
					value = _bumpersLevel;
					break;
				case ConfsetType.WHEELS:
					value = _wheelsLevel;
					break;
				case ConfsetType.AIRSCOOP:
					value = _airscoopLevel;
					break;
				case ConfsetType.WINGS:
					value = _wingsLevel;
					break;
				case ConfsetType.BODYWORK:
					value = _bodyWorkLevel;
					break;
				// actually tyres nitro and strength consumable are not equipment, but we use the same way to buy and equip some or more of them;
				case ConfsetType.TYRES:
					value = _tyresLevel;
					break;
				case ConfsetType.NITRO:
					value = _nitroLevel;
					break;
				case ConfsetType.STRENGTH_CONSUMABLE:
					value = _strengthConsumableLevel;
					break;
				case ConfsetType.LIVERY:
					value = _liveryLevel;
					break;
				case ConfsetType.DECAL:
					value = _decalLevel;
					break;
				case ConfsetType.DASHBOARD:
					value = _dashBoardLevel;
					break;

			}
			return value;
		}
	
		/// <summary>
		/// Races add up while the level is fixed at 1; for example, buying 2 and then 3 races gives
		/// 5 races at level 1.
		/// </summary>
		public void	BuyConsumableStrength(int numRaces)
		{
			_strengthConsumableRaces	+= numRaces;
			_strengthConsumableLevel	= 1;
		}
		
		/// <summary>
		/// The nitro level follows the race total; buying 3 races twice leaves both at 6. NITRO is
		/// not in the stat type list, so this level adds no stat bonus.
		/// </summary>
		public void	BuyConsumableNitro(int numRaces)
		{
			_nitroRaces	+= numRaces;
			_nitroLevel	= _nitroRaces;
		}
		
		/// <summary>
		/// Same pattern as strength: level set to 1, races added.
		/// </summary>
		public void	BuyConsumableTyres(int numRaces)
		{
			_tyresLevel	= 1;
			_tyresRaces	+= numRaces;
		}
		
		/// <summary>
		/// Only livery, decal and dashboard have owned flags; other types do nothing. The value is
		/// a list index, so one outside the list makes the List indexer throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void	SetAddonOwned(ConfsetType confsetType, int value)
		{
			switch (confsetType)
			{
				case ConfsetType.LIVERY:
					_liveryEquipments[value].owned = true;
					break;
				case ConfsetType.DECAL:
					_decalEquipments[value].owned = true;
					break;
				case ConfsetType.DASHBOARD:
					_dashBoardEquipments[value].owned = true;
					break;
			}
		}

		
		/// <summary>
		/// Changes memory only; callers must save to persist. Upgrade types simply take the value.
		/// A consumable given a positive value also sets its special-owned flag. Cosmetic types
		/// unequip every item and then equip index value, so EquipAddon(DECAL, 2) leaves only decal
		/// 2 equipped with _decalLevel 2.
		/// </summary>
		public void	EquipAddon(ConfsetType confsetType, int value)
		{
			switch (confsetType)
			{
				case ConfsetType.ENGINE:
					_engineLevel = value;
					break;
				case ConfsetType.GEARBOX:
					_gearboxLevel = value;
					break;
				case ConfsetType.SUSPENSION:
					_suspensionLevel = value;
					break;
				case ConfsetType.BUMPERS:
					_bumpersLevel = value;
					break;
				case ConfsetType.WHEELS:
					_wheelsLevel = value;
					break;
				case ConfsetType.AIRSCOOP:
					_airscoopLevel = value;
					break;
				case ConfsetType.WINGS:
					_wingsLevel = value;
					break;
				case ConfsetType.BODYWORK:
					_bodyWorkLevel = value;
					break;
				case ConfsetType.TYRES:
					_tyresLevel = value;
					if (_tyresLevel > 0)
						tyresSpecialOwned = true;
					break;
				case ConfsetType.NITRO:
					_nitroLevel = value;
					if (_nitroLevel > 0)
						nitroSpecialOwned = true;
					break;
				case ConfsetType.STRENGTH_CONSUMABLE:
					_strengthConsumableLevel = value;
					if (_strengthConsumableLevel > 0)
						strengthConsumableSpecialOwned = true;
					break;
				case ConfsetType.LIVERY:
					for (int i = 0; i < _liveryEquipments.Count; i++)
					{
						_liveryEquipments[i].equipped = false;
					}
					_liveryLevel = value;
					_liveryEquipments[_liveryLevel].equipped = true;
					break;
				case ConfsetType.DECAL:
					for (int i = 0; i < _decalEquipments.Count; i++)
					{
						_decalEquipments[i].equipped = false;
					}
					_decalLevel = value;
					_decalEquipments[_decalLevel].equipped = true;
					break;
				case ConfsetType.DASHBOARD:
					for (int i = 0; i < _dashBoardEquipments.Count; i++)
					{
						_dashBoardEquipments[i].equipped = false;
					}
					_dashBoardLevel = value;
					_dashBoardEquipments[_dashBoardLevel].equipped = true;
					break;
			}
		}
		
		/// <summary>
		/// Matching is exact and case-sensitive, so any other string, including "FIX" or "engine",
		/// gives NONE.
		/// </summary>
		public static ConfsetType	StringToConfsetType(string typeStr)
		{
			ConfsetType type = ConfsetType.NONE;

			switch (typeStr)
			{
				case "ENGINE":
					type = ConfsetType.ENGINE;
					break;
				case "GEARBOX":
					type = ConfsetType.GEARBOX;
					break;
				case "SUSPENSION":
					type = ConfsetType.SUSPENSION;
					break;
				case "BUMPERS":
					type = ConfsetType.BUMPERS;
					break;
				case "WHEELS":
					type = ConfsetType.WHEELS;
					break;
				case "AIRSCOOP":
					type = ConfsetType.AIRSCOOP;
					break;
				case "WINGS":
					type = ConfsetType.WINGS;
					break;
				case "BODYWORK":
					type = ConfsetType.BODYWORK;
					break;
				// actually tyres nitro and strength consumable are not equipment, but we use the same way to buy and equip some or more of them;
				case "TYRES":
					type = ConfsetType.TYRES;
					break;
				case "NITRO":
					type = ConfsetType.NITRO;
					break;
				case "STRENGTH_CONSUMABLE":
					type = ConfsetType.STRENGTH_CONSUMABLE;
					break;
				case "LIVERY":
					type = ConfsetType.LIVERY;
					break;
				case "DECAL":
					type = ConfsetType.DECAL;
					break;
				case "DASHBOARD":
					type = ConfsetType.DASHBOARD;
					break;
			}
			return type;
		}
		
		/// <summary>
		/// FIX and NONE both fall through to "NONE".
		/// </summary>
		public static string	ConfsetTypeToString(ConfsetType confsetType)
		{
			string strType = "NONE";

			switch (confsetType)
			{
				case ConfsetType.ENGINE:
					strType = "ENGINE";
					break;
				case ConfsetType.GEARBOX:
					strType = "GEARBOX";
					break;
				case ConfsetType.SUSPENSION:
					strType = "SUSPENSION";
					break;
				case ConfsetType.BUMPERS:
					strType = "BUMPERS";
					break;
				case ConfsetType.WHEELS:
					strType = "WHEELS";
					break;
				case ConfsetType.AIRSCOOP:
					strType = "AIRSCOOP";
					break;
				case ConfsetType.WINGS:
					strType = "WINGS";
					break;
				case ConfsetType.BODYWORK:
					strType = "BODYWORK";
					break;
				// actually tyres nitro and strength consumable are not equipment, but we use the same way to buy and equip some or more of them;
				case ConfsetType.TYRES:
					strType = "TYRES";
					break;
				case ConfsetType.NITRO:
					strType = "NITRO";
					break;
				case ConfsetType.STRENGTH_CONSUMABLE:
					strType = "STRENGTH_CONSUMABLE";
					break;
				case ConfsetType.LIVERY:
					strType = "LIVERY";
					break;
				case ConfsetType.DECAL:
					strType = "DECAL";
					break;
				case ConfsetType.DASHBOARD:
					strType = "DASHBOARD";
					break;
			}
			return strType;
		}
		
		/// <summary>
		/// vehicleConfigurator must be set first. The level maximums have to be assigned before the
		/// Compute*Max calls, because those read them through GetConfsetMaxValue. The three
		/// consumable maximums are fixed at 21 rather than read from the configurator.
		/// </summary>
		public void	InitializeMaxValues()
		{
			_engineLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.ENGINE);
			_gearboxLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.GEARBOX);
			_suspensionLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.SUSPENSION);
			_bumpersLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.BUMPERS);
			_wheelsLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.WHEELS);
			_airscoopLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.AIRSCOOP);
			_wingsLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.WINGS);
			_bodyWorkLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.BODYWORK);
			_tyresLevelMax = 21;
			_nitroLevelMax = 21;
			_strengthConsumableLevelMax = 21;
			_liveryLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.LIVERY);
			_decalLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.DECAL);
			_dashBoardLevelMax = vehicleConfigurator.GetConfsetMaxValue(ConfsetType.DASHBOARD);
			powerMax = ComputePowerMax();
			strengthMax = ComputeStrengthMax();
			gripMax = ComputeGripMax();
			handlingMax = ComputeHandlingMax();
			gearMax = ComputeGearMax();
			// Each item key array has two slots per item, matching the index * 2 and index * 2 + 1
			// reads in LoadPlayerPrefs and SaveEquippedPlayerPrefs.
			liveryItemKeys = new string[_liveryLevelMax * 2];
			int i = 0;
			for ( ; i < _liveryLevelMax; i ++)
			{
				liveryItemKeys[i * 2] = "1_" + i + "_" + id;
				liveryItemKeys[i * 2 + 1] = "2_" + i + "_" + id;
			}
			decalItemKeys = new string[_decalLevelMax * 2];
			i = 0;
			for ( ; i < _decalLevelMax; i ++)
			{
				decalItemKeys[i * 2] = "3_" + i + "_" + id;
				decalItemKeys[i * 2 + 1] = "4_" + i + "_" + id;
			}

			dashBoardItemKeys = new string[_dashBoardLevelMax * 2];
			i = 0;
			for ( ; i < _dashBoardLevelMax; i ++)
			{
				dashBoardItemKeys[i * 2] = "5_" + i + "_" + id;
				dashBoardItemKeys[i * 2 + 1] = "6_" + i + "_" + id;
			}
		}
		
		
		/// <summary>
		/// Creates empty lists with the cosmetic maximums as capacity, so it belongs after
		/// InitializeMaxValues; only LoadPlayerPrefs adds the items.
		/// </summary>
		public void	InitializeNotLevelUpConfsets()
		{
			_liveryEquipments	= new List<Equipment>(_liveryLevelMax);
			_decalEquipments	= new List<Equipment>(_decalLevelMax);
			_dashBoardEquipments	= new List<Equipment>(_dashBoardLevelMax);
		}
		
		/// <summary>
		/// NONE and FIX return 0.
		/// </summary>
		public int	GetConfsetMaxValue(ConfsetType confsetType)
		{
			int value = 0;

			switch (confsetType)
			{
				case ConfsetType.ENGINE:
					value = _engineLevelMax;
					break;
				case ConfsetType.GEARBOX:
					value = _gearboxLevelMax;
					break;
				case ConfsetType.SUSPENSION:
					value = _suspensionLevelMax;
					break;
				case ConfsetType.BUMPERS:
					value = _bumpersLevelMax;
					break;
				case ConfsetType.WHEELS:
					value = _wheelsLevelMax;
					break;
				case ConfsetType.AIRSCOOP:
					value = _airscoopLevelMax;
					break;
				case ConfsetType.WINGS:
					value = _wingsLevelMax;
					break;
				case ConfsetType.BODYWORK:
					value = _bodyWorkLevelMax;
					break;
				case ConfsetType.TYRES:
					value = _tyresLevelMax;
					break;
				case ConfsetType.NITRO:
					value = _nitroLevelMax;
					break;
				case ConfsetType.STRENGTH_CONSUMABLE:
					value = _strengthConsumableLevelMax;
					break;
				case ConfsetType.LIVERY:
					value = _liveryLevelMax;
					break;
				case ConfsetType.DECAL:
					value = _decalLevelMax;
					break;
				case ConfsetType.DASHBOARD:
					value = _dashBoardLevelMax;
					break;
			}
			return value;
		}
		
		/// <summary>
		/// Upgrade levels take their maximum counts, tyres and strength take 21, nitro is set to 0
		/// and energy to 100. Cosmetic levels and items are not touched.
		/// </summary>
		public void	SetMaxValues()
		{
			_engineLevel	= _engineLevelMax;
			_gearboxLevel	= _gearboxLevelMax;
			_suspensionLevel	= _suspensionLevelMax;
			_bumpersLevel	= _bumpersLevelMax;
			_wheelsLevel	= _wheelsLevelMax;
			_airscoopLevel	= _airscoopLevelMax;
			_wingsLevel		= _wingsLevelMax;
			_bodyWorkLevel	= _bodyWorkLevelMax;
			_tyresLevel		= _tyresLevelMax;
			_nitroLevel		= 0;
			_strengthConsumableLevel 	= _strengthConsumableLevelMax;
			_energy 		= 100;
		}
	
		/// <summary>
		/// Returns an empty string when the configurator has no description for that type and
		/// value.
		/// </summary>
		public string	GetAddonMovieclipId(ConfsetType confsetType, int value)
		{
			string	movieClipId = string.Empty;
			AddonDescription	addonDescription = vehicleConfigurator.GetAddonDescription(confsetType, value);
			if (addonDescription != null)
				movieClipId = addonDescription.offgameMovieClipId;

			return movieClipId;
		}

		/// <summary>
		/// Returns 0 when the configurator has no description for that type and value.
		/// </summary>
		public int GetAddonCost(ConfsetType confsetType, int value)
		{
			int cost = 0;
			AddonDescription	addonDescription = vehicleConfigurator.GetAddonDescription(confsetType, value);
			if (addonDescription != null)
				cost = addonDescription.cost;

			return cost;
		}

		/// <summary>
		/// These ten types feed every stat sum. NITRO, LIVERY, DECAL and DASHBOARD are absent, so
		/// their levels never change stats. A new array is built on each call.
		/// </summary>
		protected ConfsetType[]	GetConfsetTypeForVehicleConfset()
		{
			ConfsetType[]	confsetTypes = {
				ConfsetType.AIRSCOOP,
				ConfsetType.BODYWORK,
				ConfsetType.BUMPERS,
				ConfsetType.ENGINE,
				ConfsetType.STRENGTH_CONSUMABLE,
				ConfsetType.GEARBOX,
				ConfsetType.SUSPENSION,
				ConfsetType.TYRES,
				ConfsetType.WHEELS,
				ConfsetType.WINGS
			};
			return confsetTypes;
		}
		
		/// <summary>
		/// Only the eight upgrade types carry delivery timers; the consumables are not in this
		/// list.
		/// </summary>
		protected ConfsetType[]	GetConfsetTypeForAddonsWithDelivery()
		{
			ConfsetType[]	confsetTypes = {
				ConfsetType.AIRSCOOP,
				ConfsetType.BODYWORK,
				ConfsetType.BUMPERS,
				ConfsetType.ENGINE,
				ConfsetType.GEARBOX,
				ConfsetType.SUSPENSION,
				ConfsetType.WHEELS,
				ConfsetType.WINGS
			};
			return confsetTypes;
		}

		/// <summary>
		/// For example, with powerBase 100, an engine addon at its current level worth 12 power, a
		/// wings addon worth 5, and every other lookup returning null, the result is 117.
		/// </summary>
		public float	GetPower()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();

			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]));
				if (addonDescription != null)
					bonus	+= addonDescription.power;
			}
			return powerBase + bonus;
		}
		
		/// <summary>
		/// Looks up each type at its maximum minus one as the top level, so the result is the power
		/// with every upgrade at its highest level; a null lookup adds nothing.
		/// </summary>
		public float	ComputePowerMax()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();

			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetMaxValue(confsetTypes[i]) - 1);
				if (addonDescription != null)
					bonus	+= addonDescription.power;
			}
			return powerBase + bonus;
		}
		
		public float	GetStrengthMax()
		{
			return strengthMax;
		}
		
		public float	GetGearMax()
		{
			return gearMax;
		}
		
		public float	GetHandlingMax()
		{
			return handlingMax;
		}
		
		public float	GetGripMax()
		{
			return gripMax;
		}
		
		public float	GetPowerMax()
		{
			return powerMax;
		}
		
		/// <summary>
		/// Same sum as GetPower, using each addon's gear bonus at the current level.
		/// </summary>
		public float	GetGear()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();

			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]));
				if (addonDescription != null)
					bonus	+= addonDescription.gear;
			}
			return gearBase + bonus;
		}
		
		/// <summary>
		/// Gear with every stat type at level max - 1; cached in gearMax by InitializeMaxValues.
		/// </summary>
		public float	ComputeGearMax()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
			
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetMaxValue(confsetTypes[i]) - 1);
				if (addonDescription != null)
					bonus	+= addonDescription.gear;
			}
			return gearBase + bonus;
		}
		
		/// <summary>
		/// Handling bonus of each stat type at its current level, added to handlingBase.
		/// </summary>
		public float	GetHandling()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
			
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]));
				if (addonDescription != null)
					bonus	+= addonDescription.handling;
			}
			return handlingBase + bonus;
		}
		
		/// <summary>
		/// Handling with every stat type at level max - 1; cached in handlingMax.
		/// </summary>
		public float	ComputeHandlingMax()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
			
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetMaxValue(confsetTypes[i]) - 1);
				if (addonDescription != null)
					bonus	+= addonDescription.handling;
			}
			return handlingBase + bonus;
		}
		
		/// <summary>
		/// Strength bonus of each stat type at its current level, including STRENGTH_CONSUMABLE at
		/// level 0 or 1.
		/// </summary>
		public float	GetStrength()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
						
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]));
				if (addonDescription != null)
					bonus	+= addonDescription.strength;
			}
			return strengthBase + bonus;
		}
		
		/// <summary>
		/// Strength with every stat type at level max - 1; cached in strengthMax.
		/// </summary>
		public float	ComputeStrengthMax()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
			
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetMaxValue(confsetTypes[i]) - 1);
				if (addonDescription != null)
					bonus	+= addonDescription.strength;
			}
			return strengthBase + bonus;
		}
		
		/// <summary>
		/// Grip bonus of each stat type at its current level, added to gripBase.
		/// </summary>
		public float	GetGrip()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
						
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]));
				if (addonDescription != null)
					bonus	+= addonDescription.grip;
			}
			return gripBase + bonus;
		}
		
		/// <summary>
		/// Grip with every stat type at level max - 1; cached in gripMax.
		/// </summary>
		public float	ComputeGripMax()
		{
			float bonus = 0f;
			AddonDescription	addonDescription;
			ConfsetType[]	confsetTypes = GetConfsetTypeForVehicleConfset();
			
			for (int i = 0; i < confsetTypes.Length; ++i)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetMaxValue(confsetTypes[i]) - 1);
				if (addonDescription != null)
					bonus	+= addonDescription.grip;
			}
			return gripBase + bonus;
		}
		
		/// <summary>
		/// For each delivery type, only the addon one level above the current one has its timer
		/// advanced.
		/// </summary>
		public void UpdateDeliveryTime(int timePassed)
		{
			AddonDescription addonDescription;
			ConfsetType[] confsetTypes = GetConfsetTypeForAddonsWithDelivery();
		
			for (int i = 0; i < confsetTypes.Length; i++)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]) + 1);
				if (addonDescription != null)
					addonDescription.UpdateDeliveryTime(timePassed);
			}
		}
		
		/// <summary>
		/// A pending car delivery takes precedence and is the only entry returned. Otherwise, addon
		/// entries appear only while the vehicle is selected, with at most one per delivery type,
		/// for the level above the current one. The time is read once so every entry is judged
		/// against the same moment.
		/// </summary>
		public List<ShowRoom.DeliveryInfo> GetDeliveries()
		{
			List<ShowRoom.DeliveryInfo> deliveries = new List<ShowRoom.DeliveryInfo>();
			float now = TimeManager.Instance.MasterSource.TotalTime;

			ShowRoom.DeliveryInfo info;
			if (IsWaitingForCarDelivery())
			{
				info = new ShowRoom.DeliveryInfo();
				info.deliveryType = ShowRoom.DeliveryInfo.DeliveryType.VEHICLE;
				info.vehicleId = id;
				info.isReady = IsCarDeliveryReady(now);
				info.adviseShowed = deliveryReadyAdviseShowed;
				deliveries.Add(info);
			}
			else if (selected)
			{
				AddonDescription addonDescription;
				ConfsetType[] confsetTypes = GetConfsetTypeForAddonsWithDelivery();
			
				for (int i = 0; i < confsetTypes.Length; i++)
				{
					int value = GetConfsetValue(confsetTypes[i]) + 1;
					addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], value);
					if (addonDescription != null && addonDescription.IsWaitingForDelivery())
					{
						info = new ShowRoom.DeliveryInfo();
						info.deliveryType = ShowRoom.DeliveryInfo.DeliveryType.ADDON;
						info.vehicleId = id;
						info.confsetType = confsetTypes[i];
						info.confsetValue = value;
						info.isReady = addonDescription.IsDeliveryReady(now);
						info.adviseShowed = addonDescription.deliveryReadyAdviseShowed;
						deliveries.Add(info);
					}
				}
			}
			return deliveries;
		}
		
		/// <summary>
		/// The remaining car wait is stored as a string; for example, buyTime 50, buyDelayTime 300
		/// and a current time of 120 store 230. The next-level addon of each delivery type then
		/// saves its own timer.
		/// </summary>
		public void SaveDeliveryTime()
		{
			if (buyTime >= 0)
			{
				float remainingT = buyDelayTime - (TimeManager.Instance.MasterSource.TotalTime - buyTime);
				EncryptedPlayerPrefs.SetString(id + "_remainingT", remainingT.ToString());
			}
			
			AddonDescription addonDescription;
			ConfsetType[] confsetTypes = GetConfsetTypeForAddonsWithDelivery();
		
			for (int i = 0; i < confsetTypes.Length; i++)
			{
				addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], GetConfsetValue(confsetTypes[i]) + 1);
				if (addonDescription != null)
					addonDescription.SaveDeliveryTime();
			}
		}
		
		/// <summary>
		/// Nothing happens when the configurator has no description. Otherwise the addon finishes
		/// its delivery, is marked owned (for cosmetic types only), and is equipped. For upgrade
		/// types that makes value the current level, so the next delivery lookup moves one level
		/// up.
		/// </summary>
		public void DeliveryDone(ConfsetType confsetType, int value)
		{
			AddonDescription addonDescription = vehicleConfigurator.GetAddonDescription(confsetType, value);
			if (addonDescription != null)
			{
				addonDescription.OnDeliveryDone();
				
				SetAddonOwned(confsetType, value);
				EquipAddon(confsetType, value);
			}
		}
		
		/// <summary>
		/// For each delivery type, levels 0 to 5 are checked, and any pending addon already ready
		/// at the given time has its notice marked shown and saved.
		/// </summary>
		public void ResetAddonDeliveryReadyAdvises(float time)
		{
			AddonDescription addonDescription;
			ConfsetType[] confsetTypes = GetConfsetTypeForAddonsWithDelivery();
		
			for (int i = 0; i < confsetTypes.Length; i++)
			{
				for (int value = 0; value < 6; value++)
				{
					addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], value);
					if (addonDescription != null && addonDescription.IsWaitingForDelivery() && addonDescription.IsDeliveryReady(time))
					{
						addonDescription.deliveryReadyAdviseShowed = true;
						addonDescription.SaveDeliveryReadyAdviseShowed();
					}
				}
			}
		}

		/// <summary>
		/// Clears the car timer, then resets every addon found at levels 0 to 5 of each delivery
		/// type.
		/// </summary>
		public void ResetAllDelivery()
		{
			ResetCarDelivery();
			
			AddonDescription addonDescription;
			ConfsetType[] confsetTypes = GetConfsetTypeForAddonsWithDelivery();
		
			for (int i = 0; i < confsetTypes.Length; i++)
			{
				for (int value = 0; value < 6; value++)
				{
					addonDescription = vehicleConfigurator.GetAddonDescription(confsetTypes[i], value);
					if (addonDescription != null)
						addonDescription.ResetDelivery();
				}
			}
		}
		
		/// <summary>
		/// Starts the car wait from the current time. With the default deliveryTime of -1,
		/// buyDelayTime is -1, so IsCarDeliveryReady is already true when now exceeds buyTime - 1.
		/// </summary>
		public void BuyCarWithDeliveryTime()
		{
			buyTime = TimeManager.Instance.MasterSource.TotalTime;
			buyDelayTime = deliveryTime;
			deliveryReadyAdviseShowed = false;
		}
		
		public bool IsWaitingForCarDelivery()
		{
			return buyTime >= 0;
		}
		
		/// <summary>
		/// Uses a strict comparison: with buyTime 10 and buyDelayTime 30, the car is not ready at
		/// 40 and is ready just after.
		/// </summary>
		public bool IsCarDeliveryReady(float now)
		{
			if (buyTime >= 0)
			{
				return now > buyTime + buyDelayTime;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Returns -1 when nothing is pending. The value goes negative once the wait is over; for
		/// example, buyTime 10, delay 30 and now 50 give -10.
		/// </summary>
		public float GetCarDeliveryRemainingTime(float now)
		{
			if (buyTime >= 0)
			{
				return buyDelayTime - (now - buyTime);
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Does nothing when no remaining time is stored. Otherwise the stored value minus
		/// timePassed becomes the new delay from now; for example, a stored 230 with timePassed 100
		/// gives buyDelayTime 130 with buyTime set to the current time.
		/// </summary>
		public void UpdateCarDeliveryTime(float timePassed)
		{
			string	remainingTimeStr = EncryptedPlayerPrefs.GetString(id + "_remainingT", string.Empty);
			if (remainingTimeStr.Length > 0f)
			{
				float	remainingTimeFlt = float.Parse(remainingTimeStr);
				remainingTimeFlt -= timePassed;
				buyTime = TimeManager.Instance.MasterSource.TotalTime;
				buyDelayTime = remainingTimeFlt;
			}
		}
		
		public void OnCarDeliveryDone()
		{
			ResetCarDelivery();
		}
		
		/// <summary>
		/// Deleting the stored remaining time keeps UpdateCarDeliveryTime from restoring the wait
		/// later, and buyTime -1 marks no delivery pending.
		/// </summary>
		public void ResetCarDelivery()
		{
			EncryptedPlayerPrefs.DeleteKey(id + "_remainingT");
			buyTime = -1;
			buyDelayTime = -1;
			deliveryReadyAdviseShowed = true;
		}
		#endregion
		
	}
}
