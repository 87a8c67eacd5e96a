/*
 * Drives an orthographic camera that sits under a parent transform. In lookAt mode the parent
 * smoothly follows a soldier picked from GameManager, or the barycenter object when there are
 * none, and is pushed back so the ground area in view stays inside the playfield bounds. In
 * FreeFly mode keys and a right-mouse drag move and turn the parent. Each FixedUpdate runs the
 * selected mode, writes shake and focus offsets to the camera's own local transform, and sets
 * orthographicSize to the base zoom plus an offset that ZoomIn and ZoomOut tween through a
 * coroutine.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    #region Enum
    enum Type
    {
        lookAt,
        FreeFly
    }
    /// <summary>
    /// Decides whether the zoom is divided by the camera aspect: Landscape always, Mixed only when
    /// the screen is wider than tall, Portrait never.
    /// </summary>
    public enum Constraint
    {
        Landscape,
        Portrait,
        Mixed
    }
    #endregion

    #region Field
    [Header("General")]
    [SerializeField]
    Type _type;
    [SerializeField]
    public Constraint constraint = Constraint.Mixed;

    [Space(15)]
    [SerializeField]
    float _smoothScrollingTime = 0.1f;

    [Header("ScreenShake")]
    [SerializeField]
    bool _activeScreenshake = true;
    [SerializeField]
    float _maxShakingX = 3f;
    [SerializeField]
    float _maxShakingZ = 3f;
    [SerializeField]
    float _maxShakingRotZ = 3f;
    [SerializeField]
    [Range(0f, 1f)]
    float _speedShaking = 0.5f;
    [Space(15)]
    [SerializeField]
    [Range(0f, 1f)]
    float _magnitudeShaking;

    [SerializeField]
    [Range(0f, 1f)]
    float _trauma;
    [Space(15)]
    [SerializeField]
    float _maxMagnitudeFocus = 2f;
    [SerializeField]
    [Range(0f, 1f)]
    float _speedFocusIn = 0.75f;
    [SerializeField]
    [Range(0f, 1f)]
    float _speedFocusOut = 0.25f;
    [Space(15)]
    [SerializeField]
    [Range(0f, 1f)]
    float _magnitudeFocus;
    [SerializeField]
    [Range(0f, 1f)]
    float _lerpFocus;
    bool _isFocusing;
    Vector3 _focus;
    Vector3 _directionFocus;

    [Header("LookAt Camera")]
    [SerializeField]
    float _distance = 100f;
    [SerializeField]
    float _zoom = 13f;
    [SerializeField]
    float _zoomOffsetOut;
    /// <summary>
    /// Offset added to _zoom for the final orthographic size; only LerpZoom animates it.
    /// </summary>
    float _zoomMoving;
    [SerializeField]
    public float _minZoom = 9f;
    [SerializeField]
    public float _maxZoom = 15f;
    [SerializeField]
    float _zoomOffsetIn = -2f;
    GameObject _target;
    Vector3 _followVelocity;
    Vector3 targetPos = Vector3.zero;

    [Header("Freefly Camera")]
    [SerializeField]
    float _scrollingSpeed = 10f;
    [SerializeField]
    float _turnSpeed = 5f;
    bool _wasMouseDownLastFrame;
    Vector3 _lastMousePosition;
    Vector3 _eulerAngles;
    Coroutine _lerpZoomCoroutine;
    int _zoomingInDelay;
    bool _isZoomingOut;
    #endregion

    #region Function
    void Start()
    {
        GetNewTarget();
        ComputeZoomRegardingOrientation();
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the index is always 0..Count-1.
    /// </summary>
    void GetNewTarget()
    {
        if (GameManager.Instance.Soldiers.Count > 0)
        {
            int randomChoice = Random.Range(0, GameManager.Instance.Soldiers.Count);
            _target = GameManager.Instance.Soldiers[randomChoice].gameObject;
        }
        else
        {
            // Fallback when no soldiers exist; UpdateLookAtCamera swaps it for a soldier as soon
            // as one appears.
            _target = GameManager.Instance.Barycenter;
        }
    }

    /// <summary>
    /// Casts rays through the viewport's top-left (0,1) and bottom-right (1,0) corners onto the
    /// ground plane y = 0. The Rect's x comes from world X and its y from world Z. yMin holds the
    /// top-left corner's Z and yMax the bottom-right's, which is why the bound checks compare yMin
    /// with &gt; and yMax with &lt;. A corner whose ray misses the plane stays at the origin.
    /// </summary>
    public Rect GetCameraBounds()
    {
        Plane surface = new Plane(Vector3.up, new Vector3(0, 0, 0));

        Ray ray;
        float distance;

        Vector3 topLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;

        // top left
        ray = Camera.main.ViewportPointToRay(new Vector3(0, 1));
        if (surface.Raycast(ray, out distance))
        {
            topLeft = ray.GetPoint(distance);
        }

        // bottom right
        ray = Camera.main.ViewportPointToRay(new Vector3(1, 0));
        if (surface.Raycast(ray, out distance))
        {
            bottomRight = ray.GetPoint(distance);
        }

        return new Rect { xMin = topLeft.x, xMax = bottomRight.x, yMin = topLeft.z, yMax = bottomRight.z };
    }

    void UpdateLookAtCamera()
    {
        // Retargets when soldiers exist but the camera still follows the barycenter, or when the
        // target was destroyed; Unity's overloaded null check treats destroyed objects as null.
        if (GameManager.Instance.Soldiers.Count > 0 && _target == GameManager.Instance.Barycenter)
        {
            GetNewTarget();
        }
        else if (_target != null)
        {
            targetPos = _target.transform.position;
        }
        else
        {
            GetNewTarget();
        }

        // Read again after the branches, so a target chosen this step is followed right away.
        targetPos = _target.transform.position;

        // The shake rotation in UpdateShaking only rolls about local Z, so it leaves this forward
        // direction unchanged.
        Vector3 direction = -transform.forward;

        // Places the parent _distance units back along the view direction from the target, so the
        // target sits at the centre of the view.
        transform.parent.position =
                Vector3.SmoothDamp(transform.parent.position,
                                    targetPos + direction * _distance,
                                    ref _followVelocity,
                                    _smoothScrollingTime);


        // Bounds are taken after the move, so any overshoot from this step is corrected
        // immediately. Example: a view xMin of -12 against a playfield xMin of -10 shifts the
        // parent by +2 on X.
        Rect currentBounds = GetCameraBounds();
        Rect playFieldBounds = GameManager.Instance.GetPlayfieldBounds();

        // Right bound.
        if (currentBounds.xMin < playFieldBounds.xMin)
        {
            transform.parent.position = new Vector3(transform.parent.position.x + (playFieldBounds.xMin - currentBounds.xMin),
                                                    transform.parent.position.y,
                                                    transform.parent.position.z);
        }

        // Left bound.
        if (currentBounds.xMax > playFieldBounds.xMax)
        {
            transform.parent.position = new Vector3(transform.parent.position.x + (playFieldBounds.xMax - currentBounds.xMax),
                                                    transform.parent.position.y,
                                                    transform.parent.position.z);
        }

        // Bottom bound.
        if (currentBounds.yMin > playFieldBounds.yMin)
        {
            transform.parent.position = new Vector3(transform.parent.position.x,
                                                    transform.parent.position.y,
                                                    transform.parent.position.z + (playFieldBounds.yMin - currentBounds.yMin));
        }

        // Top bound.
        if (currentBounds.yMax < playFieldBounds.yMax)
        {
            transform.parent.position = new Vector3(transform.parent.position.x,
                                                    transform.parent.position.y,
                                                    transform.parent.position.z + (playFieldBounds.yMax - currentBounds.yMax));
        }
    }
    void UpdateFreeFlyCamera()
    {
        // xzFrontUnit drops the vertical part but is not renormalized, so forward and back speed
        // shrinks as the camera pitches down.
        Vector3 frontUnit = transform.parent.rotation * Vector3.forward;
        Vector3 xzFrontUnit = new Vector3(frontUnit.x, 0, frontUnit.z);
        Vector3 rightUnit = transform.parent.rotation * Vector3.right;
        Vector3 up = transform.parent.rotation * Vector3.up;

        if (Input.GetKey(KeyCode.Z))
        {
            transform.parent.position += xzFrontUnit * Time.deltaTime * _scrollingSpeed;
        }
        if (Input.GetKey(KeyCode.S))
        {
            transform.parent.position -= xzFrontUnit * Time.deltaTime * _scrollingSpeed;
        }
        if (Input.GetKey(KeyCode.Q))
        {
            transform.parent.position -= rightUnit * Time.deltaTime * _scrollingSpeed;
        }
        if (Input.GetKey(KeyCode.D))
        {
            transform.parent.position += rightUnit * Time.deltaTime * _scrollingSpeed;
        }

        if (Input.GetMouseButton(1))
        {
            // On the first frame of a drag, the mouse position and current angles are captured so
            // the first delta is zero and the view does not jump.
            if (!_wasMouseDownLastFrame)
            {
                _lastMousePosition = Input.mousePosition;
                _eulerAngles.x = transform.parent.rotation.eulerAngles.x;
                _eulerAngles.y = transform.parent.rotation.eulerAngles.y;
            }

            Vector3 deltaXY = Input.mousePosition - _lastMousePosition;
            // Horizontal mouse motion turns yaw, and vertical motion turns pitch.
            _eulerAngles.y += (Time.deltaTime * _turnSpeed * deltaXY.x);
            _eulerAngles.x -= (Time.deltaTime * _turnSpeed * deltaXY.y);

            transform.parent.rotation = Quaternion.Euler(_eulerAngles);

            _lastMousePosition = Input.mousePosition;
            _wasMouseDownLastFrame = true;
        }
        else
        {
            _wasMouseDownLastFrame = false;
        }
    }
    public void AddShake(float magnitude)
    {
        // Shake stacks but is capped at 1, so repeated calls saturate rather than overflow.
        _magnitudeShaking = Mathf.Clamp01(_magnitudeShaking + magnitude);
    }
    public void AddFocus(Vector3 direction, float magnitude)
    {
        _isFocusing = true;
        // Focus offsets accumulate as a vector capped at _maxMagnitudeFocus. Example: two
        // AddFocus(right, 5) calls with a cap of 2 leave a length of 2.
        _directionFocus = Vector3.ClampMagnitude(_directionFocus + direction.normalized * magnitude, _maxMagnitudeFocus);
    }
    void UpdateShaking()
    {
        // Keyboard shortcuts that trigger shake and focus by hand.
        if (Input.GetKeyDown("b"))
        {
            AddShake(.7f);
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            AddFocus(Vector3.up, .2f);
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            AddFocus(Vector3.down, 2);
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            AddFocus(Vector3.left, 5);
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            AddFocus(Vector3.right, 5);
        }

        _trauma = _magnitudeShaking * _magnitudeShaking * _magnitudeShaking;
        // Exponential decay: with _speedShaking 0.5 and a 0.02 s step, the magnitude loses 5% per
        // step.
        _magnitudeShaking -= (_magnitudeShaking * _speedShaking * Time.deltaTime) * 5;
        Vector3 shake = new Vector3();
        // Perlin output in 0..1 is mapped to -1..1 and scaled by trauma; the vertical component
        // uses _maxShakingZ.
        shake.x = (Mathf.PerlinNoise(Time.time, Random.value) * 2 - 1) * (_trauma) * _maxShakingX;
        shake.y = (Mathf.PerlinNoise(Time.time, Random.value) * 2 - 1) * (_trauma) * _maxShakingZ;
        shake.z = 0;

        // While focusing, _lerpFocus climbs until it reaches 1; the next step then takes the else
        // branch, ending the focus and letting it ease out. At a target of 60 fps with a 0.02 s
        // step and speed 0.75, it gains 0.9 per step.
        if (_lerpFocus < 1 && _isFocusing)
        {
            _lerpFocus = Mathf.Clamp01(_lerpFocus + _speedFocusIn * Application.targetFrameRate * Time.deltaTime);
            _focus = _directionFocus * _lerpFocus;
        }
        else
        {
            _isFocusing = false;
            _lerpFocus = Mathf.Clamp01(_lerpFocus - _speedFocusOut * Application.targetFrameRate * Time.deltaTime);
            // Scaling _directionFocus itself makes the stored offset shrink each step, so a later
            // AddFocus starts from the reduced vector.
            _focus = _directionFocus = _directionFocus * _lerpFocus;
        }

        // Ratio of the current focus vector to its cap, in 0..1.
        _magnitudeFocus = _directionFocus.magnitude / _maxMagnitudeFocus;

        // Written to the local position, so shake and focus ride on top of the parent's follow
        // movement without disturbing it.
        transform.localPosition = shake + _focus;

        Vector3 rotation = new Vector3();
        rotation.x = 0;
        rotation.y = 0;
        // Unlike the position shake, the roll uses raw Perlin output, so it is never negative.
        rotation.z = (Mathf.PerlinNoise(Time.time, Random.value)) * (_trauma) * _maxShakingRotZ;

        transform.localRotation = Quaternion.Euler(rotation);
    }

    /// <summary>
    /// Restarts the tween from the current offset toward _zoomOffsetIn over 0.2 s. Clearing
    /// _isZoomingOut lets the next ZoomOut start its own tween.
    /// </summary>
    public void ZoomIn()
    {
        if (_lerpZoomCoroutine != null)
        {
            StopCoroutine(_lerpZoomCoroutine);
            _lerpZoomCoroutine = null;
        }
        _lerpZoomCoroutine = StartCoroutine(LerpZoom(_zoomOffsetIn, 0.2f));
        _zoomingInDelay = 10;
        _isZoomingOut = false;
    }
    /// <summary>
    /// Safe to call every frame: only the first call after a ZoomIn starts the 0.95 s tween toward
    /// _zoomOffsetOut, and later calls only decrement the counter.
    /// </summary>
    public void ZoomOut()
    {
        if (_zoomingInDelay > 0)
        {
            _zoomingInDelay--;
        }

        if (_isZoomingOut == false)
        {
            if (_lerpZoomCoroutine != null)
            {
                StopCoroutine(_lerpZoomCoroutine);
                _lerpZoomCoroutine = null;
            }
            _lerpZoomCoroutine = StartCoroutine(LerpZoom(_zoomOffsetOut, 0.95f));
            _zoomingInDelay = 0;
            _isZoomingOut = true;
        }
    }
    /// <summary>
    /// Starts from the current _zoomMoving so an interrupted tween continues without a jump,
    /// advances once per frame, and snaps exactly to endZoom at the end.
    /// </summary>
    private System.Collections.IEnumerator LerpZoom(float endZoom, float time)
    {
        float elapsedTime = 0;
        float startZoom = _zoomMoving;

        while (elapsedTime < time)
        {
            _zoomMoving = Mathf.Lerp(startZoom, endZoom, (elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        _zoomMoving = endZoom;
    }

    void ComputeZoomRegardingOrientation()
    {
        // Interpolates from _minZoom to _maxZoom by the soldier fraction, capped at _maxZoom; the
        // float cast avoids integer division. Example: 5 of 10 soldiers gives 9 + 0.5 × 6 = 12.
        float value = Mathf.Min(_maxZoom, _minZoom + (float)GameManager.Instance.Soldiers.Count / GameManager.Instance.MaxSoldiers * (_maxZoom - _minZoom));

        if (constraint == Constraint.Mixed)
        {
            if (Screen.width > Screen.height)
            {
                // Dividing by aspect shrinks the size on wide screens: 12 at 16:9 becomes 6.75.
                value = 1 / Camera.main.aspect * value;
            }
        }
        else if (constraint == Constraint.Landscape)
        {
            value = 1 / Camera.main.aspect * value;
        }

        _zoom = value;
    }

    void FixedUpdate()
    {
        switch (_type)
        {
            case Type.lookAt:
                UpdateLookAtCamera();
                // Recomputed every step, so in lookAt mode _zoom follows the soldier count and any
                // manual change is overwritten.
                ComputeZoomRegardingOrientation();
                break;
            case Type.FreeFly:
                UpdateFreeFlyCamera();
                if (Input.GetAxis("Mouse ScrollWheel") > 0f) // forward
                {
                    // Scroll steps change FreeFly zoom by one unit per physics step; nothing here
                    // bounds it.
                    _zoom--;
                }
                if (Input.GetAxis("Mouse ScrollWheel") < 0f) // backwards
                {
                    _zoom++;
                }
                break;
        }

        if (_activeScreenshake)
        {
            UpdateShaking();
        }

        // Final size combines the base zoom with the tweened offset.
        GetComponent<Camera>().orthographicSize = _zoom + _zoomMoving;
    }
    #endregion
}
