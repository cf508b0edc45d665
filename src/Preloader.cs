using DALTETEC.Core;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using pumpkin.display;
using pumpkin.events;



[AddComponentMenu("HotRod/Preloader")]
public class Preloader : MonoBehaviour
{
	protected 	Stage 			stage;
	
	protected 	MovieClip		mcFill;
	protected 	MovieClip		mcGradient;
	protected 	MovieClip		mcLogoLoader;
	protected 	MovieClip		mcLoadingBar;

	//	Scene Loader
    protected  	AsyncOperation	asyncLoad;
	protected	bool			startLoadingBar;
	
	protected bool done;

    public bool canProcede;

	protected HotRodNewsIntegration newsIntegration;

	protected NorronorAPIManager mcApiManager;

	protected bool billingSupported;
	
	#region SINGLETON

	protected static Preloader instance = null;

    public static Preloader Instance
	{
		get { return instance; }
	}
	
	public HotRodNewsIntegration NewsIntegration
	{
		get { return newsIntegration; }
	}
	
    #endregion SINGLETON

	public static void LogInGetJar ()
	{
		Dictionary<string, GetJar.Android.SDK.Unity.Pricing> priceDictionary = new Dictionary<string, GetJar.Android.SDK.Unity.Pricing>();
		
		priceDictionary.Add("purchase_money_0", new GetJar.Android.SDK.Unity.Pricing(110));
		priceDictionary.Add("purchase_money_1", new GetJar.Android.SDK.Unity.Pricing(220));
		priceDictionary.Add("purchase_money_2", new GetJar.Android.SDK.Unity.Pricing(560));
		priceDictionary.Add("purchase_money_3", new GetJar.Android.SDK.Unity.Pricing(1780));
		priceDictionary.Add("purchase_money_4", new GetJar.Android.SDK.Unity.Pricing(6110));
		priceDictionary.Add("purchase_crowns_0", new GetJar.Android.SDK.Unity.Pricing(110));
		priceDictionary.Add("purchase_crowns_1", new GetJar.Android.SDK.Unity.Pricing(220));
		priceDictionary.Add("purchase_crowns_2", new GetJar.Android.SDK.Unity.Pricing(560));
		priceDictionary.Add("purchase_crowns_3", new GetJar.Android.SDK.Unity.Pricing(1120));
		priceDictionary.Add("purchase_crowns_4", new GetJar.Android.SDK.Unity.Pricing(1780));
		priceDictionary.Add("purchase_crowns_5", new GetJar.Android.SDK.Unity.Pricing(2890));
		
		GetJarAndroidManager.Instance.StartUserAuth(priceDictionary);
	}


	public bool IsBillingSupported
	{
		get { return billingSupported; }
	}


	protected void billingSupportEvent()
	{
		billingSupported = true;
	}
	
	
	protected bool firstFrame = true;
    
    private void Awake()
	{
		Asserts.Assert(null == instance);
		
		instance = this;

		newsIntegration = new HotRodNewsIntegration();

		if (1 == EncryptedPlayerPrefs.GetInt("showInter", 0))
		{
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.norronor.hotrod.HotRodActivity"))
			{
				playerClass.CallStatic("unityShowInterstitial");
			}
		}else{
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.norronor.hotrod.HotRodActivity"))
			{
				playerClass.CallStatic("unityForceHasShownInter");
			}
		}
		EncryptedPlayerPrefs.SetInt("showInter", 1);
	}

	
	
	private void OnDestroy()
	{
		Asserts.Assert(this == instance);
		
		instance = null;
	}
	
	private void Start()
	{
		if (HotRodSocial.Instance.IsLoggedIn == false ){
			HotRodSocial.Instance.Login();
		}
		
		InitPreloader(1);
		firstFrame = true;
		
		done = false;

		LogInGetJar ();
		
		DontDestroyOnLoad(gameObject);
	}
	
	
	private IEnumerator LoadLevel()
	{		
        asyncLoad = Application.LoadLevelAsync("hot_rod");
		
		yield return new WaitForEndOfFrame();
		
		startLoadingBar = true;
		
        yield return asyncLoad;
		
		asyncLoad = null;
		
		// Creates the interface and opens the start page once hot_rod is loaded.
		((UICameraBehaviour)FindObjectOfType(typeof(UICameraBehaviour))).OnStart();
		HotRodInterface.Instance.OnStart();
		
		yield return new WaitForEndOfFrame();
		
		stage.removeChild(mcGradient);
		stage.removeChild(mcFill);
		stage.removeChild(mcLogoLoader);
		
		mcGradient = null;
		mcFill = null;
		mcLogoLoader = null;
		mcLoadingBar = null;
		
		done = true;
	}
	
	
	public void InitPreloader(int frame)
	{
        ScaleStage();
		
        mcFill = new pumpkin.display.MovieClip("Flash/preloader.swf:mcFillClass");
        mcGradient = new pumpkin.display.MovieClip("Flash/preloader.swf:mcGradientClass");
        mcLogoLoader = new pumpkin.display.MovieClip("Flash/preloader.swf:mcLogoLoaderClass");
        
        mcLoadingBar = mcLogoLoader.getChildByName<MovieClip>("mcLoadingBar");
				
        float stageWidth    =   Screen.width    / stage.scaleX;
        float stageHeight   =   Screen.height   / stage.scaleY;
				
        mcFill.scaleX       =   stageWidth  * 1.5f  / mcFill.width;
        mcFill.scaleY       =   stageHeight * 1.5f / mcFill.height;

        mcFill.x            =   stageWidth  * 0.5f;
        mcFill.y            =   stageHeight * 0.5f;

        mcGradient.scaleX   =   stageWidth  / mcGradient.width;
        mcGradient.scaleY   =   stageHeight * 0.5f / mcGradient.height;
        mcGradient.x        =   mcFill.x;
		
        mcLogoLoader.x      =   mcFill.x;
        mcLogoLoader.y      =   mcFill.y;
        
        mcLoadingBar.gotoAndStop(frame);
		
        stage.addChild(mcFill);
        stage.addChild(mcGradient);
        stage.addChild(mcLogoLoader);        
	}
    
    public void OnMainLevelLoaded()
	{
		if (mcLoadingBar != null) mcLoadingBar.gotoAndStop(100); else InitPreloader(100);
	}
	
	private void Update()
	{
		if (firstFrame)
		{
			StartCoroutine("LoadLevel");
			
			firstFrame = false;
		}
		if (done)
		{
			DestroyImmediate(gameObject);
			return;
		}
		
        if (null == asyncLoad || null == mcLoadingBar || asyncLoad.isDone || !startLoadingBar)
		{
			return;
		}
 
        var progress = asyncLoad.progress;
		
        mcLoadingBar.gotoAndStop((int)(progress * 100));
	}
	
	
	/// <summary>
	/// Scales the stage with the pumpkin SDK to the size of the screens and to match the game needs.
	/// </summary>
	/// <param name="isOptionMethod">If set to <c>true</c> the method is called from the option method, (by default the methods are called from the Init method).</param>
    public void ScaleStage(bool isOptionMethod= false)
	{
#if UNITY_ANDROID
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";     
#endif
        stage = MovieClipOverlayCameraBehaviour.instance.stage;
    }
}
