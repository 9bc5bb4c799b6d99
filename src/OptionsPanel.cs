/*
 * Runs the options dialog for music and effects volume, fullscreen, difficulty, ending mode and
 * graphics quality. Each fade in reads the stored settings back into the controls, and the change
 * handlers write into the same settings object. Done saves the settings, copies difficulty and
 * ending mode into the save data, applies the quality level and fades the panel out. Update then
 * deactivates the panel once the fade time has passed. While a game is running the difficulty and
 * ending toggles cannot be changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour {

    public GameObject[] mUIObjects;
   
    private bool mIsFadingOut;
    private float mFadeTimer;
    /// <summary>
    /// Stays false until the first InitSliders has set the controls. The toggle handlers play the
    /// click sound only when it is true, and it is never reset.
    /// </summary>
    private bool mPlayCheckBoxSfx;
    /// <summary>
    /// Settings object that the controls fill and Done writes; it is fetched in Start, or in
    /// InitSliders if Fade runs first.
    /// </summary>
    private PlrGameSettingsManager.PlayerGameSettingsData mPlrGameSettingsData;
    /// <summary>
    /// Debounce for the effects test sound: each slider change restarts it at 0.2 s, so the sound
    /// plays once, 0.2 s after the last change.
    /// </summary>
    private float mSfxChangeTimer;
    /// <summary>
    /// Set on each fade in; Done uses it to decide whether to reload the save.
    /// </summary>
    private bool mGameIsPlaying;

    private List<Toggle> mTogglesDifficulty = new List<Toggle>();
    private List<Toggle> mTogglesLevelLoseMode = new List<Toggle>();
    private List<Toggle> mTogglesGraphics = new List<Toggle>();
   
    #region Setup    

    /// <summary>
    /// Indices into mUIObjects, in the inspector's order.
    /// </summary>
    private enum UIIDs {

        SliderMusic = 0,
        SliderSfx,
        ToggleFullscreen,
       
        ToggleGroupChallenge,
        

        Done,
        MainDialog,

        ToggleGroupEndLimit,
        ToggleDifficultyCasual,
        ToggleDiffcultyExpert,
        ToggleEndingEndless,
        ToggleEndingMoves,
        ToggleEndingTime,
        ToggleGraphicsFast,
        ToggleGraphicsHigh
    }

    void Start () {
        mPlrGameSettingsData = PlrGameSettingsManager.GetPlrSettingsData();        
    }

    private void InitSliders(bool pGameIsPlaying) {

        if (mPlrGameSettingsData == null) {
            mPlrGameSettingsData = PlrGameSettingsManager.GetPlrSettingsData();
        }

        mTogglesDifficulty.Add(mUIObjects[(int)UIIDs.ToggleDifficultyCasual].GetComponent<Toggle>());
        mTogglesDifficulty.Add(mUIObjects[(int)UIIDs.ToggleDiffcultyExpert].GetComponent<Toggle>());
        
        // List order is Moves, Time, Endless, unlike the enum, so ending mode 0 selects Moves and
        // 2 selects Endless.
        mTogglesLevelLoseMode.Add(mUIObjects[(int)UIIDs.ToggleEndingMoves].GetComponent<Toggle>());        
        mTogglesLevelLoseMode.Add(mUIObjects[(int)UIIDs.ToggleEndingTime].GetComponent<Toggle>());
        mTogglesLevelLoseMode.Add(mUIObjects[(int)UIIDs.ToggleEndingEndless].GetComponent<Toggle>());

        mTogglesGraphics.Add(mUIObjects[(int)UIIDs.ToggleGraphicsFast].GetComponent<Toggle>());
        mTogglesGraphics.Add(mUIObjects[(int)UIIDs.ToggleGraphicsHigh].GetComponent<Toggle>());
        
        Slider aSliderMusic = mUIObjects[(int)UIIDs.SliderMusic].GetComponent<Slider>();
        Slider aSliderSfx = mUIObjects[(int)UIIDs.SliderSfx].GetComponent<Slider>();

        Toggle aToggleFullscreen = mUIObjects[(int)UIIDs.ToggleFullscreen].GetComponent<Toggle>();

        aSliderMusic.value = mPlrGameSettingsData.mMasterVolume;
        aSliderSfx.value = mPlrGameSettingsData.mSoundFXVolume;

        aToggleFullscreen.isOn = mPlrGameSettingsData.mIsFullScreen;

        // The stored indices must fit these lists: difficulty 0 or 1, ending mode 0 to 2, graphics
        // 0 or 1.
        mTogglesDifficulty[mPlrGameSettingsData.mDifficultyLevel].isOn = true;

        mTogglesLevelLoseMode[mPlrGameSettingsData.mEndingMode].isOn = true;
        mTogglesGraphics[mPlrGameSettingsData.mGraphicsQuality].isOn = true;

        // Difficulty and ending mode are locked while a game is running, and open again otherwise.
        for (int i = 0; i < mTogglesDifficulty.Count; i++) {
            mTogglesDifficulty[i].interactable = !pGameIsPlaying;
        }

        for (int i = 0; i < mTogglesLevelLoseMode.Count; i++) {
            mTogglesLevelLoseMode[i].interactable = !pGameIsPlaying;
        }

        mPlayCheckBoxSfx = true;
    }
   
    #endregion

    #region Update

    // Update is called once per frame
    void Update () {

        // Deactivating the object ends the fade-out and also stops Update until the next fade in.
        if (mIsFadingOut) {

            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0) {
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }
                
        if (mSfxChangeTimer > 0.0f) {

            mSfxChangeTimer -= Time.deltaTime;


            if (mSfxChangeTimer <= 0.0f) {
                AudioManager.PlaySfx("ui_sfx_vol_test");
            }
        }
    }

    #endregion
        

    private void SwitchFullscreenMode(bool pIsFullSCreen) {
        
        // Only a real change touches the screen and the stored setting. Fullscreen keeps the
        // current width and height, while windowed mode always drops to 1366 by 768.
        if (pIsFullSCreen != Screen.fullScreen) {
                       
            Screen.fullScreen = pIsFullSCreen;
            
            if (pIsFullSCreen) {
                Screen.SetResolution(Screen.width, Screen.height, FullScreenMode.ExclusiveFullScreen);
            }
            else {
                Screen.SetResolution(1366, 768, FullScreenMode.Windowed);
            }

            mPlrGameSettingsData.mIsFullScreen = pIsFullSCreen;
        }        
    }

    /// <summary>
    /// Fading in rebuilds the controls from the settings and grows the dialog from half size with
    /// an overshoot. Fading out shrinks it back and lets Update deactivate the panel after pTimer +
    /// pDelay seconds.
    /// </summary>
    public void Fade(bool pFadeIn, float pTimer, float pDelay, bool pGameIsPlaying = false) {

        if (pFadeIn) {

            AudioManager.PlaySfx("sfx_dialog_appears_whoosh");
            gameObject.SetActive(true);
            mGameIsPlaying = pGameIsPlaying;
            InitSliders(pGameIsPlaying);
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform aRectTransform = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();

            aRectTransform.localScale = new Vector3(0.5f, 0.5f, 1);
            LeanTween.scale(aRectTransform, new Vector3(1, 1, 1), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
        }
        else {
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform aRectTransform = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(aRectTransform, new Vector3(0.5f, 0.5f, 1), pTimer).setDelay(pDelay);


            mIsFadingOut = true;
            mFadeTimer = pTimer + pDelay;
        }
    }


    #region On Button Press, Activate, Deactivate

    public void OnToggleFullScreen(bool pIsFullSCreen) {
       
        SwitchFullscreenMode(pIsFullSCreen);

        if (mPlayCheckBoxSfx) {
            AudioManager.PlaySfx("ui_check_box_click");
        }
    }
   
    public void OnChangeGameVolumeSlider(float pVolume) {

        mPlrGameSettingsData.mMasterVolume = pVolume;

        // The master volume value drives only the Music mixer group.
        AudioManager.SetMixerGroupVolume("Music", mPlrGameSettingsData.mMasterVolume);
    }

    public void OnChangeSoundFXSlider(float pVolume) {

        mPlrGameSettingsData.mSoundFXVolume = pVolume;
        AudioManager.SetMixerGroupVolume("Sfx", mPlrGameSettingsData.mSoundFXVolume);

        mSfxChangeTimer = 0.2f;

    }

    public void OnToggleDifficulty(int pId) {

        if (mPlayCheckBoxSfx) {
            AudioManager.PlaySfx("ui_check_box_click");
        }

        mPlrGameSettingsData.mDifficultyLevel = pId;
    }

    public void OnToggleGameEndingMode(int pId) {

        mPlrGameSettingsData.mEndingMode = pId;

        if (mPlayCheckBoxSfx) {
            AudioManager.PlaySfx("ui_check_box_click");
        }
    }

    public void OnToggleGraphics(int pId) {

        mPlrGameSettingsData.mGraphicsQuality = pId;

        if (mPlayCheckBoxSfx) {
            AudioManager.PlaySfx("ui_check_box_click");
        }
    }

    public void OnButtonPressed(int pButtonID) {

        // On non-mobile platforms, any press first puts the screen back to the stored fullscreen
        // state if the two have drifted apart.
        if (!Application.isMobilePlatform) {

            if (Screen.fullScreen != mPlrGameSettingsData.mIsFullScreen) {
                SwitchFullscreenMode(mPlrGameSettingsData.mIsFullScreen);
            }
        
        }

        AudioManager.PlaySfx("ui_button_click_big");

        UIIDs aButtonID = (UIIDs)pButtonID;

        if (aButtonID == UIIDs.SliderMusic) {
           
            return;
        }
        else if (aButtonID == UIIDs.Done) {

            try {
                PlrGameSettingsManager.SavePlrSettings(mPlrGameSettingsData);

                /* Update the save game file with any changes to the game settings that made sense to save as part of the
                 *  player's save data/ progress; during a round the save is not reloaded into it */
                if (!mGameIsPlaying) {
                    GameManagerIc.LoadSaveGame();
                }
                PlayerSaveDataIc aSaveData = SaveGameManager.GetSaveData();
                aSaveData.mCurDifficulty = mPlrGameSettingsData.mDifficultyLevel;
                aSaveData.mCurLossCondition = mPlrGameSettingsData.mEndingMode;
                SaveGameManager.SetSaveData(aSaveData);

                SaveGameManager.Save();

                // Graphics choice 0 maps to quality level 1, and any higher choice maps to level
                // 2.
                if (mPlrGameSettingsData.mGraphicsQuality == 0) {
                    QualitySettings.SetQualityLevel(1);
                }
                else if (mPlrGameSettingsData.mGraphicsQuality >= 1) {
                    QualitySettings.SetQualityLevel(2);
                }
            }
            catch (System.Exception aExc) {
                // A failure is logged, and the panel still closes because the fade-out below runs
                // either way.
                GenLog.LogError("{0}.OnButtonPressed(): {1}", GetType().FullName, aExc.Message);
            }

            Fade(false, 0.2f, 0.1f);


        }
    }

    #endregion

}
