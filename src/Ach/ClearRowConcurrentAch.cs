/*
 * Unlocks on a single clear that removes at least targetRows full rows' worth of tiles outside the
 * tutorial.
 */
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/ClearRowConcurrent", fileName = "ClearRowConcurrent.asset")]
    public class ClearRowConcurrentAch : BaseAch, IHandle<LineClearedMessage>
    {
        public int targetRows;

        public void Handle(LineClearedMessage message)
        {
            // With board Size 8 and targetRows 2, the clear needs 16 or more tiles.
            if (message.tilesAmount >= targetRows * message.board.Size && !isTutorial)
            {
                ChangeProgress(100);
            }
        }
    }
}
