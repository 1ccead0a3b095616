using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPopup : MonoBehaviour {

	public static LoadingPopup Instance;
	private static LoadingPopup prefab;

	public Image loadingImage;

	public static LoadingPopup GetInstance (Transform parent) {

		if (prefab == null) {
			prefab = Resources.Load<LoadingPopup>("Popups/LoadingPopup");
			Resources.UnloadUnusedAssets();
		}

		if (Instance == null) {
			// Reuses the open popup; ClosePopup clears Instance so the next call instantiates a
			// fresh one.
			Instance = GameObject.Instantiate<LoadingPopup>(prefab, parent, false);

			// Linear -360° per second; incremental loops keep turning without a jump back to zero.
			// Started once per popup, so a reused popup does not stack another spin.
			Instance.loadingImage.transform
				.DOLocalRotate(new Vector3(0, 0, -360), 1f, RotateMode.FastBeyond360)
				.SetLoops(-1, LoopType.Incremental)
				.SetEase(Ease.Linear);
		}

		return Instance;
	}

	public void ClosePopup () {
		Instance = null;
		Destroy(gameObject);
	}
}
