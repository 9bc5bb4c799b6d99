/*
 * Drives the main menu scene: on start it fades in from black, starts menu music and particle
 * effects, and asks for a player name if no profile is current. Update runs a small state machine
 * on mStateTimer, Loading then AnimatingIn then Normal, that first tweens the logo and buttons in
 * and then idles the logo with a slow pulse and rotation. Button presses open panels or switch
 * scenes after a fade. The two play buttons load the save and either start the Tower scene or
 * first ask for difficulty and ending mode. All UI objects are reached by index into mUIElements
 * through UIIDs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;

using I2.Loc;

public class MainMenuAK : MonoBehaviour {

    /// <summary>
    /// Holds the prefab for the name-entry dialog until AddFirstPlayer runs; from then on it holds
    /// the spawned instance, which DestroyFirstPlayerDialog destroys.
    /// </summary>
    public GameObject mAddPlayerDialog;

    /// <summary>
    /// Indexed by the UIIDs constants, so the inspector order must match them; ButtonShowToggle
    /// also expects the buttons to occupy indices 0 through UIIDs.Exit.
    /// </summary>
    public GameObject[] mUIElements;

    private Text mWelcomeText;

    /// <summary>
    /// Cooldown before the menu track is restarted. It starts at 0, so the first Update that finds
    /// the track silent starts it, and after each start the next retry waits 20 s.
    /// </summary>
    private float mPlayingCounter;

    private MenuState mState;
    /// <summary>
    /// Countdown for the current MenuState: 0.5 s in Loading and 1.2 s in AnimatingIn.
    /// </summary>
    private float mStateTimer;

    private Transform mGameLogoTform;
    private Transform mGameLogoBgStar1Tform;
    private Transform mGameLogoBgStar2Tform;

    /// <summary>
    /// Phase of the logo's pulse in Normal state; it advances at a quarter of real time.
    /// </summary>
    private float mLogoTime;

    /// <summary>
    /// Seconds until the next Play button shine; the first comes 1.1 s into Normal, then one every
    /// 10 s.
    /// </summary>
    private float mPlayButtonShineTimer = 1.1f;

    private bool mMoveDown;    
    private float mLogoScaleBase = 1;

    void Start () {

        // The same 0.5 s is both the fade duration and the Loading wait, so the logo animation
        // begins as the fade finishes.
        mStateTimer = 0.5f;
        mUIElements[(int)UIIDs.PanelFadeToBlack].SetActive(true);
        mUIElements[(int)UIIDs.PanelFadeToBlack].GetComponent<PanelFadeToBlack>().Fade(false, mStateTimer, 0.001f);

        mWelcomeText = mUIElements[(int)UIIDs.WelcomeText].GetComponent<Text>();
        AudioManager.Fade("credits", 0.5f, true);
        AudioManager.Fade("Loading", 0.5f, true);

        mGameLogoTform = mUIElements[(int)UIIDs.AngkorLogo].GetComponent<Transform>();
        mGameLogoBgStar1Tform = mUIElements[(int)UIIDs.AngkorLogoBGStar1].GetComponent<Transform>();
        mGameLogoBgStar2Tform = mUIElements[(int)UIIDs.AngkorLogoBGStar2].GetComponent<Transform>();

        if (!TowerGenerator.IsInitialized()) {
            TowerGenerator.Init();
        }

        TowerGenerator.ToggleDisplayTowerParts(false);

        StartCoroutine(ToggleParticleSystem(true, mUIElements[(int)UIIDs.Psys1]));
        StartCoroutine(ToggleParticleSystem(true, mUIElements[(int)UIIDs.Psys2]));
        StartCoroutine(ToggleParticleSystem(true, mUIElements[(int)UIIDs.Psys3]));
        // The fourth particle system starts 2 s later; the other three have no delay, so their
        // coroutines run to the end inside StartCoroutine.
        StartCoroutine(ToggleParticleSystem(true, mUIElements[(int)UIIDs.Psys4], 2.0f));

        mState = MenuState.Loading;

        // With no current profile the name dialog is scheduled; until a name is entered the
        // welcome text shows the fallback name.
        if (string.IsNullOrEmpty(PlrProfileManager.GetCurrentProfile())) {
            StartCoroutine(AddFirstPlayer());
        }
    }

   
    void Update () {

        // Rebuilt every frame so a profile change made in any panel shows at once; the translated
        // format receives the player name as argument {0}.
        string aWelcomeFormat = LocalizationManager.GetTranslation("UI_Welcome_Text");
        string aPlayerName = PlrProfileManager.GetCurrentProfile();
        if (string.IsNullOrEmpty(aPlayerName)) {
            aPlayerName = "Unnamed Player";
        }
        mWelcomeText.text = string.Format(aWelcomeFormat, aPlayerName);

        // The cooldown only counts down while the track is silent.
        if (!AudioManager.IsPlaying("menu")) {
            mPlayingCounter -= Time.deltaTime;
            if (mPlayingCounter <= 0.0f) {
                AudioManager.PlayMusic("menu");
                AudioManager.Fade("menu", 0.5f);
                mPlayingCounter = 20.0f;
            }
        }
        

        if (mState == MenuState.Loading) {

            mStateTimer -= Time.deltaTime;
            if (mStateTimer <= 0.0f) {

                // Entered once Loading's 0.5 s has run out; every entry tween is started here in
                // one frame and sequenced only by its delay.
                mState = MenuState.AnimatingIn;
              
                RectTransform aRectTransform = mUIElements[(int)UIIDs.AngkorLogo].GetComponent<RectTransform>();

                AudioManager.PlaySfx("sfx_dialog_appears_whoosh");
                
                float aLogoScaleAnimTime = 0.7f;
                // The logo grows to mLogoScaleBase over 0.7 s while fading in; the stars' tweens
                // are delayed behind it.
                LeanTween.scale(aRectTransform, new Vector3(mLogoScaleBase, mLogoScaleBase, 1), aLogoScaleAnimTime).setEase(LeanTweenType.easeInQuad);
                LeanTween.alpha(aRectTransform, 1.0f, aLogoScaleAnimTime);


                float aBgScaleAnimTime = 0.4f;
                RectTransform aBgRectTransform = mUIElements[(int)UIIDs.AngkorLogoBGStar1].GetComponent<RectTransform>();
                // Star 1 scales in from 0.7 s to 1.1 s; both stars' fades run for 0.35 s starting
                // at 0.4 s.
                LeanTween.scale(aBgRectTransform, new Vector3(1, 1, 1), aBgScaleAnimTime).setDelay(aLogoScaleAnimTime).setEase(LeanTweenType.easeOutQuad);
                LeanTween.alpha(aBgRectTransform, 0.8f, aLogoScaleAnimTime / 2.0f).setDelay(aBgScaleAnimTime);


                aBgRectTransform = mUIElements[(int)UIIDs.AngkorLogoBGStar2].GetComponent<RectTransform>();
                // Star 2 scales from 0.7 + 0.4 = 1.1 s until 1.5 s.
                LeanTween.scale(aBgRectTransform, new Vector3(1, 1, 1), aBgScaleAnimTime).setDelay(aLogoScaleAnimTime + aBgScaleAnimTime).setEase(LeanTweenType.easeOutQuad);
                LeanTween.alpha(aBgRectTransform, 1, aLogoScaleAnimTime / 2.0f).setDelay(aBgScaleAnimTime);

                ButtonShowToggle(true);

                // AnimatingIn lasts 0.7 + 0.4 + 0.1 = 1.2 s, so Normal begins while star 2 is
                // still scaling; Normal only touches the logo and star 1.
                mStateTimer = aLogoScaleAnimTime + aBgScaleAnimTime + 0.1f;
            }
        }

        else if (mState == MenuState.AnimatingIn) {

            mStateTimer -= Time.deltaTime;
            if (mStateTimer <= 0.0f) {
                mState = MenuState.Normal;
            }
            
        }

        else if (mState == MenuState.Normal) {

            // With mLogoScaleBase at 1 the scale swings between 0.93 and 1.07, and one full cycle
            // takes 2π × 4 ≈ 25 s.
            mLogoTime += Time.deltaTime / 4;            
            float aScale = mLogoScaleBase + 0.07f * Mathf.Sin(mLogoTime);        
            mGameLogoTform.localScale = new Vector3(aScale, aScale, 1);

            // Rotate takes degrees, so star 1 turns one degree per second.
            mGameLogoBgStar1Tform.Rotate(new Vector3(0, 0, Time.deltaTime), Space.Self);

            mPlayButtonShineTimer -= Time.deltaTime;
            if (mPlayButtonShineTimer <= 0.0f) {
                mPlayButtonShineTimer = 10.0f;
                mUIElements[(int)UIIDs.Play].GetComponent<MainButton>().ShowShine(0.7f);
            }
        }
    }

    /// <summary>
    /// Works on either a UI particle system or a regular ParticleSystem, checked in that order; an
    /// object with neither is left alone. Stopping a regular system also clears its live particles.
    /// </summary>
    private IEnumerator ToggleParticleSystem(bool pTurnOn, GameObject pGobj, float pDelay = 0.0f) {

        if (pDelay > Mathf.Epsilon) {
            yield return new WaitForSeconds(pDelay);
        }

       
        UIParticleSystem aPsystem = pGobj.GetComponent<UIParticleSystem>();
        if (aPsystem != null) {

            if (pTurnOn) {
                aPsystem.Play();
            }
            else {
                aPsystem.Stop();
            }
        }
        else {
            ParticleSystem aPsystem2 = pGobj.GetComponent<ParticleSystem>();

            if (aPsystem2 != null) {
                if (pTurnOn) {
                    aPsystem2.Play();
                }
                else {
                    aPsystem2.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }        
    }

    /// <summary>
    /// Routes every menu button by its UIIDs index, and any panel opened over the menu also stops
    /// particle system 2. Credits and Exit wait 0.5 s, the fade's 0.2 s delay plus 0.3 s duration,
    /// so the scene change or quit happens once the screen is black. MoreGames only plays the click
    /// sound.
    /// </summary>
    public void OnButtonPress(int pButtonID) {

        AudioManager.PlaySfx("ui_button_click_big");

        if (pButtonID == (int)UIIDs.ChangePlayer) {
           
            mUIElements[(int)UIIDs.PanelProfile].GetComponent<ProfilePanel>().Fade(true, 0.3f, 0.2f);
            StartCoroutine(ToggleParticleSystem(false, mUIElements[(int)UIIDs.Psys2]));

        }
        else if (pButtonID == (int)UIIDs.Play) {

            mUIElements[(int)UIIDs.PanelFadeToBlack].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.7f);            
            StartCoroutine(ToggleParticleSystem(false, mUIElements[(int)UIIDs.Psys2]));
            // Play and PlayZen differ only in the ID passed on, which BeginGame uses to pick the
            // rules.
            HandlePlayButtonClick(pButtonID);
        }
        else if (pButtonID == (int)UIIDs.PlayZen) {

            mUIElements[(int)UIIDs.PanelFadeToBlack].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.7f);            
            StartCoroutine(ToggleParticleSystem(false, mUIElements[(int)UIIDs.Psys2]));
            HandlePlayButtonClick(pButtonID);
        }
        else if (pButtonID == (int)UIIDs.Options) {

            mUIElements[(int)UIIDs.PanelOptions].GetComponent<OptionsPanel>().Fade(true, 0.3f, 0.2f);
            StartCoroutine(ToggleParticleSystem(false, mUIElements[(int)UIIDs.Psys2]));
        }
        else if (pButtonID == (int)UIIDs.Achievements) {

            // The panel shows the trophies of the game manager's copy of the current save.
            GameManagerIc.LoadSaveGame();
            mUIElements[(int)UIIDs.PanelAchievements].GetComponent<PanelAchievements>().Fade(true, 0.3f, 0.2f);
            StartCoroutine(ToggleParticleSystem(false, mUIElements[(int)UIIDs.Psys2]));
        }
        else if (pButtonID == (int)UIIDs.Credits) {

            mUIElements[(int)UIIDs.PanelFadeToBlack].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);
            StartCoroutine(EnqueueSceneSwitchDelayed("Credits", 0.5f));
        }

        else if (pButtonID == (int)UIIDs.MoreGames) {
           
        }
        else if (pButtonID == (int)UIIDs.Exit) {
            mUIElements[(int)UIIDs.PanelFadeToBlack].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);
            StartCoroutine(ExitDelayed(0.5f));
        }
    }
    

    /// <summary>
    /// Slides the buttons from ChangePlayer to Exit in or out, each with its own stagger slot.
    /// </summary>
    private void ButtonShowToggle(bool pShow) {

        int aIx = 0;

        int aMax = (int)UIIDs.Exit;

        for (int i = 0; i <= aMax; i++) {

            // The decrement cancels the increment below, so PlayZen is not animated and takes no
            // slot: ChangePlayer gets 0, Play 1, MoreGames 2 and Exit 6.
            if (i == (int)UIIDs.PlayZen) {

                aIx--; // To accomodate for the empty space 
            }
            else if (pShow) {
                BringButtonOnScreen(mUIElements[i], 0, aIx);
            }
            else {
                // Passing UIIDs.Exit as the count lets ButtonHide reverse the stagger.
                ButtonHide(mUIElements[i], aMax, 0.2f, aIx);
            }

            aIx++;
        }
    }

    private void BringButtonOnScreen(GameObject pButton, float pDelay, int pIx) {

        // Slot 0 starts at 0.7 s, once the logo has scaled in, and each later slot 0.05 s after
        // the one before; slot 6 starts at 1.0 s.
        float aDelay = pDelay + 0.7f + 0.05f * pIx;
        RectTransform aTmpTform = pButton.GetComponent<RectTransform>();
        CanvasGroup aCanvasGroup = pButton.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(aCanvasGroup, 1.0f, 0.2f).setDelay(aDelay);

        // The current anchored position is the resting place: the button starts 100 units below
        // and rises to it with a small overshoot. The x captured here is kept for the whole tween.
        Vector2 aPosAnchor = aTmpTform.anchoredPosition;

        float aPos = aPosAnchor.y;
        LeanTween.value(aPos - 100.0f, aPos, 0.3f).setEase(LeanTweenType.easeOutBack)
                                                          .setDelay(aDelay).setOnUpdate((float pVal) => {
                                                              aPosAnchor.y = pVal;
                                                              aTmpTform.anchoredPosition = aPosAnchor;
                                                          });
    }

    private void ButtonHide(GameObject pButton, int pMax, float pDelay, int pIx) {

        // Reversed stagger: with pMax 7 and pDelay 0.2, slot 6 starts at 0.2 s and slot 0 at 0.5
        // s. The fade lags the slide by 0.1 s.
        float aDelay = pDelay + 0.05f * (pMax - pIx - 1);
        RectTransform aTmpTform = pButton.GetComponent<RectTransform>();
        CanvasGroup aCanvasGroup = pButton.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(aCanvasGroup, 0.0f, 0.3f).setDelay(aDelay + 0.1f);

        Vector2 aPosAnchor = aTmpTform.anchoredPosition;

        // The button ends 120 units below where it started.
        float aPos = aPosAnchor.y - 100.0f - 20.0f;
        LeanTween.value(aPosAnchor.y, aPos, 0.3f).setEase(LeanTweenType.easeInQuad)
                                                          .setDelay(aDelay).setOnUpdate((float pVal) => {
                                                              aPosAnchor.y = pVal;
                                                              aTmpTform.anchoredPosition = aPosAnchor;
                                                          });
    }

    private IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay) {
        
        yield return new WaitForSeconds(pDelay);
        // The scene switch is requested through the event queue, with the scene name as the only
        // argument.
        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
    }

    private IEnumerator ExitDelayed(float pDelay) {

        yield return new WaitForSeconds(pDelay);
        Application.Quit();
    }

    void HandlePlayButtonClick(int pButtonID) {

        // The save is loaded first so that DifficultyChosen reads loaded save data.
        GameManagerIc.LoadSaveGame();

        if (DifficultyChosen()) {

            // The last hide tweens end at 0.5 + 0.1 + 0.3 = 0.9 s, so the 1.3 s switch comes after
            // every button has left.
            ButtonShowToggle(false);
            StartCoroutine(EnqueueSceneSwitchDelayed("Tower", 1.3f));
            PlayerPrefs.SetInt("FadeInFromBlack", 1);
        }
        else {

            // Otherwise the player picks difficulty and ending mode first, and the coroutine
            // starts the game itself.
            StartCoroutine(RequestPlayerSelectDifficulty(pButtonID));

        }
        
    }

    /// <summary>
    /// Returns false when no save is loaded, so that case also leads to the difficulty prompt.
    /// </summary>
    private bool DifficultyChosen() {
        
        if (SaveGameManager.IsSaveLoaded()) {
            return SaveGameManager.GetSaveData().mPlayerHasChosenLossCond;            
        }

        return false;
    }

    /// <summary>
    /// Shows two selection panels one after the other and polls each every 0.1 s until it reports a
    /// choice. Each chosen index goes into both the save data and the player settings, and the save
    /// is marked so later Play presses skip this prompt. Both are saved before the game begins.
    /// </summary>
    private IEnumerator RequestPlayerSelectDifficulty(int pButtonID) {

        DifficultySelect aDifficultySelect = mUIElements[(int)UIIDs.PanelDifficultySel].GetComponent<DifficultySelect>();
        aDifficultySelect.Fade(true, 0.3f, 0.2f);

        while (!aDifficultySelect.DifficultySelected()) {
            yield return new WaitForSeconds(0.1f);
        }

        PlrGameSettingsManager.PlayerGameSettingsData aGameSettings = PlrGameSettingsManager.GetPlrSettingsData();
        PlayerSaveDataIc aSaveData = SaveGameManager.GetSaveData();

        aSaveData.mCurDifficulty = aDifficultySelect.GetToggleSelectedIx();
        aGameSettings.mDifficultyLevel = aSaveData.mCurDifficulty;

        DifficultySelect aEndModeSelect = mUIElements[(int)UIIDs.PanelTimeModeSel].GetComponent<DifficultySelect>();
        aEndModeSelect.Fade(true, 0.3f, 0.2f);

        while (!aEndModeSelect.DifficultySelected()) {
            yield return new WaitForSeconds(0.1f);
        }

        // The second panel's index becomes the loss condition, which BeginGame casts to
        // GameLoseCondition.
        aSaveData.mCurLossCondition = aEndModeSelect.GetToggleSelectedIx();
        aSaveData.mPlayerHasChosenLossCond = true;
        aGameSettings.mEndingMode = aSaveData.mCurLossCondition;

        SaveGameManager.SetSaveData(aSaveData);

        PlrGameSettingsManager.SavePlrSettings();

        SaveGameManager.Save();

        BeginGame(pButtonID);

    }

    /// <summary>
    /// Play uses the clear-all-tiles win rule with the difficulty and loss condition from the save.
    /// PlayZen keeps only the difficulty and turns off both win and loss rules. Both load level
    /// ToG1 and then enqueue the BeginGame event; any other ID does nothing.
    /// </summary>
    void BeginGame(int pButtonID) {

        if (pButtonID == (int)UIIDs.Play) {

            GameManagerIc.LoadSaveGame();
        
            GameManagerIc.SetWinCondition(GameWinningCondition.CLEAR_ALL_TILES);
            GameManagerIc.SetLevelFilePath("ToG1");
            PlayerSaveDataIc aSaveData = SaveGameManager.GetSaveData();
            GameManagerIc.SetCurDifficulty(aSaveData.mCurDifficulty);
            GameManagerIc.SetLoseCondition((GameLoseCondition)aSaveData.mCurLossCondition);

            GameEventManagerIc.EnqueueEvent("BeginGame", 0.0f);
        }
        else if (pButtonID == (int)UIIDs.PlayZen) {

            GameManagerIc.LoadSaveGame();

            GameManagerIc.SetLoseCondition(GameLoseCondition.NONE);
            GameManagerIc.SetWinCondition(GameWinningCondition.NONE);
            GameManagerIc.SetLevelFilePath("ToG1");
            GameManagerIc.SetCurDifficulty(SaveGameManager.GetSaveData().mCurDifficulty);
        
            GameEventManagerIc.EnqueueEvent("BeginGame", 0.0f);           

        }
     }
    
    /// <summary>
    /// Spawns the name dialog 1 s after start, and the instance replaces the prefab reference in
    /// mAddPlayerDialog. A zero anchored position and size delta make the dialog take the rect its
    /// anchors define. The cancel button is hidden, so the dialog can only close once a name is
    /// given.
    /// </summary>
    private IEnumerator AddFirstPlayer() {

        yield return new WaitForSeconds(1.0f);
    
        mAddPlayerDialog = Instantiate(mAddPlayerDialog, transform, false);

        RectTransform aRectTform = mAddPlayerDialog.GetComponent<RectTransform>();
        aRectTform.anchoredPosition = Vector2.zero;
        aRectTform.sizeDelta = Vector2.zero;

        DialogTextEntry aScriptTextEntry = mAddPlayerDialog.GetComponent<DialogTextEntry>();
            
        aScriptTextEntry.ToggleCancelButton(false);
        aScriptTextEntry.SetInstructionText(LocalizationManager.GetTranslation("UI_EnterPlayerName"));
        aScriptTextEntry.SetMaxCharsInInput(20);

        string aDone = LocalizationManager.GetTranslation("UI_DONE");
        aScriptTextEntry.SetButtonText(aDone, string.Empty);

        aScriptTextEntry.Fade(true, 0.3f, 0.2f);
        aScriptTextEntry.AddDelegate(AddFrstPlr);
    }

    void AddFrstPlr(string pPlayerName) {

        // An empty name is ignored and the dialog stays open, since only the code below destroys
        // it.
        if (string.IsNullOrEmpty(pPlayerName)) {
            return;
        }

        PlrProfileManager.AddPlrProfile(pPlayerName);
        
        // The new profile becomes current and is saved; the welcome text picks up the name on the
        // next Update.
        PlrProfileManager.SetCurrentProfile(pPlayerName);
        PlrProfileManager.SavePlrProfiles();
        
        StartCoroutine(DestroyFirstPlayerDialog());
    }

    private IEnumerator DestroyFirstPlayerDialog() {

        yield return new WaitForSeconds(0.3f);
            
        Destroy(mAddPlayerDialog);
    }

    /// <summary>
    /// Indices into mUIElements. Entries 0 to 7 are the menu buttons, and the same values are the
    /// button IDs that OnButtonPress receives.
    /// </summary>
    public class UIIDs {
        
        public const int ChangePlayer = 0;
        public const int Play = 1;
        public const int PlayZen = 2;
        public const int MoreGames = 3;
        public const int Options = 4;
        public const int Achievements = 5;
        public const int Credits = 6;
        public const int Exit = 7;
        public const int WelcomeText = 8;
        public const int VersionText = 9;
        public const int PanelProfile = 10;
        public const int PanelOptions = 11;
        public const int PanelAchievements = 12;
        public const int PanelFadeToBlack = 13;
        public const int AngkorLogo = 14;
        public const int AngkorLogoBGStar1 = 15;
        public const int AngkorLogoBGStar2 = 16;
        public const int BgImg = 17;
        public const int Psys1 = 18;
        public const int Psys2 = 19;
        public const int Psys3 = 20;
        public const int PanelDifficultySel = 21;
        public const int PanelTimeModeSel = 22;
        public const int Psys4 = 23;
    }

    public enum MenuState {

        None,
        Loading,
        AnimatingIn,
        Normal,
        Ending,
        Ended
    }
}
