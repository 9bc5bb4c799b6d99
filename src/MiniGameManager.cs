/*
 * Runs one mini-game round as a per-frame state machine. Update waits until the game manager
 * reports gameplay, then loads the level data, picks the lose condition and limits, builds a
 * memory, jigsaw or slider board and announces that play has begun. During play it keeps the music
 * going and checks moves or time against the limits, passing a loss to the active board. The
 * static GameEnded and the registered event handlers then drive the ending through timed Waiting
 * states: board removal, the win or lose dialog, and the return to the map or editor. Every static
 * method reads the single instance set in Awake, so none of them may run before Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGameManager : MonoBehaviour
{
	public enum MiniGameState
	{
		None,
		Loading,
		GamePlay,
		Pause,
		Waiting,
		WinDisplay,
		StatsDisplay,
		LooseChoice,
		WaitForStateChange,
		StartRemoveBoard, //remove the gameboard 
		RemovingBoard,
		FadeOut,
		End,
		/// <summary>
		/// GameWon has the same underlying value as GamePlay, so a check against either state
		/// matches both.
		/// </summary>
		GameWon = GamePlay // the HUD shows the round's progress from GamePlay on (UIHud)
	}
	/// <summary>
	/// Set in Awake and read by every static method; if two managers exist, the last one to wake
	/// overwrites it.
	/// </summary>
	private static MiniGameManager mInstance = null;
	
	private LevelData mCurrentLevelData;
	/// <summary>
	/// Compared with the saved current level to tell a replay of an earlier level from a first
	/// play.
	/// </summary>
	private int mCurrentLevelIx;
	
	public VisualEffectsManagerAk mVisualEffects;
	public PanelFadeToBlack mLevelFader;

	public GameObject mWinDialog;

	public GameObject mLoseDialog;
	public GameObject mMemoryCardPrefab;
	public GameObject mJigsawPrefab;
	public GameObject mSliderPrefab;
	private MemoryBoardManager mMemoryBoardManager;
	private JigsawBoardManager mJigsawBoardManager;
	private SliderBoardManager mSliderBoardManager;
	
	private GameLoseCondition mLoseCondition;
	/// <summary>
	/// Limits come from the level's lose values, index 0 for moves and index 1 for seconds.
	/// HasPlayerLost checks only the one that matches mLoseCondition.
	/// </summary>
	private int mMaxMoves = 0;
	private float mMaxTimer = 0.0f;
	
	private MiniGameState mState = MiniGameState.None;
	/// <summary>
	/// Target of the Waiting state: Update counts mTimer down and switches to mNextState at zero.
	/// For example, 0.5 at 60 frames per second switches after about 30 frames.
	/// </summary>
	private MiniGameState mNextState = MiniGameState.None;
	private MiniGameState mStateBeforePause = MiniGameState.None;
	private float mTimer = 0.0f;
	
	/// <summary>
	/// Seconds left before the music restarts when it isn't playing; it starts at 1 and is reset to
	/// 20 after each restart.
	/// </summary>
	private float mPlayingCounterMusic = 1.0f;
	
	/// <summary>
	/// When true, the ending fades to black and goes back without scrolling the tower. It is set
	/// when an earlier level is replayed or when StartFadeOutGame arrives.
	/// </summary>
	private bool mFadeOutWhenEnd;
	
	
	void Awake()
	{
		mInstance = this;
	}
	
	
	// Use this for initialization
	void Start ()
	{
		mLevelFader.Fade(false, 0.4f, 0.0f);

		if (!TowerGenerator.IsInitialized())
		{
			TowerGenerator.Init();
		}
		TowerGenerator.SetToCurrentPosition();
		TowerGenerator.ToggleObjectsForOptimizedDrawing(false);

		mState = MiniGameState.None;
		// Each name registered here is removed in RemoveHandlers, so the two lists must match name
		// for name.
		AddHandlers();
	}
	void AddHandlers()
	{
		GameEventManagerIc.AddHandler("GameEndFireworksEnded", MiniGameEventHandler);
		GameEventManagerIc.AddHandler("FinishedRemoveBoard", MiniGameEventHandler);
		GameEventManagerIc.AddHandler("StartFadeOutGame", MiniGameEventHandler);
		GameEventManagerIc.AddHandler("WinDialogContinueGame", MiniGameEventHandler);
	}
	void OnDestroy()
	{
		RemoveHandlers();
	}
	void RemoveHandlers()
	{
		GameEventManagerIc.RemoveHandler("GameEndFireworksEnded", MiniGameEventHandler);
		GameEventManagerIc.RemoveHandler("FinishedRemoveBoard", MiniGameEventHandler);
		GameEventManagerIc.RemoveHandler("StartFadeOutGame", MiniGameEventHandler);
		GameEventManagerIc.RemoveHandler("WinDialogContinueGame", MiniGameEventHandler);
	}
	

	
	public static void Pause(bool pPause)
	{
		if (pPause)
		{
			// A repeated pause keeps the state saved the first time, so resuming never restores
			// Pause itself.
			if (mInstance.mState != MiniGameState.Pause)
			{
				mInstance.mStateBeforePause = mInstance.mState; //save the current state
			}
			mInstance.mState = MiniGameState.Pause;
		}
		else if (mInstance.mState == MiniGameState.Pause)
		{
			mInstance.mState = mInstance.mStateBeforePause; //restore the state
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While paused, no state advances, and Waiting timers stop counting too.
		if (IsPaused())
		{
			return;
		}
		
		
		switch(mState)
		{
			case MiniGameState.None:
				{
					mState = MiniGameState.Loading;
				}break;
			case MiniGameState.Loading:
				{
					// Loading polls every frame until the game manager reports gameplay; the state
					// changes first, so the setup below runs once.
					if (GameManagerIc.GetGameState() == GameManagerIc.GameState.GamePlay)
					{
						mState = MiniGameState.GamePlay;
						mCurrentLevelIx = GameManagerIc.GetCurrentLevel();
						int lDiffIx = GameManagerIc.GetCurDifficulty();

						string lLevelFilePath = GameManagerIc.GetLevelFilePath();
						mCurrentLevelData = LevelDataMananger.GetLevelData(lLevelFilePath, lDiffIx, mCurrentLevelIx);

						//< Get the lose condition 
						if(PlayerPrefs.HasKey("EditorPlayFile"))
						{
							mLoseCondition = mCurrentLevelData.mLoseCond;
						}
						else
						{
							mLoseCondition = GameManagerIc.GetLoseCondition();
						}

						// The cast truncates, so a stored 12.7 allows 12 moves.
						mMaxMoves = (int)mCurrentLevelData.mLoseVals[0];
						mMaxTimer = mCurrentLevelData.mLoseVals[1];
						
						mFadeOutWhenEnd = false;
						PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
						// For example, saved level 5 and current level 3 means a replay, so the
						// ending fades out instead of moving to the next tower.
						if (lPlayStats.mPlrSaveData.mCurLevel > mCurrentLevelIx)
						{
							//player played this level previously and now just replaying it. 
							// So after Completion go back to the level map, don't increment to the next tower.
							mFadeOutWhenEnd = true;
						}
						
						//< init Win stats based level data type
						MiniGamePlaystatsManager.InitWinStats();
						
						//< show The card board
						MinigameUIHud.Init();
						
						if(mCurrentLevelData.mGamePlayMode == GameTypes.MEMORY)
						{
							GameObject lBoardObj = (GameObject)GameObject.Instantiate(mMemoryCardPrefab);
							MemoryBoardManager lBoardMngr = lBoardObj.GetComponent<MemoryBoardManager>();
							// Difficulty 1 gives the Max grid; any other difficulty gives Mid.
							lBoardMngr.mGridSize = (lDiffIx == 1 ? MemoryBoardManager.GridSize.Max : MemoryBoardManager.GridSize.Mid);
							lBoardMngr.Init();
							
							mMemoryBoardManager = lBoardMngr; 
							
							mVisualEffects.mBoard = lBoardObj;
						}
						else if(mCurrentLevelData.mGamePlayMode == GameTypes.JIGSAW)
						{
							// The jigsaw board is the referenced object itself, activated rather
							// than copied like the other two boards.
							GameObject lBoardObj = mJigsawPrefab;
							lBoardObj.SetActive(true);
							JigsawBoardManager lBoardMngr = lBoardObj.GetComponent<JigsawBoardManager>();
							lBoardMngr.mCamera = Camera.main;
							// An index past the last puzzle wraps to the first. With 10 puzzles,
							// an index of 10 becomes 0. GameEnded raises the index after each win.
							if(lPlayStats.mPlrSaveData.mJigsawPuzzleIx > lBoardMngr.GetPuzzleNum() - 1)
							{
								lPlayStats.mPlrSaveData.mJigsawPuzzleIx = 0;
							}
							lBoardMngr.Init(lPlayStats.mPlrSaveData.mJigsawPuzzleIx);
							
							mJigsawBoardManager = lBoardMngr; 
							
							mVisualEffects.mBoard = lBoardObj;
						}
						else if(mCurrentLevelData.mGamePlayMode == GameTypes.SLIDER)
						{
							GameObject lBoardObj = (GameObject)GameObject.Instantiate(mSliderPrefab);
							SliderBoardManager lBoardMngr = lBoardObj.GetComponent<SliderBoardManager>();
							
							// The data is loaded before the level count is read below.
							lBoardMngr.LoadSliderData("SliderGameData");
							
							// Difficulty 1 selects the 8x8 layout, and the saved index wraps the
							// same way as the jigsaw index.
							bool lIs8x8 = lDiffIx == 1 ? true : false;
							if (lPlayStats.mPlrSaveData.mSliderPuzzleIx > lBoardMngr.GetSliderLevelNum(lIs8x8) - 1)
							{
								lPlayStats.mPlrSaveData.mSliderPuzzleIx = 0;
							}
							lBoardMngr.Init(lIs8x8, lPlayStats.mPlrSaveData.mSliderPuzzleIx);
							
							mSliderBoardManager = lBoardMngr; 
							
							mVisualEffects.mBoard = lBoardObj;
						}
						else
						{
							// An unknown game type skips the board; FadeOut returns to the map on
							// the next frame.
							mState = MiniGameState.FadeOut;
							Debug.Log("Incorrect GameType");
							return;
						}
						
						//< play begins
						GameEventManagerIc.EnqueueEvent("PlayBegins", string.Empty);

						TowerGenerator.SetTowerCoverAlpha (0.75f, 0.5f);
					}
				}break;
			case MiniGameState.Waiting:
				{
					mTimer -= Time.deltaTime;
					if (mTimer <= 0.0f)
					{
						mState = mNextState;
					}
				}break;
			case MiniGameState.GamePlay:
				{
					PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
					
					//< play background sound
					if (!AudioManager.IsPlaying("jigsaw"))
					{
						mPlayingCounterMusic -= Time.deltaTime;
						if (mPlayingCounterMusic <= 0.0f)
						{
							AudioManager.PlayMusic("jigsaw", false, 0f);
							AudioManager.Fade("jigsaw", 0.5f, false, 0f);
							mPlayingCounterMusic = 20;
						}
					}
					
					//Check if End
					if (HasPlayerLost())
					{
						Lost ();
					} 
				} break;
			case MiniGameState.WinDisplay:
				{
					
				}break;
			case MiniGameState.StatsDisplay:
				{
					// The dialog is shown once, then the machine waits for the
					// WinDialogContinueGame event.
					mWinDialog.SetActive(true);
					
					mState = MiniGameState.WaitForStateChange;
				}break;
			case MiniGameState.LooseChoice:
				{
					// StartRemoveBoard has no case below, so after 1.5 seconds Update idles until
					// an event changes the state.
					mState = MiniGameState.Waiting;
					mNextState = MiniGameState.StartRemoveBoard;
					mTimer = 1.5f;
				}break;
			case MiniGameState.FadeOut:
				{
					// Runs once, then End, which has no case, stops further work.
					_BackToLevelMap();
					mState = MiniGameState.End;
				}break;
		}
	}
	
	/// <summary>
	/// Reaching the limit counts as a loss: with a maximum of 20 moves, the 20th move loses. Any
	/// condition other than MOVES or TIMED never loses here.
	/// </summary>
	private bool HasPlayerLost()
	{
		PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
		
		if(mLoseCondition == GameLoseCondition.MOVES)
		{
			if (lPlayStats.mMoves >= mMaxMoves)
			{
				return true;
			}
		}
		else if(mLoseCondition == GameLoseCondition.TIMED)
		{
			if (lPlayStats.mPlayTimer >= mMaxTimer)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Any game type other than memory or jigsaw is sent to the slider manager.
	/// </summary>
	void Lost()
	{
		if(mCurrentLevelData.mGamePlayMode == GameTypes.MEMORY)
		{
			mMemoryBoardManager.Lost();
		}
		else if(mCurrentLevelData.mGamePlayMode == GameTypes.JIGSAW)
		{
			mJigsawBoardManager.Lost();
		}
		else
		{
			mSliderBoardManager.Lost();
		}
	}
	
	void MiniGameEventHandler(GameEventIc pEvent)
	{
		if (pEvent.mEventType == "FinishedRemoveBoard")
		{
			MinigameUIHud.FadeOut();
			PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
			// On a win, the stats dialog appears after 0.05 seconds; on a loss, the lose dialog
			// appears at once. Both paths enqueue SaveGame with the won flag.
			if(lPlayStats.mLevelWon)
			{
				mState = MiniGameState.Waiting;
				mNextState = MiniGameState.StatsDisplay;
				mTimer = 0.05f;
				GameEventManagerIc.EnqueueEvent("SaveGame", lPlayStats.mLevelWon);
			}
			else
			{
				GameLost();
				GameEventManagerIc.EnqueueEvent("SaveGame", lPlayStats.mLevelWon);
				mState = MiniGameState.WaitForStateChange;
			}
		}
		else if (pEvent.mEventType == "StartFadeOutGame")
		{
			// This forces the fade-to-black path whether or not the level was a replay.
			mFadeOutWhenEnd = true;
			StartCoroutine(EndGameWithDelay(0.01f));
		}
		else if (pEvent.mEventType == "WinDialogContinueGame")
		{
			mState = MiniGameState.Waiting;
			mNextState = MiniGameState.End;
			mTimer = 0.3f;
			
			// A replay fades out almost at once. Otherwise the delay is the time returned for the
			// tower scroll plus 0.5 seconds, so the map switch waits until the scroll has
			// finished.
			if (mFadeOutWhenEnd)
			{
				StartCoroutine(EndGameWithDelay(0.01f));
			}
			else
			{
				StartCoroutine(EndGameWithDelay(TowerGenerator.UpdateAndScrollTower(true) + 0.5f));
			}
		}
	}
	
	/// <summary>
	/// With the fade flag set, it asks the map to fade in, fades to black and waits the same 0.4
	/// seconds before leaving.
	/// </summary>
	IEnumerator EndGameWithDelay(float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		
		if (mFadeOutWhenEnd)
		{
			PlayerPrefs.SetInt("FadeInFromBlack", 1); //ask the Map to fade when we got there
			mLevelFader.Fade(true, 0.4f, 0.0f);
			yield return new WaitForSeconds(0.4f);
		}
		
		_BackToLevelMap();
	}
	
	/// <summary>
	/// Waits, then enqueues a scene switch with the scene name wrapped in an object array, as
	/// _BackToLevelMap does.
	/// </summary>
	IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		
		GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
	}
	
	void GameLost()
	{
		UILoseDialog lDialog = mLoseDialog.GetComponent<UILoseDialog>();
		
		// Only MOVES and TIMED choose a message; any other condition leaves the dialog text as it
		// was.
		if(mLoseCondition == GameLoseCondition.MOVES)
		{
			lDialog.Setup("UI_OutOfMoves");
		}
		else if(mLoseCondition == GameLoseCondition.TIMED)
		{
			lDialog.Setup("UI_OutOfTime");
		}
		
		PlayerPrefs.SetInt("FadeInFromBlack", 1); //ask the Map to fade when we got there
		lDialog.Fade(true, 0.5f, 0.0f);
	}
	
	void _BackToLevelMap()
	{
		// An editor test run clears its key and saves the preferences, so the next start plays
		// normally, and then returns to the editor scene.
		if(PlayerPrefs.HasKey("EditorPlayFile"))
		{
			PlayerPrefs.DeleteKey("EditorPlayFile");
			PlayerPrefs.Save();
			
			GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { "GameEditor" });
		}
		else
		{
			GameEventManagerIc.EnqueueEvent("EndCurrentGame", 0.5f);
		}
	}
	
	/// <summary>
	/// Whatever the outcome or current state, the tower starts uncovering and board removal is
	/// requested.
	/// </summary>
	public static void GameEnded(bool pWon)
	{
		TowerGenerator.SetTowerCoverAlpha(0, 0.5f);	//slowly uncover
		
		GameEventManagerIc.EnqueueEvent("StartRemoveBoard", 0);
		
		if(pWon)
		{
			// Without this guard, repeated calls would raise the puzzle index more than once per
			// win.
			if (mInstance.mState == MiniGameState.GamePlay) //so we don't trigger it multiple times
			{
				mInstance.mState = MiniGameState.Waiting;
				mInstance.mNextState = MiniGameState.WinDisplay;
				mInstance.mTimer = 0.5f;
				
				PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
				lPlayStats.mLevelWon = true;
				lPlayStats.mStarEssenceObtained = 1;
				
				//save the last played puzzle number
				if(mInstance.mCurrentLevelData.mGamePlayMode == GameTypes.JIGSAW)
				{
					lPlayStats.mPlrSaveData.mJigsawPuzzleIx++;
				}
				//save the last played puzzle number
				else if(mInstance.mCurrentLevelData.mGamePlayMode == GameTypes.SLIDER)
				{
					lPlayStats.mPlrSaveData.mSliderPuzzleIx++;
				}
				
				GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
				
				GameEventManagerIc.EnqueueEvent("PlayerWon", string.Empty);
			}
		}
		else
		{
			// The loss path has no state guard, so every call restarts the 0.5 second wait.
			mInstance.mState = MiniGameState.Waiting;
			mInstance.mNextState = MiniGameState.LooseChoice;
			mInstance.mTimer = 0.5f;
			
			PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
			lPlayStats.mLevelWon = false;
			
			GameEventManagerIc.EnqueueEvent("PlayerLost", string.Empty);
		}
	}
	
	public static bool IsPaused()
	{
		return(mInstance.mState == MiniGameState.Pause);
	}
	public static LevelData GetLevelData()
	{
		return mInstance.mCurrentLevelData;
	}
	
	public static MiniGameState GetGameState()
	{
		return mInstance.mState;
	}
	
	public static void BackToLevelMap()
	{
		mInstance._BackToLevelMap();
	}
	
}
