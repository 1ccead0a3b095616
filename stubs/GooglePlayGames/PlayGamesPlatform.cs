// Stand-in for the Google Play Games plugin (GooglePlayGames): the Social platform once activated.
// Sign-in succeeds; achievement progress (the highest reported per id) is the "server" state, kept
// in playgames.json in the data folder, apart from PlayerPrefs; the achievements and leaderboard
// UIs are printed as text. Every answer comes on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        /// <summary>
        /// Returns nothing here, while the plugin's Activate also returns the PlayGamesPlatform
        /// instance.
        /// </summary>
        public static void Activate() { Social.Active = Instance; }

        private readonly LocalUser user = new LocalUser();

        public ILocalUser localUser => user;

        public void SignOut() { user.authenticated = false; }

        private static string StorePath => Path.Combine(Application.persistentDataPath, "playgames.json");

        private static Dictionary<string, double> LoadProgress()
        {
            return File.Exists(StorePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, double>>(File.ReadAllText(StorePath))
                : new Dictionary<string, double>();
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            StubEngine.Later(() => {
                bool ok = user.authenticated;
                if (ok) {
                    var progressById = LoadProgress();
                    progressById.TryGetValue(achievementID, out double kept);
                    progressById[achievementID] = Math.Max(kept, progress);
                    Directory.CreateDirectory(Application.persistentDataPath);
                    File.WriteAllText(StorePath, JsonConvert.SerializeObject(progressById));
                }
                if (DebugLogEnabled) Debug.Log("PlayGames ReportProgress " + achievementID + " " + progress + (ok ? "" : " (not signed in)"));
                callback?.Invoke(ok);
            });
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            StubEngine.Later(() => callback?.Invoke(Achievements()));
        }

        private static IAchievement[] Achievements()
        {
            return LoadProgress().Select(p => (IAchievement) new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray();
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements:" + string.Concat(Achievements().Select(a =>
                "\n  " + a.id + " " + a.percentCompleted + "%" + (a.completed ? " (unlocked)" : ""))));
        }

        public void ShowLeaderboardUI() { Debug.Log("Leaderboard"); }

        private class LocalUser : ILocalUser
        {
            /// <summary>
            /// The id and name are fixed, so every sign-in is the same player here, unlike Play
            /// Games, which gives the signed-in account's own id and name.
            /// </summary>
            public string id => "stand-in-player";
            public string userName => "Player";
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                StubEngine.Later(() => {
                    authenticated = true;
                    callback?.Invoke(true);
                });
            }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100;
        }
    }
}
