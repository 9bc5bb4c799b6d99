using UnityEngine;
using TMPro;
using System;


// This is what a square is at a high level. This will happily coexist with 
// square data in square info struct.
public enum SquareType
{
    BLOCKED,                // Can't flip the square over

    NORMAL,
    COVERED,

    LOCK_RUNE_NORMAL,       // A rune can be forced on this square

    STICKY,                 // Sticky
    STICKY_TWICE,           // Sticky, need 2 flips

    INVISIBLE,
    INVISIBLE_2,

    STAR_ESSENCE,
    STAR_ESSENCE_COVERED,
    STAR_ESSENCE_LOCKED,

    LOCK_HOLY_WATER,

    COVERED_TWICE,      // two flips

    OBSTRUCTED,
    OBSTRUCTED_TWICE,

    RUNE_REMOVER,

    MOVE_MULTIPLIER,
    MOVE_MULTIPLIER_TWICE,

    SPEAR_THROWER_UP,
    SPEAR_THROWER_BOT,
    SPEAR_THROWER_LEFT,
    SPEAR_THROWER_RIGHT,

    FIRE_BLOWER_UP,
    FIRE_BLOWER_BOT,
    FIRE_BLOWER_LEFT,
    FIRE_BLOWER_RIGHT,

    CLEARED,
    
    RW_BORDER,

    EXPLODER,

    ACHILLES_HEEL_UP,
    ACHILLES_HEEL_BOT,
    ACHILLES_HEEL_LEFT,
    ACHILLES_HEEL_RIGHT,

    SCENE_OBJ,

    DISABLED,           // Holds no rune, runes fall through it
    INVINCIBLE,         // Never flipped, a hit only throws sparks
    DRIPPING,           // Holds runes
    TRANSFORMING,
    CHAIN_THROWER,

    NONE                // No square
};

// This is the state of a square at a particular event in time. Helps keep track
// of events and animations involving changes to squares.
public enum SquareState
{
    SQUARE_EMPTY,          // A rune can be placed on this square at start
    SQUARE_UNASSIGNED = SQUARE_EMPTY, // No rune assigned to the square: the same state as empty

    SQUARE_INCOMING,       // A rune is animating onto this square
    SQUARE_OUTGOING,       // A rune is animating off this square
    /// <summary>
    /// Set by SetRune and SetRuneOnEmpty when the rune arrives with no animation.
    /// </summary>
    SQUARE_OCCUPIED,       // the rune is entirely on the square at all times
    SQUARE_MOVING          // the rune is still animating in
};

/// <summary>
/// Square waits for a rune to occupy it.
/// </summary>
public class Square : MonoBehaviour
{
    /// <summary>
    /// Level bits of mFlags, the same bits the editor writes (B, D, H) and
    /// SquareProperties documents. Constant ints, so they pass to IsFlagSet(int) and cast to uint.
    /// </summary>
    public static class SquareFlag
    {
        public const int Rune_Disable = SquareProperties.SQUARE_BOTTOM;     // B: holy water falls out here
        public const int Incoming     = SquareProperties.SQUARE_DROP;       // D: runes spawn here
        public const int Lock         = SquareProperties.SQUARE_DROP_HOLY;  // H: holy water spawns here
        public const int Refill       = (1 << 3);                           // Ends a refill run down a column
    }

    /// <summary>
    /// Extra numbers per square; UpdateSpecial uses mLockRuneCount as the firing period of special
    /// squares.
    /// </summary>
    public struct SquareData
    {
        public int mLockRuneType;
        public int mLockRuneCount;

        public int mCounterSpecialEffect;

        public SquareData(int pRuneType)
        {
            mLockRuneType = pRuneType;
            mLockRuneCount = 0;
            mCounterSpecialEffect = 0;
        }

        public override string ToString()
        {
            // JsonUtility only writes public fields, so all three values show up in ToString.
            return JsonUtility.ToJson(this);
        }
    };

    public SquareType mType = SquareType.BLOCKED;

    // A square may have additional info (types above) attached to it.
    public SquareData mSquareData = new SquareData(0);   // runes that are locking the cover from the rune on top.

    public SquareState mState;

    // The number of times this square has been flipped / turned
    public int mTurned;

    /// <summary>
    /// Each bit in this flag represents a unique property of this square. 
    /// If a bit doesn't change during the game, then it means that square can
    /// be treated as having a particular property.
    /// </summary>
    public uint mFlags;

    public Rune mRune;
    public bool mInitialized;

    public bool mHighlighted;
    public bool mAllowHighlight;

    public float mStateChangeTimer;

    // These will be useful when square gets filled and a runechanger is required.
    public int mX;
    public int mY;

    public GameObject SelectedStatusDisplay;

    public SpriteAnimSimpleIc ShineDisplay;

    // Chains.
    public GameObject Chain;


    public GameObject ObjRuneImage;
    public GameObject ObjCover;
    public GameObject ObjUnlockTest;

    // Various renderers;
    public SpriteRenderer mSpriteRenderer;
    public SpriteRenderer mSpriteRendererRuneImage;
    public SpriteRenderer mSpriteRendererCover;

    // Text counter
    public TextMeshPro mTextCounter;


    public ParticleSystem mPsys;


    // Box Collider for the square
    public BoxCollider2D mCollider;

    // Bounds as of the initial state, it does not render an update based on state or position changes.
    public Bounds mRendererBounds;


    // Some squares have sprite animations.
    private Sprite[] mExtras;

    // Use this for initialization
    void Start()
    {
        InitRenderers();
    }

    public void InitRenderers()
    {
        // Runs at most once: a set mSpriteRenderer means the rest were cached too, so SetSprite
        // can run before Start.
        if (mSpriteRenderer != null)
            return;


        mSpriteRenderer = GetComponent<SpriteRenderer>();
        mSpriteRendererRuneImage = ObjRuneImage.GetComponent<SpriteRenderer>();
        mSpriteRendererCover = ObjCover.GetComponent<SpriteRenderer>();

        mTextCounter = ObjUnlockTest.GetComponent<TextMeshPro>();

        mCollider = GetComponent<BoxCollider2D>();

        // Taken when the renderers are first cached; only SetSprite and SetSprites with a base
        // sprite update it.
        mRendererBounds = mSpriteRenderer.bounds;
    }


    /// <summary>
    /// This sets the square into its original state. This should be called whenever square
    /// is created.
    /// </summary>
    public void Reset()
    {
        mType = SquareType.BLOCKED;
        mState = SquareState.SQUARE_EMPTY;
        mTurned = 0;
        mFlags = 0;
        // Reset drops the rune reference and doesn't touch the sprites, renderers or particle
        // system.
        mRune = null;
        mInitialized = false;

        mHighlighted = false;
        mAllowHighlight = false;

        mStateChangeTimer = 0;
        
        mSquareData = new SquareData(0);
    }

    public void Setup(int pY, int pX, SquareType pType, uint pProperties, Sprite[] pShines)
    {
        mY = pY;
        mX = pX;
        mType = pType;
        mFlags = pProperties;

        // pShines must not be empty, because SetupSprites shows the first shine right away.
        ShineDisplay.SetupSprites(pShines);
    }



    void Update()
    {
        // This runs each frame on every square; only the square under the pointer with
        // mAllowHighlight on stays lit.
        SquareInfo overinfo = InputHandlerIc.GetMouseOverSquare();

        if (mAllowHighlight && (overinfo.mSquare == this))
        {
            Highlight(true);
        }
        else if (mHighlighted == true)
        {
            Highlight(false);
        }

        // An outgoing square turns empty when its timer runs out; incoming squares are never timed
        // out here.
        if (mState == SquareState.SQUARE_OUTGOING)
        {
            mStateChangeTimer -= Time.deltaTime;

            if (mStateChangeTimer <= 0)
            {
                mState = SquareState.SQUARE_EMPTY;
            }
        }
    }



    public void Highlight(bool pDoHighlight)
    {
        // Squares that can't be flipped ignore highlighting and keep mHighlighted as it was.
        if (HelpersGame.SquareCanBeFlipped(mType) == true)
        {
            if (pDoHighlight == true)
            {
                if (!SelectedStatusDisplay.activeInHierarchy)
                    SelectedStatusDisplay.SetActive(true);

                // Any running fade is cancelled first, so turning the highlight on and off quickly
                // can't end on the wrong alpha.
                LeanTween.cancel(SelectedStatusDisplay);
                LeanTween.alpha(SelectedStatusDisplay, 0.5f, 0.01f);
            }
            else
            {
                LeanTween.cancel(SelectedStatusDisplay);
                LeanTween.alpha(SelectedStatusDisplay, 0f, 0.01f);
            }

            mHighlighted = pDoHighlight;
        }
    }

    /// <summary>
    /// Rotate the sprite and adjust it's position.
    /// </summary>
    public void SetSprite(Sprite pSprite, Vector3 pRotation, Vector3 pOffset, int pSortingOrder = -1)
    {
        InitRenderers();

        mSpriteRenderer.enabled = true;
        mSpriteRenderer.sprite = pSprite;

        mRendererBounds = mSpriteRenderer.bounds;

        // Rotation and offset add to the current transform, so calling this twice turns and moves
        // the square twice.
        gameObject.transform.Rotate(pRotation);

        gameObject.transform.position = gameObject.transform.position + pOffset;

        if (pSortingOrder > -1)
        {
            (GetComponent<SpriteRenderer>()).sortingOrder = pSortingOrder;
        }
    }

    /// <summary>
    /// Null sprites hide their layer. Any old particle system is faded out and destroyed, then the
    /// new prefab, if given, is added as a child.
    /// </summary>
    public void SetSprites(Sprite pBase, Sprite pMiddle, Sprite pCover, GameObject pObjPsys, Sprite[] pExtras = null)
    {
        // extras will be set no matter what.
        if (pExtras != null)
        {
            // A null pExtras keeps the extras already stored.
            mExtras = pExtras;
        }

        // if sprite is null, means we don't have one for this set of properties.
        if (pBase != null)
        {
            mSpriteRenderer.gameObject.SetActive(true);
            mSpriteRenderer.enabled = true;
            mSpriteRenderer.sprite = pBase;
            mRendererBounds = mSpriteRenderer.bounds;
        }
        else
        {
            mSpriteRenderer.enabled = false;
        }

        if (pMiddle != null)
        {
            mSpriteRendererRuneImage.gameObject.SetActive(true);
            mSpriteRendererRuneImage.enabled = true;
            mSpriteRendererRuneImage.sprite = pMiddle;
            mSpriteRendererRuneImage.color = Color.white;
        }
        else
        {
            mSpriteRendererRuneImage.enabled = false;
            mSpriteRendererRuneImage.gameObject.SetActive(false);
        }      

        if (pCover != null)
        {
            mSpriteRendererCover.gameObject.SetActive(true);
            mSpriteRendererCover.enabled = true;
            mSpriteRendererCover.sprite = pCover;
            mSpriteRendererCover.color = Color.white;
        }
        else
        {
            mSpriteRendererCover.enabled = false;
            mSpriteRendererCover.gameObject.SetActive(false);
        }

        // Reset particle emitteres. Go through all psubs
        if (mPsys != null)
        {
            ParticleSystem.EmissionModule em = mPsys.emission;
            // Stopping emission and destroying after the longest particle lifetime lets the live
            // particles fade out and not vanish.
            em.rateOverTime = new ParticleSystem.MinMaxCurve(0);

            GameObject psecth = mPsys.gameObject;

            // Destroy before we forget about the object.
            Destroy(psecth, mPsys.main.startLifetime.constantMax);

            foreach (Transform transsub in psecth.transform)
            {
                var ps = transsub.gameObject.GetComponent<ParticleSystem>();

                if (ps != null)
                {
                    ParticleSystem.EmissionModule emsub = ps.emission;
                    // Child systems are silenced one by one because setting the parent's rate
                    // doesn't change them.
                    emsub.rateOverTime = new ParticleSystem.MinMaxCurve(0);
                }
            }

            // Added to the above 'if (mPsys != null)' because gameobject is assigned null, but
            // it's children may not be. If there is a loop above this statement, then 
            // the tree is searched twice. Still, leaving it here.
            mPsys = null;
        }

        // Load new particle sys
        if (pObjPsys != null)
        {
            GameObject psys = Instantiate(pObjPsys, this.transform);

            mPsys = psys.GetComponent<ParticleSystem>();

        }
    }

    /// <summary>
    /// An incoming rune has its timer set, but Update counts down only for outgoing squares, so the
    /// INCOMING state stays until changed.
    /// </summary>
    public void SetRune(Rune pRune, bool pInComing, float pTimer)
    {
        if (pInComing == true)
        {
            mState = SquareState.SQUARE_INCOMING;
            mStateChangeTimer = pTimer;
        }
        else
            mState = SquareState.SQUARE_OCCUPIED;


        mRune = pRune;
    }

    public void SetRuneOnEmpty(Rune pRune, bool pInComing, float pTimer)
    {
        if (pInComing == true)
        {
            mState = SquareState.SQUARE_INCOMING;
            mStateChangeTimer = pTimer;
        }
        else
            mState = SquareState.SQUARE_OCCUPIED;


        mRune = pRune;
    }


    /// <summary>
    /// An outgoing square stays fillable (CanBeFilled) and turns EMPTY after pTimer in Update.
    /// </summary>
    public void RemoveRune(bool pOutGoing, float pTimer)
    {
        if (pOutGoing == true)
        {
            mState = SquareState.SQUARE_OUTGOING;
            mStateChangeTimer = pTimer;
        }
        else
            mState = SquareState.SQUARE_EMPTY;


        mRune = null;
    }


    /// <summary>
    /// Returns true if the square must be rebuilt.
    /// </summary>
    /// <returns></returns>
    public bool FlipSquare()
    {
        // BLOCKED squares aren't counted as turned; any other type adds to mTurned even if the
        // type stays.
        if (mType == SquareType.BLOCKED)
            return false;

        mTurned++;

        // One flip clears these, and their shine is hidden and turned off.
        if (mType == SquareType.COVERED || mType == SquareType.STAR_ESSENCE || mType == SquareType.LOCK_RUNE_NORMAL || mType == SquareType.LOCK_HOLY_WATER)
        {
            mType = SquareType.CLEARED;
            ShineDisplay.SetAlpha(0);
            ShineDisplay.enabled = false;
            return true;
        }
        else if (mType == SquareType.INVISIBLE)
        {
            // A flip takes one layer off each step: INVISIBLE goes to COVERED_TWICE, then COVERED,
            // then CLEARED, so three flips in all.
            mType = SquareType.COVERED_TWICE;
            return true;
        }
        else if (mType ==  SquareType.STICKY_TWICE)
        {
            mType = SquareType.STICKY;
            return true;
        }
        else if (mType == SquareType.OBSTRUCTED_TWICE)
        {
            mType = SquareType.OBSTRUCTED;
            return true;
        }
        else if (mType == SquareType.COVERED_TWICE || mType == SquareType.STICKY || mType == SquareType.OBSTRUCTED)
        {
            // The second flip of a sticky or obstructed square leaves it covered; a third one
            // clears it.
            mType = SquareType.COVERED;
            return true;
        }
        else if (mType == SquareType.STAR_ESSENCE_COVERED)
        {
            mType = SquareType.STAR_ESSENCE;
            return true;
        }
        else if (mType == SquareType.EXPLODER)
        {
            mType = SquareType.CLEARED;
            ShineDisplay.SetAlpha(0);
            ShineDisplay.enabled = false;
            return true;
        }
        else if (mType == SquareType.ACHILLES_HEEL_UP || mType == SquareType.ACHILLES_HEEL_BOT || mType == SquareType.ACHILLES_HEEL_LEFT || mType == SquareType.ACHILLES_HEEL_RIGHT)
        {
            mType = SquareType.CLEARED;
            ShineDisplay.SetAlpha(0);
            ShineDisplay.enabled = false;
            return true;
        }

        // Types not listed, such as NORMAL, CLEARED or the special squares, return false, so the
        // caller doesn't rebuild them.
        return false;
    }

    /// <summary>
    /// Returns true if the state has updated.
    /// </summary>
    /// <returns></returns>
    public bool UpdateSpecial()
    {
        // Special squares fire every mLockRuneCount calls: with 3 they fire on calls 3, 6, 9; with
        // 0 or 1 they fire on every call.
        if (mType == SquareType.RUNE_REMOVER || 
            mType == SquareType.SPEAR_THROWER_UP || mType == SquareType.SPEAR_THROWER_BOT || mType == SquareType.SPEAR_THROWER_LEFT || mType == SquareType.SPEAR_THROWER_RIGHT ||
            mType == SquareType.FIRE_BLOWER_UP || mType == SquareType.FIRE_BLOWER_BOT || mType == SquareType.FIRE_BLOWER_LEFT || mType == SquareType.FIRE_BLOWER_RIGHT)
        {
            mSquareData.mCounterSpecialEffect++;
            if (mSquareData.mCounterSpecialEffect >= mSquareData.mLockRuneCount)
            {
                mSquareData.mCounterSpecialEffect = 0;
                return true;
            }
        }

        return false;
    }

    public void ShowSpecial()
    {
        if (mPsys != null)
        {
            mPsys.Play();
        }

        float delay = 0.4f;
        // change sprite to rune remover
        if (mExtras != null && mExtras.Length > 0)
        {
            // The extra sprite shows for 0.4s, then the sprite from before goes back in place.
            Sprite prevSprite = mSpriteRendererRuneImage.sprite;

            mSpriteRendererRuneImage.sprite = mExtras[0];

            LeanTween.delayedCall(delay, () => 
            {
                mSpriteRendererRuneImage.sprite = prevSprite;
            });
        }
        

        Transform centrans = mSpriteRendererRuneImage.transform;
        float dist = 10.0f;
        Vector3 destevCenPos = new Vector3 (0, 0, centrans.localPosition.z);

        // Only spear throwers move; the left and right cases move the opposite way to their names
        // and the others don't move, with both moves half of 0.4s.
        switch (mType)
        {
            case SquareType.SPEAR_THROWER_BOT:
                destevCenPos.y = -dist;
                break;
            case SquareType.SPEAR_THROWER_LEFT:
                destevCenPos.x = dist;
                break;
            case SquareType.SPEAR_THROWER_RIGHT:
                destevCenPos.x = -dist;
                break;
            case SquareType.SPEAR_THROWER_UP:
                destevCenPos.y = dist;
                break;
            default:
                break;
        }

        Vector3 origPos = centrans.localPosition;
        LeanTween.moveLocal(centrans.gameObject, origPos + destevCenPos, delay / 2.0f);
        LeanTween.moveLocal(centrans.gameObject, origPos, delay / 2.0f).setDelay(delay / 2.0f);
    }

    public void DoShine(float pFrameInterval)
    {
        ShineDisplay.gameObject.SetActive(true);
        ShineDisplay.enabled = true;
        ShineDisplay.SetAlpha(1);
        ShineDisplay.AutoSetAlphaToZero(true);
        // Plays once and then goes transparent, because auto-hide is turned on above.
        ShineDisplay.StartAnimating(SpriteAnimSimpleIc.SpriteAnimModeIc.Once, pFrameInterval, false);
    }

    public override string ToString()
    {
        return System.String.Format("Square (Type: {0}, State: {1}, Turned: {2}, Flags: {3}, Rune {4}), SquareData: {5}", mType, mState, mTurned, mFlags, mRune, mSquareData);
    }

    /// <summary>
    /// Returns the layer that stands for the square's type: the cover for sticky and covered star
    /// essence, the middle image for Achilles heels, and the base for the rest.
    /// </summary>
    public Sprite[] GetSprites()
    {
        Sprite[] sprs;
        if (mType == SquareType.STICKY || mType == SquareType.STICKY_TWICE)
        {
            sprs = new Sprite[] {mSpriteRendererCover.sprite };
        }
        else if (mType == SquareType.STAR_ESSENCE_COVERED)
        {
            sprs = new Sprite[] { mSpriteRendererCover.sprite};
        }
        else if (mType == SquareType.LOCK_HOLY_WATER || mType == SquareType.LOCK_RUNE_NORMAL)
        {
            sprs = new Sprite[] { mSpriteRenderer.sprite };
        }
        else if (mType == SquareType.ACHILLES_HEEL_BOT || mType == SquareType.ACHILLES_HEEL_LEFT || mType == SquareType.ACHILLES_HEEL_RIGHT || mType == SquareType.ACHILLES_HEEL_UP)
        {
            sprs = new Sprite[] { mSpriteRendererRuneImage.sprite };
        }
        else
        {
            sprs = new Sprite[] { mSpriteRenderer.sprite};
        }

        return sprs;
    }

    /// <summary>
    /// This returns if the mentioned property is set for this square or not.
    /// This is not to be confused as the state of the square.
    /// </summary>
    /// <param name="pFlag"></param>
    /// <returns></returns>
    public bool IsFlagSet(int pFlag)
    {
        // True only if every bit of pFlag is set; pFlag 0 is always true.
        if ((mFlags & pFlag) == pFlag)
        {
            return true;
        }

        return false;
    }

    public bool CanBeFilledFromTop()
    {
        if ((mFlags & 64u) == 64u)
        {
            return true;
        }

        return false;
    }
    

    /// <summary>
    /// By canBeFilled, I mean it's flag is set.
    /// </summary>
    /// <returns></returns>
    public bool CanBeFilled()
    {
        // Fillable needs the property bit and either an empty square or a rune still leaving it.
        if ((mFlags & 32u) == 32u)
        {
            if (mState == SquareState.SQUARE_EMPTY || mState == SquareState.SQUARE_OUTGOING)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pushes the rune image 16 units toward pDir and springs it back, each half taking pTimer/2,
    /// after pDelay; values that aren't directions skip the push.
    /// </summary>
    public void DoRecoil(int pDir, float pTimer, float pDelay)
    {
        Transform centrans = mSpriteRendererRuneImage.transform;
        float dist = 16.0f;
        Vector3 destevCenPos = new Vector3 (0, 0, centrans.localPosition.z);

        switch (pDir)
        {
            case GenDefs.DIR_UP:
                destevCenPos.y = dist;
                break;
            case GenDefs.DIR_RIGHT:
                destevCenPos.x = dist;
                break;
            case GenDefs.DIR_LEFT:
                destevCenPos.x = -dist;
                break;
            case GenDefs.DIR_DOWN:
                destevCenPos.y = -dist;
                break;
            default:
                break;
        }

        float delay = pTimer / 2.0f;
        Vector3 origPos = centrans.localPosition;
        LeanTween.moveLocal(centrans.gameObject, origPos + destevCenPos, delay).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
        // The return is delayed by the push time plus pDelay, so it starts only once the push has
        // ended.
        LeanTween.moveLocal(centrans.gameObject, origPos, delay).setDelay(delay + pDelay).setEase(LeanTweenType.easeOutBack);
    }
}
