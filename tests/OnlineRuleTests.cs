/*
 * Xunit tests of the online rules, starting with the version check against the JSON put in
 * PlayFabSettings.VersionDataJson before launch. They also cover linking Facebook from settings,
 * the game-over popup or pause, unlinking, logging in again at the menu, and syncing the highscore
 * to the file World.Data + "-playfab.json". A "facebook cancel" command makes the Facebook login
 * that follows fail, so the failure paths run through the same clicks as the successes. Version,
 * Link and Restarted bundle steps that several tests share and assert along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using UnityEngine;
using Xunit;

/// <summary>The version decisions, the Facebook link, unlink and sync, and their failure paths.</summary>
public class OnlineRuleTests
{
    [Fact]
    public void VersionBelowTheMinimumForcesTheUpdate()
    {
        if (World.Forked(this)) return;
        // 0.8.0 is below the minimum 0.9.0: only UpdateButton shows, with no menu behind the
        // popup, and updating quits.
        HostApp app = Version("0.8.0", "buttons: UpdateButton", false);
        Assert.Contains("application quit", app.Execute("click UpdateButton"));
    }

    /// <summary>Version parts compare as numbers: 0.10.0 is above the minimum 0.9.0.</summary>
    [Fact]
    public void VersionBelowTheLatestSuggestsTheUpdateOverTheMenu()
    {
        if (World.Forked(this)) return;
        HostApp app = Version("0.10.0", "CloseButton UpdateButton", true);
        Assert.DoesNotContain("VersionPopup", app.Execute("click CloseButton"));
    }

    private static HostApp Version(string version, string buttons, bool met)
    {
        // Set before World.Launch, since the screen right after launch already shows the popup
        // built from it.
        PlayFabSettings.VersionDataJson = "{\"minimumVersion\":\"0.9.0\",\"latestVersion\":\"1.0.0\",\"displayText\":\"PLEASE UPDATE\"}";
        HostApp app = World.Launch(version: version);
        string screen = app.Screen();
        Assert.Contains("popups: VersionPopup", screen);
        Assert.Contains("DisplayText: PLEASE UPDATE", screen);
        Assert.Contains(buttons, screen);
        // met decides both whether the menu is already shown under the popup and the version flag.
        Assert.Equal(met, screen.Contains("PlayButton"));
        Assert.Equal(met, DBConnection_Ctl.Instance.versionRequirementMet);
        return app;
    }

    [Fact]
    public void WithoutVersionDataTheMenuOpensAfterTheTimeoutOffline()
    {
        if (World.Forked(this)) return;
        // With no version data there is no menu at launch; after five seconds the menu opens
        // without LeaderboardButton, and settings show no link button.
        PlayFabSettings.VersionDataJson = null;
        HostApp app = World.Launch();
        Assert.DoesNotContain("PlayButton", app.Screen());

        string screen = app.Execute("wait 5");

        Assert.Contains("PlayButton", screen);
        Assert.DoesNotContain("LeaderboardButton", screen);
        Assert.DoesNotContain("LinkFacebookButton", app.Execute("click SettingsButton"));
    }

    [Fact]
    public void CancelledLinkFromSettingsClosesTheSpinnerAndStaysUnlinked()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        app.Execute("click SettingsButton");
        // Queued before the click, so the link's Facebook login is cancelled and no LoadingPopup
        // may remain.
        app.Execute("facebook cancel");

        string screen = app.Execute("click LinkFacebookButton");

        Assert.DoesNotContain("LoadingPopup", screen);
        Assert.Contains("LinkFacebookButton", screen);
        Assert.False(DBConnection_Ctl.Instance.linkedFB);
    }

    [Fact]
    public void GameOverRestartGoesThroughTheFacebookPopupOnlyWhenNotLinked()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame(dev: true);
        MenuTests.EndGame(app);
        // Not linked, restart first shows FacebookPopup; with the login cancelled, its link button
        // still restarts the game.
        Assert.Contains("popups: FacebookPopup", app.Execute("click RestartButton"));
        app.Execute("facebook cancel");
        Restarted(app, "click LinkFacebookButton");

        // Once linked, the same restart skips the popup and restarts at once.
        Link(app, "PauseButton");
        MenuTests.EndGame(app);
        Restarted(app, "click RestartButton");
    }

    [Fact]
    public void LinkedPlayerLogsInAgainAtTheMenuWhichOpensEvenWhenThatFails()
    {
        if (World.Forked(this)) return;
        // dev: true because GoToMenu is one of the debug buttons.
        HostApp app = World.Launch(dev: true);
        Link(app, "SettingsButton");
        List<string> log = World.Record();

        app.Execute("click PlayButton");
        Assert.Contains("PlayButton", app.Execute("click GoToMenu"));
        Assert.Contains("[Facebook] login as", string.Join("\n", log));
        app.Execute("click PlayButton");
        app.Execute("facebook cancel");
        Assert.Contains("PlayButton", app.Execute("click GoToMenu"));
        Assert.Contains("[Facebook] login cancelled", string.Join("\n", log));
    }

    private static void Restarted(HostApp app, string command)
    {
        // Taken before the command, since a restart must replace GameManager.Instance.
        GameManager game = GameManager.Instance;
        Assert.DoesNotContain("popups", app.Execute(command));
        Assert.NotSame(game, GameManager.Instance);
    }

    [Fact]
    public void HighscoreReachesTheStatisticsAndALoginBringsItBackToAClearedGame()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch(dev: true);
        Link(app, "SettingsButton");
        app.Execute("click PlayButton");
        World.Find<ScoreManager>().SetCurrentScore(480);
        MenuTests.EndGame(app);
        Assert.Contains("\"Highscore\": 480", File.ReadAllText(World.Data + "-playfab.json"));

        // The playfab file is World.Data plus a suffix, a sibling path, so it survives deleting
        // the data folder; linking in the restarted program then brings 480 back to the cleared
        // local game.
        Directory.Delete(World.Data, true);
        string screen = World.Restart("click SettingsButton", "click LinkFacebookButton", "click CloseButton", "click PlayButton");
        // Unlinking afterwards keeps the restored highscore, as the final restart checks.
        World.Restart("click SettingsButton", "click UnlinkFacebookButton", "click YesButton");

        Assert.Contains("HighscoreText: 480", screen);
        Assert.Contains("HighscoreText: 480", World.Restart("click PlayButton"));
    }

    private static void Link(HostApp app, string settingsButton)
    {
        app.Execute("click " + settingsButton);
        app.Execute("click LinkFacebookButton");
        app.Execute("click CloseButton");
    }
}
