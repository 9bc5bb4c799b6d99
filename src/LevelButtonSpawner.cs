/*
 * Builds the level-select pages and lets the player page through them. Start spawns ten page
 * panels as children, each holding ten level buttons whose star counts and enabled state come from
 * the saved play stats, then localizes the page names. The whole object slides sideways by
 * aScrollLength per page, so page n is in view when the local x is shifted by -n * 752 from its
 * starting offset. Clicking a level saves it as the current level, fades the panel out and hands
 * control to MapMenu's Play handling.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButtonSpawner : MonoBehaviour {

    public GameObject MainLevelPanel;
    public GameObject EachLevelGameObject;
    public CanvasGroup AllLevelsPanel;
    public GameObject DialogBase;
    public MapMenu MapMenuObj;

    public LeanTweenType AnimationType = LeanTweenType.easeInBack;

    public string[] MainLevelNames;
    public Text MainLevelText;

    private int aCurrentMainLevel;
    /// <summary>
    /// Width of one page in local units; moving by this amount brings the neighbouring page into
    /// view.
    /// </summary>
    private int aScrollLength = 752;

    public Button[] mScrollButtons;

    private bool mIsFadingOut;
    private float mFadeTimer;

    // Use this for initialization
    void Start () {
        // Destroy any children that may have remained in the editor.
        if(transform.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so childCount stays constant during
            // this loop and every leftover child is removed.
            for(int i = 0; i < transform.childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        // Create main levels
        for (int i = 0; i < 10; i++)
        {
            SpawnLevels(i);
        }

        // Main level names
        for(int i = 0; i < MainLevelNames.Length; i++)
        {
            // Entries are replaced in place by their translations, so the inspector values act as
            // localization keys.
            MainLevelNames[i] = I2.Loc.LocalizationManager.GetTranslation(MainLevelNames[i]);
        }

        // The translated heading is used as a format string whose {0} receives the zero-based page
        // index.
        string _level = string.Format(I2.Loc.LocalizationManager.GetTranslation("LvlDlg_Heading"), aCurrentMainLevel);
        MainLevelText.text = string.Format(
            "{0} ({1})",
            MainLevelNames[aCurrentMainLevel],
            _level
        );
    }
	
	// Update is called once per frame
	void Update () {
		if(mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                AllLevelsPanel.gameObject.SetActive(false);
            }
        }
	}

    private void SpawnLevels(int pMainLevel)
    {
        // Instantiate the main level panel
        GameObject _panel = Instantiate(MainLevelPanel, transform);

        // The level buttons go into the first child of the panel's first child, so the prefab must
        // keep that hierarchy.
        GameObject _content = _panel.transform.GetChild(0).GetChild(0).transform.gameObject;

        if (_content.transform.childCount > 0)
        {
            for (int i = 0; i < _content.transform.childCount; i++)
            {
                Destroy(_content.transform.GetChild(i).gameObject);
            }
        }


        // Spawn all the levels
        PlayStatsIc _stats = GameManagerIc.GetPlayStats();
        for (int i = 0; i < 10; i++)
        {
            // Level numbers run continuously across pages, e.g. page 3, slot 4 is level 34.
            int _levelNumber = pMainLevel * 10 + i;

            int _stars = 0;
            bool _levelEnabled = true;

            // Is the level enabled at all?
            if(_stats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted + 1 < _levelNumber)
            {
                // A level is playable when its number is at most completed + 1: with 33 completed,
                // level 34 is enabled and 35 is not.
                _levelEnabled = false;
            }
            
            // Is the level completed and how many stars did we get?
            if(_stats.mPlrSaveData.mPlayerStats.mLevelStats.Count > _levelNumber && _stats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted >= _levelNumber)
            {
                // Stars are read only when a stats entry exists for this level and the completed
                // count has reached it; otherwise the button shows 0.
                _stars = _stats.mPlrSaveData.mPlayerStats.mLevelStats[_levelNumber].mStars;
            }

            GameObject _levelObj = Instantiate(EachLevelGameObject, _content.transform);
            LevelButton _levelInfo = _levelObj.GetComponent<LevelButton>();
            _levelInfo.SetupLevel(_levelNumber, _stars, _levelEnabled);

            // Add the game is started event on click
            Button _levelButton = _levelObj.GetComponent<Button>();
            // Each listener captures its own _levelNumber because the variable is declared inside
            // the loop body; capturing i would give every button the final value.
            _levelButton.onClick.AddListener(() => {

                _stats.mPlrSaveData.mCurLevel = _levelNumber;
                SaveGameManager.SetSaveData(_stats.mPlrSaveData);
                SaveGameManager.Save();
                GameManagerIc.UpdateCurrentLevel(_levelNumber);

                Fade(false, 0.3f, 0.2f);

                // ID 2 is MapMenu's Play button, which opens the level info panel.
                MapMenuObj.OnButtonClick(2);

            });

            // Disable the button if the level isn't enabled
            if (!_levelEnabled)
            {
                _levelButton.interactable = false;
            }
        }
    }

    public void OnClickMainLevelButton(int pLevelNumber)
    {
        AudioManager.PlaySfx("ui_button_click_big", -1, 0.0f);

        // Fade in the level dialog
        Fade(true, 0.3f, 0.2f);

        // Undoing the old page offset and applying the new one jumps straight to the page without
        // a tween, e.g. from page 2 to page 5 the x moves by 1504 - 3760 = -2256.
        transform.localPosition += new Vector3(aScrollLength * aCurrentMainLevel, 0.0f, 0.0f);
        aCurrentMainLevel = pLevelNumber;
        transform.localPosition -= new Vector3(aScrollLength * aCurrentMainLevel, 0.0f, 0.0f);

        string _level = string.Format(I2.Loc.LocalizationManager.GetTranslation("LvlDlg_Heading"), aCurrentMainLevel);
        MainLevelText.text = string.Format(
            "{0} ({1})",
            MainLevelNames[aCurrentMainLevel],
            _level
        );
    }

    public void OnClickClosePanel()
    {
        AudioManager.PlaySfx("ui_button_click_small", -1, 0.0f);
        Fade(false, 0.3f, 0.2f);
    }

    public void OnScrollLeft()
    {
        // The target is computed from the current position, so a click in mid-slide would aim from
        // a partly moved spot. DisableScrollButtonTimed blocks that for 0.32 s, just longer than
        // the 0.3 s tween.
        Vector3 _newPosition = new Vector3(transform.localPosition.x + aScrollLength,
                                                transform.localPosition.y,
                                                transform.localPosition.z);

        // Page 0 is the left edge; nothing happens when already there.
        if (aCurrentMainLevel - 1 >= 0)
        {
            AudioManager.PlaySfx("ui_button_click_big", -1, 0.0f);

            aCurrentMainLevel--;

            // Slide dat shit
            LeanTween.moveLocal(gameObject, _newPosition, 0.3f).setEase(AnimationType);

            string _level = string.Format(I2.Loc.LocalizationManager.GetTranslation("LvlDlg_Heading"), aCurrentMainLevel);
            MainLevelText.text = string.Format(
                "{0} ({1})",
                MainLevelNames[aCurrentMainLevel],
                _level
            );

            DisableScrollButtonTimed(0.32f);
        }
    }

    public void OnScrollRight()
    {
        Vector3 _newPosition = new Vector3(transform.localPosition.x - aScrollLength,
                                                transform.localPosition.y,
                                                transform.localPosition.z);

        // Ten pages are spawned, so index 9 is the right edge.
        if (aCurrentMainLevel + 1 < 10)
        {
            AudioManager.PlaySfx("ui_button_click_big", -1, 0.0f);

            aCurrentMainLevel++;

            // Slide dat shit
            LeanTween.moveLocal(gameObject, _newPosition, 0.3f).setEase(AnimationType);

            string _level = string.Format(I2.Loc.LocalizationManager.GetTranslation("LvlDlg_Heading"), aCurrentMainLevel);
            MainLevelText.text = string.Format(
                "{0} ({1})",
                MainLevelNames[aCurrentMainLevel],
                _level
            );

            DisableScrollButtonTimed(0.32f);
        }
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if(pFadeIn)
        {
            AudioManager.PlaySfx("sfx_dialog_appears_whoosh", -1, 0.0f);
            AllLevelsPanel.gameObject.SetActive(true);
            LeanTween.alphaCanvas(AllLevelsPanel, 1.0f, pTimer).setDelay(pDelay);

            RectTransform _info = DialogBase.gameObject.GetComponent<RectTransform>();
            _info.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(_info, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);

        }
        else
        {
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh", -1, 0.0f);
            LeanTween.alphaCanvas(AllLevelsPanel, 0.0f, pTimer).setDelay(pDelay);

            RectTransform _info = DialogBase.gameObject.GetComponent<RectTransform>();
            LeanTween.scale(_info, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeInBack);

            mIsFadingOut = true;
            // Update hides AllLevelsPanel once the delay plus the tween time have passed, e.g. 0.2
            // + 0.3 = 0.5 s.
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void DisableScrollButtonTimed(float pTimer)
    {
        // Disable the scroll buttons for a time
        if(mScrollButtons != null && mScrollButtons.Length > 0 && pTimer > 0.0f)
        {
            for(int i = 0; i < mScrollButtons.Length; i++)
            {
                mScrollButtons[i].interactable = false;
            }

            // A null or empty button list, or a non-positive time, skips both the disabling and
            // the re-enabling coroutine.
            StartCoroutine(EnableButtonAfterTime(pTimer));
        }
    }

    System.Collections.IEnumerator EnableButtonAfterTime(float pTime)
    {
        yield return new WaitForSeconds(pTime);
        for(int i = 0; i < mScrollButtons.Length; i++)
        {
            mScrollButtons[i].interactable = true;
        }
    }
}
