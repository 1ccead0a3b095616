using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Fetches the version data (PlayFab title data) and compares it with the app version.
/// </summary>
public static class VersionValidatorController {

	private const string versionDataKey = "VersionData";
	private const float timeoutSeconds = 5f;

	private static VersionData versionData;
	private static float waitedTime;

	/// <summary>
	/// Requests the data and counts the time until it arrives or the timeout is reached.
	/// </summary>
	public static IEnumerator GetPrepareVersionDataCorutine () {
		versionData = null;
		waitedTime = 0f;

		var request = new GetTitleDataRequest { Keys = new List<string> { versionDataKey } };
		PlayFabClientAPI.GetTitleData(request, result => {
			string json;
			if (result.Data != null && result.Data.TryGetValue(versionDataKey, out json)) {
				versionData = JsonUtility.FromJson<VersionData>(json);
			}
		}, error => Debug.LogError("Error while getting version data : " + error.GenerateErrorReport()));

		while (versionData == null && waitedTime < timeoutSeconds) {
			yield return null;
			waitedTime += Time.deltaTime;
		}
	}

	public static bool IsVersionDataReady () {
		return versionData != null;
	}

	public static bool IsTimeout () {
		return versionData == null && waitedTime >= timeoutSeconds;
	}

	public static bool HasToShowForceUpdatePopup () {
		return CompareVersions(Application.version, versionData.minimumVersion) < 0;
	}

	public static bool HasToShowSuggestUpdatePopup () {
		return CompareVersions(Application.version, versionData.latestVersion) < 0;
	}

	public static VersionData GetVersionData () {
		return versionData;
	}

	/// <summary>
	/// Compares dotted versions part by part as numbers; a missing part counts as 0.
	/// </summary>
	private static int CompareVersions (string a, string b) {
		string[] partsA = a.Split('.');
		string[] partsB = b.Split('.');
		for (int i = 0; i < Mathf.Max(partsA.Length, partsB.Length); i++) {
			int compare = VersionPart(partsA, i).CompareTo(VersionPart(partsB, i));
			if (compare != 0) {
				return compare;
			}
		}
		return 0;
	}

	private static int VersionPart (string[] parts, int index) {
		int value;
		return index < parts.Length && int.TryParse(parts[index], out value) ? value : 0;
	}
}
