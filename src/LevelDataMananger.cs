/*
 * Loads level sets from JSON text assets under Resources and answers level lookups for the rest of
 * the game. A single persistent instance keeps each parsed set in a dictionary under the path that
 * was passed to LoadLevels. GameManagerIc loads a set at startup and later asks for a level by
 * path, difficulty and index, or for the set's level count. The static wrappers forward to the
 * instance, so they need an instance that has run Awake. Two methods also build sample levels in
 * code with a bordered 19 by 14 grid.
 */
using UnityEngine;
using I2.Loc;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Serializable so JsonUtility can fill it; the public field names have to match the keys in the
/// level JSON.
/// </summary>
[Serializable]
public class LevelsData
{
    public string mLevelSetName;
    /// <summary>
    /// One array per difficulty: difficulty 0 reads mLevels0 and difficulty 1 reads mLevels1.
    /// </summary>
    public LevelData[] mLevels0;
    public LevelData[] mLevels1;
    public LevelsData()
    {

    }

    public void Reset()
    {
        mLevelSetName = string.Empty;
        mLevels0 = null;
        mLevels1 = null;
    }
}

public class LevelDataMananger : MonoBehaviour
{
    static private LevelDataMananger _mInstance = null;

    #region Member Variables
    /// <summary>
    /// Keyed by the exact string given to LoadLevels, so later lookups must pass the same path, for
    /// example "ToG1".
    /// </summary>
    private Dictionary<string, LevelsData> mLevelDataDic = new Dictionary<string, LevelsData>();

    #endregion

    #region Start up functions
    void Awake()
    {
        if (_mInstance != null)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        _mInstance = this;
        DontDestroyOnLoad(this);
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    #region Generate Level Data
    /// <summary>
    /// Builds a match-3 level entirely in code, starting from a new LevelData whose mLoseVals array
    /// must already hold at least two entries.
    /// </summary>
    LevelData GenerateLevelData1()
    {
        LevelData lLvlData = new LevelData();

        lLvlData.mGamePlayMode = GameTypes.MATCH3;
        lLvlData.mWinningCond = GameWinningCondition.CLEAR_ALL_TILES;
        lLvlData.mLoseCond = GameLoseCondition.MOVES;
        lLvlData.mLoseVals[0] = 60.0f;
        lLvlData.mLoseVals[1] = 600.0f;
        lLvlData.mBackGroundImg = "sc0_village_gate";
        lLvlData.mBorderImgSet = "Bamboo";
        lLvlData.mWinningRunes = new int[] { RuneIds.RUNE_001, RuneIds.RUNE_002 };
        lLvlData.mWinningRuneNumber = new int[] { 20, 40 };
        lLvlData.mPercentChanceOfSpawningModifedRunes = 4.0f;
        lLvlData.mMaxModifiedRunesInPlay = 7;
        lLvlData.mAllowedSpecialRunes =  new int[] { RuneIds.RUNE_BOMB, RuneIds.RUNE_BOMB_BIG };
        // mAllowedNormalMaxCount and mAllowedNormalRunePercentages below each have seven entries,
        // as many as this array.
        lLvlData.mAllowedNormalRunes = new int[]        { RuneIds.RUNE_001, RuneIds.RUNE_002, RuneIds.RUNE_003, RuneIds.RUNE_004, RuneIds.RUNE_005, RuneIds.RUNE_005, RuneIds.RUNE_006 };
        lLvlData.mAllowedNormalMaxCount = new int[]     { -1, -1, -1, -1, -1, -1, 6 };
        lLvlData.mAllowedNormalRunePercentages = new float[] { -1, -1, -1, -1, -1, -1, 4.0f };
        lLvlData.mAllowedRuneModifiers = new uint[] { RuneModifiers.RUNEMODIF_VERT_MATCHER, RuneModifiers.RUNEMODIF_HORIZ_MATCHER, RuneModifiers.RUNEMODIF_CLEAR_COLUMN, RuneModifiers.RUNEMODIF_CLEAR_ROW, RuneModifiers.RUNEMODIF_BOMB };

        // The grid is stored row by row in one array of 19 columns by 14 rows, so square (x, y)
        // sits at y * 19 + x; for example (3, 2) is index 41.
        lLvlData.mSquareData = new SquareProps[19 * 14];
        int lIx = 0;
        for (int lY = 0; lY < 14; ++lY)
        {
            for (int lX = 0; lX < 19; ++lX)
            {
                SquareProps lProps;

                lProps = new SquareProps();

                // The two outer rings of squares are blocked, so only columns 2 to 16 and rows 2
                // to 11 are playable: 15 by 10 = 150 covered squares out of 266.
                if (lY < 2 || lX < 2 || lY >= (14 - 2) || lX >= (19 - 2))
                {
                    lProps.mSquareType = SquareType.BLOCKED;
                }
                else
                {
                    lProps.mSquareType = SquareType.COVERED;
                }
                lProps.mProperties = SquareProperties.SQUARE_NORMAL;

                lLvlData.mSquareData[lIx++] = lProps;
            }
        }

        return lLvlData;
    }

    LevelData GenerateLevelData2()
    {
        LevelData lLvlData = new LevelData();

        lLvlData.mGamePlayMode = GameTypes.MATCH3_PUZZLE;
        lLvlData.mWinningCond = GameWinningCondition.CLEAR_ALL_TILES;
        lLvlData.mLoseCond = GameLoseCondition.MOVES;
        lLvlData.mLoseVals[0] = 100.0f;
        lLvlData.mLoseVals[1] = 600.0f;
        lLvlData.mBackGroundImg = "sc0_village_gate";
        lLvlData.mBorderImgSet = "Bamboo";
        lLvlData.mWinningRunes = new int[] { RuneIds.RUNE_001, RuneIds.RUNE_002 };
        lLvlData.mWinningRuneNumber = new int[] { 20, 40 };
        lLvlData.mAllowedSpecialRunes = new int[] { RuneIds.RUNE_BOMB };
        lLvlData.mAllowedNormalRunes = new int[] { RuneIds.RUNE_001, RuneIds.RUNE_002, RuneIds.RUNE_003, RuneIds.RUNE_004, RuneIds.RUNE_007, RuneIds.RUNE_005 };
        // A one-element array, whose single entry is 0 by default.
        lLvlData.mAllowedRuneModifiers = new uint[1];
        lLvlData.mAllowedNormalMaxCount = new int[] { -1, -1, -1, -1, -1, -1 };
        lLvlData.mAllowedNormalRunePercentages = new float[] { -1, -1, -1, -1, -1, -1 };

        lLvlData.mSquareData = new SquareProps[19 * 14];
        int lIx = 0;
        for (int lY = 0; lY < 14; ++lY)
        {
            for (int lX = 0; lX < 19; ++lX)
            {
                SquareProps lProps;

                lProps = new SquareProps();

                if (lY < 2 || lX < 2 || lY >= (14 - 2) || lX >= (19 - 2))
                {
                    lProps.mSquareType = SquareType.BLOCKED;
                }
                else
                {
                    lProps.mSquareType = SquareType.COVERED;
                }
                lProps.mProperties = SquareProperties.SQUARE_NORMAL;

                lLvlData.mSquareData[lIx++] = lProps;
            }
        }
        return lLvlData;
    }

    #endregion

    #region Save/Load
    /// <summary>
    /// Reads one level file, parses it and stores it under its path, replacing any set already
    /// stored under that path.
    /// </summary>
    public void _LoadLevels(string pFilePath)
    {
        
        // Resources paths are relative to a Resources folder and leave out the file extension.
        TextAsset lFile = Resources.Load(pFilePath) as TextAsset;

        // On a missing file the error is logged and any set already stored under this path stays
        // in place.
        if (lFile == null)
        {
            string lErrStr = string.Format("{0}: Failed to open [{1}]. File doesn't exist/path is wrong.", GetType().FullName, pFilePath);
            GenLog.LogError(lErrStr);
            return;
        }

        try
        {
            LevelsData lLevelsData = new LevelsData();
            if (mLevelDataDic.TryGetValue(pFilePath, out lLevelsData) == true)
            {
                lLevelsData.Reset();
            }

            // A fresh object is parsed from the file text, and that object is the one the
            // dictionary keeps.
            lLevelsData = JsonUtility.FromJson<LevelsData>(lFile.text);
            mLevelDataDic[pFilePath] = lLevelsData;
        }
        catch (System.Exception e)
        {
            // A parse error is logged with its stack trace and leaves the dictionary unchanged.
            string lErrStr = string.Format("{0}: Failed to open [{1}]. Exception: {2}, Stacktrace: \n{3}", GetType().FullName, pFilePath, e.Message, e.StackTrace);
            GenLog.LogError(lErrStr);
        }
    }
    #endregion

    #region Getters and Setters

    /// <summary>
    /// The level index is not range checked, so callers keep it below GetLevelSetNumLevels;
    /// GameManagerIc resets a saved level at or past that count to 0.
    /// </summary>
    private LevelData _GetLevelData(string pFilePath, int pDifficulty, int pLevelIx)
    {
        LevelsData lLvlsData = null;
        if (mLevelDataDic.TryGetValue(pFilePath, out lLvlsData) == true)
        {
            if(pDifficulty == 0)
            {
                return lLvlsData.mLevels0[pLevelIx];
            }
            else if(pDifficulty == 1)
            {
                return lLvlsData.mLevels1[pLevelIx];
            }
        }

        // Returned for an unloaded path or for any difficulty other than 0 or 1.
        return null;
    }

    private string _GetLevelSetName(string pFilePath)
    {
        LevelsData lLvlsData = null;
        if (mLevelDataDic.TryGetValue(pFilePath, out lLvlsData) == true)
        {
            return lLvlsData.mLevelSetName;
        }

        return string.Empty;
    }
    private int _GetLevelSetNumLevels(string pFilePath)
    {
        LevelsData lLvlsData = null;
        if (mLevelDataDic.TryGetValue(pFilePath, out lLvlsData) == true)
        {
            // The count comes from the difficulty 0 array only, so the two difficulty arrays are
            // expected to be the same length.
            return lLvlsData.mLevels0.Length;
        }

        // -1 marks an unloaded set; GameManagerIc compares saved levels against this count.
        return -1;
    }
    #endregion

    #region Globally accessable functions
    public static LevelDataMananger GetInstance()
    {
        return _mInstance;
    }

    public static LevelData GetLevelData(string pFilePath, int pDifficulty, int pLevelIx)
    {
        return _mInstance._GetLevelData(pFilePath, pDifficulty, pLevelIx);
    }

    public static void LoadLevels(string pTextFilePath)
    {
        _mInstance._LoadLevels(pTextFilePath);
    }
    public static string GetLevelSetName(string pFilePath)
    {
        return _mInstance._GetLevelSetName(pFilePath);
    }
    public static int GetLevelSetNumLevels(string pFilePath)
    {
        return _mInstance._GetLevelSetNumLevels(pFilePath);
    }
    #endregion
}
