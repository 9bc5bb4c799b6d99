/*
 * Shows a level's goals in a dialog each time the panel is enabled. OnEnable writes the heading,
 * then _InitWinStats reads the level data to set the win-condition text, the target count and the
 * rune-to-count table. InitInternal then uses those values to fill in the lose condition and up to
 * four resource rows, so the two calls must stay in that order. Fade runs the alpha and scale
 * tweens; fading out arms a timer that Update counts down before deactivating the object. UIObjs
 * is indexed by the UIObjIDs values, so the inspector list order must match the enum.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelInfoPanel : MonoBehaviour {

    public Sprite TileSprite;

    private bool mIsFadingOut = false;
    /// <summary>
    /// Seconds left before Update deactivates the panel during a fade-out.
    /// </summary>
    private float mFadeTimer = 0;

    /// <summary>
    /// Target shown in the first row: the unflipped square count for CLEAR_ALL_TILES, the first
    /// entry of mWinningRuneNumber for REACH_SCORE, or the sum of all rune requirements for the
    /// rune goals.
    /// </summary>
    private int mWinCondVal;
    /// <summary>
    /// Unflipped square count, set for CLEAR_ALL_TILES and REACH_SCORE levels.
    /// </summary>
    private int mSquaresToFlip = 0;

    /// <summary>
    /// Values double as indexes into UIObjs; the count texts, images and row panels each form a
    /// run, so adding an offset of 0 to 3 to the first entry of a run picks the matching slot of
    /// the same row.
    /// </summary>
    private enum UIObjIDs
    {
        TextMovesLeft = 0,
        TextMovesLeftNo,
        TextGoldLeftNo,
        TextIronLeftNo,
        TextWoodLeftNo,
        TextStoneLeftNo,
        ImgResource1,
        ImgResource2,
        ImgResource3,
        ImgResource4,
        PanelRes1,
        PanelRes2,
        PanelRes3,
        PanelRes4,
        LoseCondition,
        WinCondition,
        DialogBox,
        LoseParamText,
        LoseParamNumber,
        PanelHeading
    }

    public List<GameObject> UIObjs = new List<GameObject>();
    /// <summary>
    /// Maps a rune id, or 0 for the clear-all goal, to the UIObjs index of the Text that shows its
    /// count.
    /// </summary>
    private Dictionary<int, int> mRuneIdToUI = new Dictionary<int, int>();
    /// <summary>
    /// Rune id to required count; a rune id listed twice in the level data keeps only its last
    /// count.
    /// </summary>
    public Dictionary<int, int> mRunesCountToWin = new Dictionary<int, int>();

    void OnEnable()
    {
        // Loc heading
        string heading = I2.Loc.LocalizationManager.GetTranslation("LvlDlg_Heading");
        // The current level is zero-based, so level 0 is shown as 1.
        UIObjs[(int)UIObjIDs.PanelHeading].GetComponent<Text>().text = string.Format(heading, GameManagerIc.GetCurrentLevel() + 1);

        // Must run before InitInternal, which reads mWinCondVal and mRunesCountToWin.
        _InitWinStats();
        InitInternal();
    }
	
	// Update is called once per frame
	void Update () 
    {
        if (mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }
	}

    public void InitInternal()
    {
        // Fades in over 0.5 s after a 0.2 s delay.
        Fade(true, 0.5f, 0.2f);


        LevelData lData = LevelDataMananger.GetLevelData(GameManagerIc.GetLevelFilePath(), GameManagerIc.GetCurDifficulty(), GameManagerIc.GetCurrentLevel());
        GameLoseCondition lCond = lData.mLoseCond;

        GameWinningCondition winCond = lData.mWinningCond;

        // A lose condition other than MOVES or TIMED leaves both texts as they were.
        if (lCond == GameLoseCondition.MOVES)
        {
            // Loc
            UIObjs[(int)UIObjIDs.LoseCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UI_Moves");
            UIObjs[(int)UIObjIDs.LoseParamNumber].GetComponent<Text>().text = ((int)(lData.mLoseVals[0])).ToString();
        }
        else if (lCond == GameLoseCondition.TIMED)
        {
            // Loc
            UIObjs[(int)UIObjIDs.LoseCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("UI_Time_Left");

            // mLoseVals[1] is in seconds and is written as mm:ss, e.g. 125 becomes "02:05".
            string timeStrMins = string.Format("{0:00}:{1:00}",
                                               (((int)(lData.mLoseVals[1])) / 60),
                                               (((int)(lData.mLoseVals[1])) % 60));

            Text movesTextCount = UIObjs[(int)UIObjIDs.LoseParamNumber].GetComponent<Text>();
            movesTextCount.text = timeStrMins;
        }

        // Initize Winning stats

        // Init as inactive
        for(int i=(int)UIObjIDs.PanelRes1; i <= (int)UIObjIDs.PanelRes4; i++)
        {
            UIObjs[i].SetActive(false);
        }

        // Clearing all tiles uses only the first row, with TileSprite as its icon and the count
        // stored under key 0.
        if (winCond == GameWinningCondition.CLEAR_ALL_TILES)
        {
            int pUIIndex = (int)UIObjIDs.PanelRes1;
            UIObjs[pUIIndex].SetActive(true);
            UIObjs[pUIIndex].GetComponent<CanvasGroup>().alpha = 1.0f;

            UIObjs[(int)UIObjIDs.TextGoldLeftNo].GetComponent<Text>().text =  mWinCondVal.ToString();

            UIObjs[(int)UIObjIDs.ImgResource1].GetComponent<Image>().sprite = TileSprite;

            mRuneIdToUI[0] = (int)UIObjIDs.TextGoldLeftNo;
        }
        else if (winCond == GameWinningCondition.MAKE_RUNE_FALL || winCond == GameWinningCondition.MATCH_RUNES)
        {
            int count = 0;
            foreach (var kv in mRunesCountToWin)
            {
                // Each dictionary entry takes the next row in enumeration order, with count as the
                // row offset.
                UIObjs[(int)UIObjIDs.PanelRes1 + count].GetComponent<CanvasGroup>().alpha = 1.0f;
                UIObjs[(int)UIObjIDs.PanelRes1 + count].SetActive(true);

                UIObjs[(int)UIObjIDs.TextGoldLeftNo + count].GetComponent<Text>().text = kv.Value.ToString();
                // The first sprite of the rune's sprite array is used as the icon.
                UIObjs[(int)UIObjIDs.ImgResource1 + count].GetComponent<Image>().sprite = RuneSpawner.GetRuneSpriteArray(kv.Key)[0];

                mRuneIdToUI[kv.Key] = (int)UIObjIDs.TextGoldLeftNo + count;
                count++;
            }
        }
    }

    /// <summary>
    /// Fade-in activates the object and tweens alpha to 1 from its current value, scaling the
    /// dialog from 0.5 to 1 with an overshoot ease. Fade-out tweens back to alpha 0 and scale 0.5
    /// and leaves deactivation to Update.
    /// </summary>
    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            AudioManager.PlaySfx("sfx_dialog_appears_whoosh");

            gameObject.SetActive(true);
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform rt = UIObjs[(int)UIObjIDs.DialogBox].GetComponent<RectTransform>();
            rt.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(rt, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform rt = UIObjs[(int)UIObjIDs.DialogBox].GetComponent<RectTransform>();
            LeanTween.scale(rt, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

            mIsFadingOut = true;
            // Deactivation waits until the tweens end, e.g. 0.2 + 0.0 = 0.2 s for the close
            // button.
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void _InitWinStats()
    {
        LevelData lData = LevelDataMananger.GetLevelData(GameManagerIc.GetLevelFilePath(), GameManagerIc.GetCurDifficulty(), GameManagerIc.GetCurrentLevel());
        GameWinningCondition winCond = lData.mWinningCond;
        int[] pRuneReq = lData.mWinningRuneNumber;
        // Both tables are emptied so that re-enabling the panel for another level starts fresh.
        mRunesCountToWin.Clear();
        mRuneIdToUI.Clear();

        // determine no of squares that have to be flipped
        int noOfSquareToBeFlipped = 0;
        for (int i = 0; i < lData.mSquareData.Length; i++)
        {
            // Counts the squares that HelpersGame reports as unflipped, over all squares of the
            // level.
            if (HelpersGame.SquareIsUnFlipped(lData.mSquareData[i].mSquareType))
            {
                noOfSquareToBeFlipped++;
            }
        }

        if (winCond == GameWinningCondition.CLEAR_ALL_TILES)
        {
            mWinCondVal = noOfSquareToBeFlipped;
            mSquaresToFlip = noOfSquareToBeFlipped;

            // Loc
            UIObjs[(int)UIObjIDs.WinCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("LvlDlg_ClearAllTiles");

        }
        else if (winCond == GameWinningCondition.REACH_SCORE)
        {
            // Loc
            mWinCondVal = lData.mWinningRuneNumber[0];
            mSquaresToFlip = noOfSquareToBeFlipped;

            UIObjs[(int)UIObjIDs.WinCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("LvlDlg_MakeScore");
        }
        else if (winCond == GameWinningCondition.MATCH_RUNES)
        {
            mWinCondVal = 0;
            for (int i = 0; i < lData.mWinningRunes.Length; i++)
            {
                // pRuneReq is read by the same index as mWinningRunes, so it must be at least as
                // long. Runes {3,5} with requirements {10,4} give mWinCondVal 14 and the table
                // {3:10, 5:4}.
                mWinCondVal += pRuneReq[i];
                mRunesCountToWin[lData.mWinningRunes[i]] = pRuneReq[i];
            }

            UIObjs[(int)UIObjIDs.WinCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("LvlDlg_MatchRunes");
        }
        else if (winCond == GameWinningCondition.MAKE_RUNE_FALL)
        {
            mWinCondVal = 0;
            for (int i = 0; i < lData.mWinningRunes.Length; i++)
            {
                mWinCondVal += pRuneReq[i];
                mRunesCountToWin[lData.mWinningRunes[i]] = pRuneReq[i];
            }

            UIObjs[(int)UIObjIDs.WinCondition].GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("LvlDlg_CollectObjects");
        }
    }

    /// <summary>
    /// Button 0 closes with a 0.2 s fade and no delay; any other id only plays the click sound.
    /// </summary>
    public void OnButtonClick(int pButtonID)
    {
        AudioManager.PlaySfx("ui_button_click_small");

        // CloseButton
        if (pButtonID == 0)
        {
            Fade(false, 0.2f, 0.0f);
        }
    }
}
