// Stand-in for the Chartboost SDK (ChartboostSDK): rewarded videos per location. Caching makes a
// video available; showing one displays, completes (reward), then dismisses and closes it; showing
// with none cached fails to load. Every answer comes on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        private readonly string name;

        private CBLocation(string name) { this.name = name; }

        public static CBLocation locationFromName(string name) { return new CBLocation(name); }

        public override string ToString() { return name; }
    }

    public enum CBImpressionError { NoAdFound }

    public static class Chartboost
    {
        private static readonly HashSet<string> cached = new HashSet<string>();

        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation> didDisplayRewardedVideo;
        public static event Action<CBLocation> didClickRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;

        /// <summary>
        /// This stub always returns true, whereas the Chartboost SDK reports false until its
        /// initialisation has finished.
        /// </summary>
        public static bool isInitialized() { return true; }

        public static bool hasRewardedVideo(CBLocation location) { return cached.Contains(location.ToString()); }

        public static void cacheRewardedVideo(CBLocation location)
        {
            StubEngine.Later(() => {
                cached.Add(location.ToString());
                didCacheRewardedVideo?.Invoke(location);
            });
        }

        public static void showRewardedVideo(CBLocation location)
        {
            if (!cached.Remove(location.ToString())) {
                StubEngine.Later(() => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
                return;
            }
            StubEngine.Later(() => {
                didDisplayRewardedVideo?.Invoke(location);
                StubEngine.Later(() => {
                    // The reward passed is fixed at 1 here, while the SDK passes the reward amount
                    // set for the location.
                    didCompleteRewardedVideo?.Invoke(location, 1);
                    StubEngine.Later(() => {
                        didDismissRewardedVideo?.Invoke(location);
                        didCloseRewardedVideo?.Invoke(location);
                    });
                });
            });
        }
    }
}
