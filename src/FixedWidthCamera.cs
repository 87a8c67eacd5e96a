/*
 * Keeps the main camera's visible width fixed at its start value by recomputing orthographic size
 * from the current aspect every frame.
 */
using UnityEngine;

public class FixedWidthCamera : MonoBehaviour
{
    float defaultWidth;
    float defaultHeight;

    void Start()
    {
        defaultHeight = Camera.main.orthographicSize;
        defaultWidth = Camera.main.orthographicSize * Camera.main.aspect;
    }

    void Update()
    {
        Camera.main.orthographicSize = defaultWidth / Camera.main.aspect;
    }
}
