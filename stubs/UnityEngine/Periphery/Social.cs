// Stand-in for the engine's Social API: Social forwards to Social.Active (the Play Games
// stand-in once activated). With no platform active, the local user is never authenticated and
// every request fails quietly on a later frame.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unity's ISocialPlatform, ILocalUser and IAchievement also declare score, leaderboard,
    /// user-loading and friends members; these interfaces keep only the few members shown.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            get => active ?? (active = new NoPlatform());
            set => active = value;
        }

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) =>
            Active.ReportProgress(achievementID, progress, callback);

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();

        private class NoPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser => this;
            public string id => "0";
            public string userName => "";
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback) => StubEngine.Later(() => callback?.Invoke(false));

            public void ReportProgress(string achievementID, double progress, Action<bool> callback) =>
                StubEngine.Later(() => callback?.Invoke(false));

            public void LoadAchievements(Action<IAchievement[]> callback) =>
                StubEngine.Later(() => callback?.Invoke(new IAchievement[0]));

            public void ShowAchievementsUI()
            {
            }

            public void ShowLeaderboardUI()
            {
            }
        }
    }
}
