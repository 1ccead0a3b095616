/*
 * Base for tray boosters: tracks remaining uses and a cooldown read from PlayerDataManager, and
 * switches its graphics between an active look (spinning, original colours), an inactive look
 * (gray, still) and a translucent dragging look. CanActivate is the central check, re-reading
 * cooldown and HasTarget and restyling only when the result changes. Subclasses override the
 * preview, use and effect hooks, and an isActivating flag set by them suspends restyling until
 * EndAnimation. Init must run first, since the renderer and colour lists it builds are used by
 * every visual method.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class DraggableBooster : MonoBehaviour
{
    [SerializeField]
    protected GameObject cooldownObject;

    [SerializeField]
    protected Text cooldownText;

    [SerializeField]
    private Transform graphicsParent;

    [SerializeField]
    protected int amountOfUses = 1;

    [SerializeField]
    protected int idleRotationDuration = 1;

    protected float initialScale;
    protected Board board;
    protected List<Renderer> graphicRenderers;
    /// <summary>
    /// Parallel to graphicRenderers by index; MakeOpaque restores colours from it.
    /// </summary>
    protected List<Color> initialColors = new List<Color>();
    protected bool isActivating;
    protected Tween rotatingAnimation;
    /// <summary>
    /// Last computed availability, compared against in CanActivate so visuals change only when the
    /// result flips.
    /// </summary>
    protected bool canActivate;
    protected Vector3 initialRotation;
    protected bool isOnCooldown;
    bool isInit;

    public event Action OnStartAnimation;
    public event Action<DraggableBooster> OnBoosterActivated;

    public Transform GraphicsParent => graphicsParent;
    public bool IsActivating => isActivating;
    public int AmountOfUses => amountOfUses;
    public bool IsOnCooldown => isOnCooldown;

    public virtual BoosterType BoosterType
    {
        get
        {
            // Subclasses must override this; the base logs an error and falls back to Drill.
            Debug.LogError("BoosterType shouldn't be called from the base class");
            return BoosterType.Drill;
        }
    }

    public bool CanActivate()
    {
        CheckCooldown();

        bool newCanActivate = HasTarget() && !isOnCooldown;

        if (newCanActivate != canActivate)
        {
            canActivate = newCanActivate;
            ToggleActive();
        }

        return canActivate;
    }

    public void Init(Board board, float initialScale)
    {
        if (isInit)
            return;

        this.board = board;
        this.initialScale = initialScale;

        graphicsParent.localScale = new Vector3(initialScale, initialScale, initialScale);

        // The renderers and their colours are captured once here, so renderers added later are not
        // restyled.
        graphicRenderers = new List<Renderer>(graphicsParent.GetComponentsInChildren<Renderer>());

        initialRotation = graphicsParent.localEulerAngles;

        SetupInitialColors();

        CheckCooldown();

        canActivate = HasTarget() && !isOnCooldown;

        // Called once whatever canActivate's value, since CanActivate only restyles when the value
        // changes.
        ToggleActive();

        isInit = true;
    }

    public void ForceResetCooldown()
    {
        PlayerDataManager.ResetBoosterCooldown(BoosterType);
        CanActivate();
    }

    public virtual BoardTile CheckForBoardTileHit()
    {
        // Casts straight along +z from the graphics position and considers only colliders on layer
        // 8; returns null when nothing is hit.
        int layerMask = 1 << 8;
        Ray ray = new Ray(graphicsParent.position, Vector3.forward);
        RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, layerMask);

        if (hit.collider != null)
        {
            BoardTile tile = hit.collider.gameObject.GetComponent<BoardTile>();

            return tile;
        }

        return null;
    }

    public virtual void StartDragging()
    {
        if (!CanActivate())
            return;

        MakeTransparent();

        graphicsParent.localScale = Vector3.one;
    }
    public virtual void EndDragging()
    {
        if (isActivating)
            return;

        HidePreview();

        ToggleActive();
        
        graphicsParent.localScale = new Vector3(initialScale, initialScale, initialScale);
    }

    public virtual void PreviewEffectOnTile(BoardTile tile)
    {

    }

    public virtual void HidePreview()
    {
    }

    public virtual void UseBoosterAt(BoardTile tile)
    {
        amountOfUses -= 1;

        // Only spending the last use records the used time with PlayerDataManager; earlier uses
        // only lower the count.
        if(amountOfUses == 0)
            PlayerDataManager.SaveBoosterUsedTime(BoosterType);
    }

    public void SetBoosterAmount(int amount)
    {
        amountOfUses = amount;
    }

    public virtual bool HasTarget()
    {
        return amountOfUses > 0;
    }

    protected void RaiseStartAnimation()
    {
        if (OnStartAnimation != null)
            OnStartAnimation();
    }
    protected virtual void ActivateEffect(BoardTile tile)
    {
        if (OnBoosterActivated != null)
            OnBoosterActivated(this);
    }
    protected virtual void EndAnimation()
    {
        isActivating = false;

        EndDragging();
    }
    protected void StartIdleAnimation()
    {
        rotatingAnimation = graphicsParent.DOLocalRotate(new Vector3(0, 0, 90), idleRotationDuration, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
    }

    protected virtual void ResetRotation()
    {
        if (rotatingAnimation != null)
            rotatingAnimation.Kill();

        graphicsParent.localEulerAngles = initialRotation;
    }

    protected void MakeTransparent()
    {
        for (int i = 0; i < graphicRenderers.Count; i++)
        {
            var renderer = graphicRenderers[i];

            // Keeps each renderer's current RGB and sets alpha to 0.2.
            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, .2f);
        }
    }

    protected void MakeOpaque()
    {
        for (int i = 0; i < graphicRenderers.Count; i++)
        {
            var renderer = graphicRenderers[i];

            renderer.material.color = initialColors[i];
        }
    }

    protected void MakeActive()
    {
        ResetRotation();
        StartIdleAnimation();
        MakeOpaque();
    }

    protected void MakeInactive()
    {
        ResetRotation();

        for (int i = 0; i < graphicRenderers.Count; i++)
        {
            var renderer = graphicRenderers[i];

            renderer.material.color = Color.gray;
        }
    }


    protected virtual void Update()
    {
        if (isOnCooldown)
        {
            var timespan = PlayerDataManager.GetBoosterCooldown(BoosterType);
            // Polls the remaining time every frame; at zero, CanActivate re-runs CheckCooldown to
            // leave the cooldown state.
            if (timespan == TimeSpan.Zero)
                CanActivate();
            else
            {
                // Formats as HH:MM:SS, e.g. 1 h 5 min 9 s shows 01:05:09; whole days are not
                // counted in Hours.
                cooldownText.text = timespan.Hours.ToString("00") + ":"
                     + timespan.Minutes.ToString("00") + ":"
                     + timespan.Seconds.ToString("00");
            }
        }
    }

    protected void CheckCooldown()
    {
        bool isReady = PlayerDataManager.IsBoosterReady(BoosterType);

        // Cooldown state changes only while uses remain; with zero uses the flags and cooldown UI
        // stay as they are.
        if(amountOfUses > 0)
        {
            if (!isReady && !isOnCooldown)
            {
                cooldownObject.SetActive(true);
                cooldownText.gameObject.SetActive(true);
                isOnCooldown = true;
            }
            if (isReady)
            {
                // Before Init finishes, the cooldown UI is hidden even if no cooldown was showing,
                // so the booster starts from a known state.
                if (isOnCooldown || !isInit)
                {
                    cooldownObject.SetActive(false);
                    cooldownText.gameObject.SetActive(false);
                    isOnCooldown = false;
                }
            }
        }
    }

    void SetupInitialColors()
    {
        initialColors.Clear();

        for (int i = 0; i < graphicRenderers.Count; i++)
        {
            initialColors.Add(graphicRenderers[i].material.color);
        }
    }

    void ToggleActive()
    {
        // While activating, the subclass's animation controls the visuals, so restyling is
        // skipped.
        if (isActivating)
            return;

        if (canActivate)
            MakeActive();
        else
            MakeInactive();
    }
}
