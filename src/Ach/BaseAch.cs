using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;

namespace Ach
{
    /// <summary>
    /// One achievement asset. Progress runs from 0 to 100, is stored locally under AchId and
    /// reported to the Social platform; subclasses handle the game messages that move it.
    /// </summary>
    public abstract class BaseAch : ScriptableObject, IHandle<StartSessionMessage>
    {
        /// <summary>
        /// The platform's id; also the prefix of every local key of this achievement.
        /// </summary>
        public string AchId;

        /// <summary>
        /// Set by each session start; most achievements do not count tutorial sessions.
        /// </summary>
        protected bool isTutorial;

        private float progress;

        private string ProgressKey
        {
            get { return AchId + "-" + "Progress"; }
        }

        private bool IsUnlocked
        {
            get { return progress >= 100f; }
        }

        /// <summary>
        /// Restores the local progress and starts listening to game messages.
        /// </summary>
        public virtual void Init()
        {
            progress = ObscuredPrefs.GetFloat(ProgressKey, 0f);
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Called every frame by AchievementsManager.
        /// </summary>
        public virtual void Update()
        {
        }

        /// <summary>
        /// Adds to the progress, capped at 100; an unlocked achievement changes no more.
        /// </summary>
        protected void ChangeProgress(float amount)
        {
            if (IsUnlocked)
                return;

            progress = Mathf.Min(progress + amount, 100f);
            ObscuredPrefs.SetFloat(ProgressKey, progress);
            Social.ReportProgress(AchId, progress, success =>
            {
                if (!success)
                {
                    Debug.LogError("Achievement progress not reported : " + AchId);
                }
            });

            if (IsUnlocked)
            {
                AchievementUnlocked();
            }
        }

        protected virtual void AchievementUnlocked()
        {
            Debug.Log("Achievement unlocked : " + AchId);
        }

        /// <summary>
        /// Server progress after sign-in; the larger of it and the local progress is kept.
        /// </summary>
        public void LoadProgress(float serverProgress)
        {
            if (serverProgress > progress)
            {
                progress = Mathf.Min(serverProgress, 100f);
                ObscuredPrefs.SetFloat(ProgressKey, progress);
            }
        }

        public virtual void Handle(StartSessionMessage message)
        {
            isTutorial = message.isTutorial;
        }
    }
}
