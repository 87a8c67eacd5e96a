/*
 * Keeps this object alive across scene loads once Start runs.
 */
using UnityEngine;


public class DontDestroy : MonoBehaviour {
    private void Start() {
        DontDestroyOnLoad(gameObject);
    }
}
