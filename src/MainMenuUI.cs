using System.Collections;
using Ach;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The main menu's buttons. The menu group is hidden while one of its popups is open. The
/// leaderboard button stays hidden until VersionValidator finds the version requirement met.
/// </summary>
public class MainMenuUI : MonoBehaviour {

	public static MainMenuUI Instance { get; private set; }

	public Button leaderboardButton;

	[SerializeField] private Button playButton;
	[SerializeField] private Button stylesButton;
	[SerializeField] private Button settingsButton;
	[SerializeField] private Button achievementsButton;
	[SerializeField] private Transform popupParent;
	[SerializeField] private GameObject menuGroup;

	private void Awake () {
		Instance = this;
		leaderboardButton.gameObject.SetActive(false);

		playButton.onClick.AddListener(Play);
		stylesButton.onClick.AddListener(ShowStyles);
		settingsButton.onClick.AddListener(ShowSettings);
		achievementsButton.onClick.AddListener(ShowAchievements);
		leaderboardButton.onClick.AddListener(Social.ShowLeaderboardUI);
	}

	/// <summary>
	/// Loading lasts until the version check shows the menu.
	/// </summary>
	private void Start () {
		AnalyticsManager.Instance.StartLoading();
		StartCoroutine(WaitForMainScreen());
	}

	private IEnumerator WaitForMainScreen () {
		while (!playButton.gameObject.activeInHierarchy) {
			yield return null;
		}
		AnalyticsManager.Instance.StartMainScreen();
	}

	private void Play () {
		AnalyticsManager.Instance.PressPlayButton();
		SceneManager.LoadScene("Game");
	}

	private void ShowStyles () {
		StyleChangePopup popup = StyleChangePopup.GetInstance();
		popup.transform.SetParent(popupParent, false);
		menuGroup.SetActive(false);
		popup.Init(ShowMenu);
	}

	/// <summary>
	/// The menu has nothing to restart; quitting closes the app.
	/// </summary>
	private void ShowSettings () {
		SettingsPopup popup = SettingsPopup.GetInstance();
		popup.transform.SetParent(popupParent, false);
		menuGroup.SetActive(false);
		System.Action unlinkAction = null;
		System.Action linkAction = null;
		if (PlayfabManager.Instance != null) {
			unlinkAction = PlayfabManager.Instance.UnlinkFbAccountAction;
			linkAction = PlayfabManager.Instance.StartFacebookLogin;
		}
		popup.Init(ShowMenu, null, Application.Quit, unlinkAction, linkAction);
	}

	private void ShowAchievements () {
		AchievementsManager.Instance.ShowAchievements(popupParent, menuGroup, null);
	}

	private void ShowMenu () {
		menuGroup.SetActive(true);
	}
}
