/*
 * Loads the popup prefab from Resources once, caches it in a static field, and returns a new copy
 * on each call. Init wires the close and login buttons and subscribes to PlayfabManager's
 * failed-link event so that a failed link closes the popup. Closing unsubscribes, raises
 * OnPopupClosed and destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FacebookPopup : MonoBehaviour
{
    public event Action OnPopupClosed;

    static FacebookPopup prefab;

    [Header("Buttons")]
    public Button closeButton;
    public Button fbLoginButton;

    public static FacebookPopup GetInstance()
    {
        if (prefab == null)
        {
            prefab = Resources.Load<FacebookPopup>("Popups/FacebookPopup");
            Resources.UnloadUnusedAssets();
        }

        FacebookPopup popup = Instantiate(prefab);
        return popup;
    }

    public void Init(Action restartButtonCallback = null, Action homeButtonCallback = null)
    {
        PlayfabManager.Instance.FacebookAccountLinkedUnsuccessful += ClosePopup;

        closeButton.onClick.AddListener(ClosePopup);
        fbLoginButton.onClick.AddListener(LinkFacebookAcount);
    }

    void LinkFacebookAcount()
    {
        PlayfabManager.Instance.StartFacebookLogin();
        // The loading popup is parented under this popup's transform and stored on the manager.
        PlayfabManager.Instance.facebookLoadingPopup = LoadingPopup.GetInstance(transform);
    }

    public void ClosePopup()
    {
        // Unsubscribe before Destroy so the long-lived manager does not call back into a destroyed
        // popup.
        PlayfabManager.Instance.FacebookAccountLinkedUnsuccessful -= ClosePopup;

        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
        Destroy(gameObject);
    }
}
