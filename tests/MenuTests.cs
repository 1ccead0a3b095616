/*
 * Xunit tests that launch the program through World, drive it with HostApp text commands such as
 * "click Name" and "wait 2", and check the screen text each command returns. They also check the
 * analytics from World.Analytics, lines caught by World.Record and singletons such as
 * DBConnection_Ctl.Instance. Every test begins with World.Forked and returns at once when it is
 * true, so its body runs only where that call gives false. The class also handles
 * InviteSentMessage, counting deliveries for the share test, and other test classes reuse EndGame
 * to reach the game-over popup.
 */
using System.Collections.Generic;
using System.IO;
using Events;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>The menu, the settings and the online side, from the program's start.</summary>
public class MenuTests : IHandle<InviteSentMessage>
{
    /// <summary>
    /// Grows by one per InviteSentMessage passed to Handle; in this class only the share test
    /// subscribes the instance, so elsewhere it stays 0.
    /// </summary>
    private int invites;

    public void Handle(InviteSentMessage message) => invites++;

    /// <summary>Ends the game through the debug button and the end confirmation (development build).</summary>
    public static void EndGame(HostApp app)
    {
        // Needs a launch with dev: true, since a normal game has no DebugNoMoreMoves button
        // (MenuButtonsOpenTheirScreens asserts this); YesButton answers the end confirmation.
        app.Execute("click DebugNoMoreMoves");
        app.Execute("click YesButton");
        // Callers read the game-over popup next, so two seconds of game time pass first.
        app.Execute("wait 2");
    }

    [Fact]
    public void LaunchOpensTheMenuAfterTheVersionCheck()
    {
        if (World.Forked(this)) return;
        string screen = World.Launch().Screen();

        // Matches the whole button row in this order, so an added, missing or moved menu button
        // fails the test; no popups line means the version popup did not show.
        Assert.Contains("buttons: PlayButton StylesButton SettingsButton AchievementsButton LeaderboardButton SupportButton", screen);
        Assert.DoesNotContain("popups", screen);
        Assert.True(DBConnection_Ctl.Instance.versionRequirementMet);
    }

    [Fact]
    public void MenuButtonsOpenTheirScreens()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();

        string settings = app.Execute("click SettingsButton");
        Assert.Contains("popups: SettingsPopup", settings);
        // The menu's settings popup has no RestartButton, while the pause settings in a game do.
        Assert.DoesNotContain("RestartButton", settings);
        Assert.Contains("PlayButton", app.Execute("click CloseButton"));
        Assert.Contains("popups: Popup.StyleSelect", app.Execute("click StylesButton"));
        app.Execute("click CloseButton");
        // The achievements and leaderboard clicks are checked by their log lines, collected in the
        // list World.Record returns, and not by the screen.
        List<string> log = World.Record();
        app.Execute("click AchievementsButton");
        app.Execute("click LeaderboardButton");
        Assert.Contains(log, l => l.StartsWith("Achievements:"));
        Assert.Contains("Leaderboard", log);
        Assert.Contains("url: mailto:", app.Execute("click SupportButton"));
        string game = app.Execute("click PlayButton");
        Assert.Contains("== Game ==", game);
        // A game started from a normal launch shows no debug buttons.
        Assert.DoesNotContain("DebugNoMoreMoves", game);
        string analytics = World.Analytics();
        Assert.Contains("firstTimeLoading", analytics);
        Assert.Contains("firstTimeStartScreen", analytics);
        Assert.Contains("firstTimePlayButton", analytics);
    }

    [Fact]
    public void MenuSettingsQuitClosesTheApp()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        app.Execute("click SettingsButton");

        Assert.Contains("QUIT THE GAME?", app.Execute("click QuitButton"));
        Assert.Contains("application quit", app.Execute("click YesButton"));
    }

    [Fact]
    public void InGameSettingsBlockPlayTogglesSoundAndRestarts()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        ShapeTray tray = World.Find<ShapeTray>();
        Board board = World.Find<Board>();

        // Pausing sets the tray's private inputBlocked and clears the board's canRotate, and
        // closing the popup must undo both.
        Assert.Contains("RestartButton", app.Execute("click PauseButton"));
        Assert.True(Scenes.Get<bool>(tray, "inputBlocked"));
        Assert.False(Scenes.Get<bool>(board, "canRotate"));
        Assert.Contains("icon MusicIcon: MusicOff", app.Execute("click MusicButton"));
        Assert.True(AudioManager.MusicMuted);
        Assert.DoesNotContain("PlayGamesSignOutButton", app.Execute("click PlayGamesSignOutButton"));
        app.Execute("click CloseButton");
        Assert.False(Scenes.Get<bool>(tray, "inputBlocked"));
        Assert.True(Scenes.Get<bool>(board, "canRotate"));

        app.Execute("click PauseButton");
        Assert.Contains("RESTART THE LEVEL?", app.Execute("click RestartButton"));
        app.Execute("click YesButton");
        // Restarting builds a new Board, so the instance found earlier differs.
        Assert.NotSame(board, World.Find<Board>());
        app.Execute("click PauseButton");
        app.Execute("click QuitButton");
        Assert.Contains("== MainMenu ==", app.Execute("click YesButton"));
    }

    [Fact]
    public void LinkFromSettingsUnlocksTheStyleSyncsAndUnlinks()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        app.Execute("click SettingsButton");

        Assert.Contains("UnlinkFacebookButton", app.Execute("click LinkFacebookButton"));
        Assert.True(DBConnection_Ctl.Instance.linkedFB);
        Assert.True(StyleManager.AvailableStyles.Find(s => s.Data.StyleName == "Ocean").IsUnlocked);
        Assert.Contains("UnlockedStyles", File.ReadAllText(World.Data + "-playfab.json"));

        Assert.Contains("LOG OUT FROM FACEBOOK?", app.Execute("click UnlinkFacebookButton"));
        Assert.Contains("LinkFacebookButton", app.Execute("click YesButton"));
        Assert.False(DBConnection_Ctl.Instance.linkedFB);
        Assert.False(FB.IsLoggedIn);
    }

    [Fact]
    public void ShareSendsAnInviteAndReturnsToTheGameOverPopup()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame(dev: true);
        EndGame(app);
        // Subscribed only after EndGame, so only the share click's invite is counted and the count
        // must be exactly 1.
        EventAggregator.Subscribe(this);

        Assert.Contains("popups: GameOverPopup", app.Execute("click ShareButton"));
        Assert.Equal(1, invites);
    }

    [Fact]
    public void DebugButtonsRunTheGameManagersActions()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame(dev: true);

        Assert.Contains("buttons: ClearAllSpecialTiles ClearPlayerData ClearGameState DebugNoMoreMoves DebugReplayTutorial DebugClearObscuredPrefs"
            + " DebugResetBoosterCooldowns DebugClearUnlockedStyles DebugCreatePlayerDataJson RestartScene GoToMenu BlockConfirmationEnd", app.Screen());
        Assert.Contains("NO MORE MOVES", app.Execute("click DebugNoMoreMoves"));
        Assert.Contains("== MainMenu ==", app.Execute("click GoToMenu"));
    }
}
