/*
 * Places the score and best-score labels below fixed offsets shifted by the safe area's yMin, and
 * redoes the layout at start and whenever the screen switches between portrait and landscape.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    private RectTransform score, bestScore;

    /// <summary>
    /// Starts true, so a device already in landscape re-lays out on its first Update.
    /// </summary>
    private bool isPortrait = true;

    // Start is called before the first frame update
    void Start()
    {
        score = transform.Find("Ingame_Score").GetComponent<RectTransform>();
        bestScore = transform.Find("Ingame_BestScore").GetComponent<RectTransform>();

        HandleUI();
    }

    // Update is called once per frame
    void Update()
    {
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

        // Pixel inset is divided by the x scale, e.g. yMin 60 at scale 2 gives -20 - 30 = -50.
        float ypos = -20f - safeArea.yMin / this.transform.localScale.x;
        score.anchoredPosition = new Vector2(0, ypos);

        ypos = -100f - safeArea.yMin / this.transform.localScale.x;

        bestScore.anchoredPosition = new Vector2(0, ypos);
    }
}
