/*
 * Turns keyboard, tap and swipe input into board rotations. Each frame Update handles the arrow
 * keys, then, unless the tray is dragging a shape, tracks a horizontal swipe started in
 * screenSwipeArea and short taps on the two tap areas. Distance thresholds are set for a 1080 by
 * 1920 screen and scaled to the current one. Button, tap and swipe rotations also fade the helper
 * images.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BoardRotator : MonoBehaviour {
    [SerializeField] private Board board;
    [SerializeField] private ShapeTray shapeTray;
    [SerializeField] private RectTransform screenSwipeArea;
    [SerializeField] private RectTransform tapRightArea;
    [SerializeField] private RectTransform tapLeftArea;
    [SerializeField] private Image[] rotatorHelpers;
    /// <summary>
    /// Alpha removed per rotation; the default 0 leaves the helpers unchanged.
    /// </summary>
    [SerializeField] private float helperChangeStep = 0;

    /// <summary>
    /// Horizontal distance in 1080-wide units; on a 2160-pixel-wide screen the default needs 1000
    /// pixels.
    /// </summary>
    [SerializeField] private float minSwipe = 500;
    /// <summary>
    /// Largest pointer drift that still counts as a tap, scaled by width / 1080 on x and height /
    /// 1920 on y.
    /// </summary>
    [SerializeField] private float tapOffset = 30;
    [SerializeField] private float tapTimeLimit = 0.3f;

    private BaseInput input;

    private Vector2 firstSwipePosition;
    private Vector2 firstTapPosition;

    private bool isSwiping;
    private bool isTappingRight;
    private bool isTappingLeft;

    private float tapTimer;

    private bool isHelperHidden;

    private void Awake() {
        input = BaseInput.GetInput();
    }

    public void RotateRight() {
        board.Rotate(TurnDirection.Right);
        HelperColorChangeStep();
    }

    public void RotateLeft() {
        board.Rotate(TurnDirection.Left);
        HelperColorChangeStep();
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.RightArrow)) {
            board.Rotate(TurnDirection.Right);
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            board.Rotate(TurnDirection.Left);
        }
        // A drag cancels any swipe and skips the rest; the arrow keys above still work.
        if (shapeTray.IsDraggingShape()) {
            isSwiping = false;
            return;
        }
        if (input.IsPressingDown()) {
            Vector2 pointerPos = input.GetPointerPosition();
            // The start point is recorded only once per swipe, so later press frames do not move
            // it.
            if (RectTransformToScreenSpace(screenSwipeArea).Contains(pointerPos) && !isSwiping) {
                firstSwipePosition = pointerPos;
                isSwiping = true;
            }

            if (RectTransformToScreenSpace(tapRightArea).Contains(pointerPos)) {
                firstTapPosition = pointerPos;
                isTappingRight = true;
            }
            else if (RectTransformToScreenSpace(tapLeftArea).Contains(pointerPos)) {
                firstTapPosition = pointerPos;
                isTappingLeft = true;
            }
        }
        // The timer runs from the press until release. A tap needs a release within tapTimeLimit
        // and within tapOffset of the start on both axes; the left area calls RotateRight and the
        // right area RotateLeft. Any release resets the tap state.
        if (isTappingLeft || isTappingRight) {
            Vector2 position = input.GetPointerPosition();
            tapTimer += Time.deltaTime;
            if (input.IsPressingUp()) {
                if (tapTimer < tapTimeLimit) {
                    if (firstTapPosition.x >= position.x - tapOffset * Screen.width / 1080 && firstTapPosition.x <= position.x + tapOffset * Screen.width / 1080) {
                        if (firstTapPosition.y >= position.y - tapOffset * Screen.height / 1920 && firstTapPosition.y <= position.y + tapOffset * Screen.height / 1920) {
                            if (isTappingLeft) {
                                RotateRight();
                            }
                            else if (isTappingRight) {
                                RotateLeft();
                            }
                        }
                    }
                }
                tapTimer = 0;
                firstTapPosition = Vector2.zero;
                isTappingLeft = false;
                isTappingRight = false;
            }
        }

        // Fires once the pointer passes minSwipe while held: dragging right calls RotateLeft,
        // dragging left calls RotateRight, and releasing earlier ends the swipe.
        if (isSwiping) {
            Vector2 currentSwipePosition = input.GetPointerPosition();
            if (input.IsPressing()) {
                if (currentSwipePosition.x > firstSwipePosition.x + (minSwipe * Screen.width / 1080)) {
                    RotateLeft();
                    isSwiping = false;
                }
                else if (currentSwipePosition.x < firstSwipePosition.x - (minSwipe * Screen.width / 1080)) {
                    RotateRight();
                    isSwiping = false;
                }
            }
            else {
                isSwiping = false;
            }
        }
    }

    /// <summary>
    /// Fades every helper image by helperChangeStep per button, tap or swipe rotation. Arrow keys
    /// do not fade them. Fading stops for good once any image reaches zero alpha.
    /// </summary>
    private void HelperColorChangeStep() {
        if(isHelperHidden) {
            return;
        }
        foreach (Image image in rotatorHelpers) {
            if (image.color.a > 0) {
                image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - helperChangeStep);
            }
            if (image.color.a <= 0) {
                isHelperHidden = true;
            }
        }
    }

    /// <summary>
    /// Treats the world position as screen pixels, flips y to count from the top and offsets by the
    /// pivot; a 200 by 100 rect with pivot (0.5, 0.5) at (540, 960) on a 1920-high screen gives
    /// Rect(440, 910, 200, 100).
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform) {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        rect.x -= (transform.pivot.x * size.x);
        rect.y -= ((1.0f - transform.pivot.y) * size.y);
        return rect;
    }
}
