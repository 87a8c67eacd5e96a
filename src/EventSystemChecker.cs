using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class EventSystemChecker : MonoBehaviour
{
    // A quick way to access the event system in the scene
    public static EventSystem menuEventSystem;

    // Initialize the EventSystem callback before the scene loads
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void InitSceneCallback()
    {
        // Subscribe to call OnSceneLoaded when a new scene success to load
        SceneManager.sceneLoaded += SceneWasLoaded;
    }

	// Called everytime a new scene complete loading
	public static void SceneWasLoaded(Scene scene,LoadSceneMode mode)
	{
        // Find if there is an EventSystem in the scene
		menuEventSystem = FindObjectOfType<EventSystem>();

		// If not, create one and add the necessary components
		if(menuEventSystem == null)
		{
			GameObject obj = new GameObject("EventSystem");

			menuEventSystem = obj.AddComponent<EventSystem>();

			// Without an input module the new EventSystem would not receive input.
			obj.AddComponent<StandaloneInputModule>().forceModuleActive = true;
		}
	}

}
