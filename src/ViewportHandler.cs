/*
 * Sizes this camera so UnitsSize world units span the screen: across the width in landscape and
 * down the height in portrait. It recomputes every frame so aspect changes are followed, and
 * Instance exposes the most recently awakened handler.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ViewportHandler : MonoBehaviour
{
    #region Enum
    public enum Constraint
    {
        Landscape,
        Portrait,
        Mixed
    }
    #endregion

    #region Field
    public static ViewportHandler Instance;

    public Camera camera;

    public float UnitsSize = 15f;
    public Constraint constraint = Constraint.Mixed;

    bool isLandscape;
    #endregion

    #region Function
    void Awake()
    {
        camera = GetComponent<Camera>();
        Instance = this;
        ComputeResolution();
    }

    void ComputeResolution()
    {
        // On a square screen in Mixed mode neither branch runs, and both the size and isLandscape
        // keep their previous values.
        if (constraint == Constraint.Mixed)
        {
            if (Screen.width > Screen.height)
            {
                // Orthographic size is half the visible height, so dividing by aspect makes the
                // full width equal UnitsSize: 15 units at 16:9 gives about 4.22.
                camera.orthographicSize = 1 / camera.aspect * UnitsSize / 2;
                isLandscape = true;
            }
            else if (Screen.height > Screen.width)
            {
                camera.orthographicSize = UnitsSize / 2;
                isLandscape = false;
            }
        }
        else if (constraint == Constraint.Landscape)
        {
            camera.orthographicSize = 1 / camera.aspect * UnitsSize / 2;
        }
        else
        {
            camera.orthographicSize = UnitsSize / 2;
        }
    }
    void Update()
    {
        ComputeResolution();
    }
    #endregion
}
