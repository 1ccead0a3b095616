using UnityEngine;

namespace Styles
{
    /// <summary>
    /// Unlocks the style once a Facebook account is linked.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/FacebookConnectStyleUnlock", fileName = "FacebookConnectStyleUnlock.asset")]
    public class FacebookConnectStyleUnlock : StyleUnlockData
    {
    }
}
