/*
 * Looks up animation clip lengths and saves or restores player settings and mixer volumes through
 * PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Audio;

public static class Helper
{
    /// <summary>
    /// Returns the length of the first clip whose name matches exactly, or 0 when none does.
    /// </summary>
    public static float GetAnimationLength(string name, Animator animator)
    {
        RuntimeAnimatorController rac = animator.runtimeAnimatorController;
        for (int i = 0; i < rac.animationClips.Length; i++)
        {
            if (rac.animationClips[i].name == name)
            {
                return rac.animationClips[i].length;
            }
        }
        return 0f;
    }

    public static void SaveGameConfiguration(AudioMixer mainMixer)
    {
        PlayerPrefs.SetString("version", Application.version);

        PlayerPrefs.SetInt("isControlJoystick", System.Convert.ToInt32(InputManager.JoystickControls));

        float musicVol = 1;
        mainMixer.GetFloat("musicVol", out musicVol);
        PlayerPrefs.SetFloat("musicVol", musicVol);

        float sfxVol = 1;
        mainMixer.GetFloat("sfxVol", out sfxVol);
        PlayerPrefs.SetFloat("sfxVol", sfxVol);
    }
    public static void LoadGameConfiguration(AudioMixer mainMixer)
    {
        Random.InitState(System.DateTime.Now.Millisecond);
        // Without a saved choice a coin flip picks the control scheme, seeded from the current
        // millisecond.
        int isJoystick = PlayerPrefs.GetInt("isControlJoystick", ((Random.value > 0.5f) ? 1 : 0));
        Debug.Log("isControlJoystick: " + isJoystick);

        // Only on the first launch is that pick saved, sent as an analytics design event and
        // FirstPlay set.
        if (PlayerPrefs.GetInt("FirstPlay", 0) == 0)
        {
            PlayerPrefs.SetInt("isControlJoystick", isJoystick);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("isControlJoystick", isJoystick);
            Debug.Log("InputManager.JoystickControls: " + isJoystick);
            PlayerPrefs.SetInt("FirstPlay", 1);
        }
        // Volumes never saved restore as 0, the PlayerPrefs default.
        mainMixer.SetFloat("musicVol", PlayerPrefs.GetFloat("musicVol"));
        mainMixer.SetFloat("sfxVol", PlayerPrefs.GetFloat("sfxVol"));
    }
}
