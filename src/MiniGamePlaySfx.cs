/*
 * Plays sound effects and switches music in response to game events. One handler is registered for
 * every event name in Start and removed in OnDestroy, and it dispatches on the event type string.
 * Most events play a single clip. PlayBegins fades the other music tracks and starts the jigsaw
 * track, while a win or loss fades the jigsaw track with the same flag used for the other tracks.
 */
using UnityEngine;

public class MiniGamePlaySfx : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		AddEventHandlers();
	}
	
	void OnDestroy ()
	{
		RemoveEventHandlers();
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	/// <summary>
	/// Each name added here must also appear in RemoveEventHandlers with the same handler, so the
	/// two lists must match name for name.
	/// </summary>
	void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler("BoardSlidingIn", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SfxRemoveBoard", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("PlayBegins", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("PlayerWon", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("PlayerLost", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MemoryCardClicked", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MemoryCardsMatched", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawPieceDropped", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawPiecePlaced", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawPieceDragged", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SliderClicked", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SliderMoveBegin", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SlideMoveObstructed", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("PlaySfxLevelStart", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawDecomposed", PlayStatsEventHandler);
	}
	void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler("BoardSlidingIn", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SfxRemoveBoard", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("PlayBegins", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("PlayerWon", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("PlayerLost", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MemoryCardClicked", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MemoryCardsMatched", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawPieceDropped", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawPiecePlaced", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawPieceDragged", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SliderClicked", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SliderMoveBegin", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SlideMoveObstructed", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("PlaySfxLevelStart", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawDecomposed", PlayStatsEventHandler);
	}
	
	/// <summary>
	/// The handler checks the event type against one name after another; a type that matches no
	/// branch does nothing.
	/// </summary>
	void PlayStatsEventHandler(GameEventIc pEvent)
	{
		if (pEvent.mEventType == "BoardSlidingIn")
		{
			// The event data must be a boxed float, because unboxing a boxed int or double throws
			// InvalidCastException.
			float lSlideTime = (float)pEvent.mEventData;
			
			AudioManager.PlaySfx("sfx_board_slidein", -1, lSlideTime);
		}
		else if (pEvent.mEventType == "SfxRemoveBoard")
		{
			AudioManager.PlaySfx("sfx_board_slideout", -1, 0.1f);
		}
		else if (pEvent.mEventType == "PlayBegins")
		{
			// MiniGameManager enqueues PlayBegins once the board is built. The other tracks get
			// the flag true and the jigsaw track gets false, the same pairing MiniGameManager uses
			// when it restarts the music.
			float fadeTime = 0.5f;
			AudioManager.Fade("menu", fadeTime, true, 0.0f);
			AudioManager.Fade("map", fadeTime, true, 0.0f);
			AudioManager.Fade("village", fadeTime, true, 0.0f);
			AudioManager.Fade("Loading", fadeTime, true, 0.0f);
			AudioManager.Fade("VictoryMusic", fadeTime, true, 0.0f);
			AudioManager.PlayMusic("jigsaw", false, 0.0f);
			AudioManager.Fade("jigsaw", 0.5f, false, 0.0f);
		}
		else if (pEvent.mEventType == "PlayerWon")
		{
			// PlayerWon and PlayerLost come from MiniGameManager.GameEnded; both fade the jigsaw
			// track with the flag the other tracks get when play begins.
			AudioManager.PlaySfx("sfx_LevelComplete", -1, 0.5f);
			AudioManager.PlaySfx("voice_level_complete", -1, 1.5f);
			AudioManager.Fade("jigsaw", 0.5f, true, 0.0f);
		}
		else if (pEvent.mEventType == "PlayerLost")
		{
			AudioManager.PlaySfx("sfx_game_over", -1, 0.0f);
			AudioManager.PlaySfx("voice_game_over", -1, 0.5f);
			AudioManager.Fade("jigsaw", 0.5f, true, 0.0f);
		}
		else if (pEvent.mEventType == "JigsawDecomposed")
		{
			AudioManager.PlaySfx("sfx_dialog_disappears_whoosh", -1, 0.1f);
		}
		else if (pEvent.mEventType == "JigsawPieceDragged")
		{
			AudioManager.PlaySfx("sfx_ObjectPickup", -1, 0.0f);
		}
		else if (pEvent.mEventType == "JigsawPieceDropped")
		{
			AudioManager.PlaySfx("sfx_jigsaw_drop", -1, 0.0f);
		}
		else if (pEvent.mEventType == "JigsawPiecePlaced")
		{
			AudioManager.PlaySfx("sfx_jigsaw_placesuccess", -1, 0.0f);
		}
		else if (pEvent.mEventType == "SliderClicked")
		{
			AudioManager.PlaySfx("sfx_jigsaw_click", -1, 0.0f);
		}
		else if (pEvent.mEventType == "SliderMoveBegin")
		{
			AudioManager.PlaySfx("sfx_jigsaw_grab", -1, 0.0f);
		}
		else if (pEvent.mEventType == "SlideMoveObstructed")
		{
			AudioManager.PlaySfx("sfx_slider_move_failed", -1, 0.1f);
		}
		else if (pEvent.mEventType == "MemoryCardClicked")
		{
			// This uses the same clip as a dragged jigsaw piece, but with 0.1 instead of 0.0 as
			// the last argument.
			AudioManager.PlaySfx("sfx_ObjectPickup", -1, 0.1f);
		}
		else if (pEvent.mEventType == "MemoryCardsMatched")
		{
			AudioManager.PlaySfx("sfx_combine_anystone", -1, 0.1f);
		}
		else if (pEvent.mEventType == "MemoryCardsNotMatched")
		{
			AudioManager.PlaySfx("sfx_cannot_do", -1, 0.1f);
		}
		else if (pEvent.mEventType == "PlaySfxLevelStart")
		{
			AudioManager.PlaySfx("sfx_level_start", -1, 0.1f);
		}
	}
}
