/*
 * A dialog that shows what a building needs for its next repair and whether the player can afford
 * it. LoadRepairData fills in the name, the resource counts and their colours, enables or disables
 * the repair button, and returns whether a repair is possible. Fade shows or hides the dialog with
 * alpha and scale tweens. Update counts down the fade-out timer and then deactivates the object.
 * While the dialog is shown it also counts down mMinLife, which Fade uses to ignore re-show
 * requests until the last fade-in has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TowerRepairPanel : MonoBehaviour, IPointerExitHandler 
{
    private enum ColorIDs
    {
        Repaired = 0,
        NeedRepair,
        NotEnoughResources,
        UIText
    }

    private enum UIIDs
    {
        Close = 0,
        MainDialog,
        TextRequiredResources,
    }

    public GameObject[] mUIObjects;

    public Text BuildingNameText;
    public Text[] ResourcesCountText;
    public Button RepairButton;

    /// <summary>
    /// Indexed by ColorIDs, so it needs at least four entries.
    /// </summary>
    public Color[] mColors;

    private Text mTextRequiredResources;

    private bool mIsFadingOut = false;
    private float mFadeTimer = 0;
    private bool mIsShowing = false;
    private float mMinLife = 0.0f;
    private int mUIMode = 0; // 0: Village, 1: HomeScreen

	// Use this for initialization
	void Start () 
    {
        // The mode is always set to 1 here, so the Close object is always hidden.
        mUIMode = 1;

        if (mUIMode == 1)
        {
            mUIObjects[(int)UIIDs.Close].SetActive(false);
        }

        // LoadRepairData fetches this too when it is still null, because it may be called before
        // Start.
        mTextRequiredResources = mUIObjects[(int)UIIDs.TextRequiredResources].GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () 
    {
        if(mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0.0f)
            {
                mIsShowing = false;
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }

        if (mIsShowing)
        {
            // Keeps falling below zero while the dialog is shown; only its sign is checked.
            mMinLife -= Time.deltaTime;
        }
	}

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            // A fade-in while the dialog is active, still within its minimum life and not fading
            // out is ignored, so repeated requests don't restart the animation.
            if (gameObject.activeInHierarchy && mMinLife > 0.0f && !mIsFadingOut)
            {
                return;
            }

            AudioManager.PlaySfx("sfx_dialog_appears_whoosh");

            gameObject.SetActive(true);

            CanvasGroup tGroup = gameObject.GetComponent<CanvasGroup>();
            // Alpha is reset so that every fade-in starts from invisible.
            tGroup.alpha = 0.0f;

            LeanTween.alphaCanvas(tGroup, 1.0f, pTimer).setDelay(pDelay);

            // Scale UIObjects
            RectTransform rt = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            rt.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            // The dialog grows to 0.65, not full size.
            LeanTween.scale(rt, new Vector3(0.65f, 0.65f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);

            mIsShowing = true;
            mIsFadingOut = false;
            mFadeTimer = 0.0f;
            // For example, pTimer 0.3 and pDelay 0.1 give a minimum life of 0.4 s.
            mMinLife = pTimer+pDelay;
        }
        else
        {
            // A fade-out is ignored when the dialog is not shown or is already fading out.
            if (mIsShowing == false || mIsFadingOut)
            {
                return;
            }

            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform rt = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(rt, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

            mIsFadingOut = true;
            // Deactivation always waits 1 s, whatever pTimer and pDelay are. With the close
            // button's 0.2 s fade after a 0.1 s delay, the tween ends at 0.3 s but the object
            // stays active until 1 s.
            mFadeTimer = 1.0f;
        }
    }

    public void OnButtonPressed(int pButtonID)
    {
        UIIDs tButtonID = (UIIDs)pButtonID;

        if(tButtonID == UIIDs.Close)
        {
            AudioManager.PlaySfx("ui_button_click_small");
            Fade(false, 0.2f, 0.1f);
            return;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {

    }

    /// <summary>
    /// A repair level above 1 counts as fully repaired: every count shows the not-available text
    /// and no repair is allowed. Otherwise each needed amount is compared with the player's, and
    /// any shortage blocks the repair. ResourcesCountText and pPlrResourcesCount must be at least
    /// as long as pResourcesNeeded. Needs {100,50} against {120,40} colour the first count
    /// NeedRepair and the second NotEnoughResources, and the method returns false.
    /// </summary>
    public bool LoadRepairData(string pBuildingName, int pRepairLevel, long[] pResourcesNeeded, int[] pPlrResourcesCount)
    {
        bool tCanRepair = true;

        if (pRepairLevel > 1)
        {
            tCanRepair = false;

            // Show counts
            foreach (Text tValue in ResourcesCountText)
            {
                // Loc
                tValue.text = I2.Loc.LocalizationManager.GetTranslation("Repair_NA");
                tValue.color = mColors[(int)TowerRepairPanel.ColorIDs.UIText];
            }
        }
        else
        {
            for (int i = 0; i < pResourcesNeeded.Length; i++)
            {
                ResourcesCountText[i].text = pResourcesNeeded[i].ToString();

                if (pResourcesNeeded[i] > pPlrResourcesCount[i])
                {
                    tCanRepair = false;
                    ResourcesCountText[i].color = mColors[(int)TowerRepairPanel.ColorIDs.NotEnoughResources];
                }
                else
                {
                    ResourcesCountText[i].color = mColors[(int)TowerRepairPanel.ColorIDs.NeedRepair];
                }
            }
        }

        if (mTextRequiredResources == null)
        {
            mTextRequiredResources = mUIObjects[(int)TowerRepairPanel.UIIDs.TextRequiredResources].GetComponent<Text>();
        }

        if (tCanRepair)
        {
            RepairButton.interactable = true;

            // The button's label is the Text on its first child; the label is cleared whenever
            // repair is not possible.
            Transform tTextRepair = RepairButton.gameObject.transform.GetChild(0);
            // Loc
            tTextRepair.gameObject.GetComponent<Text>().text = I2.Loc.LocalizationManager.GetTranslation("Repair_REPAIR");

            mTextRequiredResources.text = I2.Loc.LocalizationManager.GetTranslation("Repair_ResNeeded");
            mTextRequiredResources.color = mColors[(int)ColorIDs.UIText];

            // Loc
            string tBuildingName = I2.Loc.LocalizationManager.GetTranslation("Repair_Question").Replace("\\n", "\n");
            BuildingNameText.text = string.Format(tBuildingName, pBuildingName, pRepairLevel);

            BuildingNameText.color = mColors[(int)ColorIDs.UIText];
        }
        else
        {
            RepairButton.interactable = false;

            Transform tTextRepair = RepairButton.gameObject.transform.GetChild(0);
            tTextRepair.gameObject.GetComponent<Text>().text = string.Empty;

            // The fully repaired message is used for the level above 1 case; otherwise the level
            // is shown with a need-more hint.
            if (pRepairLevel > 1)
            {
                // Loc
                string tBuildingFullyRepaired = I2.Loc.LocalizationManager.GetTranslation("Repair_FullyRepaired").Replace("\\n", "\n");
                BuildingNameText.text = string.Format(tBuildingFullyRepaired, pBuildingName);

                BuildingNameText.color = mColors[(int)TowerRepairPanel.ColorIDs.Repaired];
                mTextRequiredResources.text = string.Empty;
            }
            else
            {
                // Loc
                string tBuildingLevel = I2.Loc.LocalizationManager.GetTranslation("Repair_Level").Replace("\\n", "\n");
                BuildingNameText.text = string.Format(tBuildingLevel, pBuildingName, pRepairLevel);

                BuildingNameText.color = mColors[(int)ColorIDs.UIText];

                mTextRequiredResources.text = I2.Loc.LocalizationManager.GetTranslation("Repair_Need_More");
                mTextRequiredResources.color = mColors[(int)ColorIDs.NotEnoughResources];
            }
        }

        return tCanRepair;
    }
}
