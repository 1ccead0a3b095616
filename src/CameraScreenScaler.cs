/*
 * Scales the attached camera's orthographic size once, at Awake, by screen height divided by
 * targetHeight.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraScreenScaler : MonoBehaviour
{
    [SerializeField] private float targetHeight;

    private void Awake()
    {
        float scale = Screen.height / targetHeight;
        Camera camera = GetComponent<Camera>();
        camera.orthographicSize *= scale;
    }
}
