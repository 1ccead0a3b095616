/*
 * Shows one style in a list. Init fills in its name, shows the select button only for unlocked
 * styles and the unlock description otherwise, and a click passes the style to the caller's
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class StyleEntry : MonoBehaviour
{
    public Text styleName;
    public Text unlockDescription;
    public Button selectButton;

    private Style style;
    public Action<Style> styleSelectedCallback;

    public void Init(Style style, Action<Style> styleSelectedCallback)
    {
        this.styleSelectedCallback = styleSelectedCallback;
        this.style = style;

        styleName.text = style.Data.StyleName;
        selectButton.gameObject.SetActive(style.IsUnlocked);
        unlockDescription.gameObject.SetActive(!style.IsUnlocked);
        unlockDescription.text = style.UnlockDescription;

        // Each Init call adds another listener, so reinitialising an entry makes one click call
        // the callback once per Init.
        selectButton.onClick.AddListener(Select);
    }

    private void Select() {
        styleSelectedCallback(style);
    }
}
