/*
 * Drives a level editor's tile board and the panels around it. The one live instance registers
 * itself in Awake, and the static methods at the end forward to it, so LoadSquareGrid,
 * GetSquareGridData and the others need Awake to have run first. Level square data is a 19-by-14
 * array in row-major order with a two-cell border. Only the inner 15-by-10 block gets square
 * objects, created as children of SquareSpawnPanel in the same row-major order, and saving reads
 * them back by child index. Static fields hold the chosen tile sprite, modifier letter and type,
 * set from toggles or the static setters and read through the static getters. Selecting a square
 * fills the unlock fields, and edits to those fields go into that square's props for the next
 * save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class LevelDataSpawner : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static wrappers dereference it, so calling them with no instance in the
    /// scene throws NullReferenceException.
    /// </summary>
    private static LevelDataSpawner _mInstance;

    /// <summary>
    /// Shared brush state: the modifier letter ("B", "D", "H" or empty), the tile type and the
    /// sprite. Being static, they are shared by every caller rather than held per instance.
    /// </summary>
    static string mSqProps = string.Empty;
    static int mSqType = 4;
    static Sprite mSpriteToReplace;

    //Board
    [Header("GameBoard")]
    public GameObject SquareSpawnPanel;
    public GameObject SquareObj;
    public Sprite DefaultSquareSprite;
    public GameObject[] SquarePropsToggles;

    //Dropdown
    [Header("Dropdowns")]
    public Dropdown GameModeDropdown;
    public Dropdown WinningConditionsDropdown;
    public Dropdown LosingConditionsDropdown;
    public GameObject WinningRunesNumPanel;

    //Rune Spawning
    [Header("Runes Spawning Panels")]
    public GameObject AllowedRuneSpawnPanel;
    public GameObject AllowedSpecialRuneSpawnPanel;
    public GameObject AllowedModifiersSpawnPanel;
    public GameObject AllowedRuneObj;
    public GameObject AllowedSpecialRuneObj;
    public GameObject AllowedModifierObj;

    //Rune Sprites
    [Header("Rune Sprites")]
    public Sprite[] RuneSprites;
    public Sprite[] SpecialRuneSprites;
    public Sprite[] ModifiersSprites;

    //Rune Properties
    [Header("Spawn Percent/Max Count")]
    public InputField AllowedRunePercent;
    public InputField AllowedRuneMaxCount;
    public Text RuneNumber;
    public Text LevelData;
    public Sprite DefaultClearTile;
    public Sprite[] SquareSprites;

    //Winning Runes
    [Header("Winning Runes")]
    public GameObject[] WinningRunes;
    public InputField[] WinningRuneNumbers;

    //Generic Variables
    [Header("Generic Variables")]
    public InputField LoseValueText;
    public InputField ModifiersPercentText;
    public InputField ModifiersMaxCountText;

    //Background and border sets
    [Header("Background and borders")]
    public Dropdown LevelBGDropdown;
    public Dropdown BorderDropdown;
    public Image BackgroundImage;
    public Sprite[] LevelBackgroundImg;

    private void Awake()
    {
        _mInstance = this;

        LeanTween.init(8192);
    }

    private void Update()
    {      
        // Winning conditions 1 and 3 use per-rune target numbers and 2 the target score in the first
        // field, so the panel follows the dropdown every frame.
        if(WinningConditionsDropdown.value == 1 || WinningConditionsDropdown.value == 2 || WinningConditionsDropdown.value == 3)
        {
            WinningRunesNumPanel.SetActive(true);
        }
        else
        {
            WinningRunesNumPanel.SetActive(false);
        }
    }

    private void Start()
    {
        //Spawn Game Board
        if(SquareSpawnPanel.transform.childCount > 0)
        {
            // Destroy only takes effect at the end of the frame, so childCount does not shrink
            // during this loop and every existing child is reached.
            for (int k = 0; k < SquareSpawnPanel.transform.childCount; k++)
            {
                Destroy(SquareSpawnPanel.transform.GetChild(k).gameObject);
            }
        }
        // Ten rows of fifteen give the 150 inner squares in row-major child order, which
        // GetSquareData relies on.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 15; j++)
            {
                GameObject aObj = Instantiate(SquareObj,SquareSpawnPanel.transform) as GameObject;
                ReplaceRune aRR = aObj.GetComponent<ReplaceRune>();
                aRR.mOverrideSprite = DefaultSquareSprite;
                aRR.mTileID = 0;
                // These coordinates are 0-based within the inner block, while _LoadSquareGrid
                // passes full-grid coordinates that include the two-cell border.
                aRR.mX = j;
                aRR.mY = i;
            }
        }
    }

    public void _LoadSquareGrid(LevelData pLevelData)
    {
        //First lets clear the data
        if (SquareSpawnPanel.transform.childCount > 0)
        {
            for (int k = 0; k < SquareSpawnPanel.transform.childCount; k++)
            {
                Destroy(SquareSpawnPanel.transform.GetChild(k).gameObject);
            }
        }
        // Existing data is read in place. Each inner square is bound to its array entry by ref,
        // and the square keeps that entry's props.
        if (pLevelData.mSquareData != null && pLevelData.mSquareData.Length > 0)
        {
            int ix = 0;
            int loadedIX = 0;
            int padX = 2;
            int padY = 2;
            for (int i = 0; i < 14; i++)
            {
                for (int j = 0; j < 19; j++)
                {
                    // Border cells get no object but still advance ix, so ix stays at i*19+j. For
                    // example, the first inner cell, row 2 column 2, reads mSquareData[40] and is
                    // named Sqr_0.
                    if (i < padY || j < padX || i >= 14 - padY || j >= 19 - padX)
                    {
                        ix++;
                    }
                    else
                    {
                        GameObject aObj = Instantiate(SquareObj, SquareSpawnPanel.transform) as GameObject;

                        aObj.name = "Sqr_" + loadedIX;

                        SetSquareData(aObj, ref pLevelData.mSquareData[ix], j, i);

                        loadedIX++;
                        ix++;
                    }
                }
            }
        }
        else
        {
            // With no data, a fresh 266-entry array is built and every cell, border or inner,
            // starts as BLOCKED. Inner cells also get a square object, named by their full-grid
            // coordinates.
            pLevelData.mSquareData = new SquareProps[266];
            int ix = 0;
            int padX = 2;
            int padY = 2;
            for (int i = 0; i < 14; i++)
            {
                for (int j = 0; j < 19; j++)
                {
                    SquareProps sqProps = new SquareProps(SquareType.BLOCKED);

                    if (i < padY || j < padX || i >= 14 - padY || j >= 19 - padX)
                    {
                        sqProps.mSquareType = SquareType.BLOCKED;
                    }
                    else
                    {
                        sqProps.mSquareType = SquareType.BLOCKED;

                        GameObject aObj = Instantiate(SquareObj, SquareSpawnPanel.transform) as GameObject;

                        aObj.name = string.Format("Sqr_({0},{1})", j, i);

                        SetSquareData(aObj, ref sqProps, j, i);
                    }

                    pLevelData.mSquareData[ix] = sqProps;
                    ix++;
                }
            }
        }
    }

    private void SetSquareData(GameObject pGameObject, ref SquareProps pSqProps, int pX, int pY)
    {
        ReplaceRune aRR = pGameObject.GetComponent<ReplaceRune>();
        // The tile ID is the numeric square type, and the sprite is looked up by that same number.
        aRR.mOverrideSprite = GameEditorUIHandler.GetSquareSprite((int)pSqProps.mSquareType);
        aRR.mTileID = (int)pSqProps.mSquareType;
        aRR.mX = pX;
        aRR.mY = pY;
        aRR.mProps = pSqProps;

        aRR.mSqPropsStr = string.Empty;
        // Only one letter is kept, checked in the order D (bit 2), B (bit 1), H (bit 4). So
        // mProperties 3 gives "D", and reading it back with GetSquareData yields 2.
        if ((pSqProps.mProperties & 2u) == 2u)
        {
            aRR.mSqPropsStr = "D";
        }
        else if ((pSqProps.mProperties & 1u) == 1u)
        {
            aRR.mSqPropsStr = "B";
        }
        else if ((pSqProps.mProperties & 4u) == 4u)
        {
            aRR.mSqPropsStr = "H";
        }
    }  

    public SquareProps GetSquareData(int pX, int pY, int pRealIx)
    {
        int padX = 2;
        int padY = 2;
        SquareProps aSqPros = new SquareProps(SquareType.BLOCKED);

        // Border cells come back as BLOCKED with no properties, without touching the board.
        if (pX < padX || pX >= 19 - padX || pY < padY || pY >= 14 - padY)
        {
            return aSqPros;
        }

        // The child index counts row-major through the 15-wide inner block. For example, (5,3)
        // gives (3-2)*15+(5-2) = 18.
        int childIx = (pY - padY) * 15 + (pX - padX);
        Transform aTr = SquareSpawnPanel.transform.GetChild(childIx);
        ReplaceRune aReplaceRuneComp = aTr.gameObject.GetComponent<ReplaceRune>();

        aSqPros.mSquareType = (SquareType)aReplaceRuneComp.mTileID;

        if (aReplaceRuneComp.mSqPropsStr == "D")
        {
            aSqPros.mProperties |= 2u;
        }
        else if (aReplaceRuneComp.mSqPropsStr == "B")
        {
            aSqPros.mProperties |= 1u;
        }
        else if (aReplaceRuneComp.mSqPropsStr == "H")
        {
            aSqPros.mProperties |= 4u;
        }

        // Unlock values come from mProps, which the unlock-field handlers update for the selected
        // square.
        aSqPros.mUnlockCount = aReplaceRuneComp.mProps.mUnlockCount;
        aSqPros.mUnlockRuneID = aReplaceRuneComp.mProps.mUnlockRuneID;

        return aSqPros;
    }  

    public void _GetSquareGridData(LevelData pLevelData)
    {
        int ix = 0;
        pLevelData.mSquareData = null;
        // Each entry goes to ix = i*19+j, the same layout _LoadSquareGrid reads, so a saved array
        // loads back onto the same cells.
        pLevelData.mSquareData = new SquareProps[266];
        for (int i = 0; i < 14; i++)
        {
            for (int j = 0; j < 19; j++)
            {
                pLevelData.mSquareData[ix] = GetSquareData(j, i, ix);

                ix++;
            }
        }
    }    
  

    private void _ResetOnLevelLoad()
    {
        // Both the instance and static brush return to the default square sprite.
        aSpriteToReplace = DefaultSquareSprite;

        mSpriteToReplace = aSpriteToReplace;

        // Clearing the selection makes the unlock-field handlers return early until a square is
        // selected again.
        mReplaceRune = null;
    }

    /// <summary>
    /// Stores the input fields under the previously selected rune before showing pIndex's values,
    /// so switching runes keeps the edits. On the first call nothing is selected yet, so the fields
    /// are stored under pIndex itself.
    /// </summary>
    private void SetRunePercentAndMaxCount(int pIndex, Sprite pRuneSprite)
    {
        aRuneSprite = pRuneSprite;

        Debug.Log(aRuneSprite.name);

        if (aCurrentSelected == -1)
        {
            aCurrentSelected = pIndex;
        }

        // Only the percent dictionary is checked, and both dictionaries are written together so
        // they hold the same keys.
        if (LevelLoader.mAllowedRunePercent.ContainsKey(aCurrentSelected))
        {
            // Convert.ToSingle and Convert.ToInt32 throw FormatException when a field is empty or
            // not a number.
            LevelLoader.mAllowedRunePercent[aCurrentSelected] = Convert.ToSingle(AllowedRunePercent.text);
            LevelLoader.mAllowedRuneMaxCount[aCurrentSelected] = Convert.ToInt32(AllowedRuneMaxCount.text);
        }
        else
        {
            LevelLoader.mAllowedRunePercent.Add(aCurrentSelected,Convert.ToSingle(AllowedRunePercent.text));
            LevelLoader.mAllowedRuneMaxCount.Add(aCurrentSelected, Convert.ToInt32(AllowedRuneMaxCount.text));
        }

        // Labels are 1-based, so pIndex 0 shows "Rune:1".
        RuneNumber.text = "Rune:" + (pIndex + 1);

        if (LevelLoader.mAllowedRunePercent.ContainsKey(pIndex))
        {
            AllowedRunePercent.text = LevelLoader.mAllowedRunePercent[pIndex].ToString();
            AllowedRuneMaxCount.text = LevelLoader.mAllowedRuneMaxCount[pIndex].ToString();
        }
        else
        {
            // -1 is shown for a rune with no stored values.
            AllowedRunePercent.text = "-1";
            AllowedRuneMaxCount.text = "-1";
        }

        aCurrentSelected = pIndex;
    }

    /// <summary>
    /// Index of the rune whose values the fields show. It is -1 until the first
    /// SetRunePercentAndMaxCount call.
    /// </summary>
    int aCurrentSelected = -1;
   

    private void _SetBackground(LevelData pLevelData)
    {
        // The border dropdown is matched by option text. If no option matches, its value stays as
        // it was.
        LevelBGDropdown.ClearOptions();
        
        for (int i = 0; i < BorderDropdown.options.Count; i++)
        {
            if (pLevelData.mBorderImgSet == BorderDropdown.options[i].text)
            {
                BorderDropdown.value = i;
                break;
            }
        }
    }

    private void OnClickSquareObj(GameObject pObj)
    {
        if (aSpriteToReplace != null)
        {
            pObj.GetComponent<Image>().overrideSprite = aSpriteToReplace;
        }
    }

    Sprite aRuneSprite;   
    Sprite aSpriteToReplace;
    ReplaceRune mReplaceRune;

    public InputField SquareUnlockCount;
    public InputField SquareUnlockRuneID;

    private void SetSquareSprite(Toggle pToggle)
    {
        if (pToggle.isOn)
        {
            // The sprite comes from the Image on the toggle's first grandchild. Turning the toggle
            // off selects DefaultClearTile instead.
            aSpriteToReplace = pToggle.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite;
        }
        else
        {
            aSpriteToReplace = DefaultClearTile;
        }

        // Copied to the static field so that GetSquareSelectedSprite returns it.
        mSpriteToReplace = aSpriteToReplace;
    }

    public void SetSquarePropsText(Toggle pToggle)
    {
        if (pToggle.isOn)
        {
            // The modifier letter is read from the label on the toggle's second child.
            mSqProps = pToggle.transform.GetChild(1).GetComponent<Text>().text;
        }
        else
        {
            mSqProps = string.Empty;
        }
    }

    private void OnClickWinningRune(GameObject aObj)
    {
        aObj.GetComponent<Image>().overrideSprite = aRuneSprite;
    }

    private void OnBackgroundvalueChanged(Sprite pBGSPrite)
    {
        BackgroundImage.overrideSprite = pBGSPrite;
    }

    public void OnSquareLockDataChange(string pUnlockNumber)
    {
        // Empty text returns early, because Convert.ToInt32 would throw on it. The value is read
        // from the field's text rather than from the argument.
        if (SquareUnlockCount == null || string.IsNullOrEmpty(SquareUnlockCount.text))
        {
            return;
        }

        if (mReplaceRune == null)
        {
            return;
        }

        // Written into the selected square's props, where GetSquareData picks it up on the next
        // save.
        mReplaceRune.mProps.mUnlockCount = Convert.ToInt32(SquareUnlockCount.text);
    }

    public void OnSquareLockRuneIDDataChange(string pUnlockNumber)
    {
        // Same guards as the unlock count: the handler needs non-empty field text and a selected
        // square.
        if (SquareUnlockRuneID == null || string.IsNullOrEmpty(SquareUnlockRuneID.text))
        {
            return;
        }

        if (mReplaceRune == null)
        {
            return;
        }

        mReplaceRune.mProps.mUnlockRuneID = Convert.ToInt32(SquareUnlockRuneID.text);
    }

    public static Sprite GetSquareSelectedSprite()
    {
        return mSpriteToReplace;
    }

    public static string GetSquareSelectedModifier()
    {
        return mSqProps;
    }

    public static int GetSquareSelectedType()
    {
        return mSqType;
    }

    public static void SetSquareSelectedSprite(Sprite pSpr)
    {
        mSpriteToReplace = pSpr;
    }

    /// <summary>
    /// Uses the same bit values as mProperties: 1 gives "B", 2 gives "D" and 4 gives "H". Any other
    /// value clears the modifier.
    /// </summary>
    public static void SetSquareSelectedModifier(int pModif)
    {
        mSqProps = string.Empty;
        if (pModif == 1)
        {
            mSqProps = "B";
        }
        else if (pModif == 2)
        {
            mSqProps = "D";
        }
        else if (pModif == 4)
        {
            mSqProps = "H";
        }
    }

    public static void SetSquareSelectedType(int pSqType)
    {
        mSqType = pSqType;
    }

    public static void SetBackground(LevelData pLevelData)
    {
        _mInstance._SetBackground(pLevelData);
    }

    public static void ResetOnLevelLoad()
    {
        _mInstance._ResetOnLevelLoad();
    }

    public static void LoadSquareGrid(LevelData pLevelData)
    {
        _mInstance._LoadSquareGrid(pLevelData);
    }

    public static void GetSquareGridData(LevelData pLevelData)
    {
        _mInstance._GetSquareGridData(pLevelData);
    }

    public static void OnSquareSelected(ReplaceRune pReplaceRune)
    {
        // Remembers the square so that later unlock-field edits write into its props, then shows
        // its current unlock values.
        _mInstance.mReplaceRune = pReplaceRune;
        _mInstance.SquareUnlockCount.text = pReplaceRune.mProps.mUnlockCount.ToString();
        _mInstance.SquareUnlockRuneID.text = pReplaceRune.mProps.mUnlockRuneID.ToString();
    }
}
