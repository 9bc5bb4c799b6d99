/*
 * Drives the level editor palette. Square buttons act as a single choice that stays on; the square
 * modifier is a single choice that a second click clears; rune modifiers toggle independently;
 * rune buttons show and edit spawn percentage and maximum count through input fields and write
 * them to LevelLoader. Square choices are pushed to LevelDataSpawner as soon as they change. Awake
 * stores the instance that the static wrappers at the end forward to, so those wrappers need the
 * component to have awoken. Selection index fields use -1 for nothing selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameEditorUIHandler : MonoBehaviour
{
    public static GameEditorUIHandler _mInstance = null;

    private enum UIObject
    {
        PanelSquares = 0,
        PanelRunes,

        TotalCount
    }

    /// <summary>
    /// Indexed by OnRuneOrSquarePaletteSelect. Each entry needs a CanvasGroup component.
    /// </summary>
    public GameObject[] UIObjects;

    /// <summary>
    /// A button's index is the square type sent to LevelDataSpawner.
    /// </summary>
    public ButtonSelectable[] SquareButtons;
    public ButtonSelectable[] SquareModifiers;

    public ButtonSelectable[] RuneButtons;

    /// <summary>
    /// Counts consecutive clicks on the same already-selected rune. A count of 2 deselects that
    /// rune.
    /// </summary>
    private int mRuneButtonClickedCount = 0;
    public ButtonSelectable[] RuneModifierButtons;

    public InputField RuneSpawnPercent;
    public InputField RuneSpawnMax;
    public Text RuneSpawnID;

    private int mSquareButtonSelectedIx = -1;
    private int mSquareModifierSelectedIx = -1;

    /// <summary>
    /// The rune whose values the input fields currently show and edit.
    /// </summary>
    private int mRuneButtonSelectedIx = -1;
    /// <summary>
    /// The last clicked selected rune, used together with mRuneButtonClickedCount.
    /// </summary>
    private int mRuneButtonClickedIx = -1;


    // Use this for initialization
    void Awake()
    {
        _mInstance = this;
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public int _GetSquareSelectedIx()
    {
        return mSquareButtonSelectedIx;
    }
    public Sprite _GetSquareSelectedSprite()
    {
        if (mSquareButtonSelectedIx < 0) { return null; }
        return SquareButtons[mSquareButtonSelectedIx].gameObject.GetComponent<Image>().sprite;
    }
    public Sprite _GetSquareSprite(int pSqType)
    {
        if (pSqType < 0) { return null; }
        // Only negative values are screened, so callers must pass a type below
        // SquareButtons.Length.
        return SquareButtons[pSqType].gameObject.GetComponent<Image>().sprite;
    }

    public void OnSquareButtonClick(int pIx)
    {
        // Clicking the current square again does nothing, so a square can be switched but never
        // cleared by a click.
        if (pIx == mSquareButtonSelectedIx) { return; }

        if (pIx >= 0 && pIx < SquareButtons.Length)
        {
            if (mSquareButtonSelectedIx >= 0)
            {
                SquareButtons[mSquareButtonSelectedIx].SelectionToggle(false);
            }
            SquareButtons[pIx].SelectionToggle(true);
            mSquareButtonSelectedIx = pIx;

            LevelDataSpawner.SetSquareSelectedType(pIx);
            LevelDataSpawner.SetSquareSelectedSprite(_GetSquareSprite(pIx));
        }
    }

    public int _GetSquareModifierSelectedIx()
    {
        return mSquareModifierSelectedIx;
    }
    public void OnSquareModifierButtonClick(int pIx)
    {
        // The old highlight is cleared first. For example, with 2 selected: clicking 2 leaves
        // nothing selected and sends modifier 0, while clicking 3 highlights 3 and sends
        // SquareModifiers[3].IntValue.
        if (mSquareModifierSelectedIx >= 0)
        {
            SquareModifiers[mSquareModifierSelectedIx].SelectionToggle(false);
        }

        if (pIx == mSquareModifierSelectedIx)
        {
            mSquareModifierSelectedIx = -1;
            LevelDataSpawner.SetSquareSelectedModifier(0);
            return;
        }

        if (pIx >= 0 && pIx < SquareModifiers.Length)
        {
            SquareModifiers[pIx].SelectionToggle(true);
            mSquareModifierSelectedIx = pIx;
            LevelDataSpawner.SetSquareSelectedModifier(SquareModifiers[pIx].IntValue);
        }
    }

    public int _GetRuneSelectedIx()
    {
        return mRuneButtonSelectedIx;
    }

    /// <summary>
    /// Several runes can be highlighted at once, because selecting an unselected rune never clears
    /// the others.
    /// </summary>
    public int[] _GetRunesSelectedIx()
    { 
        List<int> lIxs = new List<int>();
        for (int i = 0; i < RuneButtons.Length; ++i)
        {
            if (RuneButtons[i].IsSelected())
            {
                lIxs.Add(i);
            }
        }

        return lIxs.ToArray();
    }

    private void _ResetButtonRunes()
    {
        mRuneButtonSelectedIx = -1;
        for (int i = 0; i < RuneButtons.Length; ++i)
        {
            RuneButtons[i].SelectionToggle(false);
        }
    }

    public void OnRuneButtonClick(int pIx)
    {
        // update the selected rune data first
        if (pIx == -99)
        {
            // The value -99 means "commit the fields to the shown rune" without changing any
            // selection.
            if (mRuneButtonSelectedIx >= 0)
            {
                float lPercent = GetRuneSpawnPercentage();
                int lMax = GetRuneSpawnMaxCount();
                LevelLoader.UpdateRuneSpawnInfo(true, mRuneButtonSelectedIx, lPercent, lMax);
            }
            return;
        }

        if (pIx >= 0 && pIx < RuneButtons.Length)
        {
            // Traced: clicking unselected rune 2 highlights it and clears the click tracker. The
            // next click on 2 takes the inner else branch and only re-shows its data with a count
            // of 1. The click after that reaches a count of 2 and deselects it.
            if (RuneButtons[pIx].IsSelected())
            {
                if (mRuneButtonClickedIx == pIx)
                {
                    mRuneButtonClickedCount++;

                    // untoggle previously visible rune spawn data
                    if (mRuneButtonClickedCount >= 2)
                    {
                        RuneButtons[pIx].SelectionToggle(false);
                        // Tells LevelLoader the rune is off, then blanks the fields to -1 and the
                        // label to "Rune: -1".
                        LevelLoader.UpdateRuneSpawnInfo(false, mRuneButtonSelectedIx, -1, -1);
                         
                        mRuneButtonSelectedIx = -1;
                        _SetRuneSpawnData(-1, -1, -1);
                        mRuneButtonClickedIx = -1;
                        mRuneButtonClickedCount = 0;
                    }
                }
                else
                {
                    mRuneButtonClickedIx = pIx;
                    mRuneButtonClickedCount = 1;

                    mRuneButtonSelectedIx = pIx;
                    float lPercent = -1;
                    int lMax = -1;
                    LevelLoader.GetRuneSpawnInfo(pIx, out lPercent, out lMax);
                    _SetRuneSpawnData(lPercent, lMax, pIx);
                }
            }
            else
            {
                mRuneButtonClickedIx = -1;
                mRuneButtonClickedCount = 0;

                // save the updated data first into Level Loader
                if (mRuneButtonSelectedIx >= 0)
                {
                    float lPercent = GetRuneSpawnPercentage();
                    int lMax = GetRuneSpawnMaxCount();
                    LevelLoader.UpdateRuneSpawnInfo(true, mRuneButtonSelectedIx, lPercent, lMax);
                }

                float lPct = -1;
                int lCnt = -1;
                LevelLoader.GetRuneSpawnInfo(pIx, out lPct, out lCnt);
                // Re-sends the values just read, with the flag true, before they are shown.
                LevelLoader.UpdateRuneSpawnInfo(true, pIx, lPct, lCnt);
                _SetRuneSpawnData(lPct, lCnt, pIx);
                RuneButtons[pIx].SelectionToggle(true);

                mRuneButtonSelectedIx = pIx;
            }        
        }
    }

    private void _SetRuneSelected(bool pSelected, int pIx)
    {
        if (pIx >= 0 && pIx < RuneButtons.Length)
        {
            RuneButtons[pIx].SelectionToggle(pSelected);
        }
    }
    
    public int[] _GetRuneModifiersSelected()
    {
        List<int> lIxs = new List<int>();
        for (int i = 0; i < RuneModifierButtons.Length; ++i)
        {
            if (RuneModifierButtons[i].IsSelected())
            {
                lIxs.Add(i);
            }
        }

        return lIxs.ToArray();
    }

    private void _ResetButtonRuneModifiers()
    {
        for (int i = 0; i < RuneModifierButtons.Length; ++i)
        {
            RuneModifierButtons[i].SelectionToggle(false);
        }
    }

    /// <summary>
    /// A plain toggle with no LevelLoader call. Its state is read later through
    /// GetRuneModifiersSelected.
    /// </summary>
    public void OnRuneModifierButtonClick(int pIx)
    {
        if (pIx >= 0 && pIx < RuneModifierButtons.Length)
        {
            if (RuneModifierButtons[pIx].IsSelected())
            {
                RuneModifierButtons[pIx].SelectionToggle(false);
            }
            else
            {
                RuneModifierButtons[pIx].SelectionToggle(true);
            }
        }
    }

    private void _SetRuneModifierBtnSelected(bool pSelected, int pIx)
    {
        if (pIx >= 0 && pIx < RuneModifierButtons.Length)
        {
            RuneModifierButtons[pIx].SelectionToggle(pSelected);
        }
    }

    /// <summary>
    /// A pIx of 0 shows panel 0 and hides panel 1. Any other value shows UIObjects[pIx] and hides
    /// panel 0; for example, pIx 1 shows 1 and hides 0.
    /// </summary>
    public void OnRuneOrSquarePaletteSelect(int pIx)
    {
        int lSel = pIx;
        int lIx = -1;
        if (pIx == 0)
        {
            lIx = 1;
        }
        else
        {
            lIx = 0;
        }

        CanvasGroup lCvGr = UIObjects[lSel].GetComponent<CanvasGroup>();
        lCvGr.alpha = 1;
        lCvGr.interactable = true;
        lCvGr.blocksRaycasts = true;

        lCvGr = UIObjects[lIx].GetComponent<CanvasGroup>();   
        lCvGr.alpha = 0;
        lCvGr.interactable = false;
        lCvGr.blocksRaycasts = false;
    }
    
    /// <summary>
    /// pVal is not read. The handler re-reads both fields, so editing either one commits both to
    /// the shown rune.
    /// </summary>
    public void OnRunePercentChanged(string pVal)
    {
        if (mRuneButtonSelectedIx >= 0)
        {
            float lPercent = GetRuneSpawnPercentage();
            int lMax = GetRuneSpawnMaxCount();
            LevelLoader.UpdateRuneSpawnInfo(true, mRuneButtonSelectedIx, lPercent, lMax);
        } 
    }
    public void OnRuneMaxChanged(string pVal)
    {
        if (mRuneButtonSelectedIx >= 0)
        {
            float lPercent = GetRuneSpawnPercentage();
            int lMax = GetRuneSpawnMaxCount();
            LevelLoader.UpdateRuneSpawnInfo(true, mRuneButtonSelectedIx, lPercent, lMax);
        }
    }

    private void _SetRuneSpawnData(float pRuneSpawnPercent, int pRuneSpawnMaxCount, int pRuneID)
    {
        // Uses the default ToString, so the -1 sentinel appears in the fields as "-1".
        RuneSpawnPercent.text = pRuneSpawnPercent.ToString();
        RuneSpawnMax.text = pRuneSpawnMaxCount.ToString();
        RuneSpawnID.text = string.Format("Rune: {0}", pRuneID);
    }

    private void _GetRuneSpawnData(out float pRuneSpawnPercent, out int pRuneSpawnMaxCount)
    {
        // Unlike the getters below, this does not check for empty text. Convert.ToSingle and
        // Convert.ToInt32 throw FormatException on empty or non-numeric text, and they parse using
        // the current culture.
        pRuneSpawnPercent = System.Convert.ToSingle(RuneSpawnPercent.text);
        pRuneSpawnMaxCount = System.Convert.ToInt32(RuneSpawnMax.text);
    }

    private float GetRuneSpawnPercentage()
    {
        // An empty field returns the same -1 sentinel used for no value. Non-numeric text still
        // throws.
        if (string.IsNullOrEmpty(RuneSpawnPercent.text)) { return -1; }
        return System.Convert.ToSingle(RuneSpawnPercent.text);
    }
    private int GetRuneSpawnMaxCount()
    {
        if (string.IsNullOrEmpty(RuneSpawnMax.text)) { return -1; }
        return System.Convert.ToInt32(RuneSpawnMax.text);
    }

    /////////////////////////////////////////////////////////////////////////////

    public static int GetSquareSelectedIx()
    {
        // Each static wrapper below forwards to the instance stored in Awake and fails with a
        // NullReferenceException before that instance exists.
        return _mInstance._GetSquareSelectedIx();
    }
    public static Sprite GetSquareSelectedSprite()
    {
        return _mInstance._GetSquareSelectedSprite();
    }
    public static Sprite GetSquareSprite(int pSqType)
    {
        return _mInstance._GetSquareSprite(pSqType);
    }

    public static int[] GetRunesSelectedIx()
    {
        return _mInstance._GetRunesSelectedIx();
    }
    public static int GetRuneSelectedIx()
    {
        return _mInstance._GetRuneSelectedIx();
    }
    public static int[] GetRuneModifiersSelected()
    {
        return _mInstance._GetRuneModifiersSelected();
    }

    public static void ResetButtonRunes()
    {
        _mInstance._ResetButtonRunes();
    }

    public static void ResetButtonRuneModifiers()
    {
        _mInstance._ResetButtonRuneModifiers();
    }

    public static void SetRuneSelected(bool pSelected, int pIx)
    {
        _mInstance._SetRuneSelected(pSelected, pIx);        
    }
    public static void SetRuneModifierBtnSelected(bool pSelected, int pIx)
    {
        _mInstance._SetRuneModifierBtnSelected(pSelected, pIx);
    }

    public static void SetRuneSpawnData(float pRuneSpawnPercent, int pRuneSpawnMaxCount, int pRuneID)
    {
        _mInstance._SetRuneSpawnData(pRuneSpawnPercent, pRuneSpawnMaxCount, pRuneID);
    }
    public static void GetRuneSpawnData(out float pRuneSpawnPercent, out int pRuneSpawnMaxCount)
    {
        _mInstance._GetRuneSpawnData(out pRuneSpawnPercent, out pRuneSpawnMaxCount);
    }
}
