/*
 * Checks the rules under player data, styles, achievements, analytics, video ads and the tutorial,
 * each test forking through World.Forked, with theory cases handing their arguments to the child.
 * Tests seed state before launch by writing files or ObscuredPrefs into a fresh data folder. They
 * then launch and read the results back through the static managers, ObscuredPrefs, the screen
 * text or the analytics log. Several publish EventAggregator messages directly instead of playing,
 * and they advance game time with StubEngine.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;
using VideoAds;
using Xunit;

/// <summary>The rules under player data, styles, achievements, analytics, video and the tutorial.</summary>
public class PlayerRuleTests
{
    /// <summary>Old scores migrate into the obscured highscore, those over 60000 are dropped; it outlasts the next launch.</summary>
    [Theory]
    [InlineData(500, 500)]
    [InlineData(70000, 0)]
    public void AnOldPlayerDataFileMigratesOnce(int old, int expected)
    {
        // The case's arguments go to the child as invariant strings, and World.Main converts them
        // back to the parameter types.
        if (World.Forked(this, new object[] { old, expected })) return;
        // A legacy file holding only highestScore is written into a new data folder before launch,
        // so the game finds it on its first start.
        File.WriteAllText(Path.Combine(World.NewData(), "PlayerData.json"), "{\"highestScore\":" + old + "}");

        World.LaunchGame(World.Data);

        Assert.Equal(expected, PlayerDataManager.HighScore);
        // The legacy file must be gone after migration. The restart, in another process, must
        // still show the migrated value, so it was saved and not just kept in memory.
        Assert.False(File.Exists(Path.Combine(World.Data, "PlayerData.json")));
        Assert.Contains("HighscoreText: " + expected, World.Restart("click PlayButton"));
    }

    /// <summary>A use time older than the cooldown, or one that no longer parses, is cleared.</summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BoosterCooldownExpires(bool parses)
    {
        if (World.Forked(this, new object[] { parses })) return;
        StubEngine.DataPath = World.NewData();
        PlayerData saved = new PlayerData();
        saved.Init();
        // The use time lies 31 minutes back, past the drill's 30-minute cooldown, or is text that
        // cannot be parsed back; either way the entry must be dropped.
        saved.boosterTimeDictionary.Add(BoosterType.Drill, parses ? DateTime.Now.AddMinutes(-31).ToString() : "31 minutes ago");
        // The player data goes straight into ObscuredPrefs under PlayerData, where the launch
        // reads it.
        ObscuredPrefs.SetString("PlayerData", JsonUtility.ToJson(saved));

        Assert.Contains("booster Drill: uses 1, ready", World.LaunchGame(World.Data).Screen());
        // The saved data is read back, so the entry must be removed from storage, not only shown
        // as ready.
        Assert.False(JsonUtility.FromJson<PlayerData>(ObscuredPrefs.GetString("PlayerData")).boosterTimeDictionary.ContainsKey(BoosterType.Drill));
    }

    /// <summary>The sync's export and import keep the obscured highscore and the styles across a new crypto key.</summary>
    [Fact]
    public void PlayerDataJsonRoundTripsForSync()
    {
        if (World.Forked(this)) return;
        World.Launch();
        PlayerDataManager.SetHighscore(1500);
        PlayerDataManager.UnlockStyle("Sunset");
        string data = PlayerDataManager.GetUserDataJson(), styles = PlayerDataManager.GetStylesJson();
        // The crypto key is changed and the data cleared between export and import, so the values
        // can only come back from the exported JSON and must read right under the new key.
        ObscuredInt.SetNewCryptoKey(12345);
        PlayerDataManager.ClearData();

        PlayerDataManager.SetUserDataJson(data);
        // Styles are cleared once more before their import, so the unlock can only come from the
        // styles JSON.
        PlayerDataManager.ClearUnlockedStyles();
        PlayerDataManager.SetStylesFromJson(styles);

        Assert.Equal(1500, PlayerDataManager.HighScore);
        Assert.True(PlayerDataManager.GetStyleUnlocked("Sunset"));
    }

    [Fact]
    public void StylesUnlockByScoreAndFacebookAndRelockOnClear()
    {
        if (World.Forked(this)) return;
        World.LaunchGame();
        Style sunset = StyleManager.AvailableStyles[1], ocean = StyleManager.AvailableStyles[2];
        // A score of 999 leaves the style locked and 1000 unlocks it, so the threshold lies
        // between the two.
        EventAggregator.Publish(new ScoreChangedMessage { score = 999 });
        Assert.False(sunset.IsUnlocked);
        EventAggregator.Publish(new ScoreChangedMessage { score = 1000 });
        EventAggregator.Publish(new FacebookConnectMessage());
        Assert.True(sunset.IsUnlocked && ocean.IsUnlocked);
        StyleManager.SelectStyle(ocean);

        // Clearing progress relocks both styles and moves the selection, which was ocean, back to
        // the first style.
        StyleManager.ClearStyleProgress();

        Assert.False(sunset.IsUnlocked || ocean.IsUnlocked);
        Assert.Same(StyleManager.AvailableStyles[0], StyleManager.SelectedStyle);
        // Unlocking still works after a clear.
        EventAggregator.Publish(new ScoreChangedMessage { score = 1000 });
        Assert.True(sunset.IsUnlocked);
    }

    /// <summary>Each achievement's rule, from the game's messages (targets from Resources/Achievements).</summary>
    [Theory]
    [InlineData("ach_clear_all_tiles", "play empty", 0)]
    [InlineData("ach_clear_all_tiles", "play stage2 empty", 100)]
    [InlineData("ach_clear_all_tiles", "tutorial stage2 empty", 0)]
    [InlineData("ach_clear_all_tiles", "play stage2 end empty", 0)]
    [InlineData("ach_clear_rows_concurrent", "play clear15", 0)]
    [InlineData("ach_clear_rows_concurrent", "play clear16", 100)]
    [InlineData("ach_clear_rows_consecutively", "play place clear8 place clear8 place clear8", 100)]
    [InlineData("ach_clear_rows_consecutively", "play place clear8 place place clear8 place clear8", 0)]
    [InlineData("ach_invites_sent", "invite invite", 40)]
    [InlineData("ach_reach_target_score", "play score", 100)]
    [InlineData("ach_reach_target_score", "play booster score", 0)]
    [InlineData("ach_reach_target_score", "play booster end score", 100)]
    [InlineData("ach_session_length", "play wait", 100)]
    [InlineData("ach_session_length", "tutorial wait", 0)]
    public void AchievementsProgressByTheirRule(string id, string messages, float progress)
    {
        if (World.Forked(this, new object[] { id, messages, progress })) return;
        World.LaunchGame();
        Board board = World.Find<Board>();
        // Each word of the case is one message or action, run in order.
        foreach (string message in messages.Split(' ')) {
            switch (message) {
                // A session start opens the rules' tracking. In the cases, a tutorial session
                // counts for nothing, and a booster use keeps the target score from counting until
                // the session ends. An end message before the board empties also blocks the
                // clear-all achievement.
                case "play": case "tutorial": EventAggregator.Publish(new StartSessionMessage { isTutorial = message == "tutorial" }); break;
                case "end": EventAggregator.Publish(new EndSessionMessage()); break;
                case "stage2": EventAggregator.Publish(new StageUpMessage { currentStage = 2 }); break;
                case "empty": EventAggregator.Publish(new BoardEmptiedMessage()); break;
                // In the cases, a placement without a clear between two clears breaks the
                // consecutive streak, and the three-clear case reaches 100.
                case "place": EventAggregator.Publish(new ShapePlacedMessage()); break;
                case "invite": EventAggregator.Publish(new InviteSentMessage()); break;
                case "score": EventAggregator.Publish(new ScoreChangedMessage { score = 2000 }); break;
                case "booster": EventAggregator.Publish(new BoosterUsedMessage()); break;
                // Runs game time past 600 seconds; in a play session that completes the
                // session-length achievement, in a tutorial session it does not.
                case "wait": StubEngine.Run(601f, 1f); break;
                default:
                    // Any other word is clear followed by digits: the digits after the five-letter
                    // prefix give both the tiles cleared and the line's tiles, so clear16
                    // publishes 16 of each. A word without digits there makes int.Parse throw.
                    int tiles = int.Parse(message.Substring(5));
                    EventAggregator.Publish(new LineClearedMessage { board = board, tilesAmount = tiles, lineTilesAmount = tiles });
                    break;
            }
        }

        // Progress is read under the id plus -Progress; 0 means the messages did not count.
        Assert.Equal(progress, ObscuredPrefs.GetFloat(id + "-Progress"));
    }

    /// <summary>After the silent sign-in the larger server progress replaces the local one.</summary>
    [Fact]
    public void ServerProgressIsLoadedAfterSignIn()
    {
        if (World.Forked(this)) return;
        // The server's progress is seeded as 60 for the invites achievement, above the local 0 of
        // a fresh install.
        File.WriteAllText(Path.Combine(World.NewData(), "playgames.json"), "{\"ach_invites_sent\":60}");

        World.Launch(World.Data);

        Assert.Equal(60f, ObscuredPrefs.GetFloat("ach_invites_sent-Progress"));
    }

    /// <summary>A release build logs to Firebase only; numbers stay numbers; first-time events once per user.</summary>
    [Fact]
    public void AnalyticsGoToFirebaseOnlyOutsideDevelopmentAndFirstTimesOnce()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        // Recording starts after launch, so the engine log holds only what follows.
        var log = World.Record();
        // Q ends the tutorial, then a shape is dropped at (3,3) and the drill is used on it before
        // the program quits.
        app.Execute("key Q");
        app.Execute("drag 0 3 3");
        app.Execute("booster drill 3 3");
        app.Execute("quit");

        // The restart is a second session and a second press of play, which must not log the
        // first-time event again.
        World.Restart("click PlayButton");

        string analytics = World.Analytics();
        // The event before the drill's user property ends with stage and score written as plain
        // numbers.
        Assert.Contains(", stage=1, score=0}\nSetUserProperty DrillUsed=1\n", analytics);
        Assert.Contains("SetUserProperty sessionsPlayed=2", analytics);
        Assert.Single(analytics.Split('\n'), line => line.StartsWith("LogEvent firstTimePlayButton"));
        // In this release build no engine log line starts with Analytics; the development build
        // test expects such lines.
        Assert.DoesNotContain(log, line => line.StartsWith("Analytics"));
    }

    /// <summary>The country comes from the geo lookup, a host that the setting maps to this machine.</summary>
    [Fact]
    public void UserCountryComesFromTheGeoLookup()
    {
        if (World.Forked(this)) return;
        // A listener on port 0 gets a free port from the system; the port is read and the listener
        // stopped so the HTTP server can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        using (HttpListener server = new HttpListener()) {
            server.Prefixes.Add(address);
            server.Start();
            // The server answers a single request with a JSON country code and closes the
            // response.
            server.GetContextAsync().ContinueWith(t => {
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"country\":{\"code\":\"NL\"}}");
                t.Result.Response.OutputStream.Write(body, 0, body.Length);
                t.Result.Response.Close();
            });
            // STUB_HOST_MAP sends the lookup's host to the local server, so the game's request
            // reaches it.
            Environment.SetEnvironmentVariable("STUB_HOST_MAP", "geoip.nekudo.com=" + address);

            World.Launch();
            // The answer comes over the network, in real time.
            for (int i = 0; i < 100 && !World.Analytics().Contains("userCountry="); i++) {
                // Each pass sleeps 50 ms of real time and runs 0.1 s of game time so the callback
                // can land; after 100 passes the assert below fails.
                System.Threading.Thread.Sleep(50);
                StubEngine.Run(0.1f);
            }

            Assert.Contains("SetUserProperty userCountry=NL", World.Analytics());
        }
    }

    /// <summary>Chartboost: the cached video rewards, a second show finds none; the editor's debug provider rewards but offers none.</summary>
    [Theory]
    [InlineData(false, "True False", "clearSpecialTilesVdoAdsShown")]
    [InlineData(true, "True True", "noVdoAdsAvailable")]
    public void VideoAdsReportTheirResult(bool editor, string results, string offer)
    {
        if (World.Forked(this, new object[] { editor, results, offer })) return;
        // The case's editor flag picks the provider, then play is pressed so the ads are asked for
        // during a game.
        World.Launch(editor: editor).Execute("click PlayButton");
        string got = "";

        // HasVideoAd is asked once before the shows; the case expects the offer event for the
        // cached video, or noVdoAdsAvailable in the editor.
        VideoAdsManager.HasVideoAd(VideoAdsManager.VideoPlacement.ClearAllSpecialTiles);
        for (int i = 0; i < 2; i++) {
            // Each callback appends its success flag; half a second of engine time lets the result
            // arrive before the next show.
            VideoAdsManager.ShowVideoAd(VideoAdsManager.VideoPlacement.ClearAllSpecialTiles, success => got += success + " ");
            StubEngine.Run(0.5f);
        }

        Assert.Equal(results, got.Trim());
        string analytics = World.Analytics();
        Assert.Contains("LogEvent " + offer, analytics);
        // Success is logged once per rewarded show: once for the single cached video, twice in the
        // editor.
        Assert.Equal(editor ? 2 : 1, analytics.Split('\n').Count(line => line.StartsWith("LogEvent clearSpecialTilesVdoAdsSuccess")));
    }

    /// <summary>Steps run in order, one key press each; completion only after the last.</summary>
    [Fact]
    public void TutorialStepsRunInOrder()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        TutorialManager tutorial = World.Find<TutorialManager>();
        // A copy of the scene's TestStep is added to the private step list, and Init is called
        // again so the manager runs the two-step list.
        TestStep second = UnityEngine.Object.Instantiate(World.Find<TestStep>());
        Scenes.Get<List<BaseTutorialStep>>(tutorial, "steps").Add(second);
        tutorial.Init(World.Find<Board>(), World.Find<ShapeTray>(), World.Find<GameStateSaver>());

        // The first Q finishes step one and activates the copy while the tutorial is still
        // available; the second finishes it.
        app.Execute("key Q");
        Assert.True(second.gameObject.activeSelf && tutorial.TutorialAvailable);
        app.Execute("key Q");

        Assert.False(tutorial.TutorialAvailable);
        string analytics = World.Analytics();
        // Step1's line comes first, then any lines, then Step2 and TutorialEnd on consecutive
        // lines, so the end follows the last step directly.
        Assert.Matches("zeft_Step1 [^\n]*\n(.*\n)*LogEvent zeft_Step2 [^\n]*\nLogEvent zeft_TutorialEnd ", analytics);
    }
}
