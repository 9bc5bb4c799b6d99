/*
 * Plays sound effects and switches music in response to named gameplay events from
 * GameEventManagerIc. Start subscribes one handler to a fixed list of event names, and OnDestroy
 * unsubscribes the same list. Every event goes through PlayStatsEventHandler, which branches on
 * the event name, casts the payload to the type that event carries, and picks a clip. Some
 * branches read shared state from GameManagerIc.GetPlayStats(): the auto-match counter sets how
 * strong a chain sound is, and the saved music index sets the next game track. PlayBegins must run
 * before PlayerWon or PlayerLost, because those fade the track name that PlayBegins records.
 */
using UnityEngine;

public class PlayerSfxMusic : MonoBehaviour
{
    /// <summary>
    /// Basic match sounds; one is picked at random for swipe matches and for the first few
    /// automatic matches.
    /// </summary>
    private string[] mSfxNamesArray1 = { "sfx_combine1",
	                                     "sfx_combine2",
                                         "sfx_combine3"};

    /// <summary>
    /// Chain sounds in rising order; the handler uses them by fixed index 0, 1 and 2 as the
    /// auto-match count grows, so the order matters and the array needs at least three entries.
    /// </summary>
    private string[] mSfxNamesArray2 = { "sfx_combine_chain1", "sfx_combine_chain2", "sfx_combine_chain3" };

    // Start is called before the first frame update
    void Start()
    {
        // Subscribing in Start and unsubscribing in OnDestroy ties the handlers to this
        // component's lifetime.
        AddEventHandlers();
    }

    /// <summary>
    /// Without this, the event manager could keep calling the handler after the component is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        RemoveEventHandlers();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Every name here routes to the same handler. A name added here but not handled in
    /// PlayStatsEventHandler is received and ignored, and it must also be added to
    /// RemoveEventHandlers.
    /// </summary>
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("MatchMadeOnSwipe", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("MatchMadeAuto", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("RuneRemoved", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("SquareFlipped", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("SquareFlippedClear", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("TridentButtonClicked", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("TridentFilled", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("TridentUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("TridentNotUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ShuffleButtonClicked", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ShuffleFilled", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ShuffleUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ShuffleNotUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("BoardSlidingIn", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("StartRemoveBoard", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ClickOnRune", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("RuneSwapBegin", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("RuneSwapUndo", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("RuneShineBegin", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("PlayBegins", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("PlayerWon", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("PlayerLost", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("RuneAnimInFinished", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("GameEndFireworksStart", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("MemoryCardsMatched", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("JigsawPiecePlaced", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("SliderMoved", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.AddHandler("ApplyTileEffect", new GameEventHandler(PlayStatsEventHandler));
    }

    /// <summary>
    /// Must list the same names as AddEventHandlers. Each call builds a new delegate; .NET
    /// delegates for the same method on the same instance compare equal, so removal can match the
    /// one added, if GameEventManagerIc matches handlers by equality.
    /// </summary>
    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("MatchMadeOnSwipe", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("MatchMadeAuto", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("RuneRemoved", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("SquareFlipped", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("SquareFlippedClear", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("TridentButtonClicked", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("TridentFilled", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("TridentUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("TridentNotUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleButtonClicked", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleFilled", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleNotUsed", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("BoardSlidingIn", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("StartRemoveBoard", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ClickOnRune", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("RuneSwapBegin", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("RuneSwapUndo", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("RuneShineBegin", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("PlayBegins", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("PlayerWon", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("PlayerLost", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("RuneAnimInFinished", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("GameEndFireworksStart", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("MemoryCardsMatched", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("JigsawPiecePlaced", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("SliderMoved", new GameEventHandler(PlayStatsEventHandler));
        GameEventManagerIc.RemoveHandler("ApplyTileEffect", new GameEventHandler(PlayStatsEventHandler));
    }

    /// <summary>
    /// One long if/else chain on the event name, so at most one branch runs per event. Each branch
    /// casts mEventData to the type that event carries; if an event arrives with a different
    /// payload type, the cast throws.
    /// </summary>
    void PlayStatsEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "MatchMadeOnSwipe")
        {
            RuneMatchResult matchResult = (RuneMatchResult)pEvent.mEventData;
            // The rune ID of the match decides which sound plays: ID 1 gets its own sound, and any
            // other ID gets a random basic combine sound.
            int iRuneID = HelpersGame.GetMatchedRuneID(matchResult);

            if (iRuneID != 1)
            {
                // Unity's integer Random.Range excludes the upper bound, so this gives 0, 1 or 2
                // for the three-entry array and never indexes past its end.
                int numSfx = UnityEngine.Random.Range(0, mSfxNamesArray1.Length);
                AudioManager.PlaySfx(mSfxNamesArray1[numSfx], -1, .125f);
            }
            else if (iRuneID == 1)
            {
                AudioManager.PlaySfx("sfx_combine_anystone", -1);
            }
        }
        else if (pEvent.mEventType == "MatchMadeAuto")
        {
            RuneMatchResult matchResult = (RuneMatchResult)pEvent.mEventData;
            int iRuneID = HelpersGame.GetMatchedRuneID(matchResult);

            // A match whose rune ID is 25 plays only the bomb sound and returns early, so it
            // neither reads nor depends on the chain counter.
            if (iRuneID == 25)
            {
                AudioManager.PlaySfx("sfx_bomb", -1);
                return;
            }

            PlayStatsIc playStats = GameManagerIc.GetPlayStats();

            // The auto-match count picks the sound: counts 0 to 2 give a random basic sound, 3 and
            // 4 give chain sound 0, and 5 to 7 give chain sound 1. Because the checks run in
            // order, only a count of exactly 10 reaches the max-chain sound; counts 8, 9 and 11
            // and up all fall to chain sound 2.
            if (playStats.mAutoMatchCount < 3)
            {
                int numSfx = UnityEngine.Random.Range(0, mSfxNamesArray1.Length);
                AudioManager.PlaySfx(mSfxNamesArray1[numSfx], -1, .125f);
            }
            else if (playStats.mAutoMatchCount < 5)
            {
                AudioManager.PlaySfx(mSfxNamesArray2[0], -1, .125f);
            }
            else if (playStats.mAutoMatchCount < 8)
            {
                AudioManager.PlaySfx(mSfxNamesArray2[1], -1, .125f);
            }
            else if (playStats.mAutoMatchCount == 10)
            {
                AudioManager.PlaySfx("sfx_max_chain", -1, .125f);
            }
            else
            {
                AudioManager.PlaySfx(mSfxNamesArray2[2], -1, .125f);
            }
        }
        else if (pEvent.mEventType == "RuneRemoved")
        {
            Rune.RuneData runeData = (Rune.RuneData)pEvent.mEventData;

            // The flag bits are tested in order 16, then 4, then 8, and only the first match
            // plays. A rune with bits 4 and 8 both set plays the launch sound once.
            if ((runeData.mFlags & 16u) == 16u)
            {
                string[] exploSfxArray = new string[] { "sfx_fireworks_explo_1", "sfx_fireworks_explo_2" };
                int numExploSfx = UnityEngine.Random.Range(0, exploSfxArray.Length);
                AudioManager.PlaySfx(exploSfxArray[numExploSfx], 2);
            }
            else if ((runeData.mFlags & 4u) == 4u)
            {
                AudioManager.PlaySfx("sfx_fireworks_launch", 3);
            }
            else if ((runeData.mFlags & 8u) == 8u)
            {
                AudioManager.PlaySfx("sfx_fireworks_launch", 3);
            }
            else if (runeData.IsSetProperty(16))
            {
                AudioManager.PlaySfx("sfx_combine_all", 1, 0.05f);
            }
            else if (runeData.mRuneID == 2)
            {
                AudioManager.PlaySfx("sfx_colour_destroyer");
            }

            // This chain is independent of the one above, so one removed rune can play two sounds;
            // for example, a rune with flag bit 16 and ID 3 plays a fireworks explosion and the
            // bomb sound.
            if (runeData.mRuneID == 3)
            {
                AudioManager.PlaySfx("sfx_bomb", -1);
            }
            else if (runeData.mRuneID == 4)
            {
                AudioManager.PlaySfx("sfx_bomb_big");
            }
        }
        else if (pEvent.mEventType == "SquareFlipped")
        {
            // The payload is an object array whose first element is the square's previous type;
            // other types not listed here play nothing.
            object[] flipData = (object[])pEvent.mEventData;

            SquareType squareType = ((SquareType)flipData[0]);

            // Each obstacle type has a once and a twice variant, and both variants share the same
            // sound.
            if (squareType == SquareType.STICKY ||
                squareType == SquareType.STICKY_TWICE)
            {
                AudioManager.PlaySfx("sfx_stone_unchained");
            }
            else if (squareType == SquareType.OBSTRUCTED ||
                        squareType == SquareType.OBSTRUCTED_TWICE)
            {
                AudioManager.PlaySfx("sfx_square_flipped_destroyer");
            }
            else if (squareType == SquareType.STAR_ESSENCE_COVERED)
            {
                AudioManager.PlaySfx("sfx_whoosh_small");
            }
            else if (squareType == SquareType.STAR_ESSENCE)
            {
                AudioManager.PlaySfx("sfx_magic_dust");
            }
            else if (squareType == SquareType.INVISIBLE)
            {
                AudioManager.PlaySfx("sfx_whoosh_small");
            }
            else if (squareType == SquareType.LOCK_HOLY_WATER ||
                        squareType == SquareType.LOCK_RUNE_NORMAL)
            {
                AudioManager.PlaySfx("sfx_magic_happens");
            }
        }
        else if (pEvent.mEventType == "SquareFlippedClear")
        {
            // Same array layout as SquareFlipped, and only the EXPLODER type produces a sound
            // here.
            object[] flipData = (object[])pEvent.mEventData;

            SquareType squareType = ((SquareType)flipData[0]);
            Square square = (Square)flipData[1];

            if (squareType == SquareType.EXPLODER)
            {
                AudioManager.PlaySfx("sfx_bomb", 10, 0.1f);
            }
        }
        else if (pEvent.mEventType == "TridentButtonClicked")
        {
            AudioManager.PlaySfx("sfx_activate_trident", -1);
        }
        else if (pEvent.mEventType == "TridentFilled")
        {
            AudioManager.PlaySfx("sfx_trident_charged", -1);
        }
        else if (pEvent.mEventType == "TridentUsed")
        {
            AudioManager.PlaySfx("sfx_trident_destroys_stone", -1);
        }
        else if (pEvent.mEventType == "TridentNotUsed")
        {
        }
        else if (pEvent.mEventType == "ShuffleButtonClicked")
        {
            AudioManager.PlaySfx("sfx_shuffle_clicked", -1);
        }
        else if (pEvent.mEventType == "ShuffleFilled")
        {
            AudioManager.PlaySfx("sfx_shuffle_charged", -1);
        }
        else if (pEvent.mEventType == "ShuffleUsed")
        {
            AudioManager.PlaySfx("sfx_shuffle_used", -1);
        }
        else if (pEvent.mEventType == "ShuffleNotUsed")
        {
        }
        else if (pEvent.mEventType == "BoardSlidingIn")
        {
            // The event data must be a boxed float, and it is passed straight through as PlaySfx's
            // third argument.
            float t = (float)pEvent.mEventData;
            AudioManager.PlaySfx("sfx_board_slidein", -1, t);
        }
        else if (pEvent.mEventType == "StartRemoveBoard")
        {
            AudioManager.PlaySfx("sfx_board_slideout", -1, .1f);
        }
        else if (pEvent.mEventType == "ClickOnRune")
        {
            AudioManager.PlaySfx("sfx_gem_clicked", -1);
        }
        else if (pEvent.mEventType == "RuneSwapBegin")
        {
        }
        else if (pEvent.mEventType == "RuneSwapUndo")
        {
            AudioManager.PlaySfx("sfx_swap_failed", -1);
        }
        else if (pEvent.mEventType == "RuneShineBegin")
        {
            AudioManager.PlaySfx("sfx_shine_swoosh", -1, 0.2f);
        }
        else if (pEvent.mEventType == "PlayBegins")
        {
            // Every known non-game track is faded with the same time and a true flag before the
            // game track starts, whichever of them is actually playing.
            float fadeOutTime = 0.5f;
            AudioManager.Fade("menu", fadeOutTime, true);
            AudioManager.Fade("map", fadeOutTime, true);
            AudioManager.Fade("village", fadeOutTime, true);
            AudioManager.Fade("Loading", fadeOutTime, true);
            AudioManager.Fade("VictoryMusic", fadeOutTime, true);
            AudioManager.Fade("cutscene", fadeOutTime, true);

            string[] gameMusicNames = { "GameMusic1",
                                        "GameMusic2",
                                        "GameMusic3",
                                        "GameMusic4"};

            PlayStatsIc playStats = GameManagerIc.GetPlayStats();
            // The game track rotates on each play and the index is saved between sessions. For
            // example, a stored index of 1 gives GameMusic3, and a stored 3 gives 4, which exceeds
            // the last index and wraps to 0.
            int iCurrGameMusicIx = playStats.mPlrSaveData.mPlayerStats.mLastGameMusicIx;
            int iNextGameMusicIx = iCurrGameMusicIx + 1;

            if (iNextGameMusicIx > gameMusicNames.Length - 1)
            {
                iNextGameMusicIx = 0;
            }
            // The new track is started and then faded with a false flag, the opposite flag from
            // the fades above, and it is done over the same 0.5 seconds.
            AudioManager.PlayMusic(gameMusicNames[iNextGameMusicIx], false);
            AudioManager.Fade(gameMusicNames[iNextGameMusicIx], 0.5f, false);
            // Both the index and the name are stored. The index drives the next rotation, and the
            // name is what PlayerWon and PlayerLost use to fade this exact track.
            playStats.mPlrSaveData.mPlayerStats.mLastGameMusicIx = iNextGameMusicIx;
            playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr = gameMusicNames[iNextGameMusicIx];

            // The updated save data is handed to SaveGameManager and written immediately, so the
            // rotation position holds even if the level is not finished.
            SaveGameManager.SetSaveData(playStats.mPlrSaveData);
            SaveGameManager.Save();
        }
        else if (pEvent.mEventType == "PlayerWon")
        {
            // The jingle and the voice line use different third arguments, 0.5 and 1.5, so the two
            // are not triggered with the same values.
            AudioManager.PlaySfx("sfx_LevelComplete", -1, .5f);
            AudioManager.PlaySfx("voice_level_complete", -1, 1.5f);
            PlayStatsIc playStats = GameManagerIc.GetPlayStats();
            // Depends on PlayBegins having stored a track name earlier; the fade uses whatever
            // name is in the save data.
            AudioManager.Fade(playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true);
        }
        else if (pEvent.mEventType == "PlayerLost")
        {
            AudioManager.PlaySfx("sfx_game_over", -1);
            AudioManager.PlaySfx("voice_game_over", -1, .5f);
            PlayStatsIc playStats = GameManagerIc.GetPlayStats();
            AudioManager.Fade(playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true);
        }
        else if (pEvent.mEventType == "RuneAnimInFinished")
        {
            AudioManager.PlaySfx("sfx_level_start", -1, 0.1f);
        }
        else if (pEvent.mEventType == "GameEndFireworksStart")
        {
            AudioManager.PlaySfx("sfx_fireworks_explo_1", 2);
        }
        else if (pEvent.mEventType == "MemoryCardsMatched" ||
                 pEvent.mEventType == "JigsawPiecePlaced" ||
                 pEvent.mEventType == "SliderMoved" )
        {
            AudioManager.PlaySfx("sfx_combine_anystone", -1, .1f);
        }
        else if (pEvent.mEventType == "ApplyTileEffect")
        {
            // The payload layout is the same as the square-flip events: the square type first,
            // then the triggering square.
            object[] data = (object[])pEvent.mEventData;
            SquareType squareType = (SquareType)data[0];
            Square triggeringSquare = (Square)data[1];

            // Only STAR_ESSENCE and the four spear-thrower directions make a sound; any other tile
            // effect falls through the switch silently.
            switch (squareType)
            {
                case SquareType.STAR_ESSENCE:
                    AudioManager.PlaySfx("sfx_combine_anystone", -1, .1f);
                    break;
                case SquareType.SPEAR_THROWER_UP:
                case SquareType.SPEAR_THROWER_RIGHT:
                case SquareType.SPEAR_THROWER_BOT:
                case SquareType.SPEAR_THROWER_LEFT:
                {
                    // All four directions play both a trigger sound and a launch sound, with the
                    // launch sound given 0.3 as its third argument.
                    AudioManager.PlaySfx("sfx_spearthrower_triggered");
                    AudioManager.PlaySfx("sfx_spear_launch", -1, 0.3f);
                }
                break;
            }
        }
    }
}
