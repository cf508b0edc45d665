/*
 * Connects the game to Google Play Game Services and schedules local notifications. A single
 * persistent instance subscribes to GPGManager events before init, tracks sign-in state through
 * those events and on resume, and submits leaderboard scores and achievements only while signed
 * in. When the app is paused it cancels all pending local notifications and schedules new ones:
 * car repaired, pending deliveries, and three generic reminders. Every notification time passes
 * through ScheduleNotificationWithSafeTimeSpan, which moves night-time deliveries to the next
 * morning.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class HotRodSocial : MonoBehaviour
{
    // Leaderboard Ids
    protected string TotalPlaytimeLeaderboardId { get { return "TOTAL_PLAYTIME_LEADERBOARD_ID"; } }
    protected string TotalCompletedEventsLeaderboardId { get { return "TOTAL_COMPLETED_EVENTS_LEADERBOARD_ID"; } }
    protected string MostEarnedCashLeaderboardId { get { return "MOST_EARNED_CASH_LEADERBOARD_ID"; } }

    // Achievement Ids
    protected string FirstEpisodeCompletedAchievementId { get { return "FIRST_EPISODE_COMPLETED_ACHIEVEMENT_ID"; } }
    protected string Challenge50TimesAchievementId { get { return "CHALLENGE_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string Crash50TimesAchievementId { get { return "CRASH_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string Jump50TimesAchievementId { get { return "JUMP_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string TwoWheels50TimesAchievementId { get { return "TWO_WHEELS_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string Drift50TimesAchievementId { get { return "DRIFT_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string TimeAttack50TimesAchievementId { get { return "TIME_ATTACK_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string Slalom50TimesAchievementId { get { return "SLALOM_50_TIMES_ACHIEVEMENT_ID"; } }
    protected string SixthEpisodeCompletedAchievementId { get { return "SIXTH_EPISODE_COMPLETED_ACHIEVEMENT_ID"; } }
    protected string NewCarAchievementId { get { return "NEW_CAR_ACHIEVEMENT_ID"; } }
    protected string AllEpisodesCompletedAchievementId { get { return "ALL_EPISODES_COMPLETED_ACHIEVEMENT_ID"; } }
    protected string AllCarsAchievementId { get { return "ALL_CARS_ACHIEVEMENT_ID"; } }

    /// <summary>
    /// Seconds in one day; the generic reminders are scheduled 1, 3 and 10 days ahead.
    /// </summary>
    protected const int DAY_SECONDS = 24 * 60 * 60;

    /// <summary>
    /// Set true on a successful authentication event and refreshed from PlayGameServices on resume;
    /// every report method checks it first.
    /// </summary>
    protected bool loggedIn;

    /// <summary>
    /// Empty until InitializeLocalNotifications fills it, in which case no generic reminders are
    /// scheduled.
    /// </summary>
    protected List<string> notificationStrings;
    protected string notificationCarFixed;

    protected static HotRodSocial instance;
	
	public bool IsLoggedIn { get {return loggedIn; } }
	public static HotRodSocial Instance { get {return instance; } }
	
	void Awake()
    {
        DALTETEC.Core.Asserts.Assert((null == instance));
        instance = this;

        DontDestroyOnLoad(gameObject);

        notificationStrings = new List<string>();
        InitializeGooglePlayGameServices();
    }
    private void InitializeGooglePlayGameServices()
    {
        // Handlers are subscribed before init so authentication events raised during init are
        // received.
        InitializeGooglePlayServicesCallbacks();
        PlayGameServices.init(string.Empty, false, true, true);
    }
    
    void OnApplicationPause(bool paused) 
    {
        if( paused == true )
        {
            // Notifications are rebuilt on every pause, since ScheduleLocalNotifications cancels
            // all earlier ones first.
            ScheduleLocalNotifications();
        }
        else
        {
            // Resuming re-reads the sign-in state, picking up a sign-out made outside the game.
            loggedIn = PlayGameServices.isSignedIn();
        }
    }
    
    /// <summary>
    /// Must run once localized strings are available; it replaces the list so repeated calls do not
    /// add duplicates.
    /// </summary>
    public void InitializeLocalNotifications()
    {
        notificationStrings = new List<string>();
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_1" ) );
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_2" ) );
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_3" ) );
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_4" ) );
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_5" ) );
        notificationStrings.Add( Localizations.Instance.getString( "notification_generic_6" ) );

        notificationCarFixed = Localizations.Instance.getString( "notification_car_fixed" );
    }

    private void ScheduleLocalNotifications()
    {

        DALTETEC.Norronor.LNBindings.CancelAllLocalNotifications();
        // Resets the count used to spread morning-shifted notifications, so each scheduling pass
        // starts again at 07:00.
        numDelayedNotifications = 0;


        GameCore gameCore = GameCore.Instance;
        if (gameCore != null && gameCore.showRoom != null)
        {
            // The returned value is used as a delay in seconds; 0 or less means the selected car
            // needs no notification.
            int timeToEnergyFull = gameCore.energyManager.GetTimeForCarFixed(gameCore.showRoom.selectedVehicle.id);
            if (timeToEnergyFull > 0)
            {
                ScheduleNotificationWithSafeTimeSpan(notificationCarFixed, timeToEnergyFull);
            }

            //  deliveries

            List<Classes.ShowRoom.DeliveryInfo> deliveryInfos = gameCore.showRoom.GetDeliveries();
            if (deliveryInfos.Count > 0)
            {
                foreach (Classes.ShowRoom.DeliveryInfo delivery in deliveryInfos)
                {
                    // Only deliveries that are not ready get a notification; each one is skipped
                    // when its message is empty or its remaining time rounds to 0 or less.
                    if (delivery.isReady == false)
                    {
                        float masterTime = TimeManager.Instance.MasterSource.TotalTime;
                        string notificationString = "";
                        Classes.VehicleInfo deliveryCarInfo = gameCore.showRoom.GetVehicleInfo(delivery.vehicleId);
                        string carName = deliveryCarInfo.name;
                        int notificationtTimeSpan = 0;
                        if (delivery.deliveryType== Classes.ShowRoom.DeliveryInfo.DeliveryType.ADDON)
                        {
                            string typeName = delivery.confsetType.ToString();
                            notificationString = typeName + Localizations.Instance.getString( "notification_addon_1" ) + " " + carName + "  " + Localizations.Instance.getString("notification_addon_2");
                            // Remaining time is rounded up, so 0.2 seconds left still gives a
                            // 1-second delay.
                            notificationtTimeSpan = Mathf.CeilToInt(deliveryCarInfo.vehicleConfigurator.GetAddonDescription(delivery.confsetType, delivery.confsetValue).GetDeliveryRemainingTime(masterTime));
                        }
                        else
                        {
                            notificationString = Localizations.Instance.getString( "notification_car_1" ) + " " + carName + " " + Localizations.Instance.getString("notification_car_2");
                            notificationtTimeSpan = Mathf.CeilToInt(deliveryCarInfo.GetCarDeliveryRemainingTime(masterTime));
                        }

                        

                        if (notificationString != string.Empty && notificationtTimeSpan > 0)
                        {
                            ScheduleNotificationWithSafeTimeSpan(notificationString, notificationtTimeSpan);
                        }
                    }
                }
            }
        }

        if (notificationStrings.Count > 0)
        {
            // Each reminder picks a random message independently, so the same text may be used
            // more than once.
            ScheduleNotificationWithSafeTimeSpan(notificationStrings[ UnityEngine.Random.Range( 0, notificationStrings.Count ) ], DAY_SECONDS);
            ScheduleNotificationWithSafeTimeSpan(notificationStrings[ UnityEngine.Random.Range( 0, notificationStrings.Count ) ], DAY_SECONDS * 3);
            ScheduleNotificationWithSafeTimeSpan(notificationStrings[ UnityEngine.Random.Range( 0, notificationStrings.Count ) ], DAY_SECONDS * 10);
        }
        
    }
    
    private void TestLocalNotifications()
	{
		DALTETEC.Norronor.LNBindings.ScheduleLocalNotification("Test 1 min", "View", 60, "Hot Rod");
		DALTETEC.Norronor.LNBindings.ScheduleLocalNotification("Test 2 min", "View", 2*60, "Hot Rod");
		DALTETEC.Norronor.LNBindings.ScheduleLocalNotification("Test 5 min", "View", 5*60, "Hot Rod");
		DALTETEC.Norronor.LNBindings.ScheduleLocalNotification("Test 10 min", "View", 10*60, "Hot Rod");
    }

    private void TestSafeLocalNotifications()
    {
        ScheduleNotificationWithSafeTimeSpan("Test SAFE 1 min", 60);
        ScheduleNotificationWithSafeTimeSpan("Test SAFE 2 min", 120);
        ScheduleNotificationWithSafeTimeSpan("Test SAFE 5 min", 5 * 60);
        ScheduleNotificationWithSafeTimeSpan("Test SAFE 10 min", 10 * 60);
    }
    static int numDelayedNotifications = 0;
    /// <summary>
    /// Converts a delay to an absolute local time; if that falls at 22:00 or later or before 07:00
    /// it is moved to 07:00 plus 30 minutes for each notification already moved in this pass, and
    /// the delay is recomputed from that time.
    /// </summary>
    private void ScheduleNotificationWithSafeTimeSpan(string notificationString, int secondsDelay)
    {
        int TimeStartNotificationHour = 22; //hour
        int TimeEndNotificationHour = 7;		//hour
        int DelayBetweenEachNotification = 30;	//min
        DateTime calculatedTime = DateTime.Now.AddSeconds(secondsDelay);

        if (calculatedTime.TimeOfDay.Hours >= TimeStartNotificationHour || calculatedTime.TimeOfDay.Hours < TimeEndNotificationHour)
        {
            // in night hours - move to morning hours
            DateTime morningDate = calculatedTime.TimeOfDay.Hours < TimeEndNotificationHour ? calculatedTime.Date : calculatedTime.Date.AddDays(1);
            DateTime address = morningDate.AddHours(TimeEndNotificationHour);
            calculatedTime = address.AddMinutes(DelayBetweenEachNotification * numDelayedNotifications);
            numDelayedNotifications++;
        }

        // Rounded up so the notification never fires before the computed time.
        int finalSecondsDelay = Mathf.CeilToInt( (float)(calculatedTime - DateTime.Now).TotalSeconds );
        DALTETEC.Norronor.LNBindings.ScheduleLocalNotification(notificationString, "View", finalSecondsDelay, "Hot Rod");
    }

  
    void OnDestroy()
    {
        DALTETEC.Core.Asserts.Assert((this == instance));
        instance = null;
    }
    
	public void Login () {
		AuthenticateOnPlayServices();
    }

    public void AuthenticateOnPlayServices()
    {
        PlayGameServices.authenticate();
    }
    
	/// <summary>
	/// A failed authentication leaves loggedIn unchanged rather than clearing it.
	/// </summary>
	private void onAuthentication(bool success) {
        if(success)
        	loggedIn = true;
    }

    public void ReportScoreTotalPlaytime(float totalPlaytime)
    {
        // Rounded to the nearest integer, since the leaderboard takes whole-number scores.
        int playTimeMins = Mathf.RoundToInt(totalPlaytime);

        if (loggedIn)
            PlayGameServices.submitScore(TotalPlaytimeLeaderboardId, playTimeMins );
    }


    public void ReportScoreTotalCompletedEventsLeaderboardId(int numCompletedEvents)
    {
        if(loggedIn)
            PlayGameServices.submitScore (TotalCompletedEventsLeaderboardId, numCompletedEvents );
    }
    
    public void ReportScoreMostEarnedCashLeaderboardId(int earnedCash)
    {
        if(loggedIn)
            PlayGameServices.submitScore (MostEarnedCashLeaderboardId, earnedCash );
    }
    
    /// <summary>
    /// Maps a progress value to one achievement id, the highest tier it reaches; values below every
    /// tier report nothing.
    /// </summary>
    public void ReportAchievement(Achievements.AchievementType achievementType, int levelToReach)
    {
        string achievementId = string.Empty;
        switch (achievementType) {
        case Achievements.AchievementType.EPISODE_COMPLETED:
            // Example: levelToReach 8 reports only the sixth-episode achievement, 13 or more the
            // all-episodes one, and 1 reports none.
            if (levelToReach >= 13) {
                achievementId = AllEpisodesCompletedAchievementId;
            }  else if (levelToReach >= 7) {
                achievementId = SixthEpisodeCompletedAchievementId;
            } else if (levelToReach >= 2) {
                achievementId = FirstEpisodeCompletedAchievementId;
            }
            break;

        case Achievements.AchievementType.BOUGHT_CAR:
            // From 5 cars the all-cars achievement is reported, from 1 to 4 the new-car one.
            if (levelToReach >= 5) {
                achievementId = AllCarsAchievementId;
            } else if (levelToReach >= 1) {
                achievementId = NewCarAchievementId;
            }
            break;

        case Achievements.AchievementType.CHALLENGE:
            if (levelToReach >= 50) {
                achievementId = Challenge50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.CRASH:
            if (levelToReach >= 50) {
                achievementId = Crash50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.DRIFT:
            if (levelToReach >= 50) {
                achievementId = Drift50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.JUMP:
            if (levelToReach >= 50) {
                achievementId = Jump50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.SLALOM:
            if (levelToReach >= 50) {
                achievementId = Slalom50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.TIMEATTACK:
            if (levelToReach >= 50) {
                achievementId = TimeAttack50TimesAchievementId;
            }
            break;

        case Achievements.AchievementType.TWOWHEELS:
            if (levelToReach >= 50) {
                achievementId = TwoWheels50TimesAchievementId;
            }
            break;
        }

        // An unmatched type or a value below its tier leaves the id empty, and nothing is sent.
        if (string.IsNullOrEmpty(achievementId)) {
            return;
        }

        if (loggedIn)
            PlayGameServices.unlockAchievement(achievementId, true );
    }
	
	/// <summary>
	/// Initializes the google play services callbacks.
	/// </summary>
	public void InitializeGooglePlayServicesCallbacks()
	{
        // Every subscription here is undone by DisableGooglePlayServicesCallbacks; calling this
        // twice would register each handler twice.
        GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent += authenticationFailedEvent;
        GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;
        GPGManager.userSignedOutEvent += userSignedOutEvent;
        
        GPGManager.submitScoreFailedEvent += submitScoreFailedEvent;
        GPGManager.submitScoreSucceededEvent += submitScoreSucceededEvent;
        
        GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
        GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
	}
	
    
    /// <summary>
    /// Disables the google play services callbacks.
    /// </summary>
    public void DisableGooglePlayServicesCallbacks()
    {
        GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
        GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
        GPGManager.licenseCheckFailedEvent -= licenseCheckFailedEvent;
        GPGManager.userSignedOutEvent -= userSignedOutEvent;

        GPGManager.submitScoreFailedEvent -= submitScoreFailedEvent;
        GPGManager.submitScoreSucceededEvent -= submitScoreSucceededEvent;

        GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
        GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
    }

    private void authenticationSucceededEvent(string param) {
        onAuthentication(true);
    }
    
    private void authenticationFailedEvent(string param) {
        onAuthentication(false);
    }
    
    private void licenseCheckFailedEvent() {
    }
    
    private void userSignedOutEvent() {
    }
    
    private void submitScoreFailedEvent(string leaderboardId, string error) {
    }
    
    private void submitScoreSucceededEvent(string leaderboardId, Dictionary<string, object> scoreReport) {
    }
    
    private void unlockAchievementFailedEvent(string achievementId, string error) {
    }
    
    private void unlockAchievementSucceededEvent(string achievementId, bool newlyLocked) {
    }
}
