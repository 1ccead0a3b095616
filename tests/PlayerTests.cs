/*
 * Plays through menus and popups with HostApp commands to check what persists and what the screen
 * shows. This covers the highscore, booster cooldown and style over a restart, style selection
 * recolouring the board, the tutorial achievement, the analytics sinks and the cooldown-reset
 * video. It also covers the sound toggles, camera and background effects, and the loading popup.
 * Each test forks through World.Forked and drives the game by commands or by calling scene objects
 * directly. Results are read from the screen text, private fields through Scenes.Get, files in the
 * data folder and the recorded engine log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ach;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Player data, styles, achievements, analytics, video, tutorial, audio, screen helpers and the loading popup.</summary>
public class PlayerTests
{
    [Fact]
    public void FirstLaunchKeepsHighscoreCooldownAndStyleOverARestart()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        app.Execute("key Q");
        app.Execute("drag 0 3 3");
        app.Execute("booster drill 3 3");
        // Score is added through the debug hook and the private GameOver is called by reflection,
        // ending the game without playing it out.
        World.Find<ScoreManager>().DebugAddScore(1200);
        World.Call(World.Find<GameManager>(), "GameOver");

        // The restart opens the styles screen first, so its output holds the style name shown
        // there; 1200 passes the 1000 unlock, so Sunset must show without its requirement text.
        string screen = World.Restart("click StylesButton", "click CloseButton", "click PlayButton");

        Assert.Contains("HighscoreText: 1200", screen);
        // The drill cooldown started in the first run is still counting in the new process.
        Assert.Contains("booster Drill: uses 1, cooldown 00:29:", screen);
        Assert.Contains("StyleName: Sunset", screen);
        Assert.DoesNotContain("REACH 1000 POINTS", screen);
    }

    [Fact]
    public void AReachedStyleCanBeSelectedAndRecoloursTheNextBoard()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        World.Find<ScoreManager>().DebugAddScore(1000);
        // Going to the menu and running 0.1 s lets the menu come up before its buttons are
        // clicked.
        World.Find<GameManager>().GoToMenu();
        StubEngine.Run(0.1f);
        app.Execute("click StylesButton");
        app.Execute("click SelectStyleButton");
        app.Execute("click CloseButton");

        string screen = app.Execute("click PlayButton");

        Styles.StyleData sunset = StyleManager.AvailableStyles[1].Data;
        Assert.Same(sunset, StyleManager.SelectedStyle.Data);
        // The board's first tile takes the selected style's first tile colour, read from a private
        // field.
        Assert.Equal(sunset.BoardTileColor1, Scenes.Get<Color>(World.Find<Board>().GetTileAt(0, 0), "backgroundColor"));
        // The background colours on screen must match in this run and again after a plain restart,
        // so the selection is saved.
        Assert.Contains("background #F8B094 #F67180 #6C5B7A", screen);
        Assert.Contains("background #F8B094 #F67180 #6C5B7A", World.Restart());
    }

    [Fact]
    public void CompletingTheTutorialUnlocksItsAchievement()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        app.Execute("key Q");
        World.Find<GameManager>().GoToMenu();
        StubEngine.Run(0.1f);

        // Recording starts after the tutorial ends, so the log holds only what the achievements
        // screen prints.
        List<string> log = World.Record();

        app.Execute("click AchievementsButton");

        Assert.Contains("ach_tutorial_complete 100% (unlocked)", string.Join("\n", log));
    }

    [Fact]
    public void EventsReachFirebaseAndTheDebugSinkInADevelopmentBuild()
    {
        if (World.Forked(this)) return;
        // A development build is launched; here the event is expected both in the analytics log
        // and in the engine log.
        HostApp app = World.Launch(dev: true);
        List<string> log = World.Record();

        app.Execute("click PlayButton");

        Assert.Contains("LogEvent firstTimePlayButton {timestamp=", World.Analytics());
        Assert.Contains(log, line => line.StartsWith("Analytics event : firstTimePlayButton | timestamp = "));
    }

    [Fact]
    public void TheResetCooldownVideoResetsTheCooldown()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        // A drill use time is saved before play, so the game starts with the drill cooling down.
        PlayerDataManager.SaveBoosterUsedTime(BoosterType.Drill);
        Assert.Contains("booster Drill: uses 1, cooldown", app.Execute("click PlayButton"));
        app.Execute("key Q");
        app.Execute("drag 0 3 3");
        Assert.Contains("ResetBoosterCooldownPopup", app.Execute("booster drill 3 3"));

        // Watching the video clears the cooldown, so the drill shows ready, and its success event
        // is logged.
        string screen = app.Execute("click WatchVideoButton");

        Assert.Contains("booster Drill: uses 1, ready", screen);
        Assert.Contains("LogEvent resetBoosterCooldownVdoAdsSuccess", World.Analytics());
    }

    [Fact]
    public void TheTutorialEndsOnQAndIsNotShownAgain()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        Assert.Contains("TUTORIAL: PRESS Q", app.Screen());

        Assert.DoesNotContain("TUTORIAL", app.Execute("key Q"));

        Assert.False(World.Find<TutorialManager>().TutorialAvailable);
        Assert.DoesNotContain("TUTORIAL", World.Restart("click PlayButton"));
    }

    [Fact]
    public void SoundToggleMutesSourcesAndPersists()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame(dev: true);
        // Both toggles are clicked in the popup the pause button opens.
        app.Execute("click PauseButton");

        app.Execute("click SoundButton");
        app.Execute("click MusicButton");

        // Every AudioSource in the scene must be muted, not only those playing.
        Assert.All(Object.FindObjectsOfType<AudioSource>(), source => Assert.True(source.mute));
        SettingsPopup settings = World.Find<SettingsPopup>();
        Assert.Same(settings.disabledMusicSprite, settings.musicIcon.sprite);
        // The flags are read from PlayerPrefs.json in the data folder, so they were written to
        // disk.
        string prefs = File.ReadAllText(Path.Combine(World.Data, "PlayerPrefs.json"));
        Assert.Contains("\"SndfxMuted\": 1", prefs);
        Assert.Contains("\"MusicMuted\": 1", prefs);
        app.Execute("click CloseButton");
        // Setting a score of 480 and ending the game brings up the game-over popup, whose
        // highscore sound must start muted too.
        World.Find<ScoreManager>().SetCurrentScore(480);
        MenuTests.EndGame(app);
        Assert.True(World.Find<GameOverPopup>().highscoreAudio.mute);
    }

    [Fact]
    public void CameraFollowsScreenHeightLogoSpinsBackgroundBlendsOnClears()
    {
        if (World.Forked(this)) return;
        // With a 960-pixel-high screen the camera's orthographic size is expected to be 7.
        StubEngine.ScreenHeight = 960;
        HostApp app = World.Launch();
        Assert.Equal(7f, Camera.main.orthographicSize);
        Transform logo = World.Find<ObjectSpinner>().transform;
        // The logo's y angle must change within 0.1 s of engine time.
        float angle = logo.eulerAngles.y;
        StubEngine.Run(0.1f);
        Assert.NotEqual(angle, logo.eulerAngles.y);
        app.Execute("click PlayButton");
        Color before = Shader.GetGlobalColor("ColorBottom");

        // OnLineCleared is private and is called by reflection with 8 cleared tiles; the following
        // second lets the gradient blend move.
        World.Call(World.Find<BackgroundGradientController>(), "OnLineCleared", 8);
        StubEngine.Run(1f);

        Assert.NotEqual(before, Shader.GetGlobalColor("ColorBottom"));
    }

    [Fact]
    public void OneLoadingPopupAtATimeClosedByTheLink()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        app.Execute("click SettingsButton");
        // GetInstance returns the popup already open even when called again with a null parent.
        LoadingPopup popup = LoadingPopup.GetInstance(World.Find<SettingsPopup>().transform.parent);
        Assert.Same(popup, LoadingPopup.GetInstance(null));
        StubEngine.Run(0.25f);
        // A quarter second of engine time turns the loading image away from zero.
        Assert.NotEqual(0f, popup.loadingImage.transform.localEulerAngles.z);

        app.Execute("click LinkFacebookButton");

        // Unity's bool conversion is false for a destroyed object, so the link click must have
        // destroyed the popup.
        Assert.False(popup);
        Assert.Null(World.Find<LoadingPopup>());
    }
}
