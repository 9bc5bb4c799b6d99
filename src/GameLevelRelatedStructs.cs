/*
 * Defines the serializable data for a level's layout and rules, the running statistics of one
 * play, and the per-level and overall player statistics that get saved. Each copyable type has its
 * own Clone that allocates fresh arrays or lists, so editing a copy's collections leaves the
 * source untouched; plain fields are copied by value, and strings are shared as immutable
 * references. PlayStatsIc is reused across plays: PartialReset clears the per-play counters but
 * keeps the auto-match timeout, the first-play flag and the save data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public struct SquareProps
{
    public SquareType mSquareType;
    /// <summary>
    /// Bit mask of square flags.
    /// </summary>
    public uint       mProperties;
    public int        mUnlockCount;
    public int        mUnlockRuneID;

    public SquareProps(SquareType pSquareType)
    {
        mSquareType    = pSquareType;
        mProperties    = 0;
        mUnlockCount   = 0;
        // The unlock rune id starts at -1, while every other field starts at zero.
        mUnlockRuneID  = -1;
    }
}

[Serializable]
public class LevelData
{
    public GameWinningCondition   mWinningCond; 
    public GameLoseCondition      mLoseCond; 
    
    public GameTypes              mGamePlayMode;

    public int[]                  mWinningRunes;          //Winning Condition of the level based on ids

    public int[]                  mWinningRuneNumber;     //How many runes of each type auto match to win the level

    /// <summary>
    /// Starts with two elements; Clone reads it without a null check, so it must stay non-null.
    /// </summary>
    public float[]                mLoseVals = new float[2];// seconds of play, number of moves to lose

    public int[]                  mAllowedNormalRunes;      //Which Runes are normal things can be spawned on the board 

    public float[]                mAllowedNormalRunePercentages; //Percentages of Normal Runes spawned on can happen

    public int[]                  mAllowedNormalMaxCount;    //Number of specific rune can be present on board limit.

    public int[]                  mAllowedSpecialRunes;

    public uint[]                 mAllowedRuneModifiers;

    public float                  mPercentChanceOfSpawningModifedRunes;

    public int                    mMaxModifiedRunesInPlay;   //Max Number of modified Runes in play.

    public SquareProps[]	      mSquareData; 		    //Board, and Square Data.

    public string                 mBackGroundImg;           //Background image to be used for any level.
    public string                 mBorderImgSet;            //Border image to be used for the level.

    /// <summary>
    /// Copies field by field: each non-null array is copied into a new array with the same
    /// elements, so editing an element of the clone leaves this level unchanged. Enums, numbers and
    /// image names are assigned directly.
    /// </summary>
    public LevelData Clone()
    {
        LevelData lClonedObj       = new LevelData();
        lClonedObj.mWinningCond    = this.mWinningCond;
        lClonedObj.mLoseCond       = this.mLoseCond;
        lClonedObj.mGamePlayMode   = this.mGamePlayMode;
        lClonedObj.mLoseVals       = (float[])this.mLoseVals.Clone();
        lClonedObj.mWinningRunes   = null;
        lClonedObj.mWinningRuneNumber = null;

        // If mWinningRunes is null, the caught exception leaves both arrays null; if only
        // mWinningRuneNumber is null, mWinningRunes is copied and the count array stays null.
        try
        {
            lClonedObj.mWinningRunes      = (int[])this.mWinningRunes.Clone();
            lClonedObj.mWinningRuneNumber = (int[])this.mWinningRuneNumber.Clone();
        }
        catch(Exception )
        {}

        lClonedObj.mAllowedNormalRunes   = null;
        
        // A null array in the source stays null on the clone, because the new object's array
        // fields start null.
        if(this.mAllowedNormalRunes != null)
        {
            lClonedObj.mAllowedNormalRunes = (int[])this.mAllowedNormalRunes.Clone();
        }
        
        if(this.mAllowedNormalRunePercentages != null)
        {
            lClonedObj.mAllowedNormalRunePercentages = (float[])this.mAllowedNormalRunePercentages.Clone();
        }

        if( this.mAllowedNormalMaxCount != null)
        {    
            lClonedObj.mAllowedNormalMaxCount = (int[])this.mAllowedNormalMaxCount.Clone();
        }

        if(this.mAllowedSpecialRunes != null)
        {
            lClonedObj.mAllowedSpecialRunes = (int[])this.mAllowedSpecialRunes.Clone();
        }

        if(this.mAllowedRuneModifiers != null)
        {
            lClonedObj.mAllowedRuneModifiers = (uint[])this.mAllowedRuneModifiers.Clone();
        }

        lClonedObj.mPercentChanceOfSpawningModifedRunes = this.mPercentChanceOfSpawningModifedRunes;

        lClonedObj.mMaxModifiedRunesInPlay = this.mMaxModifiedRunesInPlay;

        if(this.mSquareData != null)
        {
            // SquareProps is a struct, so cloning the array copies each square's values rather
            // than references.
            lClonedObj.mSquareData = (SquareProps[])this.mSquareData.Clone();
        }

        lClonedObj.mBackGroundImg = this.mBackGroundImg;
        lClonedObj.mBorderImgSet  = this.mBorderImgSet;
        return lClonedObj;
    }
}

/// <summary>
/// Counters for the level currently being played.
/// </summary>
public class PlayStatsIc
{
    public float                mPlayTimer = 0.0f;
    public int                  mMoves =  0;

    /// <summary>
    /// PartialReset does not touch this, so a changed timeout carries over across plays.
    /// </summary>
    public float                mTimerAutoMatchTimeout = 2f;
    public float                mTimerAutoMatchTotal = 0.0f;
    public int                  mAutoMatchCount = 0;
    public int                  mSwipeMatchCount = 0;
    public int                  mSwipeSpawnMatchCount = 0;

    public Dictionary<int, int> mRunesMatchedCount = new Dictionary<int, int>();
    public int                  mScoreMultiplier = 1;
    public int                  mScore = 0;

    public float                mScoreMultiplierTimer = 0f;

    public float                mStars = 0f;

    public Dictionary<int, int> mRunesCountToWin = new Dictionary<int, int>();
    public int                  mSquaresFlipToWin;

    public int                  mOneStarActions = 0; 
    public int                  mOneStarActionsDone = 0;

    public int                  mStarEssenceOnBoard = 0;
    public int                  mStarEssenceObtained = 0;

    public bool                 mLevelWon    = false;
    public bool                 mFirstPlay   = true;

    /// <summary>
    /// Created with an empty string argument; PartialReset leaves it and mFirstPlay unchanged.
    /// </summary>
    public PlayerSaveDataIc     mPlrSaveData = new PlayerSaveDataIc(string.Empty);

    /// <summary>
    /// Allocates new dictionaries instead of clearing the old ones, so any code still holding the
    /// previous dictionaries keeps their old counts. mScoreMultiplier goes back to 1, the neutral
    /// factor, and the other counters go to zero or false.
    /// </summary>
    public void PartialReset()
    {
        mPlayTimer           = 0f;
        mMoves               = 0;
        mTimerAutoMatchTotal = 0f;
        mAutoMatchCount      = 0;
        mSwipeMatchCount     = 0;
        mSwipeSpawnMatchCount = 0;
        mRunesMatchedCount   = new Dictionary<int, int>();
        mScore               = 0;
        mScoreMultiplier     = 1;
        mScoreMultiplierTimer= 0.0f;
        mStars               = 0f;
        mRunesCountToWin     = new Dictionary<int, int>();
        mSquaresFlipToWin    = 0;
        mOneStarActions      = 0; 
        mOneStarActionsDone  = 0;
        mStarEssenceOnBoard  = 0;
        mStarEssenceObtained = 0;
        mLevelWon            = false;
    }
}

[Serializable]
public struct PlayerStatsPerLevel
{
    /// <summary>
    /// Only the score comes from the argument; every other field starts at zero, false or an empty
    /// string.
    /// </summary>
    public PlayerStatsPerLevel(int pScore)
    {
        mScore             = pScore;
        mStars             = 0;
        mAchievementID     = 0;
        mAchievementStr    = string.Empty;
        mBestPlayTime      = 0f;
        mTotalPlayTime     = 0f;
        mMoves             = 0;
        mLosses            = 0;
        mPlayStartedHere   = false;
        mCountSwipeMatches = 0;
        mCountGoldCollected= 0;
        mCountStoneCollected = 0;
        mCountWoodCollected = 0;
        mCountIronCollected = 0;
    }

    /// <summary>
    /// Copies every field into a new struct; because the struct holds only value types and a
    /// string, the result equals a plain assignment copy.
    /// </summary>
    public PlayerStatsPerLevel Clone()
    {
        return new PlayerStatsPerLevel 
        { mScore             = this.mScore              ,
          mStars             = this.mStars              ,
          mAchievementID     = this.mAchievementID      ,
          mAchievementStr    = this.mAchievementStr     ,    
          mBestPlayTime      = this.mBestPlayTime       ,  
          mTotalPlayTime     = this.mTotalPlayTime      ,  
          mMoves             = this.mMoves              ,
          mLosses            = this.mLosses             ,
          mPlayStartedHere   = this.mPlayStartedHere    ,
          mCountSwipeMatches = this.mCountSwipeMatches  ,
          mCountGoldCollected= this.mCountGoldCollected ,
          mCountStoneCollected = this.mCountStoneCollected ,
          mCountWoodCollected = this.mCountWoodCollected ,
          mCountIronCollected = this.mCountIronCollected  };
    }

    public int     mScore ;
    public int     mStars ;
    public int     mAchievementID;
    public string  mAchievementStr;
    public float   mBestPlayTime;
    public float   mTotalPlayTime;
    public int     mMoves;
    public int     mLosses;
    public bool    mPlayStartedHere;
    public int     mCountSwipeMatches;
    public int     mCountGoldCollected;
    public int     mCountStoneCollected;
    public int     mCountWoodCollected;
    public int     mCountIronCollected;
}

[Serializable]
public struct PlayerStatsToSave
{
    /// <summary>
    /// pNumLevels only presets the list capacity; both lists start empty, and zero or negative
    /// values keep the default capacity.
    /// </summary>
    public PlayerStatsToSave(int pNumLevels)
    {
        mTrophies     = new List<bool>();
        mLevelStats   = new List<PlayerStatsPerLevel>();

        if(pNumLevels > 0)
        {
            mTrophies.Capacity = pNumLevels;
            mLevelStats.Capacity = pNumLevels;
        }

        mCountSwipeMatches       = 0;
        mCountAutoMatches        = 0;
        mCountBombBlasted        = 0;
        mCountLevelsCompleted    = 0;
        mCountMaxRunesInaSingleMatch = 0;
        mCountGamesWith5MovesRemaining = 0;
        mCountGoldCollected       = 0;
        mCountGameCompleted       = 0;
        mCountTownRepaired        = 0;
        mCountHOGCompletedWithoutHint = 0;
        mTimeTotalPlayTime        = 0;
        mLastGameMusicIx          = 0;
        mLastGameMusicStr         = string.Empty;
        mTimeSinceLastPowerUse    = 0;
        mTridentUsageCount        = 0;
        mShuffleUsageCount        = 0;
        mShowGameEndingCutscene   = false;
        mWinningHelpShownThisLevel= false;
        mWholeTowerScroll         = false;
    }

    public PlayerStatsToSave Clone()
    {
        // Capacity is taken from this.mTrophies.Count. Both lists must be non-null, which a
        // default(PlayerStatsToSave) does not provide.
        PlayerStatsToSave lClonedObj           = new PlayerStatsToSave(this.mTrophies.Count);
        //Deep copy of lists.
        lClonedObj.mTrophies.AddRange(this.mTrophies.ToArray());
        // Level stats are structs, so AddRange stores copies of them; their mAchievementStr
        // strings are shared, and since strings are immutable they cannot be changed through the
        // copy.
        lClonedObj.mLevelStats.AddRange(this.mLevelStats.ToArray());

        lClonedObj.mCountSwipeMatches           = this.mCountSwipeMatches;
        lClonedObj.mCountAutoMatches            = this.mCountAutoMatches;
        lClonedObj.mCountBombBlasted            = this.mCountBombBlasted;
        lClonedObj.mCountLevelsCompleted        = this.mCountLevelsCompleted;
        lClonedObj.mCountMaxRunesInaSingleMatch = this.mCountMaxRunesInaSingleMatch;
        lClonedObj.mCountGamesWith5MovesRemaining = this.mCountGamesWith5MovesRemaining;  
        lClonedObj.mCountGoldCollected          = this.mCountGoldCollected;
        lClonedObj.mCountGameCompleted          = this.mCountGameCompleted;
        lClonedObj.mCountTownRepaired           = this.mCountTownRepaired;
        lClonedObj.mCountHOGCompletedWithoutHint= this.mCountHOGCompletedWithoutHint;
        lClonedObj.mTimeTotalPlayTime           = this.mTimeTotalPlayTime;
        lClonedObj.mLastGameMusicIx             = this.mLastGameMusicIx;
        lClonedObj.mLastGameMusicStr            = this.mLastGameMusicStr;
        lClonedObj.mTimeSinceLastPowerUse       = this.mTimeSinceLastPowerUse;
        lClonedObj.mTridentUsageCount           = this.mTridentUsageCount;
        lClonedObj.mShuffleUsageCount           = this.mShuffleUsageCount;
        lClonedObj.mShowGameEndingCutscene      = this.mShowGameEndingCutscene;
        lClonedObj.mWinningHelpShownThisLevel   = this.mWinningHelpShownThisLevel; 
        lClonedObj.mWholeTowerScroll            = this.mWholeTowerScroll;
        return lClonedObj;
    }

    /// <summary>
    /// Trophy flags and per-level stats; Clone copies both into new lists.
    /// </summary>
    public List<bool>                mTrophies;
    public List<PlayerStatsPerLevel> mLevelStats;
    public int    mCountSwipeMatches;
    public int    mCountAutoMatches;
    public int    mCountBombBlasted;
    public int    mCountLevelsCompleted;
    public int    mCountMaxRunesInaSingleMatch;

    public int    mCountGamesWith5MovesRemaining;
    public int    mCountGoldCollected;
    public int    mCountGameCompleted;

    public int    mCountTownRepaired;
    public int    mCountHOGCompletedWithoutHint;

    public float  mTimeTotalPlayTime;
    public int    mLastGameMusicIx;
    public string mLastGameMusicStr;

    public float  mTimeSinceLastPowerUse;
    public int    mTridentUsageCount;
    public int    mShuffleUsageCount;

    public bool   mShowGameEndingCutscene;
    public bool   mWinningHelpShownThisLevel;
    public bool   mWholeTowerScroll;
}
