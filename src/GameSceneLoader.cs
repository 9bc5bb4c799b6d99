/*
 * Picks the next scene when a level starts or ends and asks GameManagerIc to load it. A single
 * instance survives scene loads and listens for "BeginGame" and "EndCurrentGame". For each event
 * it chooses a scene name from the save flags and the current level's data, then waits for the
 * delay carried in the event data. After that wait it enqueues "EnqueueSceneSwitch", which
 * GameManagerIc handles by setting its state and loading the scene.
 */
using UnityEngine;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class GameSceneLoader : MonoBehaviour {

    private static GameSceneLoader _mInstance = null;

    #region Member Variables

    /// <summary>
    /// Serialized scene names for hidden-object levels, indexed by the level's mLoseVals[0].
    /// </summary>
    public string[] HOGSceneNames;

    #endregion

    #region Start up functions
    void Awake()
    {
        // A second copy, such as one in a later scene, destroys itself so the first loader keeps
        // handling the events.
        if (_mInstance != null)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        _mInstance = this;
        DontDestroyOnLoad(this);
    }
    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    // Use this for initialization
    void Start ()
    {
        AddEventHandlers();
    }

    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("BeginGame", GameManagerEventHandler);
        GameEventManagerIc.AddHandler("EndCurrentGame", GameManagerEventHandler);
    }
    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("BeginGame", GameManagerEventHandler);
        GameEventManagerIc.RemoveHandler("EndCurrentGame", GameManagerEventHandler);
    }

    // Handler for events this handler is subscribed to
    void GameManagerEventHandler(GameEventIc pEvent)
    {
        // We care about these events, handle them
        if (pEvent.mEventType == "BeginGame")
        {
            // the value of mEventData is the delay before the scene switch
            PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();

            string lLvlStr = "Cutscene";
            // The start cutscene plays only when the save asks for it and no editor play file is
            // set; otherwise the level's own scene is chosen.
            if (lPlayStats.mPlrSaveData.mShowStartCutScene == false ||
                PlayerPrefs.HasKey("EditorPlayFile") == true)
            {
                LevelData lLvlData = LevelDataMananger.GetLevelData(GameManagerIc.GetLevelFilePath(), GameManagerIc.GetCurDifficulty(), GameManagerIc.GetCurrentLevel());
                // The game type is stored on GameManagerIc so that SaveGame later copies stats
                // through the matching stats manager.
                GameManagerIc.SetGameType(lLvlData.mGamePlayMode);

                lLvlStr = "Game";
                switch (lLvlData.mGamePlayMode)
                {
                    case GameTypes.HOG:
                        // Hidden-object levels use the first lose value as a scene index; the cast
                        // truncates, so 2.0 selects HOGSceneNames[2], and the value must be below
                        // the array length.
                        int lSceneIx = (int)lLvlData.mLoseVals[0];
                        lLvlStr = HOGSceneNames[lSceneIx];
                        break;
                    case GameTypes.JIGSAW:
                    case GameTypes.SLIDER:
                    case GameTypes.MEMORY:
                        lLvlStr = "MiniGames";
                        break;
                }
            }
            else
            {
                // regardless of whether they start or not, we need to set the flag to false in the save file
                lPlayStats.mPlrSaveData.mShowStartCutScene = false;
                // Saving right away keeps the cutscene from playing again even if the player quits
                // before the level ends.
                SaveGameManager.SetSaveData(lPlayStats.mPlrSaveData);
                SaveGameManager.Save();
            }

            // Change the scene
            StartCoroutine(EnqueueSceneSwitchWithDelay((float)pEvent.mEventData, lLvlStr));
        }
        else if (pEvent.mEventType == "EndCurrentGame")
        {
            // the value of mEventData is the delay before the scene switch
            PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();

            string lLvlStr = "Tower";
            // With the end cutscene flag set, "EndScene" is loaded instead of "Tower" and the flag
            // is cleared and saved, so the ending shows once.
            if (lPlayStats.mPlrSaveData.mShowEndCutScene == true)
            {
                lLvlStr = "EndScene";

                lPlayStats.mPlrSaveData.mShowEndCutScene = false;
                SaveGameManager.SetSaveData(lPlayStats.mPlrSaveData);
                SaveGameManager.Save();
            }

            // Change the scene
            StartCoroutine(EnqueueSceneSwitchWithDelay((float)pEvent.mEventData, lLvlStr));
        }
    }
    /// <summary>
    /// mEventData must be a boxed float, because both branches cast it to float before starting
    /// this coroutine.
    /// </summary>
    IEnumerator EnqueueSceneSwitchWithDelay(float pDelay, string pSceneToLoad)
    {
        yield return new WaitForSeconds(pDelay);
        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToLoad });
    }
    #endregion
}
