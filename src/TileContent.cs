using UnityEngine;
using DG.Tweening;

/// <summary>
/// One stackable piece of a shape or a board cell. The renderer's material colour is the tile
/// colour; its alpha is kept apart, so colour tweens and transparency do not fight.
/// </summary>
public class TileContent : MonoBehaviour {
    public enum TileType { Normal, Bomb }

    [SerializeField] private TileType tileType = TileType.Normal;
    [SerializeField] private Renderer tileRenderer;
    [SerializeField] private float transparentAlpha = 0.3f;
    [SerializeField] private float previewAlpha = 0.5f;
    [SerializeField] private float previewDuration = 0.4f;
    [SerializeField] private float dropDuration = 0.15f;
    [SerializeField] private float removeDuration = 0.3f;

    [HideInInspector]
    public int layerIndex;

    private Tween colorTween;
    private Tween previewTween;
    private Tween moveTween;
    private bool isPlayingPreviewAnim;

    protected BoardTile placedTile;

    public TileType Type => tileType;
    public bool IsPlayingPreviewAnim => isPlayingPreviewAnim;

    /// <summary>
    /// Blends the colour over duration (0 applies it at once); the current alpha is kept.
    /// </summary>
    public void TweenColor(Color color, float duration = 0.3f) {
        if (colorTween != null) {
            colorTween.Kill();
            colorTween = null;
        }
        if (duration <= 0) {
            SetRgb(color);
            return;
        }
        Color from = tileRenderer.material.color;
        float t = 0;
        colorTween = DOTween.To(() => t, x => t = x, 1f, duration).OnUpdate(() => {
            SetRgb(Color.Lerp(from, color, t));
        });
    }

    public void PlaceTile(BoardTile tile) {
        placedTile = tile;
    }

    /// <summary>
    /// Slides to a local position under the board tile, used when a lower layer leaves the stack.
    /// </summary>
    public void DropDown(Vector3 localPosition) {
        if (moveTween != null) {
            moveTween.Kill();
        }
        moveTween = transform.DOLocalMove(localPosition, dropDuration);
    }

    public void PlayRemoveAnimation() {
        StopPreviewAnim();
        if (moveTween != null) {
            moveTween.Kill();
        }
        moveTween = transform.DOScale(0, removeDuration).OnComplete(() => {
            Destroy(gameObject);
        });
    }

    public void MakeTransparent() {
        SetAlpha(transparentAlpha);
    }

    public void MakeOpaque() {
        SetAlpha(1f);
    }

    /// <summary>
    /// Pulses the alpha until stopped, marking a piece that the previewed clear would remove.
    /// </summary>
    public void PlayPreviewAnim() {
        if (previewTween != null) {
            previewTween.Kill();
        }
        isPlayingPreviewAnim = true;
        SetAlpha(1f);
        float alpha = 1f;
        previewTween = DOTween.To(() => alpha, x => alpha = x, previewAlpha, previewDuration)
            .SetLoops(-1, LoopType.Yoyo)
            .OnUpdate(() => {
                SetAlpha(alpha);
            });
    }

    public void StopPreviewAnim() {
        if (previewTween != null) {
            previewTween.Kill();
            previewTween = null;
        }
        if (isPlayingPreviewAnim) {
            isPlayingPreviewAnim = false;
            SetAlpha(1f);
        }
    }

    private void SetRgb(Color color) {
        Color current = tileRenderer.material.color;
        tileRenderer.material.color = new Color(color.r, color.g, color.b, current.a);
    }

    private void SetAlpha(float alpha) {
        Color current = tileRenderer.material.color;
        tileRenderer.material.color = new Color(current.r, current.g, current.b, alpha);
    }

    /// <summary>
    /// Tweens without a target would keep writing to a destroyed renderer.
    /// </summary>
    private void OnDestroy() {
        if (colorTween != null) {
            colorTween.Kill();
        }
        if (previewTween != null) {
            previewTween.Kill();
        }
        if (moveTween != null) {
            moveTween.Kill();
        }
    }
}
