/*
 * Runs the HotRodInterface singleton's Update from LateUpdate once ready is set. Start sets it
 * only when an instance already exists, switching it to the loading page, and also notifies a
 * Preloader if present. OnStart sets it always, creating an interface if none exists, and clears
 * the in-game flag.
 */
using UnityEngine;
using pumpkin.ui;

using DALTETEC.Norronor;

public class UICameraBehaviour : MonoBehaviour
{
	protected pumpkin.ui.UserInputHelper userHelper = null;
	
	protected bool ready = false;

	private void Start()
	{
		Preloader pre = (Preloader)FindObjectOfType(typeof(Preloader));
		
		if (pre != null)
		{
			pre.OnMainLevelLoaded();
		}
		
		if (HotRodInterface.Instance != null)
		{
			ready = true;
			HotRodInterface.Instance.State = HotRodInterface.LoadingPage;
		}
	}
	
	public void OnStart()
	{
		ready = true;
		
		HotRodInterface interf;
		if (HotRodInterface.Instance == null)
		{
			interf = new HotRodInterface();
		}
		else
		{
			interf = HotRodInterface.Instance;
		}

        // Tells norronor we're out of game
        MCUtilsBindings.SetInGameFlag(false);
	}

	private void LateUpdate()
	{
		if (ready == false)
		{
			return;
		}
		
		HotRodInterface.Instance.Update();
	}
}
