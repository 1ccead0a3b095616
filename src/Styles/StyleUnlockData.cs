using UnityEngine;

namespace Styles
{
    /// <summary>
    /// How a locked style is unlocked; StyleUnlockCondition.GetCondition picks the condition by type.
    /// </summary>
    public abstract class StyleUnlockData : ScriptableObject
    {
        /// <summary>
        /// Shown in place of the select button while the style is locked.
        /// </summary>
        public string Description;
    }
}
