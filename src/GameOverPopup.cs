/*
 * Shows the final score and the best score, with restart, menu and share buttons. When the current
 * score beats the highscore, a DOTween sequence hides the buttons, plays a sound, fades the old
 * highscore out while the current score slides into its place, and then brings the buttons back.
 * Sharing hands this popup to GetSocialManager and deactivates it instead of destroying it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GameOverPopup : MonoBehaviour
{
    [Header("Texts")]
    public Text currentScoreText;
    public Text highscoreText;

    [Header("Buttons")]
    public Button restartButton;
    public Button menuButton;
    public Button shareButton;

    [Header("Audio")]
    public AudioSource highscoreAudio;

    private float highscoreAnimDuration = 0.8f;

    public void Init(int currentScore, int highscore, Action restartCallback, Action menuCallback)
    {
        restartButton.onClick.AddListener(() => { restartCallback(); });
        menuButton.onClick.AddListener(() => { menuCallback(); });
        shareButton.onClick.AddListener(ShowGetSocialShare);
        // Registered on the sound-effects channel before the highscore sequence can play this
        // source.
        AudioManager.RegisterSource(highscoreAudio, AudioChannel.SndFx);

        currentScoreText.text = currentScore.ToString();
        highscoreText.text = highscore.ToString();

        // Strict comparison, so a tie such as 120 against 120 does not play the animation.
        if (currentScore > highscore)
        {
            PlayHighscoreAnim();
        }
    }

    void PlayHighscoreAnim()
    {
        ToggleButtons(false);

        // Timeline with 0.8s steps: wait 0–0.8s, audio plays at 0.8s, fade and move run together
        // from 0.8s to 1.6s, and buttons return at 1.6s.
        DOTween.Sequence()
            .AppendInterval(highscoreAnimDuration)
            .AppendCallback(delegate { highscoreAudio.Play(); })
            .Append(highscoreText.DOFade(0f, highscoreAnimDuration))
            .Join(currentScoreText.transform.DOLocalMoveY(highscoreText.transform.localPosition.y, highscoreAnimDuration))
            .AppendCallback(delegate { ToggleButtons(true); });
    }

    void ShowGetSocialShare()
    {
        GetSocialManager.Instance.OpenShareWithFriends(transform, gameObject);
        gameObject.SetActive(false);
    }

    void ToggleButtons(bool active)
    {
        restartButton.gameObject.SetActive(active);
        menuButton.gameObject.SetActive(active);
        shareButton.gameObject.SetActive(active);
    }
}
