/*
 * Runs one hidden-object round as a timed state machine. Start selects the hidden-object data set
 * from the current level, fills the object list and turns input off. Update moves from None to
 * Playing on the first frame, and event handlers drive the later states. Finding all objects
 * disables input and shows the win dialog after a delay. A later "StartFadeOutGame" event counts
 * down to ExitToMenu. The static instance lets other scripts read the current state through
 * GetPlayState.
 */
using UnityEngine;
using System.Collections.Generic;

public class HOGPlayHandler : MonoBehaviour
{
    /// <summary>
    /// States advance in declaration order. EndDialogShowing has no Update branch and waits for the
    /// "StartFadeOutGame" event, and Finished is terminal.
    /// </summary>
    public enum State
    {
        None,
        Playing,
        PlayFinished,
        EndDialogShowing,
        FadingStart,
        Ending,
        Finished,
    }

    public HOGHandler mHOGHandler;
    public HOGListHandler mHOGListHandler;
    /// <summary>
    /// Starts at the default None, which Update treats as "begin play".
    /// </summary>
    State mState;
    float mStateTimer;
    static HOGPlayHandler _mInstance = null;
    bool mHintUsed;
    /// <summary>
    /// Seconds left before the saved music track is restarted while it is silent. The first retry
    /// comes after 1 s and later retries after 20 s of silence.
    /// </summary>
    float mPlayingCounterMusic = 1.0f;

    void Awake()
    {
        // A second instance only logs an error and then takes over the static reference anyway.
        if (_mInstance != null)
        {
            GenLog.LogError("HOGPlayHandler(): Error: Another Instance Exists!");
        }

        _mInstance = this;
    }

    // Use this for initialization
    void Start()
    {
        AddEventHandlers();

        // Initialises the tower helper lazily, so repeated rounds reuse one setup.
        if (TowerGenerator.IsInitialized() == false)
        {
            TowerGenerator.Init();
        }

        TowerGenerator.SetToCurrentPosition();
        TowerGenerator.ToggleDisplayTowerParts(false);

        if (GameManagerIc.IsInstantiated())
        {
            int lLevelIx = GameManagerIc.GetCurrentLevel();
            int lDifficulty = GameManagerIc.GetCurDifficulty();
            string lLevelFilePath = GameManagerIc.GetLevelFilePath();
            LevelData lLevelData = LevelDataMananger.GetLevelData(lLevelFilePath, lDifficulty, lLevelIx);

            // The hidden-object data index is read from the level's second lose value. An index
            // outside the range from 0 to GetNumHogData()-1 falls back to data set 0 with an
            // error.
            int lHOGLevelIx = (int)lLevelData.mLoseVals[1];
            if ((0 <= lHOGLevelIx) && (lHOGLevelIx < mHOGHandler.GetNumHogData()))
            {
                mHOGHandler.Init(lHOGLevelIx);
            }
            else
            {
                Debug.LogErrorFormat("ERROR: aLvlIx is {0}, Num Levels Are: {1}", lHOGLevelIx.ToString(), mHOGHandler.GetNumHogData());
                mHOGHandler.Init(0);
            }
        }
        else
        {
            // Without a game manager, for example when the scene is run on its own, data set 0 is
            // used and win stats are not set up.
            mHOGHandler.Init(0);
        }

        // The list text must be loaded before InitWinStats, which counts the objects still to
        // find.
        List<HOGSceneOBJI> lObjScriptsInUse = mHOGHandler.GetObjScriptsInUse();
        mHOGListHandler.LoadHogListText(lObjScriptsInUse);
        if (GameManagerIc.IsInstantiated())
        {
            // One star action per listed object; the stars divide by this count.
            HOGPlayStatsManager.InitWinStats();
        }

        // Input stays off until the first Update sets Playing.
        HOGInputHandler.ToggleInputHandling(false);
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    // Update is called once per frame
    void Update()
    {
        // Doing this in Update rather than Start means every Start has run before "PlayBegins" is
        // sent.
        if (mState == State.None)
        {
            mState = State.Playing;
            HOGInputHandler.ToggleInputHandling(true);

            GameEventManagerIc.EnqueueEvent("HOGBeginPlay", 0);
            GameEventManagerIc.EnqueueEvent("PlayBegins", string.Empty);
        }
        else if (mState == State.Playing)
        {
            PlayStatsIc lStats = GameManagerIc.GetPlayStats();

            if (lStats != null)
            {
                // The silence countdown only runs while the track is not playing, and it is not
                // reset while the track plays.
                if (AudioManager.IsPlaying(lStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr) == false)
                {
                    mPlayingCounterMusic -= Time.deltaTime;
                    if (mPlayingCounterMusic <= 0)
                    {
                        AudioManager.PlayMusic(lStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, false, 0.0f);
                        AudioManager.Fade(lStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, false, 0.0f);
                        mPlayingCounterMusic = 20.0f;
                    }
                }
            }

        }
        else if (mState == State.PlayFinished)
        {
            // Waits 2.9 s after the last object is found, then asks for the win dialog.
            mStateTimer -= Time.deltaTime;
            if (mStateTimer <= 0.0f)
            {
                GameEventManagerIc.EnqueueEvent("HOGShowWinDialog", new object[] { 2, 300000 });
                mState = State.EndDialogShowing;
            }
        }
        else if (mState == State.FadingStart)
        {
            // Counts down the delay taken from the fade-out event, then waits another 0.1 s in
            // Ending before leaving.
            mStateTimer -= Time.deltaTime;
            if (mStateTimer <= 0.0f)
            {
                mStateTimer = 0.1f;
                mState = State.Ending;
            }
        }
        else if (mState == State.Ending)
        {
            mStateTimer -= Time.deltaTime;
            if (mStateTimer <= 0.0f)
            {
                // Moving to Finished right after ExitToMenu ensures the exit events are queued
                // only once.
                ExitToMenu();
                mState = State.Finished;
            }
        }
    }

    /// <summary>
    /// Every handler added here has a matching removal in RemoveEventHandlers, which OnDestroy
    /// calls so the event manager keeps no handler of a destroyed object.
    /// </summary>
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("ObjectActivatedHOG", GameEventHandler);
        GameEventManagerIc.AddHandler("HOGObjectsAllFound", GameEventHandler);
        GameEventManagerIc.AddHandler("StartFadeOutGame", GameEventHandler);

        GameEventManagerIc.AddHandler("HintButtonNotFilled", GameEventHandler);
        GameEventManagerIc.AddHandler("HintButtonActivated", GameEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("ObjectActivatedHOG", GameEventHandler);
        GameEventManagerIc.RemoveHandler("HOGObjectsAllFound", GameEventHandler);
        GameEventManagerIc.RemoveHandler("StartFadeOutGame", GameEventHandler);

        GameEventManagerIc.RemoveHandler("HintButtonNotFilled", GameEventHandler);
        GameEventManagerIc.RemoveHandler("HintButtonActivated", GameEventHandler);
    }

    /// <summary>
    /// One handler serves all five event types and branches on the type string.
    /// </summary>
    void GameEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "ObjectActivatedHOG")
        {
            // Event data is { clicked object script, world position, sprite GameObject }, the
            // array HOGSceneOBJPickable builds when its first configured event fires.
            object[] aData = (object[])pEvent.mEventData;
            HOGSceneOBJI hobj = (HOGSceneOBJI)aData[0];
            Vector3 aWorldPos = (Vector3)aData[1];
            GameObject aObjSprite = (GameObject)aData[2];

            aObjSprite.SetActive(true);
            // If the sprite carries HOGSceneObjPicked, its Fade override sets state 1 and starts
            // its fly-to-list sequence. The stored "ObjectPickedID" is the key it uses to find its
            // list entry.
            HOGSceneOBJI aImagePicked = aObjSprite.GetComponent<HOGSceneOBJI>();
            aImagePicked.Fade(true, 0.3f, 0.0f);
            aImagePicked.ToggleCollider(false);
            aImagePicked.StoreUserData("ObjectPickedID", hobj.mObjData.mId);
        }
        else if (pEvent.mEventType == "HOGObjectsAllFound")
        {
            GameEventManagerIc.EnqueueEvent("PlayerWon", string.Empty);
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc lStats = GameManagerIc.GetPlayStats();
                lStats.mLevelWon = true;
            }

            HOGInputHandler.ToggleInputHandling(false);
            // Turning input off here stops further clicks once the win is decided.
            mState = State.PlayFinished;
            mStateTimer = 2.9f;
        }
        else if (pEvent.mEventType == "StartFadeOutGame")
        {
            PlayStatsIc lStats = GameManagerIc.GetPlayStats();
            // mHintUsed is never reset within this object, so any hint during the round cancels
            // the no-hint count.
            if (mHintUsed == false)
            {
                lStats.mPlrSaveData.mPlayerStats.mCountHOGCompletedWithoutHint++;
            }

            GameEventManagerIc.EnqueueEvent("SaveGame", string.Empty);

            mState = State.FadingStart;
            // Event data is the fade duration in seconds. For example, 1.0 gives 1.05 s in
            // FadingStart plus 0.1 s in Ending, so the exit comes about 1.15 s after the event.
            mStateTimer = 0.05f + ((float)pEvent.mEventData);
        }

        else if (pEvent.mEventType == "HintButtonNotFilled")
        {
            GameEventManagerIc.EnqueueEvent("DisplayInfoTextTop", "UI_PleaseWaitHint");
        }

        else if (pEvent.mEventType == "HintButtonActivated")
        {
            mHintUsed = true;
        }
    }

    void ExitToMenu()
    {
        // The "EditorPlayFile" key marks a round launched from the editor. It is deleted and saved
        // before the switch, so the next round takes the normal end path.
        if (PlayerPrefs.HasKey("EditorPlayFile"))
        {
            PlayerPrefs.DeleteKey("EditorPlayFile");
            PlayerPrefs.Save();
            GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { "GameEditor" });
        }
        else
        {
            GameEventManagerIc.EnqueueEvent("EndCurrentGame", 0.0f);
        }
    }

    /// <summary>
    /// Returns None when no instance exists, so callers such as HOGPlayStatsManager treat a missing
    /// handler as "not playing".
    /// </summary>
    public static State GetPlayState()
    {
        if (_mInstance != null)
        {
            return _mInstance.mState;
        }

        return State.None;
    }
}
