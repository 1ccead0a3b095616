using System;

/// <summary>
/// Per-user analytics state kept between launches. A struct, so a first launch can Init it in place.
/// </summary>
[Serializable]
public struct UserAnalyticData
{
    public string userId;

    // Each first-time funnel event logs while its flag is set.
    public bool firstSession;
    public bool firstLoading;
    public bool firstStartScreen;
    public bool firstPlayButton;
    public bool firstEnterBoard;
    public bool firstRotateBoard;
    public bool firstGameOver;

    public int amountOfHighscores;
    public int highestStage;
    public int userMatchesPlayed;
    public int sessionsPlayed;
    public int videoAdsWatchedTotal;
    public string userCountry;
    /// <summary>
    /// Uses per booster name.
    /// </summary>
    public SerializableDictionary<string, int> boosterActivated;

    /// <summary>
    /// A new user: fresh id, every first-time event still to come.
    /// </summary>
    public void Init()
    {
        userId = Guid.NewGuid().ToString();
        firstSession = true;
        firstLoading = true;
        firstStartScreen = true;
        firstPlayButton = true;
        firstEnterBoard = true;
        firstRotateBoard = true;
        firstGameOver = true;
        boosterActivated = new SerializableDictionary<string, int>();
    }
}
