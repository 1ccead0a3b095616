using System;

/// <summary>
/// The title data "VersionData": the lowest version allowed to play, the newest version, and the
/// text of the update popup.
/// </summary>
[Serializable]
public class VersionData {
	public string minimumVersion;
	public string latestVersion;
	public string displayText;
}
