/*
 * Saves and restores an unfinished game. Init keeps the board, shape tray, score manager and
 * booster tray, then restores a GameState from a JSON file in persistentDataPath or from an
 * ObscuredPrefs key. A file is deleted once read and its text is copied into that key. SaveState
 * snapshots tile content types, booster amounts, current shapes, score and score stack, and stores
 * them as JSON under the key on application pause and quit unless BlockSave was called. The
 * game-over flag is saved with the state, so LoadState discards a finished game instead of
 * rebuilding it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameStateSaver : MonoBehaviour
{
    /// <summary>
    /// Rows, then Cols, then TileList nesting lets JsonUtility serialise the grid, because it does
    /// not handle multidimensional arrays or directly nested lists.
    /// </summary>
    [Serializable]
    public class BoardData
    {
        public BoardRow[] Rows;

        [Serializable]
        public class BoardRow
        {
            public TileList[] Cols;
        }

        [Serializable]
        public class TileList
        {
            public List<TileContent.TileType> tileList;
        }

        /// <summary>
        /// The indexer hides the wrappers: boardData[2, 3] reads Rows[2].Cols[3].tileList, and
        /// setting it stores a new TileList holding the given list.
        /// </summary>
        public List<TileContent.TileType> this[int rowIndex, int colIndex]
        {
            get
            {
                return Rows[rowIndex].Cols[colIndex].tileList;
            }
            set
            {
                Rows[rowIndex].Cols[colIndex] = new TileList { tileList = value };
            }
        }

        /// <summary>
        /// Row and column arrays are allocated here, but each TileList stays null until the indexer
        /// sets it. SaveState fills every cell of the Size by Size grid.
        /// </summary>
        public BoardData(int rows, int columns)
        {
            Rows = new BoardRow[rows];
            for (int i = 0; i < Rows.Length; i++)
            {
                Rows[i] = new BoardRow();
                Rows[i].Cols = new TileList[columns];
            }
        }
    }

    [Serializable]
    public class BoosterData
    {
        /// <summary>
        /// A Dictionary cannot be serialised by JsonUtility, so booster amounts are stored as a
        /// list of these pairs.
        /// </summary>
        public BoosterType boosterType;
        public int amount;

        public BoosterData(BoosterType boosterType, int amount)
        {
            this.boosterType = boosterType;
            this.amount = amount;
        }
    }

    [Serializable]
    public class GameState
    {
        public BoardData boardData;
        public List<ShapeData> currentShapes;
        public List<BoosterData> boosterAmounts;
        public List<ObscuredInt> scoreStack;
        public int currentScore;
        public bool gameOver;
    }

    private Board board = null;
    private ShapeTray shapeTray = null;
    private ScoreManager scoreManager = null;
    private BoosterTray boosterTray = null;
    /// <summary>
    /// Once set, it stays true, so pause and quit never save again for the life of this component.
    /// </summary>
    private bool saveBlocked = false;
    /// <summary>
    /// Copied into GameState.gameOver on each save.
    /// </summary>
    private bool gameOverFlag = false;

    private const string gameStatePath = "/GameState.json";
    private const string gameStateKey = "GameState";

    private static string filePath { get { return Application.persistentDataPath + gameStatePath; } }

    public void Init(Board board, ShapeTray shapeTray, ScoreManager scoreManager, BoosterTray boosterTray)
    {
        ObscuredPrefs.CryptoKey = DateTime.Now.ToLongDateString();

        this.board = board;
        this.shapeTray = shapeTray;
        this.scoreManager = scoreManager;
        this.boosterTray = boosterTray;

        // The file is deleted right after reading, before the score check. A file whose
        // currentScore is above 60000 is dropped without loading or being copied to prefs.
        if (System.IO.File.Exists(filePath))
        {
            string gameStateString = System.IO.File.ReadAllText(filePath);
            System.IO.File.Delete(filePath);
            GameState gameState = JsonUtility.FromJson<GameState>(gameStateString);
            if (gameState.currentScore > 60000)
            {
                return;
            }
            // An older save with no score stack gets a one-entry stack holding its current score.
            // The raw text stored in prefs below does not include this added stack.
            if (gameState.scoreStack == null)
            {
                gameState.scoreStack = new List<ObscuredInt>();
                gameState.scoreStack.Add(gameState.currentScore);
            }
            ObscuredPrefs.SetString(gameStateKey, gameStateString);
            LoadState(gameState);
        }
        else if (ObscuredPrefs.HasKey(gameStateKey))
        {
            string gameStateString = ObscuredPrefs.GetString(gameStateKey);
            GameState gameState = JsonUtility.FromJson<GameState>(gameStateString);
            LoadState(gameState);
        }
    }

    public void BlockSave()
    {
        saveBlocked = true;
    }

    public void SetGameOverFlag(bool active)
    {
        gameOverFlag = active;
    }

    /// <summary>
    /// Only the prefs key is removed. A JSON file on disk is handled by Init alone.
    /// </summary>
    public void ClearState()
    {
        if (ObscuredPrefs.HasKey(gameStateKey))
        {
            ObscuredPrefs.DeleteKey(gameStateKey);
        }
    }

    private void SaveState()
    {
        GameState gameState = new GameState();

        gameState.gameOver = gameOverFlag;

        gameState.boardData = new BoardData(board.Size, board.Size);
        for (int i = 0; i < board.Size; i++)
        {
            for (int j = 0; j < board.Size; j++)
            {
                BoardTile tile = board.GetTileAt(i, j);
                // Content types are listed in layer order, and LoadState uses each list index as
                // the layer when it picks the colour.
                gameState.boardData[i, j] = tile.GetContentTypes();
            }
        }

        gameState.boosterAmounts = new List<BoosterData>();
        Dictionary<BoosterType, int> boosterAmounts = boosterTray.GetBoosterAmounts();
        foreach (KeyValuePair<BoosterType, int> kv in boosterAmounts)
        {
            gameState.boosterAmounts.Add(new BoosterData(kv.Key, kv.Value));
        }

        gameState.currentShapes = shapeTray.GetCurrentShapesData();
        gameState.currentScore = (int)scoreManager.CurrentScore;
        gameState.scoreStack = scoreManager.CurrentScoreStack;

        string gameStateString = JsonUtility.ToJson(gameState, true);
        ObscuredPrefs.SetString(gameStateKey, gameStateString);
    }

    private void LoadState(GameState gameState)
    {
        // A game saved after running out of moves is cleared, not restored. Only the row count is
        // checked against the board size.
        if (gameState.gameOver)
        {
            ClearState();
            return;
        }
        else if (gameState.boardData.Rows.Length != board.Size)
        {
            Debug.LogError("Saved data doesn't match current board size! Deleting corrupted data");
            ClearState();
            return;
        }
        else
        {
            TileContent[] tileContents = Resources.LoadAll<TileContent>("TileContents");
            Dictionary<TileContent.TileType, TileContent> tileContentDictionary = new Dictionary<TileContent.TileType, TileContent>();

            foreach (TileContent tileContent in tileContents)
            {
                // Add throws if two loaded TileContent assets share a Type.
                tileContentDictionary.Add(tileContent.Type, tileContent);
            }

            for (int i = 0; i < board.Size; i++)
            {
                for (int j = 0; j < board.Size; j++)
                {
                    for (int k = 0; k < gameState.boardData[i, j].Count; k++)
                    {
                        TileContent.TileType tileType = gameState.boardData[i, j][k];

                        TileContent tileContent = Instantiate(tileContentDictionary[tileType]);
                        // A duration of 0 applies the layer colour at once.
                        tileContent.TweenColor(board.GetColorByLayer(k), 0);
                        board.AddTileContentAt(i, j, tileContent);
                    }
                }
            }

            shapeTray.OverrideCurrentShapes(gameState.currentShapes.ToArray());

            scoreManager.SetCurrentScore(gameState.currentScore);
            scoreManager.CurrentScoreStack = gameState.scoreStack;

            foreach (BoosterData boosterData in gameState.boosterAmounts)
            {
                boosterTray.OverrideBoosterAmount(boosterData.boosterType, boosterData.amount);
            }
            // Runs after all booster amounts are overridden, so the active state reflects the
            // restored counts.
            boosterTray.CheckBoosterActive();
            Resources.UnloadUnusedAssets();
        }
    }

    void OnApplicationPause(bool pause)
    {
        // Saves only when the app goes into the background, not when it resumes.
        if (pause && !saveBlocked)
        {
            SaveState();
        }
    }

    void OnApplicationQuit()
    {
        if (!saveBlocked)
        {
            SaveState();
        }
    }
}
