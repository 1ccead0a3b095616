/*
 * Builds the settings popup: GetInstance clones a cached prefab, then Init stores the caller's
 * callbacks, chooses which buttons are visible and wires the click handlers. Restart, quit and
 * Facebook unlink go through a YesNoPopup confirmation that hides this popup while it is open. The
 * audio toggles flip AudioManager state and swap the icon sprites. Facebook button visibility
 * follows PlayfabManager link and unlink events, subscribed in Init and removed in OnDestroy.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;

public class SettingsPopup : MonoBehaviour {

	private static SettingsPopup prefab;

	public Button closeButton;
	public Button unlinkFBButton;
	public Button linkFBButton;
	public Button gpsLogoutButton;
	public Button restartButton;
	public Button quitButton;
	public Button musicButton;
	public Button sndfxButton;
	public Image musicIcon;
	public Image sndfxIcon;
	public Sprite disabledMusicSprite;
	public Sprite disabledSndfxSprite;
	public YesNoPopup yesNoPopup;

	private Sprite enabledMusicSprite;
	private Sprite enabledSndfxSprite;

	private System.Action closeCallback;
	private System.Action restartCallback;
	private System.Action linkCallback;
	private System.Action unlinkCallback;
	private System.Action quitCallback;

	/// <summary>
	/// Loads the prefab from Resources only on the first call; each call returns a new, unparented
	/// copy that still needs Init.
	/// </summary>
	public static SettingsPopup GetInstance () {

		if (prefab == null) {
			prefab = Resources.Load<SettingsPopup>("Popups/SettingsPopup");
			Resources.UnloadUnusedAssets();
		}

		SettingsPopup popup = Instantiate(prefab);

		return popup;
	}

	/// <summary>
	/// Adds listeners every time it runs, so calling it twice on one popup would fire each handler
	/// twice per click.
	/// </summary>
	public void Init (System.Action closeCallback, System.Action restartCallback = null, System.Action quitCallback = null, System.Action unlinkCallback = null, System.Action linkCallback = null) {

		this.closeCallback = closeCallback;
		this.restartCallback = restartCallback;
		this.quitCallback = quitCallback;
		this.unlinkCallback = unlinkCallback;
		this.linkCallback = linkCallback;

		// Unlink is offered only with a callback and a logged-in account; link is offered only
		// with a callback, no login and the version requirement met.
		if (unlinkFBButton) {
			var isAccountLinked = FB.IsLoggedIn;
			if (unlinkCallback != null && isAccountLinked) {
				unlinkFBButton.gameObject.SetActive(true);
			} else {
				HideUnlinkFacebookButton();
			}
			if (linkCallback != null && !isAccountLinked && DBConnection_Ctl.Instance.versionRequirementMet) {
				linkFBButton.gameObject.SetActive(true);
			} else {
				HideLinkFacebookButton();
			}

			unlinkFBButton.onClick.AddListener(UnLinkFBPressed);
			linkFBButton.onClick.AddListener(LinkFBPressed);
			if (PlayfabManager.Instance != null) {
				PlayfabManager.Instance.FacebookAccountUnlinkedSuccessful += ToggleFacebookButton;
				PlayfabManager.Instance.FacebookAccountLinkedSuccessful += ToggleFacebookButton;
			}
		}

		if (gpsLogoutButton) {
			if (UnityEngine.Social.localUser.authenticated) {
				gpsLogoutButton.gameObject.SetActive(true);
				gpsLogoutButton.onClick.AddListener(()=>{
					PlayGamesPlatform.Instance.SignOut();
					gpsLogoutButton.gameObject.SetActive(false);
				});
			} else {
				gpsLogoutButton.gameObject.SetActive(false);
			}
		}

		// Captures the enabled sprites from the icons before updating them; if the updates ran
		// first while muted, the disabled sprite would be stored as the enabled one.
		enabledMusicSprite = musicIcon.sprite;
        enabledSndfxSprite = sndfxIcon.sprite;
		
		UpdateMusicIcon();
		UpdateSndfxIcon();

		musicButton.onClick.AddListener(ToggleMusic);
		sndfxButton.onClick.AddListener(ToggleSndFx);
		if (restartCallback == null) {
			restartButton.gameObject.SetActive(false);
		}
		if (quitCallback == null) {
			quitButton.gameObject.SetActive(false);
		}

		closeButton.onClick.AddListener(ClosePopup);
		restartButton.onClick.AddListener(RestartPressed);
		quitButton.onClick.AddListener(QuitPressed);
	}

	/// <summary>
	/// Passing false keeps settings hidden after a confirmed restart or quit; only a cancel brings
	/// it back.
	/// </summary>
	private void RestartPressed () {
		OpenConfirmationPopup("RESTART THE LEVEL?", restartCallback, false);
	}

	private void QuitPressed () {
		OpenConfirmationPopup("QUIT THE GAME?", quitCallback, false);
	}

	private void UnLinkFBPressed () {
		OpenConfirmationPopup("LOG OUT FROM FACEBOOK?", UnlinkFromFB);
	}

	/// <summary>
	/// Creates or reuses the shared spinner under the same parent and hands it to PlayfabManager
	/// before the link callback runs.
	/// </summary>
	private void LinkFBPressed () {
		PlayfabManager.Instance.facebookLoadingPopup = LoadingPopup.GetInstance(transform.parent);
		if (linkCallback != null) {
			linkCallback();
		}
	}

	/// <summary>
	/// Hides this popup and opens the confirmation under the same parent. On yes it runs
	/// successCallback and reappears only if activeOnSuccess; on no it always reappears.
	/// </summary>
	private void OpenConfirmationPopup (string text, System.Action successCallback, bool activeOnSuccess = true)
	{
		gameObject.SetActive(false);
		YesNoPopup confirmationPopup = GameObject.Instantiate<YesNoPopup>(yesNoPopup);
		confirmationPopup.transform.SetParent(transform.parent, false);
		confirmationPopup.Init((success) => {
			if (success) {
				if (successCallback != null) {
					successCallback();
				}
				if (activeOnSuccess) {
					gameObject.SetActive(true);
				}
			} else {
				gameObject.SetActive(true);
			}
		});
		confirmationPopup.SetText(text);
	}

	private void UpdateMusicIcon () {
        if (AudioManager.MusicMuted) {
			musicIcon.sprite = disabledMusicSprite;
		} else {
			musicIcon.sprite = enabledMusicSprite;
		}
    }

	private void UpdateSndfxIcon () {
		if (AudioManager.SndfxMuted) {
			sndfxIcon.sprite = disabledSndfxSprite;
		} else {
			sndfxIcon.sprite = enabledSndfxSprite;
		}
	}

    private void ToggleMusic () {
        AudioManager.ToggleMusicVolume();
		UpdateMusicIcon();
    }

    private void ToggleSndFx () {
        AudioManager.ToggleSndfxVolume();
		UpdateSndfxIcon();
    }

    private void ClosePopup() {
		if (closeCallback != null) {
			closeCallback();
		}
		Destroy(gameObject);
    }

	/// <summary>
	/// Unsubscribes so PlayfabManager events no longer reach a destroyed popup.
	/// </summary>
	private void OnDestroy () {
		if (PlayfabManager.Instance != null) {
			PlayfabManager.Instance.FacebookAccountUnlinkedSuccessful -= ToggleFacebookButton;
			PlayfabManager.Instance.FacebookAccountLinkedSuccessful -= ToggleFacebookButton;
		}
	}

	private void HideUnlinkFacebookButton()
	{
		unlinkFBButton.gameObject.SetActive(false);
	}

	private void HideLinkFacebookButton()
	{
		linkFBButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Flips visibility instead of setting it, so after an unlink success the visible unlink button
	/// hides and link appears. Link flips only when the version requirement is met, the same rule
	/// Init uses.
	/// </summary>
	private void ToggleFacebookButton()
	{
		if (DBConnection_Ctl.Instance.versionRequirementMet) {
			linkFBButton.gameObject.SetActive(!linkFBButton.gameObject.activeSelf);
		}
		unlinkFBButton.gameObject.SetActive(!unlinkFBButton.gameObject.activeSelf);
	}

	private void UnlinkFromFB()
	{
		PlayfabManager.Instance.facebookLoadingPopup = LoadingPopup.GetInstance(transform.parent);
		if (unlinkCallback != null)
		{
			unlinkCallback();
		}
	}
}
