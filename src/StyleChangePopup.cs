/*
 * Lists each available style as an entry in a popup. Choosing an entry applies that style through
 * StyleManager right away, and closing runs an optional callback before destroying the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class StyleChangePopup : MonoBehaviour {

	public StyleEntry entryPrefab;
	public Button closeButton;

	private System.Action closeCallback;

	private static StyleChangePopup prefab;

	public static StyleChangePopup GetInstance () {

		if (prefab == null) {
			prefab = Resources.Load<StyleChangePopup>("Popups/Popup.StyleSelect");
			Resources.UnloadUnusedAssets();
		}

		StyleChangePopup popup = Instantiate(prefab);

		return popup;
	}

	public void Init (System.Action closeCallback = null) {

		this.closeCallback = closeCallback;

		closeButton.onClick.AddListener(ClosePopup);

		// The template entry becomes the first row and clones are placed beside it, so three
		// styles give the template plus two copies; with no styles the template stays
		// uninitialized.
		for (int i = 0; i < StyleManager.AvailableStyles.Count; i++) {
			StyleEntry entry;
			if (i == 0) {
				entry = entryPrefab;
			} else {
				entry = Instantiate(entryPrefab, entryPrefab.transform.parent);
			}
			entry.Init(StyleManager.AvailableStyles[i], SelectStyle);
		}
	}

	private void SelectStyle (Style style) {
		StyleManager.SelectStyle(style);
	}

	private void ClosePopup () {
		if (closeCallback != null) {
			closeCallback();
		}
		Destroy(gameObject);
	}
}
