/*
 * Keeps the score, the star rating and the play time for a hidden-object round in the game
 * manager's play stats, and copies them into the save data when a level ends. Play time grows only
 * while the play handler reports Playing and the game is not paused. Each "HOGObjectPicked" event
 * adds a found object and re-rates the stars. The static methods forward to the single instance
 * set in Awake, so they require that Awake has run.
 */
using UnityEngine;

public class HOGPlayStatsManager : MonoBehaviour
{
    static HOGPlayStatsManager _mInstance;

    void Awake()
    {
        _mInstance = this;
    }

    // Use this for initialization
    void Start()
    {
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void Update()
    {
        if (HOGPlayHandler.GetPlayState() == HOGPlayHandler.State.Playing)
        {
            if (GameManagerIc.IsGamePaused() == false)
            {
                // Time.deltaTime is added only in unpaused Playing frames, so the delay before the
                // win dialog and the exit fade are not counted.
                UpdatePlayStats(Time.deltaTime);
            }
        }
    }

    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("HOGObjectPicked", HOGPlayStatsEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("HOGObjectPicked", HOGPlayStatsEventHandler);
    }

    void HOGPlayStatsEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "HOGObjectPicked")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc lStats = GameManagerIc.GetPlayStats();
                // Each pick adds 10000 to the score and one completed action, and the star rating
                // is then recomputed.
                lStats.mOneStarActionsDone++;
                lStats.mScore += 10000;
                UpdateStars();
            }
        }
    }

    void UpdatePlayStats(float pDt)
    {
        if (GameManagerIc.IsInstantiated() == false)
        {
            return;
        }

        PlayStatsIc lStats = GameManagerIc.GetPlayStats();
        HOGPlayHandler.State lState = HOGPlayHandler.GetPlayState();
        if (lState == HOGPlayHandler.State.Playing)
        {
            lStats.mPlayTimer += pDt;
        }
    }

    public void UpdateStars()
    {
        PlayStatsIc lStats = GameManagerIc.GetPlayStats();

        // Stars are the fraction of objects found. For example, 5 of 10 gives 0.5. Finding all of
        // them (ratio 0.99 or more) gives 2, and 3 when the play time is under 180 s. A total of 0
        // makes the float division give NaN or infinity rather than throwing.
        lStats.mStars = (float)lStats.mOneStarActionsDone / (float)lStats.mOneStarActions;
        if (lStats.mStars >= 0.99f)
        {
            lStats.mStars = 2.0f;
            if (lStats.mPlayTimer < 180.0f)
            {
                lStats.mStars += 1.0f;
            }
        }
    }

    public void _InitWinStats()
    {
        LevelData lLData = PlayHandler.GetLevelData();
        PlayStatsIc lStats = GameManagerIc.GetPlayStats();

        // The total is taken from the list's remaining count, so this must run after the list is
        // loaded and before any pick.
        lStats.mOneStarActions = HOGListHandler.GetNumObjectsLeftToFind();
        lStats.mOneStarActionsDone = 0;
    }

    public void _CopyStatsToSaveGameOnWin()
    {
        int lLevelIx = GameManagerIc.GetCurrentLevel();
        PlayStatsIc lStats = GameManagerIc.GetPlayStats();

        // Raises the completed-level count to this index when the index is at least the current
        // count. For example, a count of 2 and index 3 gives 3. The count never goes down.
        if (lLevelIx >= lStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted)
        {
            lStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted = lLevelIx;
        }

        // Grows the per-level list with empty entries until lLevelIx is a valid index.
        while (lStats.mPlrSaveData.mPlayerStats.mLevelStats.Count <= lLevelIx)
        {
            lStats.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
        }

        PlayerStatsPerLevel lLevelStats = lStats.mPlrSaveData.mPlayerStats.mLevelStats[lLevelIx];
        lLevelStats.mMoves = lStats.mMoves;
        lLevelStats.mPlayStartedHere = lStats.mFirstPlay;
        lStats.mFirstPlay = false;

        // Stars, score and best time are updated only when they improve, while total play time
        // always accumulates.
        if (lLevelStats.mStars < (int)lStats.mStars)
        {
            lLevelStats.mStars = (int)lStats.mStars;
        }

        if (lLevelStats.mScore < lStats.mScore)
        {
            lLevelStats.mScore = lStats.mScore;
        }

        // A best time of 0.1 s or less counts as unset, so the first win records its time.
        if ((lLevelStats.mBestPlayTime <= 0.1f) || (lStats.mPlayTimer < lLevelStats.mBestPlayTime))
        {
            lLevelStats.mBestPlayTime = lStats.mPlayTimer;
        }

        lLevelStats.mTotalPlayTime += lStats.mPlayTimer;

        // The updated copy is stored back at its index, which is needed if PlayerStatsPerLevel is
        // a value type.
        lStats.mPlrSaveData.mPlayerStats.mLevelStats[lLevelIx] = lLevelStats;
        lStats.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += lStats.mPlayTimer;

        // The level counts as completing the game when it is the last index of the set or beyond.
        // For example, in a set of 10 levels, index 9 does.
        if (lLevelIx >= (LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath()) - 1))
        {
            lStats.mPlrSaveData.mPlayerStats.mCountGameCompleted++;
        }
    }

    public void _CopyStatsToSaveGameOnLoss()
    {
        PlayStatsIc lStats = GameManagerIc.GetPlayStats();
        int lLevelIx = GameManagerIc.GetCurrentLevel();

        // Pads the list in the same way as the win path, so a loss on a level never played before
        // still has an entry.
        while (lStats.mPlrSaveData.mPlayerStats.mLevelStats.Count <= lLevelIx)
        {
            lStats.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
        }

        PlayerStatsPerLevel lLevelStats = lStats.mPlrSaveData.mPlayerStats.mLevelStats[lLevelIx];
        lLevelStats.mLosses++;
        lLevelStats.mTotalPlayTime += lStats.mPlayTimer;
        lStats.mPlrSaveData.mPlayerStats.mLevelStats[lLevelIx] = lLevelStats;
        lStats.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += lStats.mPlayTimer;
    }

    void _IncrementStarActions()
    {
        PlayStatsIc lStats = GameManagerIc.GetPlayStats();
        lStats.mOneStarActionsDone++;
        UpdateStars();
    }

    // -------------------------------------------------------------------------------

    public static void InitWinStats()
    {
        _mInstance._InitWinStats();
    }

    public static void CopyStatsToSaveGameOnWin()
    {
        _mInstance._CopyStatsToSaveGameOnWin();
    }

    public static void CopyStatsToSaveGameOnLoss()
    {
        _mInstance._CopyStatsToSaveGameOnLoss();
    }

    public static void IncrementStarActions()
    {
        _mInstance._IncrementStarActions();
    }
}
