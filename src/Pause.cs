using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the pause panel's controls toggle: on for joystick steering, off for tap steering.
/// </summary>
public class Pause : MonoBehaviour {

    public Toggle controlsToggle;

    public void InitControlsToggles() {
        // Helper saves the choice under this key on the first launch.
        controlsToggle.isOn = PlayerPrefs.GetInt("isControlJoystick") == 1;
        controlsToggle.onValueChanged.AddListener(isOn => InputManager.JoystickControls = isOn);
    }
}
