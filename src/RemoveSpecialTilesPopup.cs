/*
 * Offers a rewarded video for the clear-all-special-tiles ad placement as a yes/no popup, with
 * CanShow and CacheVideo checking for and preloading that ad.
 */
using UnityEngine;
using VideoAds;

public class RemoveSpecialTilesPopup : YesNoPopup {

	public static bool CanShow {
		get {
			return VideoAdsManager.HasVideoAd(VideoAdsManager.VideoPlacement.ClearAllSpecialTiles);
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
	/// Passes the video result to the inherited callback.
	/// </summary>
	private void VideoCallback (bool success) {
		callback(success);
		if (success) {
			Destroy(gameObject);
		}
	}
}
