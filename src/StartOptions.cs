using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class StartOptions : MonoBehaviour 
{
    public MenuSettings menuSettingsData;		// Custom data type holding references and settings
	public int sceneToStart = 1;				// Index of the scene to load when starting game after fade
	public bool changeScenes;					// If enabled, in-game scene(s) will automatically be loaded
	public bool changeMusicOnStart;				// If enabled, music will be faded and changed when pushing start in menu
	public CanvasGroup fadeOutImageCanvasGroup; // Reference to a canvas that covers the screen to create a scene transition
	public Image fadeImage; 					// Reference to the image that will be faded on new scene loads
	public Text bestScore;
    
    [HideInInspector]
	public bool inMainMenu = true;      // If set, will override start button to bring in-game UI and center buttons
	[HideInInspector]
	public bool inGameScene = false;	// Set to true when `LoadDelayed` finishes loading scene
    [HideInInspector]
	public AnimationClip fadeAlphaAnimationClip;	// Internally used to create menu to fade to black for scene transitions

    public AudioMixer mainMixer;				// Store reference to main mixer to save audio levels
    private PlayMusic playMusic;				// Internal reference to the PlayMusic script
    private ShowPanels showPanels;				// Internal reference to the ShowPanels script
    private CanvasGroup menuCanvasGroup;		// Internal reference to the CanvasGroup of this GameObject used for menu screen fading
    /// <summary>
    /// Passed to FadeUp when the new track starts after a scene change.
    /// </summary>
    private float fastFadeIn = 0.01f;			// How fast menu music fades in during a scene change

    private void Awake()
	{
        showPanels = this.GetComponent<ShowPanels>();
        playMusic = this.GetComponent<PlayMusic>();
        menuCanvasGroup = this.GetComponent<CanvasGroup>();

        // Set Image Color to option set
		fadeImage.color = menuSettingsData.sceneChangeFadeColor;
        
		//get bestScore
        int bestScoreValue = PlayerPrefs.GetInt("BestScore", 0);
        // With no saved score or a score of 0, the label keeps the active state set in the scene.
        if (bestScoreValue > 0)
        {
            bestScore.gameObject.SetActive(true);
            bestScore.text = "Best " + bestScoreValue;
        }

        // Mixer settings and control toggles load after a short delay instead of directly in
        // Awake.
        StartCoroutine(LoadSavedConfigurationDelayedDueToFuckikngUnityAudioMixerBugAsAlways());

    }

    /// <summary>
    /// Saving on pause also covers mobile apps closed from the background, where OnApplicationQuit
    /// may not run.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        //save game configs on pause
        if (pauseStatus)
            Helper.SaveGameConfiguration(mainMixer);
    }
    private void OnApplicationQuit()
    {
        // save mixer volumes
        Helper.SaveGameConfiguration(mainMixer);
    }


    // Called when the start button is clicked, perform scene changing operations
    public void StartButtonClicked()
	{
        // If a new song is set to start after menu closing, fade out old music, load in-game scene(s)
        if (menuSettingsData.musicLoopToChangeTo != null)
            playMusic.FadeDown (menuSettingsData.menuFadeTime);

        // If a menu screen fade is wanted, fade this canvas group. If not, don't wait to hide this
        if (menuSettingsData.nextSceneIndex != 0)
		{
			// Invoke looks the method up by name, so renaming LoadDelayed silently stops the scene
			// change. The delay equals the fade length, so the screen is fully covered when
			// loading starts.
			Invoke ("LoadDelayed", menuSettingsData.menuFadeTime);

			// Fade the screen out before the scene change
			StartCoroutine (FadeCanvasGroupAlpha (0f, 1f, this.fadeOutImageCanvasGroup));
		}
		else // Otherwise, fade out menu and hide
			StartGameInScene ();
    }

    private void OnEnable()
	{
		 // Subscribe and unsubscribe in pairs so a disabled or destroyed menu gets no scene
		 // callbacks.
		 SceneManager.sceneLoaded += SceneWasLoaded;
	}

    private void OnDisable()
	{
		 SceneManager.sceneLoaded -= SceneWasLoaded;
    }

	// Called when a new scene is loaded
	private void SceneWasLoaded(Scene scene, LoadSceneMode mode)
	{
        if (this.menuSettingsData.musicLoopToChangeTo != null)
            playMusic.PlayLevelMusic ();
    }

	// Call this to deactivate the main menu elements after transition to scene is complete
	public void LoadDelayed()
	{
        inMainMenu = false;
        this.showPanels.HideMenu ();

        // Use a coroutine to load the Scene in the background
        StartCoroutine (LoadDelayedAsync ());

	}
    public IEnumerator LoadSavedConfigurationDelayedDueToFuckikngUnityAudioMixerBugAsAlways()
    {
        // Needs a Pause component among the children; without one InitControlsToggles throws.
        yield return new WaitForSeconds(0.01f);

        Helper.LoadGameConfiguration(this.mainMixer);

        Pause pauseScript = transform.GetComponentInChildren<Pause>();
        pauseScript.InitControlsToggles();
    }

    // Loads the scene in the background as the current scene runs
    public IEnumerator LoadDelayedAsync()
    {
        // load scene in background as it loads
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneToStart);

		while (!asyncLoad.isDone)
		{
			yield return null;
		}

        // Set only once loading has fully finished.
        inGameScene = true;

        // fade alpha blends the image to black and will reveal the new scene
        StartCoroutine (FadeCanvasGroupAlpha(1f, 0f, fadeOutImageCanvasGroup));
	}

	// Call this to dactivate the main menu elements after a fade animation
	public void HideDelayed()
	{
		this.showPanels.HideMenu ();
	}

	// Set inMainMenu to false, load any first-scene data, add a buffer for clicking start, then fade in
	public void StartGameInScene()
	{		
        inMainMenu = false;

        if (this.menuSettingsData.musicLoopToChangeTo != null)
            Invoke("PlayNewMusic", menuSettingsData.menuFadeTime);

        StartCoroutine (FadeCanvasGroupAlpha (1f, 0f, this.menuCanvasGroup));
	}

	// Coroutine performs a CanvasGroup alpha fade for menu objects/scene changing
	public IEnumerator FadeCanvasGroupAlpha(float startAlpha, float endAlpha, CanvasGroup canvasGroupToFadeAlpha)
	{
        float elapsedTime = 0f;
        float totalDuration = menuSettingsData.menuFadeTime;

		// Provide blend of final animation with elapsamount of time
		while (elapsedTime < totalDuration)
		{
			// On the last frame elapsedTime overshoots, but Lerp clamps t to 1, so the final alpha
			// is exactly endAlpha. If menuFadeTime is 0 or less, the loop never runs and alpha is
			// left unchanged.
			elapsedTime += Time.deltaTime;

			// Calculate a new alpha value based on elapsed time and total duration
			float currentAlpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / totalDuration);
			canvasGroupToFadeAlpha.alpha = currentAlpha;

			yield return null;  // Wait for the next frame
		}		

        // Hide the menu when staying in the same scene
		if (menuSettingsData.nextSceneIndex == 0)
			this.HideDelayed ();
        else if (this.inGameScene)
        {
        }    
	}

    public void PlayNewMusic()
    {
        this.playMusic.FadeUp(this.fastFadeIn);
        this.playMusic.PlaySelectedMusic (menuSettingsData.musicLoopToChangeTo); 				// Start the new music
    }
}
