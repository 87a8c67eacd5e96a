/*
 * Quit closes the running player; the editor ignores Application.Quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuitApplication : MonoBehaviour {
    public void Quit()
    {
        Application.Quit();
    }
}
