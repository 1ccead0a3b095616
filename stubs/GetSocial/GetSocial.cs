// Stand-in for the GetSocial SDK (GetSocialSdk.Core, GetSocialSdk.Ui): Init and an invites view
// that answers on later frames, never inside Show: it opens, reports one invite sent through the
// "stand-in" channel (or cancelled, when GetSocialUi.NextInviteCancels is set) and closes.
using System;
using GetSocialSdk.Core;
using UnityEngine;

namespace GetSocialSdk.Core
{
    public static class GetSocial
    {
        public static void Init() {}
    }

    /// <summary>The stand-in view never fails, so none is ever made.</summary>
    public class GetSocialError
    {
        public int ErrorCode { get; }
        public string Message { get; }
    }
}

namespace GetSocialSdk.Ui
{
    public static class GetSocialUi
    {
        /// <summary>Stand-in switch: the next invites view reports a cancel instead of a sent invite.</summary>
        public static bool NextInviteCancels;

        public static InvitesViewBuilder CreateInvitesView() { return new InvitesViewBuilder(); }
    }

    public class InvitesViewBuilder
    {
        private const string channel = "stand-in";
        private Action onOpen, onClose;
        private Action<string> onComplete, onCancel;

        public InvitesViewBuilder SetViewStateCallbacks(Action onOpen, Action onClose)
        {
            this.onOpen = onOpen;
            this.onClose = onClose;
            return this;
        }

        public InvitesViewBuilder SetInviteCallbacks(Action<string> onComplete, Action<string> onCancel, Action<string, GetSocialError> onFailure)
        {
            this.onComplete = onComplete;
            this.onCancel = onCancel;
            return this;
        }

        public bool Show()
        {
            bool cancels = GetSocialUi.NextInviteCancels;
            GetSocialUi.NextInviteCancels = false;
            StubEngine.Later(() => {
                Debug.Log("GetSocial invites view open");
                onOpen?.Invoke();
                StubEngine.Later(() => {
                    if (cancels) onCancel?.Invoke(channel);
                    else onComplete?.Invoke(channel);
                    StubEngine.Later(() => {
                        Debug.Log("GetSocial invites view closed");
                        onClose?.Invoke();
                    });
                });
            });
            return true;
        }
    }
}
