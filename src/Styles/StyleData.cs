using UnityEngine;

namespace Styles
{
    /// <summary>
    /// Colours of one style. Without unlock data the style is free.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/StyleData", fileName = "StyleData.asset")]
    public class StyleData : ScriptableObject
    {
        /// <summary>
        /// Shown in the style list, and the key of the style's unlock and selection.
        /// </summary>
        public string StyleName;
        /// <summary>
        /// One colour per stack level, bottom first.
        /// </summary>
        public Color[] ColorsByLayer;
        public Color BoardTileColor1;
        public Color BoardTileColor2;
        /// <summary>
        /// Background gradients blended in turn; at least two.
        /// </summary>
        public BackgroundColorSet[] BackgroundColors;
        public StyleUnlockData UnlockData;
    }
}
