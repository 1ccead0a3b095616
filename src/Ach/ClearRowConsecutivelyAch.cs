/*
 * Counts a streak of full-row clears and unlocks once it reaches targetRows outside the tutorial.
 * A placement sets placedShape and a line clear drops it, so a second placement with no clear in
 * between resets the streak. Both the streak and the flag are mirrored in ObscuredPrefs so a
 * restart resumes them.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/ClearRowConsecutively", fileName = "ClearRowConsecutively.asset")]
    public class ClearRowConsecutivelyAch : BaseAch, IHandle<LineClearedMessage>, IHandle<ShapePlacedMessage>
    {
        public int targetRows;

        private int currentRowStreak;

        private bool placedShape;

        public override void Init()
        {
            // Fields start from defaults before prefs are read, so nothing left on the asset
            // instance carries over when no key exists.
            placedShape = false;
            currentRowStreak = 0;
            base.Init();
            if (ObscuredPrefs.HasKey(AchId + "-" + "Streak"))
            {
                currentRowStreak = ObscuredPrefs.GetInt(AchId + "-" + "Streak");
            }

            placedShape = ObscuredPrefs.HasKey(AchId + "-" + "PlacedShape");
        }

        public void Handle(ShapePlacedMessage message)
        {
            if (placedShape)
            {
                ResetStreak();
                placedShape = false;
                ObscuredPrefs.DeleteKey(AchId + "-" + "PlacedShape");
            }
            else
            {
                placedShape = true;
                ObscuredPrefs.SetInt(AchId + "-" + "PlacedShape", 1);
            }
        }

        public void Handle(LineClearedMessage message)
        {
            // Only a clear with at least board.Size tiles in lines grows the streak; a smaller
            // clear neither grows nor resets it.
            if (message.lineTilesAmount >= message.board.Size)
            {
                currentRowStreak += 1;
                ObscuredPrefs.SetInt(AchId + "-" + "Streak", currentRowStreak);
            }

            // Any clear, full or not, drops the flag (and its stored key), so the next placement
            // does not reset the streak.
            placedShape = false;
            ObscuredPrefs.DeleteKey(AchId + "-" + "PlacedShape");


            if (currentRowStreak >= targetRows && !isTutorial)
            {
                ChangeProgress(100);
            }
        }

        private void ResetStreak()
        {
            currentRowStreak = 0;
            ObscuredPrefs.SetInt(AchId + "-" + "Streak", currentRowStreak);
        }
    }
}
