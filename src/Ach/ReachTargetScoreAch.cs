/*
 * Unlocks when the score reaches targetScore outside the tutorial. Unless canUseItems is set, it
 * also needs that no booster was used this session. The used flag is stored under AchId-UsedItem
 * so a restart keeps it, and it is cleared when the session ends.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/ReachTargetScoreAch", fileName = "ReachTargetScore.asset")]
    public class ReachTargetScoreAch : BaseAch, IHandle<ScoreChangedMessage>, IHandle<BoosterUsedMessage>,
        IHandle<EndSessionMessage>
    {
        public int targetScore;
        public bool canUseItems;

        private bool usedItem;

        public override void Init()
        {
            base.Init();

            usedItem = ObscuredPrefs.HasKey(AchId + "-" + "UsedItem");
        }

        public void Handle(ScoreChangedMessage message)
        {
            if (message.score >= targetScore)
            {
                // With canUseItems false, a single booster anywhere earlier in the session blocks
                // this score.
                if (canUseItems || !usedItem)
                {
                    if (!isTutorial)
                    {
                        ChangeProgress(100);
                    }
                }
            }
        }

        public void Handle(BoosterUsedMessage message)
        {
            usedItem = true;
            ObscuredPrefs.SetInt(AchId + "-" + "UsedItem", 1);
        }

        public void Handle(EndSessionMessage message)
        {
            ObscuredPrefs.DeleteKey(AchId + "-" + "UsedItem");
            usedItem = false;
        }
    }
}
