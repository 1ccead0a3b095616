/*
 * Turns board clear events into score. Init subscribes to the board's line and special clear
 * events, which add tile counts to a pending total. A coroutine waits one frame, converts that
 * total into points with a growing multiplier, and adds them to the current score. Every score
 * change, whether from a clear or from SetCurrentScore, is logged as a delta in CurrentScoreStack
 * and announced through OnScoreChanged and a ScoreChangedMessage, so ValidateScore can compare the
 * summed deltas with the score. Init must run before clears happen, since the board subscriptions
 * are made there.
 */
using Events;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

public class ScoreManager : MonoBehaviour {
    #region Inspector Variables

    public Board board;
    /// <summary>
    /// Scoring constants read by ClearLineCoroutine; see its worked example for how they combine.
    /// </summary>
    public ObscuredInt scorePerLineTile = 12;
    public ObscuredInt tilesPerMultiplierIteration = 6;
    public ObscuredInt multipleLineMultiplier = 1;
    public ObscuredInt multipleLineAddition = 1;

    public Text scoreText;
    public Text highscoreText;
    public Text tilesClearedText;
    public Text scoreGratificationText;

    [SerializeField]
    private float gratificationDuration = 0.5f;
    [SerializeField]
    private float gratificationHeight = 200;

    #endregion // Inspector variables

    #region Member Variables

    public event Action OnScoreChanged;

    public ObscuredInt CurrentScore { get { return currentScore; } }
    /// <summary>
    /// Log of every score delta recorded by RaiseScoreChanged. It is created lazily, so reading it
    /// never gives null, and the setter lets a caller replace it wholesale.
    /// </summary>
    public List<ObscuredInt> CurrentScoreStack
    {
        get
        {
            if (_currentScoreStack == null) _currentScoreStack = new List<ObscuredInt>();
            return _currentScoreStack;
        }
        set { _currentScoreStack = value; }
    }

    /// <summary>
    /// lineClearAmount is the pending tile count that the clear handlers fill and
    /// ClearLineCoroutine drains.
    /// </summary>
    private ObscuredInt currentScore, lineClearAmount;
    private ObscuredInt currentStage = 1;
    /// <summary>
    /// isPlayingLineClearCoroutine keeps clears from the same frame in one scoring pass. Once
    /// BlockScore sets isBlocked, both clear handlers ignore events, and nothing in this class
    /// clears it.
    /// </summary>
    private ObscuredBool isPlayingLineClearCoroutine, isBlocked;
    private List<ObscuredInt> _currentScoreStack;

    #endregion // Member Variables

    #region Init

    public void Init () {
        // Picks fresh random crypto keys for the obscured int and bool types each time Init runs.
        ObscuredInt.SetNewCryptoKey (UnityEngine.Random.Range (int.MinValue, int.MaxValue));
        ObscuredBool.SetNewCryptoKey (((byte) UnityEngine.Random.Range (0, 255)));

        // The sync hook is attached only when the DB controller instance exists, and OnDestroy
        // repeats this check when detaching.
        if (DBConnection_Ctl.Instance) {
            DBConnection_Ctl.Instance.AllDataSynced += SetHighscoreText;
        }

        PlayerDataManager.OnDataCleared += SetHighscoreText;

        board.OnLineCleared += AddLineScore;
        board.OnSpecialCleared += AddSpecialScore;

        scoreText.text = currentScore.ToString ();
        SetHighscoreText ();
        tilesClearedText.text = "0";

        // The template label is made fully transparent, so every clone made by
        // PlayScoreGratification starts invisible and fades in.
        scoreGratificationText.color = new Color (scoreGratificationText.color.r, scoreGratificationText.color.g, scoreGratificationText.color.b, 0);
    }

    #endregion // Init

    #region MEMBER METHODS

    public void SetHighscoreText () {
        highscoreText.text = PlayerDataManager.HighScore.ToString ();
    }

    /// <summary>
    /// Replaces the score outright and logs the difference so ValidateScore stays balanced; for
    /// example, going from 300 to 500 logs +200. The score text is not refreshed here.
    /// </summary>
    public void SetCurrentScore (int score) {
        ObscuredInt previousScore = currentScore;
        currentScore = score;

        RaiseScoreChanged (currentScore - previousScore);
    }

    public void SetCurrentStage (int stage) {
        currentStage = stage;
    }

    public void BlockScore () {
        isBlocked = true;
    }

    public void DebugAddScore (int scoreToAdd) {
        // Goes through SetCurrentScore so the delta is logged, then shows the new value at once
        // without animation.
        SetCurrentScore (currentScore + scoreToAdd);
        scoreText.text = currentScore.ToString ();
    }

    /// <summary>
    /// Passes only when the logged deltas sum to the score. Starting from 0, SetCurrentScore(500)
    /// followed by a 288-point clear logs 500 and 288, which sum to 788, the current score.
    /// </summary>
    public bool ValidateScore () {
        int validationScore = 0;

        foreach (ObscuredInt n in CurrentScoreStack) {
            validationScore += n;
        }

        Debug.Log ("ValidatorScore: " + validationScore + " CurrentScore: " + CurrentScore);

        return validationScore == CurrentScore;
    }

    private void AddLineScore (int lineSize) {
        if (isBlocked) return;

        lineClearAmount += lineSize;

        // Only the first event since the last pass starts the coroutine. Later events in the same
        // frame just add to the shared total, so they are scored together.
        if (!isPlayingLineClearCoroutine)
            StartCoroutine (ClearLineCoroutine ());
    }

    private void AddSpecialScore (int amount) {
        if (isBlocked) return;

        lineClearAmount += amount;

        if (!isPlayingLineClearCoroutine)
            StartCoroutine (ClearLineCoroutine ());
    }

    /// <summary>
    /// Converts the pending tile total into points in chunks of tilesPerMultiplierIteration and
    /// raises the multiplier after each chunk. With defaults of 12 per tile, chunks of 6 and
    /// addition and multiplier of 1, 14 tiles give 6*12*1 = 72, then 6*12*2 = 144, then 2*12*3 = 72
    /// for the last two tiles, 288 in all.
    /// </summary>
    private IEnumerator ClearLineCoroutine () {
        isPlayingLineClearCoroutine = true;

        yield return null; // Wait one frame so that last tile's fill animation can play while counter is still blocked

        tilesClearedText.text = lineClearAmount.ToString ();

        int scoreAmount = 0;
        int multiplier = 1;

        while (lineClearAmount > 0) {
            int lineSize = tilesPerMultiplierIteration;
            // The last chunk may be short, so only the remaining tiles are scored.
            if (lineClearAmount < tilesPerMultiplierIteration) {
                lineSize = lineClearAmount;
            }
            scoreAmount += lineSize * scorePerLineTile * multiplier;

            // Subtracting a full chunk can push the total below zero on the final pass, which ends
            // the loop; it is reset to 0 afterwards.
            lineClearAmount -= tilesPerMultiplierIteration;
            // With the defaults, the multiplier runs 1, 2, 3 and so on.
            multiplier = (multiplier + multipleLineAddition) * multipleLineMultiplier;
        }

        // The score is raised before the label animates, so the text tween counts from
        // currentScore minus amount up to the new score.
        currentScore += scoreAmount;

        PlayScoreGratification (scoreAmount);
        RaiseScoreChanged (scoreAmount);

        // Clearing the flag here lets the next clear start a new pass while this one still waits
        // to reset the tiles label.
        lineClearAmount = 0;
        isPlayingLineClearCoroutine = false;

        // For debugging
        yield return new WaitForSeconds (2);
        tilesClearedText.text = "0";
    }

    /// <summary>
    /// Listeners are notified first, then the delta is logged and the new total is published on the
    /// event aggregator.
    /// </summary>
    private void RaiseScoreChanged (ObscuredInt deltaScore) {
        if (OnScoreChanged != null)
            OnScoreChanged ();

        CurrentScoreStack.Add (deltaScore);
        EventAggregator.Publish (new ScoreChangedMessage () { score = currentScore });
    }

    private void PlayScoreTextAnim (int previousScore) {
        // Tweens a local copy of the old score up to currentScore as read when the tween is
        // created. The text is rewritten on every update and once more on completion, so the final
        // number is exact.
        DOTween.To (() => previousScore, x => previousScore = x, currentScore, gratificationDuration).OnUpdate (() => {
            UpdateText (previousScore);
        }).OnComplete (() => {
            UpdateText (previousScore);
        });
    }

    private void UpdateText (int score) {
        scoreText.text = score.ToString ();
    }

    /// <summary>
    /// Spawns a copy of the template label beside it, enlarged in proportion to the amount: 200
    /// points gives 1 + 200/400 = 1.5 times the base font size.
    /// </summary>
    private void PlayScoreGratification (int amount) {
        Text gratification = Instantiate (scoreGratificationText);
        gratification.transform.SetParent (scoreGratificationText.transform.parent, false);
        gratification.text = "+" + amount;

        int initialSize = gratification.fontSize;
        gratification.fontSize = (int) (initialSize * (1 + (amount / 400f)));

        // The label fades in over half the duration. Then the score counter starts, and the label
        // rises by gratificationHeight over the full duration, joined at that same moment. Finally
        // it fades out and the copy is destroyed.
        DOTween.Sequence ().Append (gratification.DOFade (1, gratificationDuration / 2)).AppendCallback (() => {
            PlayScoreTextAnim (currentScore - amount);
        }).Join (gratification.transform.DOLocalMoveY (gratification.transform.localPosition.y + gratificationHeight, gratificationDuration)).Append (gratification.DOFade (0, gratificationDuration)).AppendCallback (() => {
            Destroy (gratification.gameObject);
        });
    }

    /// <summary>
    /// Detaches the two high-score hooks made in Init.
    /// </summary>
    void OnDestroy () {
        if (DBConnection_Ctl.Instance) {
            DBConnection_Ctl.Instance.AllDataSynced -= SetHighscoreText;
        }

        PlayerDataManager.OnDataCleared -= SetHighscoreText;
    }

    #endregion // MEMBER METHODS
}
