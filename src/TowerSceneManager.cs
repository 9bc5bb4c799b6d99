/*
 * Runs the tower menu scene. Start fades out earlier tracks and then takes one of two paths: it
 * jumps straight to the saved tower position, or, when the save flags a whole-tower scroll, it
 * resets the saved level to 0 and waits for the scroll to finish. Update then steps Loading →
 * AnimatingIn → Normal, sliding the buttons in. Button presses move along the tower, open panels,
 * or leave the scene through FadeOutScene, whose returned duration times the queued scene switch
 * or BeginGame event. The PlayerPrefs flag "FadeInFromBlack" carries a black screen across the
 * scene load.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;
using I2.Loc;
public class TowerSceneManager : MonoBehaviour {
	/// <summary>
	/// Values index mUIObjs, so the inspector array must follow this order.
	/// </summary>
	public enum UUIDs
	{
		TextCurLevel,
		PanelOptions,
		PanelAchievements,
		PanelAchievementSingle,
		PanelLevelChooser
	}
  /// <summary>
  /// Values index mButtons and are the ids passed to OnButtonPress, so both must keep this order.
  /// </summary>
  public enum ButtonIds
  {
    ButtonUp,
    ButtonDown,
    ButtonMainMenu,
    ButtonAchievements,
    ButtonOptions,
    ButtonPlay,
    ButtonReplay
  }
  public enum MenuState
  {
    None,
    Loading,
    AnimatingIn,
    Normal,
    Ending,
    Ended
  }

  public TowerButtons[] mButtons;

  public GameObject[] mUIObjs;
  public PanelFadeToBlack mLevelFader;
  /// <summary>
  /// Starts at 0, so menu music starts on the first frame it is found silent; after that it retries
  /// at most every 2 s.
  /// </summary>
  private float mPlayingCounter;
  /// <summary>
  /// The first shine comes 1.1 s into Normal, then one every 10 s.
  /// </summary>
  private float mPlayButtonShineTimer = 1.1f;

  /// <summary>
  /// Stays None on the whole-tower-scroll path until the scroll's delayed call sets Loading, so the
  /// buttons do not animate in during the scroll.
  /// </summary>
  private MenuState mState;

  /// <summary>
  /// Countdown shared by the Loading and AnimatingIn states.
  /// </summary>
  private float mStateTimer;

  private TextMeshProUGUI mText;

  void Awake(){
		var lText = mUIObjs[(int)UUIDs.TextCurLevel];
		var lCanvasGroup = lText.GetComponent<CanvasGroup>();
		// Hidden until SetTowerLevelText(true) fades it in.
		lCanvasGroup.alpha = 0f;
    mText = lText.GetComponent<TextMeshProUGUI>();
		mText.text = string.Empty;
    // FadeOutScene sets this flag before leaving. The fader is made opaque here so the first frame
    // is black; Start then fades it out and clears the flag.
    if (PlayerPrefs.GetInt("FadeInFromBlack", 0) == 1)
    {
      mLevelFader.gameObject.SetActive(true);
      mLevelFader.SetAlpha(1f);
    }
  }

  void Start(){
	AddEventHandlers();
      if (PlayerPrefs.GetInt("FadeInFromBlack", 0) == 1)
      {
        mLevelFader.Fade(false, 0.5f, 0.001f);
        PlayerPrefs.SetInt("FadeInFromBlack", 0);
      }
    var lPlayStats = GameManagerIc.GetPlayStats();
    AudioManager.Fade(lPlayStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true, 0f);
    AudioManager.Fade("VictoryMusic", 0.5f, true, 0f);
    AudioManager.Fade("credits", 0.5f, true, 0f);
    if (!TowerGenerator.IsInitialized()){
			TowerGenerator.Init();
    }

    if (!lPlayStats.mPlrSaveData.mPlayerStats.mWholeTowerScroll){
			TowerGenerator.ToggleDisplayTowerParts(true);
			TowerGenerator.SetToCurrentPosition();
			TowerGenerator.ToggleObjectsForOptimizedDrawing(true);
			mStateTimer = .1f;
			SetTowerLevelText(true);
			mState = MenuState.Loading;
    }else{
			// The flag is cleared and level 0 saved before scrolling, so the scroll runs only
			// once. Loading starts 0.4 s after the scroll duration returned by
			// UpdateAndScrollTower.
			lPlayStats.mPlrSaveData.mPlayerStats.mWholeTowerScroll = false;
			lPlayStats.mPlrSaveData.mCurLevel = 0;
			SaveGameManager.SetSaveData(lPlayStats.mPlrSaveData);
			SaveGameManager.Save();
			TowerGenerator.ToggleDisplayTowerParts(true);
			float lDur = TowerGenerator.UpdateAndScrollTower(false);
			LeanTween.delayedCall(lDur + .4f, () => {
				mStateTimer = .1f;
				SetTowerLevelText(true);
				mState = MenuState.Loading;
			});
    }
  }

  void OnDestroy(){
	RemoveEventHandlers();
  }

  void Update(){
    // Each restart also refreshes the level text without a fade.
    if (!AudioManager.IsPlaying("menu")){
      mPlayingCounter -= Time.deltaTime;
      if (mPlayingCounter <= 0){
				AudioManager.PlayMusic("menu", false, 0f);
				AudioManager.Fade("menu", .5f, false, 0f);
				mPlayingCounter = 2f;
				SetTowerLevelText(false);
			}
    }

    if (mState == MenuState.Loading){
      mStateTimer -= Time.deltaTime;
      if (mStateTimer <= 0){
				mState = MenuState.AnimatingIn;
				// Buttons slide in staggered by index. AnimatingIn lasts only 0.2 s, so Normal can
				// begin before later buttons land, and the last of 7 starts at 0.6 s.
				for(int i=0; i<mButtons.Length; ++i){
					BringButtonOnScreen(mButtons[i], i);
				}
				mStateTimer = .2f;
			}
    }else if (mState == MenuState.AnimatingIn){
      mStateTimer -= Time.deltaTime;
      if (mStateTimer <= 0){
				mState = MenuState.Normal;
			}
    }else if (mState == MenuState.Normal){
			mPlayButtonShineTimer -= Time.deltaTime;
			if (mPlayButtonShineTimer <= 0)
			{
				mPlayButtonShineTimer = 10f;
				mButtons[(int)ButtonIds.ButtonPlay].mMainButton.ShowShine(0.7f, 0f);
			}
		}
  }

  private void SetTowerLevelText(bool pFadeIn){
    int lCurHighestLevelCompleted = GameManagerIc.GetPlayStats().mPlrSaveData.mCurLevel;
    // Shows mCurLevel from the save data, formatted into the localized UI_Level_Caps_A string.
    mText.text = string.Format(LocalizationManager.GetTranslation("UI_Level_Caps_A"), lCurHighestLevelCompleted);
    if (pFadeIn){
			LeanTween.alphaCanvas(mText.gameObject.GetComponent<CanvasGroup>(), 1f, .3f);
    }
  }
  
  private void BringButtonOnScreen(TowerButtons pButton, int pIx){
		// Index 2 gives a 0.4 s delay. The button rises from 100 units below its current anchored
		// y back to it with an overshoot, and stays non-interactable until it lands.
		float lDelay = .3f + .05f*pIx;
		GameObject lObj = pButton.mRectTransform.gameObject;
		// Drops running tweens on the object so a show and a hide do not fight over its position.
		LeanTween.cancel(lObj);
		LeanTween.alphaCanvas(pButton.mCanvasGroup, 1f, .2f).setDelay(lDelay);
		// Vector2 is a struct, so the lambda edits this local copy and writes it back each tick;
		// only y changes.
		Vector2 aPosAnchor = pButton.mRectTransform.anchoredPosition;
		float lEndY = aPosAnchor.y;
		pButton.mButton.interactable = false;
		LeanTween.value(lObj, lEndY-100f, lEndY, .3f).setEase(LeanTweenType.easeOutBack).setDelay(lDelay).setOnUpdate((float pVal) => {
			aPosAnchor.y = pVal;
			pButton.mRectTransform.anchoredPosition = aPosAnchor;
		}).setOnComplete(() => {
			pButton.mButton.interactable = true;
		});
	
	if (pButton.mMainButton != null)
	{
      pButton.mMainButton.ToggleParticleSystems(true, 0f);
	}
  }
  
  private float ButtonHide(TowerButtons pButton, float pDelay, int pIx){
    pButton.mButton.interactable = false;
    // The stagger is reversed, so the last button leaves first. With 7 buttons and pDelay 0.2,
    // index 6 starts at 0.2 s and index 0 at 0.5 s, returning 0.8.
    float lDelay = (pDelay + .05f*(mButtons.Length - pIx - 1));
    float lTargetDur = .3f;
		GameObject lObj = pButton.mRectTransform.gameObject;
		LeanTween.cancel(lObj);
		LeanTween.alphaCanvas(pButton.mCanvasGroup, 0f, lTargetDur).setDelay(lDelay);
		Vector2 aPosAnchor = pButton.mRectTransform.anchoredPosition;
		float lEndY = aPosAnchor.y - 100f;
		LeanTween.value(lObj, aPosAnchor.y, lEndY, lTargetDur).setEase(LeanTweenType.easeInQuad).setDelay(lDelay).setOnUpdate((float pVal) => {
			aPosAnchor.y = pVal;
			pButton.mRectTransform.anchoredPosition = aPosAnchor;
    });
		if (pButton.mMainButton != null)
		{
			pButton.mMainButton.ToggleParticleSystems(false, 0f);
		}
    return (lDelay + lTargetDur);
  } 

  IEnumerator ExitDelayed(float pDelay){
	yield return new WaitForSeconds(pDelay);  
    Application.Quit();

  } 

  /// <summary>
  /// Returns the seconds until the scene is hidden. That is the latest button end time; when
  /// fading, the 0.2 s black fade starts 0.1 s before it and another 0.2 s is added. With 7
  /// buttons: 0.8 + 0.2 = 1.0.
  /// </summary>
  private float FadeOutScene(bool pHideButtons, bool pFade){
		float lDelay = 0f;
		if (pHideButtons)
		{
			for(int i=0; i<mButtons.Length; ++i){
				float lNewDur = ButtonHide(mButtons[i], .2f, i);
				if (lDelay < lNewDur){
					lDelay = lNewDur;
				}
			}
		}

    if (pFade)
    {
      float lDur = .2f;
      // Read by Awake and Start, so loading this scene again begins from black.
      PlayerPrefs.SetInt("FadeInFromBlack", 1);
      mLevelFader.Fade(true, lDur, lDelay-.1f);
      lDelay += lDur;
    }
    return lDelay;
  }

  private void PlayLevel(int pLevelIx, bool pFadeLevel)
  {
    var lSaveData = SaveGameManager.GetSaveData();
    var lLevelData = LevelDataMananger.GetLevelData(GameManagerIc.GetLevelFilePath(), GameManagerIc.GetCurDifficulty(), pLevelIx);
    bool lFadeLevel = pFadeLevel;
    // HOG levels always fade to black, whatever pFadeLevel says.
    if (lLevelData.mGamePlayMode == GameTypes.HOG)
    {
      lFadeLevel = true;
    }
    float lFadeOutDur = FadeOutScene(true, lFadeLevel);
		GameManagerIc.SetWinCondition(GameWinningCondition.CLEAR_ALL_TILES);
		GameManagerIc.SetLevelFilePath("ToG1");
		GameManagerIc.SetCurDifficulty(lSaveData.mCurDifficulty);
		GameManagerIc.SetLoseCondition((GameLoseCondition)lSaveData.mCurLossCondition);
		GameManagerIc.UpdateCurrentLevel(pLevelIx);
		// BeginGame is queued 0.4 s after the scene has finished hiding, once the win/lose
		// conditions and level are set.
		GameEventManagerIc.EnqueueEvent("BeginGame", lFadeOutDur + .4f);
  }

  public void OnButtonPress(int pId){
    if (pId == (int)ButtonIds.ButtonUp){
      AudioManager.PlaySfx("ui_button_click_small");
      // Element 0 of the returned flags enables the Up button and element 1 the Down button.
      bool[] lTestUpDown = TowerGenerator.MoveUpTower();
      mButtons[(int)ButtonIds.ButtonUp].mButton.interactable = lTestUpDown[0];
      mButtons[(int)ButtonIds.ButtonDown].mButton.interactable = lTestUpDown[1];
      SetTowerLevelText(false);
		}else if(pId == (int)ButtonIds.ButtonDown){
      AudioManager.PlaySfx("ui_button_click_small");
      bool[] lTestUpDown = TowerGenerator.MoveDownTower();
      mButtons[(int)ButtonIds.ButtonUp].mButton.interactable = lTestUpDown[0];
      mButtons[(int)ButtonIds.ButtonDown].mButton.interactable = lTestUpDown[1];
      SetTowerLevelText(false);
		}else if(pId == (int)ButtonIds.ButtonMainMenu){
      AudioManager.PlaySfx("ui_button_click_big");
      float lDur = FadeOutScene(true, true);
			StartCoroutine(EnqueueSceneSwitchDelayed("MainMenu", lDur+.4f));
    }
    else if (pId == (int)ButtonIds.ButtonAchievements){
      AudioManager.PlaySfx("ui_button_click_big");
      var lPanel = mUIObjs[(int)UUIDs.PanelAchievements];
      lPanel.GetComponent<PanelAchievements>().Fade(true, .3f, .2f);
    }
		else if(pId == (int)ButtonIds.ButtonOptions){
      AudioManager.PlaySfx("ui_button_click_big");
      var lPanel = mUIObjs[(int)UUIDs.PanelOptions].GetComponent<OptionsPanel>();
			lPanel.Fade(true, .3f, .2f, false);
    }
    else if (pId == (int)ButtonIds.ButtonPlay)
    {
      AudioManager.PlaySfx("ui_button_click_big");
      var lSaveData = SaveGameManager.GetSaveData();
      int lNumLevels = LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath());
      // A saved level at or past the level count wraps to 0 and is saved before playing.
      if (lSaveData.mCurLevel >= lNumLevels)
      {
        lSaveData.mCurLevel = 0;
        SaveGameManager.SetSaveData(lSaveData);
        SaveGameManager.Save();
      }

      PlayLevel(lSaveData.mCurLevel, false);
    }
    else if (pId == (int)ButtonIds.ButtonReplay)
    {
      AudioManager.PlaySfx("ui_button_click_small");
      var lUIObj = mUIObjs[(int)(UUIDs.PanelLevelChooser)];
      lUIObj.GetComponent<FadeCanvasGroupPanel>().Fade(true, .2f, .2f);
      var lSaveData = SaveGameManager.GetSaveData();
      int lLevelsCompleted = lSaveData.mPlayerStats.mCountLevelsCompleted;

			string lProf = PlrProfileManager.GetCurrentProfile();
			// If the profile name, lowercased, contains "btest1", the chooser opens with every
			// level in the set counted as completed.
			if (!string.IsNullOrEmpty(lProf))
			{
				lProf = lProf.ToLower();
				if (lProf.Contains("btest1"))
				{
					lLevelsCompleted = LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath());
				}
			}

        lUIObj.GetComponent<UILevelChooseDialog>().Init(lLevelsCompleted);
    }
  }

  /// <summary>
  /// Waits before queuing so the fade-out finishes before the scene switch event.
  /// </summary>
  private IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay){
	yield return new WaitForSeconds(pDelay);
	GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[]{pSceneToSwitchTo});
  }
  
  private void AddEventHandlers() {
    GameEventManagerIc.AddHandler("StartPlayingLevel", EventHandler);
  }
  private void RemoveEventHandlers() {
    GameEventManagerIc.RemoveHandler("StartPlayingLevel", EventHandler);
  }
  /// <summary>
  /// Registered in Start and removed in OnDestroy. The level index arrives boxed in mEventData, and
  /// playing it forces the fade on.
  /// </summary>
  private void EventHandler(GameEventIc pEvent) {
    if (pEvent.mEventType == "StartPlayingLevel") {
      
      int lLevelIx = (int)pEvent.mEventData;
      PlayLevel(lLevelIx, true);
    } 
  }

  
}
