/*
 * Builds, switches and tears down the currency shop popup, and credits completed purchases.
 * ShowShopPopup calls InitShopPopup, which creates the popup clip once, adds it to the stage,
 * labels it and fills shopItems with six items for the chosen currency. Switching the currency tab
 * destroys the items and runs InitShopPopup again for the other currency. HideShopPopup hides the
 * clip, destroys the items and removes the clip from the stage. The coin and crown lot and cost
 * arrays are indexed in parallel by item position.
 */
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
	/// buttonIndex selects the lot in numberOfCoinsPerLot or numberOfCrownsPerLot, so it must be
	/// within that array. The amount is credited, the shop closes and the status bar is redrawn to
	/// show the new balance.
	/// </summary>
	public void InAppPurchaseCompleted( CurrencyType currencyType, int buttonIndex )
	{
		int payAmount = (currencyType == CurrencyType.Coins) ? numberOfCoinsPerLot[ buttonIndex ] : numberOfCrownsPerLot[ buttonIndex ];
			
		if( currencyType == CurrencyType.Coins )
			GameCore.Instance.AddMoney( payAmount );
		else
			GameCore.Instance.AddCrowns( payAmount );
		
		RemoveNoMoneyForAddonPopup();
		
		Instance.FillStatusBar();
	}
	
	private void RemoveNoMoneyForAddonPopup()
	{
		HideShopPopup();
	}
	
	private void InitShopElements( CurrencyType currType )
	{
		// Exactly six items, named mcItem1 to mcItem6, are built, so each lot and cost array needs
		// at least six entries. Item i takes its cost and amount from index i.
		for( int i = 0; i < 6; ++i )
		{
			MovieClip itemMc = mcShopPopup.getChildByName<MovieClip>("mcShopItemsGroup").getChildByName<MovieClip>("mcItem" + ( i + 1 ));
			int[] currencyTypes = ( currType == CurrencyType.Coins ) ? numberOfCoinsPerLot : numberOfCrownsPerLot;
			int[] currencyCosts = ( currType == CurrencyType.Coins ) ? coinsCosts : crownsCosts;
			ShopItem item = new ShopItem( itemMc, i, currType, currencyCosts[ i ], currencyTypes[ i ] );
			shopItems.Add( item );
		}
	}
	
	private void InitShopPopup( CurrencyType currType )
	{
		// The clip is created only once and reused on later openings and tab switches.
		if( mcShopPopup == null )
			mcShopPopup		= new MovieClip( hotRodSwfPath + "mcPanelShopClass" );
		
		// The layout size is the Android screen size in stage units; e.g. a screen 1280 wide at
		// scaleX 2 gives 640.
		mcShopPopup.getMovieClipLayout().localScreenSize = new Vector2( androidScreenWidth / stage.scaleX, androidScreenHeight / stage.scaleY );
		
		stage.addChild( mcShopPopup );
		
		mcShopPopup.getChildByName<MovieClip>("mcTitleShop").getChildByName<TextField>("tfText").text	= Localizations.Instance.getString( ( currType == CurrencyType.Coins ) ? "coins_shop" : "crowns_shop" );
		btShopCoins								= mcShopPopup.getChildByName<MovieClip>("mcShopCurrencyTab").getChildByName<MovieClip>("btToggleCoins");
		btShopCrowns							= mcShopPopup.getChildByName<MovieClip>("mcShopCurrencyTab").getChildByName<MovieClip>("btToggleCrowns");
		
		btShopCoins.getChildByName<TextField>("tfLabel").text	= Localizations.Instance.getString( "coins" );
		btShopCrowns.getChildByName<TextField>("tfLabel").text	= Localizations.Instance.getString( "crowns" );
		
		btToggleCoinsIcon  							= mcShopPopup.getChildByName<MovieClip>("mcShopCurrencyTab").getChildByName<MovieClip>("btToggleCoinsIcon");
		btToggleCoinsIcon.mouseEnabled				= false;
		btToggleCrownsIcon  						= mcShopPopup.getChildByName<MovieClip>("mcShopCurrencyTab").getChildByName<MovieClip>("btToggleCrownsIcon");
		btToggleCrownsIcon.mouseEnabled				= false;
		
		// Only the active currency's icon shows. Both icons have the mouse disabled, so they take
		// no pointer events away from the toggle buttons.
		btToggleCoinsIcon.visible					= ( currType == CurrencyType.Coins );
		btToggleCrownsIcon.visible 					= ( currType == CurrencyType.Crowns );
		
		btShopClose                                 = mcShopPopup.getChildByName<MovieClip>("btShopClose");
		
		SetupButton( btShopClose, OnBtShopCloseRelease );
		SetupToggleButton( btShopCrowns, OnBtShopCurrencyRelease );
		SetupToggleButton( btShopCoins, OnBtShopCurrencyRelease );
		
		// The active tab is held on its "dn" frame, which OnBtShopCurrencyRelease reads to ignore
		// taps on the tab already selected.
		if( currType == CurrencyType.Coins )
			btShopCoins.gotoAndStop( "dn" );
		else
			btShopCrowns.gotoAndStop( "dn" );
		
		InitShopElements( currType );
	}
	
	/// <summary>
	/// notEnough is an optional message; when it is empty the text label is hidden.
	/// </summary>
	private void ShowShopPopup( CurrencyType t, string notEnough = "" )
	{
		InitShopPopup( t );
		SetShopPopupText( notEnough );
		
		mcShopPopup.visible = true;		

		// On the start page the garage camera orbit is turned off so touches on the shop do not also
		// rotate the camera; HideShopPopup turns it back on.
		if( State == StartPage )
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = false;		
	}
	
	private void SetShopPopupText( string notEnough )
	{
		TextField label = mcShopPopup.getChildByName<MovieClip>("mcText").getChildByName<TextField>("tfText"); 
		label.visible   = !notEnough.Equals( string.Empty );
		label.textFormat.color = Color.red;
		label.text      = notEnough;
	}
	
	/// <summary>
	/// Item clips are destroyed on every close, so the next opening builds them afresh.
	/// </summary>
	private void HideShopPopup()
	{
		if( mcShopPopup != null )
			mcShopPopup.visible = false;
		
		OnDestroyShopItems();
		
		stage.removeChild( mcShopPopup );
				
		if( State == StartPage )
			GameObject.FindGameObjectWithTag("MainCamera").GetComponent<GarageCam>().camOrbit.enabled = true;		
	}
	
	private void OnDestroyShopItems()
	{
		for( int i = 0; i < shopItems.Count; ++i )
		{
			shopItems[ i ].DestroyMe();
		}
		
		shopItems.Clear();
	}
	
	
	/// <summary>
	/// Unlike the other handlers, this one does not compare against lastMouseDownTarget; it relies
	/// on the "dn" frame check instead.
	/// </summary>
	private void OnBtShopCurrencyRelease( CEvent evt )
	{
		MovieClip btn = evt.currentTarget as MovieClip;
		
		if( btn.currentLabel.Equals( "dn" ) )
			return;
		
		ReleaseCommonControls( btn );
		
		GameSounds.Instance.PlayClickSound();
		
		OnDestroyShopItems();
		
		if( btn == btShopCoins )
		{
			InitShopPopup( CurrencyType.Coins );
		}
		else
		{
			InitShopPopup( CurrencyType.Crowns );
		}
	}
	
	
	private void OnBtShopCloseRelease( CEvent evt )
	{
		if( lastMouseDownTarget != evt.currentTarget )
			return;
		
		MovieClip btn = evt.currentTarget as MovieClip;
		ReleaseCommonControls( btn );
		
		GameSounds.Instance.PlayClickSound();
		
		HideShopPopup();
	}
	
}
