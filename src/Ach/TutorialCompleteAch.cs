/*
 * Grants full progress when the tutorial completes; unlike the others it does not check
 * isTutorial.
 */
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/TutorialCompleteAch", fileName = "TutorialCompleteAch.asset")]
    public class TutorialCompleteAch : BaseAch, IHandle<TutorialCompletedMessage>
    {
        public void Handle(TutorialCompletedMessage message)
        {
            ChangeProgress(100f);
        }
    }
}
