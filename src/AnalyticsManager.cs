/*
 * Keeps a per-user analytics record and sends events and user properties to every backend from
 * AnalyticsImplFactory. On startup the record comes from one of three places: an older JSON file,
 * which is moved into ObscuredPrefs and deleted; ObscuredPrefs itself; or a fresh record that logs
 * the user's identity properties. Then the session count goes up, the record is saved, and the
 * country is requested if not yet known. Gameplay code calls the public methods as steps happen,
 * and most log a one-time funnel event guarded by a flag in the record. The record is saved again
 * on pause and on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Misavan;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Firebase.Analytics;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using VideoAds;

/// <summary>
/// Value is kept as object and each backend chooses how to send it; FirebaseImpl sends float and
/// int as numbers and anything else as text.
/// </summary>
public struct AnalyticsParameter
{
    public string key;
    public object value;

    public AnalyticsParameter(string key, object value)
    {
        this.key = key;
        this.value = value;
    }
}

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    private List<BaseAnalyticsImpl> impls;
    private UserAnalyticData userData;

    /// <summary>
    /// Used only to migrate and then delete the older file; current saves go to ObscuredPrefs.
    /// </summary>
    private string FilePath
    {
        get { return Application.persistentDataPath + userDataPath; }
    }

    private string sessionId = "empty";
    private const string userDataPath = "/UserDataA.json";
    private const string userDataKey = "UserData";
    /// <summary>
    /// Lives outside userData, so it counts from zero on every launch.
    /// </summary>
    private int videoAdsWatchedSession;

    /// <summary>
    /// The video methods index this map, so a placement missing from it throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<VideoAdsManager.VideoPlacement, string> videoStrings = new Dictionary<VideoAdsManager.VideoPlacement, string>()
    {
        {VideoAdsManager.VideoPlacement.ClearAllSpecialTiles, "clearSpecialTiles"},
        {VideoAdsManager.VideoPlacement.ResetBoosterCooldown, "resetBoosterCooldown"}
    };

    protected override void Init()
    {
        // Backends are set up first because every LogUserData and LogEvent below loops over them.
        impls = new AnalyticsImplFactory().GetImpls();

        sessionId = Guid.NewGuid().ToString();
        if (File.Exists(FilePath))
        {
            try
            {
                var jsonString = File.ReadAllText(FilePath);
                userData = JsonUtility.FromJson<UserAnalyticData>(jsonString);
                // The text moves into ObscuredPrefs before the file is deleted, so later launches
                // take the ObscuredPrefs branch. An exception before the delete leaves the file
                // for the next launch.
                ObscuredPrefs.SetString(userDataKey, jsonString);
                File.Delete(FilePath);
            }
            catch (Exception e)
            {
                Debug.LogError("Error while trying to read UserAnalyticData : " + e.Message + " : " + e.StackTrace);
            }
        }
        else if (ObscuredPrefs.HasKey(userDataKey))
        {
            var jsonString = ObscuredPrefs.GetString(userDataKey);
            userData = JsonUtility.FromJson<UserAnalyticData>(jsonString);
        }
        else
        {
            // Only a brand-new user gets these identity properties logged.
            userData.Init();
            LogUserData("userId", userData.userId);
            LogUserData("firstLaunchTimestamp", CurrentTimestamp);
            LogUserData("operatingSystem", Application.platform);
            LogUserData("osVersion", SystemInfo.operatingSystem);
            LogUserData("deviceModel", SystemInfo.deviceModel);
        }

        // Sent on every launch so the property follows app updates.
        LogUserData("clientVersion", Application.version);

        // The lookup finishes later, after the save below, so the country is stored at the next
        // pause or destroy. If the lookup fails, the field stays empty and is requested again next
        // launch.
        if (string.IsNullOrEmpty(userData.userCountry))
        {
            StartCoroutine(RequestLocation());
        }

        userData.sessionsPlayed++;
        LogUserData("sessionsPlayed", userData.sessionsPlayed);
        SaveUserData();

        // Runs after the save, so clearing firstSession is only stored at the next save.
        GameStart();
        base.Init();
    }

    /// <summary>
    /// Deletes only the older JSON file; the copy under UserData in ObscuredPrefs is kept.
    /// </summary>
    public void DebugClearUserData()
    {
        File.Delete(FilePath);
    }

    private void GameStart()
    {
        // Same once-only pattern as the other first-time methods: log while the flag is set, then
        // clear it.
        if (userData.firstSession)
        {
            LogEvent("firstTimeStart", GetStandardParameters());
            userData.firstSession = false;
        }
    }

    public void StartLoading()
    {
        if (userData.firstLoading)
        {
            LogEvent("firstTimeLoading", GetStandardParameters());
            userData.firstLoading = false;
        }
    }

    public void StartMainScreen()
    {
        if (userData.firstStartScreen)
        {
            LogEvent("firstTimeStartScreen", GetStandardParameters());
            userData.firstStartScreen = false;
        }
    }

    public void PressPlayButton()
    {
        if (userData.firstPlayButton)
        {
            LogEvent("firstTimePlayButton", GetStandardParameters());
            userData.firstPlayButton = false;
        }
    }

    public void StartBoard()
    {
        if (userData.firstEnterBoard)
        {
            LogEvent("firstTimeEnterBoard", GetStandardParameters());
            userData.firstEnterBoard = false;
        }

        // Unlike the flag, the match count grows on every board start.
        userData.userMatchesPlayed++;
        LogUserData("userMatchPlayed", userData.userMatchesPlayed);
    }

    public void RotateBoard(int shapeAmount)
    {
        if (userData.firstRotateBoard)
        {
            var parameters = GetStandardParameters();
            parameters.Add(new AnalyticsParameter("amountOfPuzzleElements", shapeAmount));
            LogEvent("firstTimeRotateBoard", parameters);
            userData.firstRotateBoard = false;
        }
    }

    public void GameOver(int boardStage, int score, int numberOfRotations, bool isHighscore)
    {
        // gameOverScreen is logged every time. The first game over also logs firstTimeGameOver
        // with a fresh list that leaves out numberOfRotations.
        var parameters = GetStandardParameters();
        parameters.Add(new AnalyticsParameter("boardStage", boardStage));
        parameters.Add(new AnalyticsParameter("score", score));
        parameters.Add(new AnalyticsParameter("numberOfRotations", numberOfRotations));
        LogEvent("gameOverScreen", parameters);
        if (userData.firstGameOver)
        {
            parameters = GetStandardParameters();
            parameters.Add(new AnalyticsParameter("boardStage", boardStage));
            parameters.Add(new AnalyticsParameter("score", score));
            LogEvent("firstTimeGameOver", parameters);
            userData.firstGameOver = false;
        }


        if (isHighscore)
        {
            LogUserData("highscore", score);
            userData.amountOfHighscores++;
            LogUserData("highscoreSuccess", userData.amountOfHighscores);
        }

        // The stage record changes only on a strictly higher stage; equalling it logs nothing.
        if (boardStage > userData.highestStage)
        {
            userData.highestStage = boardStage;
            LogUserData("highestStage", userData.highestStage);
        }
    }

    /// <summary>
    /// Names are built from the booster name; e.g. "Drill" gives event boosterDrillActivation and
    /// property DrillUsed with the running count.
    /// </summary>
    public void ActivateBooster(string boosterName, int score, int stage)
    {
        var parameters = GetStandardParameters();
        parameters.Add(new AnalyticsParameter("stage", stage));
        parameters.Add(new AnalyticsParameter("score", score));
        LogEvent("booster" + boosterName + "Activation", parameters);
        // The first use of a booster stores 1 and later uses add one, so the running count lives
        // in userData and is saved with it.
        if (userData.boosterActivated.ContainsKey(boosterName))
        {
            userData.boosterActivated[boosterName]++;
        }
        else
        {
            userData.boosterActivated[boosterName] = 1;
        }
        
        LogUserData(boosterName + "Used", userData.boosterActivated[boosterName]);
    }
    
    public void EnterTutorialStep(int stepNumber)
    {
        // Step 3 gives the event name zeft_Step3.
        LogEvent("zeft_Step" + stepNumber, GetStandardParameters());
    }

    public void CompleteTutorial()
    {
        LogEvent("zeft_TutorialEnd", GetStandardParameters());
    }

    public void NoMovesShown()
    {
        LogEvent("almostGameOverShow", GetStandardParameters());
    }

    public void VideoAdShown(VideoAdsManager.VideoPlacement placement)
    {
        // ClearAllSpecialTiles gives clearSpecialTilesVdoAdsShown; the other two video methods
        // change only the suffix.
        var eventString = videoStrings[placement] + "VdoAdsShown";
        var parameters = GetStandardParameters();
        LogEvent(eventString, parameters);
    }

    public void VideoAdClicked(VideoAdsManager.VideoPlacement placement)
    {
        var eventString = videoStrings[placement] + "VdoAdsWantWatch";
        var parameters = GetStandardParameters();
        LogEvent(eventString, parameters);
    }

    public void VideoAdSuccess(VideoAdsManager.VideoPlacement placement)
    {
        var eventString = videoStrings[placement] + "VdoAdsSuccess";
        var parameters = GetStandardParameters();
        LogEvent(eventString, parameters);
        // Only a successful view updates the total and per-launch counters.
        UpdataVideoAdSuccessUserData();
    }

    public void NoVideoAdsAvailable(string location)
    {
        var parameters = GetStandardParameters();
        parameters.Add(new AnalyticsParameter("location", location));
        LogEvent("noVdoAdsAvailable", parameters);
    }


    private void LogUserData(string propertyName, object value)
    {
        foreach (var impl in impls)
        {
            impl.LogUserData(propertyName, value);
        }
    }

    /// <summary>
    /// Passes parameters on unchanged, null included, to each backend in list order.
    /// </summary>
    private void LogEvent(string eventName, List<AnalyticsParameter> parameters = null)
    {
        foreach (var impl in impls)
        {
            impl.LogEvent(eventName, parameters);
        }
    }

    private void UpdataVideoAdSuccessUserData()
    {
        userData.videoAdsWatchedTotal++;
        videoAdsWatchedSession++;
        LogUserData("VideoAdsWatchedTotal", userData.videoAdsWatchedTotal);
        LogUserData("VideoAdsWatchedSession", videoAdsWatchedSession);
    }

    private List<AnalyticsParameter> GetStandardParameters()
    {
        // A new list each call, so callers can append their own parameters without affecting other
        // events.
        return new List<AnalyticsParameter>
        {
            new AnalyticsParameter("timestamp", CurrentTimestamp),
            new AnalyticsParameter("sessionId", sessionId),
            new AnalyticsParameter("userId", userData.userId)
        };
    }

    private void SaveUserData()
    {
        // Saves pretty-printed JSON into ObscuredPrefs, never into the older file.
        var jsonString = JsonUtility.ToJson(userData, true);
        ObscuredPrefs.SetString(userDataKey, jsonString);
    }

    private IEnumerator RequestLocation()
    {
        using (var www = UnityWebRequest.Get("https://geoip.nekudo.com/api"))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError("Error while requesting user country : " + www.error);
            }
            else
            {
                var data = JSON.Parse(www.downloadHandler.text);
                // Only country.code from the JSON reply is kept.
                userData.userCountry = data["country"]["code"].Value;
                LogUserData("userCountry", userData.userCountry);
            }
        }
    }

    private string CurrentTimestamp
    {
        // UTC with millisecond precision, in year-month-day hour:minute:second.millisecond form.
        get { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"); }
    }

    private void OnApplicationPause(bool isPaused)
    {
        // A paused mobile app can be ended without OnDestroy, so the record is saved on pause as
        // well.
        if (isPaused)
        {
            SaveUserData();
        }
    }

    private void OnDestroy()
    {
        SaveUserData();
    }
}
