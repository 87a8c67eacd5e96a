using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the menu object's music through its AudioSource and fades its volume.
/// </summary>
public class PlayMusic : MonoBehaviour {

    private AudioSource musicSource;
    private StartOptions startOptions;
    private Coroutine fadeCoroutine;

    void Awake() {
        musicSource = GetComponent<AudioSource>();
        startOptions = GetComponent<StartOptions>();
    }

    // Called by StartOptions once the game scene has loaded
    public void PlayLevelMusic() {
        PlaySelectedMusic(startOptions.menuSettingsData.musicLoopToChangeTo);
        FadeUp(startOptions.menuSettingsData.menuFadeTime);
    }

    public void PlaySelectedMusic(AudioClip clip) {
        musicSource.clip = clip;
        musicSource.loop = true;
        musicSource.Play();
    }

    public void FadeUp(float fadeTime) {
        Fade(1f, fadeTime);
    }

    public void FadeDown(float fadeTime) {
        Fade(0f, fadeTime);
    }

    void Fade(float endVolume, float fadeTime) {
        // Only one fade writes the volume at a time.
        if (fadeCoroutine != null) {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeVolume(endVolume, fadeTime));
    }

    IEnumerator FadeVolume(float endVolume, float fadeTime) {
        float startVolume = musicSource.volume;
        float elapsedTime = 0f;
        while (elapsedTime < fadeTime) {
            elapsedTime += Time.deltaTime;
            musicSource.volume = Mathf.Lerp(startVolume, endVolume, elapsedTime / fadeTime);
            yield return null;
        }
        musicSource.volume = endVolume;
    }
}
