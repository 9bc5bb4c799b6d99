/*
 * Plays sounds and switches music in response to hidden-object game events. At the start of play
 * it fades out the menu and loading tracks, starts the "hog" track and records it as the last game
 * music in the save data. HOGPlayHandler reads that value to restart the track when it falls
 * silent, and the win branch fades the same track.
 */
using UnityEngine;

public class HOGSfxPlayer : MonoBehaviour
{
    void Start()
    {
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Each subscription has a matching removal, which OnDestroy runs.
    /// </summary>
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("HOGObjectPicked", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("RemoveHOGListObjByID", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("PlayBegins", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("PlayerWon", PlayStatsEventHandler);
        GameEventManagerIc.AddHandler("PlayerLost", PlayStatsEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("HOGObjectPicked", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("RemoveHOGListObjByID", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("PlayBegins", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("PlayerWon", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("PlayerLost", PlayStatsEventHandler);
    }

    void PlayStatsEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "HOGObjectPicked")
        {
            AudioManager.PlaySfx("sfx_ObjectPickup", -1, 0.0f);
        }
        else if (pEvent.mEventType == "RemoveHOGListObjByID")
        {
            AudioManager.PlaySfx("sfx_activate_trident", -1, 0.0f);
        }
        else if (pEvent.mEventType == "PlayBegins")
        {
            float lFadeTime = 0.5f;
            // Fades the three non-game tracks with the same arguments that the win branch later
            // applies to the game track.
            AudioManager.Fade("menu", lFadeTime, true, 0.0f);
            AudioManager.Fade("Loading", lFadeTime, true, 0.0f);
            AudioManager.Fade("VictoryMusic", lFadeTime, true, 0.0f);

            AudioManager.PlayMusic("hog", false, 0.0f);
            AudioManager.Fade("hog", 0.5f, false, 0.0f);

            if (GameManagerIc.IsInstantiated())
            {
                PlayStatsIc lStats = GameManagerIc.GetPlayStats();
                // Saving right away stores the chosen track before play goes on.
                lStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr = "hog";
                SaveGameManager.SetSaveData(lStats.mPlrSaveData);
                SaveGameManager.Save();
            }
        }
        else if (pEvent.mEventType == "PlayerWon")
        {
            AudioManager.PlaySfx("sfx_LevelComplete", -1, 0.0f);
            AudioManager.PlaySfx("voice_level_complete", -1, 0.5f);

            PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
            // Uses the track name saved at "PlayBegins", so a change of track name needs changes
            // only there.
            AudioManager.Fade(lPlayStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true, 0.0f);
        }
        else if (pEvent.mEventType == "PlayerLost")
        {
            AudioManager.PlaySfx("sfx_game_over", -1, 0.0f);
            AudioManager.PlaySfx("voice_game_over", -1, 0.5f);
        }
    }
}
