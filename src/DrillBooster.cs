/*
 * A draggable booster that clears the whole stack of an occupied board tile. While it is dragged,
 * it highlights the tile under it and spins slowly. When it is dropped on an occupied tile, its
 * graphics are moved onto that tile, spin faster, rise, wait, and then plunge along Z. The
 * isActivating flag stops EndDragging from resetting state while that animation runs. currentTile
 * records the tile being previewed, so the preview is cleared only when the hovered tile changes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DrillBooster : DraggableBooster
{
    [SerializeField] private Transform drillModel;
    [SerializeField] private float rotationDuration;
    [SerializeField] private float fastRotationDuration;
    [SerializeField] private float dropDownDuration;
    [SerializeField] private float draggingOffsetUp = 0.5f;
    [SerializeField] private float animationDelay = 0.5f;
    [SerializeField] private float animationHeight = 3f;
    [SerializeField] private float animationStartupDuration = 0.1f;
    [SerializeField] private float animationFinalHeight = 20f;

    private BoardTile currentTile;

    public override BoosterType BoosterType => BoosterType.Drill;

    public override void PreviewEffectOnTile(BoardTile tile)
    {
        // Repeated calls for the same tile return here, so its highlight is not redrawn. A null
        // tile also returns here, but only while nothing is previewed.
        if (tile == currentTile)
        {
            return;
        }
        base.PreviewEffectOnTile(tile);
        // The old tile's line and colour must be cleared before currentTile is replaced.
        HidePreview();

        currentTile = tile;
        // The line covers the full stack because the drill removes all content.
        tile.ShowPreviewLine(tile.StackSize);
        // Vacant tiles get a negative highlight because UseBoosterAt ignores them.
        if (tile.IsVacant)
        {
            tile.NegativeHighlight();
        }
        else
        {
            tile.Highlight();
        }
    }

    public override void HidePreview()
    {
        if (currentTile == null)
        {
            return;
        }

        base.HidePreview();
        currentTile.ClearPreviewLine();
        currentTile.ResetColor();
        currentTile = null;
    }

    public override void StartDragging()
    {
        if (!CanActivate())
        {
            return;
        }
        base.StartDragging();
        // EndDragging sets this offset back to zero.
        drillModel.localPosition = -Vector3.forward * draggingOffsetUp;
        // Killing the old tween first keeps two rotations from stacking. Each loop adds 90
        // degrees, so one full turn takes four times rotationDuration.
        rotatingAnimation.Kill();
        rotatingAnimation = GraphicsParent.DOLocalRotate(new Vector3(0, 0, 90), rotationDuration, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Incremental);
    }

    public override void EndDragging()
    {
        // While activating, the drop animation owns the graphics, so nothing is reset here.
        if (isActivating)
        {
            return;
        }
        base.EndDragging();
        drillModel.localPosition = Vector3.zero;
        currentTile = null;
    }

    public override void UseBoosterAt(BoardTile tile)
    {
        if (!CanActivate())
        {
            return;
        }

        // A null or vacant tile does nothing.
        if (tile != null && !tile.IsVacant)
        {
            isActivating = true;
            base.UseBoosterAt(tile);

            RaiseStartAnimation();
            MakeOpaque();
            // After reparenting, the local moves below are relative to the tile.
            GraphicsParent.SetParent(tile.transform);
            rotatingAnimation.Kill();
            GraphicsParent.localEulerAngles = Vector3.zero;
            

            rotatingAnimation = GraphicsParent.DOLocalRotate(new Vector3(0, 0, -90), fastRotationDuration, RotateMode.LocalAxisAdd)
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental);
            
            

            // InsertCallback uses an absolute sequence time. With the defaults and a
            // dropDownDuration of 1, the drop runs from 0.6 to 1.6 seconds, and ActivateEffect
            // fires at 1 second.
            DOTween.Sequence()
                .Append(GraphicsParent.DOLocalMove(-Vector3.forward * animationHeight, animationStartupDuration))
                .AppendInterval(animationDelay)
                .Append(GraphicsParent.DOLocalMoveZ(animationFinalHeight, dropDownDuration).SetEase(Ease.InQuart))
                .AppendCallback(() => EndAnimation())
                .InsertCallback(dropDownDuration, () => ActivateEffect(tile));
        }
    }

    public override BoardTile CheckForBoardTileHit()
    {
        // Casts along +Z from the graphics and finds the 2D collider beneath.
        Ray ray = new Ray(GraphicsParent.position, Vector3.forward);
        RaycastHit2D hit = Physics2D.GetRayIntersection(ray);
        if (hit.collider != null)
        {
            TileContent content = hit.collider.gameObject.GetComponent<TileContent>();
            if (content != null)
            {
                // Hitting a tile's content resolves to the BoardTile that owns it.
                return content.GetComponentInParent<BoardTile>();
            }

            BoardTile tile = hit.collider.gameObject.GetComponent<BoardTile>();
            return tile;
        }

        return null;
    }

    protected override void ActivateEffect(BoardTile tile)
    {
        List<TileContent> removedContents = new List<TileContent>();
        List<Color> colors = new List<Color>();
        // Reads StackSize before RemoveAllContent to get one gray entry per level.
        for (int i = 0; i < tile.StackSize; i++)
        {
            colors.Add(Color.gray);
        }
        tile.ChangeColor(colors);

        removedContents.AddRange(tile.RemoveAllContent());

        foreach (TileContent content in removedContents)
        {
            content.PlayRemoveAnimation();

            if (content is SpecialTile)
            {
                ((SpecialTile)content).ActivateEffect();
            }
        }

        base.ActivateEffect(tile);
    }

    protected override void EndAnimation()
    {
        // Reparents the graphics back and zeroes their position before base.EndAnimation.
        GraphicsParent.SetParent(transform);
        GraphicsParent.localPosition = Vector3.zero;

        base.EndAnimation();
        if (amountOfUses <= 0)
        {
            GraphicsParent.gameObject.SetActive(false);
        }
        else
        {
            GraphicsParent.DOLocalMove(Vector3.zero, animationDelay);
        }
    }
}
