/*
 * Holds a player's lifetime statistics and saves each under a key equal to its field name through
 * EncryptedPlayerPrefs. LoadUserProfile reads them with 0 for missing keys; SaveUserProfile writes
 * them and, when HotRodSocial exists, reports the summed event count, play time and total cash,
 * while the smaller Save methods write one value each. It also measures real time between sessions
 * from a network date stored as text under lastPlayTime: ComputeDeltaSeconds sets TimePassed and
 * RefreshLastPlayTime keeps the stored date current.
 */
using UnityEngine;
using System.Collections;
using System;
using DALTETEC.Core;
using DALTETEC.Norronor;

public class UserProfile
{
	public float totalGameTime = 0;
	public int moneyTot = 0;
	public int moneySpent = 0;
	public int crownsTot = 0;
	public int crownsSpent = 0;
	
	public int totalWon = 0;
	public int totalLost = 0;
	
	public int totalStart = 0;
	public int totalPerfectStart = 0;
	
	public int totalChangeGear = 0;
	public int totalPerfectChangeGear = 0;
	
	public float bestHalfTime = 0;
	public int speedMax = 0;
	
	public int challengeDone = 0;
	public int timeAttackDone = 0;
	public int driftDone = 0;
	public int slalomDone = 0;
	public int crashDone = 0;
	public int twoWheelsDone = 0;
	public int rampDone = 0;

    /// <summary>
    /// Whole seconds since the last recorded play time; -1 when unknown.
    /// </summary>
    long deltaSeconds = -1;

    /// <summary>
    /// Resets every statistic to 0, as the field initializers already do; nothing is read from
    /// storage until LoadUserProfile.
    /// </summary>
    public UserProfile()
    {
        totalGameTime = 0;
        moneyTot = 0;
        moneySpent = 0;
        crownsTot = 0;
        crownsSpent = 0;

        totalWon = 0;
        totalLost = 0;

        totalStart = 0;
        totalPerfectStart = 0;

        totalChangeGear = 0;
        totalPerfectChangeGear = 0;

        bestHalfTime = 0;
        speedMax = 0;

        challengeDone = 0;
        timeAttackDone = 0;
        driftDone = 0;
        slalomDone = 0;
        crashDone = 0;
        twoWheelsDone = 0;
        rampDone = 0;
    }
    
    
	public void LoadUserProfile()
	{	
	    // Keys must match those written by SaveUserProfile; a missing key loads as 0.
	    totalGameTime = EncryptedPlayerPrefs.GetFloat("totalGameTime", 0);
	    moneyTot = EncryptedPlayerPrefs.GetInt("moneyTot", 0);
	    moneySpent = EncryptedPlayerPrefs.GetInt("moneySpent", 0);
	    crownsTot = EncryptedPlayerPrefs.GetInt("crownsTot", 0);
	    crownsSpent = EncryptedPlayerPrefs.GetInt("crownsSpent", 0);
	    totalWon = EncryptedPlayerPrefs.GetInt("totalWon", 0);
	    totalLost = EncryptedPlayerPrefs.GetInt("totalLost", 0);
	    totalStart = EncryptedPlayerPrefs.GetInt("totalStart", 0);
	    totalPerfectStart = EncryptedPlayerPrefs.GetInt("totalPerfectStart", 0);
	    totalChangeGear = EncryptedPlayerPrefs.GetInt("totalChangeGear", 0);
	    totalPerfectChangeGear = EncryptedPlayerPrefs.GetInt("totalPerfectChangeGear", 0);
	    bestHalfTime = EncryptedPlayerPrefs.GetFloat("bestHalfTime", 0);
	    speedMax = EncryptedPlayerPrefs.GetInt("speedMax", 0);
	    challengeDone = EncryptedPlayerPrefs.GetInt("challengeDone", 0);
	    timeAttackDone = EncryptedPlayerPrefs.GetInt("timeAttackDone", 0);
		driftDone = EncryptedPlayerPrefs.GetInt("driftDone", 0);
		slalomDone = EncryptedPlayerPrefs.GetInt("slalomDone", 0);
		crashDone = EncryptedPlayerPrefs.GetInt("crashDone", 0);
		twoWheelsDone = EncryptedPlayerPrefs.GetInt("twoWheelsDone", 0);
		rampDone = EncryptedPlayerPrefs.GetInt("rampDone", 0);
	}
	
	public void DeleteAll()
	{
	}
    
	public void SaveUserProfile()
	{
		EncryptedPlayerPrefs.SetFloat("totalGameTime", totalGameTime);
		EncryptedPlayerPrefs.SetInt("moneyTot", moneyTot);
		EncryptedPlayerPrefs.SetInt("moneySpent", moneySpent);
		EncryptedPlayerPrefs.SetInt("crownsTot", crownsTot);
		EncryptedPlayerPrefs.SetInt("crownsSpent", crownsSpent);
		EncryptedPlayerPrefs.SetInt("totalWon", totalWon);
		EncryptedPlayerPrefs.SetInt("totalLost", totalLost);
		EncryptedPlayerPrefs.SetInt("totalStart", totalStart);
		EncryptedPlayerPrefs.SetInt("totalPerfectStart", totalPerfectStart);
		EncryptedPlayerPrefs.SetInt("totalChangeGear", totalChangeGear);
		EncryptedPlayerPrefs.SetInt("totalPerfectChangeGear", totalPerfectChangeGear);
		EncryptedPlayerPrefs.SetFloat("bestHalfTime", bestHalfTime);
		EncryptedPlayerPrefs.SetInt("speedMax", speedMax);
		EncryptedPlayerPrefs.SetInt("challengeDone", challengeDone);
		EncryptedPlayerPrefs.SetInt("timeAttackDone", timeAttackDone);
		EncryptedPlayerPrefs.SetInt("driftDone", driftDone);
		EncryptedPlayerPrefs.SetInt("slalomDone", slalomDone);
		EncryptedPlayerPrefs.SetInt("crashDone", crashDone);
		EncryptedPlayerPrefs.SetInt("twoWheelsDone", twoWheelsDone);
		EncryptedPlayerPrefs.SetInt("rampDone", rampDone);
		
		// Leaderboard reports are skipped when no HotRodSocial instance exists.
		if (HotRodSocial.Instance != null)
		{
			// Sum of the seven event counters, e.g. 3 challenges and 2 drifts give 5.
			int totChalls =
				challengeDone +
				timeAttackDone +
				driftDone +
				slalomDone +
				crashDone +
				twoWheelsDone +
				rampDone;

			HotRodSocial.Instance.ReportScoreTotalCompletedEventsLeaderboardId(totChalls);
			HotRodSocial.Instance.ReportScoreTotalPlaytime(totalGameTime);
			HotRodSocial.Instance.ReportScoreMostEarnedCashLeaderboardId(moneyTot);
		}
	}
	
	private void Trace()
	{
		Debug.Log("*** USERPROFILE ***");
		
		Debug.Log("totalGameTime " + totalGameTime);
		Debug.Log("moneyTot " + moneyTot);
	    Debug.Log("moneySpent " + moneySpent);
	    Debug.Log("crownsTot " + crownsTot);
	    Debug.Log("crownsSpent " + crownsSpent);
	    Debug.Log("totalWon " + totalWon);
	    Debug.Log("totalLost " + totalLost);
	    
	    float percStart = 0;
	    // Percent of perfect starts, guarded so a zero total logs 0 instead of dividing by zero; 4
	    // perfect of 10 logs 40.
	    if (totalStart > 0)
		{
			percStart = 100.0f * totalPerfectStart / totalStart;
		}
 
	    Debug.Log("totalStart " + totalStart + " totalPerfectStart " + totalPerfectStart + " perc: " + percStart);
	    
	    float percChange = 0;
	    if (totalChangeGear > 0)
		{
			percChange = 100.0f * totalPerfectChangeGear / totalChangeGear;
		}
	    Debug.Log("totalChangeGear " + totalChangeGear + " totalPerfectChangeGear " + totalPerfectChangeGear + " perc: " + percChange);
	    
	    Debug.Log("bestHalfTime " + bestHalfTime);
	    Debug.Log("speedMax " + speedMax);
	    Debug.Log("challengeDone " + challengeDone);
	    Debug.Log("timeAttackDone " + timeAttackDone);
		Debug.Log("driftDone " + driftDone);
		Debug.Log("slalomDone " + slalomDone);
		Debug.Log("crashDone " + crashDone);
		Debug.Log("twoWheelsDone " + twoWheelsDone);
		Debug.Log("rampDone " + rampDone);
		
		Debug.Log("*** END USERPROFILE ***");
	}

	public void SaveGameTime()
	{
		// Adds the time since the session start, then moves the session start to now so the next
		// call counts only new time: start 100 and now 160 adds 60, and the next call counts from
		// 160.
		totalGameTime += TimeManager.Instance.MasterSource.TotalTime - GameCore.Instance.sessionStartTime;
		EncryptedPlayerPrefs.SetFloat("totalGameTime", totalGameTime);
		GameCore.Instance.sessionStartTime = TimeManager.Instance.MasterSource.TotalTime;
		
		if (HotRodSocial.Instance != null)
		{
			HotRodSocial.Instance.ReportScoreTotalPlaytime(totalGameTime);
		}
	}

	public void SaveMoneyTot()
	{
		EncryptedPlayerPrefs.SetInt("moneyTot", moneyTot);
		
		if (HotRodSocial.Instance != null)
		{
			// Cash total is reported on every save of moneyTot, not only in SaveUserProfile.
			HotRodSocial.Instance.ReportScoreMostEarnedCashLeaderboardId(moneyTot);
		}
	}
	
	public void SaveMoneySpent()
	{
		EncryptedPlayerPrefs.SetInt("moneySpent", moneySpent);
	}
	
	public void SaveCrowns()
	{
		EncryptedPlayerPrefs.SetInt("crownsTot", crownsTot);
	}
	
	public void SaveCrownsSpent()
	{
		EncryptedPlayerPrefs.SetInt("crownsSpent", crownsSpent);
	}

    public long TimePassed
    {
        // -1 until ComputeDeltaSeconds finds an elapsed time it accepts.
        get { return deltaSeconds; }
    }

    /// <summary>
    /// Loops forever, waiting the given seconds between passes, so it must be started as a
    /// coroutine and ends only when stopped.
    /// </summary>
    public IEnumerator RefreshLastPlayTime(float seconds)
    {
        while (true)
        {
            yield return new WaitForSeconds(seconds);

            // An empty stored value leaves lastPlayTime at DateTime's default, so any network date
            // counts as later.
            string strLastPlayTime = EncryptedPlayerPrefs.GetString("lastPlayTime", string.Empty);
            DateTime lastPlayTime = new DateTime();

            if (strLastPlayTime.Length > 0)
            {
                lastPlayTime = System.DateTime.Parse(strLastPlayTime);
            }

            DateTime newServerTime = iOSUtils.GetNetworkDate();

            // Only a valid network date later than the stored one replaces it, and it is then
            // marked verified.
            if (iOSUtils.IsNetworkDateValid)
            {
                TimeSpan ts = newServerTime - lastPlayTime;

                if (ts.TotalSeconds > 0)
                {
                    // Stored with ToString and read back with DateTime.Parse, both under the
                    // current culture.
                    EncryptedPlayerPrefs.SetString("lastPlayTime", newServerTime.ToString());
                    EncryptedPlayerPrefs.SetInt("lastPlayTimeVerified", 1);

                    if (Debug.isDebugBuild)
                    {
                        AlertViewBindings.AlertBox("NTP OUTPUT", "Date refreshed!\nNew date: " + newServerTime, "OK", null, false);
                    }
                }
            }
        }
    }

    public void ComputeDeltaSeconds()
    {
        // Starts at -1 so any path below that does not set it reports the elapsed time as unknown.
        deltaSeconds = -1;

        string strLastPlayTime = EncryptedPlayerPrefs.GetString("lastPlayTime", string.Empty);
        // A missing flag counts as verified.
        bool lastPlayTimeVerified = EncryptedPlayerPrefs.GetInt("lastPlayTimeVerified", 1) == 1;

        DateTime lastPlayTime = new DateTime();

        if (strLastPlayTime.Length > 0)
        {
            lastPlayTime = System.DateTime.Parse(strLastPlayTime);
		}

        DateTime newServerTime = iOSUtils.GetNetworkDate();

        TimeSpan ts = newServerTime - lastPlayTime;
        // Only a network date later than the stored one is saved, along with whether it was valid;
        // an earlier or equal date saves nothing and leaves -1.
        if (ts.TotalSeconds > 0)
        {
            EncryptedPlayerPrefs.SetString("lastPlayTime", newServerTime.ToString());
            EncryptedPlayerPrefs.SetInt("lastPlayTimeVerified", iOSUtils.IsNetworkDateValid ? 1 : 0);

            // A first run has no previous date, so it only stores one and TimePassed stays -1.
            if (strLastPlayTime.Length > 0)
            {
                // The gap is accepted if either end was verified: a network time 5 min 30 s after
                // the stored one gives 330 seconds.
                if (lastPlayTimeVerified || iOSUtils.IsNetworkDateValid)
                {
                    deltaSeconds = (long)ts.TotalSeconds;
                    // Minutes are used only in the debug alert.
                    int deltaMinutes = Mathf.FloorToInt((float)(ts.TotalSeconds / 60));

                    if (Debug.isDebugBuild)
                    {
                        AlertViewBindings.AlertBox("NTP OUTPUT", "Delta seconds: " + deltaSeconds + "\nDelta minutes: "
                            + deltaMinutes + "\nDate is valid: " + (iOSUtils.IsNetworkDateValid ? "YES" : "NO"), "OK", null, false); 
                    }
                }
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                AlertViewBindings.AlertBox("NTP OUTPUT", "Date is older!\nDate is valid: " + (iOSUtils.IsNetworkDateValid ? "YES" : "NO"), "OK", null, false);
            }
        }
    }
    
}
