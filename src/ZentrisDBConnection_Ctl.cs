using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Keeps the player's data and unlocked styles as PlayFab user data of the logged-in player.
/// </summary>
public class ZentrisDBConnection_Ctl : DBConnection_Ctl {

	private const string userDataKey = "PlayerData";
	private const string stylesKey = "UnlockedStyles";

	public static new ZentrisDBConnection_Ctl Instance {
		get { return DBConnection_Ctl.Instance as ZentrisDBConnection_Ctl; }
	}

	public void UpdateGameData (Action onSuccess, Action onFailure) {
		var request = new UpdateUserDataRequest {
			Data = new Dictionary<string, string> {
				{ userDataKey, PlayerDataManager.GetUserDataJson() },
				{ stylesKey, PlayerDataManager.GetStylesJson() }
			}
		};
		PlayFabClientAPI.UpdateUserData(request, result => {
			if (onSuccess != null) {
				onSuccess();
			}
		}, error => {
			Debug.LogError("Error while updating user data : " + error.GenerateErrorReport());
			if (onFailure != null) {
				onFailure();
			}
		});
	}

	/// <summary>
	/// Runs after a login: data the server holds replaces the local data and is stored, otherwise
	/// the local data is uploaded. Then onSynced runs (if the sync worked) and AllDataSynced is
	/// raised either way.
	/// </summary>
	public void SyncGameData (Action onSynced) {
		Action synced = () => {
			if (onSynced != null) {
				onSynced();
			}
			RaiseAllDataSynced();
		};
		var request = new GetUserDataRequest { Keys = new List<string> { userDataKey, stylesKey } };
		PlayFabClientAPI.GetUserData(request, result => {
			UserDataRecord userData;
			if (result.Data != null && result.Data.TryGetValue(userDataKey, out userData)) {
				PlayerDataManager.SetUserDataJson(userData.Value);
				UserDataRecord styles;
				if (result.Data.TryGetValue(stylesKey, out styles)) {
					PlayerDataManager.SetStylesFromJson(styles.Value);
				}
				PlayerDataManager.SaveData();
				synced();
			} else {
				UpdateGameData(synced, RaiseAllDataSynced);
			}
		}, error => {
			Debug.LogError("Error while getting user data : " + error.GenerateErrorReport());
			RaiseAllDataSynced();
		});
	}
}
