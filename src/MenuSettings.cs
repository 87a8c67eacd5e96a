using UnityEngine;

[CreateAssetMenu(menuName = "Menu Settings")]
public class MenuSettings : ScriptableObject {

    [Header("Scene Change")]
    public Color sceneChangeFadeColor = Color.black;
    public float menuFadeTime = .5f;
    public int nextSceneIndex = 1;

    [Header("Music")]
    public AudioClip musicLoopToChangeTo;
}
