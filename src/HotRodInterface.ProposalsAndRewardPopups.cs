/*
 * Runs the pub page's proposal flow and the post-race reward screen for this UI controller. On the
 * pub page it plays the button animations in and out, moves through proposals, and checks the
 * chosen proposal's requirements before accepting it. An accepted proposal sends the player to the
 * 3D level, the showroom or the garage. On the reward screen it pays money for each evaluation
 * bar, updates profile totals and settles whether the proposal is completed. A negative popup
 * offers the garage, or spends one crown to mark a failed proposal bought. Shared class fields
 * link the steps: SetupRewardProposalInfo fills proposalFinished and proposalFinishedWithSuccess,
 * which SkipRewardAnimation then reads, and the "counted" and "done" flags keep each payout or
 * profile increment to a single pass.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.UI;
using Classes;

public partial class HotRodInterface : UIController
{
	#region Callbacks
	
	/// <summary>
	/// Plays all four pub page clips backwards to their "start" frame, where each frame script
	/// stops the clip and removes itself. The callback is fired only by mcDxBtnsPubPageAnim's
	/// script, so a scene load passed in here waits for that clip to finish rewinding. When
	/// withFade is true, the fade-out runs for 0.6 seconds alongside.
	/// </summary>
	private void OnPubPageAnimExit(System.Action callback,bool withFade = true)
	{
		if (withFade)
		{
			StartFadeOut(0.6f);
		}
		
		DisablePubPageButtons();
		
		mcBarBtGarageAnim.stop();
		mcBarBtGarageAnim.playBackwards();
		// The script sets itself back to null after stopping the clip. Without that, it would stay
		// attached and fire again the next time the clip passes "start", including during the
		// forward play in OnPubPageAnimEnter.
		mcBarBtGarageAnim.addFrameScript("start",delegate(CEvent n) 
		{
			mcBarBtGarageAnim.gotoAndStop("start");
			mcBarBtGarageAnim.addFrameScript("start",null);
		});
		
		mcBarBtShowroomAnim.stop();
		mcBarBtShowroomAnim.playBackwards();
		mcBarBtShowroomAnim.addFrameScript("start",delegate(CEvent n) 
		{
			mcBarBtShowroomAnim.gotoAndStop("start");
			mcBarBtShowroomAnim.addFrameScript("start",null);
		});
		
		mcDxBtnsPubPageAnim.stop();
		mcDxBtnsPubPageAnimWithCost.stop();
		
		mcDxBtnsPubPageAnim.playBackwards();
		mcDxBtnsPubPageAnimWithCost.playBackwards();
		
		mcDxBtnsPubPageAnim.addFrameScript("start",delegate(CEvent n) 
		{
			mcDxBtnsPubPageAnim.gotoAndStop("start");
			// This is the only place the callback runs; the other three clips only stop and clean
			// up.
			callback();
			mcDxBtnsPubPageAnim.addFrameScript("start",null);
		});
		mcDxBtnsPubPageAnimWithCost.addFrameScript("start",delegate(CEvent n) 
		{
			mcDxBtnsPubPageAnimWithCost.gotoAndStop("start");
			mcDxBtnsPubPageAnimWithCost.addFrameScript("start",null);
		});
	}
	
	/// <summary>
	/// Forward counterpart of OnPubPageAnimExit: each clip restarts at "start" and StopSPAnim is
	/// hooked on its "end" frame. When withFade is true, a 0.6 second fade-in runs at the same
	/// time.
	/// </summary>
	private void OnPubPageAnimEnter(System.Action callback,bool withFade = true)
	{
		if (withFade)
		{
			StartFadeIn(0.6f);
		}
		
		mcBarBtGarageAnim.gotoAndPlay("start");
		mcBarBtGarageAnim.addFrameScript("end",StopSPAnim);
		
		mcBarBtShowroomAnim.gotoAndPlay("start");
		mcBarBtShowroomAnim.addFrameScript("end",StopSPAnim);
		
		mcDxBtnsPubPageAnim.gotoAndPlay("start");
		mcDxBtnsPubPageAnim.addFrameScript("end",StopSPAnim);
		
		mcDxBtnsPubPageAnimWithCost.gotoAndPlay("start");
		mcDxBtnsPubPageAnimWithCost.addFrameScript("end",StopSPAnim);
	}
	
	/// <summary>
	/// Resets the pressed button's visuals, then loads the showroom straight from the unlock popup.
	/// </summary>
	private void OnBtPubUnlockPopupShowroom(CEvent evt)
	{
		GameCore gameCore = GameCore.Instance;
		DisplayObject targetMc = evt.currentTarget as MovieClip;
		
		ReleaseCommonControls(targetMc);
		
		gameCore.LoadShowRoom();
	}
    
	private void OnBtPubUnlockPopupLater(CEvent evt)
	{
		// Drops the pending unlocked-vehicle data before hiding the popup.
		unlockedVehicleInfo = null;
		
		DisplayObject targetMc = evt.currentTarget as MovieClip;
		
		ReleaseCommonControls(targetMc);
		
		HideUnlockedVehiclePopup();
	}
	
	/// <summary>
	/// Moves the selection one proposal left or right and wraps at both ends. It does this by
	/// faking a MOUSE_DOWN on the target proposal's "mcEvent" child, so selection goes through
	/// OnEventDown just like a direct tap. For example, with 4 proposals and current id 0, btLeft
	/// gives -1, which wraps to 3. With current id 3, btRight gives 4, which wraps to 0. eventBtns
	/// must be indexed by proposal id.
	/// </summary>
	private void OnPubBtLeftRightRelease(CEvent evt)
	{
		if (!inputEnabled)
		{
			return;
		}
		// The release only counts if it lands on the same control that got the mouse down.
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		
		MovieClip mc = evt.currentTarget as MovieClip;
		GameCore gameCore = GameCore.Instance;
		
		switch (mc.name)
		{
		case "btLeft":	
			int leftProposalId = gameCore.proposalManager.GetProposalId()-1;
			if (leftProposalId < 0)
			{
				leftProposalId = gameCore.proposalManager.ProposalsCount()-1;
			}

			CEvent newEvent = new CEvent(MouseEvent.MOUSE_DOWN);
			newEvent.currentTarget = eventBtns[leftProposalId].getChildByName<MovieClip>("mcEvent");
			OnEventDown(newEvent);
			break;
		case "btRight":
			int rightProposalId = gameCore.proposalManager.GetProposalId()+1;
			if (rightProposalId >= gameCore.proposalManager.ProposalsCount())
			{
				rightProposalId = 0;
			}

			CEvent newEvent2 = new CEvent(MouseEvent.MOUSE_DOWN);
			newEvent2.currentTarget = eventBtns[rightProposalId].getChildByName<MovieClip>("mcEvent");
			OnEventDown(newEvent2);
			break;
		}
	}
	
	private void OnBtBarNextRelease(CEvent evt)
	{
		if (!inputEnabled)
		{
			return;
		}
		// A non-zero _fadeEndTime means a fade is still running, and the press is ignored until it
		// ends.
		if (_fadeEndTime > 0)
		{
			return;
		}
		if (lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		
		// Clears any finished-proposal record left over from a previous reward screen before a new
		// proposal is accepted.
		proposalFinished = null;
		
		GameCore gameCore = GameCore.Instance;
		
		bool noMoreMoney = false;
		bool noMoreRespect = false;
		bool noAddon = false;
		bool noRequirements = false;
		bool noMission = false;
		bool noSpecificCarBought = false;
		bool noSpecificCarCurrent = false;
		string missingAddonName= string.Empty;
		
		System.Action OnAnimStopAction;
		
		Proposal currentProposal = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());
		
		//check requirements
		float cost = currentProposal.GetCost();
		// Challenges skip the money check. Respect is checked only when money is enough, because
		// of the else-if. FloorToInt truncates: a required_respect of 12.7 needs 12.
		if (cost > gameCore.Money && currentProposal.type != ProposalType.CHALLENGE)
		{
			noMoreMoney = true;
		}
		else if (Mathf.FloorToInt(currentProposal.required_respect) > gameCore.Respect)
		{
			noMoreRespect = true;
		}
		// Runs every requirement function, but only the first one that returns false sets a flag,
		// because the break sits inside the failure branch. For HasAddon, the function's first
		// parameter is kept as the addon name shown in the popup.
		if (currentProposal.requirements.Count > 0)
		{
			List<bool> executedFunctionValues = gameCore.ExecuteFunctions(currentProposal.requirements);
			for (int i=0; i<executedFunctionValues.Count; i++)
			{
				if (!executedFunctionValues[i])
				{
					string functionName = gameCore.GetFunctionName(currentProposal.requirements[i]);
					if (functionName == "HasMoney")
					{
						noMoreMoney = true;
					}
					else if (functionName == "HasRespect")
					{
						noMoreRespect = true;
					}
					else if (functionName == "HasAddon")
					{
						noAddon = true;
						
						List<string> methodParams = gameCore.GetFunctionParams(currentProposal.requirements[i]);
						missingAddonName = methodParams[0];
					}
					else if (functionName == "GenericLiveryEquipped" || functionName == "GenericDecalEquipped" || functionName == "GenericLiveryOwned" || functionName == "GenericDecalOwned")
					{
						noRequirements = true;
					}
					else if (functionName == "MissionDone")
					{
						noMission = true;
					}
					else if (functionName == "BoughtCar")
					{
						noSpecificCarBought = true;
					}
					else if (functionName == "CurrentCar")
					{
						noSpecificCarCurrent = true;
					}
					break;
				}
			}
		}
		
		// Popup priority is money, then respect, then missing addon, then livery or decal
		// requirements, then mission. BUY proposals skip the addon popup, because a missing addon
		// sends them to the garage further down.
		if (noMoreMoney)
		{
			GameSounds.Instance.PlayClickSound();
			ShowShopPopup(HotRodInterface.CurrencyType.Coins,Localizations.Instance.getString("popup_no_money"));
		}
		else if (noMoreRespect)
		{
			GameSounds.Instance.PlayClickSound();
			ShowPopupNegativePubPage(NegativePopupType.not_enough_respect,string.Empty);
		}		
		else if (noAddon && currentProposal.type != ProposalType.BUY)
		{
			GameSounds.Instance.PlayClickSound();
			ShowPopupNegativePubPage(NegativePopupType.not_have_addon,missingAddonName);
		}
		else if (noRequirements)
		{
			GameSounds.Instance.PlayClickSound();
			ShowPopupNegativePubPage(NegativePopupType.not_requirements,string.Empty);
		}
		else if (noMission)
		{
			GameSounds.Instance.PlayClickSound();
			ShowPopupNegativePubPage(NegativePopupType.not_completed_mission,string.Empty);
		}
		else if (gameCore.proposalManager.GetAcceptProposalResult(currentProposal) == Classes.ProposalManager.AcceptProposalResult.GOTO_3D && gameCore.showRoom.selectedVehicle._energy < 1)
		{			
			GameSounds.Instance.PlayClickSound();
			FillPopupRepairTexts(0);
			ShowPopupRepair();
		}
		else
		{
			// Money is recorded before acceptance, so the final branch can tell whether accepting
			// changed the balance and play the cash sound rather than a click.
			float money = gameCore.Money;
			
			Classes.ProposalManager.AcceptProposalResult acceptResult = gameCore.proposalManager.OnProposalAccepted(false);
			if (acceptResult == Classes.ProposalManager.AcceptProposalResult.GOTO_3D)
			{
				GameSounds.Instance.PlayGoClickSound();
				
				OnAnimStopAction = delegate() 
				{
					GameCore.Instance.LoadLevel();
				};
				OnPubPageAnimExit(OnAnimStopAction);
			}
			else if (acceptResult == Classes.ProposalManager.AcceptProposalResult.GOTO_SHOWROOM && (currentProposal.type != ProposalType.BUY_CAR || noSpecificCarBought))
			{
				showroomFromPage = PageFromSituation.showroomProposal;
				
				if (currentProposal.type == ProposalType.BUY_CAR)
				{
	                proposalToBuyCar = currentProposal;
					
					// The car model is read from the first parameter of the proposal's first
					// requirement and lowercased before the showroom lookup.
					List<string> functionParams = gameCore.GetFunctionParams(proposalToBuyCar.requirements[0]);
					string modelName = functionParams[0].ToLower();
					buyCarVehicleInfo = gameCore.showRoom.GetVehicleInfo(modelName);
				}
				
				GameSounds.Instance.PlayClickSound();
				
				OnAnimStopAction = delegate() 
				{
					GameCore.Instance.LoadShowRoom();
				};
				OnPubPageAnimExit(OnAnimStopAction);
			}
			else if (acceptResult == Classes.ProposalManager.AcceptProposalResult.GOTO_GARAGE && (currentProposal.type != ProposalType.BUY || noAddon))
			{
				// Both branches store the current proposal. LOOK_GARAGE proposals go into
				// proposalToLook and every other type into proposalToBuy, which tells the garage
				// what to do on arrival.
				if (currentProposal.type == ProposalType.LOOK_GARAGE)
				{
					proposalToLook = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());
				}
				else
				{
	                proposalToBuy = gameCore.proposalManager.GetProposalById(gameCore.proposalManager.GetProposalId());
				}
				garageFromPage = PageFromSituation.garageProposal;
				
				GameSounds.Instance.PlayClickSound();
				
				OnAnimStopAction = delegate() 
				{
					GameCore.Instance.LoadGarage();
				};
				OnPubPageAnimExit(OnAnimStopAction);
			}
			else
			{
				if (gameCore.Money != money)
				{
					GameSounds.Instance.PlayCashSound();
				}
				else
				{
					GameSounds.Instance.PlayClickSound();
				}
				
				// The proposal is finished on the pub page itself. OnProposalDoneIntoPub runs only
				// when the manager reports the proposal as done.
				bool proposalDone = gameCore.proposalManager.OnProposalDone();
				if (proposalDone)
				{
					OnProposalDoneIntoPub();
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike the other release handlers, this one does not check inputEnabled. It plays a click
	/// plus the change-mission sound through SendMessage.
	/// </summary>
	private void OnBtNotNowRelease(CEvent evt)
	{
		if(lastMouseDownTarget != evt.currentTarget)
		{
			return;
		}
		
		ReleaseCommonControls(evt.currentTarget as DisplayObject);
		GameSounds.Instance.PlayClickSound();
		
		offgameSoundsManager.SendMessage("PlayGeneralSound",HotRodOffgameSoundsManager.OffgameSound.ChangeMission);
	}
	
	/// <summary>
	/// Moves to new proposals only when the last reward left proposalCompleted true. The traces
	/// before and after log the change.
	/// </summary>
	public void LoadNextProposals()
	{
		GameCore gameCore = GameCore.Instance;
		gameCore.proposalManager.TraceProposals();
		
		if (proposalCompleted)
		{
			gameCore.proposalManager.LoadNextProposals();
		}
		
		gameCore.proposalManager.TraceProposals();
	}
	
	/// <summary>
	/// Keeps adding to the score even when the challenge text field does not exist yet; the label
	/// just isn't refreshed then.
	/// </summary>
	public void AddChallengeScore(int value)
	{
		challengeScore += value;
		if (tfChallengeCashValue != null)
		{
			tfChallengeCashValue.text = challengeScore.ToString();
		}
	}

	/// <summary>
	/// On success, proposalCompleted stays false here, and SkipRewardAnimation later sets it from
	/// OnProposalDone. On failure, the manager's OnProposalFailed decides at once whether the
	/// proposal still counts as completed.
	/// </summary>
	public void SetupRewardProposalInfo(Proposal proposal, bool success)
	{
		proposalFinished = proposal;
		proposalFinishedWithSuccess = success;
		
		GameCore gameCore = GameCore.Instance;

		if (proposalFinishedWithSuccess)
		{
			proposalCompleted = false;
		}
		else
		{
			proposalCompleted = gameCore.proposalManager.OnProposalFailed();
		}
	}
	
	#endregion Callbacks
	
	#region Init
	
	//Init: Init Interface elements
    private void InitNorronorLogo(MovieClip parent)
    {
        // mobileBuild is fixed at true, so the web logo is always hidden, even though its click
        // listener is still attached.
        bool mobileBuild = true;
		
		mcNorronorLogoWeb = parent.getChildByName<MovieClip>("mcNorronorWeb");
		
		mcNorronorLogoWeb.addEventListener(MouseEvent.CLICK, OnNorronorLogoRelease);
		
        mcNorronorLogoWeb.visible = !mobileBuild;
    }
	
    //Init: PublicReward
    private void InitPubRewardElements()
    {
		// Both right-button variants, plain and with cost, are parked at "start" so
		// OnPubPageAnimEnter can play them from the beginning.
		mcDxBtnsPubPageAnim = mcPubPage.getChildByName<MovieClip>("mcRightButtonAnim");
		mcDxBtnsPubPageAnim.gotoAndStop("start");
		mcDxBtnsPubPageAnimWithCost = mcPubPage.getChildByName<MovieClip>("mcRightButtonAnimBuy");
		mcDxBtnsPubPageAnimWithCost.gotoAndStop("start");
		
        btBarNext = mcDxBtnsPubPageAnim.getChildByName<MovieClip>("btNext");
		
		mcBarBtGarageAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtGarageAnim");
		mcBarBtGarageAnim.gotoAndPlay("start");
		mcBarBtGarageAnim.addFrameScript("end",StopSPAnim);
		
        InitNorronorLogo(mcPubPage);
		
        // Because mobileBuild is true, the else branch always runs. The mobile showroom clip is
        // shown, the web clip is hidden, and the garage clip stays visible.
        bool mobileBuild = true;
		
		if (!mobileBuild)
		{
			mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim").visible = false;
			mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb").visible = true;
			mcBarBtShowroomAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb");
			mcBarBtGarageAnim.visible = false;
		}
		else
		{
			mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim").visible = true;
			mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnimWeb").visible = false;
			mcBarBtShowroomAnim = mcPubPage.getChildByName<MovieClip>("mcBarBtShowroomAnim");
		}
		mcBarBtShowroomAnim.gotoAndPlay("start");
		mcBarBtShowroomAnim.addFrameScript("end",StopSPAnim);
		
		btLeft = mcPubPage.getChildByName<MovieClip>("btLeft");
		btRight = mcPubPage.getChildByName<MovieClip>("btRight");
		btLeft.visible = btRight.visible = false;
		
		mcRewFlag = mcPubPage.getChildByName<MovieClip>("mcRewFlag");
		mcRewFlag.visible = true;
		
		mcEventPanel = mcPubPage.getChildByName<MovieClip>("mcEventPanel");
		mcEventDescription = mcPubPage.getChildByName<MovieClip>("mcEventDescription");
		
		SetupPubChars(false);
		
		for (int i=0;i<eventBtns.Count;i++)
		{
			eventBtns[i].visible = false;
		}
		
		btLeft.visible = btRight.visible = false;
		mcPubPage.getChildByName<MovieClip>("mcCostOptions").visible = false;
		mcStarChar.visible = false;
    }
	
	/// <summary>
	/// Converts a bar value into money: 1 or more gives 5, 0.5 or more gives 2, 0.2 or more gives
	/// 1, and anything lower gives 0. For example, 0.75 gives 2 and 0.19 gives 0. Values above 1
	/// still give 5.
	/// </summary>
	private int GetRewardBarScore(float barValue)
	{
		int rewardValue = 0;
		if (barValue >= 1)
		{
			rewardValue = 5;
		}
		else if (barValue >= 0.5f)
		{
			rewardValue = 2;
		}
		else if (barValue >= 0.2f)
		{
			rewardValue = 1;
		}
		return rewardValue;
	}
	
	private void OnRewardShare(CEvent evt)
	{
        if(!inputEnabled)
        {
            return;
        }
        ShowSocialPopup();
    }
	
	/// <summary>
	/// Ends the reward screen at once. Each bar whose animation has not been credited yet jumps to
	/// its final value and pays GetRewardBarScore. For example, if start and shift were already
	/// counted and control, safety and speed are 1, 0.3 and 0.1, the player gets 5 + 1 + 0 = 6. All
	/// counted flags are then set, so a second call pays nothing more.
	/// </summary>
	public void SkipRewardAnimation(SkipRewardAnimSituation _skipRewardAnimSituation)
	{
        if(!inputEnabled)
        {
            return;
        }
        GameCore gameCore = GameCore.Instance;
		
		if (!rewardStartBarCounted)
		{
			mcRewBarStart.SetBarValue(startEvaluation);
			gameCore.AddMoney(GetRewardBarScore(startEvaluation));
		}
		if (!rewardShiftBarCounted)
		{
			mcRewBarShift.SetBarValue(shiftEvaluation);
			gameCore.AddMoney(GetRewardBarScore(shiftEvaluation));
		}		
		if (!rewardControlBarCounted)
		{
			mcRewBarControl.SetBarValue(controlEvaluation);
			gameCore.AddMoney(GetRewardBarScore(controlEvaluation));
		}
		if (!rewardSafetyBarCounted)
		{
			mcRewBarSafety.SetBarValue(safetyEvaluation);
			gameCore.AddMoney(GetRewardBarScore(safetyEvaluation));
		}
		if (!rewardSpeedBarCounted)
		{
			mcRewBarSpeed.SetBarValue(speedEvaluation);
			gameCore.AddMoney(GetRewardBarScore(speedEvaluation));
		}
		
		rewardStartBarCounted =
		rewardShiftBarCounted = 
		rewardControlBarCounted = 
		rewardSafetyBarCounted = 
		rewardSpeedBarCounted = true;
		
		// Each profile total goes up once per reward screen, guarded by its own flag. An
		// evaluation of 1 or more also counts as a perfect start or gear change.
		if (!userProfileStartContemplated)
		{
			userProfileStartContemplated = true;
			
			gameCore.userProfile.totalStart++;
			if (startEvaluation >= 1)
			{
				gameCore.userProfile.totalPerfectStart++;
			}
		}
		
		if (!userProfileChangeGearCounted)
		{
			userProfileChangeGearCounted = true;
			
			gameCore.userProfile.totalChangeGear++;
			if (shiftEvaluation >= 1)
			{
				gameCore.userProfile.totalPerfectChangeGear++;
			}
		}
		
		FillStatusBar();

		skipRewardAnimSituation = _skipRewardAnimSituation;
		
		rewardEnterTime = - 1;
		
		gameCore.SavePlayerPrefsStatus();
		
		// Once the reward has been accomplished, a later call only runs the done action and clears
		// the skip situation.
		if (rewardAccomplishedDone)
		{
			DoProposalDoneInRewardAction();
			skipRewardAnimSituation = SkipRewardAnimSituation.none;
			return;
		}
		
		if (skipRewardAnimSituation != SkipRewardAnimSituation.none)
		{
			// rewardProposalPrizeDone makes sure the prize is settled only once.
			// OnProposalDoneInReward runs whatever OnProposalDone returns, and that result is
			// stored in proposalCompleted for LoadNextProposals.
			if (proposalFinishedWithSuccess && !rewardProposalPrizeDone)
			{
				rewardProposalPrizeDone = true;
				
				proposalCompleted = gameCore.proposalManager.OnProposalDone();
				if (proposalCompleted)
				{
					if (!proposalAlreadyWon)
					{
						OnProposalDoneInReward();
					}
					else
					{
						OnProposalDoneInReward();
					}
				}
				else
				{
					OnProposalDoneInReward();
				}
			}
			
			rewardAccomplishedDone = true;
			// A failed proposal runs its done action right away. A successful one runs it on a
			// later call, through the rewardAccomplishedDone branch above.
			if (!proposalFinishedWithSuccess)
			{
				DoProposalDoneInRewardAction();
			}
			rewardEnterTime = - 1;
		}
			
		gameCore.SavePlayerPrefsStatus();
		gameCore.proposalManager.SaveProposals();
	}
	
	/// <summary>
	/// Only bars that pay money are queued, so bars worth nothing never count toward
	/// rewardBarScoreIdMax. When the queue reaches that size, the timestamp is recorded and the
	/// index is reset to 0 to start the payout sequence.
	/// </summary>
	public void OnRewardBarAnimEnd(RewardBarScoreAnim rewardBarScoreAnim)
	{
		if (rewardBarScoreAnim.moneyToWin > 0)
		{
			rewardBarScoreList.Add(rewardBarScoreAnim);
			if (rewardBarScoreList.Count >= rewardBarScoreIdMax)
			{
				rewardBarScoreTime = TimeManager.Instance.MasterSource.TotalTime;
				rewardBarScoreId = 0;
			}
		}
	}
	
	/// <summary>
	/// The prize clip is created the first time and reused after that; each call relabels it "+N"
	/// and adds it to the stage again. The start time and position are recorded so its later
	/// movement can be worked out from them.
	/// </summary>
	private void StartGiveProposalPrizeAnim(Vector2 pos,int valueToWin)
	{
		if (rewardProposalPrizeMc == null)
		{
			rewardProposalPrizeMc = new MovieClip(hotRodSwfPath + "mcRewardBigWinsAnimClass");
		}

		rewardProposalPrizeMc.getChildByName<MovieClip>("mcRewWin").getChildByName<TextField>("tfLabel").text = "+" + valueToWin.ToString();
		
		stage.addChild(rewardProposalPrizeMc);

		rewardProposalPrizeMc.x = pos.x;
		rewardProposalPrizeMc.y = pos.y;

		rewardProposalPrizeTime = TimeManager.Instance.MasterSource.TotalTime;
		rewardProposalPrizeStartPos = pos;
	}
	
	#region Negative Reward Popup
	
	private void NegativeRewardPopupResume(CEvent evt)
	{
		HideNegativeRewardPopup();
	}
	private void NegativeRewardPopupGoToGarage(CEvent evt)
	{
		GameCore gameCore = GameCore.Instance;

		gameCore.LoadGarage();
	}
	private void NegativeRewardPopupLater(CEvent evt)
	{
		HideNegativeRewardPopup();
	}
	/// <summary>
	/// Does nothing if the popup was never created or is already hidden. If input was locked when
	/// the popup opened, it is locked again here.
	/// </summary>
	private void HideNegativeRewardPopup()
	{
		if (mcPopupRewardNegative == null)
		{
			return;
		}
		if (!mcPopupRewardNegative.visible)
		{
			return;
		}
		mcPopupRewardNegative.visible = false;
        mustShowRewardNegativePopup = false;
        if(!inputEnabledBeforeRewardNegativePopup)
        {
            LockInput();
        }
	}
	
	/// <summary>
	/// Costs exactly one crown, matching the "1" shown on the buy button. Paying marks the finished
	/// proposal bought and sets proposalCompleted to true, so LoadNextProposals will move on.
	/// Without enough crowns it opens the shop and hides the popup directly, leaving
	/// mustShowRewardNegativePopup and the input state unchanged.
	/// </summary>
	private void NegativeRewardPopupBuyMission(CEvent evt)
	{
		GameCore gameCore = GameCore.Instance;
		if (gameCore.Crowns >= 1)
		{
			gameCore.SpendCrowns(1);
			gameCore.SavePlayerPrefsStatus();
			
			FillStatusBar();

			comingFromReward = true;
			
			proposalFinished.bought = true;
			OnProposalBoughtInReward();
			proposalCompleted = true;
			HideNegativeRewardPopup();
		}
		else
		{
			ShowShopPopup(CurrencyType.Crowns,Localizations.Instance.getString("popup_no_crowns"));
			mcPopupRewardNegative.visible = false;
		}
	}
	
	/// <summary>
	/// A lostCount of zero or less does nothing. The current input state is saved before unlocking,
	/// so HideNegativeRewardPopup can restore the lock later. Only counts of 1 and 2 set a frame
	/// and wire buttons; any other positive count shows the popup as it is.
	/// </summary>
	private void ShowNegativeRewardPopup(int lostCount)
	{
		if (lostCount > 0)
		{
            this.inputEnabledBeforeRewardNegativePopup = this.inputEnabled;
            this.UnlockInput();
			if (mcPopupRewardNegative == null)
			{
				mcPopupRewardNegative = new MovieClip(hotRodSwfPath + "mcPopupRewardNegativeClass");
			}
			
			stage.addChild(mcPopupRewardNegative);
			mcPopupRewardNegative.visible = true;
			mcPopupRewardNegative.x = ScreenWidth * 0.5f;
			mcPopupRewardNegative.y = ScreenHeight * 0.5f;
			
			// On the first loss, frame 1 suggests improving the car and offers the garage. On the
			// second loss, frame 2 offers skipping the mission for one crown.
			if (lostCount == 1)
			{
				mcPopupRewardNegative.gotoAndStop(1);
			
				mcPopupRewardNegative.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("improve_your_car");
				
				MovieClip btResume = mcPopupRewardNegative.getChildByName<MovieClip>("btResume");
				btResume.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("later");
				SetupButton(btResume,NegativeRewardPopupResume);
				
				MovieClip btExit = mcPopupRewardNegative.getChildByName<MovieClip>("btExit");
				btExit.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("btGarage");
				SetupButton(btExit,NegativeRewardPopupGoToGarage);
			}
			else
			if (lostCount == 2)
			{
				mcPopupRewardNegative.gotoAndStop(2);
			
				mcPopupRewardNegative.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText").text = Localizations.Instance.getString("want_skip_mission");
				
				MovieClip btLater = mcPopupRewardNegative.getChildByName<MovieClip>("btLater");
				btLater.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("later");
				SetupButton(btLater,NegativeRewardPopupLater);
				
				MovieClip btBuy = mcPopupRewardNegative.getChildByName<MovieClip>("btBuy");
				btBuy.getChildByName<MovieClip>("mcPriceLabel").getChildByName<TextField>("tfBuyPrice").text = "1";
				btBuy.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString("buy");
				SetupBuyButton(btBuy,NegativeRewardPopupBuyMission);
                this.SetShadowScale(btBuy);
			}
		}
	}
	#endregion Negative Reward Popup
	#endregion Init
}
