/*
 * Drives whole games through HostApp's typed commands and checks three kinds of result: the screen
 * text each command returns, scene objects (some read from private fields through Scenes.Get) and
 * the analytics log. Each test first calls World.Forked, then launches the program, deals chosen
 * shapes with OverrideCurrentShapes and stacks tiles with Play.Fill before playing. Play holds the
 * shared steps. Shapes loads shape assets by name for the tray, Fill stacks tile prefabs on a
 * cell, and LeaveOneDrop builds a board with a single legal move. Hold presses a tray shape and
 * drags it over a cell without releasing, and Part cuts one section out of a screen dump.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Playing a game from the program's start through typed commands.</summary>
public class PlayTests
{
    [Fact]
    public void DealsHighlightsPlacesClearsAndScores()
    {
        // In the test runner this returns true once a child process has run this same method, so
        // everything below runs only in that child, on a program started fresh.
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        ShapeTray tray = World.Find<ShapeTray>();
        Board board = World.Find<Board>();
        // The default deal is checked before it is overridden, so a launch must deal exactly three
        // shapes.
        Assert.Equal(3, tray.GetCurrentShapesData().Count);
        // Slot 0's bar is dropped with its origin on cell (0,0); the held slot 1 bar then goes
        // over (4,0), and the highlight asserted at (7,0) shows it spans columns 4 to 7, so the
        // two bars together fill row 0.
        tray.OverrideCurrentShapes(Play.Shapes("I4", "I4", "Single"));
        app.Execute("drag 0 0 0");

        // Hold leaves the pointer down, so the highlight and preview state can be read before the
        // release places the shape.
        Play.Hold(app, 1, 4, 0);
        BoardTile target = board.GetTileAt(7, 0);
        // The highlight is only visible as the background renderer's material colour, compared
        // here with the tile's private highlight colour.
        Assert.Equal(Scenes.Get<Color>(target, "highlightColor"), Scenes.Get<Renderer>(target, "background").material.color);
        // The piece placed at (0,0) by the first drag is expected to play its preview animation
        // while the held bar would complete its row.
        Assert.True(board.GetTileAt(0, 0).GetComponentInChildren<TileContent>().IsPlayingPreviewAnim);
        string screen = app.Execute("release");

        // On release the eight tiles of row 0 clear; the asserts expect a score of 120 and eight
        // cleared tiles, and the board must be empty afterwards.
        Assert.Contains("ScoreText: 120", screen);
        Assert.Contains("TilesClearedText: 8", screen);
        Assert.True(board.IsEmpty);
        // After the clear, the Single in slot 2 can still be dropped on (3,3); the returned screen
        // must not contain the word empty, and the cell holds a stack of one.
        Assert.DoesNotContain("empty", app.Execute("drag 2 3 3"));
        Assert.Equal(1, board.GetTileAt(3, 3).StackSize);
    }

    [Fact]
    public void RotatesByKeyTapAndSwipe()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("Single", "Single", "Single"));
        // One tile is placed at (0,0) first, so that the rotation's effect on board coordinates
        // can be checked: after one left-arrow turn the same tile is read at (7,0).
        app.Execute("drag 0 0 0");

        Assert.Contains("rotation 1", app.Execute("key LeftArrow"));
        Assert.Equal(1, World.Find<Board>().GetTileAt(7, 0).StackSize);
        // A press and release at the same point, a tap, is expected to turn the board back to
        // rotation 0.
        app.Execute("press 60 960");
        Assert.Contains("rotation 0", app.Execute("release"));
        // A horizontal drag of 600 pixels turns the board as soon as the move arrives, before any
        // release.
        app.Execute("press 300 900");
        Assert.Contains("rotation 1", app.Execute("move 900 900"));
        // The first rotator helper image must show half alpha after the swipe, compared to three
        // decimal places.
        Assert.Equal(0.5f, Scenes.Get<Image[]>(World.Find<BoardRotator>(), "rotatorHelpers")[0].color.a, 3);
        Assert.Contains("firstTimeRotateBoard", World.Analytics());
    }

    [Fact]
    public void StageRisesAtItsScore()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        // Rows 0 and 1 get one tile on each of columns 0 to 5, so columns 6 and 7 stay open in
        // both rows.
        for (int x = 0; x < 6; x++) {
            Play.Fill(x, 0, 1);
            Play.Fill(x, 1, 1);
        }
        // The O4 in slot 0 dropped at (6,0) is meant to fill the open cells at columns 6 and 7;
        // the asserts expect 360 points and a rise to stage 2.
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("O4", "Single", "Single"));

        Assert.Contains("ScoreText: 360", app.Execute("drag 0 6 0"));
        Assert.Equal(2, World.Find<StageManager>().CurrentStage);
    }

    [Fact]
    public void BombInAClearedLineClearsAroundIt()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        for (int x = 0; x < 6; x++) {
            // Column 3 of row 0 gets a BombTile instead of a normal tile.
            Play.Fill(x, 0, 1, x == 3 ? "BombTile" : "NormalTile");
            Play.Fill(x, 1, 1);
        }
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("Domino", "Single", "Single"));
        // In the printed grid the row label comes first and then one stack per column, so this row
        // shows the bomb, marked B, at column 3.
        Assert.Contains("0  1  1  1  1B 1  1  .  .", app.Screen());

        string screen = app.Execute("drag 0 6 0");

        // Row 1, which the domino does not complete, loses its tiles at columns 2 to 4, the cells
        // around the bomb's column, while columns 0, 1 and 5 keep theirs.
        Assert.Contains("1  1  1  .  .  .  1  .  .", screen);
        Assert.Contains("ScoreText: 192", screen);
    }

    [Fact]
    public void DrillAndDetonatorWorkThenCoolDown()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame(dev: true);
        // Cell (2,2) gets three tiles, (5,5) a normal tile under two bombs, and (5,6) one tile
        // beside it.
        Play.Fill(2, 2, 3);
        Play.Fill(5, 5, 1);
        Play.Fill(5, 5, 2, "BombTile");
        Play.Fill(5, 6, 1);
        Board board = World.Find<Board>();

        // The drill removes the whole three-tile stack, not just its top, and its uses fall to 0.
        Assert.Contains("booster Drill: uses 0", app.Execute("booster drill 2 2"));
        Assert.Equal(0, board.GetTileAt(2, 2).StackSize);
        // The detonator removes both bombs at (5,5) but keeps the normal tile beneath them, and
        // the neighbouring (5,6) is left vacant.
        Assert.Contains("booster Detonator: uses 0", app.Execute("booster detonator 5 5"));
        Assert.Equal(new[] { TileContent.TileType.Normal }, board.GetTileAt(5, 5).GetContentTypes());
        Assert.True(board.GetTileAt(5, 6).IsVacant);

        // After the scene restart each booster has one use again, with its cooldown running. The
        // prefixes expect close to 30 minutes for the drill and 60 for the detonator, less the
        // fraction of a second already passed.
        string screen = app.Execute("click RestartScene");
        Assert.Contains("booster Drill: uses 1, cooldown 00:29:5", screen);
        Assert.Contains("booster Detonator: uses 1, cooldown 00:59:5", screen);
        // A booster still on cooldown opens the reset-cooldown popup instead of acting.
        Assert.Contains("popups: ResetBoosterCooldownPopup", app.Execute("booster drill 0 0"));
    }

    [Fact]
    public void BoardWithNoMoveEndsTheGame()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        // LeaveOneDrop leaves only (6,0) and (7,0) open, so the domino dropped there is the last
        // possible move.
        Play.LeaveOneDrop();

        // With no move left, the game asks before ending; the yes click and a one-second wait let
        // the game-over popup come up.
        Assert.Contains("NO MORE MOVES. END THE GAME?", app.Execute("drag 0 6 0"));
        app.Execute("click YesButton");
        string screen = app.Execute("wait 1");

        Assert.Contains("popups: GameOverPopup", screen);
        // The final score of 720 appears in the popup and also becomes the stored highscore.
        Assert.Contains("GameOverPopup(Clone)/ScoreText: 720", screen);
        Assert.Equal(720, PlayerDataManager.HighScore);
    }

    [Fact]
    public void PausedGameComesBackAfterARestart()
    {
        if (World.Forked(this)) return;
        // The data folder is made and the tutorial flag stored before launch, so the saved game
        // lands in World.Data, where the restart reads it.
        StubEngine.DataPath = World.NewData();
        PlayerPrefs.SetInt("TutorialCompleted", 1);
        HostApp app = World.LaunchGame(World.Data);
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("I4", "I4", "Domino"));
        app.Execute("drag 0 0 0");
        app.Execute("drag 1 4 0");
        app.Execute("drag 2 3 3");
        // The screen after the drill use is kept as the state the restart must bring back.
        string before = app.Execute("booster drill 3 3");
        app.Execute("pause");

        // World.Restart runs the program in a new process on the same data folder, presses play
        // and returns its output.
        string after = World.Restart("click PlayButton");

        // Only the text from the board line to the first booster line must match exactly; the
        // booster lines are checked on their own, and the drill line must be gone after the
        // restart.
        Assert.Equal(Play.Part(before, "board", "booster"), Play.Part(after, "board", "booster"));
        Assert.Contains("ScoreText: 120", after);
        Assert.DoesNotContain("booster Drill", after);
    }
}

/// <summary>Shared steps of the play tests.</summary>
public static class Play
{
    /// <summary>Completed clones of shape assets, placed as they are.</summary>
    public static ShapeData[] Shapes(params string[] names) => names.Select(n => {
        // Shapes are loaded from Resources/Shapes by asset name; for an unknown name Load returns
        // null, and reading Data then throws.
        ShapeData data = Resources.Load<ShapeDataObject>("Shapes/" + n).Data.Clone();
        data.CompleteShape();
        return data;
    }).ToArray();

    /// <summary>Stacks tiles of a TileContents prefab on a board cell.</summary>
    public static void Fill(int x, int y, int layers, string tile = "NormalTile")
    {
        // Each layer is a new prefab instance added at the cell, so layers is the number of tiles
        // stacked there.
        for (int k = 0; k < layers; k++) {
            World.Find<Board>().AddTileContentAt(x, y, Object.Instantiate(Resources.Load<TileContent>("TileContents/" + tile)));
        }
    }

    /// <summary>
    /// Stacks two tiles on every cell but (6,0) and (7,0), and deals a domino and two bars of
    /// three: the domino dropped there is the last move.
    /// </summary>
    public static void LeaveOneDrop()
    {
        // Columns 0 to 5 start at row 0 and columns 6 and 7 at row 1, so only (6,0) and (7,0) stay
        // empty and every other cell holds two tiles.
        for (int x = 0; x < 8; x++) {
            for (int y = x < 6 ? 0 : 1; y < 8; y++) {
                Fill(x, y, 2);
            }
        }
        // The two bars of three cannot fit the two-cell gap, so the domino is left as the only
        // move.
        World.Find<ShapeTray>().OverrideCurrentShapes(Shapes("Domino", "I3", "I3"));
    }

    /// <summary>Presses on a tray shape and moves it until its origin is over the cell, still pressed.</summary>
    public static void Hold(HostApp app, int slot, int col, int row)
    {
        ShapeTray tray = World.Find<ShapeTray>();
        // The press goes to the slot's world position projected through the main camera.
        Vector3 from = Scenes.Get<Transform[]>(tray, "slots")[slot].position;
        Camera camera = Camera.main;
        app.Execute(Pointer("press", camera.WorldToScreenPoint(from)));
        // The offset takes the shape's origin, not the slot, onto the tile: with the tile at x 2
        // and the origin at x -1 the pointer moves 3 units right of the slot.
        Vector3 delta = World.Find<Board>().GetTileAt(col, row).transform.position - Scenes.Get<Shape[]>(tray, "shapes")[slot].OriginPosition;
        // Only x and y of the offset are added, so the projected point keeps the slot's depth.
        app.Execute(Pointer("move", camera.WorldToScreenPoint(from + new Vector3(delta.x, delta.y, 0f))));
    }

    /// <summary>
    /// Invariant formatting keeps the decimal separator a dot whatever the current culture.
    /// </summary>
    private static string Pointer(string command, Vector3 p) => FormattableString.Invariant($"{command} {p.x} {p.y}");

    /// <summary>The screen's lines from the one starting with start up to the one starting with end.</summary>
    public static string Part(string screen, string start, string end)
    {
        // Both searches include the leading newline, so a section named on the screen's first line
        // is not found. If the start or the end is missing, IndexOf gives -1 and Substring throws.
        int from = screen.IndexOf("\n" + start);
        return screen.Substring(from, screen.IndexOf("\n" + end, from) - from);
    }
}
