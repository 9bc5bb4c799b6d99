using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
//
using I2.Loc;
using UnityEngine.SceneManagement;

public class GameManagerIc : MonoBehaviour
{
    static GameManagerIc _mInstance = null;

    #region Member Variables
    public enum GameState
    {
        None,
        Loading,
        Logo,
        Credits,
        MainMenu,
        GamePlay,
        Tower,
        Paused,
        CutScene,
    }
    private GameState mState;

    private GameDataIc mGameData = new GameDataIc();
    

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

        LeanTween.init(8192);
    }
    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    // Use this for initialization
    void Start()
    {
        GenLog.AllowOutputType(GenLog.LogType.Info);
        mGameData = new GameDataIc();

        AddEventHandlers();
    }
    #endregion

    #region Update Functions

    // Update is called once per frame
    void Update()
    {
        switch (mState)
        {
            case GameState.None:
                mState = GameState.Loading;
                break;

            case GameState.Loading:
                if (PlayerPrefs.HasKey("EditorPlayFile") == true)
                {
                    LoadGameStartValuesFromEditor();
                }
                else
                {
                    LevelDataMananger.LoadLevels("ToG1");
                    SetLevelFilePath("ToG1");

                    if (TowerGenerator.IsInitialized() == false)
                    {
                        TowerGenerator.Init();
                    }
                }

                //read from save file
                PlrGameSettingsManager.PlayerGameSettingsData lData = PlrGameSettingsManager.GetPlrSettingsData();
                AudioManager.SetMixerGroupVolume("Music", lData.mMasterVolume);
                AudioManager.SetMixerGroupVolume("Sfx", lData.mSoundFXVolume);
                if (lData.mGraphicsQuality == 0) { QualitySettings.SetQualityLevel(1); } //force low quality
                else if (lData.mGraphicsQuality >= 1) { QualitySettings.SetQualityLevel(2); } //else set high

                mState = GameState.Logo;
                break;

            case GameState.Logo:
                break;

            case GameState.MainMenu:
                break;
        }
    }
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("EnqueueSceneSwitch", GameManagerEventHandler);
        GameEventManagerIc.AddHandler("SaveGame", GameManagerEventHandler);
        GameEventManagerIc.AddHandler("LoadGame", GameManagerEventHandler);
        GameEventManagerIc.AddHandler("PlayerWon", GameManagerEventHandler);
        GameEventManagerIc.AddHandler("PlayerLost", GameManagerEventHandler);
    }
    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("EnqueueSceneSwitch", GameManagerEventHandler);
        GameEventManagerIc.RemoveHandler("SaveGame", GameManagerEventHandler);
        GameEventManagerIc.RemoveHandler("LoadGame", GameManagerEventHandler);
        GameEventManagerIc.RemoveHandler("PlayerWon", GameManagerEventHandler);
        GameEventManagerIc.RemoveHandler("PlayerLost", GameManagerEventHandler);
    }
    // Handler for events this handler is subscribed to
    void GameManagerEventHandler(GameEventIc pEvent)
    {
        // We care about these events, handle them
        if (pEvent.mEventType == "EnqueueSceneSwitch")
        {
            // pEventData is an array of objects,
            // the first index is a string with the new scene to load
            var vData = ((object[])pEvent.mEventData);
            string vLevelName = (string)vData[0];

            // UPDATE THE STATE INTERNALLY
            if (vLevelName == "Game" ||
                vLevelName == "MiniGames" ||
                vLevelName.Contains("HiddenObject") == true)
            {
                mState = GameState.GamePlay;
            }
            else if (vLevelName == "MainMenu")
            {
                mState = GameState.MainMenu;
            }
            else if (vLevelName == "Logo")
            {
                mState = GameState.Loading;
            }
            else if (vLevelName == "Credits")
            {
                mState = GameState.Credits;
            }
            else if(vLevelName == "Tower")
            {
                _LoadSaveGame(); //refresh game data - because game data has current level number
                mState = GameState.Tower;
            }
            else if(vLevelName == "Cutscene" || vLevelName == "EndScene")
            {
                mState = GameState.CutScene;
            }

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Pointer);
            SceneManager.LoadScene(vLevelName);
        }
        else if (pEvent.mEventType == "SaveGame")
        {
            // whether the player won the level comes from the play stats
            SaveGame(mGameData.mPlayStats.mLevelWon);
        }
        else if (pEvent.mEventType == "LoadGame")
        {
            _LoadSaveGame();

            if (PlayerPrefs.HasKey("EditorPlayFile") == true)
            {
                LoadGameStartValuesFromEditor();
            }
        }
        else if (pEvent.mEventType == "PlayerWon")
        {
            if (mGameData.mCurrentLevel < mGameData.mPlayStats.mPlrSaveData.mCurLevel)
            {
                return;
            }

            //overwrite current level selected saved in player data so it has the next level of the current set
            mGameData.mPlayStats.mPlrSaveData.mCurLevel = mGameData.mCurrentLevel + 1;
            if (mGameData.mPlayStats.mPlrSaveData.mCurLevel >= GetTotalLevels())
            {
                //whole tower completed - show game end
                mGameData.mPlayStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene = true;
                mGameData.mPlayStats.mPlrSaveData.mShowEndCutScene = true;
                mGameData.mPlayStats.mPlrSaveData.mPlayerStats.mWholeTowerScroll = true;
                mGameData.mPlayStats.mPlrSaveData.mCurLevel = 0;
            }
        }
    }
    public static void TempSkipLevel()
    {
        _mInstance.mGameData.mPlayStats.mPlrSaveData.mCurLevel++;
        _mInstance.mGameData.mCurrentLevel = _mInstance.mGameData.mPlayStats.mPlrSaveData.mCurLevel;
    }
    #endregion

    #region SaveLoad Functions
    public void _LoadSaveGame()
    {
        //Load file into save manager
        string lCurProfile = PlrProfileManager.GetCurrentProfile();
        PlrProfileManager.PlayerProfileData lProfile = PlrProfileManager.GetPlrProfile(lCurProfile);
        SaveGameManager.LoadSave(lProfile.mSaveFileName);

        if (SaveGameManager.IsSaveLoaded() == false)
        {
            SaveGameManager.CreateSaveData(lCurProfile, lProfile.mSaveFileName);
            SaveGameManager.Save();
        }

        //Transfer data from save manager to local - with error checks
        PlayerSaveDataIc lData = SaveGameManager.GetSaveData();

        if (lData.mCurLevel <= 0) { lData.mCurLevel = 0; }
        if (lData.mCurLevel >= LevelDataMananger.GetLevelSetNumLevels(GetLevelFilePath())) { lData.mCurLevel = 0; }

        if (lData.mTutorialSteps == null) { lData.mTutorialSteps = new List<bool>(); } 
        if (lData.mHOGHelpCheck == null || lData.mHOGHelpCheck.Length < 3) { lData.mHOGHelpCheck = new bool[3]; }

        if (lData.mTutorialSteps.Count < 20)
        {
            lData.mTutorialSteps.Capacity = 20;
            for (int lC = 0; lC < 20; lC++)
            {
                lData.mTutorialSteps.Add(false);
            }
        }

        try
        {
            mGameData.mPlayStats.PartialReset();
            mGameData.mPlayStats.mPlrSaveData = lData.Clone();
        }
        catch (Exception e)
        {
            GenLog.LogError("{0}.LoadSaveGame(): Playstats Error: {1}", GetType().FullName, e.Message);
        }

        mGameData.mCurrentLevel = lData.mCurLevel;
    }

    public void SaveGame(bool pGameWon)
    {
        if(mGameData.mGameType == GameTypes.HOG)
        {
            if (pGameWon == true)
            {
                HOGPlayStatsManager.CopyStatsToSaveGameOnWin();
            }
            else
            {
                HOGPlayStatsManager.CopyStatsToSaveGameOnLoss();
            }
        }
        else if (mGameData.mGameType == GameTypes.FIND_DIFFERENCES ||
                 mGameData.mGameType == GameTypes.JIGSAW ||
                 mGameData.mGameType == GameTypes.MEMORY ||
                 mGameData.mGameType == GameTypes.SLIDER)
        {
            if(pGameWon == true)
            {
                MiniGamePlaystatsManager.CopyStatsToSaveGameOnWin();
            }
            else
            {
                MiniGamePlaystatsManager.CopyStatsToSaveGameOnLoss();
            }
        }
        else
        {
            if (pGameWon == true)
            {
                PlayStatsManagerIc.CopyStatsToSaveGameOnWin();
            }
            else
            {
                PlayStatsManagerIc.CopyStatsToSaveGameOnLoss();
            }
        }
        

        //will copy 'new' game save data to 'current' save file so it is written out
        SaveGameManager.SetSaveData(mGameData.mPlayStats.mPlrSaveData);
        SaveGameManager.Save();
    }
    void UpdateCurrentLevelI(int pCurrentLevel)
    {
        mGameData.mCurrentLevel = pCurrentLevel;
    }
    public static void UpdateCurrentLevel(int pCurrentLevel)
    {
        _mInstance.UpdateCurrentLevelI(pCurrentLevel);
    }
    #endregion

    #region Global Functions
    public static void GamePause(bool pPause)
    {
        LevelData lLvlData = LevelDataMananger.GetLevelData(GameManagerIc.GetLevelFilePath(), GameManagerIc.GetCurDifficulty(), GameManagerIc.GetCurrentLevel());

        if (_mInstance.mState == GameState.GamePlay)
        {
            if (pPause == true)
            {
                _mInstance.mState = GameState.Paused;
                GameEventManagerIc.EnqueueEvent("GamePaused", 0);

                if (lLvlData.mGamePlayMode == GameTypes.HOG)
                {
                    HOGInputHandler.ToggleInputHandling(false);
                }
                else if (lLvlData.mGamePlayMode == GameTypes.MATCH3 ||
                        lLvlData.mGamePlayMode == GameTypes.MATCH3_PUZZLE ||
                        lLvlData.mGamePlayMode == GameTypes.MATCH3_SWIPE_ANY)
                {
                    InputHandlerIc.ToggleInputHandling(false);
                    RuneSwapAndMatch.ToggleAutoMatch(false);
                    RuneSpawner.ToggleAutoRuneFall(false);
                }
            }
        }
        else if(_mInstance.mState == GameState.Paused)
        {
            if(pPause == false)
            {
                _mInstance.mState = GameState.GamePlay;
                GameEventManagerIc.EnqueueEvent("GameUnpaused", 0);
                if (lLvlData.mGamePlayMode == GameTypes.HOG)
                {
                    HOGInputHandler.ToggleInputHandling(true);
                }
                else if (lLvlData.mGamePlayMode == GameTypes.MATCH3 ||
                       lLvlData.mGamePlayMode == GameTypes.MATCH3_PUZZLE ||
                       lLvlData.mGamePlayMode == GameTypes.MATCH3_SWIPE_ANY)
                {
                    InputHandlerIc.ToggleInputHandling(true);
                    RuneSwapAndMatch.ToggleAutoMatch(true);
                    RuneSpawner.ToggleAutoRuneFall(true);
                }
            }
        } 
    } //end GamePause()

    void LoadGameStartValuesFromEditor()
    {
        string lPath = PlayerPrefs.GetString("EditorPlayFile");
        SetLevelFilePath(lPath);
        LevelDataMananger.LoadLevels(lPath);       

        mGameData.mCurrentLevel = PlayerPrefs.GetInt("EditorPlayLevel");

        int lDiff = PlayerPrefs.GetInt("EditorPlayDifficulty", 0);
        SetCurDifficulty(lDiff);

        int lWinCond = (int)PlayerPrefs.GetInt("EditorWinningCond", 1);
        SetWinCondition((GameWinningCondition)lWinCond);

        int lLosingCond = (int)PlayerPrefs.GetInt("EditorLosingCond", 1);
        SetLoseCondition((GameLoseCondition)lLosingCond);
    }
    #endregion

    #region Getters and Setters
    public static bool IsInstantiated()
    {
        if (_mInstance == null)
        {
            return false;
        }

        return true;
    }
    public static bool IsGamePaused()
    {
        if (_mInstance != null)
        {
            return _mInstance.mState == GameState.Paused;
        }

        return false;
    }
    public static void LoadSaveGame()
    {
        _mInstance._LoadSaveGame();
    }
    public static GameManagerIc GetInstance()
    {
        return _mInstance;
    }
    public static GameManagerIc.GameState GetGameState()
    {
        return _mInstance.mState;
    }
    public static int GetCurrentLevel()
    {
        if (_mInstance.mGameData != null)
        {
            return _mInstance.mGameData.mCurrentLevel;
        }

        return -1;
    }
    public static PlayStatsIc GetPlayStats()
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mPlayStats;
            }
        }

        return null;
    }
    public static GameLoseCondition GetLoseCondition()
    {
        GameLoseCondition lCond = GameLoseCondition.MOVES;
#if DEV_BUILD
        lCond = GameLoseCondition.TIMED;
#endif

        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mLoseCond;
            }
        }

        return lCond;
    }
    public static void SetLoseCondition(GameLoseCondition pCond)
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                _mInstance.mGameData.mLoseCond = pCond;
            }
        }
    }
    public static GameTypes GetGameType()
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mGameType;
            }
        }

        return GameTypes.MATCH3;
    }
    public static void SetGameType(GameTypes pType)
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                _mInstance.mGameData.mGameType = pType;
            }
        }
    }

    public static GameWinningCondition GetWinCondition()
    {
        GameWinningCondition lCond = GameWinningCondition.NONE;
#if DEV_BUILD
        lCond = GameWinningCondition.NONE;
#endif

        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mWinCond;
            }
        }

        return lCond;
    }
    public static void SetWinCondition(GameWinningCondition pCond)
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                _mInstance.mGameData.mWinCond = pCond;
            }
        }
    }

    public static string GetLevelFilePath()
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mLevelPath;
            }
        }
        return string.Empty;
    }
    public static void SetLevelFilePath(string pLvlPath)
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                _mInstance.mGameData.mLevelPath = pLvlPath;
            }
        }
    }

    public static int GetCurDifficulty()
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                return _mInstance.mGameData.mCurrentDifficulty;
            }
        }
        return 0;
    }
    public static void SetCurDifficulty(int pDifficulty)
    {
        if (_mInstance != null)
        {
            // NOTE: these shouldn't be null, however make sure we handle this just in case
            if (_mInstance.mGameData != null)
            {
                _mInstance.mGameData.mCurrentDifficulty = pDifficulty;
            }
        }
    }

    public static int GetTotalLevels()
    {
        return LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath());
    }
    #endregion
}
