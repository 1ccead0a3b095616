/*
 * Booster that, when dropped on a tile while the board has special tiles, clears all of them at
 * once, spinning while dragged and shrinking away as it activates.
 */
using UnityEngine;
using DG.Tweening;

public class DetonatorBooster : DraggableBooster
{
    [SerializeField]
    private float rotationDuration;

    [SerializeField]
    private float animationDuration = .5f;

    public override BoosterType BoosterType => BoosterType.Detonator;

    public override void PreviewEffectOnTile(BoardTile tile)
    {
        if (tile == null)
            return;

        base.PreviewEffectOnTile(tile);

        board.HighlightSpecialTiles();
    }

    public override void StartDragging()
    {
        if (!CanActivate())
            return;

        base.StartDragging();

        rotatingAnimation.Kill();

        // Incremental loops add 90 degrees every rotationDuration without end; the previous tween
        // is killed first so spins don't stack.
        rotatingAnimation = GraphicsParent.DOLocalRotate(new Vector3(0, 0, 90), rotationDuration, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
    }
    public override void EndDragging()
    {
        if (isActivating)
            return;

        base.EndDragging();
    }

    public override void HidePreview()
    {
        base.HidePreview();

        board.HideSpecialTilesHighlight();
    }

    public override void UseBoosterAt(BoardTile tile)
    {
        if (!CanActivate())
            return;

        // Set before the base call so ToggleActive and EndDragging leave the visuals alone until
        // EndAnimation clears the flag.
        isActivating = true;

        base.UseBoosterAt(tile);

        MakeOpaque();

        RaiseStartAnimation();

        // The effect fires at once, then the graphics scale to zero over animationDuration, then
        // EndAnimation restores the booster's state.
        Sequence animation = DOTween.Sequence();
        animation.AppendCallback(() => ActivateEffect(tile));
        animation.Append(GraphicsParent.DOScale(0, animationDuration));
        animation.AppendCallback(() => EndAnimation());
    }

    public override bool HasTarget()
    {
        return base.HasTarget() && board.HasSpecialTiles;
    }

    protected override void ActivateEffect(BoardTile tile)
    {
        board.ClearAllSpecialTiles();

        base.ActivateEffect(tile);
    }

    protected override void EndAnimation()
    {
        base.EndAnimation();

        // With no uses left the graphics stay hidden; otherwise they glide back to the slot, with
        // EndDragging having already restored the idle scale.
        if (amountOfUses <= 0)
        {
            GraphicsParent.gameObject.SetActive(false);
        }
        else
        {
            GraphicsParent.DOLocalMove(Vector3.zero, animationDuration);
        }
    }

}
