using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

//####
public class UIHud : MonoBehaviour 
{
	private static UIHud _mInstance = null;
	
	private enum UIObjIDs
	{
		TextMovesLeft,
		TextMovesLeftNo,
		TextGoldLeftNo,
		TextIronLeftNo,
		TextWoodLeftNo,
		TextStoneLeftNo,
		TextScoreNo,
		ImageScoreBG,
		ButtonMenu,
		ButtonStopPlaying,
		ButtonOptions,
		ButtonResume,
		PanelInGameMenu,
		PanelWoodIronRequirements,
		PanelOptions,
		ImgResource1,
		ImgResource2,
		ImgResource3,
		ImgResource4,
		PanelRes1,
		PanelRes2,
		PanelRes3,
		PanelRes4,
		ImgStar1,
		ImgStar2,
		ImgStar3,
		ImgTick1,
		ImgTick2,
		ImgTick3,
		ImgTick4,

		Res1Particle,
		Res2Particle,
		Res3Particle,
	}

	public GameObject[] UIObjs;
	public Sprite       TileSprite;

	public Sprite       StarEssenceSprite;

	public Vector2 PosStart;
	public Vector2 PosEnd;

	public PanelFadeToBlack	LevelFader;

	private Text mLoseConditionVal;
	private Text mLoseCondition;
	
	private Text  mScoreText;

	private Image mStarProgressBar;

	private Dictionary<int,int> mRuneIdToUI = new Dictionary<int, int>();

	private GameLoseCondition mLoseCond  = GameLoseCondition.NONE;
	private GameWinningCondition mWinCond = GameWinningCondition.CLEAR_ALL_TILES;

	[HideInInspector]
	public int   mStarsAchieved;

	private float mLoseValue;
	
	private int mScoreCur;
	private int mScoreShowing;
	private int mDScore;

	public bool  mIsMiniGame = false;

	//####
	void Awake() 
	{
		_mInstance = this;
	}
	//####
	void Start () 
	{
		AddEventHandlers ();

		mLoseCondition    = UIObjs[(int)(UIObjIDs.TextMovesLeft)].GetComponent<Text>();

		mLoseConditionVal = UIObjs[(int)(UIObjIDs.TextMovesLeftNo)].GetComponent<Text>();
		mLoseConditionVal.text = mLoseValue.ToString();

		mScoreText = UIObjs[(int)(UIObjIDs.TextScoreNo)].GetComponent<Text>();

		mStarProgressBar = UIObjs[(int)(UIObjIDs.ImageScoreBG)].GetComponent<Image>();

		mStarProgressBar.fillAmount = 0f;

	}

	//####
	void OnDestroy() 
	{
		RemoveEventHandlers ();
	}
    
	//####
	void OnApplicationFocus(bool pHasFocus)
	{
		if (!pHasFocus)
		{
			if (!GameManagerIc.IsGamePaused())
			{
				GameManagerIc.GamePause(!pHasFocus);
				UIObjs[(int)(UIObjIDs.PanelInGameMenu)].GetComponent<Fadeable>().Fade(true, 0.5f, 0.5f);
				if (mIsMiniGame)
				{
					MiniGameManager.Pause (!pHasFocus);
				}
			}
		}
	}

	//####
	void Update ()
	{
		bool aIsInGamePlay = false;
		bool aIsGameOver   = false;

		if (mIsMiniGame) 
		{
			aIsInGamePlay = (MiniGameManager.GetGameState () == MiniGameManager.MiniGameState.GamePlay);
			aIsGameOver   = (MiniGameManager.GetGameState () >= MiniGameManager.MiniGameState.GameWon);
		} 
		else 
		{
			PlayHandler.PlayState aPlayState = PlayHandler.GetPlayState ();

			aIsInGamePlay = (aPlayState == PlayHandler.PlayState.GamePlay);
			aIsGameOver   = (aPlayState >= PlayHandler.PlayState.GameWon);
		}
		

		if ( aIsInGamePlay )
		{
			if (mLoseCond == GameLoseCondition.TIMED)
			{
				UpdateTimer();
			}
			else if (mLoseCond == GameLoseCondition.LIMITED_MOVES)
			{
				UpdateMoves();
			}
			UpdateScore();
		}
		if ( aIsGameOver )
		{
			UpdateMaterials();
            UpdateStarProgressBar2();
		}
	}

	//####
	public void OnButtonPress(int pButtonID)
	{
		AudioManager.PlaySfx("ui_button_click_big");

		if ( pButtonID == (int)(UIObjIDs.ButtonMenu) )
		{
			UIObjs[(int)(UIObjIDs.PanelInGameMenu)].GetComponent<Fadeable> ().Fade (true, 0.5f, 0.5f);
			AudioManager.PlaySfx("sfx_dialog_appears_whoosh");

			GameManagerIc.GamePause(true);
			if (mIsMiniGame)
			{
				MiniGameManager.Pause (true);
			}
		}
		else if ( pButtonID == (int)(UIObjIDs.ButtonOptions) )
		{
			UIObjs[(int)(UIObjIDs.PanelOptions)].GetComponent<OptionsPanel>()
					.Fade (true, 0.3f, 0.2f, true);
		}
		else if ( pButtonID == (int)(UIObjIDs.ButtonResume) )
		{
			GameManagerIc.GamePause(false);
			if (mIsMiniGame)
			{
				MiniGameManager.Pause (false);
			}
			UIObjs[(int)(UIObjIDs.PanelInGameMenu)].GetComponent<Fadeable> ().Fade (false, 0.3f, 0.2f);
			AudioManager.PlaySfx("ui_button_click_big");
			AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");
		}
		else if ( pButtonID == (int)(UIObjIDs.ButtonStopPlaying) )
		{
			AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

			LevelFader.Fade(true, 0.5f, 0f);
			StartCoroutine(EnqueueSceneSwitchDelayed("Tower", 0.5f));

			TowerGenerator.SetTowerCoverAlpha(0, 0.5f);
			TowerGenerator.ToggleObjectsForOptimizedDrawing (true);
		}
	}
	//####
	IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);
		GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
	}


	//####
	public void Fade(bool pFadeIn, float pTimer, float pDelay)
	{
		if ( pFadeIn )
		{
			this.gameObject.SetActive(true);

			RectTransform aRectTransform = this.gameObject.GetComponent<RectTransform>();

			Vector2 aPos = aRectTransform.anchoredPosition;

			LeanTween.move(aRectTransform, new Vector3(aPos.x, PosEnd.y), pTimer).setEase(LeanTweenType.easeOutQuad).setDelay(pDelay);
		}
		else
		{
			RectTransform aRectTransform = this.gameObject.GetComponent<RectTransform>();
			
			Vector2 aPos = aRectTransform.anchoredPosition;
		
			LeanTween.move(aRectTransform, new Vector3(aPos.x, PosStart.y), pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
		}
	}

	//####
	public void InitInternal()
	{
		mStarProgressBar.fillAmount = 0.0f;

		mRuneIdToUI = new Dictionary<int, int>();

		mStarsAchieved = 0;
		mLoseValue     = 0;

		mScoreCur      = 0;
		mScoreShowing  = 0;
		mDScore        = 0;

		Fade(true, 0.5f, 0.5f);

		LevelData aLevelData;
		
		if (mIsMiniGame) 
		{
			aLevelData = MiniGameManager.GetLevelData ();
		} 
		else 
		{
			aLevelData = PlayHandler.GetLevelData ();
		}

		if ( PlayerPrefs.HasKey ("EditorPlayFile") ) //Editor play mode
		{
			mLoseCond = aLevelData.mLoseCond;
		} 
		else //Meta-level play
		{ 
			mLoseCond = GameManagerIc.GetLoseCondition();
		}

		mWinCond   = aLevelData.mWinningCond;

		if  (mLoseCond == GameLoseCondition.LIMITED_MOVES)
		{
			mLoseCondition.GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UI_MOVES_LEFT");
			mLoseValue = aLevelData.mLoseVals[(int)mLoseCond];
		}
		else if (mLoseCond == GameLoseCondition.TIMED)
		{
			mLoseCondition.GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UI_TIME_LEFT");
			mLoseValue = aLevelData.mLoseVals[(int)mLoseCond];
		}
		else
		{
			mLoseCondition.GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UI_Timeless_Caps");
			mLoseConditionVal.GetComponent<Text>().text = string.Empty;
			mLoseValue = 0f;
		}
	
		//#### Disable all resource panels
		for ( int i=(int)(UIObjIDs.PanelRes1); i<=(int)(UIObjIDs.PanelRes4); i++ )
		{
			if ( UIObjs[i] == null )
				continue;
			UIObjs[i].GetComponent<CanvasGroup>().alpha = 0.0f;
		}
		//#### Disable the first two ticks
		for ( int i=(int)(UIObjIDs.ImgTick1); i<(int)(UIObjIDs.ImgTick3); i++ )
		{
			UIObjs[i].GetComponent<CanvasGroup>().alpha = 0.0f;
		}

		//#### Populate resource panels based on win condition and resource cap of current board

		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();

		if ( mWinCond == GameWinningCondition.CLEAR_ALL_TILES )
		{
			int aResPanelIndex = (int)(UIObjIDs.PanelRes1);

			//#### Panel 1: Display the type of materials
			UIObjs[aResPanelIndex].GetComponent<CanvasGroup>().alpha = 1.0f;

			//#### Change Quantity text		
			UIObjs[(int)(UIObjIDs.TextGoldLeftNo)].GetComponent<Text>().text = (aPlayStats.mOneStarActions).ToString();

			//#### Change sprites of images
			Sprite aSpriteRes = TileSprite;
			UIObjs[(int)(UIObjIDs.ImgResource1)].GetComponent<Image>().sprite = aSpriteRes;

			mRuneIdToUI[0] = (int)(UIObjIDs.TextGoldLeftNo);

			//#### Differentiate stars from actions

			//### Sparkling Star Essence panel
			if ( aPlayStats.mStarEssenceOnBoard > 0 )
			{
				aResPanelIndex = (int)(UIObjIDs.PanelRes2);

				//#### Panel 2: Display the type of materials
				UIObjs[aResPanelIndex].GetComponent<CanvasGroup>().alpha = 1.0f;
				
				//#### Change Quantity text		
				UIObjs[(int)(UIObjIDs.TextIronLeftNo)].GetComponent<Text>().text = (aPlayStats.mStarEssenceOnBoard).ToString();
				
				//#### Change sprites of images
				Sprite aSpriteStarEssence = StarEssenceSprite;
				UIObjs[(int)(UIObjIDs.ImgResource2)].GetComponent<Image>().sprite = aSpriteStarEssence;
				
				mRuneIdToUI[1] = (int)(UIObjIDs.TextIronLeftNo);
			}

		}
		else if ( mWinCond == GameWinningCondition.MAKE_RUNE_FALL || mWinCond == GameWinningCondition.MATCH_RUNES )
		{
			int i = 0; //i iterates apon all possible resource panels
			foreach ( KeyValuePair<int, int> aKey in aPlayStats.mRunesCountToWin )
			{
				if ( UIObjs[ (int)(UIObjIDs.PanelRes1) + i ] == null )
				{
					++i;
					continue;
				}

				int aResPanelIndex = (int)(UIObjIDs.PanelRes1) + i;
			
				//#### Panel 1: Display the type of materials
				UIObjs[aResPanelIndex].GetComponent<CanvasGroup>().alpha = 1.0f;
			
				//#### Change Quantity text
				
				UIObjs[(int)(UIObjIDs.TextGoldLeftNo) + i].GetComponent<Text>().text = (aKey.Value).ToString();
				
				//#### Change sprites of images
				Sprite[] aSpriteRes = RuneSpawner.GetRuneSpriteArray(aKey.Key);
				UIObjs[(int)(UIObjIDs.ImgResource1) + i].GetComponent<Image>().sprite = aSpriteRes[0];
				
				mRuneIdToUI[aKey.Key] = (int)(UIObjIDs.TextGoldLeftNo) + i;

				++i;
			}
		}
	}
	
	//####
	public void UpdateMaterials()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();

		if ( mWinCond == GameWinningCondition.CLEAR_ALL_TILES )
		{
			int aId = 0;

			if ( mRuneIdToUI.ContainsKey(0) )
			{
				aId = mRuneIdToUI[0];
				
				int aVal = aPlayStats.mOneStarActions - 
					                                    aPlayStats.mOneStarActionsDone;
				if (aVal <= 0)
				{
					UIObjs[aId].GetComponent<Text>().text = string.Empty;
					
					int aResImgId = aId - (int)(UIObjIDs.TextGoldLeftNo);
					
					LeanTween.alphaCanvas(UIObjs[aResImgId + (int)(UIObjIDs.ImgTick1)].GetComponent<CanvasGroup>(), 1.0f, .2f);
					
					RectTransform aImgRectTransform = UIObjs[aResImgId + (int)(UIObjIDs.ImgResource1)].GetComponent<RectTransform>();
					
					LeanTween.scale(aImgRectTransform, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setEase(LeanTweenType.easeOutQuad);
					LeanTween.scale(aImgRectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
					
					mRuneIdToUI.Remove(0);
				}
				else
				{
					UIObjs[aId].GetComponent<Text>().text = aVal.ToString();
				}
			}

			if ( mRuneIdToUI.ContainsKey(1) )
			{
				aId = mRuneIdToUI[1];
				
				int aVal = aPlayStats.mStarEssenceOnBoard - 
																			 aPlayStats.mStarEssenceObtained;
				if (aVal <= 0)
				{
					UIObjs[aId].GetComponent<Text>().text = string.Empty;
					
					int aResImgId = aId - (int)(UIObjIDs.TextGoldLeftNo);
					
					LeanTween.alphaCanvas(UIObjs[aResImgId + (int)(UIObjIDs.ImgTick1)].GetComponent<CanvasGroup>(), 1.0f, .2f);
					
					RectTransform aImgRectTransform = UIObjs[aResImgId + (int)(UIObjIDs.ImgResource1)].GetComponent<RectTransform>();
					
					LeanTween.scale(aImgRectTransform, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setEase(LeanTweenType.easeOutQuad);
					LeanTween.scale(aImgRectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
					
					mRuneIdToUI.Remove(1);
				}
				else
				{
					UIObjs[aId].GetComponent<Text>().text = aVal.ToString();
				}
			}

		}
		else if ( mWinCond == GameWinningCondition.MAKE_RUNE_FALL || mWinCond == GameWinningCondition.MATCH_RUNES )
		{
			int aKeyToRemove = -1;
			foreach ( KeyValuePair<int, int> aKey in mRuneIdToUI )
			{
				if ( ! aPlayStats.mRunesCountToWin.ContainsKey(aKey.Key) )
				{
					GenLog.LogError("{0}.UpdateMaterials(): Key {1} not found in aPlayStats.mRunesCountToWin.", 
					                GetType().FullName, aKey.Key);
					continue;
				}

				int aTextId = aKey.Value;
				int aVal = aPlayStats.mRunesCountToWin[aKey.Key];
				if (aVal <= 0)
				{
					UIObjs[aTextId].GetComponent<Text>().text = string.Empty;

					int aResImgId = aTextId - (int)(UIObjIDs.TextGoldLeftNo);

					LeanTween.alphaCanvas(UIObjs[aResImgId + (int)(UIObjIDs.ImgTick1)].GetComponent<CanvasGroup>(), 1.0f, .2f);

					RectTransform aImgRectTransform = UIObjs[aResImgId + (int)(UIObjIDs.ImgResource1)].GetComponent<RectTransform>();

					LeanTween.scale(aImgRectTransform, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setEase(LeanTweenType.easeOutQuad);
					LeanTween.scale(aImgRectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);

					aKeyToRemove = aKey.Key;
				}
				else
				{
					UIObjs[aTextId].GetComponent<Text>().text = aVal.ToString();
				}
			}

			if (aKeyToRemove > -1)
			{
				mRuneIdToUI.Remove(aKeyToRemove);
			}
		}
	}

	//####
	public void UpdateTimer()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();

		int aTimer = (int)(mLoseValue - aPlayStats.mPlayTimer);
        SetTimerText(aTimer);
	}
    


	//####
	public void UpdateMoves()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();

		mLoseConditionVal.text = (mLoseValue - aPlayStats.mMoves).ToString();
	}
	

	//####
	public void UpdateScore()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();
		if ( aPlayStats.mScore > mScoreCur )
		{
			mScoreCur = aPlayStats.mScore;
			mDScore = (int)( (mScoreCur-mScoreShowing)* Time.deltaTime / 1.0f);
			LeanTween.scale(mScoreText.rectTransform, new Vector3(1.2f, 1.2f, 1.0f), 0.1f).setEase(LeanTweenType.easeOutQuad);
			LeanTween.scale(mScoreText.rectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
		}
		
		if (mScoreShowing < mScoreCur)
		{
			mScoreShowing  += mDScore;
			if ( Mathf.Abs(mDScore) < 2 || mScoreShowing > mScoreCur )
				mScoreShowing = mScoreCur;
			mScoreText.text = mScoreShowing.ToString(); 
		}
	}

	//####
	public void UpdateStarProgressBar()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();

		float dy = aPlayStats.mOneStarActionsDone * 1.0f / aPlayStats.mOneStarActions;
		
		if ( aPlayStats.mOneStarActionsDone < aPlayStats.mOneStarActions )
		{
			mStarProgressBar.fillAmount = 0.58f * dy;
		}
		else
		{
			//Two more stars
			float aPartitionParts = 5.0f;
			float aCurProgress = aPlayStats.mOneStarActionsDone - aPlayStats.mOneStarActions;
			bool aIsNewStar = false;

			int aStarImgId = 0;
			if ( aCurProgress > aPartitionParts )
			{
				mStarProgressBar.fillAmount = 0.8f + 0.2f * (aCurProgress - aPartitionParts) / aPartitionParts;
				
				if ( mStarsAchieved <= 1 )
				{
					aStarImgId = mStarsAchieved;
					aIsNewStar = true;
#if UNITY_EDITOR
					Debug.Log ("STAR 2!!!");
#endif 
					mStarsAchieved = 2;
				}
				else if ( mStarsAchieved == 2 && mStarProgressBar.fillAmount >= 1.0f)
				{
					aStarImgId = mStarsAchieved;
					aIsNewStar = true;
#if UNITY_EDITOR
					Debug.Log ("STAR 3!!!");
#endif
					mStarsAchieved = 3;
				}
			}
			else
			{
				if ( mStarsAchieved == 0 )
				{
					aStarImgId = mStarsAchieved;
					aIsNewStar = true;
#if UNITY_EDITOR
					Debug.Log ("STAR 1!!!");
#endif
					mStarsAchieved = 1;
				}
				mStarProgressBar.fillAmount = 0.58f + 0.22f * aCurProgress / aPartitionParts;
			}

			if ( aIsNewStar )
			{
				RectTransform aImgRectTransform = UIObjs[aStarImgId + (int)(UIObjIDs.ImgStar1)].GetComponent<RectTransform>();

				LeanTween.scale(aImgRectTransform, new Vector3(2f, 2f, 1.0f), 0.1f).setEase(LeanTweenType.easeOutQuad);
				LeanTween.rotate(aImgRectTransform, 361f, 0.5f);

			}
		}
	}
	//#### more or less a dupl of UpdateStarProgressBar
	public void UpdateStarProgressBar2()
	{
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();
		
		float aCurProgress = aPlayStats.mStars;
		
		if ( aCurProgress < 1.0f )
		{
			mStarProgressBar.fillAmount = 0.58f * aCurProgress;
		}
		else
		{
			aCurProgress -= 1.0f;
			if ( aCurProgress < 1.0f )
			{
				mStarProgressBar.fillAmount = 0.58f + 0.22f * aCurProgress;
			}
			else
			{
				aCurProgress -= 1.0f;
				mStarProgressBar.fillAmount = 0.80f + 0.15f * aCurProgress;
			}
		}
	}

    //####
    public void SetTimerText(int timer)
    {
        int aMinutes = (Mathf.FloorToInt(timer / 60));
        int aSeconds = (timer % 60);
        if (timer < 0)
        {
            mLoseConditionVal.text = "00"+": "+"00";
        }
        else if (aMinutes < 10)
        {
            if (aSeconds >= 10)
            {
                mLoseConditionVal.text = "0" + aMinutes + ": " + aSeconds;
            }
            else
            {
                mLoseConditionVal.text = "0" + aMinutes + ": " + "0" + aSeconds;
            }
        }
        else
        {
            if (aSeconds >= 10)
            {
                mLoseConditionVal.text = "" + aMinutes + ": " + aSeconds;
            }
            else
            {
                mLoseConditionVal.text = "" +aMinutes+": "+ "0" + aSeconds;
            }
        }
    }

	//#########################################
	// Event handlig
	//#########################################

	//####
	void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler ("StartRemoveBoard", HudEventHandler);
		GameEventManagerIc.AddHandler ("GameEndFireworksSpawned", HudEventHandler);
		GameEventManagerIc.AddHandler ("StarEssenceGained", HudEventHandler);
	}
	//####
	void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler ("StartRemoveBoard", HudEventHandler);
		GameEventManagerIc.RemoveHandler ("GameEndFireworksSpawned", HudEventHandler);
		GameEventManagerIc.RemoveHandler ("StarEssenceGained", HudEventHandler);
	}
	//####
	void HudEventHandler(GameEventIc pEvent)
	{
		if (pEvent.mEventType == "StartRemoveBoard")
		{
			Fade(false, 0.5f, 0.5f);
		} 
		else if (pEvent.mEventType == "GameEndFireworksSpawned")
		{
			int aTotalRes = (int)pEvent.mEventData;
			
			mLoseConditionVal.text = aTotalRes.ToString();
			
			mLoseCondition.text = I2.Loc.LocalizationManager.GetTranslation("UI_FIREWORKS");
		} 
		else if (pEvent.mEventType == "StarEssenceGained")
		{
			UIObjs[(int)(UIObjIDs.Res2Particle)].GetComponent<ParticleSystem>().Play();
		} 
	}


	//####
	/// <summary>
	/// Inits this instance.
	/// </summary>
	public static void Init()
	{
		_mInstance.InitInternal ();
	}
	//####
	/// <summary>
	/// Fade the UI out.
	/// </summary>
	public static void FadeOut()
	{
		_mInstance.Fade (false, 0.5f, 0.5f);
	}
}
