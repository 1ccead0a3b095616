using UnityEngine;
using VideoAds;

public class RemoveSpecialTilesPopup : YesNoPopup {

	public static bool CanShow {
		get {
			// Always false, whatever the ad cache holds.
			return false;
		}
	}

	public static void CacheVideo () {
		VideoAdsManager.CacheVideoAd(VideoAdsManager.VideoPlacement.ClearAllSpecialTiles);
	}

	protected override void Accept () {
		VideoAdsManager.ShowVideoAd(VideoAdsManager.VideoPlacement.ClearAllSpecialTiles, VideoCallback);
		Destroy(gameObject);
	}

	/// <summary>
	/// Passes the ad result to the YesNoPopup callback before any destroy.
	/// </summary>
	private void VideoCallback (bool success) {
		callback(success);
		if (success) {
			Destroy(gameObject);
		}
	}
}
