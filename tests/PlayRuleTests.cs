/*
 * Xunit tests of the play rules: placing shapes, peeling and scoring lines, colour change,
 * rotation, stages, deals, bombs, boosters, the no-move scan, the end of the game and restoring a
 * saved game. Most tests launch a game, set the board with Play.Fill and the tray with
 * OverrideCurrentShapes, and drive it with text commands. These include drag with a tray index and
 * a target cell, key, booster, wait and pause, and the tests read private state through Scenes.Get
 * or objects from World.Find. Tests that read stored data first point StubEngine.DataPath at
 * World.NewData. Every test returns at once when World.Forked is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

/// <summary>The rules that play rests on.</summary>
public class PlayRuleTests
{
    [Fact]
    public void DropThatDoesNotFitReturnsToItsSlot()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        Play.Fill(0, 0, 1);
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("I4", "I4", "I4"));

        // I4 lies along x as (0,0) to (3,0), so dropped at (6,1) it would reach x 9 on the 8-wide
        // board and is refused; tray 1 dropped on the filled cell (0,0) is refused too, leaving
        // one placed tile.
        app.Execute("drag 0 6 1");
        string screen = app.Execute("drag 1 0 0");

        Assert.Contains("tray 0: active (0,0)1 (1,0)1 (2,0)1 (3,0)1", screen);
        Assert.Contains("tray 1: active", screen);
        Assert.Equal(1, Scenes.Get<int>(World.Find<Board>(), "numberOfPlacedTiles"));
    }

    /// <summary>A row peels as deep as its lowest stack, a column too; 24 tiles score 12 x 6 x (1+2+3+4).</summary>
    [Fact]
    public void LinesPeelToTheirLowestStackAndScoreInChunks()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        Board board = World.Find<Board>();
        // Row 0 is two high except three at x 3, and column 7 from y 1 is two high except one at y
        // 5; the two-high drop at (7,0) completes both, so the row peels two layers (one left at
        // (3,0)) and the column one (one left everywhere but (7,5)).
        for (int i = 0; i < 7; i++) {
            Play.Fill(i, 0, i == 3 ? 3 : 2);
            Play.Fill(7, i + 1, i == 4 ? 1 : 2);
        }
        ShapeData[] shapes = Play.Shapes("Single", "Single", "Single");
        shapes[0].AddCoordinate(new Vector3Int(0, 0, 1));
        World.Find<ShapeTray>().OverrideCurrentShapes(shapes);

        Assert.Contains("ScoreText: 720", app.Execute("drag 0 7 0"));
        Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, new[] { (0, 0), (3, 0), (7, 0), (7, 1), (7, 5), (7, 7) }
            .Select(c => board.GetTileAt(c.Item1, c.Item2).StackSize));
    }

    [Theory]
    [InlineData(0f, false)]
    [InlineData(1f, true)]
    public void ColoursDriftThenShiftOnClears(float percentage, bool shifts)
    {
        if (World.Forked(this, new object[] { percentage, shifts })) return;
        HostApp app = World.LaunchGame();
        Board board = World.Find<Board>();
        // Cloned so the expected colours stay those from before the clear, even if the board
        // rewrites its array.
        Color[] colors = (Color[])Scenes.Get<Color[]>(board, "colorsByLayer").Clone();
        Scenes.Set(board, ("colorChangePercentage", percentage));
        for (int x = 0; x < 7; x++) {
            Play.Fill(x, 0, 1);
        }
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("Single", "Single", "Single"));

        app.Execute("drag 0 7 0");

        // With percentage 0, layer 0 only drifts 5% toward layer 1's colour; with 1 it takes layer
        // 1's colour.
        Assert.Equal(shifts ? colors[1] : Color.Lerp(colors[0], colors[1], 0.05f), board.GetColorByLayer(0));
    }

    [Theory]
    [InlineData("LeftArrow", 7, 0)]
    [InlineData("RightArrow", 0, 7)]
    public void RotationRemapsTheCells(string key, int x, int y)
    {
        if (World.Forked(this, new object[] { key, x, y })) return;
        HostApp app = World.LaunchGame();
        Board board = World.Find<Board>();
        Play.Fill(0, 0, 2);
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("Single", "Single", "Single"));

        // LeftArrow carries the stack at (0,0) to (7,0), RightArrow to (0,7), so the single then
        // dropped on (0,0) lands on an emptied cell.
        app.Execute("key " + key);
        app.Execute("drag 0 0 0");

        Assert.Equal(2, board.GetTileAt(x, y).StackSize);
        BoardTile topLeft = board.GetTileAt(0, 0);
        Assert.Equal(1, topLeft.StackSize);
        // Cell (0,0) is still drawn at the top left: left of x 0 and above the board's position.
        Assert.True(topLeft.transform.position.x < 0 && topLeft.transform.position.y > board.transform.position.y);
    }

    [Fact]
    public void StageRisesOncePerReachedStageUpToTheLast()
    {
        if (World.Forked(this)) return;
        World.LaunchGame();
        StageManager stages = World.Find<StageManager>();
        int raised = 0;
        // Counts one event per stage passed, even in one jump: 1500 points reach stage 4 (three
        // raises), and two million reach the last, stage 8 (four more), seven in all.
        stages.OnStageUp += () => raised++;

        World.Find<ScoreManager>().SetCurrentScore(1500);
        Assert.Equal(4, stages.CurrentStage);
        World.Find<ScoreManager>().SetCurrentScore(2000000);

        Assert.Equal(8, stages.CurrentStage);
        Assert.Equal(7, raised);
    }

    /// <summary>At stage 5 (difficulty 5-8, bombs forced): contiguous stacks up to 3, one bomb on a top tile.</summary>
    [Fact]
    public void DealFitsTheStage()
    {
        if (World.Forked(this)) return;
        World.LaunchGame();
        ShapeTray tray = World.Find<ShapeTray>();
        StageManager stages = World.Find<StageManager>();
        // currentStage is set directly, and the array edited next is shared with the stage config,
        // so the deals see the rate of 100.
        Scenes.Set(stages, ("currentStage", 5));
        StageData.StageConfig stage = stages.CurrentStageConfig;
        stage.topTileTypesChance[0].appeareanceRate = 100;

        for (int deal = 0; deal < 20; deal++) {
            World.Call(tray, "Deal");
            foreach (Shape shape in Scenes.Get<Shape[]>(tray, "shapes")) {
                ShapeData data = shape.ShapeData;
                Assert.InRange(data.BaseDifficulty, 1, stage.maxDifficulty);
                // Difficulty above the base adds stacked tiles: base 2 with 3 base cells at
                // difficulty 5 has 5 - 2 + 3 = 6 tiles, and the heights of its columns also sum to
                // 6.
                Assert.InRange(data.Difficulty, Math.Min(stage.minDifficulty, data.BaseDifficulty + 2 * data.BaseCoordinates.Count), stage.maxDifficulty);
                Assert.Equal(data.Difficulty - data.BaseDifficulty + data.BaseCoordinates.Count, data.Coordinates.Count);
                Assert.Equal(data.BaseCoordinates.Sum(c => data.GetHeightAt(c)), data.Coordinates.Count);
                // Each column fills z from 0 without gaps and is 1 to 3 high; each shape has
                // exactly one bomb, the last tile of its column.
                Assert.All(data.Coordinates, c => Assert.InRange(c.z, 0, data.GetHeightAt(new Vector2Int(c.x, c.y)) - 1));
                Assert.All(data.BaseCoordinates, c => Assert.InRange(data.GetHeightAt(c), 1, 3));
                Assert.Single(shape.GetComponentsInChildren<BombTile>());
                Vector2Int bomb = data.BaseCoordinates.Single(c => data.GetSpecialTile(c) != null);
                Assert.IsType<BombTile>(shape.GetTilesAt(bomb.x, bomb.y).Last());
            }
        }
    }

    /// <summary>A corner bomb peels one layer off its three neighbours; a bomb it peels goes off too.</summary>
    [Fact]
    public void BombClearsOneLayerAroundItAndSetsOffBombs()
    {
        if (World.Forked(this)) return;
        World.LaunchGame();
        Board board = World.Find<Board>();
        Play.Fill(0, 0, 1, "BombTile");
        Play.Fill(1, 0, 2);
        Play.Fill(0, 1, 2);
        Play.Fill(1, 1, 1, "BombTile");
        Play.Fill(1, 1, 1);
        Play.Fill(2, 2, 2);
        Play.Fill(3, 3, 1);
        List<int> reported = new List<int>();
        board.OnSpecialCleared += reported.Add;

        ((BombTile)board.GetTileAt(0, 0).RemoveContentItem()).ActivateEffect();

        // The first bomb peels (1,0), (0,1) and (1,1), reporting 3; that peel sets off the bomb at
        // (1,1), which peels the only non-empty cells around it, (1,0), (0,1) and (2,2), reporting
        // 3 again. So (1,0) and (0,1) lose both layers, (1,1) keeps one tile and (3,3) is
        // untouched.
        Assert.Equal(new[] { 3, 3 }, reported);
        Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, new[] { board.GetTileAt(0, 0), board.GetTileAt(1, 0), board.GetTileAt(0, 1),
            board.GetTileAt(1, 1), board.GetTileAt(2, 2), board.GetTileAt(3, 3) }.Select(t => t.StackSize));
    }

    /// <summary>The drill's 30 minutes are halved for a linked player.</summary>
    [Fact]
    public void BoosterCooldownIsHalvedWhenLinked()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        // Linked is set before the drill is used; 30 minutes halved is 900 s, and the range down
        // to 895 allows for seconds already run.
        DBConnection_Ctl.Instance.linkedFB = true;
        Play.Fill(2, 2, 1);

        app.Execute("booster drill 2 2");

        Assert.InRange(PlayerDataManager.GetBoosterCooldown(BoosterType.Drill).TotalSeconds, 895, 900);
    }

    /// <summary>Only a vertical gap of four is left: the bar fits turned, the square nowhere.</summary>
    [Fact]
    public void ScanGreysOutShapesThatFitInNoOrientation()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        bool noMoves = false;
        ShapeTray tray = World.Find<ShapeTray>();
        tray.OnNoMoreMoves += () => noMoves = true;
        // Every cell is one high except x 0, y 0 to 3, a vertical gap of four, which I4 fits only
        // when turned; no game-over event may fire.
        for (int x = 0; x < 8; x++) {
            for (int y = x == 0 ? 4 : 0; y < 8; y++) {
                Play.Fill(x, y, 1);
            }
        }

        tray.OverrideCurrentShapes(Play.Shapes("I4", "O4", "O4"));

        string screen = app.Execute("show");
        Assert.Contains("tray 0: active", screen);
        Assert.Contains("tray 1: inactive", screen);
        Assert.False(noMoves);
    }

    /// <summary>No move with a bomb on the board: the video clears it and its neighbours, and play goes on.</summary>
    [Fact]
    public void SpecialTilesOfferLetsTheGameGoOn()
    {
        if (World.Forked(this)) return;
        StubEngine.DataPath = World.NewData();
        PlayerPrefs.SetInt("TutorialCompleted", 1);
        HostApp app = World.LaunchGame(World.Data);
        // All cells are two high except (6,0) and (7,0), left empty, and x 2 to 4, y 3 to 5, which
        // are one high, with the bomb at (3,4).
        for (int x = 0; x < 8; x++) {
            for (int y = x < 6 ? 0 : 1; y < 8; y++) {
                Play.Fill(x, y, x > 1 && x < 5 && y > 2 && y < 6 ? 1 : 2, x == 3 && y == 4 ? "BombTile" : "NormalTile");
            }
        }
        World.Find<ShapeTray>().OverrideCurrentShapes(Play.Shapes("Domino", "I3", "I3"));
        // After the domino's drop no move remains, so the offer to clear the special tiles
        // appears.
        Assert.Contains("WATCH A VIDEO TO CLEAR ALL SPECIAL TILES?", app.Execute("drag 0 6 0"));

        string screen = app.Execute("click WatchVideoButton");
        // pause comes before GameState is read from ObscuredPrefs, which must hold gameOver false.
        app.Execute("pause");

        Assert.Contains("tray 1: active", screen);
        Assert.False(World.Find<Board>().HasSpecialTiles);
        Assert.False(JsonUtility.FromJson<GameStateSaver.GameState>(ObscuredPrefs.GetString("GameState")).gameOver);
    }

    /// <summary>With the end confirmation blocked, a booster that makes room lets play go on and the game be saved.</summary>
    [Fact]
    public void BoosterAfterABlockedEndConfirmationKeepsTheGame()
    {
        if (World.Forked(this)) return;
        StubEngine.DataPath = World.NewData();
        PlayerPrefs.SetInt("TutorialCompleted", 1);
        HostApp app = World.LaunchGame(World.Data, dev: true);
        // With the end confirmation blocked, the drag opens no popup; the drill at (5,0) then
        // makes room, so tray 1 is usable again.
        Play.LeaveOneDrop();
        app.Execute("click BlockConfirmationEnd");
        Assert.DoesNotContain("popups", app.Execute("drag 0 6 0"));

        Assert.Contains("tray 1: active", app.Execute("booster drill 5 0"));
        app.Execute("pause");

        Assert.False(JsonUtility.FromJson<GameStateSaver.GameState>(ObscuredPrefs.GetString("GameState")).gameOver);
    }

    /// <summary>A bomb removed while its sound plays does not keep the next bomb silent.</summary>
    [Fact]
    public void NextBombSoundsAfterABombIsRemovedMidSound()
    {
        if (World.Forked(this)) return;
        World.LaunchGame();
        Board board = World.Find<Board>();
        Play.Fill(0, 0, 1, "BombTile");
        Play.Fill(7, 7, 1, "BombTile");
        // The first bomb is destroyed right after ActivateEffect, while its sound plays; 0.1 s
        // later the second bomb's AudioSource must be playing.
        StubEngine.Run(0.1f);
        BombTile first = (BombTile)board.GetTileAt(0, 0).RemoveContentItem();
        first.ActivateEffect();
        UnityEngine.Object.Destroy(first.gameObject);
        StubEngine.Run(0.1f);

        BombTile second = (BombTile)board.GetTileAt(7, 7).RemoveContentItem();
        second.ActivateEffect();

        Assert.True(second.GetComponentInChildren<AudioSource>().isPlaying);
    }

    /// <summary>The last drop clears a line and leaves no move and no usable booster: its points count.</summary>
    [Fact]
    public void GameEndingOnAClearingDropKeepsThatDropsPoints()
    {
        if (World.Forked(this)) return;
        HostApp app = World.LaunchGame();
        Play.Fill(0, 0, 1);
        // Drilling (0,0) uses the drill, so no booster is usable when the last drop ends the game.
        app.Execute("booster drill 0 0");
        Play.LeaveOneDrop();

        app.Execute("drag 0 6 0");

        // wait 1 lets the game-over popup appear; it and HighScore must include the 720 points of
        // the clearing drop.
        Assert.Contains("GameOverPopup(Clone)/ScoreText: 720", app.Execute("wait 1"));
        Assert.Equal(720, PlayerDataManager.HighScore);
    }

    /// <summary>A saved game in the prefs or a GameState.json file, restored or dropped.</summary>
    [Theory]
    [InlineData(true, 8, false, 100, true)]
    [InlineData(true, 8, false, 60001, false)]
    [InlineData(false, 8, true, 100, false)]
    [InlineData(false, 6, false, 100, false)]
    public void SavedGameIsRestoredOrDropped(bool file, int rows, bool gameOver, int score, bool restored)
    {
        if (World.Forked(this, new object[] { file, rows, gameOver, score, restored })) return;
        StubEngine.DataPath = World.NewData();
        // A file game with score 100 is restored and the same with 60001 is dropped; a prefs game
        // marked over is dropped, and so is a 6 x 6 board. Each board holds one bomb at (0,0).
        GameStateSaver.GameState state = new GameStateSaver.GameState { boardData = new GameStateSaver.BoardData(rows, rows),
            currentShapes = new List<ShapeData>(), boosterAmounts = new List<GameStateSaver.BoosterData>(), currentScore = score, gameOver = gameOver };
        for (int i = 0; i < rows; i++) {
            for (int j = 0; j < rows; j++) {
                state.boardData[i, j] = new List<TileContent.TileType>();
            }
        }
        state.boardData[0, 0].Add(TileContent.TileType.Bomb);
        if (file) {
            // The file copy lacks the scoreStack field, while the prefs copy carries a one-entry
            // stack equal to the score.
            File.WriteAllText(World.Data + "/GameState.json", JsonUtility.ToJson(state).Replace("\"scoreStack\":[],", ""));
        }
        else {
            state.scoreStack = new List<ObscuredInt> { score };
            ObscuredPrefs.CryptoKey = DateTime.Now.ToLongDateString();
            ObscuredPrefs.SetString("GameState", JsonUtility.ToJson(state));
        }

        string screen = World.LaunchGame(World.Data).Screen();

        // Row 0 shows cell (0,0) as 1B when restored and as . when dropped; the file is removed
        // either way, and the prefs key is kept only on restore, whose score must pass
        // ValidateScore.
        Assert.Contains(restored ? "0  1B" : "0  .", screen);
        Assert.Contains("ScoreText: " + (restored ? score : 0), screen);
        Assert.Equal(restored, ObscuredPrefs.HasKey("GameState"));
        Assert.False(File.Exists(World.Data + "/GameState.json"));
        Assert.True(!restored || World.Find<ScoreManager>().ValidateScore());
    }
}
