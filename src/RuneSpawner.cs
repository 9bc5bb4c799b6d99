/*
 * Fills a 14-row by 19-column match-3 board with rune objects, refills it as matches empty
 * squares, and animates runes falling, spawning, shifting sideways and shining. Update drives a
 * state machine: in Loading it waits for gameplay and a board grid, runs Init to turn level data
 * into allowed-rune lists, sprite tables and a 100-slot spawn table, then pre-fills the board with
 * PlaceRunesAll; WaitingForBoardAnim and AnimatingRuneFall drop those runes in, and Playing
 * rebuilds mRuneGrid from the board squares each frame, despawns finished runes, then spawns
 * queued special runes or alternates falling with spawning. Square occupancy is owned by
 * BoardManager, reached through PlaceRuneAt and RemoveRuneAt, while mRunes holds every live rune.
 * Events from GameEventManagerIc queue special runes after large matches, start the closing fall,
 * and turn lock spawners into plain ones. Static methods all go through the single instance stored
 * in Awake.
 */
using System;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

/// <summary>
/// Only one instance is expected: Awake overwrites _mInstance, and every static accessor below
/// dereferences it, so they can only be called after Awake has run.
/// </summary>
public class RuneSpawner : MonoBehaviour {
    /// <summary>
    /// A request to put a special rune on a given square. It waits in mSpSpecialRunes until that
    /// square is SQUARE_UNASSIGNED; SpawnQueuedRunes bumps mTestCount on each pass where the square
    /// is still taken.
    /// </summary>
    public struct SpawningInfoSpecialRune {
        public SquareInfo mSpawnOnSquare;
        public int mSpawnRuneID;
        public uint mSpawnModifier;
        public int mTestCount;

        public SpawningInfoSpecialRune(SquareInfo pSpawnOnSquare, int pRuneIds,
            uint pSpawnModifier) {
            this.mSpawnOnSquare = pSpawnOnSquare;
            this.mSpawnRuneID = pRuneIds;
            this.mSpawnModifier = pSpawnModifier;
            this.mTestCount = 0;
        }

        public override string ToString() {
            return string.Format(
                "SpawningInfoSpecialRune: SpawnRuneID {0}, mSpawnModifier {1}, mTestCount {2}, {3}",
                this.mSpawnRuneID,
                this.mSpawnModifier,
                this.mTestCount,
                this.mSpawnOnSquare);
        }
    } // SpawningInfoSpecialRune

    /// <summary>
    /// Update moves through Loading, WaitingForBoardAnim, AnimatingRuneFall and Playing in that
    /// order; the StartRunefall event sets AnimatingRuneFallAtEnd, which has no branch in Update,
    /// so falling and spawning stop from then on.
    /// </summary>
    public enum State {
        None,
        Loading,
        WaitingForBoardAnim,
        AnimatingRuneFall,
        Playing,
        AnimatingRuneFallAtEnd,
        Ending
    } // State

    /// <summary>
    /// Timing state for the periodic shine sweep run by UpdateShine. ShineInterval is the pause
    /// between sweeps and ShineIntervalPerCol the pause between diagonal steps; mShineState is 0
    /// while idle, 1 during the sweep along the top edge and 2 during the sweep down the right
    /// edge.
    /// </summary>
    public struct RuneShineData {
        public float ShineInterval;
        public float ShineIntervalPerCol;
        public bool mShineDo;
        public float mShineTimer;
        public int mShineIx;
        public int mShineState;

        public RuneShineData(float pShineInterval, float pShineIntervalPerCol) {
            this.ShineInterval = pShineInterval;
            this.ShineIntervalPerCol = pShineIntervalPerCol;
            this.mShineDo = false;
            this.mShineTimer = 0;
            this.mShineIx = 0;
            this.mShineState = 0;
        }
    }

    /// <summary>
    /// Set in Awake; static members other than GetRuneSpriteArray use it with no null check.
    /// </summary>
    static RuneSpawner _mInstance = null;

    public BoardManager Board;
    public GameObject RunePrefab;
    /// <summary>
    /// Base duration of a one-square fall. Fall code turns it into an acceleration of 2 *
    /// squareHeight / RuneFallTimer², so a distance of one square takes exactly RuneFallTimer and n
    /// squares take RuneFallTimer * sqrt(n).
    /// </summary>
    public float RuneFallTimer = 0.15f;
    /// <summary>
    /// Read only by AutoRuneSpawn, where a third of it becomes the fade-in time of each new rune.
    /// </summary>
    public float RuneSpawningFallTimer = 0.18f;
    public SpritesLoaderHelper mSpriteLoader;

    /// <summary>
    /// Scratch list of candidate rune IDs. Most users refill it from mAllowedNormalRunes before
    /// use, and PickRuneIDInit removes IDs from it, so its contents depend on the last caller.
    /// </summary>
    List<int> mRunePlacingIx = new List<int>();
    bool mAutoSpawn;
    bool mAutoShiftColumns;
    bool mAllowDiagonalRuneFall;
    /// <summary>
    /// The level's normal runes that pass IsSpawnableNormally; null until Init runs and again after
    /// ReInitialize.
    /// </summary>
    int[] mAllowedNormalRunes = null;
    /// <summary>
    /// 100 slots; each normally spawnable rune with a percentage p fills round(p) slots counted
    /// back from slot 99, and the remaining slots hold -1.
    /// </summary>
    List<int> mRuneToSpawnOnPercentage = new List<int>();
    /// <summary>
    /// Runes whose level percentage is negative; they are drawn uniformly whenever a draw hits an
    /// empty slot of the percentage table, and they are the only pool used for the pre-game fill.
    /// </summary>
    List<int> mRunesWithoutPercentage = new List<int>();
    /// <summary>
    /// Only modifier values 1 and 2 end up here; these are the ones that can be attached to newly
    /// spawned runes.
    /// </summary>
    List<uint> mAllowedSpawnableModifiers = new List<uint>();
    /// <summary>
    /// Modifier values above 2 from the level, each mapped to 1; nothing in this class reads it
    /// back.
    /// </summary>
    Dictionary<uint, int> mAllowedModifiers = new Dictionary<uint, int>();
    /// <summary>
    /// Rune IDs from the level that fail IsSpawnableNormally, each mapped to 1. The match event
    /// handler checks keys here before queueing a special rune, and Init loads sprites for exactly
    /// the same keys.
    /// </summary>
    Dictionary<int, int> mAllowedSpecialRunes = new Dictionary<int, int>();

    Dictionary<int, Sprite[]> mSpritesNormalRunes = new Dictionary<int, Sprite[]>();
    Dictionary<int, Sprite[]> mSpritesSpecialRunes = new Dictionary<int, Sprite[]>();
    /// <summary>
    /// Keyed by modifier value; CreateRune looks up the rune's modifier here.
    /// </summary>
    Dictionary<uint, Sprite[]> mSpritesRuneModif = new Dictionary<uint, Sprite[]>();
    /// <summary>
    /// Keys 0 and 1 are filled by Init; CreateRune uses key 0 only.
    /// </summary>
    Dictionary<int, Sprite[]> mSpritesRuneShines = new Dictionary<int, Sprite[]>();

    /// <summary>
    /// Cached from BoardManager; indexed [row, column] like mRuneGrid and null until
    /// TryAssignBoardGrid succeeds.
    /// </summary>
    Square[,] mBoardGrid = null;

    /// <summary>
    /// Indexed [row, column]. Falls move runes toward a higher row index. During Playing it is
    /// rebuilt each frame from the squares in UpdateRuneGrid, so writes to it last only until then.
    /// </summary>
    Rune[,] mRuneGrid = new Rune[14, 19];
    /// <summary>
    /// Every rune this class has created and not yet despawned; entries leave only in
    /// CleanupDeadRunes, ReplaceRandomStoneWithRandomModifier and ReInitialize.
    /// </summary>
    List<Rune> mRunes = new List<Rune>();
    /// <summary>
    /// Runes placed by ReplaceRandomStoneWithRandomModifier; TriggerSpecialModifiers makes them all
    /// disappear and empties the list.
    /// </summary>
    List<Rune> mRunesModif = new List<Rune>();
    /// <summary>
    /// Squares flagged Incoming or Lock at setup; AutoRuneSpawn feeds new runes in at these, and
    /// Lock ones count as holy water spawners.
    /// </summary>
    List<SquareInfo> mSqSpawners = new List<SquareInfo>();
    List<SpawningInfoSpecialRune> mSpSpecialRunes = new List<SpawningInfoSpecialRune>();

    RuneShineData mShineData;

    bool mIsInitialized = false;
    State mState = State.Loading;
    float mStateTimer = 0;
    float mAutoSpawnTimer = 0;
    float mRuneCountTimer = 0;
    float mAutoShiftColumnsTimer = 0;

    /// <summary>
    /// Nesting counter changed by ToggleAutoRuneFall; falling, queued spawns and auto spawns in
    /// Playing run only while it is zero or less.
    /// </summary>
    int mCounterDisables = 0;
    /// <summary>
    /// Number of runes carrying DieAdjacent or NoMatch, recomputed by UpdateRuneStats and compared
    /// with mSpawnModifierMax before a spawn gets a modifier.
    /// </summary>
    int mCounterModified = 0;
    /// <summary>
    /// Live count per rune ID, rebuilt by UpdateRuneStats and incremented as AutoRuneSpawn creates
    /// runes so caps hold within one spawn pass.
    /// </summary>
    public Dictionary<int, int> mRunesCurSpawnCount = new Dictionary<int, int>();
    /// <summary>
    /// Cap per rune ID from level data; a cap of 0 or less means unlimited, since every check first
    /// requires a value above 0.
    /// </summary>
    public Dictionary<int, int> mRunesMaxSpawnCount = new Dictionary<int, int>();

    /// <summary>
    /// Defaults only; Init overwrites both with the level's values.
    /// </summary>
    float mSpawnModifierPercent = 5f;
    int mSpawnModifierMax = 10;

    /// <summary>
    /// Frame counter whose parity makes Playing alternate between a falling frame and a spawning
    /// frame.
    /// </summary>
    long mUpdateCount = 0;

    /// <summary>
    /// Scratch lists for RuneFallSmooth, cleared at the start of each call: start points of column
    /// walks, the squares of the fall path in order, and their local positions in parallel with
    /// mSquaresIx.
    /// </summary>
    List<Vector2> mSquaresToTest = new List<Vector2>();
    List<Vector2> mSquaresIx = new List<Vector2>();
    List<Vector3> mSqPositions = new List<Vector3>();

    void Awake() {
        _mInstance = this;
        // With these values a sweep starts every 48 seconds and advances one diagonal each 0.05
        // seconds.
        this.mShineData = new RuneSpawner.RuneShineData(48f, 0.05f);
    }

    void Start() {
        AddEventHandlers();
    }

    /// <summary>
    /// Empties the rune grid and returns to Loading, so the next Update calls Init again once
    /// gameplay starts.
    /// </summary>
    void _InitialSetup() {
        for (int lI = 0; lI < this.mRuneGrid.GetLength(0); lI++) {
            for (int lJ = 0; lJ < this.mRuneGrid.GetLength(1); lJ++) {
                this.mRuneGrid[lI, lJ] = null;
            }
        }
        this.mState = State.Loading;
    }

    void OnDestroy() {
        RemoveEventHandlers();
    }

    /// <summary>
    /// All four events go to the same handler, which branches on mEventType.
    /// </summary>
    private void AddEventHandlers() {
        GameEventManagerIc.AddHandler("MatchMadeOnSwipe",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.AddHandler("MatchMadeAuto",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.AddHandler("StartRunefall",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.AddHandler("HolyWaterLocksAllUnlocked",
            new GameEventHandler(this.RuneSpawnerEventHandler));
    }

    private void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("MatchMadeOnSwipe",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.RemoveHandler("MatchMadeAuto",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.RemoveHandler("StartRunefall",
            new GameEventHandler(this.RuneSpawnerEventHandler));
        GameEventManagerIc.RemoveHandler("HolyWaterLocksAllUnlocked",
            new GameEventHandler(this.RuneSpawnerEventHandler));
    }

    /// <summary>
    /// Match events may queue a special rune at the tested square, StartRunefall begins the closing
    /// drop, and HolyWaterLocksAllUnlocked converts lock spawners to plain ones.
    /// </summary>
    private void RuneSpawnerEventHandler(GameEventIc pEvent) {
        if (pEvent.mEventType == "MatchMadeOnSwipe" ||
            pEvent.mEventType == "MatchMadeAuto") {
            // Ensure that by the time a new match happens, any pending match-show
            // is immediately cut short. Otherwise, we may potentially end up having
            // a weird situation where a match that has been pending for showing
            // is unintentionally cleared off & rendered hidden.
            HintMatch.HideMatch(0.1f);

            // Both match events must carry a RuneMatchResult as mEventData, or this cast throws.
            RuneMatchResult lMatchResult = (RuneMatchResult)pEvent.mEventData;
            PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
            int lMatchedRuneId = HelpersGame.GetMatchedRuneID(lMatchResult);

            // Swipe matches choose by match size with fallbacks to smaller specials: 4 queues ID
            // 3; 5 or 6 queue ID 4, else 3; 7 queues ID 2, else 4, else 3. Other sizes, or a level
            // allowing none of the candidates, queue nothing.
            if (pEvent.mEventType == "MatchMadeOnSwipe") {
                lPlayStats.mSwipeMatchCount = lMatchResult.mMatchCount;

                if (lPlayStats.mSwipeMatchCount == 4) {
                    if (this.mAllowedSpecialRunes.ContainsKey(3)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 3,
                            0));
                    }
                } else if (lPlayStats.mSwipeMatchCount == 5 ||
                    lPlayStats.mSwipeMatchCount == 6) {
                    if (this.mAllowedSpecialRunes.ContainsKey(4)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 4,
                            0));
                    } else if (this.mAllowedSpecialRunes.ContainsKey(3)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 3,
                            0));
                    }
                } else if (lPlayStats.mSwipeMatchCount == 7) {
                    if (this.mAllowedSpecialRunes.ContainsKey(2)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 2,
                            0));
                    } else if (this.mAllowedSpecialRunes.ContainsKey(4)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 4,
                            0));
                    } else if (this.mAllowedSpecialRunes.ContainsKey(3)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 3,
                            0));
                    }
                }
            } else if (pEvent.mEventType == "MatchMadeAuto") {
                // Auto matches queue ID 1 on exactly the third one while mTimerAutoMatchTotal is
                // below 5, and ID 2 on exactly the tenth while it is at most 10.
                if (lPlayStats.mAutoMatchCount == 3 &&
                    lPlayStats.mTimerAutoMatchTotal < 5f) {
                    if (this.mAllowedSpecialRunes.ContainsKey(1)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 1,
                            0));
                    }
                } else if (lPlayStats.mAutoMatchCount == 10 &&
                    lPlayStats.mTimerAutoMatchTotal <= 10f) {
                    if (this.mAllowedSpecialRunes.ContainsKey(2)) {
                        this.mSpSpecialRunes.Add(new SpawningInfoSpecialRune(
                            lMatchResult.mSqTested, 2,
                            0));
                    }
                }
            }

        } else if (pEvent.mEventType == "StartRunefall") {
            // The timer doubles as the base delay StartRuneFall adds before each rune's drop.
            this.mState = State.AnimatingRuneFallAtEnd;
            this.mStateTimer = 0.2f;
            StartRuneFall(this.mStateTimer);
        } else if (pEvent.mEventType == "HolyWaterLocksAllUnlocked") {
            // The mask clears only the Lock bit. Spawners keep their place in mSqSpawners but now
            // carry Incoming, so AutoRuneSpawn no longer treats them as holy water spawners.
            uint lFlagsRemoveLock = ~(uint)Square.SquareFlag.Lock;
            for (int lI = 0; lI < this.mSqSpawners.Count; lI++) {
                if (this.mSqSpawners[lI].mSquare.IsFlagSet(Square.SquareFlag.Lock)) {
                    this.mSqSpawners[lI].mSquare.mFlags &= lFlagsRemoveLock;
                    this.mSqSpawners[lI].mSquare.mFlags |=
                        (uint)Square.SquareFlag.Incoming;
                }
            }
        }
    }

    /// <summary>
    /// Resets every rune, then replaces each collection with a new empty one and clears the
    /// counters. mState is left as it is; with mIsInitialized false the Playing branch returns
    /// early until Init runs again.
    /// </summary>
    void ReInitialize() {
        this.mIsInitialized = false;

        foreach (Rune lRune in this.mRunes) {
            lRune.Reset();
        }

        foreach (Rune lRune in this.mRunesModif) {
            lRune.Reset();
        }

        this.mAllowedNormalRunes = null;
        this.mRunePlacingIx = new List<int>();
        this.mRuneToSpawnOnPercentage = new List<int>();
        this.mRunesWithoutPercentage = new List<int>();
        this.mAllowedSpawnableModifiers = new List<uint>();
        this.mAllowedModifiers = new Dictionary<uint, int>();
        this.mAllowedSpecialRunes = new Dictionary<int, int>();

        this.mSpritesNormalRunes = new Dictionary<int, Sprite[]>();
        this.mSpritesSpecialRunes = new Dictionary<int, Sprite[]>();
        this.mSpritesRuneModif = new Dictionary<uint, Sprite[]>();
        this.mSpritesRuneShines = new Dictionary<int, Sprite[]>();

        this.mRuneGrid = new Rune[14, 19];
        this.mRunes = new List<Rune>();
        this.mRunesModif = new List<Rune>();
        this.mBoardGrid = null;
        this.mSqSpawners = new List<SquareInfo>();
        this.mSpSpecialRunes = new List<SpawningInfoSpecialRune>();

        this.mRunesCurSpawnCount = new Dictionary<int, int>();
        this.mRunesMaxSpawnCount = new Dictionary<int, int>();

        this.mCounterDisables = 0;
        this.mCounterModified = 0;

        this.mUpdateCount = 0;
    }

    /// <summary>
    /// The spawn-count timer and the column-shift timer below run outside the state chain, so the
    /// shift runs in every state once puzzle mode has enabled it.
    /// </summary>
    void Update() {
        this.mUpdateCount++;

        if (this.mState == State.Loading) {
            // Init is retried every frame until BoardManager has a grid; only then is the board
            // pre-filled and the state advanced.
            if (PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay) {
                if (Init()) {
                    PlaceRunesAll();
                    this.mState = State.WaitingForBoardAnim;
                }
            }
        } else if (this.mState == State.WaitingForBoardAnim) {
            // Lifts each rune 768 units above its target and moves it back down, with higher rows
            // taking longer: duration is 0.2 + 0.05 * (14 - row), so row 13 takes 0.25 s and row 0
            // takes 0.9 s. The fade restores the alpha PlaceRunesAll set to zero.
            if (BoardManager.GetBoardState() == BoardManager.State.RunesAnimatingIn) {
                this.mState = State.AnimatingRuneFall;
                this.mStateTimer = 0.2f;
                float lTimeThisPart = 0;
                float lTimeNextPart = 0;
                int lWidth = this.mRuneGrid.GetLength(1);
                for (int lI = 0, lHeight = this.mRuneGrid.GetLength(0); lI < lHeight; lI++) {
                    for (int lJ = 0; lJ < lWidth; lJ++) {
                        Rune lRune = this.mRuneGrid[lI, lJ];
                        if (lRune == null)
                            continue;
                        lRune.mRuneData.mPosTarget = lRune.gameObject.transform.localPosition;
                        lRune.SetPos(lRune.mRuneData.mPosTarget + new Vector3(0, 768, 0));
                        lRune.Fade(1, 0.05f, 0);

                        lTimeThisPart = this.mStateTimer + (0.05f * (lHeight - lI));
                        lTimeNextPart = 0f;
                        lRune.Move(lRune.mRuneData.mPosTarget, lTimeThisPart, lTimeNextPart);
                    }
                }
                // Ends at 0.2 + 0.05 * 14 = 0.9 s, the same as the longest move above, so the
                // state changes once the top row has landed.
                this.mStateTimer += (0.05f * this.mRuneGrid.GetLength(0)) + lTimeNextPart;
            }
        } else if (this.mState == State.AnimatingRuneFall) {
            this.mStateTimer -= Time.deltaTime;
            // Runes stay Falling until this point, which keeps fall and shine code off them during
            // the intro.
            if (this.mStateTimer <= 0) {
                this.mState = State.Playing;
                foreach (Rune lRune in this.mRunes) {
                    lRune.mRuneData.mState = Rune.State.Normal;
                }
                GameEventManagerIc.EnqueueEvent("RuneAnimInFinished", string.Empty);
            }
        } else if (this.mState == State.Playing) {
            if (this.mIsInitialized == false) {
                return;
            }

            // Syncing the grid from the squares comes first, so cleanup and the fall scan see this
            // frame's occupancy and no despawned rune.
            UpdateRuneGrid(false);

            CleanupDeadRunes();

            if (!GameManagerIc.IsGamePaused()) {
                UpdateShine(Time.deltaTime);
            }

            // SpawnQueuedRunes returns true whenever requests are queued, even if none could
            // spawn, so the fall and spawn branch waits until the queue is empty. Even frames run
            // the fall; odd frames count down and spawn at most every 0.02 s.
            if (this.mCounterDisables <= 0 && !SpawnQueuedRunes()) {
                if (this.mUpdateCount % 2 == 0) {
                    AutoRunefall(false);
                } else if (this.mAutoSpawn) {
                    this.mAutoSpawnTimer -= Time.deltaTime;
                    if (this.mAutoSpawnTimer <= 0) {
                        // A true result means at least one spawner needed filling, so any shown
                        // hint is hidden.
                        if (AutoRuneSpawn(false)) {
                            HintMatch.HideMatch(0.1f);
                        }
                        this.mAutoSpawnTimer = 0.02f;
                    }
                }
            }
        }
        this.mRuneCountTimer -= Time.deltaTime;
        if (this.mRuneCountTimer <= 0) {
            this.mRuneCountTimer = 0.1f;
        }

        if (this.mAutoShiftColumns) {
            this.mAutoShiftColumnsTimer -= Time.deltaTime;
            // Puzzle mode tries to close gaps between column groups every 0.21 s.
            if (this.mAutoShiftColumnsTimer <= 0) {
                this.mAutoShiftColumnsTimer = 0.21f;
                AutoShiftColumns();
            }
        }
    }

    /// <summary>
    /// Returns false until BoardManager has built its grid.
    /// </summary>
    bool TryAssignBoardGrid() {
        this.mBoardGrid = BoardManager.GetBoardGrid();
        return this.mBoardGrid != null;
    }

    /// <summary>
    /// Returns mIsInitialized, so a call made before the board grid exists returns false and
    /// changes nothing. Modes other than the four listed keep the previous spawn, shift and
    /// diagonal settings.
    /// </summary>
    bool Init() {
        if (TryAssignBoardGrid()) {
            LevelData lLevelData = PlayHandler.GetLevelData();

            GameTypes lGameMode = PlayHandler.GetPlayMode();
            if (lGameMode == GameTypes.MATCH3_SWAPONLY ||
                lGameMode == GameTypes.MATCH3_SWIPE2 ||
                lGameMode == GameTypes.MATCH3_SWIPE_ANY) {
                this.mAutoSpawn = true;
                this.mAutoShiftColumns = false;
                this.mAllowDiagonalRuneFall = true;
            } else if (lGameMode == GameTypes.MATCH3_PUZZLE) {
                this.mAutoShiftColumns = true;
                this.mAutoSpawn = false;
                this.mAllowDiagonalRuneFall = false;
            }

            List<int> lNormRunes = new List<int>();
            List<int> lNormRunesNeg = new List<int>();
            List<int> lNormalMaxCount = new List<int>();
            lNormRunes.AddRange(lLevelData.mAllowedNormalRunes);
            lNormalMaxCount.AddRange(lLevelData.mAllowedNormalMaxCount);
            // Walks backward so RemoveAt keeps later indices of the three parallel lists aligned;
            // mAllowedNormalMaxCount must match mAllowedNormalRunes index for index. Removed IDs
            // become the level's special runes.
            for (int lI = lLevelData.mAllowedNormalRunes.Length - 1; lI >= 0; lI--) {
                if (!HelpersGame.IsSpawnableNormally(lLevelData.mAllowedNormalRunes[lI])) {
                    lNormRunesNeg.Add(lNormRunes[lI]);
                    lNormRunes.RemoveAt(lI);
                    lNormalMaxCount.RemoveAt(lI);
                }
            }

            this.mRunePlacingIx.Clear();
            this.mAllowedNormalRunes = lNormRunes.ToArray();
            for (int lI = 0; lI < this.mAllowedNormalRunes.Length; lI++) {
                // Loader arrays are indexed by rune ID.
                Sprite[] lSprites = mSpriteLoader.mArrays[this.mAllowedNormalRunes[lI]]
                    .mSprites;
                this.mSpritesNormalRunes[this.mAllowedNormalRunes[lI]] =
                    mSpriteLoader.mArrays[this.mAllowedNormalRunes[lI]].mSprites;

                this.mRunesMaxSpawnCount[this.mAllowedNormalRunes[lI]] = lNormalMaxCount[lI];
            }
            this.mRunePlacingIx.AddRange(this.mAllowedNormalRunes);

            // Loader arrays 21 and 22 are stored as shine sprites under keys 0 and 1.
            for (int lI = 0; lI < 2; lI++) {
                Sprite[] lSprites = mSpriteLoader.mArrays[21 + lI]
                    .mSprites;
                this.mSpritesRuneShines[lI] = lSprites;
            }

            for (int lI = 0; lI < lNormRunesNeg.Count; lI++) {
                Sprite[] lSprites = mSpriteLoader.mArrays[lNormRunesNeg[lI]].mSprites;
                this.mSpritesSpecialRunes[lNormRunesNeg[lI]] = lSprites;
                this.mAllowedSpecialRunes[lNormRunesNeg[lI]] = 1;
            }

            for (int lI = 0; lI < lLevelData.mAllowedRuneModifiers.Length; lI++) {
                // Modifier values are read as powers of two, and the base-2 log picks the sprite:
                // 1 gives index 0, 4 gives 2, 16 gives 4. A value that is not a power of two is
                // truncated, so 6 gives 2.
                float lVal = Mathf.Log(lLevelData.mAllowedRuneModifiers[lI], 2);
                Sprite[] lSprites = ResourceManagerIc.GetSpriteArray((int)lVal, "Modifiers");
                this.mSpritesRuneModif[lLevelData.mAllowedRuneModifiers[lI]] = lSprites;
                if (lLevelData.mAllowedRuneModifiers[lI] > 2u) {
                    this.mAllowedModifiers[lLevelData.mAllowedRuneModifiers[lI]] = 1;
                }
                if (lLevelData.mAllowedRuneModifiers[lI] == 2u ||
                    lLevelData.mAllowedRuneModifiers[lI] == 1u) {
                    this.mAllowedSpawnableModifiers.Add(lLevelData.mAllowedRuneModifiers[lI]);
                }
            }

            this.mSpawnModifierPercent = lLevelData.mPercentChanceOfSpawningModifedRunes;
            this.mSpawnModifierMax = lLevelData.mMaxModifiedRunesInPlay;

            // This adds 100 slots to whatever the list already holds; it starts empty after
            // construction and after ReInitialize.
            for (int lI = 0; lI < 100; lI++)
            {
                this.mRuneToSpawnOnPercentage.Add(-1);
            }
            int lCounter = this.mRuneToSpawnOnPercentage.Count - 1;
            // Fills from slot 99 downward. For percentages 30, -1, 20 on runes A, B, C: C gets
            // slots 99 to 80, B joins the no-percentage list, A gets 79 to 50, and slots 0 to 49
            // stay -1. Rounded percentages must total at most 100, since lCounter starts at 99 and
            // is never checked.
            for (int lI = lLevelData.mAllowedNormalRunePercentages.Length - 1; lI >= 0; lI--) {
                if (!HelpersGame.IsSpawnableNormally(lLevelData.mAllowedNormalRunes[lI])) {
                    continue;
                }
                float lVal = lLevelData.mAllowedNormalRunePercentages[lI];
                if (lVal < 0) {
                    this.mRunesWithoutPercentage.Add(lLevelData.mAllowedNormalRunes[lI]);
                } else {
                    // Rounds half up for non-negative values: 12.5 gives 13 slots, 12.4 gives 12.
                    int lCount = (int)(lVal + 0.5f);
                    for (int lJ = 0; lJ < lCount; lJ++) {
                        this.mRuneToSpawnOnPercentage[lCounter] =
                            lLevelData.mAllowedNormalRunes[lI];
                        lCounter--;
                    }
                }
            }

            int lH = this.mRuneGrid.GetLength(0);
            int lW = this.mRuneGrid.GetLength(1);
            for (int lI = 0; lI < lH; lI++) {
                for (int lJ = 0; lJ < lW; lJ++) {
                    this.mRuneGrid[lI, lJ] = null;
                }
            }
            // Earlier runes are dropped from the list here without being returned to the pool.
            this.mRunes.Clear();
            this.mIsInitialized = true;
        }
        return this.mIsInitialized;
    }

    /// <summary>
    /// Places one rune per rune-capable square using PickRuneIDInit, parking each 768 units above
    /// its square in the Falling state. Squares are visited row by row, left to right, which is the
    /// order PickRuneIDInit's checks above and to the left rely on.
    /// </summary>
    void PlaceRunes() {
        for (int lI = 0; lI < 14; lI++) {
            for (int lJ = 0; lJ < 19; lJ++) {
                Square lTempSq = this.mBoardGrid[lI, lJ];
                if (HelpersGame.SquareTypeCanHaveRunes(lTempSq.mType)) {
                    if (lTempSq.IsFlagSet(Square.SquareFlag.Incoming) ||
                        lTempSq.IsFlagSet(Square.SquareFlag.Lock)) {
                        SquareInfo lTempSqInfo;
                        lTempSqInfo.mX = lJ;
                        lTempSqInfo.mY = lI;
                        lTempSqInfo.mSquare = lTempSq;
                        this.mSqSpawners.Add(lTempSqInfo);
                    }

                    // Returns an index into mRunePlacingIx, not an ID, so the list must stay
                    // unchanged until the next line reads it.
                    int lRandToPickCount = PickRuneIDInit(lI, lJ);

                    Rune lTempRune = CreateRune(
                        this.mRunePlacingIx[lRandToPickCount], // random rune
                        0);
                    GameObject go = lTempRune.gameObject;

                    lTempRune.mRuneData.mPosTarget =
                        this.mBoardGrid[lI, lJ].transform.localPosition;
                    lTempRune.mRuneData.mPosStarting =
                        this.mBoardGrid[lI, lJ].transform.localPosition + new Vector3(0, 768, 0);
                    lTempRune.mRuneData.mState = Rune.State.Falling;

                    go.transform.localPosition = lTempRune.mRuneData.mPosStarting;
                    this.mRuneGrid[lI, lJ] = lTempRune;

                    this.mRunes.Add(lTempRune);

                    PlaceRuneAt(lI, lJ, lTempRune, false, 0);
                }
            }
        }
    }

    /// <summary>
    /// Pre-fills the board by simulation: each pass spawns instantly, lets runes drop and runs
    /// AutoMatchOnSpawn. Any spawn or auto match resets the timer, so the loop ends after about 100
    /// passes in a row in which nothing spawned or matched. Runes are then hidden with their tweens
    /// cancelled for WaitingForBoardAnim to fade in.
    /// </summary>
    void PlaceRunesAll() {
        float lCleanUpTimer = 0;
        float lCleanUpTimerStep = 0.01f;

        for (int lI = 0; lI < 14; lI++) {
            for (int lJ = 0; lJ < 19; lJ++) {
                Square lTempSq = this.mBoardGrid[lI, lJ];
                if (lTempSq.IsFlagSet(Square.SquareFlag.Incoming) ||
                    lTempSq.IsFlagSet(Square.SquareFlag.Lock)) {
                    SquareInfo lTempSqInfo;
                    lTempSqInfo.mX = lJ;
                    lTempSqInfo.mY = lI;
                    lTempSqInfo.mSquare = lTempSq;
                    this.mSqSpawners.Add(lTempSqInfo);
                }
            }
        }

        // Square flags and fill state are refreshed before the first spawn pass reads them.
        BoardManager.UpdateSquareFlagsDo();
        BoardManager.UpdateSquareFillDo();

        while (lCleanUpTimer < 1f) {
            CleanupDeadRunes();
            UpdateRuneGrid(true);
            if (AutoRuneSpawn(true)) {
                lCleanUpTimer = 0;
            }
            lCleanUpTimer += lCleanUpTimerStep;
            UpdateRuneGrid(true);
            AutoRunefall(true);
            UpdateRuneGrid(true);
            if (RuneSwapAndMatch.AutoMatchOnSpawn()) {
                lCleanUpTimer = 0;
            }
            BoardManager.CleanUpSquaresDo(false);
        }

        foreach (Rune lRune in this.mRunes) {
            LeanTween.cancel(lRune.gameObject);
            lRune.SetAlpha(0);
        }
    }

    /// <summary>
    /// Picks a start-up rune that avoids an instant line of three: if the two runes above share an
    /// ID, that ID is removed from the candidates, and likewise for the two runes to the left. At
    /// [5,5] with ID 2 at [3,5] and [4,5], ID 2 cannot be chosen. The top-left 2x2 corner has no
    /// such checks.
    /// </summary>
    int PickRuneIDInit(int aI, int aJ) {
        this.mRunePlacingIx.Clear();
        this.mRunePlacingIx.AddRange(this.mAllowedNormalRunes);

        if (aI < 2 && aJ < 2) {
            return UnityEngine.Random.Range(0, this.mRunePlacingIx.Count);
        }

        if (aI >= 2) {
            if (this.mRuneGrid[aI - 1, aJ] != null) {
                if (this.mRuneGrid[aI - 2, aJ] != null) {
                    if (this.mRuneGrid[aI - 1, aJ].mRuneData.mRuneID ==
                        this.mRuneGrid[aI - 2, aJ].mRuneData.mRuneID) {
                        int lRuneID = this.mRuneGrid[aI - 1, aJ].mRuneData.mRuneID;
                        for (int lI = 0; lI < this.mRunePlacingIx.Count; lI++) {
                            if (this.mRunePlacingIx[lI] == lRuneID) {
                                this.mRunePlacingIx.RemoveAt(lI);
                                break;
                            }
                        }
                    }
                }
            }
        }
        if (aJ >= 2) {
            if (this.mRuneGrid[aI, aJ - 1] != null) {
                if (this.mRuneGrid[aI, aJ - 2] != null) {
                    if (this.mRuneGrid[aI, aJ - 1].mRuneData.mRuneID ==
                        this.mRuneGrid[aI, aJ - 2].mRuneData.mRuneID) {
                        int lRuneID = this.mRuneGrid[aI, aJ - 1].mRuneData.mRuneID;
                        for (int lI = 0; lI < this.mRunePlacingIx.Count; lI++) {
                            if (this.mRunePlacingIx[lI] == lRuneID) {
                                this.mRunePlacingIx.RemoveAt(lI);
                                break;
                            }
                        }
                    }
                }
            }
        }

        return UnityEngine.Random.Range(0, this.mRunePlacingIx.Count);
    }

    /// <summary>
    /// Takes a pooled rune under this object and sets its ID, modifier and sprites; the caller
    /// still sets position, state and board placement. The ID must have sprites loaded by Init, in
    /// the normal or the special table by IsSpawnableNormally, or the dictionary lookup throws.
    /// </summary>
    Rune CreateRune(int pID, uint pModifer) {
        GameObject lGo = LeanPool.Spawn(RunePrefab, Vector3.zero, Quaternion.identity,
            this.gameObject.transform);
        Rune lScript = lGo.GetComponent<Rune>();
        lScript.Reset();

        Sprite[] lSprites = null;
        if (HelpersGame.IsSpawnableNormally(pID)) {
            lSprites = this.mSpritesNormalRunes[pID];
        } else {
            lSprites = this.mSpritesSpecialRunes[pID];
        }

        Sprite[] lShineSprites = null;
        if (this.mSpritesRuneShines.ContainsKey(0)) {
            lShineSprites = this.mSpritesRuneShines[0];
        }
        Sprite[] lModSprites = null;
        // Modifier 0 means none, and a modifier with no loaded sprites shows nothing extra.
        if (pModifer > 0 && this.mSpritesRuneModif.ContainsKey(pModifer)) {
            lModSprites = this.mSpritesRuneModif[pModifer];
        }

        lScript.mRuneData.mRuneID = pID;
        lScript.SetModifiers(pModifer);
        lScript.SetSprites(lSprites, lShineSprites, lModSprites);

        return lScript;
    }

    /// <summary>
    /// Rebuilds mRuneGrid from the board: only SQUARE_OCCUPIED squares contribute their rune, so
    /// runes still travelling to an unoccupied square are absent for that frame.
    /// </summary>
    void UpdateRuneGrid(bool pPreGame)
    {
        Square[,] lBoard = BoardManager.GetBoardGrid();
        int lH = this.mRuneGrid.GetLength(0);
        int lW = this.mRuneGrid.GetLength(1);

        for (int lI = 0; lI < lH; lI++) {
            for (int lJ = 0; lJ < lW; lJ++) {
                this.mRuneGrid[lI, lJ] = null;
                Square lSq = lBoard[lI, lJ];
                if (lSq.mState == SquareState.SQUARE_OCCUPIED) {
                    this.mRuneGrid[lI, lJ] = lSq.mRune;
                    // On a Rune_Disable square a Normal rune with ID 6, the ID GetNextRuneID gives
                    // to lock spawners, disappears over 0.3 s; SetProps(2u) is applied first
                    // except during the pre-game fill.
                    if ((lSq.mFlags & (uint)Square.SquareFlag.Rune_Disable) ==
                        (uint)Square.SquareFlag.Rune_Disable) {
                        Rune lRune = lSq.mRune;
                        if ((lRune.mRuneData.mState == Rune.State.Normal) &&
                            (lRune.mRuneData.mRuneID == 6))
                        {
                            if (!pPreGame) {
                                lRune.SetProps(2u);
                            }
                            lRune.Disappear(0.3f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recomputes mCounterModified and the per-ID live counts from mRunes. Counts start at 0 for
    /// each allowed normal rune, and other IDs get an entry on first sight. Runes count in any
    /// state until CleanupDeadRunes removes them.
    /// </summary>
    void UpdateRuneStats() {
        this.mCounterModified = 0;

        this.mRunesCurSpawnCount.Clear();
        foreach (int lType in this.mAllowedNormalRunes) {
            this.mRunesCurSpawnCount[lType] = 0;
        }

        foreach (Rune lRune in this.mRunes) {
            if ((lRune.mRuneData.mFlags & (uint)Rune.Flags.DieAdjacent) ==
                (uint)Rune.Flags.DieAdjacent ||
                (lRune.mRuneData.mFlags & (uint)Rune.Flags.NoMatch) ==
                (uint)Rune.Flags.NoMatch) {
                this.mCounterModified++;
            }

            if (this.mRunesCurSpawnCount.ContainsKey(lRune.mRuneData.mRuneID)) {
                this.mRunesCurSpawnCount[lRune.mRuneData.mRuneID] =
                    this.mRunesCurSpawnCount[lRune.mRuneData.mRuneID] + 1;
            } else {
                this.mRunesCurSpawnCount[lRune.mRuneData.mRuneID] = 1;
            }
        }
    }

    /// <summary>
    /// Instant fall used during the pre-game fill. Rows are scanned from the second-to-last upward;
    /// the bottom row has no row below it. lGW holds the row count and lGH the column count. Runes
    /// on sticky squares, non-Normal runes and squares not SQUARE_OCCUPIED are skipped.
    /// </summary>
    void AutoRunefallSimple(bool pFallImmediate) {
        Square[,] lBoard = BoardManager.GetBoardGrid();
        int lGW = this.mRuneGrid.GetLength(0);
        int lGH = this.mRuneGrid.GetLength(1);

        for (int lI = lGW - 2; lI >= 0; lI--) {
            for (int lJ = 0; lJ < lGH; lJ++) {
                Rune lRune = this.mRuneGrid[lI, lJ];
                if (lRune == null) {
                    continue;
                }
                if (lRune.mRuneData.mState != Rune.State.Normal) {
                    continue;
                }
                if (lBoard[lI, lJ].mState != SquareState.SQUARE_OCCUPIED ||
                    lBoard[lI, lJ].mType == SquareType.STICKY ||
                    lBoard[lI, lJ].mType == SquareType.STICKY_TWICE) {
                    continue;
                } else {
                    int lI2 = lI + 1;
                    int lJ2 = lJ;

                    // A diagonal step is tried only when the straight drop fails, and only into a
                    // square that cannot be filled from the square above it, so diagonal moves
                    // fill gaps a straight drop cannot reach. Left is tried before right.
                    if (!RuneFallTo(lRune, lI, lJ, lI2, lJ2, lBoard, pFallImmediate))
                    {
                        if (this.mAllowDiagonalRuneFall) {
                            if (lJ >= 1) {
                                lJ2 = lJ - 1;
                                Square lSq1 = lBoard[lI2, lJ2];
                                if (!lSq1.CanBeFilledFromTop()) {
                                    if (RuneFallTo(lRune, lI, lJ, lI2, lJ2, lBoard,
                                        pFallImmediate)) {
                                        continue;
                                    }
                                }
                            }
                            if (lJ < lGH - 1) {
                                lJ2 = lJ + 1;
                                Square lSq2 = lBoard[lI2, lJ2];
                                if (!lSq2.CanBeFilledFromTop()) {
                                    RuneFallTo(lRune, lI, lJ, lI2, lJ2, lBoard,
                                        pFallImmediate);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the instant pass when asked; otherwise each eligible rune gets an animated fall along a
    /// path that RuneFallSmooth works out, starting at the square directly below it.
    /// </summary>
    void AutoRunefall(bool pFallImmediate) {
        if (pFallImmediate) {
            AutoRunefallSimple(pFallImmediate);
            return;
        }

        Square[,] lBoard = BoardManager.GetBoardGrid();
        int lGW = this.mRuneGrid.GetLength(0);
        int lGH = this.mRuneGrid.GetLength(1);

        for (int lI = lGW - 2; lI >= 0; lI--) {
            for (int lJ = 0; lJ < lGH; lJ++) {
                Rune lRune = this.mRuneGrid[lI, lJ];
                Square lSq = lBoard[lI, lJ];
                if (lRune == null) {
                    continue;
                }
                if (lRune.mRuneData.mState != Rune.State.Normal) {
                    continue;
                }
                if (lSq.mState != SquareState.SQUARE_OCCUPIED ||
                    lSq.mType == SquareType.STICKY || lSq.mType == SquareType.STICKY_TWICE) {
                    continue;
                } else {
                    int lI2 = lI + 1;
                    int lJ2 = lJ;

                    RuneFallSmooth(lRune, lI, lJ, lI2, lJ2, lBoard, pFallImmediate);
                }
            }
        }
    }

    /// <summary>
    /// Builds a path that drops straight down a column and, at the bottom, may slide one column
    /// sideways into a square that can be filled but not from above, then continues down there. The
    /// rune animates along it and ends on the last square; with an empty path nothing happens. Here
    /// lGW holds the column count and lGH the row count.
    /// </summary>
    private void RuneFallSmooth(
        Rune pRune,
        int pI,
        int pJ,
        int pNewI,
        int pNewJ,
        Square[,] pBoardGrid,
        bool pImmediate) {
        int lGW = this.mRuneGrid.GetLength(1);
        int lGH = this.mRuneGrid.GetLength(0);

        this.mSquaresToTest.Clear();
        this.mSquaresToTest.Add(new Vector2(pNewI, pNewJ));

        this.mSquaresIx.Clear();
        this.mSqPositions.Clear();

        for (int lI = 0; lI < this.mSquaresToTest.Count; lI++) {
            var lNewI = (int)this.mSquaresToTest[lI].x;
            var lNewJ = (int)this.mSquaresToTest[lI].y;
            int lPos = 0;
            int lCur = 0;

            // Walks down while squares can be filled and stops just after a Refill square. There
            // is no row bound here; the walk relies on reaching such a square first.
            while (true) {
                var lNewSq = pBoardGrid[lNewI + lCur, lNewJ];
                if (!lNewSq.CanBeFilled()) {
                    break;
                }
                this.mSquaresIx.Add(new Vector2(lNewI + lCur, lNewJ));
                this.mSqPositions.Add(lNewSq.gameObject.transform.localPosition);
                lPos = lCur;
                lCur++;
                if (lNewSq.IsFlagSet(Square.SquareFlag.Refill)) {
                    break;
                }
            }

            Square lSq = pBoardGrid[lNewI + lPos, lNewJ];
            // A sticky square at the end of a column walk ends the path without any sideways step.
            if (lSq.mType == SquareType.STICKY || lSq.mType == SquareType.STICKY_TWICE) {
                break;
            }

            int lTI = lNewI;

            if (this.mSquaresIx.Count > 0) {
                lTI = lNewI + lPos + 1;
            }

            // The side step needs lTI below rowCount - 2, a left column above 1 or a right column
            // below columnCount - 2, an unoccupied square above the target and a target that can
            // be filled but not from the top. Left is tried first and only one side is queued.
            if (lTI < lGH - 2) {
                bool lQDone = false;

                if (lNewJ - 1 > 1) {
                    int lTJ = lNewJ - 1;
                    var lSqumNew = pBoardGrid[lTI, lTJ];
                    var lSqumGrend = pBoardGrid[lTI - 1, lTJ];
                    if (lSqumGrend.mState != SquareState.SQUARE_OCCUPIED &&
                        lSqumNew.CanBeFilled()) {
                        if (!lSqumNew.CanBeFilledFromTop()) {
                            this.mSquaresToTest.Add(new Vector2(lTI, lTJ));
                            lQDone = true;
                        }
                    }
                }

                if (!lQDone && lNewJ + 1 < lGW - 2) {
                    int lTJ = lNewJ + 1;
                    var lSqumNew = pBoardGrid[lTI, lTJ];
                    var lSqumGrend = pBoardGrid[lTI - 1, lTJ];
                    if (lSqumGrend.mState != SquareState.SQUARE_OCCUPIED &&
                        lSqumNew.CanBeFilled()) {
                        if (!lSqumNew.CanBeFilledFromTop()) {
                            this.mSquaresToTest.Add(new Vector2(lTI, lTJ));
                            lQDone = true;
                        }
                    }
                }
            }
        }

        if (this.mSquaresIx.Count > 0) {
            var lNewI = (int)this.mSquaresIx[this.mSquaresIx.Count - 1].x;
            var lNewJ = (int)this.mSquaresIx[this.mSquaresIx.Count - 1].y;
            var lSq = pBoardGrid[lNewI, lNewJ];

            if (pImmediate) {
                pRune.mRuneData.mPosTarget = lSq.transform.position;
                pRune.SetPos(lSq.transform.position);
                pRune.mRuneData.mState = Rune.State.Normal;
                pRune.mRuneData.mTimer = 0;
                PlaceRuneAt(lNewI, lNewJ, pRune, true, 0);
                BoardManager.RemoveRuneAt(pI, pJ, true, 0);
            } else {
                Vector2 lSqSize = BoardManager.GetSquareSize();
                // Total time is RuneFallTimer * sqrt(path length): with the default 0.15 s a
                // four-square path takes 0.3 s.
                float lAccel = (lSqSize.y * 2) / (this.RuneFallTimer * this.RuneFallTimer);
                Square lSqOld = pBoardGrid[pI, pJ];
                float lTrueDist = this.mSquaresIx.Count * lSqSize.y;

                float lTotalTimer = (float)Math.Sqrt(2d * Mathf.Abs(lTrueDist) / lAccel);

                var lDesPos = new List<Vector3>();
                var lDesTime2 = new List<float>();
                var lPrevJ = pJ;
                int lPrevDirX = -1;
                float lTempCounter = 0;

                // Splits the path where direction changes (0 down, 1 one column left, 2 one column
                // right) and gives each leg time in proportion to its squares. For path
                // (5,3),(6,3),(7,2) from column 3 the waypoints are (6,3) at 2T/3 and (7,2) at
                // T/3.
                for (int lI = 0; lI < this.mSquaresIx.Count; lI++) {
                    var lPathI = (int)this.mSquaresIx[lI].x;
                    var lPathJ = (int)this.mSquaresIx[lI].y;
                    int lDirX = -1;
                    if (lPathJ == lPrevJ) {
                        lDirX = 0;
                    } else if (lPathJ == lPrevJ - 1) {
                        lDirX = 1;
                    } else if (lPathJ == lPrevJ + 1) {
                        lDirX = 2;
                    }

                    if (lPrevDirX == -1) {
                        lPrevDirX = lDirX;
                    }
                    if (lPrevDirX != lDirX) {
                        lDesPos.Add(this.mSqPositions[lI - 1]);
                        lDesTime2.Add(lTempCounter * lTotalTimer / this.mSquaresIx.Count);

                        lTempCounter = 1;
                        lPrevDirX = lDirX;
                    } else {
                        lTempCounter += 1;
                    }
                    lPrevJ = lPathJ;
                }
                if (lTempCounter <= 0.01f) {
                    lTempCounter = 1;
                }

                lDesPos.Add(this.mSqPositions[this.mSquaresIx.Count - 1]);
                lDesTime2.Add(lTempCounter * lTotalTimer / this.mSquaresIx.Count);

                pRune.MoveOnPathWithTime(lDesPos.ToArray(), lDesTime2.ToArray(), 0);
                pRune.mRuneData.mState = Rune.State.AnimatingMove;
                pRune.mRuneData.mTimer = lTotalTimer + 0.001f;
                pRune.mRuneData.mPosTarget = lSq.gameObject.transform.localPosition;
                // The rune is booked on the destination square for the whole animation, and the
                // old square is released after 0.05 s.
                PlaceRuneAt(lNewI, lNewJ, pRune, true, lTotalTimer);
                BoardManager.RemoveRuneAt(pI, pJ, true, 0.05f);
            }
        }
    }

    /// <summary>
    /// Clears grid entries and despawns runes in CanRemove state to the pool. The list is walked
    /// backward so RemoveAt does not skip entries.
    /// </summary>
    private void CleanupDeadRunes() {
        int lH = this.mRuneGrid.GetLength(0);
        int lW = this.mRuneGrid.GetLength(1);
        for (int lI = 0; lI < lH; lI++) {
            for (int lJ = 0; lJ < lW; lJ++) {
                Rune lRune = this.mRuneGrid[lI, lJ];
                if (lRune == null) {
                    continue;
                }
                if (lRune.mRuneData.mState == Rune.State.CanRemove) {
                    this.mRuneGrid[lI, lJ] = null;
                }
            }
        }

        for (int lI = this.mRunes.Count - 1; lI >= 0; lI--) {
            if (this.mRunes[lI].mRuneData.mState == Rune.State.CanRemove) {
                LeanPool.Despawn(this.mRunes[lI].gameObject, 0f);
                this.mRunes.RemoveAt(lI);
            }
        }
    }

    /// <summary>
    /// Drops a rune straight down from (pNewI, pNewJ) to the deepest fillable square, stopping
    /// after a Refill square; returns false when the first square cannot be filled. The walk has no
    /// row bound of its own.
    /// </summary>
    private bool RuneFallTo(
        Rune pRune,
        int pI,
        int pJ,
        int pNewI,
        int pNewJ,
        Square[,] pBoardGrid,
        bool pFallImmediate) {
        int lPos = 0;
        int lCur = 0;

        bool lInCome = false;

        while (true) {
            var lNewSq = pBoardGrid[pNewI + lCur, pNewJ];
            if (!lNewSq.CanBeFilled()) {
                break;
            }
            lInCome = true;
            lPos = lCur;
            lCur++;
            if (lNewSq.IsFlagSet(Square.SquareFlag.Refill)) {
                break;
            }
        }

        if (!lInCome) {
            return false;
        }

        Square lSq = pBoardGrid[pNewI + lPos, pNewJ];

        Vector3 lDesPos = lSq.gameObject.transform.localPosition;
        if (pFallImmediate) {
            pRune.mRuneData.mPosTarget = lDesPos;
            pRune.SetPos(lDesPos);
            pRune.mRuneData.mState = Rune.State.Normal;
            pRune.mRuneData.mTimer = 0;
            PlaceRuneAt(pNewI + lPos, pNewJ, pRune, false, 0);
            BoardManager.RemoveRuneAt(pI, pJ, false, 0);
        } else {
            // With RuneFallTimer 0.15: a drop of lPos 0 or 1 takes 0.15 s, lPos 2 takes 0.225 s,
            // and lPos 3 or more is capped at 0.3 s.
            float lFallTimeBase = this.RuneFallTimer * (1 + lPos);
            if (lPos > 0) {
                lFallTimeBase /= 2;
            }
            if (lFallTimeBase > this.RuneFallTimer * 2) {
                lFallTimeBase = this.RuneFallTimer * 2;
            }
            pRune.Move(lDesPos, lFallTimeBase, 0);

            pRune.mRuneData.mState = Rune.State.Falling;
            pRune.mRuneData.mTimer = lFallTimeBase + 0.001f;
            pRune.mRuneData.mPosTarget = lDesPos;
            PlaceRuneAt(pNewI + lPos, pNewJ, pRune, true, lFallTimeBase);
            BoardManager.RemoveRuneAt(pI, pJ, true, 0.05f);
        }

        return true;
    }

    /// <summary>
    /// True when the square cannot be filled from the square above it.
    /// </summary>
    private bool IsDirectRuneFallBlocked(int pI, int pJ, Square[,] pBoardGrid) {
        Square lSq = pBoardGrid[pI, pJ];
        return !lSq.CanBeFilledFromTop();
    }

    public static void InitialSetup() {
        _mInstance._InitialSetup();
    }

    /// <summary>
    /// Runs ReInitialize, which clears every rune list and grid and leaves mState unchanged.
    /// </summary>
    public static void RemoveRemainingRunes() {
        _mInstance.ReInitialize();
    }

    /// <summary>
    /// Draws uniformly from the no-percentage runes only; that list needs at least one entry.
    /// </summary>
    int _GetRandomNormalRuneID() {
        return this.mRunesWithoutPercentage[
            UnityEngine.Random.Range(0, this.mRunesWithoutPercentage.Count)];
    }

    /// <summary>
    /// Returns a rune ID and a modifier (0 for none). Non-special draws use only the no-percentage
    /// runes. Draws repeat until the rune is uncapped or below its cap, so at least one candidate
    /// must qualify.
    /// </summary>
    KeyValuePair<int, uint> GetNextRuneID(bool pSpawnSpecial, bool pCanSpawnHoly) {
        bool lDone = true;
        int lPick = -1;
        int lRand = 0;
        do {
            lDone = true;
            if (pSpawnSpecial) {
                if (pCanSpawnHoly) {
                    // A lock spawner gets ID 6 without a modifier only while 6 has a positive cap
                    // it has not reached and still appears in the percentage table; otherwise it
                    // falls back to the normal draw.
                    lPick = 6;
                    if (this.mRunesMaxSpawnCount[lPick] > 0 &&
                        this.mRunesCurSpawnCount[lPick] < this.mRunesMaxSpawnCount[lPick])
                    {
                        for (int lI = this.mRuneToSpawnOnPercentage.Count - 1; lI >= 0; lI--) {
                            if (this.mRuneToSpawnOnPercentage[lI] == lPick) {
                                return new KeyValuePair<int, uint>(lPick, 0);
                            }
                        }
                    }
                    pCanSpawnHoly = false;
                    lPick = -1;
                }
                // Draws a slot from 0 to 99 in the 100-entry percentage table. Empty slots (-1)
                // fall back to the runes without a percentage. Holy water drawn from the table is
                // replaced too: only a lock spawner gives it, above.
                lRand = UnityEngine.Random.Range(0, 100);
                lPick = this.mRuneToSpawnOnPercentage[lRand];

                if (lPick < 0) {
                    lPick = this.mRunesWithoutPercentage[
                        UnityEngine.Random.Range(0, this.mRunesWithoutPercentage.Count)];
                } else if (lPick == 6) {
                    lPick = this.mRunesWithoutPercentage[
                        UnityEngine.Random.Range(0, this.mRunesWithoutPercentage.Count)];
                }
            } else {
                lPick = this.mRunesWithoutPercentage[
                    UnityEngine.Random.Range(0, this.mRunesWithoutPercentage.Count)];
            }

            if (!this.mRunesMaxSpawnCount.ContainsKey(lPick)) {
                GenLog.LogError(
                    "GetNextRuneID(): RuneID {0} not found in mRunesMaxSpawnCount!",
                    lPick);
            }
            if (!this.mRunesCurSpawnCount.ContainsKey(lPick)) {
                GenLog.LogError(
                    "GetNextRuneID(): RuneID {0} not found in mRunesCurSpawnCount!",
                    lPick);
            }
            // A capped rune at its limit forces another draw; the counts are the ones updated by
            // AutoRuneSpawn during this spawn pass.
            if (this.mRunesMaxSpawnCount[lPick] > 0 &&
                this.mRunesCurSpawnCount[lPick] >= this.mRunesMaxSpawnCount[lPick]) {
                lDone = false;
            }

        } while (!lDone);

        // Only draws that hit an empty table slot can get a modifier, so runes taken from the
        // percentage table never carry one.
        uint lModif = 0;
        // Check if is not holywater && if cnt < max
        if (pSpawnSpecial && this.mRuneToSpawnOnPercentage[lRand] < 0 &&
            this.mCounterModified < this.mSpawnModifierMax &&
            this.mAllowedSpawnableModifiers.Count > 0) {
            // With mSpawnModifierPercent 5 the draw must be at least 95 in the range 1 to 100,
            // about a 5-in-99 chance.
            float lMaybeSpawnModifier = UnityEngine.Random.Range(1f, 100f);
            if (lMaybeSpawnModifier >= (100 - this.mSpawnModifierPercent)) {
                lModif = this.mAllowedSpawnableModifiers[
                    UnityEngine.Random.Range(0, this.mAllowedSpawnableModifiers.Count)];
            }
        }

        KeyValuePair<int, uint> lRetData = new KeyValuePair<int, uint>(lPick, lModif);
        return lRetData;
    }

    /// <summary>
    /// For each spawner square that is free and can be filled from the top, counts how many free
    /// squares lie directly below and creates one rune for each of them and the spawner. Returns
    /// true when any spawner needed filling.
    /// </summary>
    private bool AutoRuneSpawn(bool pImmediate) {
        this.mRunePlacingIx.Clear();
        this.mRunePlacingIx.AddRange(this.mAllowedNormalRunes);

        Square[,] lBoard = BoardManager.GetBoardGrid();

        UpdateRuneStats();

        bool lNeedSpawn = false;
        foreach (SquareInfo lSqF in this.mSqSpawners) {
            Square lSq = lSqF.mSquare;
            if (!lSq.CanBeFilledFromTop() ||
                (lSq.mState != SquareState.SQUARE_UNASSIGNED &&
                lSq.mState != SquareState.SQUARE_OUTGOING)) {
                continue;
            }
            lNeedSpawn = true;

            int lDist = 1;
            int lDistFinal = 0;

            // No row bound here either; the walk ends at the first square that is taken or cannot
            // be filled from the top.
            while (true) {
                Square lQSq = lBoard[lSqF.mY + lDist, lSqF.mX];
                if (!lQSq.CanBeFilledFromTop() ||
                    (lQSq.mState != SquareState.SQUARE_UNASSIGNED && lQSq.mState !=
                    SquareState.SQUARE_OUTGOING)) {
                    break;
                }
                lDistFinal = lDist;
                lDist++;
            }

            Vector2 lSqSize = BoardManager.GetSquareSize();
            float lAccel = (lSqSize.y * 2) / (this.RuneFallTimer * this.RuneFallTimer);
            Square lSqSi = lBoard[lSqF.mY + lDistFinal, lSqF.mX];
            // Every rune in the column shares one offset, from 32 units above the spawner to the
            // deepest free square, so they fall as one stack and all land after lTotalTimer.
            Vector3 lPosDelta = lSqSi.gameObject.transform.localPosition
                - (lSq.gameObject.transform.localPosition + new Vector3(0, 32, 0));
            float lTotalTimer = (float)Math.Sqrt(2d * Mathf.Abs(lPosDelta.y) / lAccel);

            float lAlphaTime = this.RuneSpawningFallTimer / 3f;
            // The spawner's rune finishes fading just as it lands, since lFadeDelay plus
            // lAlphaTime equals lTotalTimer.
            float lFadeDelay = lTotalTimer - lAlphaTime;
            if (lFadeDelay <= 0.001) {
                lFadeDelay = 0;
            }
            bool lIsHolyWaterSpawner = lSq.IsFlagSet(Square.SquareFlag.Lock);

            // Runes are created from the deepest square up. Pre-game spawns pass false for special
            // draws, so they use only the no-percentage runes and get no modifier.
            for (int lI = lDistFinal; lI >= 0; lI--) {
                KeyValuePair<int, uint> lTempIDPair = GetNextRuneID(
                    !pImmediate,
                    lIsHolyWaterSpawner);
                if (!this.mRunesCurSpawnCount.ContainsKey(lTempIDPair.Key)) {
                    this.mRunesCurSpawnCount[lTempIDPair.Key] = 0;
                }
                // Counting each new rune at once lets GetNextRuneID enforce caps within this same
                // pass.
                this.mRunesCurSpawnCount[lTempIDPair.Key] =
                    this.mRunesCurSpawnCount[lTempIDPair.Key] + 1;

                Rune lScript = CreateRune(lTempIDPair.Key, lTempIDPair.Value);

                GameObject go = lScript.gameObject;
                lSqSi = lBoard[lSqF.mY + lI, lSqF.mX];
                Vector3 lSqPos = lSqSi.gameObject.transform.localPosition;

                lScript.mRuneData.mPosTarget = lSqPos;
                lScript.mRuneData.mPosStarting = lSqPos - lPosDelta;

                if (pImmediate) {
                    lScript.mRuneData.mPosStarting = lSqPos;
                    lScript.mRuneData.mState = Rune.State.Normal;
                    lScript.mRuneData.mTimer = 0;
                    lScript.SetPos(lScript.mRuneData.mPosTarget);
                    lScript.Fade(1f, 0.1f, 0f);
                    PlaceRuneAt(lSqF.mY + lI, lSqF.mX, lScript, false, 0);
                } else {
                    lScript.mRuneData.mState = Rune.State.Falling;
                    lScript.mRuneData.mTimer = lTotalTimer + 0.001f;
                    go.transform.localPosition = lScript.mRuneData.mPosStarting;

                    // Runes that land deeper fade in with less delay. This fade-delay division is
                    // only reached when not immediate; with lDistFinal 0 the single rune fades in
                    // with no delay.
                    lScript.Fade(1f, lAlphaTime,
                        lDistFinal > 0 ? lFadeDelay * (lDistFinal - lI) / lDistFinal : 0f);
                    lScript.Move(lScript.mRuneData.mPosTarget, lTotalTimer, 0);
                    PlaceRuneAt(lSqF.mY + lI, lSqF.mX, lScript, true, lTotalTimer);
                }
                this.mRunes.Add(lScript);
            }
        }
        return lNeedSpawn;
    }

    /// <summary>
    /// Puts each queued special rune straight onto its square once that square is
    /// SQUARE_UNASSIGNED, with no fall. The struct is copied out of the list, so a bumped
    /// mTestCount must be written back. Finished indices are removed afterward in reverse so
    /// earlier ones stay valid.
    /// </summary>
    private bool SpawnQueuedRunes() {
        if (this.mSpSpecialRunes.Count == 0) {
            return false;
        }

        this.mRunePlacingIx.Clear();
        this.mRunePlacingIx.AddRange(this.mAllowedNormalRunes);
        var lRemovables = new List<int>();

        for (int lI = 0; lI < this.mSpSpecialRunes.Count; lI++) {
            SpawningInfoSpecialRune lSpInfo = this.mSpSpecialRunes[lI];
            if (lSpInfo.mSpawnOnSquare.mSquare.mState != SquareState.SQUARE_UNASSIGNED) {
                lSpInfo.mTestCount++;
                this.mSpSpecialRunes[lI] = lSpInfo;
                continue;
            }

            // Queued IDs come from mAllowedSpecialRunes, whose keys match the special sprite table
            // CreateRune looks up.
            Rune lScript = CreateRune(lSpInfo.mSpawnRuneID, lSpInfo.mSpawnModifier);
            lScript.mRuneData.mState = Rune.State.Normal;
            lScript.gameObject.transform.localPosition =
                lSpInfo.mSpawnOnSquare.mSquare.gameObject.transform.localPosition;
            lScript.Fade(1f, 0.3f, 0);
            this.mRunes.Add(lScript);

            PlaceRuneAt(
                lSpInfo.mSpawnOnSquare.mY,
                lSpInfo.mSpawnOnSquare.mX,
                lScript,
                false,
                0);
            lRemovables.Add(lI);

            var lRuneArr = new object[1];
            lRuneArr[0] = lScript.gameObject;
            GameEventManagerIc.EnqueueEvent(
                "ShowRuneSpawningHighlight",
                lRuneArr);
        }
        for (int lI = lRemovables.Count - 1; lI >= 0; lI--) {
            this.mSpSpecialRunes.RemoveAt(lRemovables[lI]);
        }
        return true;
    }

    public static int GetRandomNormalRuneID() {
        return _mInstance._GetRandomNormalRuneID();
    }

    /// <summary>
    /// Puzzle-mode shift: finds runs of adjacent columns that hold runes and moves one run a column
    /// toward another when the column between is fully empty. It does nothing while any rune is not
    /// Normal.
    /// </summary>
    private void AutoShiftColumns() {
        foreach (Rune lRune in this.mRunes)
        {
            if (lRune.mRuneData.mState != Rune.State.Normal) {
                return;
            }
        }

        Square[,] lBoard = BoardManager.GetBoardGrid();
        int lGW = this.mRuneGrid.GetLength(0);
        int lGH = this.mRuneGrid.GetLength(1);
        var lSqRow = new List<int>();
        var lSqRows = new List<int[]>();
        // A column counts when it holds a rune on a square that is not SQUARE_UNASSIGNED; a run is
        // recorded only when a column without such a rune comes after it.
        for (int lJ = 0; lJ < lGH; lJ++) {
            int lI = 0;

            for (; lI < lGW; lI++) {
                if (lBoard[lI, lJ].mState == SquareState.SQUARE_UNASSIGNED) {
                    continue;
                }
                Rune lRune = this.mRuneGrid[lI, lJ];
                if (lRune == null) {
                    continue;
                }
                lSqRow.Add(lJ);
                break;
            }
            if (lI == lGW) {
                if (lSqRow.Count > 0) {
                    lSqRows.Add(lSqRow.ToArray());
                }
                lSqRow.Clear();
            }
        }

        if (lSqRows.Count > 1) {
            lSqRows.Sort(Compare);

            string lLog = string.Empty;
            foreach (int[] s in lSqRows) {
                lLog += "[";
                foreach (int i in s) {
                    lLog += i.ToString() + ", ";
                }

                lLog += "]";
            }

            // Runs are sorted shortest first; each run but the last is compared with the next in
            // sorted order. For run 3, 4, 5 with the next run starting at 8, the shift is right
            // and moves column 5 to 6, then 4 to 5, then 3 to 4, so each target column is already
            // vacated.
            for (int lR = 0; lR < lSqRows.Count - 1; lR++) {
                int[] lCols = lSqRows[lR];
                int lDeltaDir = 0;
                int lDeltaCount = 0;
                int lInc = 0;
                if (lSqRows[lR + 1][0] > lCols[0]) {
                    lDeltaDir++;
                    lInc = -1;
                    lDeltaCount = lCols.Length - 1;
                } else {
                    lDeltaDir--;
                    lInc = 1;
                }
                int lJ = lCols[lDeltaCount] + lDeltaDir;
                int lI = 0;
                for (; lI < lGW; lI++) {
                    if (lBoard[lI, lJ].mState != SquareState.SQUARE_UNASSIGNED) {
                        break;
                    }
                }
                // The target column must be SQUARE_UNASSIGNED in every row, or this run is
                // skipped.
                if (lI != lGW) {
                    continue;
                }
                int lCol = lCols[lDeltaCount];
                while (lCol >= lCols[0] &&
                    lCol <= lCols[lCols.Length - 1]) {
                    for (lI = 0; lI < lGW; lI++) {
                        Rune lRune = this.mRuneGrid[lI, lCol];
                        if (lRune == null) {
                            continue;
                        }
                        Square lSq = lBoard[lI, lCol + lDeltaDir];
                        Vector3 lDesPos = lSq.gameObject.transform.localPosition;
                        float lTime = this.RuneFallTimer;
                        lRune.Move(lDesPos, lTime, 0);

                        lRune.mRuneData.mState = Rune.State.Falling;
                        lRune.mRuneData.mTimer = lTime;
                        lRune.mRuneData.mPosTarget = lDesPos;
                        PlaceRuneAt(lI, lCol + lDeltaDir, lRune, true, lTime);
                        BoardManager.RemoveRuneAt(
                            lI,
                            lCol,
                            true,
                            0.05f);
                    }
                    lCol += lInc;
                }
                // At most one run moves per call; later calls every 0.21 s move the rest.
                break;
            }
        }
    }

    /// <summary>
    /// Orders runs by length, shortest first; equal lengths compare as 0 and List.Sort gives them
    /// no fixed order.
    /// </summary>
    int Compare(int[] pArray1, int[] pArray2) {
        if (pArray1.Length > pArray2.Length) {
            return 1;
        } else if (pArray2.Length > pArray1.Length) {
            return -1;
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Replaces a Normal rune without property 64 with a new rune carrying modifier 16, 4 or 8 and
    /// an ID drawn from mRunePlacingIx as it now stands. It tries 50 random cells, then scans row
    /// by row; returns the square used, or mBoardGrid[0,0] when no rune was chosen.
    /// </summary>
    private Square ReplaceRandomStoneWithRandomModifier() {
        uint[] lMods = {
            16,
            4,
            8
        };
        uint lMod = lMods[UnityEngine.Random.Range(0, lMods.Length)];

        int lRandToPickCount = UnityEngine.Random.Range(0, this.mRunePlacingIx.Count);

        Rune lTempRune = CreateRune(
            this.mRunePlacingIx[lRandToPickCount], // random rune
            lMod
        );
        GameObject lGo = lTempRune.gameObject;

        int lH = this.mRuneGrid.GetLength(0);
        int lW = this.mRuneGrid.GetLength(1);

        Rune lRuneX = null;
        int lPosI = -1;
        int lPosJ = -1;

        for (int lC = 0; (lRuneX == null || lRuneX.mRuneData.mState != Rune.State.Normal) &&
             lC < 50;
            lC++) {
            lPosI = UnityEngine.Random.Range(0, lH);
            lPosJ = UnityEngine.Random.Range(0, lW);

            lRuneX = this.mRuneGrid[lPosI, lPosJ];
            if (lRuneX != null &&
                lRuneX.mRuneData.IsSetProperty(64)) {
                lRuneX = null;
            }
        }
        if (lRuneX == null) {
            for (int lI = 0; lI < lH; lI++) {
                for (int lJ = 0; lJ < lW; lJ++) {
                    lRuneX = this.mRuneGrid[lI, lJ];
                    if (lRuneX == null) {
                        continue;
                    }
                    if (lRuneX.mRuneData.IsSetProperty(64)) {
                        lRuneX = null;
                    }
                    if (lRuneX != null && lRuneX.mRuneData.mState == Rune.State.Normal) {
                        lPosI = lI;
                        lPosJ = lJ;
                        break;
                    }
                }
                if (lRuneX != null && lRuneX.mRuneData.mState == Rune.State.Normal) {
                    break;
                }
            }
        }
        // The old rune leaves mRunes here, so CleanupDeadRunes will not despawn it; the new rune
        // is also tracked in mRunesModif for TriggerSpecialModifiers.
        if (lRuneX != null) {
            lRuneX.Disappear(0.25f);
            this.mRunes.Remove(lRuneX);
            BoardManager.RemoveRuneAt(lPosI, lPosJ, false, 0);

            Square[,] lBoard = BoardManager.GetBoardGrid();
            lTempRune.mRuneData.mPosTarget = lBoard[lPosI, lPosJ].transform.localPosition;
            lTempRune.mRuneData.mPosStarting = lBoard[lPosI, lPosJ].transform.localPosition;
            lGo.transform.localPosition = lTempRune.mRuneData.mPosStarting;

            float lTime = this.RuneFallTimer;
            lTempRune.mRuneData.mState = Rune.State.Falling;
            lTempRune.mRuneData.mTimer = lTime;
            lTempRune.Fade(1f, lTime / 4, 0);
            this.mRunes.Add(lTempRune);
            this.mRunesModif.Add(lTempRune);

            PlaceRuneAt(lPosI, lPosJ, lTempRune, false, 0);
            return lBoard[lPosI, lPosJ];
        } else {
            return this.mBoardGrid[0, 0];
        }
    }

    /// <summary>
    /// Takes row then column. Records the coordinates, renames the object "Rune_row_col", turns
    /// size pulsing off on sticky and invisible squares, then lets BoardManager book the square,
    /// with pTimer passed through for runes still on their way.
    /// </summary>
    public static void PlaceRuneAt(
        int pY,
        int pX,
        Rune pRune,
        bool pInComing,
        float pTimer) {
        pRune.mRuneData.mX = pX;
        pRune.mRuneData.mY = pY;
        pRune.gameObject.name = string.Format("Rune_{0}_{1}", pRune.mRuneData.mY,
            pRune.mRuneData.mX);
        Square[,] lBoard = BoardManager.GetBoardGrid();
        Square lSq = lBoard[pY, pX];
        if (lSq.mType == SquareType.STICKY || lSq.mType == SquareType.STICKY_TWICE ||
            lSq.mType == SquareType.INVISIBLE) {
            pRune.mRuneData.mCanPulseSize = false;
        } else {
            pRune.mRuneData.mCanPulseSize = true;
        }
        BoardManager.PlaceRuneAt(pY, pX, pRune, pInComing, pTimer);
    }

    /// <summary>
    /// Returns the live array, which Playing rebuilds each frame and ReInitialize replaces, so a
    /// stored reference can go stale.
    /// </summary>
    public static Rune[,] GetRuneGrid() {
        return _mInstance.mRuneGrid;
    }

    public static List<Rune> GetRunesInPlay() {
        return _mInstance.mRunes;
    }

    /// <summary>
    /// Returns the first Normal rune with the ID in mRunes order, or null.
    /// </summary>
    private Rune _GetRuneOfType(int pRuneId) {
        foreach (Rune lRune in this.mRunes) {
            if (lRune.mRuneData.mRuneID == pRuneId &&
                lRune.mRuneData.mState == Rune.State.Normal) {
                return lRune;
            }
        }
        return null;
    }

    /// <summary>
    /// Calls nest: two disables need two enables before falling and spawning resume.
    /// </summary>
    public static void ToggleAutoRuneFall(bool pEnable) {
        if (pEnable) {
            _mInstance.mCounterDisables -= 1;
        } else {
            _mInstance.mCounterDisables += 1;
        }
    }

    public static Square ReplaceRandomStoneWithModifier() {
        return _mInstance.ReplaceRandomStoneWithRandomModifier();
    }

    public static void TriggerSpecialModifiers() {
        foreach (Rune lRune in _mInstance.mRunesModif) {
            lRune.Disappear(0.3f);
        }
        _mInstance.mRunesModif.Clear();
    }

    /// <summary>
    /// Drops every rune 768 units below where it is now. Delay grows toward the top: with base 0.2,
    /// row 13 takes 0.25 s and row 0 takes 0.9 s, and each rune fades out over 0.1 s once its move
    /// time has passed. Running tweens are cancelled first so the new move starts from the current
    /// position.
    /// </summary>
    public void StartRuneFall(float pBaseTimer) {
        float lTimerEx = 0;
        int lH = this.mRuneGrid.GetLength(0);
        foreach (Rune lRune in this.mRunes) {
            int lI = lRune.mRuneData.mY;
            lRune.mRuneData.mPosTarget = lRune.gameObject.transform.localPosition +
                new Vector3(0, -768, 0);

            lTimerEx = pBaseTimer + (0.05f * (lH - lI));

            LeanTween.cancel(lRune.gameObject);
            lRune.Move(lRune.mRuneData.mPosTarget, lTimerEx, 0);
            lRune.Fade(0, 0.1f, lTimerEx);
        }
    }

    public static State GetState() {
        return _mInstance.mState;
    }

    /// <summary>
    /// A sweep starts only when every rune is Normal, Dead or Disappearing; otherwise it retries
    /// after ShineIntervalPerCol. During a sweep each step shines one anti-diagonal, first those
    /// starting on the top row from column 0 to 18, then those starting on the right column from
    /// row 1 to 13, then waits ShineInterval. Here lW holds the row count and lH the column count.
    /// </summary>
    void UpdateShine(float pDt) {
        this.mShineData.mShineTimer -= pDt;

        if (this.mShineData.mShineTimer > 0) {
            return;
        }

        if (this.mShineData.mShineState == 0) {
            this.mShineData.mShineDo = true;
            foreach (Rune lRune in this.mRunes) {
                if (lRune.mRuneData.mState != Rune.State.Normal &&
                    lRune.mRuneData.mState != Rune.State.Dead &&
                    lRune.mRuneData.mState != Rune.State.Disappearing) {
                    this.mShineData.mShineDo = false;
                    break;
                }
            }
        }

        if (!this.mShineData.mShineDo) {
            this.mShineData.mShineTimer = this.mShineData.ShineIntervalPerCol;
            return;
        }
        this.mShineData.mShineTimer = this.mShineData.ShineIntervalPerCol;
        this.mShineData.mShineIx++;

        if (this.mShineData.mShineState == 0) {
            this.mShineData.mShineState = 1; //This initializes shinning
            this.mShineData.mShineIx = 0;

            GameEventManagerIc.EnqueueEvent("RuneShineBegin", string.Empty);
        }

        int lW = this.mRuneGrid.GetLength(0);
        int lH = this.mRuneGrid.GetLength(1);
        float lSpecDelayRune = 0.025f;

        if (this.mShineData.mShineState == 1) {
            // Sequence for left to right

            if (this.mShineData.mShineIx > lH - 1) {
                this.mShineData.mShineIx = 1;
                this.mShineData.mShineState = 2;
            } else {
                int lI = this.mShineData.mShineIx;

                for (int lJ = 0; lJ < lW; lJ++) {
                    if (lI < 0) {
                        break;
                    }
                    Rune lRune = this.mRuneGrid[lJ, lI];
                    if (lRune != null && lRune.mRuneData.mState == Rune.State.Normal) {
                        lRune.ShineOnce(lSpecDelayRune);
                    }
                    lI--;
                }
            }
        }

        // This check follows the one above in the same call, so the step that switches to state 2
        // also shines the diagonal starting at row 1.
        if (this.mShineData.mShineState == 2) {
            // right to left
            if (this.mShineData.mShineIx > lW - 1) {
                this.mShineData.mShineIx = 0;
                this.mShineData.mShineState = 0;
                this.mShineData.mShineTimer = this.mShineData.ShineInterval;
            } else {
                int lI = this.mShineData.mShineIx;

                for (int lJ = lH - 1; lJ >= 0; lJ--) {
                    if (lI > lW - 1) {
                        break;
                    }
                    Rune lRune = this.mRuneGrid[lI, lJ];
                    if (lRune != null && lRune.mRuneData.mState == Rune.State.Normal) {
                        lRune.ShineOnce(lSpecDelayRune);
                    }
                    lI++;
                }
            }
        }
    }

    public static Rune GetRuneOfType(int pRuneId) {
        Rune lRune = null;
        lRune = _mInstance._GetRuneOfType(pRuneId);
        return lRune;
    }

    /// <summary>
    /// Returns the world position of the first Normal rune with the ID, or (-1, -1, 0) when there
    /// is none.
    /// </summary>
    public static Vector3 GetPosRuneOfType(int pRuneId) {
        Vector3 lRunePos = new Vector3(-1f, -1f, 0);
        Rune lRune = _mInstance._GetRuneOfType(pRuneId);
        if (lRune != null) {
            return lRune.transform.position;
        }
        return lRunePos;
    }

    /// <summary>
    /// Reads the loader directly, so it works before Init; it returns null when the instance,
    /// loader or arrays are missing or the ID is past the end.
    /// </summary>
    public static Sprite[] GetRuneSpriteArray(int pRuneId) {
        if (_mInstance == null || _mInstance.mSpriteLoader == null ||
            _mInstance.mSpriteLoader.mArrays == null ||
            _mInstance.mSpriteLoader.mArrays.Length <= pRuneId) {
            return null;
        }
        return _mInstance.mSpriteLoader.mArrays[pRuneId].mSprites;
    }
}
