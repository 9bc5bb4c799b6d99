using System;
using System.Collections.Generic;

/// <summary>
/// One profile's saved progress, written to the profile's save file by SaveGameManager. A new
/// save starts at level 0 with the start cutscene still to show and every tutorial tip unseen.
/// </summary>
[Serializable]
public class PlayerSaveDataIc
{
    public string mProfileName = string.Empty;

    #region Progress
    public int mCurLevel;
    public int mCurDifficulty;
    public int mCurLossCondition;
    public bool mPlayerHasChosenLossCond;
    public bool mShowStartCutScene = true;
    public bool mShowEndCutScene;
    public int mCutsceneIx;
    public int mJigsawPuzzleIx;
    public int mSliderPuzzleIx;
    /// <summary>
    /// Indexed by GenDefs.RES_* (gold, iron, wood, stone, star essence, ...).
    /// </summary>
    public List<int> mResources = new List<int>();
    public List<int> mBuildingsRepairLevel = new List<int>();
    public PlayerStatsToSave mPlayerStats = new PlayerStatsToSave(0);
    #endregion

    #region Help and tutorial
    public bool mHelpIsSkipped;
    public bool mStartHelpFinished;
    public bool mFirstMatchMade;
    public bool mTridentHelpCheck;
    public bool mShuffleHelpCheck;
    public bool mMatchFailHelpCheck;
    public bool mJigsawHelpCheck;
    public bool mMemoryHelpCheck;
    public bool mSliderHelpCheck;
    public bool[] mHOGHelpCheck = new bool[3];
    /// <summary>
    /// Indexed by tutorial step, GenDefs.TUTORIAL_FLAG_SIZE entries.
    /// </summary>
    public List<bool> mTutorialSteps = new List<bool>();
    /// <summary>
    /// Indexed by special rune id (RuneIds 0 to RUNE_2X).
    /// </summary>
    public List<bool> mRuneHelp = new List<bool>();
    public uint mRuneModifiersHelp;
    public int mWinningCondFlipSquaresCount;
    public int mWinningCondMatchRunesCount;
    public int mWinningCondDropRunesCount;
    #endregion

    /// <summary>
    /// JsonUtility builds a save through this before it reads the file's values into it.
    /// </summary>
    public PlayerSaveDataIc() : this(string.Empty)
    {
    }

    public PlayerSaveDataIc(string pProfileName)
    {
        mProfileName = pProfileName;
        for (int lC = 0; lC < GenDefs.RES_SIZE; lC++)
        {
            mResources.Add(0);
        }
        for (int lC = 0; lC < GenDefs.TUTORIAL_FLAG_SIZE; lC++)
        {
            mTutorialSteps.Add(false);
        }
        for (int lC = 0; lC <= RuneIds.RUNE_2X; lC++)
        {
            mRuneHelp.Add(false);
        }
    }

    /// <summary>
    /// Deep copy: the lists, arrays and player stats of the copy are its own.
    /// </summary>
    public PlayerSaveDataIc Clone()
    {
        PlayerSaveDataIc lClonedObj = (PlayerSaveDataIc)MemberwiseClone();
        lClonedObj.mResources = mResources == null ? null : new List<int>(mResources);
        lClonedObj.mBuildingsRepairLevel = mBuildingsRepairLevel == null ? null : new List<int>(mBuildingsRepairLevel);
        lClonedObj.mHOGHelpCheck = mHOGHelpCheck == null ? null : (bool[])mHOGHelpCheck.Clone();
        lClonedObj.mTutorialSteps = mTutorialSteps == null ? null : new List<bool>(mTutorialSteps);
        lClonedObj.mRuneHelp = mRuneHelp == null ? null : new List<bool>(mRuneHelp);
        lClonedObj.mPlayerStats = mPlayerStats.Clone();
        return lClonedObj;
    }
}
