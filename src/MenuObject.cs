using UnityEngine;

public class MenuObject : MonoBehaviour {

    // First object to be SetSelected when the menu become active
	public GameObject firstSelectedObject;

    // Set the first object to be selected in the EventSystem (Helps keyboard/gamepad navigation)
	public void SetFirstSelected()
	{
        // Expects menuEventSystem to be set already; it is assigned only after a scene load.
        EventSystemChecker.menuEventSystem.SetSelectedGameObject(firstSelectedObject);
	}

    // On enabled, set the first object to be selected in the EventSystem
	public void OnEnable()
	{
		// OnEnable can run before the first sceneLoaded callback has set the static field.
		if(EventSystemChecker.menuEventSystem != null)
		{
			SetFirstSelected();
		}
	}
}
