/*
 * Builds and runs the 14-row by 19-column play grid. It creates one pooled Square per cell from
 * the current level data, draws wall borders, corner stones and drop indicators around the cells,
 * and animates the board in and out. Update runs a state machine that waits for gameplay, builds
 * the board and tweens it in, then waits for the rune spawner. While playing, each frame it
 * rebuilds square flags, spreads the Counted flag, settles rune occupancy, opens rune locks and
 * plays a diagonal shine. Other code reaches the grid through static methods backed by the single
 * instance set in Awake. The StartRemoveBoard event begins removal, which ends in ResetBoard, and
 * the RuneLockCounterReduce event lowers lock counters.
 */
using Lean.Pool;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BoardManager : MonoBehaviour
{
    /// <summary>
    /// Grid dimensions: HEIGHT rows by WIDTH columns, with every grid array indexed [row, column],
    /// that is [y, x]. FULL_ROWS and FULL_COLS hold the same values and serve the public bounds
    /// checks, while InitBoard allocates with the literals 14 and 19, so all four constants and
    /// those literals must change together.
    /// </summary>
    const int HEIGHT = 14;
    const int WIDTH = 19;
    const int FULL_ROWS = 14;
    const int FULL_COLS = 19;

    /// <summary>
    /// Sprite tables indexed by the integer value of SquareType in SetSquareSprites, so their order
    /// must follow the enum; Awake fills them from fixed slots of mSpriteLoader.
    /// </summary>
    private Sprite[] SquareTypeSprites;
    private Sprite[] BorderSprites;
    private Sprite[] SquareMiddleSprites;
    private Sprite[] SquareCoverSprites;
    private Sprite[] SpritesExtra;

    /// <summary>
    /// Particle prefabs handed to squares in SetSquareSprites: slot 0 for INVISIBLE, 1 for
    /// EXPLODER, 2 for the four spear throwers and 3 for both lock types, so at least four entries
    /// are needed.
    /// </summary>
    public GameObject[] SquareParticleSystems;
    public GameObject BoardParent;
    public GameObject SquareGameObject;
    public GameObject BorderCornerGameObject;
    /// <summary>
    /// Single selection overlay that SetSelection moves onto the chosen square and fades in or out.
    /// </summary>
    public GameObject GameObjSquareSelected;

    /// <summary>
    /// Live squares, one per cell, created in LoadBoard and read every frame while Playing; indexed
    /// [y, x].
    /// </summary>
    public Square[,] mBoardGrid;
    /// <summary>
    /// Level data copied per cell in LoadBoard; the neighbour tests for borders and corner stones
    /// read this array rather than mBoardGrid.
    /// </summary>
    private SquareProps[,] mSquareProps;
    /// <summary>
    /// Size of one square, taken from the square prefab's renderer bounds; mStartX and mStartY give
    /// the board-local position of cell (0, 0), with x growing right and y growing downward by one
    /// square per cell.
    /// </summary>
    private Vector2 mSquareSize;
    private float mStartX;
    private float mStartY;

    /// <summary>
    /// PosBoardStart is applied as a world position before the intro; PosBoardEnd and
    /// PosBoardEndAtEnd are local-move targets for sliding in and out. TimeBoardSlideIn is the
    /// intro tween length and TimeBoardSlideDelay its start delay.
    /// </summary>
    public Vector3 PosBoardStart;
    public Vector3 PosBoardEnd;
    public Vector3 PosBoardEndAtEnd;
    public float TimeBoardSlideIn;
    public float TimeBoardSlideDelay;

    /// <summary>
    /// Timing and progress of the diagonal shine driven by UpdateShine: mShineState 0 means about
    /// to start, 1 the first diagonal pass, 2 the second pass, and mShineIx is the current
    /// diagonal's starting column or row.
    /// </summary>
    public struct BoardShineData
    {
        /// <summary>
        /// Starts idle with the timer at 0, so the first UpdateShine call runs the covered-square
        /// check at once.
        /// </summary>
        public BoardShineData(float pShineInterval, float pShineIntervalPerCol)
        {
            ShineInterval = pShineInterval;
            ShineIntervalPerCol = pShineIntervalPerCol;
            mShineDo = false;
            mShineTimer = 0f;
            mShineIx = 0;
            mShineState = 0;
        }

        public float ShineInterval;
        public float ShineIntervalPerCol;
        public bool mShineDo;
        public float mShineTimer;
        public int mShineIx;
        public int mShineState;
    };

    /// <summary>
    /// ResetBoard despawns mSquarePool, mRunePool and mBorderCornerPool in full.
    /// </summary>
    public UIHud mUIHud;
    public LeanGameObjectPool mSquarePool;
    public LeanGameObjectPool mBorderCornerPool;
    public LeanGameObjectPool mRunePool;
    public SpritesLoaderHelper mSpriteLoader;
    /// <summary>
    /// Set once the board is built and never cleared in this class, so Loading builds the board at
    /// most once per instance.
    /// </summary>
    bool mIsInitialized;

    float mTmpDelay = 2f;

    /// <summary>
    /// Board lifecycle advanced by Update; Done has no case there, so once it is reached Update
    /// does nothing further.
    /// </summary>
    public enum State
    {
        None,
        Loading,
        BoardAnimatingIn,
        RunesAnimatingIn,
        Playing,
        BoardAnimatingOut,
        Done
    };

    /// <summary>
    /// Counts down the intro or exit animation time in the two animating states.
    /// </summary>
    State mBoardState;
    float mStateChangeTimer;

    BoardShineData mBoardShineData;
    /// <summary>
    /// Number of unflipped squares in the level data, tallied in LoadBoard.
    /// </summary>
    int mCountCoveredTiles;

    /// <summary>
    /// Drop indicators spawned by PlaceDropIndicator, kept so that CleanupSquares can fade and
    /// destroy them once all holy water locks are open.
    /// </summary>
    List<GameObject> ObjIndicatorHeavyWater = new List<GameObject>();

    // Singleton Standard bit
    static BoardManager _mInstance = null;

    /// <summary>
    /// Registers this object as the instance behind every static accessor, and a later Awake would
    /// replace it. All statics except GetBoardCentrePos dereference it without a null check, so
    /// they must not run before Awake. Sprite tables come from loader slots 0, 1, 2, 3 and 6;
    /// LoadBoard reads slot 5 later.
    /// </summary>
    void Awake()
    {
        _mInstance = this;
        mBoardShineData = new BoardShineData(3f, 0.020f);
        SquareTypeSprites = mSpriteLoader.mArrays[0].mSprites;
        SquareMiddleSprites = mSpriteLoader.mArrays[1].mSprites;
        SquareCoverSprites = mSpriteLoader.mArrays[2].mSprites;
        BorderSprites = mSpriteLoader.mArrays[3].mSprites;
        SpritesExtra = mSpriteLoader.mArrays[6].mSprites;
    }

    // Use this for initialization
    void Start()
    {
        // Handlers for StartRemoveBoard and RuneLockCounterReduce stay registered until OnDestroy.
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    /// <summary>
    /// Places the board at its start position, measures a square, derives the grid origin,
    /// allocates both grids and builds every square. Example: with a 100-unit square, mStartX is
    /// -950 and mStartY is 700, so cell (row 0, col 0) sits at (-950, 700) and cell (13, 18) at
    /// (850, -600).
    /// </summary>
    void InitBoard()
    {
        BoardParent.transform.position = PosBoardStart;

        SpriteRenderer spriteRenderer = SquareGameObject.GetComponent<SpriteRenderer>();
        mSquareSize = spriteRenderer.bounds.size;
        mStartX = -(mSquareSize.x * 9.5f);
        mStartY = (mSquareSize.y * 7f);

        mCountCoveredTiles = 0; // COVERCOUNT

        // These literal sizes must match HEIGHT and WIDTH, which every loop uses.
        mBoardGrid = new Square[14, 19];
        mSquareProps = new SquareProps[14, 19];

        LoadBoard(); // GameObject setup & tile configuration
    }

    // Update is called once per frame
    void Update()
    {
        // Per-frame state machine. None moves to Loading on the first frame, and Loading waits for
        // gameplay. The two animating-in states advance on a timer or on the rune spawner. Playing
        // runs the board upkeep, and BoardAnimatingOut counts down the exit time that the event
        // handler set.
        switch (mBoardState)
        {
            case State.None:
                mBoardState = State.Loading;
                return;

            // before level played, waiting for signal to play
            case State.Loading:
                // The board is built only once the play state is GamePlay; until then Loading
                // repeats each frame.
                if (!mIsInitialized && PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay)
                {
                    InitBoard();
                    mIsInitialized = true;
                    mBoardState = State.BoardAnimatingIn;

                    // Board slides in
                    {
                        // The countdown covers the delay plus the tween length, so
                        // BoardAnimatingIn ends when all three tweens have finished.
                        mStateChangeTimer = TimeBoardSlideIn + TimeBoardSlideDelay;
                        // The board starts turned 180 degrees and at 20% size; the three tweens
                        // below bring it back upright, to full size and to PosBoardEnd together,
                        // all after the same delay.
                        BoardParent.transform.Rotate(0, 0, 180);
                        BoardParent.transform.localScale = new Vector3(0.2f, 0.2f, 1f);

                        LeanTween.scale(BoardParent, new Vector3(1f, 1f, 1f), TimeBoardSlideIn).setEase(LeanTweenType.easeOutQuad).setDelay(TimeBoardSlideDelay);
                        LeanTween.rotateZ(BoardParent, 0, TimeBoardSlideIn).setEase(LeanTweenType.easeOutQuad).setDelay(TimeBoardSlideDelay);
                        LeanTween.moveLocal(BoardParent, PosBoardEnd, TimeBoardSlideIn).setEase(LeanTweenType.easeOutQuad).setDelay(TimeBoardSlideDelay);

                        GameEventManagerIc.EnqueueEvent("BoardSlidingIn", TimeBoardSlideDelay);
                    }
                }
                break;

            case State.BoardAnimatingIn:
                mStateChangeTimer -= Time.deltaTime;
                if (mStateChangeTimer <= 0f)
                    mBoardState = State.RunesAnimatingIn;
                break;

            case State.RunesAnimatingIn:
                // Play starts only once RuneSpawner reports Playing; square highlighting is
                // switched on at that moment and off again in StartRemoveBoard.
                if (RuneSpawner.GetState() == RuneSpawner.State.Playing)
                {
                    mBoardState = State.Playing;
                    ToggleSquareHighlights(true);
                }
                break;

            case State.Playing:
                {
                    // Order matters here. Flags are first rebuilt from square types, then
                    // UpdateSquareFill spreads the Counted flag over those fresh flags, and
                    // CleanupSquares settles rune states and opens locks last.
                    UpdateSquareFlags();
                    UpdateSquareFill();
                    CleanupSquares(true);

                    UpdateShine(Time.deltaTime);

                    if (mTmpDelay > 0)
                    {
                        mTmpDelay -= Time.deltaTime;
                    }
                }
                break;

            // Wait for Board slid out before destroying board visual
            case State.BoardAnimatingOut:
                {
                    mStateChangeTimer -= Time.deltaTime;
                    // The timer was set from StartRemoveBoard's return value in BoardEventHandler;
                    // when it runs out, FinishedRemoveBoard is queued once and the state becomes
                    // Done.
                    if (mStateChangeTimer <= 0f)
                    {
                        GameEventManagerIc.EnqueueEvent("FinishedRemoveBoard", 0);
                        mBoardState = State.Done;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Converts a world point into BoardParent-local coordinates at the board's own z, so hit tests
    /// follow the board's current position, rotation and scale.
    /// </summary>
    Vector2 TransformToBoard(Vector2 pPos)
    {
        Vector3 boardWorldPos = BoardParent.transform.position;
        Vector3 worldPos = new Vector3(pPos.x, pPos.y, boardWorldPos.z);
        Vector3 localPos = BoardParent.transform.InverseTransformPoint(worldPos);

        return new Vector2(localPos.x, localPos.y);
    }

    /// <summary>
    /// Returns the live array reference, which is null until InitBoard has run.
    /// </summary>
    public static Square[,] GetBoardGrid()
    {
        return _mInstance.mBoardGrid;
    }

    /// <summary>
    /// Maps a world point to a cell by rounding to the nearest square position. Example: with a
    /// 100-unit square and mStartX of -950, local x of -880 gives 70 / 100 + 0.5 = 1.2, which is
    /// column 1; local y of 540 with mStartY of 700 gives 160 / 100 + 0.5 = 2.1, which is row 2.
    /// Results outside the 19 by 14 grid come back as (-1, -1) with a null square.
    /// </summary>
    public static SquareInfo GetSquareAt(Vector2 pPos)
    {
        var localPosition = _mInstance.TransformToBoard(pPos);

        SquareInfo squareInfo = new SquareInfo();

        squareInfo.mX = (int)(((localPosition.x - _mInstance.mStartX) / _mInstance.mSquareSize.x) + 0.5f);
        squareInfo.mY = (int)(((_mInstance.mStartY - localPosition.y) / _mInstance.mSquareSize.y) + 0.5f);

        if (squareInfo.mX >= 0 && squareInfo.mX < FULL_COLS && squareInfo.mY >= 0 && squareInfo.mY < FULL_ROWS)
        {
            // The grid is indexed [row, column], so mY goes first.
            squareInfo.mSquare = _mInstance.mBoardGrid[squareInfo.mY, squareInfo.mX];
            return squareInfo;
        }
        else
        {
            squareInfo.mX = -1;
            squareInfo.mY = -1;
            squareInfo.mSquare = null;
        }

        return squareInfo;
    }

    /// <summary>
    /// Same bounds rule for a given column pX and row pY; note the argument order (x, y), unlike
    /// the (y, x) order of PlaceRuneAt.
    /// </summary>
    public static SquareInfo GetSquareAt(int pX, int pY)
    {
        SquareInfo squareInfo = new SquareInfo();

        squareInfo.mX = pX;
        squareInfo.mY = pY;

        if (squareInfo.mX >= 0 && squareInfo.mX < FULL_COLS && squareInfo.mY >= 0 && squareInfo.mY < FULL_ROWS)
        {
            squareInfo.mSquare = _mInstance.mBoardGrid[squareInfo.mY, squareInfo.mX];
            return squareInfo;
        }
        else
        {
            squareInfo.mX = -1;
            squareInfo.mY = -1;
            squareInfo.mSquare = null;
        }

        return squareInfo;
    }

    /// <summary>
    /// Row-major scan from the top-left; returns the first square of the type, or null when none
    /// exists.
    /// </summary>
    private Square _GetFirstSquareOfType(SquareType pSquareType)
    {
        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                Square square = _mInstance.mBoardGrid[y, x];

                if (square.mType == pSquareType)
                    return square;
            }
        }

        return null;
    }

    /// <summary>
    /// Like the overload above, except that a LOCK_RUNE_NORMAL square matches only when its lock
    /// rune type equals pRuneID; any other type matches on type alone and ignores pRuneID.
    /// </summary>
    private Square _GetFirstSquareOfType(SquareType pSquareType, int pRuneID)
    {
        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                Square square = _mInstance.mBoardGrid[y, x];

                if (square.mType == pSquareType)
                {
                    if (square.mType == SquareType.LOCK_RUNE_NORMAL)
                    {
                        if (square.mSquareData.mLockRuneType == pRuneID)
                            return square;
                    }
                    else
                        return square;
                }

            }
        }

        return null;
    }

    public static State GetBoardState()
    {
        return _mInstance.mBoardState;
    }

    /// <summary>
    /// Cancels any running fade on the overlay first, so the new fade in or out replaces it; both
    /// fades take 0.05 seconds. pSquare is read only when selecting.
    /// </summary>
    public static void SetSelection(Square pSquare, bool pSelect)
    {
        if (pSelect)
        {
            _mInstance.GameObjSquareSelected.transform.localPosition = pSquare.gameObject.transform.localPosition;

            LeanTween.cancel(_mInstance.GameObjSquareSelected);
            LeanTween.alpha(_mInstance.GameObjSquareSelected, 1f, 0.05f);
        }
        else
        {
            LeanTween.cancel(_mInstance.GameObjSquareSelected);
            LeanTween.alpha(_mInstance.GameObjSquareSelected, 0f, 0.05f);
        }
    }

    /// <summary>
    /// Coordinates are (row, column); the square itself does the rune placement.
    /// </summary>
    public static void PlaceRuneAt(int pY, int pX, Rune pRune, bool pInComing, float pTimer)
    {
        _mInstance.mBoardGrid[pY, pX].SetRune(pRune, pInComing, pTimer);
    }

    public static void RemoveRuneAt(int pY, int pX, bool pOutGoing, float pTimer)
    {
        _mInstance.mBoardGrid[pY, pX].RemoveRune(pOutGoing, pTimer);
    }

    public static Vector2 GetSquareSize()
    {
        return _mInstance.mSquareSize;
    }

    /// <summary>
    /// Flips a square hit by a rune removal. The current type is captured before Square.FlipSquare
    /// changes it, and so are the sprites unless the square is already CLEARED or DISABLED, so
    /// SquareFlipped can carry the square's earlier look. SquareFlippedClear is queued only when
    /// this flip takes a non-cleared square to CLEARED. Sprites and collider are then rebuilt for
    /// the new type. Returns true only if the helper allows a flip and Square.FlipSquare reports
    /// one.
    /// </summary>
    public static bool FlipSquare(Square pSquare) // By rune to remove
    {
        if (HelpersGame.SquareCanBeFlipped(pSquare.mType))
        {
            bool wasCleared = false;
            SquareType lastType = pSquare.mType;

            Sprite[] oldSprites = null;

            if (pSquare.mType == SquareType.CLEARED || pSquare.mType == SquareType.DISABLED)
                wasCleared = true;
            else
                oldSprites = pSquare.GetSprites();

            if (pSquare.FlipSquare())
            {
                GameEventManagerIc.EnqueueEvent("SquareFlipped", lastType, oldSprites, pSquare.gameObject);

                if (!wasCleared && pSquare.mType == SquareType.CLEARED)
                    GameEventManagerIc.EnqueueEvent("SquareFlippedClear", lastType, pSquare);

                _mInstance.SetSquareSprites(pSquare);
                _mInstance.UpdateSquareCollider(pSquare);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Direction-aware variant: the helper check takes pDirection, and after a flip only the
    /// sprites are refreshed; the collider catches up on the next UpdateSquareFlags pass, which
    /// calls UpdateSquareCollider for every square.
    /// </summary>
    public static bool FlipSquare(Square pSquare, int pDirection)
    {
        if (HelpersGame.SquareCanBeFlipped(pSquare.mType, pDirection))
        {
            bool wasCleared = false;
            SquareType lastType = pSquare.mType;

            Sprite[] oldSprites = null;

            if (pSquare.mType == SquareType.CLEARED || pSquare.mType == SquareType.DISABLED)
                wasCleared = true;
            else
                oldSprites = pSquare.GetSprites();

            if (pSquare.FlipSquare())
            {
                GameEventManagerIc.EnqueueEvent("SquareFlipped", lastType, oldSprites, pSquare.gameObject);

                if (!wasCleared && pSquare.mType == SquareType.CLEARED)
                    GameEventManagerIc.EnqueueEvent("SquareFlippedClear", lastType, pSquare);

                _mInstance.SetSquareSprites(pSquare);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true whenever the square type has a flip effect, even if UpdateSpecial reports no
    /// change. ApplyTileEffect is queued and ShowSpecial runs only when UpdateSpecial returns true
    /// and the play state is GamePlay.
    /// </summary>
    public static bool SquareUpdateSpecial(Square pSquare) // By rune to match
    {
        bool updated = false;

        if (HelpersGame.SquareHasFlipEffect(pSquare.mType))
        {
            SquareType lastType = pSquare.mType;

            if (pSquare.UpdateSpecial())
            {
                // Only during game play
                if (PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay)
                {
                    GameEventManagerIc.EnqueueEvent("ApplyTileEffect", lastType, pSquare);

                    pSquare.ShowSpecial();
                }
            }

            updated = true;
        }

        return updated;
    }

    /// <summary>
    /// Stops at the first square that HelpersGame counts as unflipped; true means no such square
    /// remains anywhere in the grid.
    /// </summary>
    public static bool AllSquaresFlipped()
    {
        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                Square square = _mInstance.mBoardGrid[y, x];

                if (HelpersGame.SquareIsUnFlipped(square.mType))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Static entry points that let other code run the same upkeep passes Update runs while
    /// Playing.
    /// </summary>
    public static void CleanUpSquaresDo(bool pFlipSquare)
    {
        _mInstance.CleanupSquares(pFlipSquare);
    }

    public static void UpdateSquareFlagsDo()
    {
        _mInstance.UpdateSquareFlags();
    }

    public static void UpdateSquareFillDo()
    {
        _mInstance.UpdateSquareFill();
    }

    public static Square GetFirstSquareOfType(SquareType pSquareType)
    {
        Square square = null;

        square = _mInstance._GetFirstSquareOfType(pSquareType);

        return square;
    }

    /// <summary>
    /// Writes the world position of the first matching square and returns true; when none exists,
    /// pPos stays Vector3.zero and the result is false.
    /// </summary>
    public static bool GetPosOfSquareType(SquareType pSquareType, out Vector3 pPos)
    {
        pPos = Vector3.zero;

        var square = _mInstance._GetFirstSquareOfType(pSquareType);

        if (square != null)
        {
            pPos = square.transform.position;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the rune-aware search, so for LOCK_RUNE_NORMAL it finds the lock that waits on pRuneID.
    /// </summary>
    public static bool GetPosOfSquareType(SquareType pSquareType, int pRuneID, out Vector3 pPos)
    {
        pPos = Vector3.zero;

        var square = _mInstance._GetFirstSquareOfType(pSquareType, pRuneID);

        if (square != null)
        {
            pPos = square.transform.position;

            return true;
        }

        return false;
    }

    /// <summary>
    /// The only static accessor that tolerates a missing instance; it returns Vector3.zero in that
    /// case.
    /// </summary>
    public static Vector3 GetBoardCentrePos()
    {
        if (_mInstance == null)
            return Vector3.zero;

        return _mInstance._GetBoardCentrePos();
    }

    // Start of private functions :)

    bool SetSquareSprites(Square pSquare)
    {
        // Gives the square the sprites for its current type. The type's integer value indexes all
        // three sprite tables. Returns false only for BLOCKED, and LoadBoard relies on that to
        // pick border handling.
        pSquare.InitRenderers();

        int ix = (int)pSquare.mType;
        GameObject particleObject = null;

        // Particle slot picked by type; every other type gets null.
        if (pSquare.mType == SquareType.INVISIBLE)
            particleObject = SquareParticleSystems[0];

        else if (pSquare.mType == SquareType.EXPLODER)
            particleObject = SquareParticleSystems[1];

        else if ((pSquare.mType == SquareType.SPEAR_THROWER_BOT) || (pSquare.mType == SquareType.SPEAR_THROWER_LEFT) || (pSquare.mType == SquareType.SPEAR_THROWER_RIGHT) || (pSquare.mType == SquareType.SPEAR_THROWER_UP))
            particleObject = SquareParticleSystems[2];

        else if (pSquare.mType == SquareType.LOCK_RUNE_NORMAL || pSquare.mType == SquareType.LOCK_HOLY_WATER)
            particleObject = SquareParticleSystems[3];


        // Both lock types show their cover in white, show the remaining lock count as text, and
        // multiply the rune image's current scale by 0.6.
        switch (pSquare.mType)
        {
            case SquareType.LOCK_HOLY_WATER:
                {
                    pSquare.SetSprites(SquareTypeSprites[ix],
                                       SquareMiddleSprites[ix],
                                       SquareCoverSprites[ix],
                                       particleObject);

                    pSquare.ObjCover.SetActive(true);
                    pSquare.mSpriteRendererCover.color = Color.white;
                    pSquare.mTextCounter.text = pSquare.mSquareData.mLockRuneCount.ToString();
                    pSquare.ObjRuneImage.transform.localScale *= 0.6f;
                }
                break;

            case SquareType.LOCK_RUNE_NORMAL:
                {
                    // The middle sprite is the first sprite of the locked rune's sprite array, so
                    // the lock shows which rune must be matched; mLockRuneType must already be
                    // set, which LoadBoard does before calling here.
                    var props = RuneSpawner.GetRuneSpriteArray(pSquare.mSquareData.mLockRuneType);

                    pSquare.SetSprites(SquareTypeSprites[ix],
                                       props[0],
                                       SquareCoverSprites[ix],
                                       particleObject);

                    pSquare.ObjCover.SetActive(true);
                    pSquare.mSpriteRendererCover.color = Color.white;
                    pSquare.mTextCounter.text = pSquare.mSquareData.mLockRuneCount.ToString();
                    pSquare.ObjRuneImage.transform.localScale *= 0.6f;
                }
                break;

            case SquareType.SPEAR_THROWER_UP:
            case SquareType.SPEAR_THROWER_RIGHT:
            case SquareType.SPEAR_THROWER_BOT:
            case SquareType.SPEAR_THROWER_LEFT:
                {
                    // Spear throwers get no regular cover sprite; their cover goes in a
                    // one-element array passed as the extra argument.
                    var covers = new Sprite[1];
                    covers[0] = SquareCoverSprites[ix];

                    pSquare.SetSprites(SquareTypeSprites[ix],
                                       SquareMiddleSprites[ix],
                                       null,
                                       particleObject,
                                       covers);
                }
                break;

            default:
                {
                    pSquare.SetSprites(SquareTypeSprites[ix],
                                       SquareMiddleSprites[ix],
                                       SquareCoverSprites[ix],
                                       particleObject);
                }
                break;
        }

        if (pSquare.mType == SquareType.BLOCKED)
            return false;

        return true;
    }
    /// <summary>
    /// Builds the board in two passes. The first copies the level's flat square list into
    /// mSquareProps row by row and counts unflipped squares. The second spawns and configures one
    /// square per cell and adds border art, corner stones and drop indicators. Finally RuneSpawner
    /// and RuneSwapAndMatch set up once every square exists.
    /// </summary>
    void LoadBoard()
    {
        // Extra local offset added outward on both axes when placing corner stones.
        const int MIDDLE_ADDITIONAL_OFFSET = 46; // middle tile offsets

        LevelData lvlData = PlayHandler.GetLevelData();

        int ix = 0;
        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                if (HelpersGame.SquareIsUnFlipped(lvlData.mSquareData[ix].mSquareType))
                {
                    mCountCoveredTiles++;
                }

                // The flat index runs row-major, so cell (y, x) reads entry y * 19 + x; for
                // example (2, 3) reads entry 41, and the level data needs at least 266 entries.
                mSquareProps[y, x] = lvlData.mSquareData[ix++];
            }
        }

        // Loader slot 5 is passed to every square's Setup.
        Sprite[] rightSprites = mSpriteLoader.mArrays[5].mSprites;

        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                // Spawned under BoardParent so it moves, turns and scales with the board; the
                // local position puts column x at mStartX + x * width and row y at mStartY - y *
                // height.
                GameObject go = LeanPool.Spawn(SquareGameObject, Vector3.zero, Quaternion.identity, BoardParent.transform);
                go.name = "Square_" + y + "_" + x;

                go.transform.localPosition = new Vector3(mStartX + (x * mSquareSize.x), mStartY - (y * mSquareSize.y), BoardParent.transform.position.z);

                Square square = go.GetComponent<Square>();
                mBoardGrid[y, x] = go.GetComponent<Square>();

                SquareProps prop = mSquareProps[y, x];

                // Configure Tile
                {
                    square.mType = prop.mSquareType;
                    square.mFlags = prop.mProperties;
                    square.Setup(y, x, prop.mSquareType, prop.mProperties, rightSprites);

                    // The lock rune id and count come straight from level data;
                    // RuneLockCounterReduce lowers the count, and CleanupSquares flips the lock
                    // once it is at zero or below.
                    square.mSquareData.mLockRuneType = prop.mUnlockRuneID;
                    square.mSquareData.mLockRuneCount = prop.mUnlockCount;

                    // Rune lock relevant tile
                    if (prop.mSquareType == SquareType.LOCK_RUNE_NORMAL || prop.mSquareType == SquareType.RUNE_REMOVER)
                    {
                        // A negative id means random. The loop picks from the level's allowed
                        // normal runes until an id above 10 comes up, so the allowed list must
                        // contain at least one such id for the loop to end.
                        while (square.mSquareData.mLockRuneType < 0)
                        {
                            int rand = UnityEngine.Random.Range(0, lvlData.mAllowedNormalRunes.Length);

                            square.mSquareData.mLockRuneType = lvlData.mAllowedNormalRunes[rand];
                            if (square.mSquareData.mLockRuneType <= 10)
                                square.mSquareData.mLockRuneType = -1;// Try again if it is GEM
                        }
                    }

                    else if (prop.mSquareType == SquareType.LOCK_HOLY_WATER)
                    {
                        // Holy water locks always wait on the holy water rune, whatever the level
                        // data says.
                        square.mSquareData.mLockRuneType = (RuneIds.RUNE_HOLY_WATER);// OBSTRUCTED, not STONE eg
                    }
                }

                // SetSquareSprites returns false only for BLOCKED, so this branch handles exactly
                // the blocked squares. Their own sprite is cleared, and away from the outer ring
                // the border art is chosen from the four neighbours. Blocked squares on the outer
                // ring stay empty.
                if (!SetSquareSprites(square) && prop.mSquareType == SquareType.BLOCKED)
                {
                    go.GetComponent<SpriteRenderer>().sprite = null;

                    // The ring check keeps the neighbour reads in PlaceBorderSprites inside the
                    // grid.
                    if (y > 0 && y < (HEIGHT - 1) && x > 0 && x < (WIDTH - 1))
                        PlaceBorderSprites(y, x);
                }
                else
                {
                    // Edge Stones // Add extra checks for box in ends :O
                    if (prop.mSquareType != SquareType.BLOCKED)
                    {
                        // A playable square gets a corner stone on each diagonal where the
                        // diagonal cell and both cells sharing an edge with it are blocked. These
                        // reads have no bounds check, so level data must keep non-blocked squares
                        // off the outer rows and columns. Example for this top-left case with a
                        // 100-unit square: the stone sits at (-50 - 46, 50 + 46) = (-96, 96) from
                        // the square.
                        if (mSquareProps[y - 1, x - 1].mSquareType == SquareType.BLOCKED && mSquareProps[y, x - 1].mSquareType == SquareType.BLOCKED && mSquareProps[y - 1, x].mSquareType == SquareType.BLOCKED)
                        {
                            PlaceCornerStone(mBoardGrid[y, x].gameObject, ((mSquareSize.x / 2f) * -1f) - MIDDLE_ADDITIONAL_OFFSET, (mSquareSize.y / 2f) * 1f + MIDDLE_ADDITIONAL_OFFSET);
                        }

                        // Top-right case: offset (+w/2 + 46, +h/2 + 46).
                        if (mSquareProps[y - 1, x + 1].mSquareType == SquareType.BLOCKED && mSquareProps[y, x + 1].mSquareType == SquareType.BLOCKED && mSquareProps[y - 1, x].mSquareType == SquareType.BLOCKED)
                        {
                            PlaceCornerStone(mBoardGrid[y, x].gameObject, ((mSquareSize.x / 2f) * 1f) + MIDDLE_ADDITIONAL_OFFSET, (mSquareSize.y / 2f) * 1f + MIDDLE_ADDITIONAL_OFFSET);
                        }

                        // Bottom-left case: offset (-w/2 - 46, -h/2 - 46).
                        if (mSquareProps[y + 1, x - 1].mSquareType == SquareType.BLOCKED && mSquareProps[y + 1, x].mSquareType == SquareType.BLOCKED && mSquareProps[y, x - 1].mSquareType == SquareType.BLOCKED)
                        {
                            PlaceCornerStone(mBoardGrid[y, x].gameObject, ((mSquareSize.x / 2f) * -1f) - MIDDLE_ADDITIONAL_OFFSET, ((mSquareSize.y / 2f) * -1f) - MIDDLE_ADDITIONAL_OFFSET);
                        }

                        // Bottom-right case: offset (+w/2 + 46, -h/2 - 46).
                        if (mSquareProps[y + 1, x + 1].mSquareType == SquareType.BLOCKED && mSquareProps[y + 1, x].mSquareType == SquareType.BLOCKED && mSquareProps[y, x + 1].mSquareType == SquareType.BLOCKED)
                        {
                            PlaceCornerStone(mBoardGrid[y, x].gameObject, ((mSquareSize.x / 2f) * 1f) + MIDDLE_ADDITIONAL_OFFSET, ((mSquareSize.y / 2f) * -1f) - MIDDLE_ADDITIONAL_OFFSET);
                        }

                        // property INDICATOR
                        if ((prop.mProperties & (uint)ESquarePropertyType.PropertyIndictator) == (uint)ESquarePropertyType.PropertyIndictator)
                        {
                            // Squares flagged PropertyIndictator in the level get a drop indicator
                            // one and a half squares above them.
                            PlaceDropIndicator(mBoardGrid[y, x].gameObject, 0, ((mSquareSize.y * 1.5f)));
                        }
                    }
                }
            }
        }

        // These set-up calls come last so that they run with the whole grid built.
        RuneSpawner.InitialSetup();
        RuneSwapAndMatch.InitialSetup();
    }

    // [Somewhat] WORKING Function to place non flipped square sprites
    void PlaceBorderSprites(int aI, int aJ)
    {
        // Picks the wall sprite for an interior blocked square at row aI, column aJ from which of
        // its four edge neighbours are BLOCKED, and draws it at sorting order 10. Both straight
        // runs also stack a second pooled square on the same spot. With all four neighbours
        // blocked no branch matches, and the square keeps the null sprite that LoadBoard set.
        Square borderSquare = mBoardGrid[aI, aJ];
        borderSquare.GetComponent<SpriteRenderer>().sortingOrder = 10;

        // Open above and below and blocked left and right: sprite 1 plus an overlay with sprite 6.
        if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // Line straight
        {
            borderSquare.SetSprite(BorderSprites[1], new Vector3(0, 0, 0), -new Vector3(0, 0, 0), -1);

            // The overlay is spawned under the border square, then moved to BoardParent at the
            // border square's local position, so it lands on the same spot as a sibling of the
            // grid squares.
            GameObject go = LeanPool.Spawn(SquareGameObject, Vector3.zero, Quaternion.identity, borderSquare.transform);
            go.name = "Square_" + aI + "_" + aJ + "_extraB";
            go.transform.localScale = new Vector3(1f, 1f, 1f);

            Square sq = go.GetComponent<Square>();
            sq.SetSprite(BorderSprites[6], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);

            go.transform.SetParent(this.BoardParent.transform);
            go.transform.localPosition = borderSquare.transform.localPosition;
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED) // Line straight ninety
        {
            // Blocked above and below and open left and right: sprite 0 plus an overlay with
            // sprite 7.
            borderSquare.SetSprite(BorderSprites[0], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);

            GameObject go = LeanPool.Spawn(SquareGameObject, Vector3.zero, Quaternion.identity, borderSquare.transform);
            go.name = "Square_" + aI + "_" + aJ + "_extraB";
            go.transform.localScale = new Vector3(1f, 1f, 1f);

            Square sq = go.GetComponent<Square>();
            sq.SetSprite(BorderSprites[7], new Vector3(0, 0, 0), -new Vector3(0, 0, 0), -1);

            go.transform.SetParent(this.BoardParent.transform);
            go.transform.localPosition = borderSquare.transform.localPosition;
        }

        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // L's
        {
            // Three blocked neighbours form an end cap. Open only below gives sprite 6, only above
            // gives sprite 1, and only right gives sprite 0. Open only left gives sprite 0 with
            // 180 on z in the second argument.
            borderSquare.SetSprite(BorderSprites[6], new Vector3(0, 0, 0), -new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[1], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }

        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[0], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[0], new Vector3(0, 0, 180f), new Vector3(0, 0, 0), -1);
        }

        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED)
        { // TSTUB BOT
            // Exactly one blocked neighbour: blocked above gives sprite 11, blocked right gives 9,
            // blocked below gives 10 and blocked left gives 8.
            borderSquare.SetSprite(BorderSprites[11], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED)
        { // TSTUB UP
            borderSquare.SetSprite(BorderSprites[9], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED)
        { // TSTUB RIGHT
            borderSquare.SetSprite(BorderSprites[10], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
            mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED)
        { // TSTUB LEFT
            borderSquare.SetSprite(BorderSprites[8], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }

        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // L's
        {
            // Two blocked neighbours meeting at a corner: above and right give sprite 3, above and
            // left give 2, below and left give 5, and below and right give 4.
            borderSquare.SetSprite(BorderSprites[3], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType == SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[2], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType == SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[5], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType == SquareType.BLOCKED &&
                mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType == SquareType.BLOCKED) // L's
        {
            borderSquare.SetSprite(BorderSprites[4], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
        else if (mSquareProps[aI - 1, aJ].mSquareType != SquareType.BLOCKED && mSquareProps[aI + 1, aJ].mSquareType != SquareType.BLOCKED
            && mSquareProps[aI, aJ - 1].mSquareType != SquareType.BLOCKED && mSquareProps[aI, aJ + 1].mSquareType != SquareType.BLOCKED) // L's
        {
            // No blocked neighbour at all: sprite 13.
            borderSquare.SetSprite(BorderSprites[13], new Vector3(0, 0, 0), new Vector3(0, 0, 0), -1);
        }
    }

    /// <summary>
    /// Spawns a 1.25-scale corner stone as a child of the tile, so the offsets are in the tile's
    /// local space. It then moves the stone under BoardParent and keeps its world placement.
    /// Sorting order 15 draws it above the borders at 10.
    /// </summary>
    void PlaceCornerStone(GameObject BorderTile, float pXOffset, float pYOffset)
    {
        Sprite sprite = BorderSprites[12]; // Overlay tile
        GameObject go = LeanPool.Spawn(BorderCornerGameObject, Vector3.zero, Quaternion.identity, BorderTile.transform);

        go.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        go.GetComponent<SpriteRenderer>().sprite = sprite;
        go.GetComponent<SpriteRenderer>().sortingOrder = 15;
        go.transform.localPosition = new Vector3(pXOffset, pYOffset, 0);
        go.transform.SetParent(this.BoardParent.transform, true);
    }

    /// <summary>
    /// Same placement as PlaceCornerStone, using the first extra sprite at 0.75 scale; each
    /// indicator is remembered in ObjIndicatorHeavyWater.
    /// </summary>
    void PlaceDropIndicator(GameObject BorderTile, float pXOffset, float pYOffset)
    {
        Sprite sprite = SpritesExtra[0]; // Overlay tile
        GameObject go = LeanPool.Spawn(BorderCornerGameObject, Vector3.zero, Quaternion.identity, BorderTile.transform);

        go.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
        go.GetComponent<SpriteRenderer>().sprite = sprite;
        go.GetComponent<SpriteRenderer>().sortingOrder = 15;
        go.transform.localPosition = new Vector3(pXOffset, pYOffset, 0);
        go.transform.SetParent(this.BoardParent.transform, true);

        ObjIndicatorHeavyWater.Add(go);
    }


    /// <summary>
    /// Rebuilds every square's flags from its current type each frame, then strips Clickable and
    /// AffectedByRune around rune locks. Only the frozen, sticky-double and treasure-chest bits
    /// survive from the previous flags; everything else comes from the switch.
    /// </summary>
    void UpdateSquareFlags()
    {
        List<SquareInfo> lockSquares = new List<SquareInfo>();

        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                Square square = mBoardGrid[y, x];
                uint flagsToKeep = (square.mFlags & (uint)(ESquarePropertyType.PropertyFrozen | ESquarePropertyType.PropertyStickyDouble | ESquarePropertyType.PropertyTreasureChest));

                // Types not listed here become walls, as do the blocked, transforming and disabled
                // types.
                switch (square.mType) // Square type to flag
                {
                    case SquareType.ACHILLES_HEEL_UP:
                    case SquareType.ACHILLES_HEEL_RIGHT:
                    case SquareType.ACHILLES_HEEL_BOT:
                    case SquareType.ACHILLES_HEEL_LEFT:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.BLOCKED:
                        square.mFlags = (uint)ESquarePropertyType.PropertyIsWall;
                        break;

                    case SquareType.CHAIN_THROWER:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.CLEARED:
                    case SquareType.COVERED:
                    case SquareType.COVERED_TWICE:
                        square.mFlags = (uint)ESquarePropertyType.PropertyDoesntHaveRune | (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyCounted;
                        break;

                    case SquareType.TRANSFORMING:
                    case SquareType.DISABLED:
                        square.mFlags = (uint)ESquarePropertyType.PropertyIsWall;
                        break;

                    case SquareType.DRIPPING:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.RUNE_REMOVER:
                    case SquareType.FIRE_BLOWER_UP:
                    case SquareType.FIRE_BLOWER_RIGHT:
                    case SquareType.FIRE_BLOWER_BOT:
                    case SquareType.FIRE_BLOWER_LEFT:
                    case SquareType.SPEAR_THROWER_UP:
                    case SquareType.SPEAR_THROWER_RIGHT:
                    case SquareType.SPEAR_THROWER_BOT:
                    case SquareType.SPEAR_THROWER_LEFT:
                    case SquareType.EXPLODER:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.INVINCIBLE:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.INVISIBLE:
                        square.mFlags = (uint)ESquarePropertyType.PropertyDoesntHaveRune | (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyCounted;
                        break;

                    case SquareType.LOCK_HOLY_WATER:
                    case SquareType.LOCK_RUNE_NORMAL:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        lockSquares.Add(new SquareInfo(square, y, x));
                        break;

                    case SquareType.OBSTRUCTED:
                    case SquareType.OBSTRUCTED_TWICE:
                    case SquareType.STAR_ESSENCE:
                    case SquareType.STAR_ESSENCE_COVERED:
                        square.mFlags = (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    case SquareType.STICKY:
                    case SquareType.STICKY_TWICE:
                        square.mFlags = (uint)ESquarePropertyType.PropertyIsCompulsory | (uint)ESquarePropertyType.PropertyAffectedByRune | (uint)ESquarePropertyType.PropertyClickable;
                        break;

                    default:
                        square.mFlags = (uint)ESquarePropertyType.PropertyIsWall;
                        break;
                }

                // The kept bits are merged back after the reset, and the collider follows the new
                // flags at once.
                square.mFlags |= flagsToKeep;  // Reset
                UpdateSquareCollider(square);
            }
        }

        // Configure Rune locked squares
        if (lockSquares.Count > 0)
        {
            // Lock neighbours are cleared in a second pass after all flags are rebuilt, because
            // clearing them inside the scan would let a later square's reset undo the clear. The
            // mask removes Clickable and AffectedByRune.
            int f = ~((int)ESquarePropertyType.PropertyClickable | (int)ESquarePropertyType.PropertyAffectedByRune);

            for (int ix = 0; ix < lockSquares.Count; ix++)
            {
                SquareInfo q = lockSquares[ix];

                // A 3 by 3 window around the lock with the four corners skipped covers the lock
                // itself and the squares above, below, left and right. Example: a lock at row 5,
                // column 8 clears (4,8), (5,7), (5,8), (5,9) and (6,8); cells off the grid are
                // skipped.
                for (int y = 0; y < 3; y++)
                {
                    for (int x = 0; x < 3; x++)
                    {
                        if ((y == 0 || y == 2) && x != 1)
                            continue;

                        int lY = q.mY + y - 1;
                        int lX = q.mX + x - 1;

                        if (lY < 0 || lY > (HEIGHT - 1) || lX < 0 || lX > (WIDTH - 1))
                            continue;

                        Square b = mBoardGrid[lY, lX];
                        b.mFlags &= (uint)f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The collider is off only when the DoesntHaveRune flag is set, and on in every other case,
    /// BLOCKED included. It is written only when it changes, and squares without a collider are
    /// ignored.
    /// </summary>
    void UpdateSquareCollider(Square pSq)
    {
        if (pSq.mCollider == null)
            return;

        bool enableCollider = true;

        if ((pSq.mFlags & (uint)ESquarePropertyType.PropertyDoesntHaveRune) == (uint)ESquarePropertyType.PropertyDoesntHaveRune)
        {
            enableCollider = false;
        }
        else if (pSq.mType == SquareType.BLOCKED)
        {
            enableCollider = true;
        }
        else
        {
            enableCollider = true;
        }

        if (pSq.mCollider.enabled != enableCollider)
            pSq.mCollider.enabled = enableCollider;
    }

    /// <summary>
    /// Marks rune-free squares as Counted. Compulsory or draggable ones count outright; the others
    /// count only if the square directly above is Counted and is not a wall. Rows run top to bottom
    /// in a single pass, so a Counted square passes the flag down its column in the same frame.
    /// Example: if (2,5) is Counted, (3,5) and then (4,5) follow, until a square without
    /// DoesntHaveRune breaks the chain.
    /// </summary>
    void UpdateSquareFill()
    {
        for (int a = 0; a < HEIGHT; a++)
        {
            for (int b = 0; b < WIDTH; b++)
            {
                Square sq = mBoardGrid[a, b];

                // check sqaure can have rune on it
                if ((sq.mFlags & (uint)ESquarePropertyType.PropertyDoesntHaveRune) != (uint)ESquarePropertyType.PropertyDoesntHaveRune)
                    continue;

                // square is Untouchable (Compulsory or Draggable)
                if ((sq.mFlags & ((uint)ESquarePropertyType.PropertyIsCompulsory | (uint)ESquarePropertyType.PropertyIsDraggable)) > 0)
                {
                    // counted
                    sq.mFlags |= (uint)ESquarePropertyType.PropertyCounted;
                }

                // first row check (else not)
                else
                {
                    if (a == 0) // nothing before it
                        continue;

                    Square above = mBoardGrid[a - 1, b];

                    bool aboveCounted = (above.mFlags & (uint)ESquarePropertyType.PropertyCounted) == (uint)ESquarePropertyType.PropertyCounted;
                    bool aboveWall = (above.mFlags & (uint)ESquarePropertyType.PropertyIsWall) == (uint)ESquarePropertyType.PropertyIsWall;

                    if (!aboveCounted || aboveWall)
                        continue;

                    sq.mFlags |= (uint)ESquarePropertyType.PropertyCounted;
                }
            }
        }
    }

    /// <summary>
    /// Settles square occupancy from rune states. When pFlipSquares is true, it then flips lock
    /// squares whose rune has been matched and whose lock count is at zero or below. Assumes mRune
    /// is set whenever a square is occupied or incoming.
    /// </summary>
    void CleanupSquares(bool pFlipSquares)
    {
        bool countHolyWater = false;
        int lockCountHolyWater = 0;

        for (int a = 0; a < HEIGHT; a++)
        {
            for (int b = 0; b < WIDTH; b++)
            {
                Square sq = mBoardGrid[a, b];

                // A dead rune frees its square; an incoming rune that has become Normal makes the
                // square occupied.
                if (sq.mState == SquareState.SQUARE_OCCUPIED)
                {
                    if (sq.mRune.mRuneData.mState == Rune.State.Dead)
                    {
                        sq.mRune = null;
                        sq.mState = SquareState.SQUARE_EMPTY;
                    }
                }
                else if (sq.mState == SquareState.SQUARE_INCOMING)
                {
                    if (sq.mRune.mRuneData.mState == Rune.State.Normal)
                    {
                        sq.mState = SquareState.SQUARE_OCCUPIED;
                    }
                    else if (sq.mRune.mRuneData.mState == Rune.State.Dead)
                    {
                        sq.mRune = null;
                        sq.mState = SquareState.SQUARE_EMPTY;
                    }
                }

                // Square CHECK
                if (pFlipSquares)
                {
                    // Unlock Holy Water with Matching X15 // LOCK
                    if (sq.mType == SquareType.LOCK_HOLY_WATER)
                    {
                        // Every holy water lock still closed after this check raises
                        // lockCountHolyWater, including when no holy water rune has been matched
                        // yet.
                        countHolyWater = true;
                        int runeType = RuneIds.RUNE_HOLY_WATER;
                        PlayStatsIc stats = GameManagerIc.GetPlayStats();

                        // ContainsKey means at least one holy water rune has been matched in the
                        // play stats; the remaining count is tracked per square.
                        if (stats.mRunesMatchedCount.ContainsKey(runeType))
                        {
                            if (sq.mSquareData.mLockRuneCount <= 0)
                            {
                                FlipSquare(sq);
                                SetSquareSprites(sq);
                            }
                            else
                            {
                                lockCountHolyWater++;
                            }
                        }
                        else
                        {
                            lockCountHolyWater++;
                        }
                    }

                    // Unlock Normal Rune with Matching X15  // LOCK
                    else if (sq.mType == SquareType.LOCK_RUNE_NORMAL)
                    {
                        // Each normal lock waits on its own rune type and opens once that type has
                        // any matches and its counter is at zero or below.
                        int runeType = sq.mSquareData.mLockRuneType;

                        PlayStatsIc stats = GameManagerIc.GetPlayStats();

                        // Check if we matched runes in quantity
                        if (stats.mRunesMatchedCount.ContainsKey(runeType) && sq.mSquareData.mLockRuneCount <= 0)
                        {
                            FlipSquare(sq);
                            SetSquareSprites(sq);
                        }
                    }
                }
            }
        }

        // Check if to remove indicators
        if (countHolyWater && lockCountHolyWater <= 0)
        {
            // Reached only in a frame where at least one holy water lock was seen and every one of
            // them opened. The indicators fade over 0.2 seconds and are destroyed 0.3 seconds
            // later, and the list is emptied.
            GameEventManagerIc.EnqueueEvent("HolyWaterLocksAllUnlocked", string.Empty);

            for (int ix = 0; ix < ObjIndicatorHeavyWater.Count; ix++)
            {
                LeanTween.alpha(ObjIndicatorHeavyWater[ix], 0f, 0.2f);
                Destroy(ObjIndicatorHeavyWater[ix], 0.3f);
            }

            ObjIndicatorHeavyWater.Clear();
        }
    }

    /// <summary>
    /// Starts the exit animation and returns its length as the BoardAnimatingOut countdown. The
    /// scale to 20% and the move to PosBoardEndAtEnd take 1.8 seconds, while the -720 degree spin
    /// runs 1.8 + 0.9 = 2.7 seconds. ResetBoard runs when the move completes.
    /// </summary>
    float StartRemoveBoard()
    {
        ToggleSquareHighlights(false);

        float time = 1.8f;
        float delay = 0.9f;
        float scale = 0.2f;

        LeanTween.scale(BoardParent, new Vector3(scale, scale, 1f), time).setEase(LeanTweenType.easeInQuad);
        LeanTween.rotateAroundLocal(BoardParent, Vector3.forward, -720f, time + delay).setEase(LeanTweenType.easeInQuad);
        LeanTween.moveLocal(BoardParent, PosBoardEndAtEnd, time).setEase(LeanTweenType.easeInCubic).setOnComplete(ResetBoard);

        return time;
    }

    /// <summary>
    /// Tears the board down after the exit move: runes are removed, every square is reset, the
    /// board transform is restored, and all three pools are despawned.
    /// </summary>
    void ResetBoard()
    {
        RuneSpawner.RemoveRemainingRunes();

        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                mBoardGrid[y, x].Reset();
            }
        }

        BoardParent.transform.localScale = Vector3.one;
        BoardParent.transform.position = Vector3.one;
        BoardParent.transform.rotation = Quaternion.identity;

        mSquarePool.DespawnAll();
        mRunePool.DespawnAll();
        mBorderCornerPool.DespawnAll();
    }

    /// <summary>
    /// Highlighting is on only from the start of Playing until removal starts.
    /// </summary>
    void ToggleSquareHighlights(bool pAllowHighlight)
    {
        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                mBoardGrid[y, x].mAllowHighlight = pAllowHighlight;
            }
        }
    }

    // Set up the event handlers
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("StartRemoveBoard", BoardEventHandler);
        GameEventManagerIc.AddHandler("RuneLockCounterReduce", BoardEventHandler);
    }

    // Remove the event handlers
    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("StartRemoveBoard", BoardEventHandler);
        GameEventManagerIc.RemoveHandler("RuneLockCounterReduce", BoardEventHandler);
    }

    /// <summary>
    /// StartRemoveBoard switches to BoardAnimatingOut, using the exit length as the countdown.
    /// RuneLockCounterReduce lowers the counter of every square whose lock rune type matches the
    /// event's rune type, but only in rows 2 to 12 and columns 2 to 17. Counters may drop below
    /// zero, and the lock checks treat that as open.
    /// </summary>
    void BoardEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "StartRemoveBoard")
        {
            // Remove Board
            mStateChangeTimer = StartRemoveBoard();
            mBoardState = State.BoardAnimatingOut;
        }

        else if (pEvent.mEventType == "RuneLockCounterReduce")
        {
            // Unboxing cast: the event data must be a boxed int, or the cast throws.
            int pRuneType = (int)pEvent.mEventData;

            for (int y = 2; y < (HEIGHT - 1); y++)
            {
                for (int x = 2; x < (WIDTH - 1); x++)
                {
                    Square sq = mBoardGrid[y, x];

                    if (sq.mSquareData.mLockRuneType == pRuneType)
                    {
                        sq.mSquareData.mLockRuneCount--;
                        sq.mTextCounter.text = Convert.ToString(sq.mSquareData.mLockRuneCount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays a shine over covered squares. While idle it waits ShineInterval, then counts unflipped
    /// squares in rows 2 to 12 and columns 2 to 17 and arms the sweep once 20 or fewer remain. Once
    /// armed, each ShineIntervalPerCol step lights one diagonal. mShineDo is never cleared, so
    /// later sweeps repeat every ShineInterval without recounting.
    /// </summary>
    void UpdateShine(float pDt)
    {
        mBoardShineData.mShineTimer -= pDt;

        if (mBoardShineData.mShineTimer > 0f)
            return;

        if (!mBoardShineData.mShineDo)
        {
            mBoardShineData.mShineTimer = mBoardShineData.ShineInterval;

            int countCovered = 0;

            for (int y = 2; y < (HEIGHT - 1); y++)
            {
                for (int x = 2; x < (WIDTH - 1); x++)
                {
                    Square sq = mBoardGrid[y, x];

                    if (HelpersGame.SquareIsUnFlipped(sq.mType))
                        countCovered++;
                }
            }

            // Arming takes effect on the next expiry, one ShineInterval later.
            if (countCovered <= 20) // COVERCOUNT
            {
                mBoardShineData.mShineDo = true;
            }

            return;
        }

        mBoardShineData.mShineTimer = mBoardShineData.ShineIntervalPerCol;
        mBoardShineData.mShineIx++;

        // diagonal.... 3 (0), 4 (1) ,5 (2)
        if (mBoardShineData.mShineState == 0)
        {
            // The first armed step enters pass 1 at column 2, overriding the increment above.
            mBoardShineData.mShineState = 1;
            mBoardShineData.mShineIx = 2; // start at two
        }

        float anim = 0.2f;

        // Decreasingx2 -- 0 +2, 1 +1// fourx4  0 +4, 2 +2
        if (mBoardShineData.mShineState == 1)
        {
            // Pass 1 diagonals start at row 2, column mShineIx, and step down-left through rows 2
            // to 12 until column 2. Example: mShineIx 5 lights (2,5), (3,4), (4,3) and (5,2). Past
            // column 17 the sweep switches to pass 2 at row 3. Because the next check is a
            // separate if, that first pass 2 diagonal is drawn in the same call.
            if (mBoardShineData.mShineIx > (WIDTH - 2))
            {
                mBoardShineData.mShineIx = 3;
                mBoardShineData.mShineState = 2;
            }
            else
            {
                int xVal = mBoardShineData.mShineIx;

                for (int y = 2; y < (HEIGHT - 1); y++)
                {
                    if (xVal < 2)
                        break;

                    Square sq = mBoardGrid[y, xVal];

                    if (HelpersGame.SquareIsUnFlipped(sq.mType))
                        sq.DoShine(anim);

                    xVal--;
                }
            }
        }

        // Increasingx2 -- 0 +2, 1 +1// four x4  0 +4, 2 +2
        if (mBoardShineData.mShineState == 2)
        {
            // Pass 2 diagonals start at column 16, row mShineIx, and step down-left, stopping
            // before row 12. They light squares that can hold runes and are not CLEARED. Example:
            // mShineIx 3 covers (3,16) through (11,8). Past row 12 the sweep returns to state 0
            // and waits ShineInterval.
            if (mBoardShineData.mShineIx > 12)
            {
                mBoardShineData.mShineIx = 0;
                mBoardShineData.mShineState = 0;
                mBoardShineData.mShineTimer = mBoardShineData.ShineInterval;
            }
            else
            {
                //third
                int yVal = mBoardShineData.mShineIx;

                for (int x = (WIDTH - 3); x >= 2; x--)
                {
                    if (yVal >= 12)
                        break;

                    Square sq = mBoardGrid[yVal, x];

                    if (HelpersGame.SquareCanHaveRunes(sq) && sq.mType != SquareType.CLEARED)
                        sq.DoShine(anim);

                    yVal++;
                }
            }
        }
    }

    /// <summary>
    /// Finds the bounding box of non-blocked squares, rounds its middle cell and returns the world
    /// midpoint of the cells left and right of it. locaRowStart and lochRowEnd track columns;
    /// locaColStart and lochColEnd track rows. Example: columns 2 to 17 give 9.5, and Mathf.Round
    /// takes halves to the even integer, 10, so columns 9 and 11 are averaged. An all-blocked board
    /// leaves min 999 and max 0, so the middle fails the range check.
    /// </summary>
    Vector3 _GetBoardCentrePos()
    {
        int locaRowStart = 999;
        int lochRowEnd = 0;
        int locaColStart = 999;
        int lochColEnd = 0;

        for (int y = 0; y < HEIGHT; y++)
        {
            for (int x = 0; x < WIDTH; x++)
            {
                var square = mBoardGrid[y, x];

                if (square.mType == SquareType.BLOCKED)
                    continue;

                if (locaRowStart > x)
                    locaRowStart = x;

                if (lochRowEnd < x)
                    lochRowEnd = x;

                if (locaColStart > y)
                    locaColStart = y;

                if (lochColEnd < y)
                    lochColEnd = y;
            }
        }

        int roundedX = (int)Mathf.Round((locaRowStart + lochRowEnd) / 2f);
        int roundedY = (int)Mathf.Round((locaColStart + lochColEnd) / 2f);

        // Out-of-range middles fall back to column 9 and row 7; capping the column at 17 keeps
        // column + 1 a valid index.
        if (roundedX < 0 || roundedX > (WIDTH - 2))
            roundedX = 9;

        if (roundedY < 0 || roundedY > (HEIGHT - 2))
            roundedY = 7;

        Vector3 posA = mBoardGrid[roundedY, (roundedX) - 1].gameObject.transform.position;
        Vector3 posB = mBoardGrid[roundedY, roundedX + 1].gameObject.transform.position;

        return (posA + posB) / 2;
    }
}
