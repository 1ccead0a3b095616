using UnityEngine;

namespace Styles
{
    /// <summary>
    /// Unlocks the style when a game's score reaches TargetScore.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/ScoreReachedStyleUnlock", fileName = "ScoreReachedStyleUnlock.asset")]
    public class ScoreReachedStyleUnlock : StyleUnlockData
    {
        public int TargetScore;
    }
}
