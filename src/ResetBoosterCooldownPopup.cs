/*
 * Yes/no popup that offers a rewarded video to reset a booster cooldown; callers check CanShow,
 * can preload with CacheVideo, and call SetBooster to reveal the matching icon.
 */
using UnityEngine;
using VideoAds;

public class ResetBoosterCooldownPopup : YesNoPopup {

	[SerializeField] private GameObject drillObject;
	[SerializeField] private GameObject detonatorObject;

	public static bool CanShow {
		get {
			return VideoAdsManager.HasVideoAd(VideoAdsManager.VideoPlacement.ResetBoosterCooldown);
		}
	}

	public static void CacheVideo () {
		VideoAdsManager.CacheVideoAd(VideoAdsManager.VideoPlacement.ResetBoosterCooldown);
	}

	/// <summary>
	/// Only Detonator and Drill have icons, so any other type leaves both hidden, and nothing here
	/// hides an icon that was shown earlier.
	/// </summary>
	public void SetBooster (BoosterType type) {
		if (type == BoosterType.Detonator) {
			detonatorObject.SetActive(true);
		} else if (type == BoosterType.Drill) {
			drillObject.SetActive(true);
		}
	}

	protected override void Accept () {
		VideoAdsManager.ShowVideoAd(VideoAdsManager.VideoPlacement.ResetBoosterCooldown, VideoCallback);
		Destroy(gameObject);
	}

	private void VideoCallback (bool success) {
		callback(success);
		if (success) {
			Destroy(gameObject);
		}
	}
}
