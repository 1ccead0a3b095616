/*
 * Loads every achievement asset from the Achievements resources folder into a dictionary keyed by
 * AchId, signs the local user in through Google Play Games, and pulls stored progress into the
 * matching assets once sign-in succeeds. Each frame it forwards Update to every achievement so
 * time-based ones can count. ShowAchievements opens the platform achievements screen, signing in
 * first when needed. On an iPhone whose sign-in fails it instead shows a Game Center popup that
 * hides the caller's UI group until answered.
 */
using System;
using System.Collections.Generic;
using Misavan;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Ach
{
    public class AchievementsManager : Singleton<AchievementsManager>
    {
        private const string iosErrorPopupName = "Popup.ConnectToGameCenter";
        private YesNoPopup iosErrorPopup;

        private Transform popupParent;

        private Dictionary<string, BaseAch> achievementDictionary;

        private GameObject uiGroup;

        public bool HasAchievements
        {
            get { return true; }
        }

        private void Update()
        {
            foreach (var entry in achievementDictionary)
            {
                entry.Value.Update();
            }
        }

        /// <summary>
        /// popupParent and uiGroup are stored for ShowErrorPopup. When already signed in, callback
        /// runs after the screen opens; after a fresh sign-in it runs before. After a failed one it
        /// runs before the error popup, and on platforms other than iPhone nothing else happens.
        /// </summary>
        public void ShowAchievements(Transform popupParent, GameObject uiGroup, Action callback)
        {
            this.uiGroup = uiGroup;
            this.popupParent = popupParent;
            if (Social.localUser.authenticated)
            {
                Social.ShowAchievementsUI();
                callback?.Invoke();
            }
            else
            {
                Authenticate(() =>
                {
                    callback?.Invoke();
                    Social.ShowAchievementsUI();
                }, () =>
                {
                    callback?.Invoke();
                    ShowErrorPopup();
                });
            }
        }

        protected override void Init()
        {
            if (Debug.isDebugBuild)
            {
                GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            }

            // Activate makes Play Games the Social platform, so it runs before the Authenticate
            // call below.
            GooglePlayGames.PlayGamesPlatform.Activate();
            var achievements = Resources.LoadAll<BaseAch>("Achievements");

            achievementDictionary = new Dictionary<string, BaseAch>();
            foreach (var achievement in achievements)
            {
                achievement.Init();
                // Add throws on a repeated AchId, so each asset needs its own id.
                achievementDictionary.Add(achievement.AchId, achievement);
            }

            // Sign-in at startup passes no callbacks, but success still loads progress.
            Authenticate();
            base.Init();
        }

        private void ShowErrorPopup()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // The prefab is loaded once and cached for later failures.
                if (iosErrorPopup == null)
                {
                    iosErrorPopup = Resources.Load<YesNoPopup>("Popups/" + iosErrorPopupName);
                    Resources.UnloadUnusedAssets();
                }

                uiGroup.SetActive(false);
                var popup = Instantiate(iosErrorPopup);
                popup.transform.SetParent(popupParent, false);
                // Whatever the answer, the hidden UI group is shown again.
                popup.Init((accept) => { uiGroup.SetActive(true); });
            }
        }

        private void Authenticate(Action successCallback = null, Action failureCallback = null)
        {
            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    Debug.Log("Social Authenticated succesfully");
                    LoadAchievements();
                    successCallback?.Invoke();
                }
                else
                {
                    Debug.LogError("Social not authenticated!");
                    failureCallback?.Invoke();
                }
            });
        }

        private void LoadAchievements()
        {
            Social.LoadAchievements(achievements =>
            {
                foreach (var achievement in achievements)
                {
                    // Each id reported by the platform is looked up with the indexer, which throws
                    // KeyNotFoundException if no loaded asset has that AchId.
                    achievementDictionary[achievement.id].LoadProgress((float) achievement.percentCompleted);
                }
            });
        }
    }
}
