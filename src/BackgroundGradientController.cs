/*
 * Drives three global shader colors (bottom, center, top) by blending between the first two
 * entries of a copied array of background color sets. Each line-clear event starts a coroutine
 * that raises the blend percentage by colorChangeRate, capped at 1, and tweens the shader colors
 * to the new value with DOTween. Once the blend has reached 1, the next clear rotates the array so
 * the old target becomes the new source. For example, with a rate of 0.25, four clears reach 1 and
 * the fifth rotates the array and tweens from 0 to 0.25. A style change replaces the array and
 * shows its first set at 0%.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class BackgroundGradientController : MonoBehaviour
{
    [SerializeField] private Board board;
    [SerializeField] private float colorChangeRate = 0.05f;
    [SerializeField] private float colorTweenDuration = 0.5f;

    private BackgroundColorSet[] backgroundColors;
    private float colorChangePercentage;
    private bool isChangingColor;


    private void Start()
    {
        ChangeStyle(StyleManager.SelectedStyle);
        StyleManager.OnStyleChanged += ChangeStyle;

        if (board != null)
            board.OnLineCleared += OnLineCleared;
    }

    private void ChangeStyle(Style style)
    {
        // A copy, since ShiftColors rotates it in place and the style's own sets stay as they are.
        backgroundColors = (BackgroundColorSet[])style.Data.BackgroundColors.Clone();
        // Needs at least two color sets; the second is the first blend target.
        SetColors(backgroundColors[0], backgroundColors[1], 0);
    }
    

    #region Color Changing

    private void OnLineCleared(int amount)
    {
        // Clears that arrive while a tween is still running are dropped, not queued.
        if (isChangingColor)
            return;

        isChangingColor = true;

        StartCoroutine(ChangeColorCoroutine());
    }

    private IEnumerator ChangeColorCoroutine()
    {
        yield return null;

        // The tween's setter writes into this local, so OnUpdate reads the current tweened value
        // through it.
        float oldPercent = colorChangePercentage;
        BackgroundColorSet color1 = backgroundColors[0];
        BackgroundColorSet color2 = backgroundColors[1];

        if (colorChangePercentage >= 1f)
        {
            ShiftColors();

            color1 = backgroundColors[0];
            color2 = backgroundColors[1];
            // After rotating, the blend restarts from zero and runs toward colorChangeRate with
            // the new pair.
            oldPercent = 0;
        }
        else
            ChangeColorPercentage();

        float newPercent = colorChangePercentage;

        DOTween.To(() => oldPercent, x => oldPercent = x, newPercent, colorTweenDuration)
            .OnUpdate(() => SetColors(color1, color2, oldPercent))
            .OnComplete(() =>
            {
                SetColors(color1, color2, oldPercent);
                // Only the finished tween reopens OnLineCleared for the next step.
                isChangingColor = false;
            });
    }

    private void ShiftColors()
    {
        var firstColor = backgroundColors[0];
        for (int i = 0; i < backgroundColors.Length - 1; i++)
        {
            backgroundColors[i] = backgroundColors[i + 1];
        }

        backgroundColors[backgroundColors.Length - 1] = firstColor;

        // The rotated pair starts at one step of progress, which is the target of this tween.
        colorChangePercentage = colorChangeRate;
    }

    private void ChangeColorPercentage()
    {
        colorChangePercentage += colorChangeRate;

        if (colorChangePercentage > 1)
            colorChangePercentage = 1;
    }

    private void SetColors(BackgroundColorSet colorFrom, BackgroundColorSet colorTo, float changePercentage)
    {
        // Color.Lerp clamps the percentage to the 0 to 1 range.
        var bottomColor = Color.Lerp(colorFrom.bottomColor, colorTo.bottomColor, changePercentage);
        var middleColor = Color.Lerp(colorFrom.middleColor, colorTo.middleColor, changePercentage);
        var topColor = Color.Lerp(colorFrom.topColor, colorTo.topColor, changePercentage);

        // These global names are shared with every shader that reads them.
        Shader.SetGlobalColor("ColorBottom", bottomColor);
        Shader.SetGlobalColor("ColorCenter", middleColor);
        Shader.SetGlobalColor("ColorTop", topColor);
    }

    #endregion

    private void OnDestroy()
    {
        StyleManager.OnStyleChanged -= ChangeStyle;
    }
}
