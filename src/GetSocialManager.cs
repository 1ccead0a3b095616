/*
 * Keeps one instance, initialises the GetSocial SDK at start and opens the SDK's invites view on
 * request. The given UI group is re-enabled when the view closes, and a successful invite
 * publishes InviteSentMessage.
 */
using GetSocialSdk.Core;
using GetSocialSdk.Ui;
using UnityEngine;

public class GetSocialManager : MonoBehaviour
{
    public static GetSocialManager Instance;
    private GameObject uiGroup;
    private void Start()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);
        GetSocialSdk.Core.GetSocial.Init();
    }

    public void OpenShareWithFriends(Transform transform, GameObject ui_group)
    {
        uiGroup = ui_group;
        InvitesViewBuilder invitesViewBuilder = GetSocialUi.CreateInvitesView();
        // ShowUiGroup is passed as the close callback, so the stored group comes back when the
        // invites view is dismissed.
        invitesViewBuilder.SetViewStateCallbacks(null, ShowUiGroup);
        invitesViewBuilder.SetInviteCallbacks(InviteSuccess, InviteCancel,InviteError);
        invitesViewBuilder.Show(); 
    }

    private void ShowUiGroup()
    {
        uiGroup.SetActive(true);
    }

    private void InviteError(string text, GetSocialError error)
    {
        Debug.LogError("Error while sending invite : " + text + " :  : " + error.ErrorCode + " : " + error.Message);
    }

    private void InviteCancel(string text)
    {
        Debug.Log("Invite Canceled : " + text);
    }

    private void InviteSuccess(string text)
    {
        Events.EventAggregator.Publish(new Events.InviteSentMessage());
        Debug.Log("Invite Success : " + text);
    }
}
