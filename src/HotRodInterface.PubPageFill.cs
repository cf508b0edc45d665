/*
 * Fills the pub page for the proposal that the game's proposal manager marks as current.
 * FillPubPage resets tutorial timers and settles any pending star collections, then refreshes the
 * status bar and shows the proposal's character, stars and description. It then maps the proposal
 * to a pub event key and writes the title, target and prize fields and the action button for that
 * key. Last, it starts the star-won or cash-in animation, reports the proposal as shown and wires
 * both buttons to the same release handler. FillStatusBar and UpdateStatusBarEnergy also work on
 * their own to redraw the credits and the energy bar.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;
using DALTETEC;
using DALTETEC.Core;
using DALTETEC.UI;
using CodeTitans.JSon;

using System.Collections.Generic;
using Classes;

public partial class HotRodInterface : UIController {

	/// <summary>
	/// Show pub proposal popup.
	/// </summary>
	public void ShowPubProposalPopup()
	{
		//init state
		mcEventPanel.visible = true;
		// Both panels are made visible but fully transparent, so they start from alpha zero.
		mcEventDescription.visible = true;
		mcEventPanel.alpha = 0.0f;
		mcEventDescription.alpha = 0.0f;
		// The master clock's total time is kept as the reference point for the popup's blend.
		pubProposalPopupBlendTime = TimeManager.Instance.MasterSource.TotalTime;
		
		ProposalManager manager = GameCore.Instance.proposalManager;
		
		// GetProposalId gives the current id, which is resolved to its Proposal object.
		Proposal proposal = manager.GetProposalById ( manager.GetProposalId() );
		string characterId = proposal.character.id;
	}
	
	public void FillStatusBar() {
		GameCore gc = GameCore.Instance;
		// Energy bar
		float energy = gc.showRoom.selectedVehicle._energy;
		// On the reward page, until the repair popup has been shown, the bar shows the stored
		// energyOnStart instead of the vehicle's current energy.
		if ( base.State == RewardPage && !rewardRepairPopupShowed ) {
			energy = energyOnStart;
		}
		
		// Socre, Credits
		tfCrowns.text = gc.Crowns.ToString();
		tfMoney.text = gc.Money.ToString();
		
		// Energy is rounded before display, so the label shows a whole number: 73.6 becomes 74 and
		// then "74%".
		UpdateStatusBarEnergy( Mathf.RoundToInt( energy ) );
	}
	
	private void UpdateStatusBarEnergy( float energy ) {
		tfDamage.text = energy.ToString() + "%";
		
		// A percentage becomes a 0..1 scale (74 gives 0.74), clamped to a tiny positive value so
		// scaleX is never set to zero or below.
		float scale = energy * 0.01f;
		if ( scale < 0.00001f ) {
			scale = 0.00001f;
		}
		
		mcRepairClip.scaleX = scale;
		// The orange car is clipped to a rectangle as wide and tall as the repair clip, read after
		// its scale is set, and its top is half the clip's height above mcCarOrange's y.
		mcCarOrange.clipRect = new Rect( mcCarOrange.x,
		                                mcCarOrange.y - mcRepairClip.height * 0.5f,
		                                mcRepairClip.width,
		                                mcRepairClip.height );
	}
	
	private void FillPubPage() {
		GameCore gc = GameCore.Instance;
		// Every condition below that tests savingData reads this local value.
		bool savingData = true;
		
		// Each timer is reset to -1 to mean "not scheduled"; the checks here and elsewhere in this
		// method only test for values above zero.
		buyCarVehicleInfo = null;
		moveCrown = false;
		tutorialStarsWonTime = -1.0f;
		tutorialUnlockTime = -1.0f;
		tutorialClickOnMapTime = -1.0f;
		
		if ( gc._tutorialUnlock && gc.proposalManager.proposalList.Count > 1 && savingData ) {
			// The unlock tutorial is scheduled two seconds ahead, and only when more than one
			// proposal exists.
			tutorialUnlockTime = TimeManager.Instance.MasterSource.TotalTime + 2f;
		}
		
		if ( !savingData && gc._tutorialClickOnMap && gc.proposalManager.MissionDone( "B4" ) ) {
			LockInput();
			tutorialClickOnMapTime = TimeManager.Instance.MasterSource.TotalTime + 0.75f;
		}
		
		// Input stays locked whenever an unlock tutorial has been scheduled above.
		if ( tutorialUnlockTime > 0f ) {
			LockInput();
		}
		
		ProposalManager pManager = GameCore.Instance.proposalManager;
		// The loop runs over a copy, so any change OnStarsCollected makes to StarsProposals does
		// not change which proposals get visited.
		List<Proposal> pList = new List<Proposal>();
		for( int i=0; i<pManager.StarsProposals.Count; ++i )
		{
			pList.Add( pManager.StarsProposals[i] );
		}
		for( int i=0; i<pList.Count; ++i )
		{
			pManager.OnStarsCollected( pList[i] );
		}
		
		// The status bar is refreshed after the star collections, so it shows their effect.
		FillStatusBar();
		
		
		ProposalManager manager = gc.proposalManager;
		
		Proposal proposal = manager.GetProposalById ( manager.GetProposalId() );
		// The character clip uses the character id as its frame label.
		mcCharacter.gotoAndStop( proposal.character.id );
		
		float t = 0.0f;
		// The progress t is zero for proposals run at most once; otherwise it is n_done / n_times,
		// e.g. 2 of 5 runs gives 0.4. The float casts avoid integer division, which would give 0.
		if ( proposal.n_times <= 1 ) {
			t = 0.0f;
		} else {
			t = (float)proposal.n_done / (float)proposal.n_times;
		}
		SetCharacterStars( proposal.starsTot, proposal.starsStep, t, proposal.n_times );
		
		tfCharLabel.text = proposal.GetDescr();
		// The label is centred vertically on its own height and then raised by a further 7 units.
		tfCharLabel.y = -tfCharLabel.height * 0.5f - 7f;
		
		//Behaviours in the pub page depending on the Proposal Type
		
		int cost = proposal.GetCost();
		
		//Required Respect for this proposal, if there's none, it's 0.
		int required_respect = proposal.required_respect;
		// A "HasRespect" requirement overrides the proposal's own required_respect with its first
		// parameter. If several match, the last one wins, and int.Parse throws on a parameter that
		// is not a number.
		if ( proposal.requirements.Count > 0 ) {
			for ( int i = 0; i < proposal.requirements.Count; ++i ) {
				string name = gc.GetFunctionName( proposal.requirements[ i ] );
				if ( name == "HasRespect" ) {
					required_respect = int.Parse( gc.GetFunctionParams( proposal.requirements[ i ] )[ 0 ] );
				}
			}
		}
		
		//Showdown
		bool showdown = proposal.showdownRaceNum > 0 || proposal.showdown == "SHOWDOWN_START";
		
		List<ProposalPrize> prizes = proposal.proposalPrizes;
		
		// The start proposal uses its own prizes, while later showdown races use the prizes of
		// their start proposal. A join proposal's prizes override both choices.
		if ( showdown ) {
			if ( proposal.showdown == "SHOWDOWN_START" ) {
				prizes = proposal.proposalPrizes;
			} else {
				prizes = proposal.showdownProposalStart.proposalPrizes;
			}
		}
		
		if ( proposal.joinProposal != null ) {
			prizes = proposal.joinProposal.proposalPrizes;
		}
		
		// pubEvent stays empty when nothing matches, including showdown race numbers outside 1..4.
		// The switch below has no empty case, so the fields keep the defaults set before it.
		string pubEvent = string.Empty;
		
		// The showdown check comes before the type checks, so a showdown proposal never reaches
		// the type branches.
		if ( showdown ) {
			if ( proposal.showdown.Equals( "SHOWDOWN_START" ) ) {
				pubEvent = "showdownStart";
			} else if ( proposal.showdown.Equals( "SHOWDOWN_END" ) ) {
				pubEvent = "cash_in";
			} else {
				switch( proposal.showdownRaceNum ) {
					case 1:
						pubEvent = "showdown1";
						break;
					case 2:
						pubEvent = "showdown2";
						break;
					case 3:
						pubEvent = "showdown3";
						break;
					case 4:
						pubEvent = "showdown4";
						break;
				}
				
			}
		} else if ( proposal.type == ProposalType.CHALLENGE ) {
			pubEvent = "challenge";
			if ( proposal.hard ) {
				pubEvent = "hardchallenge";
			}
		} else if ( proposal.type == ProposalType.JOIN_CHALLENGE ) {
			pubEvent = "joinchallenge";
		} else if ( proposal.type == ProposalType.SPECIAL_TIMEATTACK ) {
			pubEvent = "timeAttack";
		} else if ( proposal.type == ProposalType.SPECIAL_CRASH ) {
			pubEvent = "crash";
		} else if ( proposal.type == ProposalType.SPECIAL_SLALOM ) {
			pubEvent = "dodge";
		} else if ( proposal.type == ProposalType.SPECIAL_RAMP ) {
			pubEvent = "ramp";
		} else if ( proposal.type == ProposalType.SPECIAL_FIRERING ) {
			pubEvent = "firering";
		} else if ( proposal.type == ProposalType.SPECIAL_TWOWHEELS ) {
			pubEvent = "twowheels";
		} else if ( proposal.type == ProposalType.SPECIAL_DRIFT ) {
			pubEvent = "drift";
		} else if ( proposal.type == ProposalType.SPECIAL_BONUS ) {
			pubEvent = "bonus";
		} else if ( proposal.type == ProposalType.LOOK_GARAGE ) {
			// LOOK_GARAGE splits on whether the looked-for item type falls in the Vanities
			// category.
			ItemsCategories category = GetCategoryFromItemType( proposal.look_what );
			if ( category == ItemsCategories.Vanities ) {
				pubEvent = "lookVanities";
			} else {
				pubEvent = "lookMech";
			}
		} else if ( proposal.type == ProposalType.FIX ) {
			pubEvent = "fix";
		} else if ( proposal.type == ProposalType.TALK_STATIC ) {
			pubEvent = "talkLoop";
		} else if ( proposal.type == ProposalType.TALK ) {
			// A TALK proposal whose first requirement is a "#MissionDone" call lists those
			// missions. Otherwise a positive respect need picks "talkRespect", and anything else
			// is plain "talk". "talkRespect" has no case in the switch below.
			if ( proposal.requirements.Count > 0 && proposal.requirements[ 0 ].StartsWith( "#MissionDone" ) ) {
				pubEvent = "talkWithRequirements";
			} else if ( required_respect > 0 ) {
				pubEvent = "talkRespect";
			} else {
				pubEvent = "talk";
			}
		} else if ( proposal.type == ProposalType.BUY  ) {
			// BUY reads the first prize, so a BUY proposal must have at least one prize.
			if ( proposal.proposalPrizes[ 0 ].winType == WinType.RESPECT ) {
				pubEvent = "buyRespect";
			} else {
				pubEvent = "buyRequest";
			}
		} else if ( proposal.type == ProposalType.BUY_CAR  ) {
			pubEvent = "buy_car";
		} else if ( proposal.type == ProposalType.CASH_IN  ) {
			pubEvent = "cash_in";
		}
		
		
		
		// The cost panel goes back to frame 1 and every element is made visible again. Each case
		// then hides what it does not use, so nothing hidden by an earlier fill stays hidden.
		mcCostOptions.gotoAndStop(1); 
		TextField a, b, c;
		MovieClip mcPrizeValue;
		
		a = mcCostOptions.getChildByName<TextField>( "tfLabelTitle" );
		b = mcCostOptions.getChildByName<TextField>( "tfLabelTarget" );
		c = mcCostOptions.getChildByName<TextField>( "tfLabelPrize" );
		
		mcPrizeValue = mcCostOptions.getChildByName<MovieClip>( "mcValue" );
		mcPrizeValue.gotoAndStop( 1 );
		
		mcCostOptions.visible = true;
		mcDxBtnsPubPageAnim.visible = true;
		mcDxBtnsPubPageAnimWithCost.visible = true;
		
		a.visible = true;
		b.visible = true;
		c.visible = true;
		mcPrizeValue.visible = true;
		
		Character character;
		string pilotIdName;
		List<string> missions;
		List<bool> missionsDone;
		bool allMissionsDone;
		string showData;
		
		// Each case fills title a, target b and prize label c. Cases with a price hide
		// mcDxBtnsPubPageAnim and fill btBarNextWithCost's price and label. The other cases hide
		// mcDxBtnsPubPageAnimWithCost and relabel btBarNext.
		switch ( pubEvent ) {
			case "challenge":
				// The opponent is the first listed pilot when there is one; otherwise it is the
				// proposal's own character.
				if ( proposal.pilots.Count > 0 ) {
					character = manager.GetCharacterById( proposal.pilots[ 0 ] );
				} else {
					character = proposal.character;
				}
				
				// Repeatable proposals show a run counter, e.g. n_done 1 of n_times 3 gives "2/3".
				// Single-run proposals show nothing after the title.
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "easy_challenge" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "opponent" ) + " " + character.name.ToUpper();
				c.text = Localizations.Instance.getString( "prize" );
				// The prize value comes from the first prize, so prizes must hold at least one
				// entry here.
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
			
			case "hardchallenge":
				if ( proposal.pilots.Count > 0 ) {
					character = manager.GetCharacterById( proposal.pilots[ 0 ] );
				} else {
					character = proposal.character;
				}
				
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "hard_challenge" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "opponent" ) + " " + character.name.ToUpper();
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
				
			case "joinchallenge":
				if ( proposal.pilots.Count > 0 ) {
					character = manager.GetCharacterById( proposal.pilots[ 0 ] );
				} else {
					character = proposal.character;
				}
				
				a.text = Localizations.Instance.getString( "hard_challenge" );
				b.text = Localizations.Instance.getString( "opponent" ) + " " + character.name.ToUpper();
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnim.visible = false;
				// The proposal's cost is written into the price label of the cost button.
				btBarNextWithCost.getChildByName<MovieClip>( "mcPriceLabel" ).getChildByName<TextField>( "tfBuyPrice" ).text = cost.ToString();
				btBarNextWithCost.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "join" );
				
				SetShadowScale( btBarNextWithCost );
				break;
			
			case "timeAttack":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_time_attack" ) + " " + pilotIdName;
				// timeLimit holds one entry per run and is indexed by n_done, so it needs at least
				// n_done + 1 entries. StringUtils turns the milliseconds into a time string.
				b.text = Localizations.Instance.getString( "time" ) + " " + StringUtils.MillisecondsToTime( proposal.proposalObjective.timeLimit[ proposal.n_done ], true );
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "run" );
				break;
				
			case "crash":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_crash" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "boxes_to_crash" ) + " " + proposal.proposalObjective.minObjective[ proposal.n_done ].ToString();
				// Crash targets take two lines: the box count, then the time limit.
				b.text += "\n";
				b.text += Localizations.Instance.getString( "time" ) + " " + StringUtils.MillisecondsToTime( proposal.proposalObjective.timeLimit[ proposal.n_done ], true );
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "crash" );
				break;
			
			case "dodge":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_slalom" ) + " " + pilotIdName;
				// minObjective is indexed by n_done, like timeLimit, giving each run its own
				// target.
				b.text = Localizations.Instance.getString( "pins_to_avoid" ) + " " + proposal.proposalObjective.minObjective[ proposal.n_done ].ToString();
				b.text += "\n";
				b.text += Localizations.Instance.getString( "time" ) + " " + StringUtils.MillisecondsToTime( proposal.proposalObjective.timeLimit[ proposal.n_done ], true );
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "dodge" );
				break;
			
			case "ramp":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_jump" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "meters_to_jump" ) + " " + proposal.proposalObjective.minObjective[ proposal.n_done ].ToString();
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "ramp" );
				break;
				
			case "twowheels":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_two_wheels" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "meters_twowheels" ) + " " + proposal.proposalObjective.minObjective[ proposal.n_done ].ToString();
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "two_wheels" );
				break;
				
			case "drift":
				pilotIdName = proposal.n_times > 1 ? ( proposal.n_done + 1 ).ToString() + "/" + proposal.n_times.ToString() : string.Empty;
				a.text = Localizations.Instance.getString( "special_drift" ) + " " + pilotIdName;
				b.text = Localizations.Instance.getString( "meters_drift" ) + " " + proposal.proposalObjective.minObjective[ proposal.n_done ].ToString();
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "drift" );
				break;
			
			case "buy_car":
				a.text = Localizations.Instance.getString( "talk" );
				b.text = Localizations.Instance.getString( "buy" ) + " \n";
				
				// The first parameter of the first requirement is taken as the vehicle id and
				// lowercased before the show room lookup.
				missions = gc.GetFunctionParams( proposal.requirements[ 0 ] );
				b.text += gc.showRoom.GetVehicleInfo( missions[ 0 ].ToLower() ).name;
				
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				allMissionsDone = true;
				// ExecuteFunctions returns one result per requirement. All true makes the button
				// read "done", otherwise "ok"; an empty requirement list counts as all done.
				missionsDone = gc.ExecuteFunctions( proposal.requirements );
				for ( int i = 0; i < missionsDone.Count; ++i ) {
					if ( ! missionsDone[ i ] ) {
						allMissionsDone = false;
					}
				}
				
				if ( allMissionsDone ) {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "done" );
				} else {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "ok" );
				}
				
				break;
			
			case "talkWithRequirements":
				a.text = Localizations.Instance.getString( "talk" );
				b.text = Localizations.Instance.getString( "get_crowns_from" ) + " \n";
				
				missions = gc.GetFunctionParams( proposal.requirements[ 0 ] );
				
				for ( int i = 0; i < missions.Count; ++i ) {
					// Only the first character of each mission parameter is used as a character
					// id. Names are joined with " & ", so three parameters give "X & Y & Z".
					b.text += manager.GetCharacterById( missions[ i ].Substring( 0, 1 ) ).name;
					if ( i < missions.Count - 1 ) {
						b.text += " & ";
					}
				}
				
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				allMissionsDone = true;
				missionsDone = gc.ExecuteFunctions( proposal.requirements );
				for ( int i = 0; i < missionsDone.Count; ++i ) {
					if ( ! missionsDone[ i ] ) {
						allMissionsDone = false;
					}
				}
				
				if ( allMissionsDone ) {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "done" );
				} else {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "ok" );
				}
				
				break;
			
			// Both button groups are hidden, so the page offers no next action for this event.
			case "talkLoop":
				a.text = Localizations.Instance.getString( "talk" );
				b.text = Localizations.Instance.getString( "new_event_coming" );
				
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnim.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				break;
			
			case "talk":
				a.text = Localizations.Instance.getString( "talk" );
				b.text = Localizations.Instance.getString( "ok_to_continue" );
				
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "ok" );
				break;
			
			case "buyRequest":
				a.text = Localizations.Instance.getString( "buy" );
				// The item line combines the first prize's confsetType, the localized word for
				// level and the prize value.
				showData = prizes[ 0 ].confsetType.ToString() + " " + Localizations.Instance.getString( "level" ) + " " + prizes[ 0 ].value.ToString();
				b.text = Localizations.Instance.getString( "item" ) + " " + showData;
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				allMissionsDone = true;
				missionsDone = gc.ExecuteFunctions( proposal.requirements );
				for ( int i = 0; i < missionsDone.Count; ++i ) {
					if ( ! missionsDone[ i ] ) {
						allMissionsDone = false;
					}
				}
				
				if ( allMissionsDone ) {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "done" );
				} else {
					btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "buy" );
				}
				break;
			
			case "showdownStart":
				if ( proposal.pilots.Count > 0 ) {
					character = manager.GetCharacterById( proposal.pilots[ 0 ] );
				} else {
					character = proposal.character;
				}
				
				// A showdown start shows no target line; joining costs the proposal's cost, shown
				// on the cost button.
				a.text = Localizations.Instance.getString( "showdown" ) + " " + Localizations.Instance.getString( "join" );
				b.visible = false;
				c.text = Localizations.Instance.getString( "prize" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnim.visible = false;
				btBarNextWithCost.getChildByName<MovieClip>( "mcPriceLabel" ).getChildByName<TextField>( "tfBuyPrice" ).text = cost.ToString();
				btBarNextWithCost.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "join" );
				
				SetShadowScale( btBarNextWithCost );
				break;
				
			case "showdown1":
				a.text = Localizations.Instance.getString( "showdown_1" );
				// Race numbers start at 1, so race 1 reads index 0 of the start proposal's
				// randomized pilot list. Each entry is a proposal id that is resolved to its
				// character.
				b.text = Localizations.Instance.getString( "opponent" ) + ": " + manager.GetCharacterByProposalId( proposal.showdownProposalStart.showdownPilotsRandomized[ proposal.showdownRaceNum - 1 ] ).name;
				c.text = Localizations.Instance.getString( "final_price" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
			
			case "showdown2":
				a.text = Localizations.Instance.getString( "showdown_2" );
				b.text = Localizations.Instance.getString( "opponent" ) + ": " + manager.GetCharacterByProposalId( proposal.showdownProposalStart.showdownPilotsRandomized[ proposal.showdownRaceNum - 1 ] ).name;
				c.text = Localizations.Instance.getString( "final_price" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
			
			case "showdown3":
				a.text = Localizations.Instance.getString( "showdown_3" );
				b.text = Localizations.Instance.getString( "opponent" ) + ": " + manager.GetCharacterByProposalId( proposal.showdownProposalStart.showdownPilotsRandomized[ proposal.showdownRaceNum - 1 ] ).name;
				c.text = Localizations.Instance.getString( "final_price" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
			
			case "showdown4":
				a.text = Localizations.Instance.getString( "showdown_4" );
				b.text = Localizations.Instance.getString( "opponent" ) + ": " + manager.GetCharacterByProposalId( proposal.showdownProposalStart.showdownPilotsRandomized[ proposal.showdownRaceNum - 1 ] ).name;
				c.text = Localizations.Instance.getString( "final_price" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "race" );
				break;
				
			case "showdownEnd":
				a.text = Localizations.Instance.getString( "showdown" );
				b.visible = false;
				c.text = Localizations.Instance.getString( "final_price" );
				mcPrizeValue.getChildByName<TextField>( "tfValue3" ).text = prizes[ 0 ].value.ToString();
				mcDxBtnsPubPageAnimWithCost.visible = false;
				
				btBarNext.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "cash_in" );
				break;
			
			case "cash_in":
				// Cash-in stores the proposal in proposalFinished, then calls
				// OnProposalAccepted(false) before OnProposalDone, whose result is kept in
				// proposalCompleted. All labels and both button groups are hidden, which leaves
				// room for the cash-in animation.
				cashInCompleted = false;
				proposalFinished = proposal;
				
				manager.OnProposalAccepted( false );
				proposalCompleted = manager.OnProposalDone();
				
				a.visible = false;
				b.visible = false;
				c.visible = false;
				mcPrizeValue.visible = false;
				mcDxBtnsPubPageAnimWithCost.visible = false;
				mcDxBtnsPubPageAnim.visible = false;
				break;
			
		}
		
		// This runs after every case, so the title text is final when its position is checked.
		CheckDoubleLinePosition( a, 23f, -36.05f );
		
		// The star animation runs once per star step. The flag is set at once, so filling the page
		// again does not replay it.
		if ( proposal.starsStep > 0 && !proposal.starsDoneShowed ) {
			LockInput();
			
			proposal.starsDoneShowed = true;
			
			// For starsStep 2, mcStar3 is switched off and mcStar2 becomes the animated star. A
			// missing clip for the next star is skipped.
			MovieClip mcStarChar = this.mcStarChar.getChildByName<MovieClip>( "mcStar" + ( proposal.starsStep + 1 ) );
			
			if ( mcStarChar != null ) {
				mcStarChar.gotoAndStop( "off" );
			}
			starWonAnimTime = TimeManager.Instance.MasterSource.TotalTime;
			// The event button is picked by the current proposal id, and its star is hidden while
			// the animation flies.
			MovieClip eventBtn = eventBtns[ gc.proposalManager.currentProposalId ];
			eventStarMc = eventBtn.getChildByName<MovieClip>( "mcEvent" ).getChildByName<MovieClip>( "mcStarAnim" );
			eventStarMc.visible = false;
			// The start position adds up the offsets of every nested clip, from the pub page down
			// to the event star, to get stage coordinates.
			starWonEventStarMcPos = new Vector2( mcPubPage.x + mcMap.x + eventBtn.x + eventBtn.getChildByName<MovieClip>( "mcEvent" ).x + eventStarMc.x, mcPubPage.y + mcMap.y + eventBtn.y + eventBtn.getChildByName<MovieClip>( "mcEvent" ).y + eventStarMc.y );
			starWonAnimStarMc = this.mcStarChar.getChildByName<MovieClip>( "mcStar" + proposal.starsStep );
			
			int n_times = proposal.n_times;
			// A proposal stored by the cash-in case supplies the description and run count shown
			// during the animation.
			if ( proposalFinished != null ) {
				tfCharLabel.text = proposalFinished.GetDescr();
				n_times = proposalFinished.n_times;
			}
			// The stars are drawn one step back at full progress, so the won star can be animated
			// into place.
			SetCharacterStars( proposal.starsTot, proposal.starsStep - 1 , 1.0f, n_times );
			
			// The animation clip is built on first use and reused after that; it is added to the
			// stage again on each call.
			if ( starWonAnimMc == null ) {
				starWonAnimMc = new MovieClip( hotRodSwfPath + "mcAnimMapStarWinClass" );
			}
				
			stage.addChild( starWonAnimMc );
			starWonAnimMc.x = starWonEventStarMcPos.x;
			starWonAnimMc.y = starWonEventStarMcPos.y;
			
		} else if ( proposal.type == ProposalType.CASH_IN ) {
			LockInput();
			StartCashInAnim( TimeManager.Instance.MasterSource.TotalTime );
		}
		
		// The shown proposal is looked up again by the current id instead of reusing proposal.
		manager.OnProposalShown( manager.GetProposalById ( manager.GetProposalId() ) );
		// Both the plain button and the cost button call OnBtBarNextRelease; which one the player
		// sees depends on the button group left visible above.
		SetupButton( btBarNext, OnBtBarNextRelease );
		SetupBuyButton( btBarNextWithCost, OnBtBarNextRelease );
		SetShadowScale( btBarNextWithCost );
	}
}
