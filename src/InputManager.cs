/*
 * Turns pointer input on a UI element into the position of a world-space cursor, in one of two
 * modes picked by a static flag read from PlayerPrefs in Start. In joystick mode, a press shows an
 * on-screen joystick at the press point, and the cursor sits 10 units from the squad barycenter in
 * the drag direction. In direct mode, the cursor follows the point where the pointer ray hits.
 * Press and release set the pressed state, zoom the camera in and out, and hide the soldiers' life
 * bars; Update keeps tracking while pressed and shows the bars again otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    private CameraController _cameraController;
    
    [SerializeField]
    public GameObject _joystick;
    private Transform _stick;
    
    /// <summary>
    /// Static, so the mode is shared by every instance and settable through JoystickControls; Start
    /// still overwrites it with the saved preference.
    /// </summary>
    static bool _joystickControls = true;
    
    public static bool JoystickControls
    {
        get => _joystickControls;
        set => _joystickControls = value;
    }
    
    private bool _isPointerPressed = false;
    private Vector2 _firstPressed;
    private Vector2 _lastPosition;
    private Vector3 _lastWorldPosition;
    private Vector2 _direction;

    void Start () {
        _cameraController = FindObjectOfType<CameraController>();
        _stick = _joystick.transform.Find("Stick");
        GameManager.Instance.Cursor.SetActive(false);
        
        Debug.Log("PlayerPrefs.GetInt(isControlJoystick): " + PlayerPrefs.GetInt("isControlJoystick"));
        // GetInt returns 0 for a missing key, which converts to false, so without a saved value
        // the default true becomes direct mode; any nonzero value means joystick.
        _joystickControls = System.Convert.ToBoolean(PlayerPrefs.GetInt("isControlJoystick"));
    }
    
    public void OnDrag(PointerEventData eventData)
    {
        _isPointerPressed = true;
        _lastPosition = eventData.position;

        if (_joystickControls)
        {
            // Only the direction matters, so the stick always sits 40 canvas units from the press
            // point however far the finger drags, scaled as in Update.
            _direction = eventData.position - _firstPressed;
            _direction.Normalize();
            _stick.position = _firstPressed + _direction * 40f * _stick.transform.parent.parent.transform.localScale.x;
            
            // Screen x and y map to world x and z, so dragging right puts the cursor 10 units
            // along +x from the barycenter.
            GameManager.Instance.Cursor.transform.position = GameManager.Instance.Barycenter.transform.position + new Vector3(_direction.x, 0f, _direction.y) * 10f;
        }
        else
        {
            GameManager.Instance.Cursor.transform.position = eventData.pointerCurrentRaycast.worldPosition;
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        _isPointerPressed = true;
        _lastPosition = eventData.position;
        // Stays fixed for the whole press as the joystick's center.
        _firstPressed = eventData.position;

        if (_joystickControls)
        {
            GameManager.Instance.Cursor.SetActive(false);

            // In VIDEO_MODE the joystick graphic stays hidden, though its position is still
            // updated.
            if (!GameManager.Instance.VIDEO_MODE)
            {
                _joystick.SetActive(true);
            }

            _joystick.transform.position = eventData.position;
            _stick.position = eventData.position;
        }
        else
        {
            GameManager.Instance.Cursor.SetActive(true);
            GameManager.Instance.Cursor.GetComponent<Animator>().Play("Cursor_press");
            GameManager.Instance.Cursor.transform.position = eventData.pointerCurrentRaycast.worldPosition;
        }
        
        foreach (var unit in GameManager.Instance.Soldiers)
        {
            // Life bars stay hidden for the whole press; Update shows them again once the pointer
            // is up.
            unit.LifeBar.GetComponent<LifeBar>().hide(0.15f);
        }
        
        _cameraController.ZoomIn();
    }

    public void OnPointerUp(PointerEventData eventData) {
        _isPointerPressed = false;
        _lastPosition = eventData.position;

        if (_joystickControls)
        {
            _joystick.SetActive(false);
            GameManager.Instance.Cursor.SetActive(false);
            // Release snaps the cursor back onto the barycenter.
            GameManager.Instance.Cursor.transform.position = GameManager.Instance.Barycenter.transform.position;
        }
        else
        {
            GameManager.Instance.Cursor.GetComponent<Animator>().Play("Cursor_release");
        }
        
        _cameraController.ZoomOut();
    }

    public void Update() {
        // OnDrag fires only when the pointer moves, so repeating the placement here keeps the
        // cursor on the moving barycenter while the finger holds still.
        if (_isPointerPressed) {
            if (_joystickControls)
            {
                _direction = _lastPosition - _firstPressed;
                // When the pointer is back at the press point, Normalize gives a zero vector, so
                // the stick centers and the cursor sits on the barycenter.
                _direction.Normalize();
                // Scales the 40 pixel offset by the canvas scale two parents up; OnDrag applies the
                // same scale, so the stick does not jump between the two.
                _stick.position = _firstPressed + _direction * 40f * _stick.transform.parent.parent.transform.localScale.x;
            
                GameManager.Instance.Cursor.transform.position = GameManager.Instance.Barycenter.transform.position + new Vector3(_direction.x, 0f, _direction.y) * 10f;
            }
            else
            {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(_lastPosition);
                // Casts only against this object's own collider; on a miss the cursor keeps its
                // previous position.
                if (GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity)) {
                    GameManager.Instance.Cursor.transform.position = hit.point;
                }
            }
        }
        else
        {
            foreach (var unit in GameManager.Instance.Soldiers)
            {
                // Runs every frame while the pointer is up, not just once on release.
                unit.LifeBar.GetComponent<LifeBar>().show();
            }
        }
    }
}
