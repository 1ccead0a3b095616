/*
 * Runs one play session: it wires the board, shape tray, booster tray, stage, score, tutorial and
 * saved-state components together, makes each tray block the other's input while it drags, and
 * drives the end-of-game flow. When the shape tray reports no moves, NoMoreMoveCoroutine marks the
 * saved state as game over. It then offers to clear special tiles, asks for confirmation while a
 * booster could still help, or goes straight to GameOver. GameOver stores the highscore, reports
 * analytics, stops saving and clears the stored state, then shows the game-over popup after
 * gameOverDelay. Each popup is created under hudCanvas and returns control through a callback that
 * usually re-enables this object and uiGroup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Events;
using Misavan;
using GetSocialSdk.Ui;
using GetSocialSdk.Core;
using System;

public class GameManager : MonoBehaviour
{
    [SerializeField] private Board board = null;
    [SerializeField] private ShapeTray shapeTray = null;
    [SerializeField] private BoosterTray boosterTray = null;
    [SerializeField] private StageManager stageManager = null;
    [SerializeField] private ScoreManager scoreManager = null;
    [SerializeField] private TutorialManager tutorialManager = null;
    [SerializeField] private GameStateSaver gameStateSaver = null;
    [SerializeField] private GameObject debugUI = null;

    [SerializeField] public GameObject uiGroup = null;
    [SerializeField] private GameObject topUI = null;
    

    [SerializeField] private RemoveSpecialTilesPopup removeTilesPopup = null;
    [SerializeField] private ResetBoosterCooldownPopup resetBoosterCooldownPopup = null;
    [SerializeField] private GameOverPopup gameOverPopup = null;
    [SerializeField] private YesNoPopup confirmationEndPopup = null;
    [SerializeField] private SettingsPopup settingsPopup = null;
    [SerializeField] private Canvas hudCanvas = null;

    [SerializeField] private Button pauseButton = null;

    [SerializeField] private float gameOverDelay = 1f;

    /// <summary>
    /// Highscore read in Awake before any play. SaveHighscore may raise the stored highscore during
    /// GameOver, so this earlier copy is what the score is compared with for the new-highscore
    /// message, analytics and the game-over popup.
    /// </summary>
    private int oldHighscore = 0;

    /// <summary>
    /// Set only when the end confirmation popup is created. OnBoosterUsed destroys its object
    /// whenever this is non-null.
    /// </summary>
    private YesNoPopup confirmationEndInstance = null;
    /// <summary>
    /// Once BlockConfirmationEnd sets this, it stays true. Running out of moves with a usable
    /// booster then opens no confirmation and does not call GameOver, so the flow waits until
    /// OnBoosterUsed rescans the board.
    /// </summary>
    private bool blockConfirmationEnd = false;
    /// <summary>
    /// Assigned at the end of Awake, so Instance is null while the Init calls in Awake run.
    /// </summary>
    private static GameManager instance = null;
    #region Public Methods

    /// <summary>
    /// Raised in GameOverCompleted, after the game-over animation delay and before the popup is
    /// created.
    /// </summary>
    public event Action OnGameOver = null;

    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }

    public void ClearAllSpecialTiles()
    {
        board.ClearAllSpecialTiles();
    }

    public void RestartScene()
    {
        // Removes the prefs-stored game first, so the reloaded scene's GameStateSaver.Init does
        // not restore the game that is being restarted.
        gameStateSaver.ClearState();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        // LoadScene without async finishes on the next frame, so this message is still published
        // from the current scene.
        EventAggregator.Publish(new EndSessionMessage());
    }

    public void GoToMenu()
    {
        gameStateSaver.ClearState();
        SceneManager.LoadScene("MainMenu");
        EventAggregator.Publish(new EndSessionMessage());
    }

    public void ClearPlayerData()
    {
        PlayerDataManager.ClearData();
        scoreManager.SetHighscoreText();
    }

    public void ClearGameState()
    {
        gameStateSaver.ClearState();
        // Blocking saves too means a later pause or quit will not write a fresh state back.
        gameStateSaver.BlockSave();
    }

    public void DebugNoMoreMoves()
    {
        // Enters the same end flow as the shape tray's no-moves event.
        StartCoroutine(NoMoreMoveCoroutine());
    }

    public void DebugReplayTutorial()
    {
        tutorialManager.ClearProgress();
        RestartScene();
    }

    public void DebugClearObscuredPrefs()
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteAll();
    }

    public void DebugResetBoosterCooldowns()
    {
        boosterTray.ResetAllBoosterCooldowns();
    }

    public void DebugClearUnlockedStyles()
    {
        StyleManager.ClearStyleProgress();
    }

    public void DebugCreatePlayerDataJson()
    {
        PlayerDataManager.DebugCreateJsonSaveData((int)scoreManager.CurrentScore);
    }

    public void BlockConfirmationEnd()
    {
        blockConfirmationEnd = true;
    }

    #endregion

    #region Private Methods

    private void OnNoMoreMoves()
    {
        StartCoroutine(NoMoreMoveCoroutine());
    }

    private void GameOver()
    {
        // Runs first because it may reset an invalid score to 0. The analytics call and the
        // highscore comparisons below then use the validated score.
        SaveHighscore();
        AnalyticsManager.Instance.GameOver(stageManager.CurrentStage, (int)scoreManager.CurrentScore, board.NumberOfTimesRotated, ((int)scoreManager.CurrentScore > oldHighscore));
        // Saving is blocked before the state is cleared, so a pause or quit after this point
        // cannot store the finished game again.
        gameStateSaver.BlockSave();
        gameStateSaver.ClearState();

        board.BlockRotation();
        EventAggregator.Publish(new EndSessionMessage());

        if ((int)scoreManager.CurrentScore > oldHighscore)
        {
            EventAggregator.Publish(new NewHighscoreMessage());
        }
        StartCoroutine(PlayGameOverAnim());
       
    }
    private IEnumerator PlayGameOverAnim()
    {
        // The board animation gets the same duration that the coroutine waits before showing the
        // game-over popup.
        board.PlayGameOver(gameOverDelay);
        yield return new WaitForSeconds(gameOverDelay);
        GameOverCompleted();
    }
    /// <summary>
    /// The order matters. The saver's Init may restore a game onto the board, trays and score, so
    /// the board and booster tray are initialised first. The shape tray and score manager are
    /// initialised after the saver. ScanBoard runs last, after OnNoMoreMoves is subscribed, so a
    /// restored board with no moves still triggers the end flow.
    /// </summary>
    private void Awake()
    {
        AnalyticsManager.Instance.StartBoard();
        // The debug panel is visible only in development builds.
        debugUI.SetActive(Debug.isDebugBuild);
        RemoveSpecialTilesPopup.CacheVideo();
        ResetBoosterCooldownPopup.CacheVideo();
        tutorialManager.Init(board, shapeTray, gameStateSaver);
        board.Init();
        stageManager.Init();
        boosterTray.Init(board);

        gameStateSaver.Init(board, shapeTray, scoreManager, boosterTray);
        shapeTray.Init();

        scoreManager.Init();

        // Each tray blocks the other tray's input while one of its items is being dragged, and
        // unblocks it on release.
        boosterTray.OnBoosterStartDragging += OnBoosterStartDragging;
        boosterTray.OnBoosterStopDragging += OnBoosterStopDragging;
        boosterTray.OnBoosterUsed += OnBoosterUsed;
        boosterTray.OnBoosterCooldownTapped += OnBoosterCooldownTapped;
        shapeTray.OnShapeStartDragging += OnShapeStartDragging;
        shapeTray.OnShapeStopDragging += OnShapeStopDragging;

        oldHighscore = PlayerDataManager.HighScore;


        pauseButton.onClick.AddListener(() =>
        {
            ShowSettingScreen();
        });
        shapeTray.OnNoMoreMoves += OnNoMoreMoves;
        shapeTray.ScanBoard();

        instance = this;
    }

    private void Start()
    {
        AudioManager.Initialize();
        // The session start message records whether the tutorial is available for this session.
        EventAggregator.Publish(new StartSessionMessage() { isTutorial = tutorialManager.TutorialAvailable });
    }

    private IEnumerator NoMoreMoveCoroutine()
    {
        // The flag is set before any popup opens. A pause while the popup is open therefore saves
        // gameOver as true, and the next LoadState discards that game instead of restoring it.
        gameStateSaver.SetGameOverFlag(true);
        shapeTray.BlockInput();
        // Waits one frame before checking the board and boosters.
        yield return null;
        // Special tiles go first: if the popup can show, success clears the tiles and rescans the
        // board, and failure ends the game. Otherwise, an active booster or a usable one on
        // cooldown leads to confirmation, and no booster at all leads to GameOver.
        if (board.HasSpecialTiles && RemoveSpecialTilesPopup.CanShow)
        {
            RemoveSpecialTilesPopup popup = Instantiate(removeTilesPopup);
            popup.transform.SetParent(hudCanvas.transform, false);
            popup.Init((bool isSuccess) =>
            {
                if (isSuccess)
                {
                    ClearSpecialTiles();
                }
                else
                {
                    GameOver();
                }
            });
        }
        else
        {
            
            Debug.Log("boosterTray.HasActiveBooster  : " + boosterTray.HasActiveBooster + " boosterTray.HasUsableBoosterOnCooldown : " + boosterTray.HasUsableBoosterOnCooldown + "blockConfirmationEnd : " + blockConfirmationEnd);
            if ((boosterTray.HasActiveBooster || boosterTray.HasUsableBoosterOnCooldown))
            {
                if (!blockConfirmationEnd)
                {
                    // topUI stays hidden while the confirmation is open. OnBoosterUsed shows it
                    // again when a booster is used.
                    topUI.gameObject.SetActive(false);
                    confirmationEndInstance = Instantiate(confirmationEndPopup);
                    confirmationEndInstance.transform.SetParent(hudCanvas.transform, false);
                    confirmationEndInstance.Init((bool isSuccess) =>
                    {
                        // The confirmation callback ends the game whatever isSuccess is.
                        GameOver();
                    });
                }
            }
            else
            {
                GameOver();
            }
        }
    }

    private void OnShapeStartDragging()
    {
        boosterTray.BlockInput();
    }

    private void OnShapeStopDragging()
    {
        boosterTray.UnblockInput();
    }

    private void OnBoosterStartDragging()
    {
        shapeTray.BlockInput();
    }

    /// <summary>
    /// When a booster is used while the end confirmation is open, the popup is closed. The game-over
    /// flag is reset either way (the confirmation may have been blocked). The board is then
    /// rescanned, so running out of moves again reopens the flow.
    /// </summary>
    private void OnBoosterUsed(DraggableBooster booster)
    {
        // Analytics records the booster type with the current score and stage.
        AnalyticsManager.Instance.ActivateBooster(booster.BoosterType.ToString(), (int)scoreManager.CurrentScore, stageManager.CurrentStage);        
        if (confirmationEndInstance != null)
        {
            topUI.gameObject.SetActive(true);
            Destroy(confirmationEndInstance.gameObject);
        }
        gameStateSaver.SetGameOverFlag(false);
        shapeTray.ScanBoard();
    }

    private void OnBoosterStopDragging()
    {
        shapeTray.UnblockInput();
    }

    private void OnBoosterCooldownTapped(DraggableBooster booster)
    {
        if (ResetBoosterCooldownPopup.CanShow)
        {
            // This object and uiGroup are hidden while the popup is open. The callback shows them
            // again in either case, and resets the booster's cooldown only on success.
            gameObject.SetActive(false);
            uiGroup.SetActive(false);
            ResetBoosterCooldownPopup popup = Instantiate(resetBoosterCooldownPopup);
            popup.transform.SetParent(hudCanvas.transform, false);
            popup.SetBooster(booster.BoosterType);
            popup.Init((bool isSuccess) =>
            {
                if (isSuccess)
                {
                    booster.ForceResetCooldown();
                }
                gameObject.SetActive(true);
                uiGroup.SetActive(true);
            });
        }
    }

    /// <summary>
    /// Undoes the no-moves state: the flag is cleared, input is restored and the board is
    /// rescanned. If moves are still missing, NoMoreMoveCoroutine runs again.
    /// </summary>
    private void ClearSpecialTiles()
    {
        ClearAllSpecialTiles();
        gameStateSaver.SetGameOverFlag(false);
        shapeTray.UnblockInput();
        shapeTray.ScanBoard();
    }

    private void GameOverCompleted()
    {
        if (OnGameOver != null)
        {
            OnGameOver();
        }
        gameObject.SetActive(false);
        uiGroup.SetActive(false);
        GameOverPopup popup = Instantiate(gameOverPopup);
        popup.transform.SetParent(hudCanvas.transform, false);
        // Restart goes through FBConnectPopupController with RestartScene as its continuation, and
        // the menu button calls GoToMenu directly.
        popup.Init((int)scoreManager.CurrentScore, oldHighscore, () =>
        {
            FBConnectPopupController.Instance.ShowPopup(hudCanvas.transform, RestartScene, popup.gameObject);
        }, GoToMenu);

    }

    /// <summary>
    /// Blocks tray input and board rotation and hides the HUD while settings are open. The close
    /// callback undoes each of these steps.
    /// </summary>
    private void ShowSettingScreen()
    {
        shapeTray.BlockInput();
        board.BlockRotation();
        SettingsPopup popup = Instantiate(settingsPopup);
        popup.transform.SetParent(hudCanvas.transform, false);
        gameObject.SetActive(false);
        uiGroup.SetActive(false);
        Action unlinkACtion = null;
        // The account link and unlink actions stay null when no PlayfabManager instance exists,
        // and are passed to the popup as they are.
        if(PlayfabManager.Instance != null)
        {
            unlinkACtion = PlayfabManager.Instance.UnlinkFbAccountAction;
        }
        Action linkAction = null;
        if (PlayfabManager.Instance != null)
        {
            linkAction = PlayfabManager.Instance.StartFacebookLogin;
        }

        popup.Init(() =>
        {
            shapeTray.UnblockInput();
            board.UnblockRotation();
            gameObject.SetActive(true);
            uiGroup.SetActive(true);
        }, RestartScene, GoToMenu, unlinkACtion, linkAction);
    }

    /// <summary>
    /// The stored highscore only ever rises. For example, with a stored value of 1500, a valid
    /// score of 1200 leaves it unchanged and 1800 replaces it. An invalid score becomes 0 before
    /// the comparison.
    /// </summary>
    private void SaveHighscore()
    {
        if (!scoreManager.ValidateScore())
        {
            scoreManager.SetCurrentScore(0);
        }

        if ((int)scoreManager.CurrentScore > PlayerDataManager.HighScore)
        {
            PlayerDataManager.SetHighscore((int)scoreManager.CurrentScore);
        }
    }

    #endregion
}
