using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the credits panel upward at a fixed speed and leaves on a click, Escape, or when the end
/// is reached.
/// </summary>
public class Credits : MonoBehaviour {

    private Vector2 aStartingPosition = new Vector2(0.0f, -1100.0f);
    private Vector2 aFinishingPosition = new Vector2(0.0f, 1400.0f);
    public float Speed = 5.0f;

    public GameObject FadeToBlackPanel;
    public GameObject CreditsPanel;
    public CanvasScaler CanvasSclr;

    private float aStartTime;
    private float aTotalLength;

    private RectTransform mCreditsRectTransform;
    private bool mIsExiting;

    // Use this for initialization
    void Start () {
        FadeToBlackPanel.GetComponent<PanelFadeToBlack>().Fade(false, 0.5f, 0.0f);

        mCreditsRectTransform = CreditsPanel.GetComponent<RectTransform>();
        mCreditsRectTransform.anchoredPosition = aStartingPosition;

        // The credits panel height, used both as the scroll distance and to find the end position.
        aTotalLength = mCreditsRectTransform.sizeDelta.y;

        // half the credits height + half the reference resolution height + height of the first page
        aFinishingPosition = new Vector2(0.0f, aTotalLength / 2 + CanvasSclr.referenceResolution.y / 2 + 160.0f);

        aStartTime = Time.time;

        // Start the credits music.
        AudioManager.Fade("menu", 0.5f, true, 0.0f);
        AudioManager.PlayMusic("credits", true, 0.1f);
        AudioManager.Fade("credits", 0.5f, false, 0.0f);
        AudioManager.Fade("GodRoom", 2.0f, true, 0.0f);
    }
	
	// Update is called once per frame
	void Update () {
		// A held mouse button fires every frame; the exit starts only once.
		if(Input.GetMouseButton(0) || Input.GetKeyDown(KeyCode.Escape))
        {
            // Exit the credits scene
            ExitTheCreditsScene();
        }

        // speed with which we will increase our current distance
        float currentDist = (Time.time - aStartTime) * Speed;
        // get current distance percent
        float value = currentDist / aTotalLength;

        // move according to our value, clamped in origin-retreat
        mCreditsRectTransform.anchoredPosition = Vector2.Lerp(aStartingPosition, aFinishingPosition, value);

        if (mCreditsRectTransform.anchoredPosition.y >= aFinishingPosition.y)
        {
            ExitTheCreditsScene();
        }   
        
    }

    private void ExitTheCreditsScene()
    {
        if (mIsExiting)
        {
            return;
        }
        mIsExiting = true;
        // Fade to black
        FadeToBlackPanel.GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);
        bool _isTowerScroll = false;
        if (GameManagerIc.IsInstantiated())
        {
            // Stats are read only when the game manager exists, so launching this scene directly
            // falls back to the main menu.
            _isTowerScroll = GameManagerIc.GetPlayStats().mPlrSaveData.mPlayerStats.mWholeTowerScroll;
        }

        // Trigger scene switch
        if (!_isTowerScroll)
        {
            StartCoroutine(SwitchToSceneDelayed("MainMenu", 0.5f));
        }
        else
        {
            StartCoroutine(SwitchToSceneDelayed("Tower", 0.5f));
        }
    }

    System.Collections.IEnumerator SwitchToSceneDelayed(string pSceneToSwitchTo, float pDelay)
    {
        yield return new WaitForSeconds(pDelay);
        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
    }
}
