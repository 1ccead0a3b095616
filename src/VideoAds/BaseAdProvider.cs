/*
 * Contract for ad providers: set up, check or cache a video per placement, and show a rewarded
 * video with a callback.
 */
using System;

namespace VideoAds
{
	public abstract class BaseAdProvider
	{
		public abstract void Init();

		public abstract bool HasVideo(VideoAdsManager.VideoPlacement placement);

		public abstract void CacheVideo(VideoAdsManager.VideoPlacement placement);

		public abstract void ShowRewardedVideo(VideoAdsManager.VideoPlacement placement, Action<bool> callback);
	}
}
