/*
 * Opens the device's mail client with a prefilled support message when the button is clicked. The
 * body leaves blank lines for the user's text, followed by the app version, operating system and
 * device model.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Events;

public class SupportButton : MonoBehaviour
{
    [SerializeField]
    private Button supportButton;

    private string supportEmail = "support@gamestudio.example";

    void Awake()
    {
        supportButton.onClick.AddListener(OnFeedbackButtonClicked);
    }

    private void OnFeedbackButtonClicked()
    {
        string subject = EscapeURL("Zentris Support");
        string body = EscapeURL("\n\n\n\n\n\n\n\n________________________________\nVersion number: "
                                 + Application.version + "\nOperating System: " + SystemInfo.operatingSystem
                                 + "\nDevice model: " + SystemInfo.deviceModel + "\n");

        // A mailto link needs its subject and body percent-encoded, so both go through EscapeURL
        // first.
        Application.OpenURL("mailto:" + supportEmail + "?subject=" + subject + "&body=" + body);
    }



    string EscapeURL(string url)
    {
        // Replaces the escaper's '+' for spaces with %20 so mail clients show real spaces.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
