/*
 * Tracks the statistics of one memory, jigsaw or slider minigame play in the shared PlayStatsIc
 * object from GameManagerIc, and folds them into the player's save data when the play ends.
 * Gameplay events from GameEventManagerIc add to moves, score and star-action counts. Update
 * advances the play timer and recomputes the star value on every frame of unpaused gameplay. Awake
 * registers the one live instance that the static wrappers at the bottom call through.
 * InitWinStats sets the per-mode star target before play, and CopyStatsToSaveGameOnWin or
 * CopyStatsToSaveGameOnLoss records the result afterwards.
 */
using System;
using UnityEngine;

public class MiniGamePlaystatsManager : MonoBehaviour
{
    public MiniGamePlaystatsManager() { }

    void Awake()
    {
        // The static wrappers call through _mInstance, so they work only after this Awake has run;
        // a second instance would replace the first.
        _mInstance = this;
    }

    void Start()
    {
        // Handlers are added in Start and removed in OnDestroy, so events sent before Start are
        // not counted.
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void Update()
    {
        if (MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay && !MiniGameManager.IsPaused())
        {
            // Time accrues only while the state is GamePlay and not paused, so pause menus and the
            // win screen do not add to mPlayTimer.
            UpdatePlayStats(Time.deltaTime);
        }
    }

    private void AddEventHandlers()
    {
        // All eight event types go to one handler that dispatches on mEventType; this list must
        // stay in step with RemoveEventHandlers so that no handler outlives the object.
        GameEventManagerIc.AddHandler("MemoryCardsMatched", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("JigsawPieceDropped", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("JigsawPiecePlaced", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("SliderMoved", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("MemoryGameCleared", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("JigsawGameCleared", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("SliderGameCleared", PlayStatsEventHandler);
    }

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("MemoryCardsMatched", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("JigsawPieceDropped", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("JigsawPiecePlaced", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("SliderMoved", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("MemoryGameCleared", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("JigsawGameCleared", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("SliderGameCleared", PlayStatsEventHandler);
    }

    /// <summary>
    /// Each branch checks GameManagerIc.IsInstantiated before it touches the stats, and any event
    /// type not named here is ignored.
    /// </summary>
    void PlayStatsEventHandler(GameEventIc pEvent)
    {
        string eventType = pEvent.mEventType;

        if (eventType == "MemoryCardsMatched")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mMoves = playStats.mMoves + 1;
                playStats.mScore = playStats.mScore + 10000;
                // Star progress is capped at the target; with a target of 12, a thirteenth match
                // leaves mOneStarActionsDone at 12.
                if (playStats.mOneStarActionsDone < playStats.mOneStarActions) { playStats.mOneStarActionsDone++; }

                // UpdateAchievement is enqueued with an empty payload after events that change
                // score, stars or moves.
                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);


            }
        }
        else if (eventType == "MemoryCardsNotMatched")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                // A failed match costs a move but gives no score and no star progress.
                playStats.mMoves = playStats.mMoves + 1;
            }
        }
        else if (eventType == "JigsawPieceDropped")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mMoves = playStats.mMoves + 1;
            }
        }
        else if (eventType == "JigsawPiecePlaced")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mMoves = playStats.mMoves + 1;
                playStats.mScore = playStats.mScore + 10000;
                if (playStats.mOneStarActionsDone < playStats.mOneStarActions) { playStats.mOneStarActionsDone++; }

                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
            }
        }
        else if (eventType == "SliderMoved")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                // Slider moves give no score or star progress here; the slider's star credit is
                // granted all at once in SliderGameCleared.
                playStats.mMoves = playStats.mMoves + 1;

                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
            }
        }
        else if (eventType == "JigsawGameCleared")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mScore = playStats.mScore + 10000;

                // Only a value that truncates to exactly 2 gets the time bonus: 2.0 with 150
                // seconds played becomes 3.0, while 1.9 truncates to 1 and is left unchanged.
                if ((int)playStats.mStars == 2 && playStats.mPlayTimer < 180.0f) { playStats.mStars++; }

                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
            }
        }
        else if (eventType == "SliderGameCleared")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mScore = playStats.mScore + 200000;

                // Clearing the slider fills the star-action count to its target in one step.
                if (playStats.mOneStarActionsDone < playStats.mOneStarActions) { playStats.mOneStarActionsDone = playStats.mOneStarActions; }

                // A slider clear always gives at least 2 stars, so with 150 seconds played the
                // next line makes it 3, and with 200 seconds it stays at 2.
                playStats.mStars = 2.0f;
                if ((int)playStats.mStars == 2 && playStats.mPlayTimer < 180.0f) { playStats.mStars++; }

                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
            }
        }
        else if (eventType == "MemoryGameCleared")
        {
            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc playStats = GameManagerIc.GetPlayStats();
                playStats.mScore = playStats.mScore + 10000;

                if ((int)playStats.mStars == 2 && playStats.mPlayTimer < 180.0f) { playStats.mStars++; }

                GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
            }
        }

    }

    /// <summary>
    /// The play timer adds Time.deltaTime directly while the power-use timer adds pDt; Update
    /// passes Time.deltaTime, so both grow by the same amount there.
    /// </summary>
    void UpdatePlayStats(float pDt)
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        if (MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay)
        {
            playStats.mPlayTimer = playStats.mPlayTimer + Time.deltaTime;
        }

        // Both timers and UpdateStars run here, but Update calls this method only in the GamePlay
        // state.
        if (MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay || MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.WinDisplay)
        {
            playStats.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse = playStats.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse + pDt;

            UpdateStars();
        }
    }

    /// <summary>
    /// Once the star value reaches 2 it is left alone, which keeps the time bonus of 3 from being
    /// overwritten. Below that the value is the fraction of the target reached, and at 75% it jumps
    /// straight to 2: 9 of 12 gives 0.75, which becomes 2, while 8 of 12 stays 0.667. It expects
    /// InitWinStats to have set mOneStarActions.
    /// </summary>
    public void UpdateStars()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();
        if ((int)playStats.mStars >= 2) { return; }

        playStats.mStars = (float)playStats.mOneStarActionsDone / (float)playStats.mOneStarActions;
        if (playStats.mStars >= 0.75f) { playStats.mStars = 2; }

    }

    public void _InitWinStats()
    {
        if (!GameManagerIc.IsInstantiated()) { return; }

        LevelData level = MiniGameManager.GetLevelData();

        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        playStats.mStarEssenceOnBoard = 0;
        // The star essence credited on a win is a fixed 10, added to the resources in
        // _CopyStatsToSaveGameOnWin.
        playStats.mStarEssenceObtained = 10;

        if (level.mGamePlayMode == GameTypes.MEMORY)
        {
            // Memory needs 15 matches when the difficulty is 1 and 12 otherwise; a mode not listed
            // here leaves mOneStarActions unchanged.
            playStats.mOneStarActions = GameManagerIc.GetCurDifficulty() == 1 ? 15 : 12;
        }
        else if (level.mGamePlayMode == GameTypes.JIGSAW)
        {
            playStats.mOneStarActions = 16;
        }
        else if (level.mGamePlayMode == GameTypes.SLIDER)
        {
            playStats.mOneStarActions = 14;
        }
    }

    public void _CopyStatsToSaveGameOnWin()
    {
        if (!GameManagerIc.IsInstantiated()) { return; }

        int curLevel = GameManagerIc.GetCurrentLevel();
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // Update player stats
        if (curLevel >= playStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted)
        {
            // mCountLevelsCompleted holds the highest level index won and is only ever raised.
            playStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted = curLevel;
        }

        playStats.mPlrSaveData.mResources[GenDefs.RES_STAR_ESSENCE] += playStats.mStarEssenceObtained;

        // Do stats for level
        while (playStats.mPlrSaveData.mPlayerStats.mLevelStats.Count <= curLevel)
        {
            // The list is padded with zeroed entries until index curLevel exists; with Count 3 and
            // curLevel 5, three entries are added, at indices 3, 4 and 5.
            playStats.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
        }
        // The entry is edited through a local copy and stored back at the same index further down.
        PlayerStatsPerLevel lvlStats = playStats.mPlrSaveData.mPlayerStats.mLevelStats[curLevel];
        lvlStats.mMoves = playStats.mMoves;
        // The first-play flag is used up by the first win, so later wins record false.
        lvlStats.mPlayStartedHere = playStats.mFirstPlay;
        playStats.mFirstPlay = false;

        // Unlike mMoves, which holds the last win's moves, this adds the moves of every win on the
        // level.
        lvlStats.mCountSwipeMatches = lvlStats.mCountSwipeMatches + playStats.mMoves;

        // The best star count is kept, truncated to an int, so 2.6 is saved as 2.
        if (lvlStats.mStars < (int)playStats.mStars) { lvlStats.mStars = (int)playStats.mStars; }
        Debug.LogFormat("Level Stats lvl = {0}, mstars = {1}", curLevel, lvlStats.mStars);

        if (lvlStats.mScore < playStats.mScore) { lvlStats.mScore = playStats.mScore; }

        // A stored time of 0.1 or less counts as unset. A shorter play replaces the stored time.
        if ((lvlStats.mBestPlayTime <= 0.1f) || (lvlStats.mBestPlayTime > playStats.mPlayTimer)) { lvlStats.mBestPlayTime = playStats.mPlayTimer; }
        lvlStats.mTotalPlayTime = lvlStats.mTotalPlayTime + playStats.mPlayTimer;

        playStats.mPlrSaveData.mPlayerStats.mLevelStats[curLevel] = lvlStats;

        playStats.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += playStats.mPlayTimer;

        LevelData levelData = MiniGameManager.GetLevelData();
        if (levelData.mLoseCond == GameLoseCondition.STANDARD || levelData.mLoseCond == GameLoseCondition.NONE)
        {
            // mLoseVals[0] is the move limit; with a limit of 30 and 24 moves used, 6 remain and
            // the counter rises, while exactly 5 remaining does not count.
            int val = (int)levelData.mLoseVals[0] - playStats.mMoves;
            if (val > 5)
            {
                playStats.mPlrSaveData.mPlayerStats.mCountGamesWith5MovesRemaining += 1;
            }
        }
        else if (levelData.mLoseCond == GameLoseCondition.TIMED)
        {
            // mLoseVals[1] is the time limit; the test passes when more than 100 seconds remain,
            // so a limit of 180 with 70 seconds played gives 110 / 20 = 5.5, which counts.
            float val = levelData.mLoseVals[1] - playStats.mPlayTimer;
            if (val / 20.0f > 5)
            {
                playStats.mPlrSaveData.mPlayerStats.mCountGamesWith5MovesRemaining += 1;
            }
        }

        // Every win on the set's last level, index count - 1, adds to mCountGameCompleted,
        // including replays.
        if (curLevel >= (LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath()) - 1))
        {
            playStats.mPlrSaveData.mPlayerStats.mCountGameCompleted = playStats.mPlrSaveData.mPlayerStats.mCountGameCompleted + 1;
        }

    }

    /// <summary>
    /// A loss only adds a loss and its play time; stars, score, best time and mFirstPlay are
    /// untouched.
    /// </summary>
    public void _CopyStatsToSaveGameOnLoss()
    {
        if (!GameManagerIc.IsInstantiated()) { return; }

        PlayStatsIc playStats = GameManagerIc.GetPlayStats();
        int curLevel = GameManagerIc.GetCurrentLevel();

        // Do stats for level
        while (playStats.mPlrSaveData.mPlayerStats.mLevelStats.Count <= curLevel)
        {
            playStats.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
        }

        PlayerStatsPerLevel lvlStats = playStats.mPlrSaveData.mPlayerStats.mLevelStats[curLevel];
        lvlStats.mLosses = lvlStats.mLosses + 1;
        lvlStats.mTotalPlayTime = lvlStats.mTotalPlayTime + playStats.mPlayTimer;

        playStats.mPlrSaveData.mPlayerStats.mLevelStats[curLevel] = lvlStats;

        playStats.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += playStats.mPlayTimer;
    }

    private void _IncrementStarActions()
    {
        if (!GameManagerIc.IsInstantiated()) { return; }

        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // Unlike the event handlers this does not cap at the target, and UpdateStars turns any
        // ratio of 0.75 or more, including above 1, into 2.
        playStats.mOneStarActionsDone++;

        UpdateStars();
    }

    // Statics
    public static void InitWinStats()
    {
        // Each static wrapper dereferences _mInstance, so a call made before any Awake throws a
        // NullReferenceException.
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

    // PRIVATE STATICS
    static MiniGamePlaystatsManager _mInstance = null;
}
