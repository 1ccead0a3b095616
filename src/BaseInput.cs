using UnityEngine;

/// <summary>
/// Pointer input shared by the trays and the rotator: mouse button 0 and the mouse position, which
/// the engine also fills from the first touch.
/// </summary>
public class BaseInput {
    private static BaseInput instance;

    public static BaseInput GetInput() {
        if (instance == null) {
            instance = new BaseInput();
        }
        return instance;
    }

    public bool IsPressing() {
        return Input.GetMouseButton(0);
    }

    public bool IsPressingDown() {
        return Input.GetMouseButtonDown(0);
    }

    public bool IsPressingUp() {
        return Input.GetMouseButtonUp(0);
    }

    public Vector3 GetPointerPosition() {
        return Input.mousePosition;
    }
}
