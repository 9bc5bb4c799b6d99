/*
 * Runs the achievements panel. Each fade in pairs the player's achievement list, by position, with
 * the button objects and both sprite arrays. A button counts as unlocked when the trophy flag at
 * the same index in the play stats' save data is true. Clicking an unlocked button opens the
 * single-achievement panel with its name, description and sprite. Fading out lets Update
 * deactivate the panel once the fade time has passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelAchievements : MonoBehaviour {

    public GameObject[] mUIObjects;
    public GameObject[] mAchievements;

    public Sprite[] mAchievementSprites;
    public Sprite[] mUnlockedAchievementSprites;

    private bool mIsFadingOut;
    private float mFadeTimer;

    private enum UIIDs {

        Close,
        MainDialog,
        IndividualPanel
    };

    // Use this for initialization
    void Start () {
    

    }
	
	// Update is called once per frame
	void Update () {

        if (mIsFadingOut) {

            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0) {
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Runs on every fade in and replaces each button's click listener, so one click calls the
    /// handler once.
    /// </summary>
    public void Init() {

        PlayStatsIc aStats = GameManagerIc.GetPlayStats();

        int aCnt = 0;

        List<PlrAchievementsManager.PlayerAchievementsData> aPlrAchievements = PlrAchievementsManager.GetPlrAchievements();

        // mAchievements and both sprite arrays need at least as many entries as the achievement
        // list, since all of them are indexed by aCnt.
        foreach (PlrAchievementsManager.PlayerAchievementsData aPlrAchievement in aPlrAchievements) {

            string aText = aPlrAchievement.mDescriptionText;

            Button aButton = mAchievements[aCnt].GetComponent<Button>();
            Image aImage = mAchievements[aCnt].GetComponent<Image>();

            Sprite aUnlockedSprite = mUnlockedAchievementSprites[aCnt];
            Sprite aSprite = mAchievementSprites[aCnt];

            string aName = aPlrAchievement.mAchievementName;

            // A trophy list that is null or too short leaves the achievement locked, and a locked
            // button cannot be clicked.
            if (aStats.mPlrSaveData.mPlayerStats.mTrophies != null && aStats.mPlrSaveData.mPlayerStats.mTrophies.Count > aCnt
                && aStats.mPlrSaveData.mPlayerStats.mTrophies[aCnt]) {

                aButton.interactable = true;
                aSprite = mUnlockedAchievementSprites[aCnt];
                aImage.overrideSprite = aUnlockedSprite;
            }
            else {
                aButton.interactable = false;
            }

            aButton.onClick.RemoveAllListeners();
            // The lambda captures this iteration's locals, so each button opens its own
            // achievement, with the unlocked sprite when unlocked.
            aButton.onClick.AddListener(() => { OnClickAcheievemntButton(aName, aText, aSprite); });

            aCnt++;
        }
    }

    #region Input

    public void Fade(bool pFadeIn, float pTimer, float pDelay) {

        if (pFadeIn) {

            AudioManager.PlaySfx("sfx_dialog_appears_whoosh");

            gameObject.SetActive(true);

            Init();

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

    /// <summary>
    /// Only Close is handled; any other ID just plays the click sound.
    /// </summary>
    public void OnButtonPressed(int pButtonID) {

        AudioManager.PlaySfx("ui_button_click_small");

        UIIDs aButtonID = (UIIDs)pButtonID;

        if (aButtonID == UIIDs.Close) {
            Fade(false, 0.2f, 0.1f);
        }
    }

    /// <summary>
    /// Fills the detail panel with the clicked achievement and fades it in.
    /// </summary>
    private void OnClickAcheievemntButton(string pTextName, string pTextDesc, Sprite pImage) {

        AudioManager.PlaySfx("ui_button_click_big");

        PanelIndividualAchievements aPanel = mUIObjects[(int)UIIDs.IndividualPanel].GetComponent<PanelIndividualAchievements>();

        aPanel.Setup(pTextName, pTextDesc, pImage);
        aPanel.Fade(true, 0.3f, 0.2f);
    }
    #endregion
}
