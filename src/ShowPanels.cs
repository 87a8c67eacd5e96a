using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Switches menu and pause panels, and keeps the pause/resume button clear of the notch in both
/// orientations.
/// </summary>
public class ShowPanels : MonoBehaviour {

    public GameObject backgroundTint;
	public GameObject menuPanel;
	public GameObject pausePanel;

    public GameObject pauseButton;
    public GameObject resumeButton;

	private GameObject activePanel; // The current menu panel visible on screen
    
	/// <summary>
	/// Panels without a MenuObject leave the current EventSystem selection unchanged.
	/// </summary>
	private MenuObject activePanelMenuObject;
	private EventSystem eventSystem;

    private bool isPortrait = true;

    // Set the first selected object in an EventSystem
    private void SetSelection(GameObject panelToSetSelected)
	{

		// Hold the reference to draw it at each update
		activePanel = panelToSetSelected;

		// Get the MenuObject of the panel to set the first object in EventSystem
		activePanelMenuObject = activePanel.GetComponent<MenuObject>();

		if (activePanelMenuObject != null) {
			/// Set the first selection in the EventSystem based on the panel
			activePanelMenuObject.SetFirstSelected();

		}

	}

	// Use this for initialization
	public void Start () 
	{
        SetSelection(menuPanel);
        HandleUI();

    }

    private void Update()
    {
        //For inGame with video mode, disable pause button for a better view
        if (GameManager.Instance && GameManager.Instance.VIDEO_MODE)
        {
            pauseButton.SetActive(false);
        }


        // Same orientation-change check as SafeArea; HandleUI runs only when orientation flips.
        if (isPortrait)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                //on landscape screen
                isPortrait = false;

                HandleUI();
                return;
            }

        }
        if (!isPortrait)
        {
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                isPortrait = true;
                HandleUI();
            }
        }

    }


    void HandleUI()
    {
        Rect safeArea = Screen.safeArea;
        // Offsets from the top-right corner by the right-side inset. With width 1080, xMax 1000
        // and scale 2, xpos is -25 - 40 = -65.
        float xpos = -25f - (Screen.width - safeArea.xMax) /this.transform.localScale.x;

        float ypos = -25f - safeArea.yMin / this.transform.localScale.x;

        // Both buttons share one position, so toggling between them looks like one button changing
        // state.
        this.resumeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(xpos, ypos);
        this.pauseButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(xpos, ypos);
    }

    // Display the menu and set the first selected button
    public void ShowMenu ()
	{
		menuPanel.SetActive (true);

        SetSelection(menuPanel);
	}

	// Hide the menu panel off the screen
	public void HideMenu ()
	{
		menuPanel.SetActive (false);
	}

	// Display the pause panel, set the first selected button, and pause the game
	public void ShowPausePanel()
	{
		pausePanel.SetActive(true);
        backgroundTint.SetActive(true);

        //toggle button pause/resume
        pauseButton.SetActive(false);
        // Pause and resume are kept mutually exclusive; HidePausePanel reverses this.
        resumeButton.SetActive(true);

		SetSelection(pausePanel);

		Time.timeScale = 0f;
	}

	// Hide the pause panel off the screen and unpause the game
	public void HidePausePanel()
	{
		pausePanel.SetActive(false);
        backgroundTint.SetActive(false);

        resumeButton.SetActive(false);
        pauseButton.SetActive(true);

        Time.timeScale = 1f;
    }

}
