/*
 * Runs one play session of a match-rune level as a per-frame state machine held in mState. It
 * loads the level, checks every frame for a win or a loss, and drives the end sequence: fireworks
 * or runefall, board removal, the win or lose dialog, then a fade-out. Update advances states by
 * polling, while PlayStatsEventHandler moves them forward when game events arrive. The Waiting
 * state acts as a shared delay: a caller sets mTimer and mNextState, and Update counts the timer
 * down. Static accessors reach the most recently awakened instance through _mInstance.
 */
using UnityEngine;
using System.Collections;

public class PlayHandler : MonoBehaviour
{
	public GameObject mGameWonDialog;
	public GameObject mGameLostDialog;
	public PanelFadeToBlack LevelFader;
	public RunePowersDisplay mRunePowers;
	
	/// <summary>
	/// Assigned in Awake, so the static accessors below fail until an instance has woken; a later
	/// instance replaces an earlier one.
	/// </summary>
	static PlayHandler _mInstance = null;
	private PlayState mState;
	/// <summary>
	/// The state Waiting switches to once mTimer runs out; only read while mState is Waiting.
	/// </summary>
	private PlayState mNextState;
	private PlayDataIc mPlayData;
	private float mTimer;
	/// <summary>
	/// Counts the two-second idle checks that found a match; the hint shows on the sixth, so a
	/// player idle for about twelve seconds gets one.
	/// </summary>
	private int mCountMatchDisplay;
	/// <summary>
	/// Set when the level ends with a loss or with new progress in the save; it makes the end
	/// sequence fade to black and store FadeInFromBlack so the next scene fades in.
	/// </summary>
	private bool mNeedToFade = false;
	/// <summary>
	/// Countdown before the level music is restarted while it is not playing; starts at one second,
	/// then 20 seconds between retries.
	/// </summary>
	private float mPlayingCounterMusic = 1.0f;

	public enum PlayState 
	{
		None, Waiting, Loading, GamePlay, WinDisplay, StatsDisplay,
		LooseChoice, StartRemoveBoard, RemovingBoard,
		WaitForStateChange, FadeOut, End,
		GameWon = GamePlay // the HUD shows the round's progress from GamePlay on (UIHud)
	}
	
	void Awake ()
	{
		_mInstance = this;
	}
	
	void Start ()
	{
		InitialSetup ();
		AddEventHandlers ();
		// A previous session that faded out stored 1 here, so this scene fades in from black
		// instead of appearing at once.
		if (PlayerPrefs.GetInt ("FadeInFromBlack", 0) == 1) {
			LevelFader.Fade (false, 0.5f, 0.001f);
		} else {
			LevelFader.Fade (false, 0.0f, 0.0f);
		}
		if (!TowerGenerator.IsInitialized ()) {
			TowerGenerator.Init ();
		}
		TowerGenerator.SetToCurrentPosition ();
	}
	
	void InitialSetup ()
	{
		// Input, auto rune fall and auto match stay off until Update finds the board loaded.
		TogglePausedMode (true);
		mPlayData = new PlayDataIc ();
		mState = PlayState.None;
		mNextState = PlayState.None;
		mTimer = 0.0f;
		mPlayingCounterMusic = 1.0f;
		mNeedToFade = false;
		// An inactive rune powers panel is marked as showing and faded in.
		if (!mRunePowers.gameObject.activeInHierarchy) {
			mRunePowers.mIsShowing = true;
			mRunePowers.Fade (true, 0.5f, 0.001f);
		}
	}

    void OnDestroy() {
        RemoveEventHandlers();
    }
	
	void Update ()
	{
		if (mState == PlayState.None) {
			mState = PlayState.Loading;
		} else if (mState == PlayState.Loading) {
			// if down loading board and pieces continue. Otherwise keep loading them.
			if (GameManagerIc.GetGameState () == GameManagerIc.GameState.GamePlay) {
				mState = PlayState.GamePlay;
				// get level info
				mPlayData.mLevelIx = GameManagerIc.GetCurrentLevel ();
				int currentDifficulty = GameManagerIc.GetCurDifficulty ();
				string levelFilePath = GameManagerIc.GetLevelFilePath ();
				LevelData levelData = LevelDataMananger.GetLevelData (levelFilePath, currentDifficulty, mPlayData.mLevelIx);
				mPlayData.mPlayMode = levelData.mGamePlayMode;
				mPlayData.mWinCond = levelData.mWinningCond;
				PlayStatsManagerIc.InitWinStats ();
				UIHud.Init ();
				TogglePausedMode (false);
				GameEventManagerIc.EnqueueEvent ("PlayBegins", string.Empty);
				TowerGenerator.SetTowerCoverAlpha (0.75f, 1.0f);
				TowerGenerator.ToggleObjectsForOptimizedDrawing (false);
			}
		} else if (mState == PlayState.Waiting) {
			// used as a delay timer
			mTimer -= Time.deltaTime;
			if (mTimer <= 0.0f) {
				mState = mNextState;
			}
		} else if (mState == PlayState.GamePlay) {
			// check for win / lose
			PlayStatsIc playStats = GameManagerIc.GetPlayStats ();
			// The counter only runs down while the music is silent. For example, after one silent
			// second the track starts and the counter becomes 20, so a stopped track is retried 20
			// seconds later.
			if (AudioManager.IsPlaying (playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr) == false) {
				mPlayingCounterMusic -= Time.deltaTime;
				if (mPlayingCounterMusic <= 0.0f) {
					AudioManager.PlayMusic (playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, false);
					AudioManager.Fade (playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, false);
					mPlayingCounterMusic = 20.0f;
				}
			}
			
			// Win is tested before loss, so a frame that meets both counts as a win.
			if (HasPlayerWon ()) {
				InputHandlerIc.ToggleInputHandling (false);
				mState = PlayState.Waiting;
				mNextState = PlayState.WinDisplay;
				// Three seconds pass before WinDisplay, matching the delay given to the fireworks
				// event.
				mTimer = 3.0f;
				playStats.mLevelWon = true;
				GameEventManagerIc.EnqueueEvent ("UpdateAchievement", string.Empty);
				GameEventManagerIc.EnqueueEvent ("PlayerWon", string.Empty);
				GameEventManagerIc.EnqueueEvent ("GameEndFireworks", 3.0f, playStats);
				TowerGenerator.SetTowerCoverAlpha (0.0f, 0.5f);
				PlrGameSettingsManager.PlayerGameSettingsData playerSettingsData = PlrGameSettingsManager.GetPlrSettingsData ();
				if (playerSettingsData.mGraphicsQuality > 0) {
					TowerGenerator.ToggleObjectsForOptimizedDrawing (true);
				}
				int levelFinished = GameManagerIc.GetCurrentLevel ();
				// A saved current level above the finished one means this win unlocked new
				// progress, so the exit fades to black.
				if (playStats.mPlrSaveData.mCurLevel > levelFinished) {
					mNeedToFade = true;
				}
			} else if (HasPlayerLost ()) {
				InputHandlerIc.ToggleInputHandling (false);
				mState = PlayState.Waiting;
				mNextState = PlayState.LooseChoice;
				mTimer = 0.5f;
				playStats.mLevelWon = false;
				GameEventManagerIc.EnqueueEvent ("PlayerLost", string.Empty);
				TowerGenerator.SetTowerCoverAlpha (0.0f, 0.5f);
				PlrGameSettingsManager.PlayerGameSettingsData playerSettingsData = PlrGameSettingsManager.GetPlrSettingsData ();
				if (playerSettingsData.mGraphicsQuality > 0) {
					TowerGenerator.ToggleObjectsForOptimizedDrawing (true);
				}
				mNeedToFade = true;
			} else {
				if (GameManagerIc.IsGamePaused () == false) {
					float timeSinceLastMatch = RuneSwapAndMatch.GetTimeSinceLastSwapMatch ();
					// After two seconds without a swap or match, a possible match is searched and
					// the idle clock is reset, so this runs at most once per two seconds.
					if (timeSinceLastMatch > 2.0f) {
						mCountMatchDisplay++;
						SquareInfo[] swapTilesForMatch = RuneSwapAndMatch.FindMatchForPlayer ();
						RuneSwapAndMatch.ResetTimeSinceLastSwapMatch ();
						if (swapTilesForMatch != null) {
							if (mCountMatchDisplay > 5) {
								mCountMatchDisplay = 0;
								HintMatch.ShowMatch (swapTilesForMatch [0], swapTilesForMatch [1], 0.2f);
							}
						} else {
							mCountMatchDisplay = 0;
							GameEventManagerIc.EnqueueEvent ("TridentFillImmediate", string.Empty);
							GameEventManagerIc.EnqueueEvent ("ShuffleFillImmediate", string.Empty);
						}
					}
				}
			}
		} else if (mState == PlayState.WinDisplay) {
		} else if (mState == PlayState.StatsDisplay) {
			mGameWonDialog.SetActive (true);
			mState = PlayState.WaitForStateChange;
		} else if (mState == PlayState.LooseChoice) {
			mState = PlayState.Waiting;
			mNextState = PlayState.StartRemoveBoard;
			mTimer = 1.5f;
			// Losing path: runefall starts, and 1.5 seconds later the board is removed.
			GameEventManagerIc.EnqueueEvent ("StartRunefall", 0);
		} else if (mState == PlayState.StartRemoveBoard) {
			GameEventManagerIc.EnqueueEvent ("StartRemoveBoard", 0);
			mState = PlayState.RemovingBoard;
			// RemovingBoard is a resting state; only the FinishedRemoveBoard event moves on from
			// it.
			mNextState = PlayState.RemovingBoard;
			RemoveEditorPlay ();
		} else if (mState == PlayState.FadeOut) {
			mState = PlayState.End;
		}
	}

	void AddEventHandlers ()
	{
		GameEventManagerIc.AddHandler ("GameEndFireworksEnded", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler ("FinishedRemoveBoard", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler ("StartFadeOutGame", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler ("WinDialogContinueGame", PlayStatsEventHandler);
	}

    /// <summary>
    /// Mirrors AddEventHandlers so a destroyed instance gets no further events.
    /// </summary>
    void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("GameEndFireworksEnded", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("FinishedRemoveBoard", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("StartFadeOutGame", PlayStatsEventHandler);
        GameEventManagerIc.RemoveHandler("WinDialogContinueGame", PlayStatsEventHandler);
    }

	void PlayStatsEventHandler (GameEventIc pEvent)
	{
		if (pEvent.mEventType == "GameEndFireworksEnded") {
			mState = PlayState.Waiting;
			mNextState = PlayState.StartRemoveBoard;
			mTimer = 2.5f;
		} else if (pEvent.mEventType == "FinishedRemoveBoard") {
			PlayStatsIc playStats = GameManagerIc.GetPlayStats ();
			if (playStats.mLevelWon == true) {
				mState = PlayState.Waiting;
				mNextState = PlayState.StatsDisplay;
				mTimer = 0.05f;
				GameEventManagerIc.EnqueueEvent ("SaveGame", playStats.mLevelWon);
			} else {
				GameLost ();
				GameEventManagerIc.EnqueueEvent ("SaveGame", playStats.mLevelWon);
				mState = PlayState.WaitForStateChange;
			}
		} else if (pEvent.mEventType == "StartFadeOutGame") {
			mState = PlayState.Waiting;
			mNextState = PlayState.FadeOut;
			mTimer = 0.2f;
			// With a fade the delay grows to 0.5 seconds, and the same value goes to
			// EndCurrentGame so the game ends as the fade completes.
			if (mNeedToFade) {
				mTimer = 0.5f;
				PlayerPrefs.SetInt ("FadeInFromBlack", 1);
				LevelFader.Fade (true, mTimer, 0.0f);
			}
			GameEventManagerIc.EnqueueEvent ("EndCurrentGame", mTimer);
		} else if(pEvent.mEventType == "WinDialogContinueGame") {
			// One second of delay before the tower scroll and the end of the game.
			StartCoroutine(WaitEndCurrentGame(1.0f));
		}
	}

	System.Collections.IEnumerator WaitEndCurrentGame (float pDelay)
	{
		// Without a pending fade, the tower scrolls and the wait covers both the delay and the
		// runefall time; for example, 1.0 plus 2.0 seconds waits 3.0. A pending ending cutscene
		// skips the scroll and forces a fade instead.
		if (false == mNeedToFade) {
			PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats ();
			if (false == aPlayStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene) {
				float aRunefallTime = TowerGenerator.UpdateAndScrollTower (true);
				float aDelay = pDelay + aRunefallTime;
				yield return new WaitForSeconds (aDelay);
			} else {
				mNeedToFade = true;
			}
		}
		mState = PlayState.Waiting;
		mNextState = PlayState.FadeOut;
		mTimer = 0.2f;
		if (mNeedToFade) {
			mTimer = 0.3f;
			LevelFader.Fade (true, mTimer, 0.0f);
			PlayerPrefs.SetInt ("FadeInFromBlack", 1);
			// The coroutine waits out the 0.3 second fade plus 0.4 seconds, 0.7 in all, before
			// ending the game.
			yield return new WaitForSeconds (mTimer + 0.4f);
		}
		GameEventManagerIc.EnqueueEvent ("EndCurrentGame", 0.2f);
	}

	System.Collections.IEnumerator EnqueueSceneSwitchDelayed (string pSceneToSwitchTo, float pDelay)
	{
		yield return new WaitForSeconds (pDelay);
		GameEventManagerIc.EnqueueEvent ("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
	}
	
	bool HasPlayerWon ()
	{
		GameWinningCondition winCond = GameManagerIc.GetWinCondition ();
		// NONE never wins. A condition not tested below returns true.
		if (winCond == GameWinningCondition.NONE) {
			return false;
		}
		if (winCond == GameWinningCondition.MATCH_RUNES) {
			// check if we have enough runes matched
			PlayStatsIc stats = GameManagerIc.GetPlayStats ();
			LevelData levelData = GetLevelData ();
			// Each listed rune type needs at least its paired count in mWinningRuneNumber, and an
			// empty list wins at once. For example, runes [2,5] with targets [10,4] and counts
			// {2:12, 5:3} is not yet a win.
			for (int i = 0; i < levelData.mWinningRunes.Length; ++i) {
				int runeType = levelData.mWinningRunes [i];
				if (!stats.mRunesMatchedCount.ContainsKey (runeType)
				    || stats.mRunesMatchedCount [runeType] < levelData.mWinningRuneNumber [i]) {
					return false;
				}
			}
		} else if (winCond == GameWinningCondition.CLEAR_ALL_TILES) {
			//check if we have no more tiles we have not flipped
			if (!BoardManager.AllSquaresFlipped ()) {
				return false;
			}
		} else if (winCond == GameWinningCondition.MAKE_RUNE_FALL) {
			PlayStatsIc stats = GameManagerIc.GetPlayStats ();
			LevelData levelData = GetLevelData ();
			for (int i = 0; i < levelData.mWinningRunes.Length; ++i) {
				int runeType = levelData.mWinningRunes [i];
				if (!stats.mRunesMatchedCount.ContainsKey (runeType)
				    || stats.mRunesMatchedCount [runeType] < levelData.mWinningRuneNumber [i]) {
					return false;
				}
			}
		} else if (winCond == GameWinningCondition.REACH_SCORE) {
			PlayStatsIc stats = GameManagerIc.GetPlayStats ();
			LevelData levelData = GetLevelData ();
			// For a score goal the target is stored in the first entry of mWinningRuneNumber.
			if (stats.mScore < levelData.mWinningRuneNumber [0]) {
				return false;
			}
		}
		return true;
	}
	
	bool HasPlayerLost ()
	{
		PlayStatsIc stats = GameManagerIc.GetPlayStats ();
		LevelData levelData = GetLevelData ();
		GameLoseCondition loseCond = GameManagerIc.GetLoseCondition ();
		// A level played from the editor uses its own file's lose condition instead of the game
		// manager's.
		if (PlayerPrefs.HasKey ("EditorPlayFile")) {
			loseCond = levelData.mLoseCond;
		}
		if (loseCond == GameLoseCondition.NONE) {
			return false;
		}
		if (loseCond == GameLoseCondition.MOVE_LIMIT) {
			// The move limit is mLoseVals[0] and the time limit is mLoseVals[1]. For example, a
			// limit of 20 loses on the 20th move, while time must go strictly past its limit.
			if (stats.mMoves >= (int)levelData.mLoseVals [0]) {
				return true;
			}
		} else if (loseCond == GameLoseCondition.TIMED) {
			if (stats.mPlayTimer > levelData.mLoseVals [1]) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Applies pVal to whichever limit the level file uses: moves change by pVal, and the play
	/// timer by ten seconds per unit, so -1 removes one move or ten seconds.
	/// </summary>
	void ModifyLifeCounter (int pVal)
	{
		PlayStatsIc stats = GameManagerIc.GetPlayStats ();
		LevelData levelData = GetLevelData ();
		if (levelData.mLoseCond == GameLoseCondition.MOVE_LIMIT) {
			stats.mMoves += pVal;
		} else if (levelData.mLoseCond == GameLoseCondition.TIMED) {
			stats.mPlayTimer += pVal * 10.0f;
		}
	}

	// statics
	public static PlayState GetPlayState ()
	{
		return _mInstance.mState;
	}
	
	public static GameTypes GetPlayMode ()
	{
		return _mInstance.mPlayData.mPlayMode;
	}
	
	/// <summary>
	/// Reads the level data again on each call, from the manager's current level, difficulty and
	/// file path.
	/// </summary>
	public static LevelData GetLevelData ()
	{
		int levelIx = GameManagerIc.GetCurrentLevel ();
		int currentDifficulty = GameManagerIc.GetCurDifficulty ();
		string levelFilePath = GameManagerIc.GetLevelFilePath ();
		return LevelDataMananger.GetLevelData (levelFilePath, currentDifficulty, levelIx);
	}

	public static string GetLevelSetName ()
	{
		return LevelDataMananger.GetLevelSetName (GameManagerIc.GetLevelFilePath ());
	}
	
	public static void TogglePausedMode (bool pPause)
	{
		if (pPause == true) {
			InputHandlerIc.ToggleInputHandling (false);
			RuneSpawner.ToggleAutoRuneFall (false);
			RuneSwapAndMatch.ToggleAutoMatch (false);
		} else {
			InputHandlerIc.ToggleInputHandling (true);
			RuneSpawner.ToggleAutoRuneFall (true);
			RuneSwapAndMatch.ToggleAutoMatch (true);
		}
	}
	
	public static void ModifyLifeCounterS (int pVal)
	{
		_mInstance.ModifyLifeCounter (pVal);
	}
	
	/// <summary>
	/// The message key follows the lose condition. Under any other condition Setup is skipped, but
	/// the dialog still fades in.
	/// </summary>
	public void GameLost ()
	{
		UILoseDialog loseDialog = mGameLostDialog.GetComponent<UILoseDialog> ();
		GameLoseCondition loseCond = GameManagerIc.GetLoseCondition ();
		if (loseCond == GameLoseCondition.MOVE_LIMIT) {
			loseDialog.Setup ("UI_OutOfMoves");
		} else if (loseCond == GameLoseCondition.TIMED) {
			loseDialog.Setup ("UI_OutOfTime");
		}
		loseDialog.Fade (true, 0.5f, 0.0f);
	}

	/// <summary>
	/// After a test play started from the editor, the flag is removed and saved, and a switch back
	/// to the GameEditor scene is queued.
	/// </summary>
	void RemoveEditorPlay ()
	{
		if (PlayerPrefs.HasKey ("EditorPlayFile")) {
			PlayerPrefs.DeleteKey ("EditorPlayFile");
			PlayerPrefs.Save ();
			GameEventManagerIc.EnqueueEvent ("EnqueueSceneSwitch", new object[] { "GameEditor" });
		}
	}
}
