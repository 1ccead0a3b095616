/*
 * Hides the listed objects, starts the version data request and waits for it while a spinner
 * turns. A timeout closes the validator. A forced update shows a popup with no close button and
 * goes no further. A suggested update shows a closable popup and also goes on. With no popup
 * needed, it goes straight on. Going on sets the flag on DBConnection_Ctl, shows the leaderboard
 * button and tries the login. The validator restores the hidden objects and destroys itself when
 * syncing ends, when no login starts, or when close is pressed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class VersionValidator : MonoBehaviour {

	[SerializeField] public GameObject      canvas;         //Popup canvas
	[SerializeField] public UnityEngine.UI.Text   displayText;    //Popup text
	[SerializeField] public UnityEngine.UI.Button updateButton;   //Update button
	[SerializeField] public UnityEngine.UI.Button closeButton;    //Close button
	[SerializeField] public UnityEngine.UI.Image  loadingImage;   //Loading spinner

	public  System.Collections.Generic.List<GameObject> objectsToHide = new System.Collections.Generic.List<GameObject>();

	public event System.Action VersionRequirementMet;

	private void Awake() {
		for(int i=0; i<objectsToHide.Count; i++) {
			objectsToHide[i].SetActive(false);
		}
	}

	private void Start () {
		StartCoroutine(VersionValidatorController.GetPrepareVersionDataCorutine());
		StartCoroutine(WaitForAnswer());
	}

	private IEnumerator WaitForAnswer () {
		loadingImage.gameObject.SetActive(true);
		// Turns the spinner one full turn per second, repeating without end, at a constant speed.
		loadingImage.transform.DOLocalRotate(new Vector3(0,0,-360), 1, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1,LoopType.Incremental);
	
		// Waits frame by frame until the data is ready or the request times out.
		while (!VersionValidatorController.IsVersionDataReady() && !VersionValidatorController.IsTimeout()) {
			yield return null;
		}

		loadingImage.gameObject.SetActive(false);

		// Timeout is checked first, so it closes the validator even if the data also arrived.
		if(VersionValidatorController.IsTimeout()) {
			ClosePopup();
			yield break;
		} else if(VersionValidatorController.HasToShowForceUpdatePopup()) {
			// The flow stops here: VersionConditionsMet is never called and the hidden objects
			// stay hidden.
			ShowPopupForceUpdate();
		} else if(VersionValidatorController.HasToShowSuggestUpdatePopup()) {
			ShowPopupSuggestUpdate();
			// The popup stays up while the login goes on, and it can be closed by login completion
			// as well as by the button.
			VersionConditionsMet();
		} else {
			VersionConditionsMet();
		}
	}

	private void VersionConditionsMet() {
        DBConnection_Ctl.Instance.versionRequirementMet = true;
        MainMenuUI.Instance.leaderboardButton.gameObject.SetActive(true);

        PlayfabManager.Instance.facebookLoadingPopup = LoadingPopup.GetInstance(transform);

        // A true result means a login is running, so closing waits for AllDataSynced. Otherwise
        // the validator closes at once.
        if (PlayfabManager.Instance.LaunchFBLogin ())
        {
            DBConnection_Ctl.Instance.AllDataSynced += AutoLoginCompleted;
        }
        else
        {
            ClosePopup();
        }
    }

    private void AutoLoginCompleted()
    {
        // Unsubscribing first keeps this a one-time handler.
        DBConnection_Ctl.Instance.AllDataSynced -= AutoLoginCompleted;

        ClosePopup();
    }

	private void ClosePopup() {
		// The close button can end the validator while the automatic login still runs.
		if (DBConnection_Ctl.Instance) {
			DBConnection_Ctl.Instance.AllDataSynced -= AutoLoginCompleted;
		}
		for(int i=0; i<objectsToHide.Count; i++) {
			objectsToHide[i].SetActive(true);
		}
		// The hidden objects are shown again before the validator is removed.
		GameObject.Destroy(gameObject);
	}

	private void ShowPopupForceUpdate () {
		updateButton.onClick.AddListener(OpenStoreURL);
		displayText.text = VersionValidatorController.GetVersionData().displayText;
		closeButton.gameObject.SetActive(false);
		canvas.SetActive(true);
	}

	private void ShowPopupSuggestUpdate () {
		updateButton.onClick.AddListener(OpenStoreURL);
		closeButton.onClick.AddListener(ClosePopup);
		displayText.text = VersionValidatorController.GetVersionData().displayText;
		canvas.SetActive(true);
	}

	private void OpenStoreURL () {
		// The store page opens and then the app quits, so a forced update leaves no way to keep
		// playing.
		Application.OpenURL("market://details?id=com.example.isoblocks");
		Application.Quit();
	}
}
