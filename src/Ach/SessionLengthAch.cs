/*
 * Unlocks after a non-tutorial session has run longer than sessionLengthInSeconds. The timer
 * advances in Update, which the manager calls every frame, and is not stored, so a restart begins
 * again at zero.
 */
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/SessionLengthAch", fileName = "SessionLength.asset")]
    public class SessionLengthAch : BaseAch, IHandle<EndSessionMessage>
    {
        public int sessionLengthInSeconds;

        private bool countTimer;
        private float timer;

        public override void Update()
        {
            if (countTimer)
            {
                timer += Time.deltaTime;
                // Past the limit this calls ChangeProgress every frame until the
                // AchievementUnlocked override or the session end stops the count.
                if (timer > sessionLengthInSeconds)
                {
                    ChangeProgress(100);
                }
            }
        }
        protected override void AchievementUnlocked()
        {
            base.AchievementUnlocked();
            countTimer = false;
            timer = 0;
        }
        public override void Handle(StartSessionMessage message)
        {
            if(!message.isTutorial)
                countTimer = true;
        }

        public void Handle(EndSessionMessage message)
        {
            countTimer = false;
            timer = 0;
        }
    }
}
