using System;
using UnityEngine;

namespace VideoAds
{
	/// <summary>
	/// Entry point for rewarded videos. One provider is created and initialised on first use:
	/// DebugAdProvider in the editor, Chartboost elsewhere. The video analytics events are reported
	/// from here.
	/// </summary>
	public static class VideoAdsManager
	{
		/// <summary>
		/// The enum names are used as the provider's location names.
		/// </summary>
		public enum VideoPlacement
		{
			ClearAllSpecialTiles,
			ResetBoosterCooldown
		}

		private static BaseAdProvider provider;

		private static BaseAdProvider Provider
		{
			get
			{
				if (provider == null)
				{
					provider = Application.isEditor ? (BaseAdProvider) new DebugAdProvider() : new ChartboostProvider();
					provider.Init();
				}
				return provider;
			}
		}

		public static void CacheVideoAd(VideoPlacement placement)
		{
			Provider.CacheVideo(placement);
		}

		/// <summary>
		/// Asked right before a video offer is shown, so an available video counts as an offer shown
		/// and a missing one as no video available.
		/// </summary>
		public static bool HasVideoAd(VideoPlacement placement)
		{
			if (Provider.HasVideo(placement))
			{
				AnalyticsManager.Instance.VideoAdShown(placement);
				return true;
			}

			AnalyticsManager.Instance.NoVideoAdsAvailable(placement.ToString());
			return false;
		}

		/// <summary>
		/// The callback gets the provider's result: true when the reward was earned.
		/// </summary>
		public static void ShowVideoAd(VideoPlacement placement, Action<bool> callback)
		{
			AnalyticsManager.Instance.VideoAdClicked(placement);
			Provider.ShowRewardedVideo(placement, success =>
			{
				if (success)
				{
					AnalyticsManager.Instance.VideoAdSuccess(placement);
				}
				callback?.Invoke(success);
			});
		}
	}
}
