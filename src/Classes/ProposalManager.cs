/*
 * Builds a catalogue of characters, proposals and episodes from three XML strings and manages the
 * player's live list of open proposals, with a cursor into it. The constructor parses characters
 * first, then proposals, then episodes, and then links proposals to each other: previous links,
 * star chains, join challenges and showdown sequences. LoadProposals must run after construction
 * to restore the saved episode, the open list and the per-proposal flags from
 * EncryptedPlayerPrefs. The accept, done, failed and next-proposal handlers then set the gameplay
 * mode, charge costs, grant prizes and replace finished proposals with their successors. Most of
 * the methods that change state end by calling SaveProposals, which writes the open list and the
 * completion lists back to storage.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DALTETEC.XML;
using DALTETEC.Core;

namespace Classes
{
public class ProposalManager
{
	/// <summary>
	/// Holds the id of the current episode. It is written only through CurrentEpisodeStr, which
	/// trims the value, so lookups in episodesDictionary see no surrounding spaces.
	/// </summary>
	private string currentEpisodeStr;
	public Dictionary<string,Proposal> proposalsDictionary;
	public Dictionary<string,Episode> episodesDictionary;
	public string firstEpisodeId;
	/// <summary>
	/// Id of the proposal that GetRewardNegativeProposal returns when the loss counter modulo 3 is
	/// 0. LoadProposals replaces this default with the saved value, and SaveProposals writes it
	/// back.
	/// </summary>
	public string firstRewardNegProposalId = "M_NEG1";
	/// <summary>
	/// Id returned by GetRewardNegativeProposal when the loss counter modulo 3 is 1 or 2. It is
	/// persisted the same way as the first id.
	/// </summary>
	public string secondRewardNegProposalId = "M_NEG2";
	public Dictionary<string,Character> charactersDictionary;
	/// <summary>
	/// The open proposals in display order. currentProposalId is a position in this list, not a
	/// dictionary key, so every add, remove or sort can change which proposal the cursor points at.
	/// </summary>
	public List<Proposal> proposalList;
	/// <summary>
	/// Index into proposalList. GetNextProposalId and GetPrevProposalId wrap it around the ends,
	/// and SetProposalId does no bounds check.
	/// </summary>
	public int currentProposalId;
	/// <summary>
	/// Ids of all parsed proposals whose id contains "NEG_WON". GetAlreadyWonProposalAux picks one
	/// of them at random.
	/// </summary>
	public List<string> alreadyWonProposalAuxList = new List<string>();
	/// <summary>
	/// Ids of completed proposals, in completion order. SaveProposals stores them as one ';'-joined
	/// string and LoadProposals keeps only ids that still exist in proposalsDictionary.
	/// </summary>
	protected List<String> proposalsCompleted = new List<string>();
	/// <summary>
	/// Ids of episodes the player has left through OnChangeEpisode. Each id is added once.
	/// </summary>
	protected List<String> episodesCompleted = new List<string>();
	
	/// <summary>
	/// Won proposals with stars &gt; 0 whose stars have not yet been collected. GiveProposalPrize
	/// adds to this list and OnStarsCollected removes from it.
	/// </summary>
	protected List<Proposal> starsProposals = new List<Proposal>();
	/// <summary>
	/// Won proposals with crowns &gt; 0 that are still waiting for OnCrownsCollected.
	/// </summary>
	protected List<Proposal> crownsProposals = new List<Proposal>();
	
	/// <summary>
	/// Id of the proposal failed most recently. OnProposalFailed compares against it to count
	/// consecutive losses of the same proposal. It is cleared when a different 3D proposal is
	/// accepted, or when any 3D proposal is done.
	/// </summary>
	protected string lastLostProposalId = string.Empty;
	
	/// <summary>
	/// Records the retry flag passed to the last OnProposalAccepted call.
	/// </summary>
	protected bool proposalTryAgain;
	/// <summary>
	/// Tells the caller which scene to open after a proposal is accepted. DONE means no scene
	/// change.
	/// </summary>
	public enum AcceptProposalResult {GOTO_3D,GOTO_GARAGE,GOTO_SHOWROOM,DONE}
	
	
	/* CONSTRUCTOR */

	public ProposalManager(string proposalsXml, string episodesXml, string charactersXml)
	{
		// Characters must be parsed before proposals, because ParseProposal resolves each
		// proposal's character through charactersDictionary. Proposals must exist before
		// InitializeProposalsLoop walks their next links.
		ParseCharactersXml(charactersXml);
		ParseProposalsXml(proposalsXml);
		ParseEpisodesXml(episodesXml);
		
		InitializeProposalsLoop();
		
		// The open list starts empty. LoadProposals or OnChangeEpisode fills it.
		proposalList = new List<Proposal>();
		currentProposalId = 0;
	}
	
	
	/* ------------- */
	/* PUBLIC METHODS*/
	/* ------------- */
	
	
	public string CurrentEpisodeStr
	{
		get {return currentEpisodeStr;}
		// Trims on every write, so a value loaded from storage with stray spaces still matches an
		// episode key. A null value would throw here.
		set {currentEpisodeStr = value.Trim();}
	}
	
	public Episode GetEpisode(string id)
	{
		// Uses the indexer, so an unknown id throws KeyNotFoundException instead of returning
		// null.
		return episodesDictionary[id];
	}
	
	public int GetEpisodeIdx(string id)
	{
		// Position of the episode among the Episode elements of the episodes XML, counted from 0.
		return episodesDictionary[id].idx;
	}
	
	/* ------------------------------------------------------------------------- */
	
	public Episode GetCurrentEpisode ()
	{
		// Throws if CurrentEpisodeStr is not a key. LoadProposals guards against that by falling
		// back to firstEpisodeId.
		return episodesDictionary[CurrentEpisodeStr];
	}
	
	/* ------------------------------------------------------------------------- */
	
	private string GetNextStringProposals (List<string> next)
	{
		// Joins ids with ';' and is the inverse of ParseNextProposals. ["A1","B2"] gives "A1;B2",
		// and an empty list gives an empty string. Used to persist the next list of FIX proposals.
		string result = string.Empty;
		foreach(string nt in next)
		{
			if( result.Length > 0 )
			{
				result += ";";
			}
			result += nt;
		}
		
		return result;   
	}
	
	/* ------------------------------------------------------------------------- */
	
	private List<string> ParseNextProposals (string nextStr)
	{
		List<string> nextList = new List<string>();
		char[] sep = {';'};
		// RemoveEmptyEntries drops only pieces that are empty before trimming. "A1;;B2;" gives
		// [A1,B2], but "A1; ;B2" gives [A1,"",B2], because " " is trimmed to an empty entry after
		// the split.
		string[] nextS = nextStr.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach(string nt in nextS)
		{
			nextList.Add(nt.Trim());
		}
		
		return nextList;    
	}
	
	/* ------------------------------------------------------------------------- */
	
	private List<string> ParseFunctions (string functions_str)
	{
		List<string> res = new List<string>() ;
		char[] sep = {';'};
		// Same splitting as ParseNextProposals. It produces the function-call strings that
		// GameCore executes: requirements, opponent configurations, code on accept and channel
		// changes.
		string[] nextS = functions_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach(string str in nextS)
		{
			res.Add(str.Trim());
		}
		
		return res;     
	}
	
	/* ------------------------------------------------------------------------- */

	private float[] ParseTimeLimit (string _str, int n_times)
	{
		// Produces exactly one limit per repetition. Text "30;45.5" with n_times 3 gives [30,
		// 45.5, -1]. Entries beyond n_times are ignored, empty text gives all -1, and
		// InvariantCulture makes '.' the decimal separator whatever the device locale is.
		float[] timeLimits = new float[n_times];
		
		char[] sep = {';'};
		string[] timeLimitsS = _str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		for(int i=0;i<n_times;i++)
		{
			if(i<timeLimitsS.Length)
			{
				timeLimits[i] = float.Parse(timeLimitsS[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				timeLimits[i] = -1;                
			}
		}
		
		return timeLimits;    
	}
	
	/* ------------------------------------------------------------------------- */
	
	private float[] ParseMinObjective (string _str, int n_times)
	{
		// Same rules as ParseTimeLimit. Missing targets become -1 and extra entries are dropped.
		// "100" with n_times 2 gives [100, -1].
		float[] minObjective = new float[n_times];
		
		char[] sep = {';'};
		string[] minObjectiveS = _str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		for(int i=0;i<n_times;i++)
		{
			if(i<minObjectiveS.Length)
			{
				minObjective[i] = float.Parse(minObjectiveS[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				minObjective[i] = -1;                
			}
		}
		
		return minObjective;    
	}
	
	/* ------------------------------------------------------------------------- */
	
	private int ExtractInt (string str)
	{
		// Concatenates every digit anywhere in the string, not only the trailing number. "ENGINE2"
		// gives 2, "WHEELS1B2" gives 12, and a string with no digits gives -1. A digit run too
		// large for int makes int.Parse throw OverflowException.
		int _res = -1;
		string numStr = string.Empty;
		
		foreach(char c in str)
		{
			if (char.IsDigit(c))
			{
				numStr += c;
			}        
		}
		
		if(numStr.Length>0)
		{
			_res = int.Parse(numStr);
		}
		
		return _res;
	}
	
	/// <summary>
	/// Matches the trimmed text by prefix, in the order listed, and takes the level from its digits
	/// through ExtractInt. "TYRES3" gives CONFSET, TYRES, 3. Text that matches no prefix returns
	/// null, and the caller receives that null as it is.
	/// </summary>
	public ProposalPrize GetProposalPrizeFromString (string str)
	{
		ProposalPrize proposalPrize = new ProposalPrize();
		
		string _p = str.Trim();
		if(_p.StartsWith("ENGINE"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.ENGINE;
			proposalPrize.value = ExtractInt(_p);              
		}
		else if(_p.StartsWith("GEARBOX"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.GEARBOX;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("SUSPENSION"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.SUSPENSION;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("BUMPERS"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.BUMPERS;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("WHEELS"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.WHEELS;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("AIRSCOOP"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.AIRSCOOP;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("WINGS"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.WINGS;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("BODYWORK"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.BODYWORK;
			proposalPrize.value = ExtractInt(_p);                            
		}
		else if(_p.StartsWith("TYRES"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.TYRES;
			proposalPrize.value = ExtractInt(_p);                                                       
		}
		else if(_p.StartsWith("NITRO"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.NITRO;
			proposalPrize.value = ExtractInt(_p);                                                                   
		}
		else if(_p.StartsWith("STRENGTH_CONSUMABLE"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE;
			proposalPrize.value = ExtractInt(_p);                                                                   
		}
		else if(_p.StartsWith("LIVERY"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.LIVERY;
			proposalPrize.value = ExtractInt(_p);                                                                   
		}
		else if(_p.StartsWith("DECAL"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.DECAL;
			proposalPrize.value = ExtractInt(_p);                                                                   
		}
		else if(_p.StartsWith("DASHBOARD"))
		{
			proposalPrize.winType = WinType.CONFSET;
			proposalPrize.confsetType = VehicleInfo.ConfsetType.DASHBOARD;
			proposalPrize.value = ExtractInt(_p);                                                                   
		}
		else
		{
			proposalPrize = null;
		}
		
		return proposalPrize;
	}
	
	/* ------------------------------------------------------------------------- */

	private List<ProposalPrize> ParsePrize (XMLNode node)
	{
		List<ProposalPrize> prizes = new List<ProposalPrize>();
		ProposalPrize proposalPrize;
		
		char[] sep = {';'};
		// Reads the prize element as a ';'-separated list. "$_500;R_10;ENGINE2" gives MONEY 500,
		// RESPECT 10 and CONFSET ENGINE 2. FIX carries no value. Any other token goes to
		// GetProposalPrizeFromString.
		string[] prizesStr = node.cdata.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		string _p;
		foreach(string p in prizesStr)
		{
			 _p = p.Trim();
			 proposalPrize = new ProposalPrize();
			 
			 if (_p.StartsWith("$_"))
			 {
				proposalPrize.winType = WinType.MONEY;
				// Everything after "$_" must be an integer, or int.Parse throws FormatException.
				proposalPrize.value = int.Parse(_p.Substring(2));
			 }
			 else if(_p.StartsWith("R_"))
			 {
				proposalPrize.winType = WinType.RESPECT;
				proposalPrize.value = int.Parse(_p.Substring(2));                                
			 }
			 else if(_p.StartsWith("FIX"))
			 {
				proposalPrize.winType = WinType.CONFSET;
				proposalPrize.confsetType = VehicleInfo.ConfsetType.FIX;
			 }
			 else
			 {
			 	proposalPrize = GetProposalPrizeFromString(_p);
			 }
			
			prizes.Add(proposalPrize);
		}
		
		// An empty prize element still yields one default-constructed prize, so this method never
		// returns an empty list. A proposal with no prize element at all keeps the empty list set
		// in ParseProposal.
		if(prizes.Count==0)
			prizes.Add(new ProposalPrize());
		
		return prizes;
	}
	
	private VehicleInfo.ConfsetType ParseLook ( string str)
	{
		// An empty look element means NONE. Any other text is upper-cased and passed to
		// VehicleInfo.StringToConfsetType.
		VehicleInfo.ConfsetType confsetType = VehicleInfo.ConfsetType.NONE;
		
		if(str.Length > 0)
		{
			confsetType = VehicleInfo.StringToConfsetType(str.ToUpper());
		}
		
		return confsetType;
	}
	
	private ProposalType GetProposalTypeByStr (string str)
	{
		ProposalType res = ProposalType.NONE;
		// Upper-cases the input, so type names in the XML are case-insensitive.
		str = str.ToUpper();
		
		switch(str)
		{
			case "CASH_IN":
			{
				res = ProposalType.CASH_IN;
			}break;
			
			case "LOOK_GARAGE":
			{
				res = ProposalType.LOOK_GARAGE;
			}break;

			case "TALK":
			{
				res = ProposalType.TALK;
			}break;
			
			case "TALK_STATIC":
			{
				res = ProposalType.TALK_STATIC;
			}break;
			
			case "RESPECT":
			{
				res = ProposalType.RESPECT;
			}break;
			
			case "FIX":
			{
				res = ProposalType.FIX;
			}break;
			
			case "BUY":
			{
				res = ProposalType.BUY;
			}break;
			
			case "BUY_CAR":
			{
				res = ProposalType.BUY_CAR;
			}break;
			
			case "CHALLENGE":
			{
				res = ProposalType.CHALLENGE;
			}break;
			
			case "JOIN_CHALLENGE":
			{
				res = ProposalType.JOIN_CHALLENGE;
			}break;
			
			case "SHOWDOWN":
			{
				res = ProposalType.SHOWDOWN;
			}break;
			
			case "SPECIAL_TIMEATTACK":
			{
				res = ProposalType.SPECIAL_TIMEATTACK;
			}break;
			
			case "SPECIAL_FIRERING":
			{
				res = ProposalType.SPECIAL_FIRERING;
			}break;
			
			case "SPECIAL_SLALOM":
			{
				res = ProposalType.SPECIAL_SLALOM;
			}break;
			
			case "SPECIAL_CRASH":
			{
				res = ProposalType.SPECIAL_CRASH;
			}break;
			
			case "SPECIAL_BONUS":
			{
				res = ProposalType.SPECIAL_BONUS;
			}break;
			
			case "SPECIAL_RAMP":
			{
				res = ProposalType.SPECIAL_RAMP;
			}break;
			
			case "SPECIAL_TWOWHEELS":
			{
				res = ProposalType.SPECIAL_TWOWHEELS;
			}break;

			case "SPECIAL_DRIFT":
			{
				res = ProposalType.SPECIAL_DRIFT;
			}break;						
		}
		
		// An unknown type is only logged. ParseProposal still stores the proposal with type NONE,
		// which GetAcceptProposalResult maps to DONE.
		if(res==ProposalType.NONE)
		{
			Debug.Log("???????????????????????????? GetProposalTypeByStr "+str+" has some problems ... ");
		}
		
		return res;
		
	}
	
	/* ------------------------------------------------------------------------- */
	
	public Character GetCharacterByProposalId (string proposalId)
	{
		// Takes the first character of the proposal id, upper-cased, and compares it with each
		// Character.id. For "m3" it looks for id "M", and the first match in dictionary
		// enumeration order wins. An empty proposal id throws in Substring.
		string charId = proposalId.Substring(0,1).ToUpper();
		foreach (KeyValuePair<string,Character> pair in charactersDictionary)
		{
			if(pair.Value.id == charId)
			{
				return pair.Value;
			}
		}
		
		Debug.Log("???????????????????????????? GetCharacterByProposalId has problem with "+proposalId);
		// The fallback looks up the dictionary by name, because characters are keyed by name. It
		// throws if no character is named exactly "A".
		return charactersDictionary["A"];
	}
	
	/* ------------------------------------------------------------------------- */

	public Character GetCharacterById (string charId)
	{
		// Same linear scan as GetCharacterByProposalId, but the comparison with the given id is
		// exact and case-sensitive. The pilot ids it receives from ParseProposal are already
		// upper-cased.
		foreach (KeyValuePair<string,Character> pair in charactersDictionary)
		{
			if(pair.Value.id == charId)
			{
				return pair.Value;
			}
		}
		
		Debug.Log("???????????????????????????? GetCharacterById has problem with "+charId);
		return charactersDictionary["A"];
	}
	
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */
	
	/* PARSE XML */
	
	protected void ParseEpisodesXml(string xml)
	{
		// Rebuilds the dictionary on every call. idx counts only Episode elements, in document
		// order, and any other child tag is ignored.
		episodesDictionary = new Dictionary<string, Episode>();
		firstEpisodeId = null;
		
		int idx = 0;
		
		XMLReader reader = new XMLReader();
		// Treats the first child of the parsed document as the root and asserts its tag name
		// before reading any episodes.
		XMLNode rootNode = reader.read(xml).children[0] as XMLNode;
		Asserts.Assert("Episodes" == rootNode.tagName, "Invalid Episode xml");
		
		foreach (XMLNode child in rootNode.children)
		{
			switch (child.tagName)
			{
			case "Episode":
				ParseEpisode(child, idx);
				idx++;
				break;
			}
		}
	}
	
	protected void ParseCharactersXml(string xml)
	{
		charactersDictionary = new Dictionary<string, Character> ();
		
		XMLReader reader = new XMLReader();
		// Same root handling as the episodes XML. Only children tagged Character are parsed.
		XMLNode rootNode = reader.read(xml).children[0] as XMLNode;
		Asserts.Assert("Characters" == rootNode.tagName, "Invalid Characters xml");
		
		foreach (XMLNode child in rootNode.children)
		{
			switch (child.tagName)
			{
			case "Character":
				ParseCharacter(child);
				break;
			}
		}
	}
	
	
	private void ParseCharacter(XMLNode characterXml)
	{
		// Children without a tag name are skipped.
		if(characterXml.tagName==null)
			return;
		
		string name = characterXml.attributes["name"];
		// Blank attribute values get defaults before parsing: vehicle "1", numeric coefficients
		// "0", booleans "false" and skillstart "1". Only the name is not trimmed.
		string vehicleid  = characterXml.attributes["vehicleid"].Trim();
		if(vehicleid==string.Empty)
			vehicleid="1";
		string aggressivity  = characterXml.attributes["aggressivity"].Trim();
		if(aggressivity==string.Empty)
			aggressivity="0";
		
		string avoid_attack  = characterXml.attributes["avoid_attack"].Trim();
		if(avoid_attack==string.Empty)
			avoid_attack="0";
		
		string strength  = characterXml.attributes["strength"].Trim();
		if(strength==string.Empty)
			strength="0";
		
		string skill  = characterXml.attributes["skill"].Trim();
		if(skill==string.Empty)
			skill="0";
		
		string antisurpass  = characterXml.attributes["antisurpass"].Trim();
		if(antisurpass==string.Empty)
			antisurpass="false";
		
		string boostforreach  = characterXml.attributes["boostforreach"].Trim();
		if(boostforreach==string.Empty)
			boostforreach="false";

		string startskill  = characterXml.attributes["skillstart"].Trim();
		if(startskill==string.Empty)
			startskill="1";
		
		string _veicleid = vehicleid.Trim();
		// Parsing with InvariantCulture means "0.5" is read the same way on every device locale.
		float _aggressivity = float.Parse(aggressivity, System.Globalization.CultureInfo.InvariantCulture);
		float _avoid_attack = float.Parse(avoid_attack, System.Globalization.CultureInfo.InvariantCulture);
		float _strength = float.Parse(strength, System.Globalization.CultureInfo.InvariantCulture);
		float _skill = float.Parse(skill, System.Globalization.CultureInfo.InvariantCulture);
		// bool.Parse accepts "true" or "false" in any letter case. Any other text throws
		// FormatException.
		bool _antisurpass = bool.Parse(antisurpass);
		bool _boostforreach = bool.Parse(boostforreach);
		float _startskill = float.Parse(startskill, System.Globalization.CultureInfo.InvariantCulture);
		
		// The second argument is the first letter of the name, so an empty name throws here.
		Character character = new Character(name,name.Substring(0,1));
		character.name = name;
		character.vehicleId = _veicleid;
		character.aggressiveCoeff = _aggressivity;
		character.avoidAttackCoeff = _avoid_attack;
		character.strength = _strength;
		character.skill = _skill;
		character.antisurpass = _antisurpass;
		character.boostForReach = _boostforreach;
		character.skillStart = _startskill;
		
		// Called only after every field has been assigned, so the values it records are the parsed
		// ones.
		character.SaveDefaultValues();
		
		// Keyed by full name. A duplicate name makes Add throw ArgumentException.
		charactersDictionary.Add(name, character);
	}

	private void ParseEpisode(XMLNode episodeXml, int idx)
	{
		if(episodeXml.tagName==null)
			return;
		
		Episode episode = new Episode();
		episode.idx = idx;
		
		string id = episodeXml.attributes["id"];
		string title = episodeXml.attributes["title"];
		string subTitle = episodeXml.attributes["subtitle"];
		// Proposal ids are upper-cased and split on ';' but not trimmed. OnChangeEpisode looks
		// them up directly in proposalsDictionary, whose keys keep the case of the proposals XML,
		// so the two must agree exactly.
		string proposals_str = episodeXml.attributes["proposals"].ToUpper();
		char[] sep = {';'};
		string[] proposalsS = proposals_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		List<string> pros = new List<string>();
		foreach (string p in proposalsS)
		{
			pros.Add(p);
		}
		
		episode.id = id;
		episode.proposals = pros;
		episode.title = title;
		episode.subTitle = subTitle;
		
		episodesDictionary.Add(id,episode);
		// The first Episode element parsed becomes the default episode for LoadProposals.
		if(firstEpisodeId==null)
			firstEpisodeId = id;
	}
	
	protected void ParseProposalsXml(string xml)
	{
		proposalsDictionary = new Dictionary<string, Proposal> ();
		
		XMLReader reader = new XMLReader();
		XMLNode rootNode = reader.read(xml).children[0] as XMLNode;
		Asserts.Assert("Proposals" == rootNode.tagName, "Invalid Proposal xml");
		
		foreach (XMLNode child in rootNode.children)
		{
			switch (child.tagName)
			{
			case "Proposal":
				ParseProposal(child);
				break;
			}
		}
	}
	
	/* ------------------------------------------------------------------------- */
	
	private void ParseProposal(XMLNode proposalXml)
	{
		if( proposalXml.tagName == null )
			return;
		
		// The trimmed id is used as the dictionary key exactly as written. Its first letter also
		// selects the proposal's character.
		string id_st = proposalXml.attributes["id"].Trim();
		string type_st = proposalXml.attributes["type"].Trim();
		string enter_str = string.Empty;
		string stay_str = string.Empty;
		string exit_str = string.Empty;
		// Defaults for elements that may be absent: one repetition, no stars or crowns, no cost
		// and no requirements.
		int n_times = 1;
		int stars = 0;
		int crowns = 0;
		bool begin_stars = false;
		bool end_stars = false;
		bool hard = false;
		bool completed = false;
		bool no_accomplishedpopup = false;
		ProposalObjective proposalObjective = new ProposalObjective();
		int required_respect = 0;
		List<string> requirements = new List<string>();
		List<string> opponent_configurations = new List<string>();
		int cost = 0;
		List<ProposalPrize> proposalPrizes = new List<ProposalPrize>();
		VehicleInfo.ConfsetType look_what = VehicleInfo.ConfsetType.NONE;
		List<string> next = new List<string>();
		List<string> prev = new List<string>();
		string timeLimit_str = string.Empty;
		string minObjective_str = string.Empty;
		string showdown_str = string.Empty;
		List<string> pilots_str = new List<string>();
		string channel_str = string.Empty;
		string changechannel_str = string.Empty;
		List<string> code_onaccept = new List<string>();

		ProposalType type = GetProposalTypeByStr(type_st);

		Character proposalCharacter = GetCharacterByProposalId(id_st);
		
		foreach (XMLNode child in proposalXml.children)
		{
			// Tag names are lower-cased, so they match in any case. Unknown tags are ignored, and
			// a repeated tag overwrites the earlier value, except pilots, which accumulates.
			string tag = child.tagName.ToLower();
			string cdata = child.cdata.Trim();
			switch (tag)
			{
				case "channel":
					// Channel names are lower-cased, so ChangeChannel callers must pass lower-case
					// ids to match.
					channel_str = cdata.ToLower();
					break;
					
				case "hard":
				{
					if(cdata.Length>0)
					{
						hard = bool.Parse(cdata);
					}
				}break;
					
				case "completed":
				{
					if(cdata.Length>0)
					{
						completed = bool.Parse(cdata);
					}
				}break;
				
				case "changechannel":
				{
					changechannel_str = cdata;
				}break;
				
				case "enter":
					// enter, stay and exit keep the raw, untrimmed text. Every other field uses
					// the trimmed cdata.
					enter_str = child.cdata;
					break;
					
				case "stay":
					stay_str = child.cdata;
					break;
					
				case "exit":
					exit_str = child.cdata;
					break;
					
				case "n_times":
				{
					if(cdata.Length>0)
					{
						n_times = int.Parse(cdata);
					}
				}break;
				
				case "begin_stars":
					if(cdata.Length>0)
					{
						begin_stars = bool.Parse(cdata);
					}
					break;				

				case "end_stars":
					if(cdata.Length>0)
					{
						end_stars = bool.Parse(cdata);
					}
					break;

				case "star":
					if(cdata.Length>0)
					{
						stars = int.Parse(cdata);
					}
					break;
					
				case "crown":
					if(cdata.Length>0)
					{
						crowns = int.Parse(cdata);
					}
					break;

				case "no_accomplishedpopup":
					if(cdata.Length>0)
					{
						no_accomplishedpopup = bool.Parse(cdata);
					}
					break;
									
				case "look":
				{
					look_what = ParseLook(cdata);
				}break;
				
				case "requirements":
				{
					if(cdata.Length>0)
					{
						// A requirement is either a respect threshold or a list of function calls,
						// never both. "R_30" sets required_respect to 30 and leaves requirements
						// empty.
						if(cdata.StartsWith("R_"))
						{
							required_respect = int.Parse(cdata.Substring(2));
						}
						else
						{
							requirements = ParseFunctions(cdata);
						}
					}
				}break;
				
				case "cost":
				{
					// Only text starting with "$_" is read as a cost. "$_250" gives 250, and
					// anything else leaves the cost at 0.
					if(cdata.Length>0 && cdata.StartsWith("$_"))
					{
						cost = int.Parse(cdata.Substring(2));
					}
				}break;

				case "prize":
					proposalPrizes = ParsePrize(child);
					break;

				case "objective_time":
					timeLimit_str = cdata;
					break;				
				
				case "objective_target":
					minObjective_str = cdata;
					break;

				case "opponent_config":
					opponent_configurations = ParseFunctions(cdata);
					break;	
				
				case "next":
					// Passes the raw text, because ParseNextProposals trims each entry itself.
					next = ParseNextProposals(child.cdata);
					break;
				
				case "showdown":
					showdown_str = cdata.ToUpper();
					break;							
				
				case "pilots":
				{
					// Pilot ids are upper-cased and split but not trimmed. Each pilots element
					// appends to the list.
					cdata = cdata.ToUpper();
					char[] sep = {';'};
					string[] pilotsS = cdata.Split(sep, StringSplitOptions.RemoveEmptyEntries);
					foreach (string p in pilotsS)
					{
						pilots_str.Add(p);
					}
				}break;

				case "code_onaccept":
					code_onaccept = ParseFunctions(cdata);
					break;												
			}
		}
		
		/* creation of new proposal */
		
		Proposal proposal = new Proposal();
		
		proposal.id = id_st;
		proposal.character = proposalCharacter;
		proposal.type = type;
		proposal.enter_str = enter_str;
		proposal.stay_str = stay_str;
		proposal.exit_str = exit_str;
		proposal.n_times = n_times;
		proposal.alreadyPlayed = false;
		proposal.alreadyWon = false;
		proposal.no_accomplishedpopup = no_accomplishedpopup;
		proposal.look_what = look_what;
		proposal.required_respect = required_respect;
		proposal.requirements = requirements;
		proposal.cost = cost;
		proposal.proposalPrizes = proposalPrizes;
		proposal.begin_stars = begin_stars;
		proposal.end_stars = end_stars;			
		proposal.hard = hard;
		proposal.completed = completed;
		proposal.stars = stars;
		proposal.crowns = crowns;
		// The objective arrays are built after the loop because their length depends on n_times,
		// which may appear after the objective elements in the XML.
		proposalObjective.timeLimit = ParseTimeLimit(timeLimit_str, n_times);
		proposalObjective.minObjective = ParseMinObjective(minObjective_str, n_times);
		proposal.proposalObjective = proposalObjective;
		proposal.opponent_configurations = opponent_configurations;
		proposal.code_onaccept = code_onaccept;
		proposal.next = next;
		proposal.prev = prev;
		proposal.showdown = showdown_str;
		proposal.pilots = pilots_str;
		// One flag per repetition, all false at first. LoadProposals and SaveProposals index these
		// lists from 0 to n_times-1, so they must keep exactly n_times entries.
		List<bool> alreadyShiftWon = new List<bool>();
		List<bool> alreadyStartWon = new List<bool>();
		List<bool> alreadySafetyWon = new List<bool>();
		List<bool> alreadySpeedWon = new List<bool>();
		List<bool> alreadyControlWon = new List<bool>();
		for(int i=0;i<n_times;i++)
		{
			alreadyShiftWon.Add(false);
			alreadyStartWon.Add(false);
			alreadySafetyWon.Add(false);
			alreadySpeedWon.Add(false);
			alreadyControlWon.Add(false);
		}
		proposal.alreadyShiftWon = alreadyShiftWon;
		proposal.alreadyStartWon = alreadyStartWon;
		proposal.alreadySafetyWon = alreadySafetyWon;
		proposal.alreadySpeedWon = alreadySpeedWon;
		proposal.alreadyControlWon = alreadyControlWon;
		proposal.channel = channel_str;
		// The XML channel is written to storage at parse time, and LoadProposals later uses the
		// parsed channel as its fallback when reading the same key.
		if(proposal.channel.Length>0)
		{
			EncryptedPlayerPrefs.SetString(proposal.id+"_channel",proposal.channel);
		}
		proposal.changeCannel = ParseFunctions(changechannel_str);
		
		// A duplicate proposal id makes Add throw.
		proposalsDictionary.Add(id_st,proposal);
		
		if(proposal.id.Contains("NEG_WON"))
		{
			alreadyWonProposalAuxList.Add(proposal.id);
		}
	}

	public void ClearPlayerPrefs(Proposal proposal)
	{
		EncryptedPlayerPrefs.DeleteKey (proposal.id + "_played");
		// Reads the saved shown flag into memory before deleting its key, so the proposal keeps
		// its shown state for this session.
		proposal.alreadyShown = EncryptedPlayerPrefs.GetInt (proposal.id + "_shown", 0) > 0;
		EncryptedPlayerPrefs.DeleteKey (proposal.id + "_shown");
		// These key spellings, including "_starttwon_" and "_safetytwon_", must match the ones in
		// LoadProposals and SaveProposals exactly. Keys not listed here, such as "_n_done" and
		// "_lostcount", are left in place.
		for(int i=0;i<proposal.n_times;i++)
		{
			EncryptedPlayerPrefs.DeleteKey (proposal.id + "_shiftwon_" + i);
			EncryptedPlayerPrefs.DeleteKey (proposal.id + "_starttwon_" + i);
			EncryptedPlayerPrefs.DeleteKey (proposal.id + "_safetytwon_" + i);
			EncryptedPlayerPrefs.DeleteKey (proposal.id + "_speedwon_" + i);
			EncryptedPlayerPrefs.DeleteKey (proposal.id + "_controlwon_" + i);
		}
		EncryptedPlayerPrefs.DeleteKey (proposal.id + "_won");
		EncryptedPlayerPrefs.DeleteKey (proposal.id + "_unlockShowed");
		EncryptedPlayerPrefs.DeleteKey(proposal.id + "_starsDoneShowed");
		EncryptedPlayerPrefs.DeleteKey(proposal.id + "_channel");
		
		EncryptedPlayerPrefs.DeleteKey ("sd_" + proposal.id + "_won");
		EncryptedPlayerPrefs.DeleteKey ("sd_" + proposal.id + "_lost");
		
		if(proposal.type == ProposalType.FIX)
		{
			// Only FIX proposals persist their next list, under "next_" + id.
			EncryptedPlayerPrefs.DeleteKey ("next_" + proposal.id);		
		}
	}
	
	/* ------------------------------------------------------------------------- */

	public void LoadProposals ()
	{
		// Restores the current episode, defaulting to the first episode parsed.
		CurrentEpisodeStr = EncryptedPlayerPrefs.GetString("currentEpisode",firstEpisodeId);
		
		// Override any old values for reward prop ids
		firstRewardNegProposalId = EncryptedPlayerPrefs.GetString("firstRewardNegProposalId", firstRewardNegProposalId);
		secondRewardNegProposalId = EncryptedPlayerPrefs.GetString("secondRewardNegProposalId", secondRewardNegProposalId);
		
		List<string> episodeProposals = new List<string>();
		Episode currentEpisode;
		// If the saved episode no longer exists, the code falls back to the first episode. It also
		// deletes the saved open list, so the default list below is rebuilt from that episode.
		bool done = episodesDictionary.TryGetValue(CurrentEpisodeStr, out currentEpisode);
		if(!done) //in case of some changes in episodes...
		{
			CurrentEpisodeStr = firstEpisodeId;
			episodesDictionary.TryGetValue(CurrentEpisodeStr, out currentEpisode);
			
			EncryptedPlayerPrefs.DeleteKey("proposals");
			Debug.Log("EncryptedPlayerPrefs.DeleteKey(proposals);");
		}
		episodeProposals = currentEpisode.proposals;
		// The episode's proposal ids joined with ';', for example "A1;B1". This is used only when
		// no "proposals" key has been saved.
		string proposals_str_def="";
		for(int i=0;i<episodeProposals.Count;i++)
		{
			proposals_str_def += episodeProposals[i];
			if(i<episodeProposals.Count-1)
			{
				proposals_str_def += ";";
			}
		}
		
		string proposals_completed_str = EncryptedPlayerPrefs.GetString("proposalsCompleted","");	
		char[] sep = {';'};
		string[] proposalsS = proposals_completed_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		// Saved ids that are no longer in the proposals XML are dropped without logging.
		foreach (string p in proposalsS)
		{
			if(proposalsDictionary.ContainsKey(p))
			{
				proposalsCompleted.Add(p);
			}
		}

		string episodes_completed_str = EncryptedPlayerPrefs.GetString("episodesCompleted","");	
		proposalsS = episodes_completed_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach (string p in proposalsS)
		{
			if(episodesDictionary.ContainsKey(p))
			{
				episodesCompleted.Add(p);
			}
		}
		
		string stars_str = EncryptedPlayerPrefs.GetString("starsProposal","");	
		proposalsS = stars_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach (string p in proposalsS)
		{
			if(proposalsDictionary.ContainsKey(p))
			{
				// The pending stars and crowns lists hold the same Proposal instances as
				// proposalsDictionary, so flags set on either one are shared.
				starsProposals.Add(GetProposalFromDictionaryById(p));
			}
		}

		string crowns_str = EncryptedPlayerPrefs.GetString("crownsProposal","");	
		proposalsS = crowns_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach (string p in proposalsS)
		{
			if(proposalsDictionary.ContainsKey(p))
			{
				crownsProposals.Add(GetProposalFromDictionaryById(p));
			}
		}
		
		// Restores the open list in its saved order. Unknown ids are logged and skipped.
		string proposals_str = EncryptedPlayerPrefs.GetString("proposals",proposals_str_def);

		proposalsS = proposals_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
		foreach (string p in proposalsS)
		{
			if(proposalsDictionary.ContainsKey(p))
			{
				Proposal _proposal = proposalsDictionary[p];
				AddProposal(_proposal);
				
				// A FIX proposal's XML next list is replaced by its saved one. With no saved key,
				// the empty default gives an empty next list.
				if(_proposal.type == ProposalType.FIX)
				{
					_proposal.next = ParseNextProposals( EncryptedPlayerPrefs.GetString("next_"+_proposal.id,"") );
				}
			}
			else
			{
				Debug.Log("Proposals str "+p+" doesn't exist");
			}
		}		
		
		// Re-applies the priority ordering of GameCore._char_max_priority to the restored list.
		SortProposals();
		
		TraceProposals();
		
		// Restores flags for every parsed proposal, not only the open ones. Missing keys read as
		// 0, so those flags become false.
		foreach (KeyValuePair<string, Proposal> pair in proposalsDictionary)
		{
			Proposal proposal = pair.Value;
			proposal.alreadyPlayed = EncryptedPlayerPrefs.GetInt (proposal.id + "_played", 0) > 0;
			proposal.alreadyShown = EncryptedPlayerPrefs.GetInt (proposal.id + "_shown", 0) > 0;
			proposal.alreadyWon = EncryptedPlayerPrefs.GetInt (proposal.id + "_won", 0) > 0;
			proposal.unlockShowed = EncryptedPlayerPrefs.GetInt (proposal.id + "_unlockShowed", 0) > 0;
			proposal.starsDoneShowed = EncryptedPlayerPrefs.GetInt (proposal.id + "_starsDoneShowed", 0) > 0;
			// Relies on the per-repetition lists having n_times entries, which ParseProposal
			// guarantees.
			for(int i=0;i<proposal.n_times;i++)
			{
				proposal.alreadyShiftWon[i] = EncryptedPlayerPrefs.GetInt (proposal.id + "_shiftwon_" + i, 0) > 0;
				proposal.alreadyStartWon[i] = EncryptedPlayerPrefs.GetInt (proposal.id + "_starttwon_" + i, 0) > 0;
				proposal.alreadySafetyWon[i] = EncryptedPlayerPrefs.GetInt (proposal.id + "_safetytwon_" + i, 0) > 0;
				proposal.alreadySpeedWon[i] = EncryptedPlayerPrefs.GetInt (proposal.id + "_speedwon_" + i, 0) > 0;
				proposal.alreadyControlWon[i] = EncryptedPlayerPrefs.GetInt (proposal.id + "_controlwon_" + i, 0) > 0;
			}
			proposal.n_done = EncryptedPlayerPrefs.GetInt (proposal.id + "_n_done", 0);
			proposal.channel = EncryptedPlayerPrefs.GetString (proposal.id+"_channel", proposal.channel);
		}
	}
	
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */

	public void DeleteAll()
	{
		// Clears only the in-memory state. Stored values stay until the next SaveProposals
		// overwrites them.
		proposalList = new List<Proposal> ();
		currentProposalId = 0;
		
		proposalsCompleted.Clear();
		episodesCompleted.Clear();
		
		starsProposals.Clear();
		crownsProposals.Clear();	
	}

	public void SaveProposals()
	{
		// Per-proposal keys are written only for proposals in proposalList. Stored values of
		// proposals outside the list keep whatever was written before.
		EncryptedPlayerPrefs.SetString("currentEpisode",CurrentEpisodeStr);
		
		EncryptedPlayerPrefs.SetString("firstRewardNegProposalId", firstRewardNegProposalId);
		EncryptedPlayerPrefs.SetString("secondRewardNegProposalId", secondRewardNegProposalId);
		
		string proposals_str = string.Empty;
		// Builds "A1;B2" for open ids A1 and B2, with no trailing separator. LoadProposals splits
		// this string back.
		for(int i=0;i<proposalList.Count;i++)
		{
			Proposal proposal = proposalList[i];
			proposals_str += proposal.id;
			if(i<proposalList.Count-1)
			{
				proposals_str += ";";
			}
			EncryptedPlayerPrefs.SetInt (proposal.id + "_played", proposal.alreadyPlayed ? 1 : 0);
			EncryptedPlayerPrefs.SetInt (proposal.id + "_shown", proposal.alreadyShown ? 1 : 0);
			EncryptedPlayerPrefs.SetInt (proposal.id + "_won", proposal.alreadyWon ? 1 : 0);
			EncryptedPlayerPrefs.SetInt (proposal.id + "_unlockShowed", proposal.unlockShowed ? 1 : 0);
			EncryptedPlayerPrefs.SetInt (proposal.id + "_starsDoneShowed", proposal.starsDoneShowed ? 1 : 0);
			for(int j=0;j<proposal.n_times;j++)
			{
				EncryptedPlayerPrefs.SetInt (proposal.id + "_shiftwon_" + j, proposal.alreadyShiftWon[j] ? 1 : 0);
				EncryptedPlayerPrefs.SetInt (proposal.id + "_starttwon_" + j, proposal.alreadyStartWon[j] ? 1 : 0);
				EncryptedPlayerPrefs.SetInt (proposal.id + "_safetytwon_" + j, proposal.alreadySafetyWon[j] ? 1 : 0);
				EncryptedPlayerPrefs.SetInt (proposal.id + "_speedwon_" + j, proposal.alreadySpeedWon[j] ? 1 : 0);
				EncryptedPlayerPrefs.SetInt (proposal.id + "_controlwon_" + j, proposal.alreadyControlWon[j] ? 1 : 0);
			}
			EncryptedPlayerPrefs.SetInt (proposal.id + "_n_done", proposal.n_done);
			EncryptedPlayerPrefs.SetString (proposal.id+"_channel", proposal.channel);

			if(proposal.type == ProposalType.FIX)
			{
				// Persists a FIX proposal's current next list, so LoadProposals can restore it in
				// place of the XML value.
				EncryptedPlayerPrefs.SetString ("next_"+proposal.id, GetNextStringProposals(proposal.next));
			}
		}
		EncryptedPlayerPrefs.SetString("proposals",proposals_str);

		string proposals_completed_str = string.Empty;	
		// The completed-proposal, completed-episode, stars and crowns lists are each stored as a
		// ';'-joined string of ids.
		for(int i=0;i<proposalsCompleted.Count;i++)
		{
			proposals_completed_str += proposalsCompleted[i];
			if(i<proposalsCompleted.Count-1)
			{
				proposals_completed_str += ";";
			}
		}
		EncryptedPlayerPrefs.SetString("proposalsCompleted",proposals_completed_str);

		string episodes_completed_str = string.Empty;
		for(int i=0;i<episodesCompleted.Count;i++)
		{
			episodes_completed_str += episodesCompleted[i];
			if(i<episodesCompleted.Count-1)
			{
				episodes_completed_str += ";";
			}
		}
		EncryptedPlayerPrefs.SetString("episodesCompleted",episodes_completed_str);

		string stars_str = string.Empty;
		for(int i=0;i<starsProposals.Count;i++)
		{
			stars_str += starsProposals[i].id;
			if(i<starsProposals.Count-1)
			{
				stars_str += ";";
			}
		}
		EncryptedPlayerPrefs.SetString("starsProposal",stars_str);

		string crowns_str = string.Empty;
		for(int i=0;i<crownsProposals.Count;i++)
		{
			crowns_str += crownsProposals[i].id;
			if(i<crownsProposals.Count-1)
			{
				crowns_str += ";";
			}
		}
		EncryptedPlayerPrefs.SetString("crownsProposal", crowns_str);
	}
	
	
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */

	public void OnChangeEpisode(string episodeId)
	{
		// An unknown episode id is only logged, and no state changes.
		if(episodesDictionary.ContainsKey(episodeId))
		{
			GameCore game = GameCore.Instance;
			// Marks the episode being left as completed, once.
			if(!episodesCompleted.Contains(CurrentEpisodeStr))
				episodesCompleted.Add(CurrentEpisodeStr);
			
			game.OnChangeEpisode(episodeId);
			// The list is reset and CurrentEpisodeStr switched only after GameCore has been told
			// about the new episode.
			ResetProposals();
			CurrentEpisodeStr = episodeId;
			
			foreach(string pro in episodesDictionary[episodeId].proposals)
			{
				// Every id listed by the episode must exist in proposalsDictionary, or the indexer
				// throws.
				AddProposal(proposalsDictionary[pro]);
			}
			
			// The character of the episode's first proposal gets priority, so SortProposals moves
			// that character's proposals to the front. An episode with no proposals would throw
			// here.
			game._char_max_priority = proposalsDictionary[episodesDictionary[episodeId].proposals[0]].character.id;
			
			SortProposals();
			
			SaveProposals();
			
			TraceProposals();
		}
		else
		{
			Debug.Log("UNKNOWN EPISODE "+episodeId);
		}
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void ResetProposals()
	{ 
		// Starts a fresh, empty list and moves the cursor back to the start.
		proposalList = new List<Proposal> ();
		currentProposalId = 0;
	}
	
	/* ------------------------------------------------------------------------- */

	public void AddProposal (Proposal _proposal)
	{
		proposalList.Add (_proposal);
	}
	
	/* ------------------------------------------------------------------------- */

	public void RemoveProposal (Proposal _proposal)
	{
		// Clears the display and win flags before removal. n_done, the per-repetition flags and
		// the channel are untouched. List.Remove drops the first reference match and does nothing
		// if the proposal is not in the list.
		_proposal.alreadyPlayed = false;
		_proposal.alreadyShown = false;
		_proposal.alreadyWon = false;
		_proposal.bought = false;
		_proposal.unlockShowed = false;
		_proposal.starsDoneShowed = false;
		proposalList.Remove (_proposal);
	}
	
	/* ------------------------------------------------------------------------- */

	public bool MissionDone( string proposalId )
	{
		// Upper-cases the query, so it matches only ids that are stored upper-case in
		// proposalsCompleted.
		return proposalsCompleted.Contains(proposalId.ToUpper());
	}
	
	/* ------------------------------------------------------------------------- */

	public bool EpisodeDone( string episodeId )
	{
		// Same upper-case matching against the completed-episode ids.
		return episodesCompleted.Contains(episodeId.ToUpper());
	}

	/* ---------------------------------------------------------------------------------------------------- */
	
	public void CheckForRepairProposal()
	{
	}
	
	/* ---------------------------------------------------------------------------------------------------- */
	
	public bool CheckRepairProposalSatisfaction()
	{
		return false;
	}
	
	/* ------------------------------------------------------------------------- */
	/* ------------------------------------------------------------------------- */
	
	public Proposal GetProposalFromDictionaryById(string id)
	{
		// Returns null for an unknown id instead of throwing. The chain walks in
		// InitializeProposalsLoop rely on this lookup.
		Proposal proposal=null;
		proposalsDictionary.TryGetValue(id, out proposal);
		return proposal;
	}
	
	public Proposal GetProposalById(int proposalId)
	{
		// A position in the open list, so it throws when the list is empty or the index is out of
		// range.
		return proposalList[proposalId];
	}

	public int GetNextProposalId()
	{
		// Wraps forward. With 3 proposals, 2 goes to 0. With an empty list the cursor stays at 0.
		currentProposalId++;
		if(currentProposalId>=proposalList.Count)
		{
			currentProposalId = 0;
		}
		return currentProposalId;
	}

	public int GetPrevProposalId()
	{
		// Wraps backward. With 3 proposals, 0 goes to 2. With an empty list the cursor becomes -1.
		currentProposalId--;
		if(currentProposalId<0)
		{
			currentProposalId = proposalList.Count-1;
		}
		return currentProposalId;
	}

	public int GetProposalId()
	{
		return currentProposalId;
	}

	public void SetProposalId(int id)
	{
		currentProposalId = id;
	}
	
	public int ProposalsCount()
	{
		return proposalList.Count;
	}
	
	/// <summary>
	/// Collects open proposals with a requirement named MissionDone that GameCore now evaluates as
	/// true and whose unlock has not yet been shown. The method does not set unlockShowed itself.
	/// </summary>
	public List<Proposal> GetProposalUnlocked(Proposal proposal)
	{
		GameCore game = GameCore.Instance;
		List<Proposal> unlockedProposals = new List<Proposal>();
		for(int j=0;j<proposalList.Count;j++)
		{
			Proposal _target = proposalList[j];
			
			if(_target.requirements.Count>0)
			{
				for(int i=0;i<_target.requirements.Count;i++)
				{
					string funcName = game.GetFunctionName(_target.requirements[i]);
					// The check runs once per requirement, so a proposal with two satisfied
					// MissionDone requirements appears twice in the result.
					if(funcName.Equals("MissionDone") && game.ExecuteFunction(_target.requirements[i]) && !_target.unlockShowed)
					{
						unlockedProposals.Add(_target);
					}
				}
			}
		}
		return unlockedProposals;
	}
	
	public void TraceProposals()
	{
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void SortProposals()
	{
		// Moves the proposals of the priority character to the front. Insert(0) reverses their
		// relative order: [X1, B, X2] with X as priority becomes [X2, X1, B]. All other proposals
		// keep their order.
		List<Proposal> tempList = new List<Proposal> ();
		
		for(int i=0;i<proposalList.Count;i++)
		{
			if(proposalList[i].character.id == GameCore.Instance._char_max_priority)
			{
				tempList.Insert(0,proposalList[i]);
			}
			else
			{
				tempList.Add(proposalList[i]);
			}
		}
		
		proposalList = tempList;
	}
	
	public void Trace()
	{
	}
	
	protected void InitializeProposalsLoop()
	{
		// First builds back-links. If A.next contains B, A's id is added to B.prev. Next entries
		// that are not proposal ids, such as "#" directives, are skipped.
		foreach (KeyValuePair<string, Proposal> pair in proposalsDictionary)
		{
			Proposal proposal = pair.Value;
			
			if(proposal.next.Count>0)
			{
				for(int i=0;i<proposal.next.Count;i++)
				{
					if(proposalsDictionary.ContainsKey(proposal.next[i]))
					{
						proposalsDictionary[proposal.next[i]].prev.Add(proposal.id);
					}
				}
			}
			
			
			//STARS
			if(proposal.begin_stars)
			{
				// A star chain starts at a begin_stars proposal and follows next[0] up to the
				// first end_stars proposal. The first walk counts the proposals with stars > 0,
				// and its guard stops after 50 of them.
				int totStarsCounted = 0, starsStep = 0;
				Proposal track = proposal;
				while(true)
				{
					if(track.stars>0)
						totStarsCounted ++;
					if(track.end_stars)
						break;
					if(totStarsCounted>50)
					{
						Debug.Log("???????????????????????????? InitializeStarsStep has problem "+proposal.id);
						break;
					}
					track = GetProposalFromDictionaryById(track.next[0]);
				}
				
				int __counter = 0;
				// The second walk gives each proposal in the chain the total, plus the number of
				// starred proposals before it. Chain S1(1 star) → S2(0) → S3(1, end) gives
				// starsTot 2 and starsStep 0, 1, 1. This walk's guard counts steps.
				track = proposal;
				while(true)
				{
					track.starsStep = starsStep;
					track.starsTot = totStarsCounted;
					if(track.stars>0)
						starsStep ++;
					if(track.end_stars)
						break;
					__counter++;
					if(__counter>50)
					{
						Debug.Log("???????????????????????????? InitializeStarsStep has problem "+track.id);
						break;
					}
					track = GetProposalFromDictionaryById(track.next[0]);
				}
			}
			
			if(proposal.type == ProposalType.JOIN_CHALLENGE)
			{
				// A JOIN_CHALLENGE is expected to have exactly one next proposal, which is a hard
				// CHALLENGE. A mismatch is only logged.
				if(proposal.next.Count!=1)
				{
					Debug.Log("???????????????????????????? "+proposal.id+" must have 1 next "+proposal.next.Count);
				}
				
				Proposal next = GetProposalFromDictionaryById(proposal.next[0]);
				
				if(next.type!=ProposalType.CHALLENGE)
				{
					Debug.Log("???????????????????????????? "+proposal.id+" must have a challenge for next "+next.type);
				}
				
				if(!next.hard)
				{
					Debug.Log("???????????????????????????? "+proposal.id+" must have a HARD challenge for next "+next.hard);
				}
				
				// The back-link lets OnProposalDone award the join proposal's prize when the
				// challenge is completed.
				next.joinProposal = proposal;
			}
			else if(proposal.showdown.Length > 0 && proposal.showdown.Equals("SHOWDOWN_START"))
			{
				// From a SHOWDOWN_START, the code follows next[0] and numbers each following
				// proposal as race 1, 2, … up to and including the SHOWDOWN_END. For START → A → B
				// → C(end), A, B and C get 1, 2 and 3, and all of them point back to START.
				int config = 0;
				Proposal next = GetProposalFromDictionaryById(proposal.next[0]);
				while(true)
				{
					config ++;
					next.showdownProposalStart = proposal;
					next.showdownRaceNum = config;
					if(next.showdown.Equals("SHOWDOWN_END"))
					{
						Proposal pW = GetProposalFromDictionaryById(next.next[0]);
						// If the proposal after the showdown end is a CASH_IN, its stars-done flag
						// is set and stored straight away.
						if(pW != null && pW.type == ProposalType.CASH_IN){
							pW.starsDoneShowed = true;
							EncryptedPlayerPrefs.SetInt (pW.id + "_starsDoneShowed", pW.starsDoneShowed ? 1 : 0);
						}
						break;
					}
					if(config>50)
					{
						Debug.Log("???????????????????????????? SHOWDOWN_END has problem "+proposal.id);
						break;
					}
					next = GetProposalFromDictionaryById(next.next[0]);
				}
				
				// Restores the pilot order saved at the last accept. Entries never shuffled read
				// as empty strings.
				proposal.showdownPilotsRandomized = new List<string>();
				for(int i=0;i<proposal.pilots.Count;i++)
				{
					proposal.showdownPilotsRandomized.Add( EncryptedPlayerPrefs.GetString(proposal.id+"_pilotsRand_"+i,"") );
				}
			}
		}
	}
	
	/* ------------------------------------------------------------------------- */

	public void ChangeChannel(string channelId, List<string> newProposals)
	{
		// Remembers the current proposal by id so the cursor can follow it after the list changes.
		Proposal currentProposal = GetProposalById(GetProposalId());
		string newProposalSt = currentProposal.id;
		
		List<Proposal> proposalsChannel = new List<Proposal>();
		// The old members of the channel are collected before the new proposals are added, so the
		// added proposals are not in the removal set.
		foreach(Proposal pro in proposalList)
		{
			if(pro.channel.Equals(channelId))
			{
				proposalsChannel.Add(pro);
			}
		}
		
		foreach(string pid in newProposals)
		{
			if(proposalsDictionary.ContainsKey(pid))
			{
				proposalsDictionary[pid].channel = channelId;
				AddProposal( proposalsDictionary[pid] );
			}
		}
		
		foreach(Proposal pro in proposalsChannel)
		{
			RemoveProposal(pro);
		}
		
		// Re-points the cursor at the remembered proposal. If that proposal was removed,
		// currentProposalId keeps its old numeric value.
		for(int i=0;i<proposalList.Count;i++)
		{
			if(proposalList[i].id==newProposalSt)
			{
				currentProposalId = i;
			}
		}
		
		SaveProposals();
	}

	/* ------------------------------------------------------------------------- */

	public AcceptProposalResult GetAcceptProposalResult(Proposal proposal)
	{
		// Maps a proposal type to the scene the caller should open. Race and special types go to
		// 3D, FIX and LOOK_GARAGE go to the garage, BUY_CAR goes to the showroom, and everything
		// else is DONE.
		AcceptProposalResult gameLocation = AcceptProposalResult.DONE;
		switch(proposal.type)
		{
			case ProposalType.NONE:
			{// NONE
			}break;
		
			case ProposalType.CASH_IN:
			{// NONE
			}break;
		
			case ProposalType.JOIN_CHALLENGE:
			{// NONE
			}break;
		
			case ProposalType.CHALLENGE:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;

			case ProposalType.SHOWDOWN:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
		
			case ProposalType.SPECIAL_TIMEATTACK:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			
			case ProposalType.SPECIAL_FIRERING:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			
			case ProposalType.SPECIAL_SLALOM:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			
			case ProposalType.SPECIAL_CRASH:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			
			case ProposalType.SPECIAL_TWOWHEELS:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			case ProposalType.SPECIAL_DRIFT:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			case ProposalType.SPECIAL_BONUS:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			case ProposalType.SPECIAL_RAMP:
			{
				gameLocation = AcceptProposalResult.GOTO_3D;
			}break;
			
			case ProposalType.FIX:
			{
				gameLocation = AcceptProposalResult.GOTO_GARAGE;
			}break;
			
			case ProposalType.LOOK_GARAGE:
			{
				gameLocation = AcceptProposalResult.GOTO_GARAGE;
			}break;
			
			case ProposalType.BUY:
			{
				// BUY goes to the garage only when its first prize is not RESPECT. A BUY with no
				// prizes, or with a RESPECT first prize, is DONE.
				if(proposal.proposalPrizes.Count>0 && proposal.proposalPrizes[0].winType != WinType.RESPECT)
					gameLocation = AcceptProposalResult.GOTO_GARAGE;
			}break;
			
			case ProposalType.BUY_CAR:
			{
				gameLocation = AcceptProposalResult.GOTO_SHOWROOM;
			}break;
			
			case ProposalType.RESPECT:
			{// NONE
			}break;
		}
		
		return gameLocation;
	}

	/* ------------------------------------------------------------------------- */
	
	public AcceptProposalResult OnProposalAccepted (bool retry=false)
	{
		GameCore game = GameCore.Instance;
		Proposal proposal = GetProposalById(GetProposalId());

		// Accepting a 3D proposal other than the last lost one resets the loss streak. The counter
		// in OnProposalFailed therefore grows only across consecutive retries of the same
		// proposal.
		if(GetAcceptProposalResult(proposal)==AcceptProposalResult.GOTO_3D && lastLostProposalId!=proposal.id)
		{
			lastLostProposalId = string.Empty;
		}
		
		// Open 2nd & 3rd Showroom location
		if(proposal.id.Equals("M2"))
		{
			if( game._showroomLocked)
			{
				game._showroomLocked = false;
			}
		}
		
		else if(proposal.id.Equals("M3"))
		{
			if(game._garageLocked)
			{
				game._garageLocked = false;
			}
		}		
		
		proposalTryAgain = retry;

		game._char_max_priority = proposal.character.id;
		
		// A fresh accept resumes at the saved repetition count. A retry keeps n_current, so it
		// replays the same repetition.
		if(!retry)
		{
			proposal.n_current = proposal.n_done;
		}
		
		AcceptProposalResult gameLocation = GetAcceptProposalResult(proposal);
		
		//---------------
		
		game.ExecuteFunctions(proposal.code_onaccept);
		
		// The cost is charged only until the proposal has been played once. OnProposalDone and
		// OnProposalFailed set alreadyPlayed.
		float moneyRet = proposal.GetCost();
		if(moneyRet!=0 && !proposal.alreadyPlayed)
		{
			game.SpendMoney(Mathf.FloorToInt(moneyRet));
		}
		
		switch(proposal.type)
		{
			case ProposalType.NONE:
			{// NONE
			}break;
		
			case ProposalType.CASH_IN:
			{// NONE
			}break;
		
			case ProposalType.JOIN_CHALLENGE:
			{// NONE
			}break;
		
			case ProposalType.CHALLENGE:
			{
				game.GameplayType = Gameplay.GameplayType.RACE;
				
				// Outside a showdown, the opponent is the first listed pilot, or the proposal's
				// own character. Inside a showdown, it is the entry at index showdownRaceNum - 1
				// in the start proposal's shuffled pilots, resolved by its first letter.
				if(proposal.showdownProposalStart==null)
				{
					if(proposal.pilots.Count>0)
					{
						game.Enemy = game.proposalManager.GetCharacterById(proposal.pilots[0]);
					}
					else
					{
						game.Enemy = proposal.character;
					}
				}else{
					game.Enemy = GetCharacterByProposalId( proposal.showdownProposalStart.showdownPilotsRandomized[proposal.showdownRaceNum-1] );
				}
			}break;

			case ProposalType.SHOWDOWN:
			{
				game.GameplayType = Gameplay.GameplayType.RACE;
				game.Enemy = proposal.character;
			}break;
			
			case ProposalType.SPECIAL_TIMEATTACK:
			{
				game.GameplayType = Gameplay.GameplayType.TIMEATTACK;
			}break;

			case ProposalType.SPECIAL_FIRERING:
			{
				game.GameplayType = Gameplay.GameplayType.FIRERAMP;
			}break;
			
			case ProposalType.SPECIAL_SLALOM:
			{
				game.GameplayType = Gameplay.GameplayType.SLALOM;
			}break;
			
			case ProposalType.SPECIAL_CRASH:
			{
				game.GameplayType = Gameplay.GameplayType.HAYBALE;
			}break;
			
			case ProposalType.SPECIAL_TWOWHEELS:
			{
				game.GameplayType = Gameplay.GameplayType.TWOWHEELS;
			}break;
			
			case ProposalType.SPECIAL_BONUS:
			{
				game.GameplayType = Gameplay.GameplayType.BONUS;
			}break;
			
			case ProposalType.SPECIAL_DRIFT:
			{
				game.GameplayType = Gameplay.GameplayType.DRIFT;
			}break;
			
			case ProposalType.SPECIAL_RAMP:
			{
				game.GameplayType = Gameplay.GameplayType.RAMP;
			}break;
			
			case ProposalType.FIX:
			{
			}break;
			
			case ProposalType.BUY:
			{
			}break;
			
			case ProposalType.RESPECT:
			{
			}break;
		}

		// Shuffles the pilots by drawing uniformly from the remaining indexes, so each order is
		// equally likely. Each pick is stored at once under id + "_pilotsRand_" + position, and
		// InitializeProposalsLoop reloads those keys on the next start.
		if(proposal.showdown.Equals("SHOWDOWN_START"))
		{
			List<string> pilotsOnShowdown = proposal.pilots;
			proposal.showdownPilotsRandomized = new List<string>();
			List<int> indexes = new List<int>();
			for(int i=0;i<pilotsOnShowdown.Count;i++)
			{
				indexes.Add(i);
			}
			for(int i=0;i<pilotsOnShowdown.Count;i++)
			{
				// Random.Range with int arguments excludes the upper bound, so _index always stays
				// inside indexes.
				int _index = UnityEngine.Random.Range(0,indexes.Count);
				int value = indexes[_index];
				indexes.RemoveAt(_index);
				string val_2 = proposal.pilots[value];
				proposal.showdownPilotsRandomized.Add(val_2);
				EncryptedPlayerPrefs.SetString(proposal.id+"_pilotsRand_"+i,val_2);
				EncryptedPlayerPrefs.Save();
			}
		}
		
		game.SavePlayerPrefsStatus();
			
		SaveProposals();

		return gameLocation;
	}
		
	/* ------------------------------------------------------------------------- */

	public bool OnProposalDone()
	{
		GameCore game = GameCore.Instance;
		Proposal proposal = GetProposalById(GetProposalId());

		if(GetAcceptProposalResult(proposal)==AcceptProposalResult.GOTO_3D)
		{
			lastLostProposalId = string.Empty;
		}
		
		proposal.alreadyPlayed = true;
		bool completed = true;
		
		// A proposal is complete on its last repetition or at a showdown end. With n_times 3, the
		// attempts at n_current 0 and 1 only advance n_done, and the attempt at n_current 2
		// completes it.
		completed = proposal.n_current==proposal.n_times-1 || proposal.showdown.Equals("SHOWDOWN_END");
		
		if(completed)
		{
			OnProposalCompleted(proposal);
			
			if(proposal.showdown.Equals("SHOWDOWN_END"))
			{
				// At a showdown end, the stored pilot order is deleted, with the count taken from
				// the start proposal's list.
				for(int i=0;i<proposal.showdownProposalStart.showdownPilotsRandomized.Count;i++)
				{
					EncryptedPlayerPrefs.DeleteKey(proposal.id+"_pilotsRand_"+i);
				}
			}
			else if(proposal.type != ProposalType.JOIN_CHALLENGE && proposal.joinProposal==null && !proposal.showdown.Equals("SHOWDOWN_START"))
			{
				if(proposal.showdownRaceNum == 4)
				{
					GiveProposalPrize(proposal.showdownProposalStart, true);		
				}else
				{
					GiveProposalPrize(proposal, true);	
				}
			}
			else if(proposal.joinProposal!=null)
			{
				// A challenge linked from a JOIN_CHALLENGE pays the join proposal's prize instead
				// of its own.
				GiveProposalPrize(proposal.joinProposal, true);
			}
			
			// Any channel-change functions run only on completion, after the prize has been
			// handled.
			if(proposal.changeCannel.Count>0)
			{
				GameCore.Instance.ExecuteFunctions(proposal.changeCannel);
			}
		}
		else
		{
			// An unfinished repetition advances the saved count, so the next fresh accept starts
			// at n_current + 1.
			proposal.n_done = proposal.n_current+1;
		}
		
		game.SavePlayerPrefsStatus();
			
		SaveProposals();
		
		return completed;
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void OnEndEpisodeCheat()
	{
		// Works on a copy and walks next links breadth-first from the open proposals. Each round
		// looks for an entry starting with "#ChangeEpisode".
		List<Proposal> proposalList_copy = new List<Proposal> ();
		for(int i=0;i<proposalList.Count;i++)
		{
			proposalList_copy.Add(proposalList[i]);
		}
		while(true)
		{
			for(int i=0;i<proposalList_copy.Count;i++)
			{
				for(int j=0;j<proposalList_copy[i].next.Count;j++)
				{
					// When found, the open list is reduced to that single proposal, the cursor is
					// set to it, and the interface's reward and episode-change flow is started.
					if(proposalList_copy[i].next[j].StartsWith("#ChangeEpisode"))
					{
						proposalList = new List<Proposal>();
						proposalList.Add(proposalList_copy[i]);
						SetProposalId(0);
						HotRodInterface.Instance.SetupRewardProposalInfo(proposalList[0], true);// No Station
						HotRodInterface.Instance.proposalCompleted = true;
						HotRodInterface.Instance.StartChangeEpisode();
						return;
					}
				}
			}
			
			List<Proposal> tmp = new List<Proposal>();
			for(int i=0;i<proposalList_copy.Count;i++)
			{
				for(int j=0;j<proposalList_copy[i].next.Count;j++)
				{
					if( proposalsDictionary.ContainsKey(proposalList_copy[i].next[j]) )
					{
						// Each successor inherits its parent's channel before it joins the next
						// round of the walk.
						proposalsDictionary[proposalList_copy[i].next[j]].channel = proposalList_copy[i].channel;
						tmp.Add( proposalsDictionary[proposalList_copy[i].next[j]] );
					}
				}
			}
			proposalList_copy = new List<Proposal> ();
			for(int i=0;i<tmp.Count;i++)
			{
				proposalList_copy.Add(tmp[i]);
			}
		}
	}
	
	/* ------------------------------------------------------------------------- */
	
	public bool OnProposalFailed()
	{
		Proposal proposal = GetProposalById(GetProposalId());
		proposal.alreadyPlayed = true;
		
		int lostCounter = 0;
		// The counter grows only on consecutive failures of the same proposal. The first failure
		// stores 0, the second in a row 1, the third 2.
		if(lastLostProposalId.Equals(proposal.id))
		{
			lostCounter = EncryptedPlayerPrefs.GetInt(proposal.id+"_lostcount", 0)+1;
		}
		EncryptedPlayerPrefs.SetInt(proposal.id+"_lostcount", lostCounter);

		lastLostProposalId = proposal.id;
		
		bool completed = false;
			
		SaveProposals();
		
		// A failure never completes the proposal, so the result is always false.
		return completed;
	}
	
	/* ------------------------------------------------------------------------- */
	
	public Proposal GetRewardNegativeProposal(Proposal proposal)
	{
		Proposal proposalRewardNeg;
		// The loss counter modulo 3 chooses the consolation proposal. Counts 0, 3 and 6 give the
		// first reward id, and counts 1, 2, 4 and 5 give the second.
		int rewardCounter = EncryptedPlayerPrefs.GetInt(proposal.id+"_lostcount", 0) %3;
		
		if(rewardCounter < 1){
			proposalRewardNeg = GetProposalFromDictionaryById(firstRewardNegProposalId);
		}else if(rewardCounter <= 2){
			proposalRewardNeg = GetProposalFromDictionaryById(secondRewardNegProposalId);
		}else{
			proposalRewardNeg = GetProposalFromDictionaryById("F_BUY0");
		}
			
		return proposalRewardNeg;
	}
	
	/* ------------------------------------------------------------------------- */
	
	public int GetProposalLostCounter(Proposal proposal)
	{
		// The same modulo-3 value that GetRewardNegativeProposal uses to choose between its reward
		// ids.
		return EncryptedPlayerPrefs.GetInt(proposal.id+"_lostcount", 0) %3 ;
	}
	
	/* ------------------------------------------------------------------------- */
	
	public Proposal GetAlreadyWonProposalAux(Proposal proposal)
	{
		// The int overload of Random.Range excludes the upper bound, so every entry of
		// alreadyWonProposalAuxList can be chosen.
		Proposal proposalAux = GetProposalFromDictionaryById( alreadyWonProposalAuxList[UnityEngine.Random.Range(0, alreadyWonProposalAuxList.Count)] );
		return proposalAux;
	}
	
	/* ------------------------------------------------------------------------- */
	
	private void GiveProposalPrize(Proposal proposal, bool won)
	{
		// A prize is granted only the first time a proposal is won. A later call finds alreadyWon
		// set and does nothing.
		bool wonAlready = proposal.alreadyWon;
		
		if(won && !wonAlready)
		{
			proposal.alreadyWon = true;
			
			// Stars and crowns are not added to the game here. They wait in the pending lists
			// until OnStarsCollected or OnCrownsCollected.
			if(proposal.stars>0)
				starsProposals.Add(proposal);
			if(proposal.crowns>0)
				crownsProposals.Add(proposal);
			
			GameCore game = GameCore.Instance;
			// Part prizes apply to whichever vehicle the showroom has selected at this moment.
			VehicleInfo vehicleInfo = game.showRoom.selectedVehicle;
			foreach (ProposalPrize proposalPrize in proposal.proposalPrizes)
			{
				switch(proposalPrize.winType)
				{
					case WinType.NONE:
					{//NONE
					}
					break;
					
					case WinType.MONEY:
					{
						game.AddMoney(Mathf.FloorToInt((float) ((float)proposalPrize.value )));
					}
					break;
					
					case WinType.RESPECT:
					{
						game.Respect += proposalPrize.value;
					}
					break;
					
					case WinType.CONFSET:
					{
						if(proposalPrize.confsetType == VehicleInfo.ConfsetType.ENGINE){
							// Part prizes set the level to the prize value instead of adding to
							// it. An ENGINE prize of 2 gives engine level 2, even if the level was
							// higher before.
							vehicleInfo._engineLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.GEARBOX){
							vehicleInfo._gearboxLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.SUSPENSION){
							vehicleInfo._suspensionLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.BUMPERS){
							vehicleInfo._bumpersLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.WHEELS){
							vehicleInfo._wheelsLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.AIRSCOOP){
							vehicleInfo._airscoopLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.WINGS){
							vehicleInfo._wingsLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.BODYWORK){
							vehicleInfo._bodyWorkLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.TYRES){
							vehicleInfo._tyresLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.NITRO){
							vehicleInfo._nitroLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.STRENGTH_CONSUMABLE){
							vehicleInfo._strengthConsumableLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.FIX){
							// A FIX prize sets the selected vehicle's energy to 100 and ignores
							// the prize value.
							game.showRoom.selectedVehicle._energy = 100;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.LIVERY){
							vehicleInfo._liveryLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.DECAL){
							vehicleInfo._decalLevel = proposalPrize.value ;
						}else if(proposalPrize.confsetType == VehicleInfo.ConfsetType.DASHBOARD){
							vehicleInfo._dashBoardLevel = proposalPrize.value ;
						}
					}
					break;
				}
			}
		}
	}
	
	/* ------------------------------------------------------------------------- */
	
	public List<Proposal> StarsProposals
	{
		get {return starsProposals;}
	}
	
	public List<Proposal> CrownsProposals
	{
		get {return crownsProposals;}
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void OnStarsCollected(Proposal proposal)
	{
		GameCore game = GameCore.Instance;
		// The stars are added even if the proposal is not in the pending list, because List.Remove
		// does nothing when the item is absent.
		game.Stars += proposal.stars;
		starsProposals.Remove(proposal);
	}
	
	public void OnCrownsCollected(Proposal proposal)
	{
		GameCore game = GameCore.Instance;
		// Adds the crowns and removes the proposal from the pending list, with the same
		// absent-item behaviour as the stars method.
		game.AddCrowns(proposal.crowns);
		crownsProposals.Remove(proposal);
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void OnProposalCompleted (Proposal proposal)
    {
		// No duplicate check, so completing the same proposal twice stores its id twice.
		proposalsCompleted.Add (proposal.id);
    }
	
	/* ------------------------------------------------------------------------- */
	
	public void LoadNextProposals ()
	{
		// Replaces the current proposal with its successors. next[0] decides whether to add the
		// listed ids, evaluate a conditional, or run a directive.
		Proposal proposal = GetProposalById(GetProposalId());
		
		string channel = proposal.channel;
		
		List<string> newProposals = new List<string>();
		if(proposal.next.Count>0)
		{
			string firstNext_str = proposal.next[0];
			
			if(firstNext_str.StartsWith("#"))
			{
				if(firstNext_str.StartsWith("#IF"))
				{
					string condToSee = "THEN";
					string condNotToSee = "ELSE";
					int ifToSeeInt = firstNext_str.IndexOf(condToSee);
					int ifNotToSeeInt = firstNext_str.IndexOf(condNotToSee);
					// For "#IF(cond) THEN A2 ELSE B2", Substring(4) starts after "#IF(" and stops
					// before THEN, giving "cond) ". Trimming and dropping the last character
					// leaves "cond".
					string functionToSee = firstNext_str.Substring(4,ifToSeeInt-4);
					functionToSee = functionToSee.Trim();
					functionToSee = functionToSee.Substring(0,functionToSee.Length-1);
					// Takes the text between THEN and ELSE, " A2 ", and the text after ELSE, " B2
					// ". Both are trimmed below to give "A2" and "B2".
					string proposalToSee = firstNext_str.Substring(ifToSeeInt+condToSee.Length, ifNotToSeeInt - condToSee.Length - ifToSeeInt);
					string proposalNotToSee = firstNext_str.Substring(ifNotToSeeInt+condNotToSee.Length);
					functionToSee = functionToSee.Trim();
					proposalToSee = proposalToSee.Trim();
					proposalNotToSee = proposalNotToSee.Trim();
					
					if(GameCore.Instance.ExecuteFunction(functionToSee))
					{
						// A branch that starts with "#" is run as a function and adds no
						// proposals. Otherwise it is split on ';' into proposal ids.
						if(proposalToSee.StartsWith("#"))
							GameCore.Instance.ExecuteFunction(proposalToSee);
						else{
							char[] sep = {';'};
							string[] nextS = proposalToSee.Split(sep, StringSplitOptions.RemoveEmptyEntries);
							foreach (string nt in nextS)
							{
								newProposals.Add(nt.Trim());
							}
						}
					} else {
						//ELSE
						if(proposalNotToSee.StartsWith("#"))
							GameCore.Instance.ExecuteFunction(proposalNotToSee);
						else
						{
							char[] sep = {';'};
							string[] nextS = proposalNotToSee.Split(sep, StringSplitOptions.RemoveEmptyEntries);
							foreach (string nt in nextS)
							{
								newProposals.Add(nt.Trim());
							}
						}
					}
				}
				else
					GameCore.Instance.ExecuteFunction(proposal.next[0]);
			}
			else
			{
				// A plain next list is used as it stands, so all of its ids are candidates.
				newProposals = proposal.next;
			}
			foreach(string nextProposal in newProposals)
			{
				// Ids not in the dictionary are skipped. Each added proposal inherits the finished
				// proposal's channel.
				if(proposalsDictionary.ContainsKey(nextProposal))
				{
					proposalsDictionary[nextProposal].channel = channel;
					AddProposal( proposalsDictionary[nextProposal] );
				}
			}
		}
		
		GameCore game = GameCore.Instance;
		// The finished proposal's stored keys are erased and its flags reset before it leaves the
		// list. After sorting, the cursor goes back to 0, where the priority character's proposals
		// are.
		ClearPlayerPrefs(proposal);
		RemoveProposal(proposal);

		SortProposals();
		currentProposalId = 0;
		game.SavePlayerPrefsStatus();
			
		SaveProposals();
	}
	
	/* ------------------------------------------------------------------------- */
	
	public void OnProposalShown (Proposal proposal)
	{
		// Saves only on the first show, so showing a proposal again does not trigger another
		// write.
		if(!proposal.alreadyShown)
		{
			proposal.alreadyShown = true;
			SaveProposals();
		}
	}
	
	public void LoadOpponentConfigurations()
	{
		GameCore game = GameCore.Instance;
		Proposal proposal = GetProposalById(GetProposalId());
		
		// Runs the current proposal's opponent configuration functions through GameCore.
		game.ExecuteFunctions(proposal.opponent_configurations);
	}

	/* ------------------------------------------------------------------------- */
	
	public class Episode
	{
		public string id;
		public List<string> proposals;
		public string title;
		public string subTitle;
		/// <summary>
		/// Position among the Episode elements in the XML, set by ParseEpisodesXml.
		/// </summary>
		public int idx = 0;
	}
}
}
