/*
 * Drives the episode progress animation, the help popup, a debug panel for the SWF overlay
 * renderer and the Android back button. ShowNewEpisodeMembers builds one EpisodeElement per
 * episode character on two stage clips and chains their animations through frame scripts.
 * RemoveNewEpisodeElements later drops those elements and clips. The help popup is built on show
 * and discarded on hide. The back button goes first to an open blocking popup and otherwise to a
 * handler picked by the current State; the visibility properties at the end decide which popups
 * count as open.
 */
using System.Collections.Generic;
using System;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;


using UnityEngine;

using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Norronor;

public partial class HotRodInterface
{
	
	/// <summary>
	/// Creates the two clips only when they are missing, then centres them horizontally at 70% and
	/// 90% of screen height and adds them to the stage.
	/// </summary>
	private void InitNewEpisodeMembers()
	{
		if( mcEpisodeProgressAnim == null )
			mcEpisodeProgressAnim		= new MovieClip( charactersSwfPath + "mcEpProgressAnimClass" );
		if( mcEpisodeIconProgressBarAnim == null )
			mcEpisodeIconProgressBarAnim= new MovieClip( charactersSwfPath + "mcIconProgressAnimClass" );
		
		mcEpisodeProgressAnim.x		= ScreenWidth * 0.5f;
		mcEpisodeProgressAnim.y		= ScreenHeight* 0.7f;
		mcEpisodeProgressAnim.gotoAndStop( "start_alpha" );
		
		mcEpisodeIconProgressBarAnim.x = ScreenWidth * 0.5f;
		mcEpisodeIconProgressBarAnim.y = ScreenHeight* 0.9f;
		
		stage.addChild( mcEpisodeProgressAnim );
		stage.addChild( mcEpisodeIconProgressBarAnim );
	}
	
	private void ShowNewEpisodeMembers( int episodeId, string[] episodeCharacters )
	{
		bool isStoryMode = true;
		
		// isStoryMode is always true here, so this branch is taken only when episodeId is at or
		// above StatsPage; it removes and drops both clips without building anything.
		if( !isStoryMode || episodeId >= StatsPage)
		{
			stage.removeChild( mcEpisodeProgressAnim );
			stage.removeChild( mcEpisodeIconProgressBarAnim );
			mcEpisodeProgressAnim			= null;
			mcEpisodeIconProgressBarAnim	= null;
			return;
		}
		
		InitNewEpisodeMembers();
	
		episodeElements					= new List<EpisodeElement>();
		
		bool isSelected = true, isUnlocked = true;
		// Shifts the strip left by one offset per episode; e.g. episodeId 2 with an offset of 100
		// moves it 200 units left of centre.
		mcEpisodeProgressAnim.x -= episodeId * episodeCharsOffset;
		
		for( int i = 0; i < episodeCharacters.Length; ++i )
		{
			// Episodes up to and including episodeId are unlocked, and the element just after it
			// is flagged selected; e.g. with episodeId 1, elements 0 and 1 are unlocked and
			// element 2 is selected.
			isSelected  = (i == episodeId + 1);
			isUnlocked  = (i <= episodeId);
			
			MovieClip episodeIconProgressBar	= mcEpisodeIconProgressBarAnim.getChildByName<MovieClip>("mcIconProgressBar").getChildByName<MovieClip>("mcIconProgress" + (i+1));
			
			EpisodeElement newEp = new EpisodeElement( mcEpisodeProgressAnim.getChildByName<MovieClip>("mcEpisodeProgress"), i, episodeCharacters[ i ], isSelected, isUnlocked, episodeIconProgressBar );
			
			episodeElements.Add( newEp );
			
			// The list is rebuilt in order, so index i is the element just added; the current
			// episode's dot starts on its "selected" frame.
			if( i == episodeId )
				episodeElements[ i ].mcEpisodeDot.gotoAndStop( "selected" );
		}
	
		mcEpisodeProgressAnim.gotoAndPlay( "start_alpha" );
		// When the strip reaches "end", the selected dot moves from the current episode to the
		// next one, if there is one, and the icon bar starts its "end_alpha" fade.
		mcEpisodeProgressAnim.addFrameScript( "end", ( m ) => { 
				episodeElements[ episodeId ].mcEpisodeDot.gotoAndStop( "up" ); 
			if ( episodeId < episodeElements.Count - 1 )
				episodeElements[ episodeId + 1 ].mcEpisodeDot.gotoAndStop( "selected" );
			mcEpisodeIconProgressBarAnim.gotoAndPlay( "end_alpha" );
		}
		); 
		
		mcEpisodeIconProgressBarAnim.gotoAndPlay( "start_alpha" );
		// Stops the icon bar on the "end_alpha" frame once it gets there, holding it on that
		// frame.
		mcEpisodeIconProgressBarAnim.addFrameScript( "end_alpha", (n) => { 
		mcEpisodeIconProgressBarAnim.gotoAndStop( "end_alpha" );
		} );
	}
	
	private void RemoveNewEpisodeElements()
	{
		// Only indices below both episodeChars.Length and the list size are touched, so the two
		// lengths may differ.
		for( int i = 0; i < episodeChars.Length; ++i )
		{
			if( i < episodeElements.Count )
			{
				episodeElements[ i ].mcEpisode			= null;
				episodeElements[ i ].mcEpisodeDot		= null;
			}
		}
	
		episodeElements.Clear();
	
		stage.removeChild( mcEpisodeProgressAnim );
		stage.removeChild( mcEpisodeIconProgressBarAnim );
		mcEpisodeProgressAnim	= null;
		mcEpisodeIconProgressBarAnim = null;
	}
	
	private void ShowHelpPopup()
	{
		if( mcPopupHelp == null )
		{
			mcPopupHelp = new MovieClip( HotRodSwfPath + "mcPopupHelpClass" );
			
			// isTabletSku is a constant true, so the double background layer is hidden each time
			// the popup is created.
			bool isTabletSku = true;
			if( isTabletSku )
			{
				mcPopupHelp.getChildByName<MovieClip>("mcBg").getChildByName<MovieClip>("mcDoubleBg").visible = false;
			}
		}
		
		stage.addChild( mcPopupHelp );
		
		// Centred using Screen.width and Screen.height, the device size in pixels, rather than the
		// ScreenWidth and ScreenHeight used for the episode clips.
		mcPopupHelp.x = Screen.width * 0.5f;
		mcPopupHelp.y = Screen.height * 0.5f;
		
		mcPopupHelp.getChildByName<TextField>("tfTitle").text = Localizations.Instance.getString( "web_help_title" );
		mcPopupHelp.getChildByName<TextField>("tfHelp1").text = Localizations.Instance.getString( "web_help1" );
		mcPopupHelp.getChildByName<TextField>("tfHelpOr").text = Localizations.Instance.getString( "web_help_or" );
		mcPopupHelp.getChildByName<TextField>("tfHelp2").text = Localizations.Instance.getString( "web_help2" );
		mcPopupHelp.getChildByName<TextField>("tfHelp3").text = Localizations.Instance.getString( "web_help3" );
		mcPopupHelp.getChildByName<TextField>("tfHelpOr2").text = Localizations.Instance.getString( "web_help_or" );
		
		btPopupHelpContinue	= mcPopupHelp.getChildByName<MovieClip>("mcPopupHelpContinue");
		
		btPopupHelpContinue.getChildByName<TextField>("tfLabel").text = Localizations.Instance.getString( "btContinue" );
		
		SetupButton( btPopupHelpContinue, OnBtHelpContinueRelease );
	}
	
	private void HideHelpPopup()
	{
		// Closing help goes back to where it came from: during a race the popup layer is removed,
		// and on the options page the options panel is shown again.
		if( State == IngamePage )
			RemovePopup();
		else if( State == OptionsPage )
			mcOptionsPage.getChildByName<MovieClip>( "mcPanelOptions" ).visible = true;
		
		stage.removeChild( mcPopupHelp );
		// Clearing the field makes the next ShowHelpPopup build a fresh clip.
		mcPopupHelp = null;
	}
	
	private void OnBtHelpContinueRelease( CEvent evt )
	{
		if( lastMouseDownTarget != evt.currentTarget )
			return;
		
		GameSounds.Instance.PlayClickSound();
		
		MovieClip mc 	= evt.currentTarget as MovieClip;
		// Puts the button back on its "up" frame before the popup goes away.
		mc.gotoAndStop( "up" );
		
		HideHelpPopup();
	}
	
	/// <summary>
	/// Draws a full-screen row of five toggle buttons, each 128 pixels tall, for overlay renderer
	/// settings; each label names the state a click switches to. GUILayout calls work only during
	/// an OnGUI pass, and each Begin call must stay paired with its End call.
	/// </summary>
	public void GUIUpdate()
	{
		MovieClipOverlayCameraBehaviour uniSwfController = MovieClipOverlayCameraBehaviour.instance;
		
		// Without an overlay camera instance, nothing is drawn.
		if( null == uniSwfController )
			return;
		
	    GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
		GUILayout.BeginHorizontal();
		
	    if( uniSwfController.enabled )
	    {
	        if( GUILayout.Button( "uniSWF OFF", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.enabled = false;
	        }
	    }
	    else
	    {
	        if( GUILayout.Button( "uniSWF ON", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.enabled = true;
	        }
	    }
		
		if( uniSwfController.syncStageScalePerFrame )
	    {
	        if( GUILayout.Button( "syncScale OFF", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.syncStageScalePerFrame = false;
	        }
	    }
	    else
	    {
	        if( GUILayout.Button( "syncScale ON", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.syncStageScalePerFrame = true;
	        }
	    }
		
		if( uniSwfController.devEnableExperimentalRenderer )
	    {
	        if( GUILayout.Button( "exp rndr OFF", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.devEnableExperimentalRenderer = false;
	        }
	    }
	    else
	    {
	        if( GUILayout.Button( "exp rndr ON", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.devEnableExperimentalRenderer = true;
	        }
	    }
		
		if( uniSwfController.postRender )
	    {
	        if( GUILayout.Button( "postRender OFF", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.postRender = false;
	        }
	    }
	    else
	    {
	        if( GUILayout.Button( "postRender ON", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.postRender = true;
	        }
	    }
		
		if( uniSwfController.doubleBufferMesh )
	    {
	        if( GUILayout.Button( "doubleBufferMesh OFF", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.doubleBufferMesh = false;
	        }
	    }
	    else
	    {
	        if( GUILayout.Button( "doubleBufferMesh ON", GUILayout.Height( 128 ) ) )
	        {
	            uniSwfController.doubleBufferMesh = true;
	        }
	    }
		
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	
	public void AndroidOnBackButtonPressed( )
	{
		// While the purchase-processing popup is visible, the back button does nothing.
		if( IsInappProcessingPopupVisible )
			return;
		
		// Open popups are closed before any page handling: the shop first, then the repair popup.
		if( IsInAppPupupVisible ) 
		{
			ForceCloseInAppPopup();
		}
		else if( IsRepairPopupVisible ) 
		{
			ForceCloseRepairPopup();
		}
		else
		{
			// The numeric State picks the page handler; states 6 and 7 share one handler.
			switch( Instance.State )
			{
			case 0:
				OnAndroidBackButton_StartPage();
				break;
			case 5:
				OnAndroidBackButton_PubPage();
				break;
		
			case 6: 
			case 7:
				OnAndroidBackButton_GaragePage_ShowroomPage();
				break;
			
			case 2:
				OnAndroidBackButton_IngamePage();
				break;
			
			case 4:
				OnAndroidBackButton_RewardPage();
				break;
			// Any other state falls back to pressing the on-screen back button, and only when that
			// button exists and is visible.
			default:
				if( IsBackButtonVisible )
					SimulateButtonClick( btBack );
				break;
			}	
		}
	}
	
	/// <summary>
	/// Looks only at the popup clip, whereas most checks below also need their dismiss button to
	/// exist and be visible; bVal is always true.
	/// </summary>
	private bool IsInappProcessingPopupVisible
	{
		get
		{
			bool bVal = true;
			return mcInAppPopup != null && mcInAppPopup.visible == bVal;
		}
	}
	
	
	private bool IsInAppPupupVisible
	{
		get
		{
			bool bVal = true;
			return mcShopPopup != null && mcShopPopup.visible && btShopClose != null && btShopClose.visible == bVal;
		}
	}
	
	private bool IsRepairPopupVisible
	{
		get
		{
			bool bVal = true;
			return mcPopupRepair != null && mcPopupRepair.visible && btContinuePopupRepair != null && btContinuePopupRepair.visible == bVal;
		}
	}
	
	private bool IsRankingsPopupVisible
	{
		get
		{
			bool bVal = true;
			return mcGamecenterPopup != null && mcGamecenterPopup.visible && btCloseGamecenterPopup != null && btCloseGamecenterPopup.visible == bVal;
		}
	}
	
	/// <summary>
	/// True only when btBack exists and is visible, which the default branch of
	/// AndroidOnBackButtonPressed requires before simulating a click.
	/// </summary>
	private bool IsBackButtonVisible
	{
		get
		{
			bool bVal = true;
			
			return btBack != null && btBack.visible == bVal;
		}
	}
	
	private bool IsTutorialPopupVisible
	{
		get
		{
			bool bVal = true;
			return mcTutorialPopup != null && mcTutorialPopup.visible && btTutorialPopupButton != null && btTutorialPopupButton.visible == bVal;
		}
	}
	
	private bool IsNegativePubPopupVisible
	{
		get
		{
			bool bVal = true;
			return mcPopupNegativePubPage != null && mcPopupNegativePubPage.visible && mcPopupNegativePubPageOk != null && mcPopupNegativePubPageOk.visible == bVal;
		}
	}
	
	private bool IsRewardContinueButtonVisible
	{
		get
		{
			bool bVal = true;
			return btLeave != null && btLeave.visible == bVal;
		}
	}
	
	private bool IsRewardSharePopupVisible
	{
		get
		{
			bool bVal = true;
			return mcSocialPopup != null && mcSocialPopup.visible && btSocialClose != null && btSocialClose.visible == bVal;
		}
	}

}
