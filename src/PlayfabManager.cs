using System;
using System.Collections.Generic;
using Events;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Links the player's Facebook account to a PlayFab account, and unlinks it. Kept across scene
/// loads like DBConnection_Ctl; a later instance destroys itself.
/// </summary>
public class PlayfabManager : MonoBehaviour {

	private const string linkedBeforeKey = "FacebookLinked";
	private const string highscoreStatistic = "Highscore";

	public static PlayfabManager Instance { get; private set; }

	/// <summary>
	/// The spinner shown by whoever starts a link or unlink; it is closed when that ends.
	/// </summary>
	[NonSerialized] public LoadingPopup facebookLoadingPopup;

	public event Action FacebookAccountLinkedSuccessful;
	public event Action FacebookAccountLinkedUnsuccessful;
	public event Action FacebookAccountUnlinkedSuccessful;

	private bool isAutomaticLogin;

	private void Awake () {
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);

		if (!FB.IsInitialized) {
			FB.Init();
		}
	}

	/// <summary>
	/// Starts a login when the player linked an account before; returns whether it did. The
	/// login ends in AllDataSynced, whether it succeeds or not.
	/// </summary>
	public bool LaunchFBLogin () {
		if (PlayerPrefs.GetInt(linkedBeforeKey, 0) == 0) {
			return false;
		}
		isAutomaticLogin = true;
		StartFacebookLogin();
		return true;
	}

	public void StartFacebookLogin () {
		FB.LogInWithReadPermissions(new List<string> { "public_profile" }, OnFacebookLogin);
	}

	public void UnlinkFbAccountAction () {
		FB.LogOut();
		PlayFabClientAPI.ForgetAllCredentials();
		PlayerPrefs.DeleteKey(linkedBeforeKey);
		DBConnection_Ctl.Instance.linkedFB = false;
		CloseLoadingPopup();
		if (FacebookAccountUnlinkedSuccessful != null) {
			FacebookAccountUnlinkedSuccessful();
		}
	}

	public void UpdatePlayerStatistics (Action callback) {
		var request = new UpdatePlayerStatisticsRequest {
			Statistics = new List<StatisticUpdate> {
				new StatisticUpdate { StatisticName = highscoreStatistic, Value = PlayerDataManager.HighScore }
			}
		};
		PlayFabClientAPI.UpdatePlayerStatistics(request, result => {
			if (callback != null) {
				callback();
			}
		}, error => Debug.LogError("Error while updating statistics : " + error.GenerateErrorReport()));
	}

	private void OnFacebookLogin (ILoginResult result) {
		if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null) {
			LinkFailed(result.Cancelled ? "cancelled" : result.Error);
			return;
		}
		var request = new LoginWithFacebookRequest { AccessToken = result.AccessToken.TokenString, CreateAccount = true };
		PlayFabClientAPI.LoginWithFacebook(request, OnPlayFabLogin, error => LinkFailed(error.GenerateErrorReport()));
	}

	private void OnPlayFabLogin (LoginResult result) {
		isAutomaticLogin = false;
		PlayerPrefs.SetInt(linkedBeforeKey, 1);
		DBConnection_Ctl.Instance.linkedFB = true;
		CloseLoadingPopup();
		// The connect message and the highscore statistic wait for the synced data: a style it
		// unlocks saves and uploads the local data, which must not replace the server's first.
		ZentrisDBConnection_Ctl.Instance.SyncGameData(() => {
			EventAggregator.Publish(new FacebookConnectMessage());
			UpdatePlayerStatistics(null);
		});
		if (FacebookAccountLinkedSuccessful != null) {
			FacebookAccountLinkedSuccessful();
		}
	}

	private void LinkFailed (string reason) {
		Debug.Log("Facebook link failed : " + reason);
		CloseLoadingPopup();
		if (FacebookAccountLinkedUnsuccessful != null) {
			FacebookAccountLinkedUnsuccessful();
		}
		// The menu waits for the data of an automatic login, so it is told that none will come.
		if (isAutomaticLogin) {
			isAutomaticLogin = false;
			DBConnection_Ctl.Instance.RaiseAllDataSynced();
		}
	}

	private void CloseLoadingPopup () {
		if (facebookLoadingPopup != null) {
			facebookLoadingPopup.ClosePopup();
		}
		facebookLoadingPopup = null;
	}
}
