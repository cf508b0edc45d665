/*
 * Handles the buttons of the share popup. The Twitter and Facebook handlers act only when the
 * release lands on the clip that took the mouse down. They then play a click, unload resources and
 * hand textToShare to the platform binding. Closing the popup runs a follow-up chosen by
 * sharePopupType, such as leaving the pub page to change episode, and re-locks input if it was
 * locked before the popup opened.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Norronor;
using UnityEngine;
using System.Collections.Generic;

public partial class HotRodInterface
{

	private void OnBtShareTwitterRelease( CEvent evt )
	{
		if( lastMouseDownTarget != evt.currentTarget )
			return;
		
		ReleaseCommonControls( evt.currentTarget as MovieClip );
		
		GameSounds.Instance.PlayClickSound();
		
		GameCore.Instance.OnUnloadResources();
			
		TWBindings.SendTweet( textToShare, "http://link.example/store" );
	}
	private void OnBtShareFacebookRelease( CEvent evt )
	{
		if( lastMouseDownTarget != evt.currentTarget )
			return;
		
		ReleaseCommonControls( evt.currentTarget as MovieClip );
		
		GameSounds.Instance.PlayClickSound();
		
		GameCore.Instance.OnUnloadResources();

		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add( "name", Localizations.Instance.getString( "fb_feed_name" ));
		dict.Add( "caption", Localizations.Instance.getString( "fb_feed_caption" ));
		dict.Add( "picture", "http://static.cdn.example/iphone/assets/hotrod/hotrod_icon.png" );
		dict.Add( "description", textToShare );
		dict.Add( "link", "https://www.facebook.com/examplepage");

		CodeTitans.JSon.JSonWriter writer = new CodeTitans.JSon.JSonWriter();
		// The feed's properties entry is sent as a JSON string, built from a nested dictionary
		// that holds one named link with its text and href.
		Dictionary<string, object> pro = new Dictionary<string, object>() { { "On Play Store", new Dictionary<string, string>() { { "text", "http://link.example/store" }, { "href", "http://link.example/store" } } } };
		writer.Write(pro);
		string properties = writer.ToString();		
		writer.Dispose();

		dict.Add( "properties", properties );
		
		FBBindings.OpenDialog( "feed", dict );
	}

	private void OnBtShareCloseRelease( CEvent evt )
	{
		if( lastMouseDownTarget != evt.currentTarget )
			return;
		
		HideSharePopup();
		switch( sharePopupType )
		{
			case SharePopupType.EpisodeCompleted :
				StartChangeEpisode();
				break;
			case SharePopupType.GameCompleted :
				break;
			case SharePopupType.CarBought :
				
				// A car still awaiting delivery locks input and stamps
				// showCarWithDeliveryPopupTimer with the current time instead of checking the
				// bought car right away.
				if( vehicleSetupController.vehicleInfo.IsWaitingForCarDelivery() )
				{
					LockInput();
					showCarWithDeliveryPopupTimer = TimeManager.Instance.MasterSource.TotalTime;
				}
				else
				{
					CheckBoughtCar();
				}
		
				break;
		}
		
		// Runs after the follow-up, so a popup that was opened while input was locked leaves input
		// locked again.
		if( !inputEnabledBeforeSharePopup )
			LockInput();
	}

	public void StartChangeEpisode()
	{
		mcCostOptions.visible = false;
		mcEventPanel.visible = false;
		mcEventDescription.visible = false;
		mcCharacter.visible = false;
		for( int i = 0; i < eventBtns.Count; ++i )
			eventBtns[ i ].visible = false;
		
		btLeft.visible = btRight.visible = false;
		
		// The exit animation's callback, PubPageAnimExitForChangeEpisode, shows the
		// changing-episode popup for the current episode once the pub page has left.
		OnPubPageAnimExit( PubPageAnimExitForChangeEpisode, false );
	}
	
	private void PubPageAnimExitForChangeEpisode()
	{
		ShowChangingEpisodePopup( GameCore.Instance.proposalManager.GetCurrentEpisode().id );
	}
}
