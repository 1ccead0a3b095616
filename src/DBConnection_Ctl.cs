using System;
using UnityEngine;

/// <summary>
/// Online state shared by the menu and the game. The first instance is kept across scene loads;
/// a later one (the menu scene loaded again) destroys itself.
/// </summary>
public class DBConnection_Ctl : MonoBehaviour {

	public static DBConnection_Ctl Instance { get; private set; }

	[NonSerialized] public bool linkedFB;
	[NonSerialized] public bool versionRequirementMet;

	/// <summary>
	/// Raised when the player's data has been synced after a login, or when a login failed and
	/// nothing more will be synced.
	/// </summary>
	public event Action AllDataSynced;

	private void Awake () {
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void RaiseAllDataSynced () {
		if (AllDataSynced != null) {
			AllDataSynced();
		}
	}
}
