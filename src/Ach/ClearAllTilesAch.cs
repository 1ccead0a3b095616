/*
 * Unlocks when the board is emptied outside the tutorial once the stage has reached targetStage.
 * The current stage is kept in ObscuredPrefs under AchId-CurrentStage so it survives a restart,
 * and it is wiped when the session ends.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/ClearAllTilesAch", fileName = "ClearAllTiles.asset")]
    public class ClearAllTilesAch : BaseAch, IHandle<BoardEmptiedMessage>, IHandle<EndSessionMessage>, IHandle<StageUpMessage>
    {
        public int targetStage;

        private int currentStage;

        public override void Init()
        {
            base.Init();
            if (ObscuredPrefs.HasKey(AchId + "-" + "CurrentStage"))
            {
                currentStage = ObscuredPrefs.GetInt(AchId + "-" + "CurrentStage");
            }
        }

        public void Handle(BoardEmptiedMessage message)
        {
            // With targetStage 3, an emptied board at stage 2 does nothing; after a StageUp to 3
            // it gives full progress.
            if (currentStage >= targetStage && !isTutorial)
            {
                ChangeProgress(100);
            }
        }

        public void Handle(EndSessionMessage message)
        {
            ObscuredPrefs.DeleteKey(AchId + "-" + "CurrentStage");
            currentStage = 0;
        }

        public void Handle(StageUpMessage message)
        {
            currentStage = message.currentStage;
            ObscuredPrefs.SetInt(AchId + "-" + "CurrentStage", currentStage);
        }
    }
}
