/*
 * Spawns, tracks and removes short animated flyer clips on the HUD. CreateFlyier builds the clip
 * for the requested type and positions it. It attaches the clip to the top control panel during a
 * race or to the stage otherwise, and records it in flyersList. The clip's "end" frame calls
 * StopFlyier, which finds the flyer again through userData, detaches it and drops it from the
 * list. Pause, unpause and clear all walk flyersList, so they reach a flyer only while it is in
 * that list.
 */
using System.Collections.Generic;
using System;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using DALTETEC.UI;
using DALTETEC.Core;
using DALTETEC.Norronor;
using UnityEngine;

public partial class HotRodInterface
{
	/// <summary>
	/// The passed object is filled in and returned itself rather than copied, so the caller's
	/// reference ends up holding the clip and the spawn time.
	/// </summary>
	public HotRodInterface.Flyier CreateFlyier( Flyier flyierOptions )
	{
		Flyier nFly = flyierOptions;
		float currTime = TimeManager.Instance.MasterSource.TotalTime;
		
		switch ( nFly.type )
		{
			
		case HotRodInterface.Flyier.FlyierType.Big:
			nFly.flyerMc = new MovieClip(HotRodSwfPath + "mcSvolazBigClass");
			break;
		case HotRodInterface.Flyier.FlyierType.Generic:
			nFly.flyerMc = new MovieClip(HotRodSwfPath + "mcSvolazGenericClass");
			// Generic flyers also put the text on the shadow field; the main text field and colour
			// are set in the shared block below.
			if(!nFly.flyerText.Equals( string.Empty ))
				nFly.flyerMc.getChildByName<MovieClip>("mcSvolazText").getChildByName<TextField>("tfTextShadow").text = nFly.flyerText;
			break;
		case HotRodInterface.Flyier.FlyierType.CountDown:
			nFly.flyerMc = new MovieClip(HotRodSwfPath + "mcSvolazCountDownClass");
			break;
		
		}
		nFly.spawnTime = currTime;
		nFly.flyerMc.x = nFly.x;
		nFly.flyerMc.y = nFly.y;
		// The pre-incremented counter gives each clip a distinct name; e.g. if flyerindex was 2
		// before a Big flyer, the clip is named "Big3".
		nFly.flyerMc.name = nFly.type + (++flyerindex).ToString();
		nFly.flyerMc.mouseEnabled = false;
		if(!nFly.flyerText.Equals( string.Empty ))
		{
			TextField txt = nFly.flyerMc.getChildByName<MovieClip>("mcSvolazText").getChildByName<TextField>("tfText");
			txt.text = nFly.flyerText;
			switch (nFly.flyerColor)
			{
			case HotRodInterface.Flyier.FlyerColors.Green:
				nFly.flyerMc.getChildByName<MovieClip>("mcSvolazText").colorTransform = Color.green;
				break;
			case HotRodInterface.Flyier.FlyerColors.White:
				nFly.flyerMc.getChildByName<MovieClip>("mcSvolazText").colorTransform = Color.white;
				break;
			case HotRodInterface.Flyier.FlyerColors.Red:
				nFly.flyerMc.getChildByName<MovieClip>("mcSvolazText").colorTransform = Color.red;
				break;
			}
		}
		
		// The container chosen here has to match the one StopFlyier and ClearFlyiers remove from,
		// and both of them also choose by State.
		if(State == IngamePage )
			mcControlTopPanel.addChild( nFly.flyerMc );
		else
			stage.addChildAt( nFly.flyerMc, 5);
		nFly.flyerMc.gotoAndPlay(1);
		flyersList.Add(nFly);
		// userData links the clip back to its Flyier, which is how StopFlyier recovers the flyer
		// from the frame event.
		nFly.flyerMc.userData = nFly;
		nFly.flyerMc.addFrameScript( "end", StopFlyier );
		return nFly;
	}
	public void StopFlyier( CEvent evt )
	{
		Flyier flyer = (evt.currentTarget as MovieClip).userData as Flyier;
   		flyer.flyerMc.gotoAndStop("end");
		if(State == IngamePage)
			mcControlTopPanel.removeChild( flyer.flyerMc );
		else 
			stage.removeChild(flyer.flyerMc);
		flyersList.Remove( flyer );
		flyer = null;
	}
	
	public void PauseFlyiers()
	{
		if( flyersList.Count > 0 )
		{
			foreach( Flyier f in flyersList )
			{
				f.flyerMc.stop();
			}
		}
	}
	
	public void UnpauseFlyiers()
	{
		if( flyersList.Count > 0 )
		{
			foreach( Flyier f in flyersList )
			{
				f.flyerMc.play();
			}
		}
	}
	
	public void ClearFlyiers()
	{
		foreach( Flyier f in flyersList )
		{
			if(State == IngamePage)
				mcControlTopPanel.removeChild( f.flyerMc );
			else 
				stage.removeChild( f.flyerMc );
		}
		
		flyersList.Clear();
	}
	
	public void HideFlyier( Flyier f )
	{
		if( f != null )
			f.flyerMc.visible = false;
	}

	/// <summary>
	/// Returns true when the stored time for this type is under one second before time, then stores
	/// time; e.g. stored 10.4 and time 11.0 gives true. A type with no stored entry returns false.
	/// </summary>
	private bool CheckSimultaneouslyFlyer( HotRodInterface.Flyier.FlyierType flyerType, float time )
	{
		bool returnValue = false;
		float lastTime;
		if( lastFlyerTime.TryGetValue( flyerType, out lastTime ))
		{
			if( time - lastTime < 1.0f )
				returnValue = true;
			lastFlyerTime[flyerType] = time;
		}
		return returnValue;
	}
}
