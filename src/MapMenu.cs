/*
 * Runs the world map screen: its intro animation, its background music and the buttons that leave
 * the map. Start fades in from black and fades out other music tracks. It then slides the menu bar
 * in and pops each of the ten world buttons in with a staggered delay, flagging the world that
 * holds the player's next levels. OnButtonClick is the single handler for the map's buttons, which
 * are identified by their UIIDs indices into mUIElements. Scene changes wait until the fade to
 * black has finished before queuing a game event.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMenu : MonoBehaviour {

    /// <summary>
    /// Constants double as button IDs passed to OnButtonClick and as indices into mUIElements, so
    /// the inspector array must follow this order.
    /// </summary>
    private class UIIDs
    {
        public const int MainMenuBtn = 0;
        public const int VillageBtn = 1;
        public const int PlayBtn = 2;
        public const int FadeToBlackPanel = 3;
        public const int PanelMapMenu = 4;
        public const int PanelMapBG = 5;
        public const int BtnVillageGate = 6;
        public const int BtnPathToWitchHut = 7;
        public const int BtnTheWitchHut = 8;
        public const int BtnPathToAncientTemple = 9;
        public const int BtnRuinedGate = 10;
        public const int BtnTempleTeleporter = 11;
        public const int BtnPortal = 12;
        public const int BtnLavaBridge = 13;
        public const int BtnVolcanoStairs = 14;
        public const int BtnVolcanoEntrance = 15;
        public const int BtnAchievements = 16;
        public const int AchievementsPanel = 17;
        public const int LevelInfoPanel = 18;
        public const int LevelInfoStartBtn = 19;
        public const int LevelInfoStartTimeless = 20;
    }

    public GameObject[] mUIElements;

    public Vector2 mPosStart;
    public Vector2 mPosEnd;

    /// <summary>
    /// Starts at 0, so the map music begins on the first frame.
    /// </summary>
    private float mPlayingCounter;

    // Use this for initialization
    void Start () {
        // Screenfade.
        float _fadeTimer = 0.5f;
        mUIElements[(int)UIIDs.FadeToBlackPanel].SetActive(true);
        mUIElements[(int)UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(false, _fadeTimer, 0.001f);

        PlayStatsIc _playstats = GameManagerIc.GetPlayStats();
        if(_playstats != null)
        {
            // The music of the last played level is faded out, if play stats exist.
            AudioManager.Fade(_playstats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true, 0.0f);
        }

        AudioManager.Fade("menu", 0.5f, true, 0.0f);
        AudioManager.Fade("VictoryMusic", 0.5f, true, 0.0f);

        AudioManager.Fade("village", 0.5f, true, 0.0f);

        // Animate UI
        Fade(true, 0.3f, _fadeTimer + 0.1f);
        int _animationIndex = 0;
        // Covers indices 6 to 15, the ten world buttons; _animationIndex counts them from 0 for
        // the stagger.
        for (int i = (int)UIIDs.BtnVillageGate; i <= (int)UIIDs.BtnVolcanoEntrance; i++)
        {
            if (i == (int)UIIDs.BtnVolcanoEntrance)
            {
                // The volcano entrance starts closer to full size than the others, so its pop-in
                // is smaller.
                mUIElements[i].GetComponent<Transform>().localScale = new Vector3(0.97f, 0.97f, 1.0f);
            }
            else
            {
                // Set levels to correct starting scale
                mUIElements[i].GetComponent<Transform>().localScale = new Vector3(0.95f, 0.95f, 1.0f);
            }

            Image _image = mUIElements[i].GetComponent<Image>();
            Color _col = _image.color;
            // Alpha is zeroed first so the tween below fades each button in from invisible.
            _image.color = new Color(_col.r, _col.g, _col.b, 0.0f);

            RectTransform _trans = mUIElements[i].GetComponent<RectTransform>();
            // Each button starts 0.1 s after the previous one: the fourth, index 3, begins at 0.25
            // + 0.3 = 0.55 s.
            LeanTween.alpha(_trans, 1.0f, 0.2f).setDelay(_fadeTimer / 2.0f + _animationIndex * 0.1f).setEase(LeanTweenType.easeOutBack);
            LeanTween.scale(_trans, new Vector3(1.0f, 1.0f, 1.0f), 0.3f).setDelay(_fadeTimer / 2.0f + _animationIndex * 0.1f).setEase(LeanTweenType.easeOutBack);

            // Play start particle effect
            UIParticleGroup _particles = mUIElements[i].GetComponent<UIParticleGroup>();
            if(_particles != null)
            {
                _particles.Play();
            }

            // Show flags for levels that that have been completed
            int _worldIndex = i - (int)UIIDs.BtnVillageGate;
            // Without play stats, no levels count as completed.
            int _totalLevelsCompleted = _playstats != null ? _playstats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted : 0;
            // Only the world holding the next levels gets a flag. With 23 completed, world 2
            // (levels 20 to 29) matches, which is BtnTheWitchHut; at 100 or more, no world
            // matches.
            if (_totalLevelsCompleted >= _worldIndex * 10 && _totalLevelsCompleted < (_worldIndex + 1) * 10)
            {
                // Each world button needs a child named ImageFlag with a CanvasGroup and a
                // SimpleAnimImage.
                Transform _flag = mUIElements[i].transform.Find("ImageFlag");
                LeanTween.alphaCanvas(_flag.gameObject.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setDelay(_fadeTimer / 2.0f + _animationIndex * 0.1f);
                _flag.gameObject.GetComponent<SimpleAnimImage>().StartAnimating(SimpleAnimImage.AnimModeImage.Loop, 0.100f, false);
            }

            _animationIndex++;
        }

        // Animate bg overlay contents
        mUIElements[(int)UIIDs.PanelMapBG].GetComponent<Transform>().localScale = new Vector3(1.1f, 1.1f, 1.0f);
        RectTransform _rect = mUIElements[(int)UIIDs.PanelMapBG].GetComponent<RectTransform>();
        // The background starts at 110 percent and settles to full size in 0.5 s.
        LeanTween.scale(_rect, new Vector3(1.0f, 1.0f, 1.0f), 0.5f).setDelay(_fadeTimer / 2.0f);
    }
	
	// Update is called once per frame
	void Update () {
		if(AudioManager.IsPlaying("map") == false)
        {
            // The counter only runs while the map track is silent, so after the track ends about
            // 20 s pass before it is played again.
            mPlayingCounter -= Time.deltaTime;
            if(mPlayingCounter <= 0.0f)
            {
                AudioManager.PlayMusic("map", false, 0.0f);
                AudioManager.Fade("map", 0.5f, false, 0.0f);
                mPlayingCounter = 20.0f;
            }
        }

        if(Input.GetKeyDown(KeyCode.F1))
        {
            // F1 saves a screenshot at any time on this screen.
            GenMiscHelpers.TakeScreenshot("AngkorRunefall");
        }
	}

    ///<summary>Handle all the UI buttons.</summary>
    public void OnButtonClick(int pButtonID)
    {
        AudioManager.PlaySfx("ui_button_click_big", -1, 0.0f);

        // Scene switches wait 0.5 s, which equals the fade's 0.2 s delay plus its 0.3 s duration,
        // so the screen is black before the event is queued.
        if (pButtonID == (int)UIIDs.MainMenuBtn)
        {
            // Fade out
            mUIElements[(int)UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);

            // Now switch the scene
            StartCoroutine(EnqueueSceneSwitchDelayed("MainMenu", 0.5f));
        }
        else if (pButtonID == (int)UIIDs.VillageBtn)
        {
            // Fade out
            mUIElements[(int)UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);
            // Now switch the scene
            StartCoroutine(EnqueueSceneSwitchDelayed("Village", 0.5f));
        }
        else if (pButtonID == (int)UIIDs.PlayBtn)
        {
            // Also reached from LevelButtonSpawner when a level is picked.
            mUIElements[(int)UIIDs.LevelInfoPanel].SetActive(true);
        }
        else if(pButtonID == (int)UIIDs.BtnAchievements)
        {
            mUIElements[(int)UIIDs.AchievementsPanel].GetComponent<PanelAchievements>().Fade(true, 0.3f, 0.2f);
        }
        else if(pButtonID == (int)UIIDs.LevelInfoStartBtn)
        {
            // The two start buttons differ only in the lose condition: TIMED here, NONE for the
            // timeless start.
            GameManagerIc.SetLoseCondition(GameLoseCondition.TIMED);

            // Fade out
            mUIElements[(int)UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);

            // Now switch the scene
            StartCoroutine(EnqueueSceneSwitchDelayed("Game", 0.5f));

            // Hide
            mUIElements[(int)UIIDs.LevelInfoPanel].GetComponent<LevelInfoPanel>().Fade(false, 0.2f, 0.0f);
        }
        else if(pButtonID == (int)UIIDs.LevelInfoStartTimeless)
        {
            GameManagerIc.SetLoseCondition(GameLoseCondition.NONE);

            // Fade out
            mUIElements[(int)UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(true, 0.3f, 0.2f);

            // Now switch the scene
            StartCoroutine(EnqueueSceneSwitchDelayed("Game", 0.5f));

            // Hide
            mUIElements[(int)UIIDs.LevelInfoPanel].GetComponent<LevelInfoPanel>().Fade(false, 0.2f, 0.0f);
        }
    }

    System.Collections.IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay)
    {
        yield return new WaitForSeconds(pDelay);

        // The game scene is started through a BeginGame event instead of a named scene switch.
        if (pSceneToSwitchTo == "Game")
        {
            GameEventManagerIc.EnqueueEvent("BeginGame", 0.2f);
        }
        else
        {
            GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
        }
        
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if(pFadeIn)
        {
            this.gameObject.SetActive(true);
            // Fading in slides the menu panel to mPosEnd.x, keeping its current y.
            RectTransform _rect = mUIElements[(int)UIIDs.PanelMapMenu].GetComponent<RectTransform>();
            Vector2 _y = _rect.anchoredPosition;
            LeanTween.move(_rect, new Vector3(mPosEnd.x, _y.y, 0.0f), pTimer).setEase(LeanTweenType.easeOutQuad).setDelay(pDelay);
            AudioManager.PlaySfx("sfx_menu_bar_slides_in", -1, 0.0f);
        }
        else
        {
            // Fading out slides this object's own RectTransform back to mPosStart.x, keeping its
            // y.
            RectTransform _rect = this.gameObject.GetComponent<RectTransform>();
            Vector2 _y = _rect.anchoredPosition;
            LeanTween.move(_rect, new Vector3(mPosStart.x, _y.y, 0.0f), pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
            AudioManager.PlaySfx("sfx_menu_bar_slides_in", -1, 0.0f);
        }
    }
}
