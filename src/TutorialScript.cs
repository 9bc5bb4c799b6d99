/*
 * Shows one-time tutorial tips and pointer indicators, keeps a single instance alive across scene
 * loads, and records in the player's save data which tips have been seen. On every active-scene
 * change it looks up UI objects by name in the new scene and marks one scene mode, and Update then
 * runs either the board-game help loop or the hidden-object help loop for that mode. Game events
 * arrive through EnqueueEvent: a few act at once, and the rest are queued until ProcessEvents
 * hands them one by one to TutorialEventHandler. Any tip that appears sets mTutPanelShowing, which
 * blocks further tips until the delay timer, a play-state change or RemoveHelp hides it and the
 * save data is written. SceneChangeHandler must run before Update and the static methods, because
 * it is what loads mPlayStats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Other code reaches the single instance through the static methods at the end; the inspector
/// supplies the five indicator sprites.
/// </summary>
public class TutorialScript : MonoBehaviour
{

    #region SINGLETON_INIT
    /// <summary>
    /// Set by the first instance to wake; the static accessors dereference it without a check, so
    /// they throw if no instance exists yet.
    /// </summary>
    private static TutorialScript _mInstance = null;
    /// <summary>
    /// A second copy, for example one placed in a later scene, destroys its own GameObject and
    /// returns before touching the dictionary. That keeps the first instance's state and its event
    /// subscriptions as the only ones.
    /// </summary>
    private void Awake()
    {
        if (_mInstance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        _mInstance = this;
        // Keeps the component's GameObject across scene loads, so SceneChangeHandler has to rebind
        // every scene reference after each load.
        DontDestroyOnLoad(this);
        // Registers all three keys with false. Update and SceneChangeHandler index the dictionary
        // directly, so a missing key would throw KeyNotFoundException.
        mTutorialScenes.Add(TutorialScene.Game, false);
        mTutorialScenes.Add(TutorialScene.HOG, false);
        mTutorialScenes.Add(TutorialScene.MiniGames, false);
        // mLocalScale is the base size that AnimateIndicator pulses around, and it stays zero
        // until an indicator has been set up.
        mLocalScale = Vector3.zero;
    }
    #endregion

    #region INDICATOR_SPRITES
    public Sprite CircleIndicator;
    public Sprite LeftArrow;
    public Sprite UpArrow;
    public Sprite RightArrow;
    public Sprite DownArrow;
    #endregion
    /// <summary>
    /// Each value picks one of the five sprite fields above in SetupIndicatorGameObject and
    /// SetupIndicatorGameObject2. The arrow values also choose the direction in which the indicator
    /// is pushed off its target.
    /// </summary>
    public enum IndicatorType
    {
        Circle = 0, LeftArrow, UpArrow, RightArrow, DownArrow
    }
    #region PANELS
    /// <summary>
    /// Bound by SceneChangeHandler for the "Game" scene only. TutorialEventHandler and
    /// StartShowingMakeMatchTut test it for null before using it.
    /// </summary>
    private GameObject mInGameHelpPanel;
    //-------------------Indicator GameObject
    private GameObject mIndicatorGobj;
    //-------------------
    private GameObject mTutPanel;
    private GameObject mPowTutPanel;
    private GameObject mTridentPower;
    private GameObject mShufflePower;
    private GameObject mHelpAnimPanel;
    private GameObject mHelpWinningCondPanel;
    private MiniGameHelp mMiniGameHelp;
    private GameObject mHOGObject;
    //---------------
    private GameObject GameObjGlow;
    /// <summary>
    /// The indicator's own renderer. Its bounds size sets how far arrow indicators and the rune
    /// help panel are shifted.
    /// </summary>
    private SpriteRenderer mSpriteRendererIndicator;
    /// <summary>
    /// Renderer of the indicator's first child. AnimateIndicator pulses its alpha, and both setup
    /// methods give it the same sprite as the main renderer.
    /// </summary>
    private SpriteRenderer mGlowSpriteRendererIndicator;
    private UnityEngine.UI.Image mIndicatorImage;
    private UnityEngine.UI.Image mGlowImage;
    /// <summary>
    /// True from either indicator setup until HideGameplayIndicator runs. AnimateIndicator only
    /// acts while it is true.
    /// </summary>
    private bool mShowingIndicator = false;
    /// <summary>
    /// Counts down from mDelayTime once an indicator is set up. When it reaches zero,
    /// AnimateIndicator hides the indicator.
    /// </summary>
    private float mShowingIndicatorTimer = 0f;
    /// <summary>
    /// Set to twice the fade-in time, so the pulsing starts only after the LeanTween fade-in and
    /// scale-down have finished.
    /// </summary>
    private float mFadeInIndicatorTimer = 0f;
    /// <summary>
    /// Grows by π per second and is never reset, so one full pulse cycle takes 2 seconds.
    /// </summary>
    private float mAngle = 0f;
    #endregion

    /// <summary>
    /// Refreshed on every scene change from GameManagerIc. Every tip checks and sets its flags in
    /// mPlrSaveData, and the hide steps write that object back through SaveGameManager.
    /// </summary>
    private PlayStatsIc mPlayStats;
    /// <summary>
    /// The single gate for tips: every show path sets it, and the per-frame loops and ProcessEvents
    /// show nothing new while it is true.
    /// </summary>
    private bool mTutPanelShowing = false;
    private bool mGameMode;
    private int mIncrementor;
    private Vector3 mLocalScale;
    private Canvas mCanvas;
    private List<bool> mEventAdded = new List<bool>();
    private float mCheckTimer = 8f; // is used to check whether other conditions are met before trying to show the help
    public float mDelayTimer = 6f; // hide UI timer
    public float mDelayTime = 6f; // hide UI delay
    /// <summary>
    /// FIFO queue of copied events waiting for a moment when no tip is showing. SceneChangeHandler
    /// does not clear it, so events queued before a scene load stay in it afterwards.
    /// </summary>
    private List<GameEventIc> mEventsToProcess = new List<GameEventIc>();
    public enum TutorialScene
    {
        Game = 0, MiniGames, HOG
    }
    /// <summary>
    /// After SceneChangeHandler runs, at most one value is true, for the scene it recognised.
    /// Update picks its help loop from this map.
    /// </summary>
    private Dictionary<TutorialScene, bool> mTutorialScenes = new Dictionary<TutorialScene, bool>();
    /// <summary>
    /// The side of the target on which a tip panel is placed by SetUIObjectPosition and
    /// SetUIObjectPosition2.
    /// </summary>
    public enum PositionMode
    {
        Right = 0, Left, Top, Bottom
    }

    // Use this for initialization
    void Start()
    {
        // Subscribes only once. Unity raises activeSceneChanged after a load, and the handler then
        // rebinds the scene objects.
        SceneManager.activeSceneChanged += SceneChangeHandler;
        // The event subscriptions are made once for the singleton's whole lifetime. They are not
        // tied to any one scene.
        AddEventHandlers();
    }

    void Update()
    {
        // The if/else chain runs only one help loop per frame. The order matters only if more than
        // one flag were true.
        if (mTutorialScenes[TutorialScene.Game])
            GamePlayHelpUpdate();
        else if (mTutorialScenes[TutorialScene.HOG])
            HOGHelpUpdate();
        else if (mTutorialScenes[TutorialScene.MiniGames])
        {
        }
    }

    /// <summary>
    /// Runs every frame in the board-game scene. It tries to start a tip at most once per check
    /// interval, keeps the indicator animating, and times out the visible tip.
    /// </summary>
    private void GamePlayHelpUpdate()
    {
        // Nothing happens, not even the indicator animation or the tip timeout, unless the board
        // is in its Playing state.
        if (BoardManager.GetBoardState() != BoardManager.State.Playing)
            return;

        // check to ensure gameplay
        mCheckTimer -= Time.deltaTime;
        // Tips are tried only when the check timer has run out, help is not skipped, and at least
        // one second has passed since the player's last swap or match. Example: mCheckTimer starts
        // at 8, so the first attempt in a level comes after about 8 seconds of Playing time.
        if (mCheckTimer <= 0 && mPlayStats.mPlrSaveData.mHelpIsSkipped == false && RuneSwapAndMatch.GetTimeSinceLastSwapMatch() >= 1f)
        {
            // Retries every 3 seconds while no tip gets shown.
            mCheckTimer = 3f;

            // Tips have a fixed priority: special rune, then winning condition, then special tile,
            // then queued events. Each later call re-checks the flag because an earlier call may
            // have just shown a tip.
            if (!mTutPanelShowing)
                ShowRuneHelp();
            if (!mTutPanelShowing)
                ShowWinningHelp();
            if (!mTutPanelShowing)
                ShowTileTuts();
            if (!mTutPanelShowing)
                ProcessEvents();
        }

        // Runs even when no tip is showing, so a timed indicator can still pulse and expire on its
        // own.
        AnimateIndicator();

        if (mTutPanelShowing)
        {
            // Held at 4 while a tip is visible, so the next check comes 4 seconds after the tip is
            // hidden.
            mCheckTimer = 4f;

            mDelayTimer -= Time.deltaTime;
            bool aRemoveTip = false;
            // Leaving the GamePlay play state, for example for a menu, forces the current tip to
            // close at once.
            if (PlayHandler.GetPlayState() != PlayHandler.PlayState.GamePlay)
                aRemoveTip = true;

            // With the default mDelayTime of 6, a tip stays up for 6 seconds unless the play state
            // changes or RemoveHelp sets the timer to zero.
            if (mDelayTimer < (mDelayTime - 1f) || aRemoveTip)
            {
                if (mDelayTimer <= 0 || aRemoveTip)
                {
                    // Fades out all four panels whatever tip was showing, so one hide path covers
                    // every tip type in this scene.
                    HideGameplayIndicator(0.1f);
                    mTutPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                    mPowTutPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                    mInGameHelpPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                    mHelpWinningCondPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                    mTutPanelShowing = false;
                    // Saving here persists the seen-flags that were set when the tip was shown.
                    SaveGameManager.SetSaveData(mPlayStats.mPlrSaveData);
                    SaveGameManager.Save();
                    // Restarts the timer for the next tip. Each show path also resets it.
                    mDelayTimer = mDelayTime;
                }
            }
        }
    }

    //
    // HOG specific function, handles the tutorial for the HOG levels
    //
    private void HOGHelpUpdate()
    {
        if(!mTutPanelShowing)
            ProcessEvents();
    }

    /// <summary>
    /// Takes the first Canvas Unity finds. Each supported scene needs a canvas with a
    /// "TutorialUIElements" child, or the lookups that follow throw on a null transform.
    /// </summary>
    private void FindCanvas()
    {
        mCanvas = FindObjectOfType<Canvas>();
    }

    /// <summary>
    /// Runs after each scene load. It clears every mode, ends any running HOG tutorial coroutine,
    /// drops the showing flag, and then binds objects only for the scene it recognises by name.
    /// </summary>
    void SceneChangeHandler(Scene pCurrent, Scene pNext)
    {
        mTutorialScenes[TutorialScene.Game] = false;
        mTutorialScenes[TutorialScene.HOG] = false;
        mTutorialScenes[TutorialScene.MiniGames] = false;
        // Stops HOGObjectTutorial and its RemoveTutPanel loop, so a HOG tip sequence never carries
        // over into the next scene.
        StopAllCoroutines();
        mTutPanelShowing = false;

        mPlayStats = GameManagerIc.GetPlayStats();

        // The "Game" scene needs these named children under TutorialUIElements. If any is missing,
        // the following .gameObject access throws a NullReferenceException.
        if (pNext.name == "Game")
        {
            FindCanvas();
            mHelpWinningCondPanel = GameObject.Find("WinningCondHelpPanel");
            Transform aT = mCanvas.transform.Find("TutorialUIElements");
            mInGameHelpPanel = aT.Find("MakeMatchPanels").gameObject;
            mIndicatorGobj = aT.Find("Indicator").gameObject;
            mTutPanel = aT.Find("TutorialPanels").gameObject;
            mPowTutPanel = aT.Find("PowTutPanels").gameObject;
            mHelpAnimPanel =  aT.Find("Panel_HelpBG").gameObject;
            // These may be absent at load. TutorialEventHandler searches for them again when their
            // events arrive.
            mTridentPower = GameObject.Find("SpritePowerTridentBase");
            mShufflePower = GameObject.Find("SpritePowerShuffleBase");

            mSpriteRendererIndicator = mIndicatorGobj.GetComponent<SpriteRenderer>();

            // The glow is expected as the indicator's first child.
            GameObjGlow = mIndicatorGobj.transform.GetChild(0).gameObject;
            mGlowSpriteRendererIndicator = GameObjGlow.GetComponent<SpriteRenderer>();

            mTutorialScenes[TutorialScene.Game] = true;
            // Each recognised scene resets this, so the winning-condition tip can be shown once
            // per level.
            mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = false;
        }
        else if (pNext.name.Contains("HiddenObject"))
        {
            FindCanvas();
            Transform aT = mCanvas.transform.Find("TutorialUIElements");
            mIndicatorGobj = aT.Find("Indicator").gameObject;
            // Here the tutorial panel is found by position, as TutorialUIElements' first child, so
            // reordering those children changes which object is used.
            GameObject aHOG = aT.transform.GetChild(0).gameObject;
            mTutPanel = aHOG;
            // HOGObjectTutorial reads this banner's position for its second tip.
            mHOGObject = GameObject.Find("SceneObjBanner");

            mSpriteRendererIndicator = mIndicatorGobj.GetComponent<SpriteRenderer>();
            GameObjGlow = mIndicatorGobj.transform.GetChild(0).gameObject;
            mGlowSpriteRendererIndicator = GameObjGlow.GetComponent<SpriteRenderer>();

            mTutorialScenes[TutorialScene.HOG] = true;
            mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = false;
        }
        else if (pNext.name == "MiniGames")
        {
            FindCanvas();
            mHelpWinningCondPanel = GameObject.Find("WinningCondHelpPanel");
            Transform aT = mCanvas.transform.Find("TutorialUIElements");
            // Also found by child order: child 1 is the tutorial panel and child 0 is the help
            // panel.
            GameObject aMiniGame = aT.transform.GetChild(1).gameObject;
            mTutPanel = aMiniGame;
            GameObject aHelpPanel = aT.transform.GetChild(0).gameObject;
            mHelpAnimPanel = aHelpPanel;

            // Other scenes leave this reference as it was. After the MiniGames scene unloads,
            // Unity's overloaded null comparison makes the destroyed component test equal to null,
            // so the check in EnqueueEvent skips it.
            mMiniGameHelp = aT.GetComponent<MiniGameHelp>();

            mTutorialScenes[TutorialScene.MiniGames] = true;
            mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = false;
        }
    }

    /// <summary>
    /// Every event type goes to the same EnqueueEvent callback, which switches on mEventType.
    /// </summary>
    private void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("RuneAnimInFinished", EnqueueEvent);
        GameEventManagerIc.AddHandler("MatchMadeOnSwipe", EnqueueEvent);
        GameEventManagerIc.AddHandler("TridentFilled", EnqueueEvent);
        GameEventManagerIc.AddHandler("ShuffleFilled", EnqueueEvent);
        GameEventManagerIc.AddHandler("MatchFailedOnSwap", EnqueueEvent);
        GameEventManagerIc.AddHandler("ShowHOGTutorials", EnqueueEvent);
        GameEventManagerIc.AddHandler("ShowMiniGameHelpIfRequired", EnqueueEvent);
    }

    /// <summary>
    /// Removes the same seven event names with the same callback registered in AddEventHandlers.
    /// </summary>
    private void RemoveEventHandler()
    {
        GameEventManagerIc.RemoveHandler("RuneAnimInFinished", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("MatchMadeOnSwipe", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("TridentFilled", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("ShuffleFilled", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("MatchFailedOnSwap", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("ShowHOGTutorials", EnqueueEvent);
        GameEventManagerIc.RemoveHandler("ShowMiniGameHelpIfRequired", EnqueueEvent);
    }

    /// <summary>
    /// Decides per event type whether to act immediately or defer.
    /// </summary>
    void EnqueueEvent(GameEventIc pEvent)
    {
        switch (pEvent.mEventType)
        {
            // The start-help animation panel opens as soon as the runes finish their intro
            // animation, unless the start help is already finished or all help is skipped. This
            // path does not depend on mTutPanelShowing.
            case "RuneAnimInFinished":
            {
                if (!mPlayStats.mPlrSaveData.mStartHelpFinished && !mPlayStats.mPlrSaveData.mHelpIsSkipped)
                    mHelpAnimPanel.SetActive(true);
            }
            break;

            case "ShowMiniGameHelpIfRequired":
            {
                // The event data must be a string; any other type throws InvalidCastException at
                // the cast.
                if(mMiniGameHelp != null)
                    mMiniGameHelp.ShowHelp((string)pEvent.mEventData);
            }
            break;
            default:
            {
                // Stores a fresh GameEventIc built from the type and data, not the object the
                // manager passed in.
                GameEventIc anEvent = new GameEventIc(pEvent.mEventType, pEvent.mEventData);
                mEventsToProcess.Add(anEvent);
            }
            break;
        }
    }

    void ProcessEvents()
    {
        // Queued events are handled oldest first until one of them shows a tip. Events after it
        // stay queued for later calls. Events are still removed while help is skipped, so the
        // queue keeps draining.
        while (mEventsToProcess.Count > 0 && !mTutPanelShowing)
        {
            if (!mPlayStats.mPlrSaveData.mHelpIsSkipped)
                TutorialEventHandler(mEventsToProcess[0]);
            mEventsToProcess.RemoveAt(0);
        }
    }

    /// <summary>
    /// Called only from ProcessEvents, one queued event at a time. A tip that appears sets
    /// mTutPanelShowing, which stops ProcessEvents from handing over the next event.
    /// </summary>
    void TutorialEventHandler(GameEventIc pEvent)
    {
        switch (pEvent.mEventType)
        {
            // The player's first match closes the make-a-match panel and records that it happened.
            // It shows no tip, so the queue keeps draining.
            case "MatchMadeOnSwipe":
                {
                    if (!mPlayStats.mPlrSaveData.mFirstMatchMade && mInGameHelpPanel != null)
                    {
                        mInGameHelpPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                        mPlayStats.mPlrSaveData.mFirstMatchMade = true;
                        SaveGameManager.SetSaveData(mPlayStats.mPlrSaveData);
                        SaveGameManager.Save();
                    }
                }
                break;
            case "MatchFailedOnSwap":
                {
                    // Shown at most once: the flag is set when the tip appears, and the save
                    // happens when the tip is hidden.
                    if (mInGameHelpPanel != null && !mPlayStats.mPlrSaveData.mMatchFailHelpCheck && !mPlayStats.mPlrSaveData.mHelpIsSkipped)
                    {
                        TutorialInGamePanel aTutScript = mInGameHelpPanel.GetComponent<TutorialInGamePanel>();
                        aTutScript.Setup("TUT_InvalidMove", "TUT_InvalidMoveInfo");
                        aTutScript.Fade(true, 0.3f, 0f);
                        mPlayStats.mPlrSaveData.mMatchFailHelpCheck = true;
                        mTutPanelShowing = true;
                        // Restarts the full display time for this tip.
                        mDelayTimer = mDelayTime;
                    }
                }
                break;
            case "TridentFilled":
                {
                    // The power object may not exist when the scene loads, so it is searched for
                    // again when its event arrives.
                    if (mTridentPower == null)
                        mTridentPower = GameObject.Find("SpritePowerTridentBase");

                    if (mTridentPower != null && !mPlayStats.mPlrSaveData.mTridentHelpCheck && !mPlayStats.mPlrSaveData.mHelpIsSkipped)
                    {
                        // Puts the power-up panel to the left of the power sprite. The position is
                        // passed on as a screen point, because no camera is given.
                        SetUIObjectPosition(mTridentPower.transform.position, mPowTutPanel, TutorialScript.PositionMode.Left, null);
                        TutorialInGamePanel aTutScript = mPowTutPanel.GetComponent<TutorialInGamePanel>();
                        aTutScript.Setup("TUT_Trident", "TUT_TridentInfo");
                        // The panel fades in after 0.5 seconds, while the circle indicator shrinks
                        // onto the power over 0.3 seconds.
                        aTutScript.Fade(true, 0.3f, 0.5f);
                        // The circle ends at 0.5 × 0.5 = 0.25 scale.
                        SetupIndicatorGameObject(mTridentPower.transform.position, 0.3f, IndicatorType.Circle, 0.5f);
                        mTutPanelShowing = true;
                        mPlayStats.mPlrSaveData.mTridentHelpCheck = true;
                        mDelayTimer = mDelayTime;
                    }
                }
                break;
            case "ShuffleFilled":
                {
                    // Found again on demand, the same way as the trident above.
                    if (mShufflePower == null)
                        mShufflePower = GameObject.Find("SpritePowerShuffleBase");

                    if (mShufflePower != null && !mPlayStats.mPlrSaveData.mShuffleHelpCheck && !mPlayStats.mPlrSaveData.mHelpIsSkipped)
                    {
                        SetUIObjectPosition(mShufflePower.transform.position, mPowTutPanel, TutorialScript.PositionMode.Left, null);
                        TutorialInGamePanel aTutScript = mPowTutPanel.GetComponent<TutorialInGamePanel>();
                        aTutScript.Setup("TUT_Shuffle", "TUT_ShuffleInfo");
                        aTutScript.Fade(true, 0.3f, 0.5f);
                        SetupIndicatorGameObject(mShufflePower.transform.position, 0.3f, IndicatorType.Circle, 0.5f);
                        mTutPanelShowing = true;
                        mPlayStats.mPlrSaveData.mShuffleHelpCheck = true;
                        mDelayTimer = mDelayTime;
                    }
                }
                break;
            case "ShowHOGTutorials":
                {
                    // `return` here just ends the handler, the same as the break below.
                    if (mPlayStats.mPlrSaveData.mHelpIsSkipped)
                        return;

                    // The event data must be an object array holding the HOG list object first and
                    // the hint-button object second.
                    object[] aData = (object[])pEvent.mEventData;
                    // The coroutine yields at its first wait, so mTutPanelShowing is still false
                    // when this returns, and ProcessEvents keeps draining the queue.
                    StartCoroutine(HOGObjectTutorial((GameObject)aData[0], (GameObject)aData[1]));
                }
                break;
        }

    }

    /// <summary>
    /// Runs up to three HOG tips in a fixed order: the list, the object banner and the hint button.
    /// Each tip's saved flag is set before it is shown, and each step waits for RemoveTutPanel to
    /// finish before going on.
    /// </summary>
    IEnumerator HOGObjectTutorial(GameObject pHOGListObj, GameObject pHOGObj)
    {
        RectTransform aRectT = pHOGListObj.GetComponent<RectTransform>();
        // Treats the list item's anchored position as a local point of its own transform and
        // converts it to world space.
        Vector3 aPos = pHOGListObj.transform.TransformPoint(aRectT.anchoredPosition);
        Vector3 aHOGListWorldPos = new Vector3(aPos.x, aPos.y, aPos.z);
        // Target positions are captured before the wait below, so the tips point where these
        // objects were when the event arrived.
        Vector3 aHOGObjPos = mHOGObject.transform.position;
        RectTransform aHintRectTform = pHOGObj.GetComponent<RectTransform>();
        Vector3 aHintButtonWorldPos = aHintRectTform.TransformPoint(aHintRectTform.pivot);
        Vector3 aHintBtnPosVec2 = new Vector3(aHintButtonWorldPos.x, aHintButtonWorldPos.y, aHintButtonWorldPos.z);
        Camera aCam = Camera.main;

        //
        // Wait for other tuts to finish
        //
        yield return new WaitWhile(() => { return mTutPanelShowing == true; });

        //
        // HOG list tutorial
        //
        if (!mPlayStats.mPlrSaveData.mHelpIsSkipped && !mPlayStats.mPlrSaveData.mHOGHelpCheck[0])
        {
            mPlayStats.mPlrSaveData.mHOGHelpCheck[0] = true;
            // A down arrow at scale 2 (final scale 1), pushed up by one full sprite height (shift
            // 2 ÷ 2), so it sits above the list. The returned point then anchors the panel above
            // the arrow.
            Vector3 aIndicatorPos = SetupIndicatorGameObject2(aHOGListWorldPos, 0.3f, IndicatorType.DownArrow, 2f, 2);
            SetUIObjectPosition2(aIndicatorPos, mTutPanel, TutorialScript.PositionMode.Top, aCam);
            TutorialInGamePanel aScript = mTutPanel.GetComponent<TutorialInGamePanel>();
            aScript.Setup("TUT_HOGList", "TUT_HOGListInfo");
            aScript.Fade(true, 0.3f, 0f);
            mTutPanelShowing = true;
            mDelayTimer = mDelayTime;
            // Blocks this sequence until the tip is dismissed. The extra second afterwards
            // separates this tip from the next one.
            yield return StartCoroutine(RemoveTutPanel());
            yield return new WaitForSeconds(1f);
        }

        //
        // HOG object tutorial
        //
        if (!mPlayStats.mPlrSaveData.mHelpIsSkipped && !mPlayStats.mPlrSaveData.mHOGHelpCheck[1])
        {
            mPlayStats.mPlrSaveData.mHOGHelpCheck[1] = true;
            // A right arrow pushed left of the banner. The panel then goes further left.
            Vector3 aIndicatorPos = SetupIndicatorGameObject2(aHOGObjPos, 0.3f, IndicatorType.RightArrow, 2f, 2f);
            SetUIObjectPosition2(aIndicatorPos, mTutPanel, TutorialScript.PositionMode.Left, aCam);
            TutorialInGamePanel aScript = mTutPanel.GetComponent<TutorialInGamePanel>();
            aScript.Setup("TUT_HOGObject", "TUT_HOGObjectInfo");
            aScript.Fade(true, 0.3f, 0f);
            mTutPanelShowing = true;
            mDelayTimer = mDelayTime;
            yield return StartCoroutine(RemoveTutPanel());
        }

        //
        // HOG hint tutorial
        //
        if (!mPlayStats.mPlrSaveData.mHelpIsSkipped && !mPlayStats.mPlrSaveData.mHOGHelpCheck[2])
        {
            mPlayStats.mPlrSaveData.mHOGHelpCheck[2] = true;
            UIHintButton aBtn = pHOGObj.GetComponent<UIHintButton>();
            // Can wait without limit until the hint button reports it is filled. A scene change
            // ends the wait through StopAllCoroutines.
            yield return new WaitUntil(() => { return aBtn.mHintIsFilled == true; });
            // The same 48-unit leftward offset is used once for the arrow and once more for the
            // panel, so the panel sits 48 units left of the arrow's final point.
            Vector3 aIndicatorPos = aHintBtnPosVec2 - new Vector3(48f, 0f, 0f);
            aIndicatorPos = SetupIndicatorGameObject2(aIndicatorPos, 0.3f, IndicatorType.UpArrow, 2f, 2f) ;
            Vector3 aUIPos = aIndicatorPos - new Vector3(48f, 0f, 0f);
            SetUIObjectPosition2(aUIPos, mTutPanel, TutorialScript.PositionMode.Bottom, aCam);
            TutorialInGamePanel aScript = mTutPanel.GetComponent<TutorialInGamePanel>();
            aScript.Setup("TUT_HOGHint", "TUT_HOGHintInfo");
            aScript.Fade(true, 0.3f, 0f);
            mTutPanelShowing = true;
            mDelayTimer = mDelayTime;
            yield return StartCoroutine(RemoveTutPanel());
        }
    }

    /// <summary>
    /// The HOG version of the tip timeout. It runs the indicator animation itself and yields about
    /// one frame per pass until mTutPanelShowing turns false.
    /// </summary>
    IEnumerator RemoveTutPanel()
    {
        while (mTutPanelShowing)
        {
            AnimateIndicator();
            mDelayTimer -= Time.deltaTime;
            bool aRemoveTip = false;
            // The tip closes at once if the HOG play state is no longer Playing.
            if (HOGPlayHandler.GetPlayState() != HOGPlayHandler.State.Playing)
                aRemoveTip = true;

            // With mDelayTime of 6, a click can dismiss the tip only after the first 2 seconds;
            // otherwise it closes when the timer reaches zero, after 6 seconds.
            if (mDelayTimer < 4f || aRemoveTip)
            {
                // GetButtonDown is true only in the frame the button goes down, so a press is
                // noticed only if it falls on a frame when this loop checks.
                if (mDelayTimer <= 0 || Input.GetButtonDown("Fire1") || aRemoveTip)
                {
                    HideGameplayIndicator(0.1f);
                    mTutPanel.GetComponent<TutorialInGamePanel>().Fade(false, 0.1f, 0f);
                    mTutPanelShowing = false;
                    SaveGameManager.SetSaveData(mPlayStats.mPlrSaveData);
                    SaveGameManager.Save();
                    // Resets to 4, but every HOG show path sets mDelayTimer to mDelayTime again
                    // before it next counts.
                    mDelayTimer = 4f;
                }
            }

            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    /// <summary>
    /// Called by FinishStartHelp once the start help is closed. It shows the make-a-match panel,
    /// unless the first match was already made or help is skipped.
    /// </summary>
    public void StartShowingMakeMatchTut()
    {
        if (mInGameHelpPanel != null && !mPlayStats.mPlrSaveData.mFirstMatchMade && !mPlayStats.mPlrSaveData.mHelpIsSkipped)
        {

            TutorialInGamePanel aScript = mInGameHelpPanel.GetComponent<TutorialInGamePanel>();
            aScript.Setup("TUT_MakeAMatch", "TUT_MakeAMatchInfo");
            aScript.Fade(true, 0.3f, 0.5f);
            // Hint a random match

            SquareInfo[] aMatch = RuneSwapAndMatch.FindMatchForPlayer();
            // FindMatchForPlayer returns null when no match can be hinted. The code then touches
            // neither the match hint nor the panel position.
            if (aMatch != null)
            {
                // Restarts the swap timer, so the gameplay loop's one-second gap is measured from
                // this moment.
                RuneSwapAndMatch.ResetTimeSinceLastSwapMatch();

                // Hints the move between the first two squares of the match it found.
                HintMatch.ShowMatch(aMatch[0], aMatch[1], 0.2f);

                Vector3 aRunePos = aMatch[0].mSquare.gameObject.transform.position;
                // Puts the panel to the right of the first square of the hinted match.
                SetUIObjectPosition(aRunePos, mInGameHelpPanel, TutorialScript.PositionMode.Right, null);

                mTutPanelShowing = true;
            }

            mDelayTimer = mDelayTime;
        }
    }

    /// <summary>
    /// Places a UI panel beside a point that ScreenPointToLocalPointInRectangle treats as a screen
    /// position, since both branches pass a null camera. The gap is 96 units plus half the panel's
    /// size. Example with Right and a panel width of 200: a point at x = 500 gives 500 + 96 + 100 =
    /// 696.
    /// </summary>
    public void SetUIObjectPosition(Vector3 pWorldPos, GameObject pUIObj, PositionMode pPosMode, Camera pCam)
    {
        // get local-bounds
        RectTransform aRectT = pUIObj.GetComponent<RectTransform>();
        // The panel's rectangle in canvas pixels. Only its width or height is used, to keep the
        // panel's edge clear of the target.
        Rect aRect = RectTransformUtility.PixelAdjustRect(aRectT, mCanvas);
        Vector3 aWorldPos = pWorldPos;

        Vector2 aShiftedPos = Vector2.zero;
        if (pPosMode == PositionMode.Right)
            aShiftedPos = new Vector2(aWorldPos.x + (96f + (aRect.width / 2f)), aWorldPos.y);
        else if (pPosMode == PositionMode.Left)
            aShiftedPos = new Vector2(aWorldPos.x - (96f + (aRect.width / 2f)), aWorldPos.y);
        else if (pPosMode == PositionMode.Top)
            aShiftedPos = new Vector2(aWorldPos.x, aWorldPos.y + (96f + (aRect.height / 2f)));
        else if (pPosMode == PositionMode.Bottom)
            aShiftedPos = new Vector2(aWorldPos.x, aWorldPos.y - (96f + (aRect.height / 2f)));

        // Converts into the parent's local space, because anchoredPosition is relative to the
        // parent's rectangle.
        RectTransform aParentRect = pUIObj.transform.parent.gameObject.GetComponent<RectTransform>();

        if (pCam == null)
        {
            Vector2 aOut = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aParentRect, aShiftedPos, null, out aOut);
            aRectT.anchoredPosition = aOut;
        }
        else
        {
            Vector2 aOut = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aParentRect, aShiftedPos, null, out aOut);
            aRectT.anchoredPosition = aOut;
        }

    }

    /// <summary>
    /// Works like SetUIObjectPosition but with an offset that depends on the camera's aspect ratio
    /// instead of a fixed 96. When a camera is given, the point is first projected from world space
    /// to screen space.
    /// </summary>
    public void SetUIObjectPosition2(Vector3 pWorldPos, GameObject pUIObj, PositionMode pPosMode, Camera pCam)
    {
        RectTransform aParentRect = pUIObj.transform.parent.gameObject.GetComponent<RectTransform>();
        RectTransform aRectT = pUIObj.GetComponent<RectTransform>();
        // get local-bounds
        Rect aRect = RectTransformUtility.PixelAdjustRect(aRectT, mCanvas);
        Vector3 aOffset = new Vector3(0f, 0f, 0f);
        if (pCam != null)
        {
            // Wide screens get a larger gap. At an aspect of 16:9 ≈ 1.78, the offset is 32 × 1.78
            // ≈ 57 units; at 1.5 or below, or without a camera, it is zero.
            if (pCam.aspect > 1.5f)
                aOffset = (Vector3.one * 32f) * pCam.aspect;
        }

        Vector3 aWorldPos = pWorldPos; 
        Vector2 aShiftedPos = Vector2.zero;
        if (pPosMode == PositionMode.Right)
            aShiftedPos = new Vector2(aWorldPos.x + aOffset.x + (aRect.width / 2f), aWorldPos.y);
        else if (pPosMode == PositionMode.Left)
            aShiftedPos = new Vector2(aWorldPos.x - aOffset.x - (aRect.width / 2f), aWorldPos.y);
        else if (pPosMode == PositionMode.Top)
            aShiftedPos = new Vector2(aWorldPos.x, aWorldPos.y + aOffset.y + (aRect.height / 2f));
        else if (pPosMode == PositionMode.Bottom)
            aShiftedPos = new Vector2(aWorldPos.x, aWorldPos.y - aOffset.y - (aRect.height / 2f));

        if (pCam == null)
        {
            Vector2 aOut = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aParentRect, aShiftedPos, null, out aOut);
            aRectT.anchoredPosition = aOut;
        }
        else
        {
            // Projects the shifted world point to screen space and converts it with the same
            // camera, for a camera-rendered canvas.
            Vector3 aScreenPos = pCam.WorldToScreenPoint(aShiftedPos);
            Vector2 aOut = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(aParentRect, aScreenPos, pCam, out aOut);
            aRectT.anchoredPosition = aOut;
        }
    }

    /// <summary>
    /// Finds the first rune on the grid whose modifier or rune ID has not been explained yet, and
    /// shows that one tip. Rows (first dimension) are scanned in the outer loop and columns in the
    /// inner loop.
    /// </summary>
    bool ShowRuneHelp()
    {
        if (PlayHandler.GetPlayState() != PlayHandler.PlayState.GamePlay || !mPlayStats.mPlrSaveData.mStartHelpFinished)
            return false;

        if (mPlayStats.mPlrSaveData.mHelpIsSkipped)
            return false;

        // The checker values come from the save data. The code writes them back at the end, so one
        // tip is marked as seen for each tip shown.
        Rune[,] aRuneGrid = RuneSpawner.GetRuneGrid();
        uint aRuneModifiersHelpChecker = mPlayStats.mPlrSaveData.mRuneModifiersHelp;
        List<bool> aRunesHelpChecker = mPlayStats.mPlrSaveData.mRuneHelp;
        int aCurrentLvl = GameManagerIc.GetCurrentLevel();
        TutorialInGamePanel aTutScript = mTutPanel.GetComponent<TutorialInGamePanel>();
        Rune aInterestRune = null;
        for (int j = 0; j < aRuneGrid.GetLength(0); j++)
        {
            for (int i = 0; i < aRuneGrid.GetLength(1); i++)
            {
                // Empty grid cells are skipped. aInterestRune therefore always holds the last rune
                // actually checked, which is the tip's rune when one is shown.
                if (aRuneGrid[j, i] == null)
                    continue;

                aInterestRune = aRuneGrid[j, i];
                Rune.RuneData aRuneData = aInterestRune.mRuneData;

                // Tests whether the bomb bit is still clear in the seen mask and set on this rune.
                // Example: if the mask already has BOMB and a rune carries both BOMB and COLUMN
                // flags, this test fails and the column test below shows its tip.
                if ((aRuneModifiersHelpChecker & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_BOMB) != (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_BOMB &&
                    (aRuneData.mFlags & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_BOMB) == (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_BOMB)
                {
                    aTutScript.Setup("TUT_RuneBomb", "TUT_RuneBombInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    // Marks the bit in the local mask. It reaches the save data at the end of the
                    // method.
                    aRuneModifiersHelpChecker |= (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_BOMB;
                    // Leaves the inner loop only; the mTutPanelShowing check below then leaves the
                    // outer loop.
                    break;
                }

                if ((aRuneModifiersHelpChecker & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_COLUMN) != (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_COLUMN &&
                    (aRuneData.mFlags & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_COLUMN) == (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_COLUMN)
                {
                    aTutScript.Setup("TUT_ClearColumn", "TUT_ClearColumnInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRuneModifiersHelpChecker |= (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_COLUMN;
                    break;
                }

                if ((aRuneModifiersHelpChecker & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_ROW) != (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_ROW &&
                    (aRuneData.mFlags & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_ROW) == (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_ROW)
                {
                    aTutScript.Setup("TUT_ClearRow", "TUT_ClearRowInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRuneModifiersHelpChecker |= (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_ROW;
                    break;
                }

                if ((aRuneModifiersHelpChecker & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_VERTICAL_FOUR) != (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_VERTICAL_FOUR &&
                    (aRuneData.mFlags & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_VERTICAL_FOUR) == (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_VERTICAL_FOUR)
                {
                    aTutScript.Setup("TUT_Vertical_Match", "TUT_Vertical_MatchInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRuneModifiersHelpChecker |= (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_VERTICAL_FOUR;
                    break;
                }

                if ((aRuneModifiersHelpChecker & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR) != (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR &&
                    (aRuneData.mFlags & (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR) == (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR)
                {
                    aTutScript.Setup("TUT_HorizontalMatch", "TUT_HorizontalMatchInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRuneModifiersHelpChecker |= (uint)Rune.RuneModifiers.RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR;
                    break;
                }

                // Rune IDs index the seen list directly, so the list must have at least 11
                // entries, or indexes 10 and below throw ArgumentOutOfRangeException.
                if (!aRunesHelpChecker[3] && aRuneData.mRuneID == 3)
                {
                    aTutScript.Setup("TUT_Bomb", "TUT_BombInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[3] = true;
                    break;
                }

                if (!aRunesHelpChecker[4] && aRuneData.mRuneID == 4)
                {
                    aTutScript.Setup("TUT_BigBomb", "TUT_BombInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[4] = true;
                    break;
                }

                if (!aRunesHelpChecker[7] && aRuneData.mRuneID == 7) // LIFE
                {
                    aTutScript.Setup("TUT_LifeRune", "TUT_LifeRuneInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[7] = true;
                    break;
                }

                if (!aRunesHelpChecker[8] && aRuneData.mRuneID == 8) // DARK
                {
                    aTutScript.Setup("TUT_DarkRune", "TUT_DarkRuneInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[8] = true;
                    break;
                }

                if (!aRunesHelpChecker[6] && aRuneData.mRuneID == 6) // HEAVYWATER
                {
                    aTutScript.Setup("TUT_HeavyWater", "TUT_HeavyWaterInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[6] = true;
                    break;
                }

                if (!aRunesHelpChecker[1] && aRuneData.mRuneID == 1) // RAINBOW
                {
                    aTutScript.Setup("TUT_RainbowRune", "TUT_RainbowRuneInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[1] = true;
                    break;
                }

                if (!aRunesHelpChecker[2] && aRuneData.mRuneID == 2) // DESTRUCTOR
                {
                    aTutScript.Setup("TUT_DestructorRune", "TUT_DestructorRuneInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[2] = true;
                    break;
                }

                if (!aRunesHelpChecker[10] && aRuneData.mRuneID == 10) // DOUBLER
                {
                    aTutScript.Setup("TUT_DoublerRune", "TUT_DoublerRuneInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    mTutPanelShowing = true;
                    aRunesHelpChecker[10] = true;
                    break;
                }
            }

            // Runs after the inner loop for each row. When a tip was picked, it places the circle
            // indicator and the panel on that rune and stops the scan.
            if (mTutPanelShowing)
            {
                Vector3 aRunePos = aInterestRune.gameObject.transform.position;
                SetupHelpPositionsForSpecialRunes(aRunePos, 0.2f);
                mDelayTimer = mDelayTime;
                break;
            }
        }

        // Stores the checker list and mask back into the save data. The disk save happens later,
        // when the tip is hidden.
        mPlayStats.mPlrSaveData.mRuneHelp = aRunesHelpChecker;
        mPlayStats.mPlrSaveData.mRuneModifiersHelp = aRuneModifiersHelpChecker;

        return mTutPanelShowing;
    }

    /// <summary>
    /// Finds the first square, scanned row by row, whose special type has not been explained yet,
    /// and shows that single tip. The else-if order decides which tip a square gets when more than
    /// one is possible.
    /// </summary>
    bool ShowTileTuts()
    {
        if (PlayHandler.GetPlayState() != PlayHandler.PlayState.GamePlay || !mPlayStats.mPlrSaveData.mStartHelpFinished)
            return false;

        if (mPlayStats.mPlrSaveData.mHelpIsSkipped)
            return false;

        Square[,] aSquareGrid = BoardManager.GetBoardGrid();
        // Works on a copy of the saved step flags and copies them back at the end. The saved list
        // must have at least 11 entries for indexes 0 to 10.
        bool[] aTutorialHelpChecker = new bool[mPlayStats.mPlrSaveData.mTutorialSteps.Count];
        for (int c = 0; c < aTutorialHelpChecker.Length; c++)
        {
            aTutorialHelpChecker[c] = mPlayStats.mPlrSaveData.mTutorialSteps[c];
        }
        TutorialInGamePanel aTutScript = mTutPanel.GetComponent<TutorialInGamePanel>();
        Square aInterestSquare = null;
        for (int j = 0; j < aSquareGrid.GetLength(0); j++)
        {
            for (int i = 0; i < aSquareGrid.GetLength(1); i++)
            {
                // Unlike the rune grid, squares are not checked for null, so every cell of the
                // board grid must hold a square.
                if (!aTutorialHelpChecker[0] && aSquareGrid[j, i].mType == SquareType.COVERED_TWICE)
                {
                    aTutScript.Setup("TUT_DoublyCoveredTile", "TUT_DoublyCoveredTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[0] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[1] && aSquareGrid[j, i].mType == SquareType.OBSTRUCTED)
                {
                    aTutScript.Setup("TUT_ObstructedTile", "TUT_ObstructedTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[1] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[2] && aSquareGrid[j, i].mType == SquareType.STICKY)
                {
                    aTutScript.Setup("TUT_ChainedTile", "TUT_ChainedTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[2] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[3] && aSquareGrid[j, i].mType == SquareType.STICKY_TWICE)
                {
                    aTutScript.Setup("TUT_DoublyChainedTile", "TUT_DoublyChainedTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[3] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[4] && aSquareGrid[j, i].mType == SquareType.OBSTRUCTED_TWICE)
                {
                    aTutScript.Setup("TUT_DoubleObstructedTile", "TUT_DoubleObstructedTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[4] = true;
                    break;

                }
                else if (!aTutorialHelpChecker[5] && aSquareGrid[j, i].mType == SquareType.STAR_ESSENCE)
                {
                    aTutScript.Setup("TUT_StarEssence", "TUT_StarEssenceInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[5] = true;
                    break;

                }
                else if (!aTutorialHelpChecker[6] && aSquareGrid[j, i].mType == SquareType.STAR_ESSENCE_COVERED)
                {
                    aTutScript.Setup("TUT_StarEssenceCovered", "TUT_StarEssenceCoveredInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[6] = true;
                    break;

                }
                else if (!aTutorialHelpChecker[7] && aSquareGrid[j, i].mType == SquareType.INVISIBLE)
                {
                    aTutScript.Setup("TUT_CloudyTile", "TUT_CloudyTileInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[7] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[8] && aSquareGrid[j, i].mType == SquareType.LOCK_HOLY_WATER)
                {
                    aTutScript.Setup("TUT_HolyWaterLock", "TUT_HolyWaterLockInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[8] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[9] && aSquareGrid[j, i].mType == SquareType.LOCK_RUNE_NORMAL)
                {
                    aTutScript.Setup("TUT_RuneLock", "TUT_RuneLockInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[9] = true;
                    break;
                }
                else if (!aTutorialHelpChecker[10] && 
                    (aSquareGrid[j, i].mType == SquareType.ACHILLES_HEEL_UP ||
                    aSquareGrid[j, i].mType == SquareType.ACHILLES_HEEL_BOT ||
                    aSquareGrid[j, i].mType == SquareType.ACHILLES_HEEL_LEFT || 
                    aSquareGrid[j, i].mType == SquareType.ACHILLES_HEEL_RIGHT)
                    )
                {
                    aTutScript.Setup("TUT_AchillesHeel", "TUT_AchillesHeelInfo");
                    aTutScript.Fade(true, 0.3f, 0.5f);
                    aInterestSquare = aSquareGrid[j, i];
                    mTutPanelShowing = true;
                    aTutorialHelpChecker[10] = true;
                    break;
                }


            }

            // Places the indicator and panel on the chosen square, then leaves the row loop.
            if (mTutPanelShowing)
            {
                Vector3 aRunePos = aInterestSquare.gameObject.transform.position;
                SetupHelpPositionsForSpecialRunes(aRunePos, 0.2f);
                mDelayTimer = mDelayTime;
                break;
            }
        }

        // Writes every flag back, so the one just set in the copy becomes part of the save data.
        for (int ind = 0; ind < aTutorialHelpChecker.Length; ind++)
        {
            mPlayStats.mPlrSaveData.mTutorialSteps[ind] = aTutorialHelpChecker[ind];
        }

        return mTutPanelShowing;
    }

    /// <summary>
    /// Shows the level's winning-condition panel at most once per level. Each condition's counter
    /// limits its tip to two levels in total.
    /// </summary>
    void ShowWinningHelp()
    {
        if (PlayHandler.GetPlayState() != PlayHandler.PlayState.GamePlay || mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel || !mPlayStats.mPlrSaveData.mStartHelpFinished)
            return;

        if (mPlayStats.mPlrSaveData.mHelpIsSkipped)
            return;

        // A counter still below 2 selects its branch, and the tip shows only if the level's
        // winning condition matches that branch.
        if (mPlayStats.mPlrSaveData.mWinningCondFlipSquaresCount < 2)
        {
            LevelData aLevelData = PlayHandler.GetLevelData();
            if (aLevelData.mWinningCond == GameWinningCondition.CLEAR_ALL_TILES)
            {
                TutorialInGamePanel aScript = mHelpWinningCondPanel.GetComponent<TutorialInGamePanel>();
                aScript.Fade(true, 0.3f, 0f);
                aScript.Setup("TUT_ClearAllTiles", "TUT_ClearAllTilesInfo");
                // The counter goes up each time the tip is shown: 0 → 1 on the first level and 1 →
                // 2 on the second, after which this branch is no longer taken.
                mPlayStats.mPlrSaveData.mWinningCondFlipSquaresCount++;
                mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = true;
            }

        }
        else if (mPlayStats.mPlrSaveData.mWinningCondMatchRunesCount < 2)
        {
            LevelData aLevelData = PlayHandler.GetLevelData(); 
            if (aLevelData.mWinningCond == GameWinningCondition.MATCH_RUNES)
            {
                TutorialInGamePanel aScript = mHelpWinningCondPanel.GetComponent<TutorialInGamePanel>();
                aScript.Fade(true, 0.3f, 0f);
                aScript.Setup("TUT_MatchRunes", "TUT_MatchRunesInfo");
                mPlayStats.mPlrSaveData.mWinningCondMatchRunesCount++;
                mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = true;
            }
        }
        else if (mPlayStats.mPlrSaveData.mWinningCondDropRunesCount < 2)
        {
            LevelData aLevelData = PlayHandler.GetLevelData();
            if (aLevelData.mWinningCond == GameWinningCondition.MAKE_RUNE_FALL)
            {
                TutorialInGamePanel aScript = mHelpWinningCondPanel.GetComponent<TutorialInGamePanel>();
                aScript.Fade(true, 0.3f, 0f);
                aScript.Setup("TUT_DropToBottom", "TUT_DropToBottomInfo");
                mPlayStats.mPlrSaveData.mWinningCondDropRunesCount++;
                mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel = true;
            }
        }
       
        // Because of the early return, this flag being true here means a tip was just shown in
        // this call, so the showing state and the timer start now.
        if (mPlayStats.mPlrSaveData.mPlayerStats.mWinningHelpShownThisLevel)
        { 
            mTutPanelShowing = true;
            mDelayTimer = mDelayTime;
        }
    }

    /// <summary>
    /// Pulses the indicator's scale and glow after the fade-in delay, and hides the indicator when
    /// its display timer runs out.
    /// </summary>
    void AnimateIndicator()
    {
        if (mShowingIndicator)
        {
            mShowingIndicatorTimer -= Time.deltaTime;
            if (mShowingIndicatorTimer <= 0)
            {
                HideGameplayIndicator(0.1f);
                return;
            }
            mFadeInIndicatorTimer -= Time.deltaTime;
            if (mFadeInIndicatorTimer <= 0)
            {
                mAngle += Time.deltaTime * Mathf.PI;
                // The scale swings ±0.03 around the final scale. Example: a base of 0.25 gives a
                // range of 0.22 to 0.28 over a 2-second cycle.
                float aScale = mLocalScale.x + (0.03f * Mathf.Cos(mAngle));
                mIndicatorGobj.transform.localScale = new Vector3(aScale, aScale, 1f);

                Color aGlowColor = mGlowSpriteRendererIndicator.color;
                // The glow alpha follows the same cosine, from 0.6 down to −0.4.
                float aAlpha = 0.1f + (0.5f * Mathf.Cos(mAngle));
                mGlowSpriteRendererIndicator.color = new Color(aGlowColor.r, aGlowColor.g, aGlowColor.b, aAlpha);
            }

        }
    }

    /// <summary>
    /// Puts a circle indicator on a rune or square and the tip panel to its right. It must run
    /// after SetupIndicatorGameObject, because it reads the mLocalScale that method sets.
    /// </summary>
    void SetupHelpPositionsForSpecialRunes(Vector3 pRunePos, float pTimer)
    {
        const float aScale = 0.5f;
        SetupIndicatorGameObject(pRunePos, pTimer, IndicatorType.Circle, aScale);
        // Pushes the panel right by one sixteenth of the indicator bounds' width times the final
        // scale of 0.25.
        Vector3 aShiftedRunePos = pRunePos + 
            new Vector3(((mSpriteRendererIndicator.bounds.size.x * mLocalScale.x) / 16f), 0f);
        SetUIObjectPosition(aShiftedRunePos, mTutPanel, TutorialScript.PositionMode.Right, null);
    }

    /// <summary>
    /// sets up the indicator at the given position and fades it in
    /// </summary>
    /// <param name="pWorldPos"></param>
    /// <param name="pTimer"></param>
    void SetupIndicatorGameObject(Vector3 pWorldPos, float pTimer, IndicatorType pType, float pScale)
    {
        Sprite aSprite = null;
        if (pType == IndicatorType.Circle)
            aSprite = CircleIndicator;
        else if (pType == IndicatorType.LeftArrow)
            aSprite = LeftArrow;
        else if (pType == IndicatorType.UpArrow)
            aSprite = UpArrow;
        else if (pType == IndicatorType.RightArrow)
            aSprite = RightArrow;
        else if (pType == IndicatorType.DownArrow)
            aSprite = DownArrow;
        //------rune indicator (top)
        mSpriteRendererIndicator.sprite = aSprite;
        mGlowSpriteRendererIndicator.sprite = aSprite;

        Vector3 aWorldPos = pWorldPos;
        // Arrows are pushed a quarter of their scaled size toward the side they point from. For
        // example, LeftArrow is moved right of the target so that it points back at it, while
        // Circle stays centred.
        if (pType == IndicatorType.LeftArrow)
        {
            aWorldPos += new Vector3((mSpriteRendererIndicator.bounds.size.x * pScale) /4f, 0);
        }
        else if (pType == IndicatorType.RightArrow)
        {
            aWorldPos -= new Vector3((mSpriteRendererIndicator.bounds.size.x * pScale) / 4f, 0);
        }
        else if (pType == IndicatorType.UpArrow)
        {
            aWorldPos -= new Vector3(0, (mSpriteRendererIndicator.bounds.size.y * pScale) / 4f);
        }
        else if (pType == IndicatorType.DownArrow)
        {
            aWorldPos += new Vector3(0, (mSpriteRendererIndicator.bounds.size.y * pScale )/ 4f);
        }
        mIndicatorGobj.transform.position = aWorldPos;
        // The indicator starts three times larger and shrinks to 0.5 × pScale while it fades in.
        // LeanTween performs both tweens over pTimer seconds.
        mIndicatorGobj.transform.localScale = new Vector3(3f, 3f, 1f);

        float aFinalScale = 0.5f * pScale;
        LeanTween.alpha(mIndicatorGobj, 1f, pTimer);
        LeanTween.scale(mIndicatorGobj, new Vector3(aFinalScale, aFinalScale, 1f), pTimer);
        LeanTween.alpha(GameObjGlow, 1f, pTimer);
        //------shared properties
        mShowingIndicator = true;
        // The indicator lasts as long as a tip: mDelayTime seconds, which is 6 by default.
        mShowingIndicatorTimer = mDelayTime;
        mFadeInIndicatorTimer = pTimer * 2;
        // Becomes the base scale for AnimateIndicator's pulse.
        mLocalScale = new Vector3(aFinalScale, aFinalScale, 1f);
        
    }

    /// <summary>
    /// sets up the indicator at the given position, fades it in and returns its final position
    /// </summary>
    /// <param name="pWorldPos"></param>
    /// <param name="pTimer"></param>
    Vector3 SetupIndicatorGameObject2(Vector3 pWorldPos, float pTimer, IndicatorType pType, float pScale, float pShift)
    {
        float aShiftValue = pShift;
        Sprite aSprite = null;
        if (pType == IndicatorType.Circle)
        {
            aSprite = CircleIndicator;
            // A circle is never shifted, so this value has no effect on the position.
            aShiftValue = 1f;
        }
        else if (pType == IndicatorType.LeftArrow)
            aSprite = LeftArrow;
        else if (pType == IndicatorType.UpArrow)
            aSprite = UpArrow;
        else if (pType == IndicatorType.RightArrow)
            aSprite = RightArrow;
        else if (pType == IndicatorType.DownArrow)
            aSprite = DownArrow;
        //------rune indicator (top)
        mSpriteRendererIndicator.sprite = aSprite;
        mGlowSpriteRendererIndicator.sprite = aSprite;

        Vector3 aWorldPos = pWorldPos;
        if (pType == IndicatorType.LeftArrow)
        {
            aWorldPos += new Vector3((mSpriteRendererIndicator.bounds.size.x * aShiftValue) / 2, 0);
        }
        else if (pType == IndicatorType.RightArrow)
        {
            aWorldPos -= new Vector3((mSpriteRendererIndicator.bounds.size.x * aShiftValue) / 2, 0);
        }
        else if (pType == IndicatorType.UpArrow)
        {
            aWorldPos -= new Vector3(0, (mSpriteRendererIndicator.bounds.size.y * aShiftValue) / 2 );
        }
        else if (pType == IndicatorType.DownArrow)
        {
            aWorldPos += new Vector3(0, (mSpriteRendererIndicator.bounds.size.y * aShiftValue) / 2);
        }
        mIndicatorGobj.transform.position = aWorldPos;
        mIndicatorGobj.transform.localScale = new Vector3(3f, 3f, 1f);

        float aFinalScale = 0.5f * pScale;
        LeanTween.alpha(mIndicatorGobj, 1f, pTimer);
        LeanTween.scale(mIndicatorGobj, new Vector3(aFinalScale, aFinalScale, 1f), pTimer);
        LeanTween.alpha(GameObjGlow, 1f, pTimer);
        //------shared properties
        mShowingIndicator = true;
        mShowingIndicatorTimer = mDelayTime;
        mFadeInIndicatorTimer = pTimer * 2;
        mLocalScale = new Vector3(aFinalScale, aFinalScale, 1f);
        // The shifted point, which HOGObjectTutorial uses to place the tip panel.
        return aWorldPos;
    }

    /// <summary>
    /// hides the indicator properly
    /// </summary>
    /// <param name="pTimer"></param>
    void HideGameplayIndicator(float pTimer)
    {
        //Only run the hide method on an active object, otherwise don't bother
        if (mShowingIndicator)
        {
            mShowingIndicator = false;
            mShowingIndicatorTimer = 0f;
            // Stops any fade-in or shrink still running, so it does not compete with the fade-out
            // that follows.
            LeanTween.cancel(mIndicatorGobj);
            LeanTween.cancel(GameObjGlow);

            LeanTween.alpha(mIndicatorGobj, 0f, pTimer); ;
            LeanTween.alpha(GameObjGlow, 0f, pTimer);
        }
    }
    #region EXTERNAL RESOURCES

    /// <summary>
    /// Lets other code hold back its own UI while a tip is on screen.
    /// </summary>
    public static bool HelpIsShowing()
    {
        return _mInstance.mTutPanelShowing;
    }

    /// <summary>
    /// Setting the timer to zero closes the tip on the next pass of GamePlayHelpUpdate or
    /// RemoveTutPanel, because both treat zero as expired.
    /// </summary>
    public static void RemoveHelp()
    {
        _mInstance.mDelayTimer = 0f;
    }

    public static void FinishStartHelp()
    {
        // The start help's done button: the save marks it finished, which lets the tips that wait for it show.
        _mInstance.mPlayStats.mPlrSaveData.mStartHelpFinished = true;
        SaveGameManager.SetSaveData(_mInstance.mPlayStats.mPlrSaveData);
        SaveGameManager.Save();
        // Hides the panel that EnqueueEvent opened on RuneAnimInFinished, then shows the first
        // make-a-match hint at once.
        _mInstance.mHelpAnimPanel.SetActive(false);
        _mInstance.StartShowingMakeMatchTut();
    }
    #endregion
}
