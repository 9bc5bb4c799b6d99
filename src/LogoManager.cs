/*
 * Shows a sequence of splash images loaded from StreamingAssets, then sends the game on to its
 * first real scene. Start launches a coroutine that loads the listed files one after another into
 * sprites. Update moves a state machine from Loading through Showing and Switching to Finishing,
 * using one timer and a fader panel to pace the images. When the last image is gone it enqueues
 * either an editor test start or a switch to "MainMenu", then stops in Done, which IsDone reports.
 * Update also restarts the "Loading" music whenever it stops playing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using I2.Loc;

public class LogoManager : MonoBehaviour
{
    static private LogoManager _mInstance = null;

    private enum State
    {
        Loading,
        Showing,
        Switching,
        Finishing,
        Done,
    }

    public SpriteRenderer mLogoDisplay;

    public GameObject FaderPanel;
    public List<string> mLogoImageName = new List<string>();
    public float LogoTime = 1.2f;
    private float mLogoTimer;
    /// <summary>
    /// Starts at 0, so the music starts on the first frame it is found not playing.
    /// </summary>
    private float mPlayingCounter;

    private List<Sprite> mLogoImages = new List<Sprite>();
    State mState = State.Showing;

    private void Awake()
    {
        // Not kept across scene loads; the latest instance to wake replaces the static reference
        // that IsDone reads.
        _mInstance = this;
    }
    // Use this for initialization
    void Start()
    {
        mState = State.Loading;
        StartCoroutine(LoadImages());
    }

    // Update is called once per frame
    void Update()
    {
        if (!AudioManager.IsPlaying("Loading"))
        {
            mPlayingCounter -= Time.deltaTime;
            if (mPlayingCounter <= 0)
            {
                AudioManager.PlayMusic("Loading", false, 0);
                AudioManager.Fade("Loading", 0.5f);
                // Later restarts wait until the track has been silent for 20 seconds in total.
                mPlayingCounter = 20;
            }
        }

        // Update the state
        switch (mState)
        {
            case State.Loading:
                // Waits until every listed file has a sprite. With an empty list this passes at
                // once, nothing is shown, and the flow reaches Finishing after the first timer.
                if (mLogoImages.Count >= mLogoImageName.Count)
                {
                    if (mLogoImages.Count > 0)
                    {
                        mLogoDisplay.sprite = mLogoImages[0];
                    }
                    mState = State.Showing;
                    // We stay on the first image a bit longer
                    mLogoTimer = LogoTime + 1.0f;
                    FaderPanel.GetComponent<PanelFadeToBlack>().Fade(false, 1.0f, 0.001f);
                }
                break;

            case State.Showing:

                // WORKS UNTIL WE CLEAR OUT ALL THE IMAGES, THEN WE CAN GO TO TITLE SCREEN
                mLogoTimer -= Time.deltaTime;
                // The image at index 0 is always the one on screen, so removing it makes the next
                // image the new head of the list.
                if (mLogoTimer <= 0)
                {
                    if (mLogoImages.Count > 0)
                    {
                        mLogoImages.RemoveAt(0);
                    }
                    mLogoTimer = 0.4f;
                    // The fade lasts 0.38 seconds (0.4 * 0.95), so it ends just before the 0.4
                    // second timer switches images.
                    FaderPanel.GetComponent<PanelFadeToBlack>().Fade(true, (mLogoTimer * 0.95f), 0.001f);
                    if (mLogoImages.Count > 0)
                    {
                        mState = State.Switching;
                    }
                    else
                    {
                        mState = State.Finishing;

                    }
                }

                break;

            case State.Switching:
                // WORKS FROM IMAGE TO IMAGE ON THE LOGO/INTRO
                mLogoTimer -= Time.deltaTime;
                if (mLogoTimer <= 0)
                {
                    float lFadeOutMilliSec = 0.5f;
                    // With the default LogoTime of 1.2, later images stay for 1.7 seconds and the
                    // first for 2.2, so two logos take 2.2 + 0.4 + 1.7 + 0.4 = 4.7 seconds after
                    // loading.
                    mLogoTimer = LogoTime + lFadeOutMilliSec;  // Don't count the fade in and out times
                    mLogoDisplay.sprite = mLogoImages[0];
                    FaderPanel.GetComponent<PanelFadeToBlack>().Fade(false, lFadeOutMilliSec, 0.001f);
                    mState = State.Showing;
                }
                break;

            case State.Finishing:
                // This reuses the 0.4 second timer set when the last image began fading.
                mLogoTimer -= Time.deltaTime;
                if (mLogoTimer <= 0)
                {
                    // With an editor play file, the save is loaded and the level starts after 0.2
                    // seconds instead of going to the main menu.
                    if (PlayerPrefs.HasKey("EditorPlayFile") == true)
                    {
                        GameEventManagerIc.EnqueueEvent("LoadGame", string.Empty);
                        GameEventManagerIc.EnqueueEvent("BeginGame", 0.2f);
                    }
                    else
                    {
                        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { "MainMenu" });
                    }
                    // Done is final, so these events are enqueued only once.
                    mState = State.Done;
                }
                break;
        }
    }
    private string GetFilePath(string pFileName)
    {
        string aPath = "file://" + System.IO.Path.Combine(Application.streamingAssetsPath, pFileName);
        return aPath;
    }
    IEnumerator LoadImages()
    {
        for (int aI = 0; aI < mLogoImageName.Count; aI++)
        {
            string aPath = GetFilePath(mLogoImageName[aI]);

            // Each load is awaited before the next starts, so sprites are added in the same order
            // as mLogoImageName.
            yield return StartCoroutine(LoadImageFromStreaming1(aPath));
        }
    }
    IEnumerator LoadImageFromStreaming1(string aPath)
    {
        WWW aRequest = new WWW(aPath);
        yield return aRequest;
        Texture2D aTexture = aRequest.texture;
        float aW = aTexture.width;
        float aH = aTexture.height;
        // The sprite covers the whole texture, is centred on its pivot and uses 1 pixel per unit.
        Sprite aSpr = Sprite.Create(aTexture, new Rect(0, 0, aW, aH), new Vector2(0.5f, 0.5f), 1f);
        mLogoImages.Add(aSpr);
    }
    IEnumerator LoadImageFromStreaming2(string aPath)
    {
        WWW aRequest = new WWW(aPath);
        yield return aRequest;
        // The same as LoadImageFromStreaming1 except for this extra 0.1 second wait between
        // download and sprite creation.
        yield return new WaitForSeconds(0.1f); //SHOULD ACTUALLY CAUSE A FLASH BUT A DELAY TO REMOVE THE LOAD ASSET FLASHING
        Texture2D aTexture = aRequest.texture;
        float aW = aTexture.width;
        float aH = aTexture.height;
        Sprite aSpr = Sprite.Create(aTexture, new Rect(0, 0, aW, aH), new Vector2(0.5f, 0.5f), 1f);
        mLogoImages.Add(aSpr);
    }

    /// <summary>
    /// Reads the static instance, so one LogoManager must have woken first.
    /// </summary>
    public static bool IsDone()
    {
        return _mInstance.mState == State.Done;
    }
}
