using System;
using System.Collections.Generic;
using Events;
using UnityEngine;

/// <summary>
/// The styles from Resources/Styles in file name order, the selected one and their unlocks. Built
/// on first use.
/// </summary>
public static class StyleManager
{
    private const string selectedStyleKey = "SelectedStyle";

    private static readonly List<Style> availableStyles = new List<Style>();
    private static readonly List<StyleUnlockCondition> unlockConditions = new List<StyleUnlockCondition>();
    private static Style selectedStyle;

    public static event Action<Style> OnStyleChanged;

    public static List<Style> AvailableStyles
    {
        get { return availableStyles; }
    }

    public static Style SelectedStyle
    {
        get { return selectedStyle; }
    }

    static StyleManager()
    {
        var styleDatas = new List<Styles.StyleData>(Resources.LoadAll<Styles.StyleData>("Styles"));
        styleDatas.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        foreach (var styleData in styleDatas)
        {
            availableStyles.Add(new Style(styleData));
        }

        StartUnlockConditions();

        // The stored selection counts only while that style is unlocked; otherwise the first style.
        var selectedName = PlayerPrefs.GetString(selectedStyleKey, string.Empty);
        selectedStyle = availableStyles.Find(style => style.Data.StyleName == selectedName && style.IsUnlocked);
        if (selectedStyle == null)
        {
            selectedStyle = availableStyles[0];
        }
    }

    public static void SelectStyle(Style style)
    {
        selectedStyle = style;
        PlayerPrefs.SetString(selectedStyleKey, style.Data.StyleName);

        OnStyleChanged?.Invoke(style);
    }

    /// <summary>
    /// Locks every style again, restarts their conditions and falls back to the first style when
    /// the selected one is locked now.
    /// </summary>
    public static void ClearStyleProgress()
    {
        PlayerDataManager.ClearUnlockedStyles();
        StartUnlockConditions();

        if (!selectedStyle.IsUnlocked)
        {
            SelectStyle(availableStyles[0]);
        }
    }

    private static void StartUnlockConditions()
    {
        foreach (var condition in unlockConditions)
        {
            EventAggregator.Unsubscribe(condition);
        }
        unlockConditions.Clear();

        foreach (var style in availableStyles)
        {
            if (style.IsUnlocked)
            {
                continue;
            }

            var condition = StyleUnlockCondition.GetCondition(style.Data.UnlockData, () => Unlock(style));
            if (condition != null)
            {
                unlockConditions.Add(condition);
                condition.Init();
            }
        }
    }

    private static void Unlock(Style style)
    {
        // A condition may report again, e.g. after the style came unlocked through a sync.
        if (!style.IsUnlocked)
        {
            PlayerDataManager.UnlockStyle(style.Data.StyleName);
        }
    }
}
