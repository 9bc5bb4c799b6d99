/*
 * Runs the minigame HUD: it shows the moves or time left, an animated score counter and a star
 * progress bar, reading them each frame from the shared PlayStatsIc, and it handles the pause,
 * options, quit and skip buttons. UIObjs is indexed by position, so its Inspector order must match
 * what the code reads. Start caches the text and image components, and the static Init must come
 * after Start, since InitInternal writes to those cached fields. The panel slides vertically
 * between PosStart and PosEnd with LeanTween, and two game events slide it out or show a fireworks
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class MinigameUIHud : MonoBehaviour
{
    /// <summary>
    /// The values are the ints passed to OnButtonPress, so ButtonMenu is 4 and ButtonSkip is 10;
    /// UIObjs[8] and UIObjs[9] are read as the in-game menu and the options panel.
    /// </summary>
    private enum UIObjIDs
    {
        // Left Side
        TextMovesLeft,   
        TextMovesLeftNo, 

        // Right Side
        TextScoreNo,     
        ImageScoreBG,    

        // Top Buttons
        ButtonMenu,     // 4
        ButtonStopPlaying,
        ButtonOptions,

        // Pause stuff
        ButtonResume,   // 7
        PanelInGameMenu,// 8  
        PanelOptions,   // 9

        // Lose stuff
        ButtonSkip,     // 10
    };

    public GameObject[] UIObjs;
    public Vector2 PosStart, PosEnd;
    public PanelFadeToBlack LevelFader;

    /// <summary>
    /// These are cached in Start from UIObjs 0 to 3.
    /// </summary>
    Text mLoseConditionVal, mLoseCondition, mScoreText;
    Image mStarProgressBar;
    private Dictionary<int, int> mRuneIdToUI = new Dictionary<int, int>();

    GameLoseCondition mLoseCond = GameLoseCondition.NONE;
    GameWinningCondition mWinCond = GameWinningCondition.CLEAR_ALL_TILES;
    [HideInInspector]
    public int mStarsAchieved = 0;

    float mLoseValue = 0.0f;
    /// <summary>
    /// mScoreCur is the target score, mScoreShowing the number on screen, and mDScore the step
    /// added each frame.
    /// </summary>
    int mScoreCur = 0, mScoreShowing = 0, mDScore = 0;


    void Awake()
    {
        _mInstance = this;
    }

    void Start()
    {
        AddEventHandlers();

        mLoseCondition = UIObjs[0].GetComponent<Text>();
        mLoseConditionVal = UIObjs[1].GetComponent<Text>();
        mLoseConditionVal.text = mLoseValue.ToString();

        mScoreText = UIObjs[2].GetComponent<Text>();

        mStarProgressBar = UIObjs[3].GetComponent<Image>();
        mStarProgressBar.fillAmount = 0.0f;
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void OnApplicationFocus(bool pHasFocus)
    {
        // Losing focus while not already paused pauses both managers and brings up the in-game
        // menu; regaining focus does nothing here, so the player must press Resume.
        if (pHasFocus!=true && GameManagerIc.IsGamePaused()!=true)
        {
            GameManagerIc.GamePause(!pHasFocus);
            MiniGameManager.Pause(!pHasFocus);
            UIObjs[8].GetComponent<Fadeable>().Fade(true, 0.5f, 0.5f);
        }
    }

    void Update()
    {
        bool updateTimer = false, updateScore = false;
        // Updating continues in every state declared at or after GamePlay in MiniGameState.
        updateTimer = MiniGameManager.GetGameState() >= MiniGameManager.MiniGameState.GamePlay;
        updateScore = MiniGameManager.GetGameState() >= MiniGameManager.MiniGameState.GamePlay;

        if (updateTimer)
        {
            // With the NONE lose condition neither branch runs, so the empty value text set in
            // InitInternal stays.
            if (mLoseCond == GameLoseCondition.TIMED)
            {
                UpdateTimer();
            }
            else if (mLoseCond == GameLoseCondition.STANDARD)
            {
                UpdateMoves();
            }

            UpdateScore();
        }

        if (updateScore)
        {
            UpdateStarProgressBar2();
        }
    }

    public void OnButtonPress(int pButtonID)
    {
        // The click plays for every button, so Resume plays it twice.
        AudioManager.PlaySfx("ui_button_click_big");

        if (pButtonID == (int)UIObjIDs.ButtonMenu)
        {
            UIObjs[8].GetComponent<Fadeable>().Fade(true, 0.5f, 0.5f);
            AudioManager.PlaySfx("sfx_dialog_appears_whoosh");
            GameManagerIc.GamePause(true);
            MiniGameManager.Pause(true);
        }
        else if (pButtonID == (int)UIObjIDs.ButtonOptions)
        {
            UIObjs[9].GetComponent<OptionsPanel>().Fade(true, 0.3f, 0.2f, true);
        }
        else if (pButtonID == (int)UIObjIDs.ButtonResume)
        {
            GameManagerIc.GamePause(false);
            MiniGameManager.Pause(false);
            UIObjs[8].GetComponent<Fadeable>().Fade(false, 0.3f, 0.2f);
            AudioManager.PlaySfx("ui_button_click_big");
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");
        }
        else if (pButtonID == (int)UIObjIDs.ButtonStopPlaying)
        {
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

            LevelFader.Fade(true, 0.5f, 0);
            // The fade and the delay both last 0.5 seconds, so the screen is dark before the
            // scene-switch event is enqueued.
            StartCoroutine(EnqueueSceneSwitchDelayed("Tower", 0.5f));
            TowerGenerator.SetTowerCoverAlpha(0, 0.5f);
        }
        else if (pButtonID == (int)UIObjIDs.ButtonSkip)
        {
            GameEventManagerIc.EnqueueEvent("SkipMinigame", string.Empty);
        }
    }

    IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay)
    {
        yield return new WaitForSeconds(pDelay);

        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            // Fading out does not deactivate the object, so it stays active off-screen.
            gameObject.SetActive(true);

            RectTransform transf = gameObject.GetComponent<RectTransform>();
            Vector2 pos = transf.anchoredPosition;
            LeanTween.move(transf, new Vector3(pos.x, PosEnd.y, 0), pTimer).setEase(LeanTweenType.easeOutQuad).setDelay(pDelay);
        }
        else
        {
            RectTransform transf = gameObject.GetComponent<RectTransform>();
            Vector2 pos = transf.anchoredPosition;
            LeanTween.move(transf, new Vector3(pos.x, PosStart.y, 0), pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
        }
    }
    

    // stuff below is calld via statics. Safer to go via statics rather than non-statics
    public void InitInternal()
    {
        mStarProgressBar.fillAmount = 0.0f;

        mRuneIdToUI = new Dictionary<int, int>();
        mStarsAchieved = 0;

        mLoseValue = 0;
        mScoreCur = mScoreShowing = mDScore = 0;

        Fade(true, 0.5f, 0.5f);

        LevelData level = MiniGameManager.GetLevelData();

        // When the EditorPlayFile key exists, the lose condition comes from the level data;
        // otherwise GameManagerIc supplies it.
        mLoseCond = PlayerPrefs.HasKey("EditorPlayFile") ? level.mLoseCond : GameManagerIc.GetLoseCondition();

        mWinCond = level.mWinningCond;

        if (mLoseCond == GameLoseCondition.STANDARD)
        {
            mLoseCondition.GetComponent<Text>().text = LocalizationManager.GetTranslation("UI_MOVES_LEFT");
            mLoseValue = level.mLoseVals[0];
        }
        else if (mLoseCond == GameLoseCondition.TIMED)
        {
            mLoseCondition.GetComponent<Text>().text = LocalizationManager.GetTranslation("UI_TIME_LEFT");
            // The time limit is in seconds, as UpdateTimer subtracts mPlayTimer from it.
            mLoseValue = level.mLoseVals[1];
        }
        else
        {
            mLoseCondition.GetComponent<Text>().text = LocalizationManager.GetTranslation("UI_Timeless_Caps");
            mLoseConditionVal.GetComponent<Text>().text = string.Empty;
            mLoseValue = 0.0f;
        }
    }

    public void UpdateTimer()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // A limit of 120 with 45.7 seconds played gives 74.3, truncated to 74 and shown as "01:
        // 14".
        int newTime = (int)(mLoseValue - playStats.mPlayTimer);
        if (newTime < 0) { newTime = 0; }
        SetTimerText(newTime);
    }

    public void UpdateMoves()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // Despite the name, this holds moves left: a limit of 30 with 7 moves shows "23".
        int newTime = (int)(mLoseValue - playStats.mMoves);
        if (newTime < 0) { newTime = 0; }

        mLoseConditionVal.text = newTime.ToString();
    }

    public void UpdateScore()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // handle changes when playstats changes
        if (playStats.mScore > mScoreCur)
        {
            mScoreCur = playStats.mScore;
            // The step is the gap times the frame time, so at 60 fps a gap of 10000 gives 166 per
            // frame and the count takes about a second; it is recomputed only when the score
            // rises.
            mDScore = (int)(((float)(mScoreCur - mScoreShowing) * Time.deltaTime) / 1);

            // some animations
            LeanTween.scale(mScoreText.rectTransform, new Vector3(1.2f, 1.2f, 1), 0.1f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(mScoreText.rectTransform, new Vector3(1.0f, 1.0f, 1), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
        }

        // to display score changing
        if (mScoreShowing < mScoreCur)
        {
            mScoreShowing = mScoreShowing + mDScore;

            // Tiny steps would stall the count, so the score snaps to its target once the step is
            // below 2, or once a step passes it.
            if (Mathf.Abs(mDScore) < 2 || mScoreShowing > mScoreCur) { mScoreShowing = mScoreCur; }
            mScoreText.text = mScoreShowing.ToString();
        }
    }

    public void UpdateStarProgressBar()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();

        // The fill has three bands: up to the target it is 0.58 times the ratio, the next 5 extra
        // actions take it to 0.8, and later ones move it toward 1. With a target of 12 and 15
        // actions, reachedTo is 3 and the fill is 0.58 + 0.22 * 0.6 = 0.712.
        float ratio = (float)playStats.mOneStarActionsDone / (float)playStats.mOneStarActions;

        if (playStats.mOneStarActionsDone < playStats.mOneStarActions)
        {
            mStarProgressBar.fillAmount = 0.58f * ratio;
        }
        else
        {
            float div = 5.0f;
            float reachedTo = playStats.mOneStarActionsDone - playStats.mOneStarActions;
            int oldStars = 0;
            if (reachedTo > div)
            {
                // reached 3 stars
                mStarProgressBar.fillAmount = 0.8f + 0.2f * (reachedTo - div) / div;
                if (mStarsAchieved <= 1) { oldStars = mStarsAchieved; mStarsAchieved = 2; }
                else if (mStarsAchieved == 2 && mStarProgressBar.fillAmount >= 1.0f) { oldStars = mStarsAchieved; mStarsAchieved = 3; }
            }
            else
            {
                if (mStarsAchieved == 0) { oldStars = mStarsAchieved; mStarsAchieved = 1; }

                mStarProgressBar.fillAmount = 0.58f + 0.22f * reachedTo / div;
            }
        }
    }

    /// <summary>
    /// The star value maps onto the same bands: 0 to 1 fills 0 to 0.58, 1 to 2 fills 0.58 to 0.8,
    /// and 2 to 3 fills 0.8 to 0.95. Since UpdateStars gives either a fraction below 0.75 or 2, 0.5
    /// shows 0.29, 2 shows 0.8, and the time bonus of 3 shows 0.95.
    /// </summary>
    public void UpdateStarProgressBar2()
    {
        PlayStatsIc playStats = GameManagerIc.GetPlayStats();
        float starsReal = playStats.mStars;

        if (starsReal < 1.0f)
        {
            mStarProgressBar.fillAmount = 0.58f * starsReal;
        }
        else
        {
            starsReal -= 1.0f;
            if (starsReal < 1.0f)
            {
                mStarProgressBar.fillAmount = 0.58f + 0.22f * starsReal;
            }
            else
            {
                starsReal -= 1.0f;
                mStarProgressBar.fillAmount = 0.80f + 0.15f * starsReal;
            }
        }
    }

    public void SetTimerText(int timer)
    {
        int seconds, minutes;

        // The division is done on ints before the float cast, so 125 gives 2 minutes and 5 seconds
        // and shows "02: 05". UpdateTimer clamps at 0, so it never reaches the negative branch.
        minutes = Mathf.FloorToInt((float)(timer / 60));
        seconds = timer % 60;

        if (timer < 0)
        {
            mLoseConditionVal.text = "00: 00";
        }
        else if (minutes < 10)
        {
            if (seconds >= 10)
            {
                mLoseConditionVal.text = "0" + minutes + ": " + seconds;
            }
            else
            {
                mLoseConditionVal.text = "0" + minutes + ": 0" + seconds;
            }
        }
        else
        {
            if (seconds >= 10)
            {
                mLoseConditionVal.text = string.Empty + minutes + ": " + seconds;
            }
            else
            {
                mLoseConditionVal.text = string.Empty + minutes + ": 0" + seconds;
            }
        }
    }

    private void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("StartRemoveBoard", HudEventHandler);
        GameEventManagerIc.AddHandler("GameEndFireworksSpawned", HudEventHandler);
    }

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("StartRemoveBoard", HudEventHandler);
        GameEventManagerIc.RemoveHandler("GameEndFireworksSpawned", HudEventHandler);
    }

    void HudEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "StartRemoveBoard") // fade out
        {
            Fade(false, 0.5f, 0.5f);
        }
        else if (pEvent.mEventType == "GameEndFireworksSpawned") // winning
        {
            // mEventData must hold a boxed int, or this cast throws an InvalidCastException.
            int iter = (int)pEvent.mEventData;
            mLoseConditionVal.text = iter.ToString();

            mLoseCondition.text = LocalizationManager.GetTranslation("UI_FIREWORKS");
        }
    }



    // STATICS
    public static void Init()
    {
        // Like FadeOut, this needs _mInstance set by Awake and the components cached in Start.
        _mInstance.InitInternal();
    }

    public static void FadeOut()
    {
        _mInstance.Fade(false, 0.5f, 0.5f);
    }

    //PRIVATE STATICS
    private static MinigameUIHud _mInstance = null;
}
