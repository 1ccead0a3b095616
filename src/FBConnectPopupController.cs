using System;
using UnityEngine;

/// <summary>
/// Offers the Facebook link (FacebookPopup) to a player who could link, before going on.
/// </summary>
public class FBConnectPopupController {

	private static FBConnectPopupController instance;

	public static FBConnectPopupController Instance {
		get {
			if (instance == null) {
				instance = new FBConnectPopupController();
			}
			return instance;
		}
	}

	/// <summary>
	/// With a link possible, uiGroup is hidden and callback runs when the Facebook popup closes;
	/// otherwise callback runs at once.
	/// </summary>
	public void ShowPopup (Transform parent, Action callback, GameObject uiGroup) {
		// Linking needs the manager, no linked account and a met version requirement, as in the settings.
		bool canLink = PlayfabManager.Instance != null && DBConnection_Ctl.Instance != null
			&& !DBConnection_Ctl.Instance.linkedFB && DBConnection_Ctl.Instance.versionRequirementMet;
		if (!canLink) {
			if (callback != null) {
				callback();
			}
			return;
		}

		uiGroup.SetActive(false);
		FacebookPopup popup = FacebookPopup.GetInstance();
		popup.transform.SetParent(parent, false);
		popup.Init();
		popup.OnPopupClosed += callback;
	}
}
