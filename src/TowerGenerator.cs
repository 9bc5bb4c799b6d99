using UnityEngine;

/// <summary>
/// The tower the game climbs, one floor per level of the level set, seen behind the tower screen
/// and the levels. A view over the floors follows the save's current level; the cover darkens
/// the tower while a level is played; the clouds and the details (hidden while playing, for
/// faster drawing) are its own child objects. Init creates it on its own GameObject that lasts
/// across scenes. The tower's art is not here: its parts show placeholder sprites.
/// </summary>
public class TowerGenerator : MonoBehaviour
{
    static TowerGenerator _mInstance = null;

    const float FLOOR_HEIGHT = 256f;
    const float SCROLL_TIME_PER_FLOOR = 0.4f;
    const float SCROLL_TIME_MAX = 5f;
    const float RUNE_FALL_TIME = 1f;

    /// <summary>
    /// The floor (level index) the view is on.
    /// </summary>
    private int mViewLevel;

    private GameObject mTowerParts;
    private GameObject mTowerDetails;
    private GameObject mRuneFall;
    private GameObject mClouds;
    private GameObject mTowerCover;

    #region Init Functions
    void Awake()
    {
        if (_mInstance != null)
        {
            Destroy(gameObject);
            return;
        }

        _mInstance = this;
        DontDestroyOnLoad(gameObject);

        mTowerParts = new GameObject("TowerParts");
        mTowerParts.transform.SetParent(transform, false);
        AddSpritePart("TowerBody", mTowerParts.transform);
        mTowerDetails = AddSpritePart("TowerDetails", mTowerParts.transform);
        mRuneFall = AddSpritePart("RuneFall", mTowerParts.transform);
        mRuneFall.SetActive(false);
        mClouds = AddSpritePart("Clouds", transform);

        mTowerCover = AddSpritePart("TowerCover", transform);
        SpriteRenderer lCover = mTowerCover.GetComponent<SpriteRenderer>();
        lCover.color = new Color(0f, 0f, 0f, 0f);
        lCover.sortingOrder = 100;
    }

    GameObject AddSpritePart(string pName, Transform pParent)
    {
        GameObject lObj = new GameObject(pName);
        lObj.transform.SetParent(pParent, false);
        lObj.AddComponent<SpriteRenderer>().sprite = ResourceManagerIc.GetSprite(pName, "Tower");
        return lObj;
    }
    #endregion

    #region Tower view
    /// <summary>
    /// 0 when no level set is loaded.
    /// </summary>
    int GetNumLevels()
    {
        if (LevelDataMananger.GetInstance() == null)
        {
            return 0;
        }
        return System.Math.Max(0, LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath()));
    }

    int ClampLevel(int pLevel)
    {
        return System.Math.Max(0, System.Math.Min(pLevel, GetNumLevels() - 1));
    }

    int GetSaveLevel()
    {
        PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
        return lPlayStats == null ? 0 : ClampLevel(lPlayStats.mPlrSaveData.mCurLevel);
    }

    /// <summary>
    /// The floor of pLevel comes to the view centre: the tower moves down as the view climbs.
    /// </summary>
    void ScrollTo(int pLevel, float pTime, float pDelay)
    {
        LeanTween.cancel(mTowerParts);
        float lY = -pLevel * FLOOR_HEIGHT;
        if (pTime <= Mathf.Epsilon)
        {
            Vector3 lPos = mTowerParts.transform.localPosition;
            lPos.y = lY;
            mTowerParts.transform.localPosition = lPos;
            return;
        }
        LeanTween.moveLocalY(mTowerParts, lY, pTime).setDelay(pDelay).setEase(LeanTweenType.easeInOutQuad);
    }

    /// <summary>
    /// {can go up, can go down} after moving the view one floor by pStep.
    /// </summary>
    bool[] _MoveView(int pStep)
    {
        mViewLevel = ClampLevel(mViewLevel + pStep);
        ScrollTo(mViewLevel, SCROLL_TIME_PER_FLOOR, 0f);
        return new bool[] { mViewLevel < GetNumLevels() - 1, mViewLevel > 0 };
    }

    void _SetToCurrentPosition()
    {
        mViewLevel = GetSaveLevel();
        ScrollTo(mViewLevel, 0f, 0f);
    }

    /// <summary>
    /// With pDropRune (after a won level) a rune first falls onto the current level's floor; then
    /// the view scrolls there from where it is. Returns the seconds both take.
    /// </summary>
    float _UpdateAndScrollTower(bool pDropRune)
    {
        int lTarget = GetSaveLevel();
        float lDelay = 0f;
        if (pDropRune)
        {
            mRuneFall.SetActive(true);
            LeanTween.cancel(mRuneFall);
            mRuneFall.transform.localPosition = new Vector3(0f, (lTarget + 1) * FLOOR_HEIGHT, 0f);
            LeanTween.moveLocalY(mRuneFall, lTarget * FLOOR_HEIGHT, RUNE_FALL_TIME).setEase(LeanTweenType.easeInQuad);
            lDelay = RUNE_FALL_TIME;
        }

        float lScrollTime = Mathf.Min(Mathf.Abs(lTarget - mViewLevel) * SCROLL_TIME_PER_FLOOR, SCROLL_TIME_MAX);
        mViewLevel = lTarget;
        ScrollTo(lTarget, lScrollTime, lDelay);
        return lDelay + lScrollTime;
    }

    void _SetTowerCoverAlpha(float pAlpha, float pTime)
    {
        LeanTween.cancel(mTowerCover);
        if (pTime <= Mathf.Epsilon)
        {
            SpriteRenderer lCover = mTowerCover.GetComponent<SpriteRenderer>();
            Color lColor = lCover.color;
            lColor.a = pAlpha;
            lCover.color = lColor;
            return;
        }
        LeanTween.alpha(mTowerCover, pAlpha, pTime);
    }
    #endregion

    #region Globally accessable functions
    public static void Init()
    {
        if (IsInitialized())
        {
            return;
        }
        new GameObject("TowerGenerator").AddComponent<TowerGenerator>();
    }

    /// <summary>
    /// False again once the tower's object is destroyed.
    /// </summary>
    public static bool IsInitialized()
    {
        return _mInstance != null;
    }

    public static TowerGenerator GetInstance()
    {
        return _mInstance;
    }

    public static bool[] MoveUpTower()
    {
        return IsInitialized() ? _mInstance._MoveView(1) : new bool[] { false, false };
    }

    public static bool[] MoveDownTower()
    {
        return IsInitialized() ? _mInstance._MoveView(-1) : new bool[] { false, false };
    }

    public static void SetToCurrentPosition()
    {
        if (IsInitialized())
        {
            _mInstance._SetToCurrentPosition();
        }
    }

    public static float UpdateAndScrollTower(bool pDropRune)
    {
        return IsInitialized() ? _mInstance._UpdateAndScrollTower(pDropRune) : 0f;
    }

    public static void SetTowerCoverAlpha(float pAlpha, float pTime)
    {
        if (IsInitialized())
        {
            _mInstance._SetTowerCoverAlpha(pAlpha, pTime);
        }
    }

    public static void ToggleDisplayTowerParts(bool pShow)
    {
        if (IsInitialized())
        {
            _mInstance.mTowerParts.SetActive(pShow);
        }
    }

    public static void ToggleClouds(bool pShow)
    {
        if (IsInitialized())
        {
            _mInstance.mClouds.SetActive(pShow);
        }
    }

    /// <summary>
    /// The tower's details are hidden (false) while a level is played, so less is drawn.
    /// </summary>
    public static void ToggleObjectsForOptimizedDrawing(bool pShow)
    {
        if (IsInitialized())
        {
            _mInstance.mTowerDetails.SetActive(pShow);
        }
    }
    #endregion
}
