/*
 * Decides when to ask the player to rate the game and opens the store page when they accept. A
 * single persistent instance counts finished races and sessions, keeping each counter in
 * EncryptedPlayerPrefs under keys suffixed with the app version, so each new version starts its
 * counts again. OnRaceEnded raises the ShouldShowPopup flag, callers check it and call ShowPopup,
 * and the alert's button callback or onRateUsClicked open the store URL.
 */
using UnityEngine;

[AddComponentMenu("HotRod/HotRodRateIt")]
public class HotRodRateIt : MonoBehaviour
{
    protected static HotRodRateIt instance;
    protected string gameVersion;
    protected int playsCounter;
    protected int playsThreshold = 3;
    /// <summary>
    /// Upper bound on shownCounter; once it reaches this value the popup no longer becomes
    /// eligible, which is also how choosing Rate stops further prompts.
    /// </summary>
    protected static int maxShownPerSession = 5;
    /// <summary>
    /// Races that must pass after a prompt is shown before the next one can become eligible.
    /// </summary>
    protected static int thresholdIncrement = 20;
    protected int shownCounter;
    protected int sessionCounter;
    protected bool showPopup;

    protected string rateItAppId { get { return "YOUR_ANDROID_PACKAGE_NAME"; } }
    protected string rateItUrl { get { return "https://play.google.com/store/apps/details?id=" + rateItAppId; } }

    public static HotRodRateIt Instance { get { return instance; } }
    public bool ShouldShowPopup { get { 
            bool forcePopup = true;
            // forcePopup is fixed to true, so the getter returns showPopup.
            if(!forcePopup) return false;
            return showPopup; 
        }
    }

    protected void SaveData() {
        EncryptedPlayerPrefs.SetInt("rip_playsCounter_" + gameVersion, playsCounter);
        EncryptedPlayerPrefs.SetInt("rip_playsThreshold_" + gameVersion, playsThreshold);
        EncryptedPlayerPrefs.SetInt("rip_shownCounter_" + gameVersion, shownCounter);
        EncryptedPlayerPrefs.SetInt("rip_showPopup_" + gameVersion, showPopup ? 1 : 0);
        EncryptedPlayerPrefs.SetInt("rip_sessionCounter_" + gameVersion, sessionCounter);
    }
    
    void OnStartGame()
    {
    }
    
    void OnRaceEnded()
    {
        playsCounter++;
        // Example: with the default threshold 3, the fourth race sets the flag if fewer than 5
        // prompts were shown and this is not the first session; otherwise the flag is set to
        // false.
        if (playsCounter > playsThreshold) {
            showPopup = (shownCounter < maxShownPerSession && sessionCounter > 1);
        }

        SaveData();
    }
    
    void onRateItAlertButtonClicked( string btnIdx ){
        
        // The alert handler is registered only while a popup is open and is removed on any button
        // press.
        ObjCDispatcher.Instance.RemoveEvent( "alertButtonClicked" );	
        if (btnIdx == "Rate")
        {
            // Setting the count to the maximum makes later eligibility checks fail, so a player
            // who rated is not asked again in this version.
            shownCounter = maxShownPerSession;

            SaveData();
            
            Application.OpenURL( rateItUrl );
        }
    }
	public void ShowPopup()
    {
        // Callers must only call this while ShouldShowPopup is true.
        DALTETEC.Core.Asserts.Assert(showPopup);
        showPopup = false;
        shownCounter++;
        // Example: shown at race 4, the next prompt cannot become eligible before race 25.
        playsThreshold = playsCounter + thresholdIncrement;

        // save
        SaveData();

        string storeName = "Store";
        storeName = "Play Store";
        DALTETEC.Norronor.AlertViewBindings.AlertBox("Love Hot Rod?", "Please rate it on the " + storeName + "!", "Later", new string[] { "Rate" }, false);
        ObjCDispatcher.Instance.RegisterEvent("alertButtonClicked", onRateItAlertButtonClicked);
    
    }
    
    public void onRateUsClicked()
    {
            shownCounter = maxShownPerSession;
            SaveData();
            Application.OpenURL( rateItUrl );
    }
    
	void Awake()
    {
        DALTETEC.Core.Asserts.Assert((null == instance));
        instance = this;

        // Version-suffixed keys are read with the current values as defaults, so a first launch of
        // a version starts from the field initializers.
        gameVersion = DALTETEC.Core.iOSUtils.GetAppVersion();
        playsCounter = EncryptedPlayerPrefs.GetInt("rip_playsCounter_" + gameVersion, playsCounter);
        playsThreshold = EncryptedPlayerPrefs.GetInt("rip_playsThreshold_" + gameVersion, playsThreshold);
        shownCounter = EncryptedPlayerPrefs.GetInt("rip_shownCounter_" + gameVersion, shownCounter);
        showPopup = (1 == EncryptedPlayerPrefs.GetInt("rip_showPopup_" + gameVersion, showPopup ? 1 : 0));
        sessionCounter = EncryptedPlayerPrefs.GetInt("rip_sessionCounter_" + gameVersion, 0);

        // Each Awake counts one session, saved at once so OnRaceEnded's sessionCounter > 1 check
        // passes only from the second launch on.
        sessionCounter++;
        EncryptedPlayerPrefs.SetInt("rip_sessionCounter_" + gameVersion, sessionCounter);
        
        DontDestroyOnLoad(gameObject);
    }
    
    void OnDestroy()
    {
        DALTETEC.Core.Asserts.Assert((this == instance));
        instance = null;
    }
}
