/*
 * Sets up and tears down one round of a sliding-block puzzle. LoadSliderData parses the level
 * lists from a JSON resource. Init picks a level, spawns the board prefab and one block per entry
 * at grid coordinates from the position tables, then animates the board in. When the fly-in ends,
 * SliderController.StartGame grows the blocks and calls back AnimFinished, which sets mInit so
 * Update starts tying the controller's active flag to pause and game end. Won and Lost report the
 * result to MiniGameManager and animate the board away before destroying it, and the static
 * instance lets the controller and blocks reach the tables and callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SliderBoardManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; every static helper below goes through it, so they act on the most recently
    /// awakened manager.
    /// </summary>
    private static SliderBoardManager mInstance;

    public SpriteRenderer mBackground;

    public GameObject mMainHorizontalSlider;
    public GameObject m2HSlider;
    public GameObject m2VSlider;
    public GameObject m3HSlider;
    public GameObject m3VSlider;

    public GameObject mSliderGameBoard;

    public ParticleSystem mPsys;

    /// <summary>
    /// Set by Won or Lost; once true, Update keeps the controller inactive and a skip request no
    /// longer triggers a win.
    /// </summary>
    private bool mGameEnded;

    /// <summary>
    /// Stays false until AnimFinished; until then Update leaves the controller's active flag alone.
    /// </summary>
    private bool mInit;

    private AllSliderGameData mSliders;

    private SliderController mActiveSliderBoard;

    /// <summary>
    /// Local x of a two-block horizontal slider for each column index mXIx; neighbours are 117 or
    /// 118 apart. TryMoveSlider also derives its step limit from the first two entries.
    /// </summary>
    private float[] mTwoBlockHorizontalX = new float[] { -353.5f, -236.5f, -118.5f, -0.5f, 117.5f, 235.5f };

    /// <summary>
    /// Five positions, one fewer than the two-block table; indexed by mXIx for size 3 horizontal
    /// sliders.
    /// </summary>
    private float[] mThreeBlockHorizontalX = new float[] { -295.5f, -177.5f, -59.5f, 58.5f, 176.5f };

    /// <summary>
    /// Local y of a two-block vertical slider for each row index mYIx, rising in steps of 118.
    /// </summary>
    private float[] mTwoBlockVerticalY = new float[] { -290.5f, -172.5f, -54.5f, 63.5f, 181.5f, 299.5f };

    /// <summary>
    /// Five positions for size 3 vertical sliders, indexed by mYIx.
    /// </summary>
    private float[] mThreeBlockVerticalY = new float[] { -232.5f, -114.5f, 3.5f, 121.5f, 239.5f };

    /// <summary>
    /// Row y shared by all horizontal sliders, indexed by mYIx; runs from top to bottom in steps of
    /// 118.
    /// </summary>
    private float[] mHorizontalY = new float[] { 359.0f, 241.0f, 123.0f, 5.0f, -113.0f, -231.0f, -349.0f };

    /// <summary>
    /// Column x shared by all vertical sliders, indexed by mXIx; runs left to right in steps of
    /// 118.
    /// </summary>
    private float[] mVerticalX = new float[] { -414.0f, -296.0f, -178.0f, -60.0f, 58.0f, 176.0f, 294.0f };

    private void Awake()
    {
        mInstance = this;
    }

    // Use this for initialization
    private void Start()
    {
        AddEventHandlers();
    }

    private void OnDestroy()
    {
        RemoveEventHandlers();
    }

    /// <summary>
    /// True selects the medium list and false the easy one; a list absent from the JSON counts as
    /// 0. mSliders must already have been loaded.
    /// </summary>
    public int GetSliderLevelNum(bool pDifficulty)
    {
        if (pDifficulty)
        {
            if (mSliders.mMediumSliderGames == null)
            {
                return 0;
            }

            return mSliders.mMediumSliderGames.Count;
        }
        else
        {
            if (mSliders.mEasySliderGames == null)
            {
                return 0;
            }

            return mSliders.mEasySliderGames.Count;
        }
    }

    //load the slider info
    public void LoadSliderData(string pAssetFileName)
    {
        // A missing asset or empty text sends the player back to the level map and leaves mSliders
        // as it was.
        TextAsset aJson = Resources.Load(pAssetFileName) as TextAsset;

        if (aJson == null || string.IsNullOrEmpty(aJson.text))
        {
            MiniGameManager.BackToLevelMap();
            return;
        }
        try
        {
            mSliders = JsonUtility.FromJson<AllSliderGameData>(aJson.text);
        }
        catch(Exception e)
        {
            // On a parse error mSliders keeps its earlier value, and only the stack trace is
            // logged, not the message.
            GenLog.LogError("Couldn't convert to Object, Stack Trace = {0}", e.StackTrace);
            MiniGameManager.BackToLevelMap();
        }
    }

    /// <summary>
    /// Builds the board for level pIx of the medium list (pDifficult true) or the easy list. An
    /// index outside the list picks a random level instead: pIx = -1 with 8 medium levels yields
    /// one of 0..7, since Random.Range on ints excludes the upper bound.
    /// </summary>
    public void Init(bool pDifficult, int pIx)
    {
        SliderGameData aData = new SliderGameData();
        if (pDifficult)
        {
            if (pIx < 0 || pIx >= mSliders.mMediumSliderGames.Count)
            {
                pIx = UnityEngine.Random.Range(0, mSliders.mMediumSliderGames.Count);
            }
            aData = mSliders.mMediumSliderGames[pIx];
        }
        else
        {
            if (pIx < 0 || pIx >= mSliders.mEasySliderGames.Count)
            {
                pIx = UnityEngine.Random.Range(0, mSliders.mEasySliderGames.Count);
            }
            aData = mSliders.mEasySliderGames[pIx];
        }

        // The board is parented to this manager, so SlideInBoard's transform changes move it too;
        // its SliderController is kept for pausing and for its slider list.
        GameObject aSliderBoard = Instantiate(mSliderGameBoard, this.transform, false);
        mActiveSliderBoard = aSliderBoard.GetComponent<SliderController>();
        mActiveSliderBoard.mDifficulty = pDifficult ? 1 : 0;
        // Each entry picks a prefab by orientation, size and main flag, then looks up its local
        // position. A horizontal block takes x from its size's table and y from mHorizontalY; a
        // vertical one takes x from mVerticalX and y from its size's table. Example: horizontal,
        // size 2, mXIx 0, mYIx 3 gives (-353.5, 5.0).
        foreach (SliderObjs aSlider in aData.mSliderObjects)
        {
            if (aSlider.mHoriz)
            {
                if (aSlider.mSize == 3)
                {
                    aSliderBoard = Instantiate(m3HSlider, mActiveSliderBoard.mSliderParent, false);
                    aSliderBoard.transform.localPosition = new Vector2(mThreeBlockHorizontalX[aSlider.mXIx], mHorizontalY[aSlider.mYIx]);
                }
                else
                {
                    // Only a two-block horizontal entry can use the main prefab; on any other
                    // entry the main flag only sets aObj.mIsMain.
                    if (aSlider.mMain)
                    {
                        aSliderBoard = Instantiate(mMainHorizontalSlider, mActiveSliderBoard.mSliderParent, false);   
                    }
                    else
                    {
                        aSliderBoard = Instantiate(m2HSlider, mActiveSliderBoard.mSliderParent, false);
                    }
                    aSliderBoard.transform.localPosition = new Vector2(mTwoBlockHorizontalX[aSlider.mXIx], mHorizontalY[aSlider.mYIx]);
                }
            }
            else
            {
                if (aSlider.mSize == 3)
                {
                    aSliderBoard = Instantiate(m3VSlider, mActiveSliderBoard.mSliderParent, false);
                    aSliderBoard.transform.localPosition = new Vector2(mVerticalX[aSlider.mXIx], mThreeBlockVerticalY[aSlider.mYIx]);
                }
                else
                {
                    aSliderBoard = Instantiate(m2VSlider, mActiveSliderBoard.mSliderParent, false);
                    aSliderBoard.transform.localPosition = new Vector2(mVerticalX[aSlider.mXIx], mTwoBlockVerticalY[aSlider.mYIx]);
                }
            }
            SliderObject aObj = aSliderBoard.GetComponent<SliderObject>();
            aObj.mSize = aSlider.mSize;
            aObj.mHorizontal = aSlider.mHoriz;
            aObj.mIsMain = aSlider.mMain;
            // The disabled collider and zero scale keep the block hidden and untouchable until
            // SliderController.StartGame scales it up and turns the collider back on.
            aObj.mCollider.enabled = false;            
            mActiveSliderBoard.mAllSliders.Add(aObj);

            aSliderBoard.transform.localScale = Vector3.zero;
        }

        SlideInBoard();
        GameEventManagerIc.EnqueueEvent("BoardSlidingIn", 0.1f);
    }

    /// <summary>
    /// Starts the board flipped 180°, at one fifth scale and off at world (1280, -900). After a 0.5
    /// s delay it tweens scale, rotation and local position to their resting values over 0.8 s. The
    /// move tween's completion starts the game, so StartGame runs about 1.3 s after Init.
    /// </summary>
    private void SlideInBoard()
    {
        transform.Rotate(0f, 0f, 180f);
        transform.localScale = new Vector3(0.2f, 0.2f, 1f);
        transform.position = new Vector3(1280f, -900f);
        LeanTween.scale(this.gameObject, Vector3.one, 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
        LeanTween.rotateZ(this.gameObject, 0f, 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
        LeanTween.moveLocal(this.gameObject, new Vector3(0f, -30f, 0f), 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f).setOnComplete(mActiveSliderBoard.StartGame);
    }

    private void Update()
    {
        if (mInit)
        {
            // After the intro, the controller is active in a frame exactly when the mini game is
            // not paused and the round has not ended; mInit inside the argument is always true
            // here.
            mActiveSliderBoard.PauseUnPause(mInit && !MiniGameManager.IsPaused() && !mGameEnded);
        }
    }

    private void Won()
    {
        // Setting this lets the next Update switch the controller off, which stops
        // SliderController.Update from reporting the win again each frame.
        mGameEnded = true;

        GameEventManagerIc.EnqueueEvent("SliderGameCleared", string.Empty);
        
        MiniGameManager.GameEnded(true);
        mPsys.Play();
        StartCoroutine(RemoveBoard());
    }

    public void Lost()
    {
        // Pauses the controller at once rather than waiting for Update, then ends the round as a
        // loss with the same board removal as Won.
        mActiveSliderBoard.PauseUnPause(false);
        mGameEnded = true;
        MiniGameManager.GameEnded(false);
        StartCoroutine(RemoveBoard());
    }

    /// <summary>
    /// Waits 3 s, then over 1.8 s shrinks the board to 0.2 and moves it back to local (1280, -900)
    /// while spinning it -720°. The spin is set for 2.7 s, but the object is destroyed after 1.8 s,
    /// so the spin stops part way.
    /// </summary>
    private System.Collections.IEnumerator RemoveBoard()
    {
        yield return new WaitForSeconds(3.0f);
        
        float aTimeTotal = 1.8f;
        float aTimeExtra = 0.9f;
        float aScaleSize = 0.2f;

        GameEventManagerIc.EnqueueEvent("SfxRemoveBoard", string.Empty);
        LeanTween.scale(this.gameObject, new Vector3(aScaleSize, aScaleSize, 1f), aTimeTotal).setEase(LeanTweenType.easeInQuad);
        LeanTween.rotateAroundLocal(this.gameObject, Vector3.forward, -720f, aTimeTotal + aTimeExtra).setEase(LeanTweenType.easeInQuad);
        LeanTween.moveLocal(this.gameObject, new Vector3(1280f, -900f, 0f), aTimeTotal).setEase(LeanTweenType.easeInCubic);

        yield return new WaitForSeconds(aTimeTotal);

        GameEventManagerIc.EnqueueEvent("FinishedRemoveBoard", string.Empty);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Paired with RemoveEventHandlers in OnDestroy so the handler is detached when the manager
    /// goes away.
    /// </summary>
    private void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("SkipMinigame", JigsawEventHandler);
    }

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("SkipMinigame", JigsawEventHandler);
    }

    /// <summary>
    /// A skip request counts as a win, but only while the round is still running.
    /// </summary>
    private void JigsawEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "SkipMinigame")
        {
            if (!mGameEnded)
            {
                Won();
            }
        }
    }

    /// <summary>
    /// Called by SliderController once the blocks have grown in; it queues the intro events first
    /// and then sets mInit so Update begins managing the pause state.
    /// </summary>
    public static void AnimFinished()
    {
        GameEventManagerIc.EnqueueEvent("PlaySfxLevelStart", "Slider");
        GameEventManagerIc.EnqueueEvent("ShowMiniGameHelpIfRequired", "Slider");
        GameEventManagerIc.EnqueueEvent("PopUpText", 0);
        mInstance.mInit = true;
    }

    /// <summary>
    /// A move made by a drag counts ("SliderMoved"); only a final move ends the round.
    /// </summary>
    public static void MoveMade(bool pFinal=false)
    {
        // SliderController.Update makes the final call while the winning square reports a win.
        if (pFinal)
        {
            mInstance.Won();
        }
        else
        {
            GameEventManagerIc.EnqueueEvent("SliderMoved", string.Empty);
        }
    }

    /// <summary>
    /// Returns the live array, not a copy, so a caller that writes to it changes the layout; any
    /// other name returns null.
    /// </summary>
    public static float[] GetLocationArray(string pType)
    {
        if (pType.Equals("TwoBlockHorizontalX"))
        {
            return mInstance.mTwoBlockHorizontalX;
        }
        else if (pType.Equals("ThreeBlockHorizontalX"))
        {
            return mInstance.mThreeBlockHorizontalX;
        }
        else if (pType.Equals("TwoBlockVerticalY"))
        {
            return mInstance.mTwoBlockVerticalY;
        }
        else if (pType.Equals("ThreeBlockVerticalY"))
        {
            return mInstance.mThreeBlockVerticalY;
        }
        else if (pType.Equals("HorizontalY"))
        {
            return mInstance.mHorizontalY;
        }
        else if (pType.Equals("VerticalX"))
        {
            return mInstance.mVerticalX;
        }
        return null;
    }
}
