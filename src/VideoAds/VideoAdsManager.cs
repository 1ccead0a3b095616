/*
 * Supplies two ad providers. The debug one reports no cached video but grants the reward at once.
 * The Chartboost one maps each placement to a Chartboost location by its enum name. Init hooks the
 * SDK's rewarded-video events, and those events become one true or false result for the pending
 * callback. Init must run before a show, or no event reaches the callback.
 */
using UnityEngine;
using System;

namespace VideoAds
{
	public class DebugAdProvider : BaseAdProvider
	{
		public override void Init() {}
		/// <summary>
		/// HasVideo is always false here, yet a show still succeeds at once.
		/// </summary>
		public override bool HasVideo(VideoAdsManager.VideoPlacement placement) { return false; }
		public override void CacheVideo(VideoAdsManager.VideoPlacement placement) {}

		public override void ShowRewardedVideo(VideoAdsManager.VideoPlacement placement, Action<bool> callback) {
			// The callback runs at once, before ShowRewardedVideo returns.
			callback(true);
		}
	}

	public class ChartboostProvider : BaseAdProvider
	{
		/// <summary>
		/// The pending result target of the current show; null when nothing is waiting.
		/// </summary>
		private Action<bool> rewardVideoCallback;

		public override void Init ()
		{
			// Each Init call adds these handlers again.
			ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
			ChartboostSDK.Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
			ChartboostSDK.Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
			ChartboostSDK.Chartboost.didClickRewardedVideo += didClickRewardedVideo;
			ChartboostSDK.Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
			ChartboostSDK.Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
			ChartboostSDK.Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;

            Debug.Log("Chartboost.IsInitialized : " + ChartboostSDK.Chartboost.isInitialized());
        }

        public override bool HasVideo(VideoAdsManager.VideoPlacement placement)
        {
            // When nothing is ready, this also asks the SDK to cache a video, so a later check can
            // return true.
            bool videoAvailable = ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.locationFromName(placement.ToString()));

            if (!videoAvailable)
            {
                ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.locationFromName(placement.ToString()));
            }

            return videoAvailable;
        }

        public override void CacheVideo (VideoAdsManager.VideoPlacement placement)
        {
			ChartboostSDK.Chartboost.cacheRewardedVideo (ChartboostSDK.CBLocation.locationFromName (placement.ToString ()));
		}

		public override void ShowRewardedVideo(VideoAdsManager.VideoPlacement placement, Action<bool> callback)
		{
			// Only one callback is held, and a new show replaces it. The first result clears it, so
			// a dismiss after a completion or a later load failure does not call it again.
			rewardVideoCallback = callback;
			ChartboostSDK.Chartboost.showRewardedVideo(ChartboostSDK.CBLocation.locationFromName(placement.ToString()));
		}

		//Chartboost Callbacks
		void didFailToLoadRewardedVideo (ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error) {
			Debug.LogError("ChartboostVideoAds.didFailToLoadRewardedVideo >> Couldn't load video for location " + location + " Error Code : " + error);

			if( rewardVideoCallback != null ) {
				// The field is cleared before the call, so a show started inside the callback
				// keeps its own new callback.
				Action<bool> callback = rewardVideoCallback;
				rewardVideoCallback = null;
				callback(false);
			}
		}

		void didDisplayRewardedVideo (ChartboostSDK.CBLocation location) {
			Debug.Log("ChartboostVideoAds.didDisplayRewardedVideo >> " + location);
		}


		/// <summary>
		/// The reward amount is not used; completion alone counts as success.
		/// </summary>
		void didCompleteRewardedVideo (ChartboostSDK.CBLocation location, int amount) {
			Debug.Log("ChartboostVideoAds.didCompleteRewardedVideo >> " + location);

			if( rewardVideoCallback != null ) {
				Action<bool> callback = rewardVideoCallback;
				rewardVideoCallback = null;
				callback(true);
			}
		}

		void didCacheRewardedVideo (ChartboostSDK.CBLocation location) {
			Debug.Log("ChartboostVideoAds.didCacheRewardedVideo >> " + location);
		}

		void didClickRewardedVideo (ChartboostSDK.CBLocation location) {
			Debug.Log("ChartboostVideoAds.didClickRewardedVideo >> " + location);
		}

		/// <summary>
		/// Close only logs; it reports no result.
		/// </summary>
		void didCloseRewardedVideo (ChartboostSDK.CBLocation location) {
			Debug.Log("ChartboostVideoAds.didCloseRewardedVideo >> " + location);
		}

		void didDismissRewardedVideo (ChartboostSDK.CBLocation location) {
			Debug.Log("ChartboostVideoAds.didDismissRewardedVideo >> " + location);

			// A dismiss with no earlier completion reports failure. After a completion, the field
			// is already null and nothing happens.
			if( rewardVideoCallback != null ) {
				Action<bool> callback = rewardVideoCallback;
				rewardVideoCallback = null;
				callback(false);
			}
		}
	}
}
