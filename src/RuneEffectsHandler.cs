/*
 * Queues timed board effects raised by game events and advances them each frame until they finish.
 * Event handlers turn rune activations, tile triggers, boosters and the end-of-level bonus into
 * RuneEffect records in one shared list, and most of them pause automatic rune falling and
 * auto-matching as they add a record. Update steps every record through the routine chosen by its
 * type. Each routine counts its own timer down. When the timer reaches zero it flips squares,
 * destroys runes or sends events, then either rearms the timer for another step or marks the
 * record finished with state -1. Finished records are dropped at the end of the same frame, and
 * all of them except the end-of-level bonus turn falling and matching back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity calls Start, Update and OnDestroy on this component, so effects only advance, and events
/// only reach it, while it is alive in the scene.
/// </summary>
public class RuneEffectsHandler : MonoBehaviour {
    /// <summary>
    /// Source of RuneEffect.mID. Each accepted event takes one value, including events whose record
    /// is later dropped as None, so IDs are unique but can have gaps. Row and column clears and
    /// spear arrows send this ID in their events, which links each visual to the effect that
    /// spawned it.
    /// </summary>
    private int mEffectIDCounter = 0;
    /// <summary>
    /// Seconds, like the other intervals here, because timers are reduced by Time.deltaTime. The
    /// code shown only uses halves and eighths of this value: as the delay for neighbour flips and
    /// trident strikes, and for the start of a shuffle.
    /// </summary>
    public float GenRuneClearInterval = 0.20f;
    public float RowColRuneClearInterval = 0.15f;
    public float BombInterval = 0.1f;
    public float SpawnRowColDestroyersInterval = 0.2f;
    /// <summary>
    /// Extra wait after a blast before the bomb effect is marked finished. Falling and matching
    /// stay paused until it ends.
    /// </summary>
    public float BombDelayAfterExplosion = 0.25f;

    /// <summary>
    /// Effects in progress. RuneEffect is a struct, so UpdateEffects copies each entry out, changes
    /// the copy and writes it back; changing a copy alone leaves the list untouched.
    /// </summary>
    private List<RuneEffect> mEffects = new List<RuneEffect>();

    /// <summary>
    /// Selects the update routine for a record. None marks a record that no handler branch filled
    /// in, and such records are never added to the list.
    /// </summary>
    public enum EffectType {
        None = 0,
        RowDestroy,
        ColDestroy,
        Bomb,
        BombBig,
        ClearAllOfType,
        SpawnRowColDestroyers,
        FlipObstructors,
        AdjustLife,
        UseTrident,
        UseShuffle,
        StarEssenceGathered,
        SquareEffectExploder,
    }

    /// <summary>
    /// One running effect. Its fields change meaning with the type: for example, mI is the step
    /// count for row and column clears, the ring radius for the big bomb, and the phase for colour
    /// clears and shuffles.
    /// </summary>
    public struct RuneEffect {
        public EffectType mType;
        public int mID;
        public int mStartY;
        public int mStartX;
        /// <summary>
        /// The one-argument constructor sets this to -1. Every handler that keeps a record sets it
        /// to 0 before adding it.
        /// </summary>
        public int mI;
        /// <summary>
        /// Holds a per-type number. It is the rune ID to clear for ClearAllOfType, the last ring
        /// radius for BombBig, +1 or -1 for AdjustLife, and the spawns remaining for
        /// SpawnRowColDestroyers.
        /// </summary>
        public int mIDRunesToRemove;
        public float mTimer;
        public float mTimeInterval;
        /// <summary>
        /// 0 while running, 1 while a bomb waits out its post-blast delay, and -1 once finished.
        /// UpdateEffects removes any record at -1 after all updates of that frame.
        /// </summary>
        public int mState;
        /// <summary>
        /// Per-type payload, which must match what the routine casts it to. It is an int option (0
        /// or 1, or null for both sides) for row and column clears. For ClearAllOfType it is first
        /// a Vector3 start position and later a List&lt;Rune&gt;. It is a List&lt;SquareInfo&gt;
        /// for shuffles and a bool for the end-of-level bonus.
        /// </summary>
        public System.Object mPrivateData;

        /// <summary>
        /// Leaves the type as None and the coordinates at -1. The caller must set the type,
        /// interval, timer and position before adding the record.
        /// </summary>
        public RuneEffect(int pID) {
            mType = EffectType.None;
            mID = pID;
            mStartX = -1;
            mStartY = -1;
            mI = -1;
            mIDRunesToRemove = -1;
            mTimer = 0;
            mTimeInterval = 0;
            mState = 0;
            mPrivateData = null;
        }

        /// <summary>
        /// Arms mTimer with the full interval, so the first step happens one interval after the
        /// record is added rather than on the next frame.
        /// </summary>
        public RuneEffect(int pID, EffectType pType, float pTimeInterval, int pX, int pY, int pIDRunesToRemove = -1) {
            mType = pType;
            mID = pID;
            mStartX = pX;
            mStartY = pY;
            mI = 0;
            mIDRunesToRemove = pIDRunesToRemove;
            mTimer = pTimeInterval;
            mTimeInterval = pTimeInterval;
            mState = 0;
            mPrivateData = null;
        }
    }

    // Start is called before the first frame update
    void Start() {
        AddEventHandlers();
    }

    void OnDestroy() {
        RemoveEventHandlers();
    }

	/// <summary>
	/// Each event registered here has a matching RemoveHandler in RemoveEventHandlers. Adding one
	/// without the other would leave the event manager holding a delegate into a destroyed
	/// component.
	/// </summary>
	private void AddEventHandlers() {
        GameEventManagerIc.AddHandler("ApplyRuneEffect", RuneEffectEventHandler);
        GameEventManagerIc.AddHandler("GameEndFireworks", RuneEffectEventHandler);
        GameEventManagerIc.AddHandler("TridentUsed", RuneEffectEventHandler);
        GameEventManagerIc.AddHandler("ShuffleUsed", RuneEffectEventHandler);
        GameEventManagerIc.AddHandler("ApplyTileEffect", SquareEffectHandler);
        GameEventManagerIc.AddHandler("SquareFlippedClear", SquareEffectHandler);
    }

    private void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("ApplyRuneEffect", RuneEffectEventHandler);
        GameEventManagerIc.RemoveHandler("GameEndFireworks", RuneEffectEventHandler);
        GameEventManagerIc.RemoveHandler("TridentUsed", RuneEffectEventHandler);
        GameEventManagerIc.RemoveHandler("ShuffleUsed", RuneEffectEventHandler);
        GameEventManagerIc.RemoveHandler("ApplyTileEffect", SquareEffectHandler);
        GameEventManagerIc.RemoveHandler("SquareFlippedClear", SquareEffectHandler);
    }

    /// <summary>
    /// For ApplyRuneEffect the branches are tested in order. A rune is therefore treated as rainbow
    /// before bomb, bomb before big bomb, and column destroyer before row destroyer. A rune that
    /// matches none of them can still queue a neighbour flip if it carries BREAK_ADJ.
    /// </summary>
    private void RuneEffectEventHandler(GameEventIc pEvent) {
        if ( pEvent.mEventType == "ApplyRuneEffect" ) {
            HintMatch.HideMatch( 0.1f );

            Rune.RuneData vRuneData = (Rune.RuneData) pEvent.mEventData;
            // Troll and troll king runes return here, before the BREAK_ADJ check, so they queue
            // nothing at all.
            if ( (vRuneData.mFlags & Rune.Flags.TROLL) == Rune.Flags.TROLL ) {
                return;
            }
            if ( (vRuneData.mFlags & Rune.Flags.TROLL_KING) == Rune.Flags.TROLL_KING ) {
                return;
            }

            // The ID is used up even if no branch matches and the record is dropped at the None
            // check.
            RuneEffect vRuneEffect = new RuneEffect(mEffectIDCounter++);
            vRuneEffect.mIDRunesToRemove = 0;
            // A rainbow clears every rune whose ID is the one in mOtherRuneID. Its own mPosTarget
            // becomes the start position of the colour visual.
            if ( vRuneData.mRuneID == Rune.RAINBOW ) {
                vRuneEffect.mType = EffectType.ClearAllOfType;
                vRuneEffect.mI = 0;
                vRuneEffect.mTimeInterval = BombInterval;
                vRuneEffect.mIDRunesToRemove = vRuneData.mOtherRuneID;
                vRuneEffect.mPrivateData = vRuneData.mPosTarget;
                
            } else if ( (vRuneData.mFlags & Rune.Flags.BOMB) == Rune.Flags.BOMB || vRuneData.mRuneID == Rune.PLAIN_BOMB || vRuneData.mRuneID == Rune.TRANSFORMED_BOMB ) { 
                // Any rune with the BOMB flag, and the plain and transformed bomb IDs, gets the
                // 3×3 blast of UpdateClearBomb.
                vRuneEffect.mType = EffectType.Bomb;
                vRuneEffect.mTimeInterval = BombInterval;
                
            } else if ( vRuneData.mRuneID == Rune.BOMB_BIG ) {
                vRuneEffect.mType = EffectType.BombBig;
                vRuneEffect.mTimeInterval = BombInterval;
                // Last ring radius for UpdateClearBombCircle, which grows the blast from radius 0
                // to 3 over four steps.
                vRuneEffect.mIDRunesToRemove = 3;

            } else if ( (vRuneData.mFlags & Rune.Flags.COLUMN_DESTROYER) == Rune.Flags.COLUMN_DESTROYER ) { 
                vRuneEffect.mType = EffectType.ColDestroy;
                vRuneEffect.mTimeInterval = RowColRuneClearInterval;
                
            } else if ( (vRuneData.mFlags & Rune.Flags.ROW_DESTROYER) == Rune.Flags.ROW_DESTROYER ) { 
                vRuneEffect.mType = EffectType.RowDestroy;
                vRuneEffect.mTimeInterval = RowColRuneClearInterval;

            } else if (vRuneData.mRuneID == Rune.ADJUST_MOVES_UP || vRuneData.mRuneID == Rune.ADJUST_MOVES_DOWN) {
                // Adjust runes queue a separate AdjustLife record and leave the main record as
                // None. The method therefore returns at the None check after testing BREAK_ADJ.
                // ModifyLifeCounterS later receives +1 for up and -1 for down.
                RuneEffect v2ndEffect = new RuneEffect(mEffectIDCounter++, EffectType.AdjustLife, BombInterval, 0, 0, -1);
                v2ndEffect.mIDRunesToRemove = 1;
                if (vRuneData.mRuneID == Rune.ADJUST_MOVES_DOWN) {    // DOWN
                    v2ndEffect.mIDRunesToRemove = -1;
                }
                RuneSpawner.ToggleAutoRuneFall(false);
                RuneSwapAndMatch.ToggleAutoMatch(false);
                mEffects.Add(v2ndEffect);
            
            } 

            // Read from mProps, not mFlags, and independent of the branches above. One rune can
            // therefore queue both its own effect and a neighbour flip.
            if ((vRuneData.mProps & Rune.Flags.BREAK_ADJ) == Rune.Flags.BREAK_ADJ) {
                RuneEffect v2ndEffect = new RuneEffect(mEffectIDCounter++, EffectType.FlipObstructors, GenRuneClearInterval / 2f, vRuneData.mX, vRuneData.mY, -1);
                RuneSpawner.ToggleAutoRuneFall(false);
                RuneSwapAndMatch.ToggleAutoMatch(false);
                mEffects.Add(v2ndEffect);
            }


            // Auto fall and match are only paused here if an AdjustLife or BREAK_ADJ record was
            // added above.
            if ( vRuneEffect.mType == EffectType.None ) {
                return;
            }


            // Paused once for each added record; removing the record in UpdateEffects turns them
            // back on.
            RuneSpawner.ToggleAutoRuneFall(false);
            RuneSwapAndMatch.ToggleAutoMatch(false);

            vRuneEffect.mStartX = vRuneData.mX;
            vRuneEffect.mStartY = vRuneData.mY;
            vRuneEffect.mI = 0;
            // Set again because the branch above changed mTimeInterval after the constructor ran.
            // The first step comes one interval after activation.
            vRuneEffect.mTimer = vRuneEffect.mTimeInterval;
            vRuneEffect.mState = 0;

            mEffects.Add(vRuneEffect);
        } else if ( pEvent.mEventType == "GameEndFireworks" ) {
            // <startToEnd, playstats>
            object[] vData = (object[]) pEvent.mEventData;
            // The event data must be an object array holding the start delay and the play stats in
            // that order; other types throw an InvalidCastException here.
            float vStartToEnd = (float) vData[0];
            PlayStatsIc vPlayStats = (PlayStatsIc) vData[1];
            LevelData vLevelData = PlayHandler.GetLevelData();

            RuneEffect vRuneEffect = new RuneEffect(mEffectIDCounter++);
            vRuneEffect.mType = EffectType.SpawnRowColDestroyers;
            vRuneEffect.mTimeInterval = SpawnRowColDestroyersInterval;
            vRuneEffect.mI = 0;  // number of spawned modifiers
            // The first spawn waits for the delay passed in the event instead of one interval.
            vRuneEffect.mTimer = vStartToEnd;
            vRuneEffect.mState = 0;
            // Counts the ToggleAutoMatch(false) calls made by this effect that have not yet been
            // matched by a true call.
            vRuneEffect.mStartX = 0;
            // Read back as a bool in UpdateSpawnRowColDestroyers, so it must be set before the
            // first check.
            vRuneEffect.mPrivateData = false;

            // Number of bonus spawns. For move-limited levels it is mLoseVals[0] minus the moves
            // used (25 and 20 give 5). For timed levels, (mLoseVals[1] - mPlayTimer) is divided by
            // 15 and rounded to the nearest whole number: a difference of 40 gives (40 + 7.5) / 15
            // = 3.17, truncated to 3. Otherwise it is 20. No pause is taken, because removing this
            // record turns nothing back on.
            if ( vLevelData.mLoseCond == GameLoseCondition.MOVES ) {
                vRuneEffect.mIDRunesToRemove = (int)vLevelData.mLoseVals[0] - vPlayStats.mMoves;
            } else if ( vLevelData.mLoseCond == GameLoseCondition.TIMED ) {
                vRuneEffect.mIDRunesToRemove = (int)((vLevelData.mLoseVals[1] - vPlayStats.mPlayTimer + 7.5f) / 15f);
            } else {
                vRuneEffect.mIDRunesToRemove = 20;
            }

            mEffects.Add(vRuneEffect);
        } else if ( pEvent.mEventType == "TridentUsed" ) {
            // The trident strikes the square from the event after half of GenRuneClearInterval.
            SquareInfo vSquareInfo = (SquareInfo) pEvent.mEventData;

            RuneEffect vRuneEffect = new RuneEffect(mEffectIDCounter++, EffectType.UseTrident, GenRuneClearInterval / 2f, vSquareInfo.mX, vSquareInfo.mY, -1);
            RuneSpawner.ToggleAutoRuneFall(false);
            RuneSwapAndMatch.ToggleAutoMatch(false);
            mEffects.Add(vRuneEffect);
        } else if (pEvent.mEventType == "ShuffleUsed") {
            // The shuffle starts after an eighth of GenRuneClearInterval.
            RuneEffect vRuneEffect = new RuneEffect(mEffectIDCounter++, EffectType.UseShuffle, (GenRuneClearInterval / 8f), 0, 0, -1);
            RuneSpawner.ToggleAutoRuneFall(false);
            RuneSwapAndMatch.ToggleAutoMatch(false);
            mEffects.Add(vRuneEffect);
            
        }
    }

    /// <summary>
    /// Handles tile-triggered effects and exploder squares cleared by a flip. UpdateClearRow and
    /// UpdateClearCol read the option values set here: 1 selects increasing X or Y only, and 0
    /// selects decreasing only.
    /// </summary>
    private void SquareEffectHandler(GameEventIc pEvent) {
        if ( pEvent.mEventType == "ApplyTileEffect" ) {

            object[] vData = (object[]) pEvent.mEventData;
            SquareType vType = (SquareType) vData[0];
            Square vSquare = (Square) vData[1];

            // Taken before the type is known, so square types that produce no effect still use up
            // an ID.
            int vEffectId = mEffectIDCounter++;
            RuneEffect vEffect = new RuneEffect(vEffectId);
            vEffect.mIDRunesToRemove = 0;
            vEffect.mI = 0;

            float vDelay = 0f;

            // Star essence records do not pause falling or matching; see the check further down.
            if ( vType == SquareType.STAR_ESSENCE ) {
                vEffect.mType = EffectType.StarEssenceGathered;
                vEffect.mTimeInterval = 0.1f;
            } else if ( vType == SquareType.SPEAR_THROWER_UP || vType == SquareType.SPEAR_THROWER_BOT ) {
                // Spear throwers clear the column one way only: BOT gives option 1 (increasing Y),
                // and UP gives 0 (decreasing Y).
                vEffect.mType = EffectType.ColDestroy;
                vEffect.mTimeInterval = RowColRuneClearInterval;
                vDelay = 0.2f;
                int vPrivateDataInt = 0;
                if ( vType == SquareType.SPEAR_THROWER_BOT ) {
                    vPrivateDataInt = 1;
                }
                vEffect.mPrivateData = vPrivateDataInt;
                //spawn the arrow
                object[] aVisualEffectData = new object[] { vEffect.mID, vSquare.transform.position, vPrivateDataInt, vSquare.gameObject.GetComponent<BoxCollider2D>() };
                // The arrow appears after 0.2 s. The same delay is added to the effect's first
                // timer below, so the first cleared square follows the arrow.
                LeanTween.delayedCall(vDelay, () => {
                    GameEventManagerIc.EnqueueEvent("SpawnRowArrow", aVisualEffectData);                    
                });                
            } else if ( vType == SquareType.SPEAR_THROWER_LEFT || vType == SquareType.SPEAR_THROWER_RIGHT ) {
                // LEFT gives option 0 (decreasing X), and RIGHT gives 1 (increasing X).
                vEffect.mType = EffectType.RowDestroy;
                vEffect.mTimeInterval = RowColRuneClearInterval;
                vDelay = 0.2f;
                int vPrivateDataInt = 0;
                if ( vType == SquareType.SPEAR_THROWER_RIGHT ) {
                    vPrivateDataInt = 1;
                }
                vEffect.mPrivateData = vPrivateDataInt;
                //spawn the arrow
                object[] aVisualEffectData = new object[] { vEffect.mID, vSquare.transform.position, vPrivateDataInt + 2, vSquare.gameObject.GetComponent<BoxCollider2D>() };
                LeanTween.delayedCall(vDelay, () => {
                    GameEventManagerIc.EnqueueEvent("SpawnRowArrow", aVisualEffectData);
                });
            } else if ( vType == SquareType.RUNE_REMOVER ) {
                // Picks one random normal rune ID and clears every rune with it, using the
                // square's position as the start of the visual.
                vEffect.mType = EffectType.ClearAllOfType;
                vEffect.mTimeInterval = BombInterval;
                vEffect.mIDRunesToRemove = RuneSpawner.GetRandomNormalRuneID();
                vEffect.mPrivateData = vSquare.gameObject.transform.position;
            } else if ( vType == SquareType.FIRE_BLOWER_UP || vType == SquareType.FIRE_BLOWER_BOT ) {
                // Fire blowers clear in the same directions as spear throwers, but without an
                // arrow or a delay.
                vEffect.mType = EffectType.ColDestroy;
                vEffect.mTimeInterval = RowColRuneClearInterval;
                vEffect.mPrivateData = 0;
                if ( vType == SquareType.FIRE_BLOWER_BOT ) {
                    vEffect.mPrivateData = 1;
                }
            } else if ( vType == SquareType.FIRE_BLOWER_LEFT || vType == SquareType.FIRE_BLOWER_RIGHT ) {
                vEffect.mType = EffectType.RowDestroy;
                vEffect.mTimeInterval = RowColRuneClearInterval;
                vEffect.mPrivateData = 0;
                if ( vType == SquareType.FIRE_BLOWER_RIGHT ) {
                    vEffect.mPrivateData = 1;
                }
            }

            if ( vEffect.mType == EffectType.None ) {
                return;
            }


            vEffect.mStartX = vSquare.mX;
            vEffect.mStartY = vSquare.mY;
            // vDelay is 0 except for spear throwers, which add 0.2 s.
            vEffect.mTimer = vEffect.mTimeInterval + vDelay;
            vEffect.mState = 0;

            //Do not pause rune spawner
            if ( vEffect.mType != EffectType.StarEssenceGathered ) {
                RuneSpawner.ToggleAutoRuneFall(false);
                RuneSwapAndMatch.ToggleAutoMatch(false);
            }

            

            mEffects.Add(vEffect);

        }else if ( pEvent.mEventType == "SquareFlippedClear" ) {
            // Only EXPLODER squares produce a record. Other square types reach the None check
            // after using up an ID.
            object[] vData = (object[]) pEvent.mEventData;
            SquareType vType = (SquareType) vData[0];
            Square vSquare = (Square) vData[1];

            int vEffectId = mEffectIDCounter++;
            RuneEffect vEffect = new RuneEffect(vEffectId);
            vEffect.mIDRunesToRemove = 0;
            vEffect.mI = 0;

            if ( vType == SquareType.EXPLODER ) {
                vEffect.mType = EffectType.SquareEffectExploder;
                vEffect.mTimeInterval = 0.3f;

                // The explosion visual is queued at once, while the neighbour flips wait 0.3 s.
                GameEventManagerIc.EnqueueEvent( "ShowVfxLavaBombExplosion", new object[] {vSquare.transform.position});
            }

            if ( vEffect.mType == EffectType.None ) {
                return;
            }

            vEffect.mStartX = vSquare.mX;
            vEffect.mStartY = vSquare.mY;
            vEffect.mTimer = vEffect.mTimeInterval;
            vEffect.mState = 0;

            RuneSpawner.ToggleAutoRuneFall(false);
            RuneSwapAndMatch.ToggleAutoMatch(false);

            mEffects.Add(vEffect);
        }
    }

    // Update is called once per frame
    void Update() {
        UpdateEffects(Time.deltaTime);
    }

    /// <summary>
    /// Runs each effect once per frame against the same board grid, then removes finished ones.
    /// Routines can set state -1 partway through the list, but nothing is removed until the second
    /// loop, so indices stay valid during the first.
    /// </summary>
    private void UpdateEffects(float pDt) {
        Square[,] vBoard = BoardManager.GetBoardGrid();

        for ( int i = 0; i < mEffects.Count; i++ ) {
            // Copy taken out of the list. The routine edits it by ref, and the copy is stored back
            // at the end of the iteration.
            RuneEffect vRuneEffect = mEffects[i];

            if ( vRuneEffect.mType == EffectType.ColDestroy ) {
                UpdateClearCol(vBoard, ref vRuneEffect, pDt );
            } else if ( vRuneEffect.mType == EffectType.RowDestroy ) {
                UpdateClearRow(vBoard, ref vRuneEffect, pDt );
            } else if ( vRuneEffect.mType == EffectType.Bomb ) {
                UpdateClearBomb(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.BombBig ) {
                UpdateClearBombCircle(vBoard, ref vRuneEffect, pDt, true);
            } else if ( vRuneEffect.mType == EffectType.ClearAllOfType ) {
                UpdateClearAllOfType(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.FlipObstructors ) {
                UpdateFlipObstructors(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.SpawnRowColDestroyers ) {
                UpdateSpawnRowColDestroyers(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.UseTrident ) {
                UpdateUseTrident(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.UseShuffle ) {
                UpdateUseShuffle(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.AdjustLife ) {
                UpdateLifeEffect(vBoard, ref vRuneEffect, pDt);
            } else if ( vRuneEffect.mType == EffectType.SquareEffectExploder ) {
                UpdateSquareEffectExploder(vBoard, ref vRuneEffect, pDt);
            }

            // Without this write-back, timer and step changes would be lost every frame, because
            // the list holds struct copies.
            mEffects[i] = vRuneEffect;
        }
       
        // Walks backwards so that RemoveAt does not shift indices that are still to be checked.
        for ( int i = mEffects.Count - 1; i >= 0; i-- ) {
            if ( mEffects[i].mState == -1 ) {
                // Each finished record except the end-of-level bonus turns falling and matching
                // back on, even while other records are still in the list. The bonus record
                // balances its own ToggleAutoMatch calls.
                if (mEffects[i].mType != EffectType.SpawnRowColDestroyers) {
                    RuneSpawner.ToggleAutoRuneFall(true);
                    RuneSwapAndMatch.ToggleAutoMatch(true);
                }
                mEffects.RemoveAt(i);
            }
        }

    }

    /// <summary>
    /// Clears a row outward from the start square, one column on each side per interval. The start
    /// column itself is never touched, because mI goes up before the first step.
    /// </summary>
    private void UpdateClearRow(Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        // Null, as set by rune-triggered clears, means both sides; 1 means the right side only and
        // 0 the left side only.
        int pOption = 2;
        if ( pRuneEffect.mPrivateData != null ) {
            pOption = (int) pRuneEffect.mPrivateData;
        }

        bool vRow1 = false;
        if ( pOption == 2 || pOption == 1 ) {
            vRow1 = true;
        }

        bool vRow2 = false;
        if ( pOption == 2 || pOption == 0 ) {
            vRow2 = true;
        }

        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            pRuneEffect.mTimer = pRuneEffect.mTimeInterval;
            // With a start X of 5, the steps reach columns 6 and 4, then 7 and 3, and so on.
            pRuneEffect.mI++;

            // Stays true unless a side flips a rune square on this step. A step where both sides
            // are out of range or disabled therefore ends the effect.
            bool vDoneFlipping = true;

            // Right
            int vG = pRuneEffect.mStartX + pRuneEffect.mI;
            // Column indices above 18 are skipped, so the right side stops at that edge.
            if ( vRow1 && vG < 19 ) {
                Square vSquareToFlip = pBoard[pRuneEffect.mStartY, vG];
                // A square that can hold runes is flipped, and its rune, if Normal and
                // destructible by effects, is marked and removed. The sweep then goes on.
                if (HelpersGame.SquareCanHaveRunes(vSquareToFlip)) {
                    vDoneFlipping = false;
                    //flip
                    BoardManager.FlipSquare( vSquareToFlip );
                    if ( vSquareToFlip.mRune != null && vSquareToFlip.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquareToFlip.mRune ) ) {
                        vSquareToFlip.mRune.SetProps( Rune.Flags.ROW_DESTROYER );
                        vSquareToFlip.mRune.Disappear( 0.3f );                        
                    }
                } else {
                    // A square that cannot hold runes gets a flip effect with direction 1 and sets
                    // the done flag. The left side runs after this, so a rune square there on the
                    // same step clears the flag again.
                    vDoneFlipping = true;
                    HelpersGame.ApplyFlipEffect(vSquareToFlip, 1, true, true);
                }
            }

            // Left
            int vS = pRuneEffect.mStartX - pRuneEffect.mI;
            if ( vRow2 && vS >= 0 ) {
                Square vSquareToFlip = pBoard[pRuneEffect.mStartY, vS];

                if (HelpersGame.SquareCanHaveRunes(vSquareToFlip)) {
                    vDoneFlipping = false;
                    //flip
                    BoardManager.FlipSquare( vSquareToFlip );
                    if ( vSquareToFlip.mRune != null && vSquareToFlip.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquareToFlip.mRune ) ) {
                        vSquareToFlip.mRune.SetProps( Rune.Flags.ROW_DESTROYER );
                        vSquareToFlip.mRune.Disappear( 0.3f );
                    }
                } else {
                    // Runs last, so a square here that cannot hold runes ends the effect even when
                    // the right side flipped a rune square on this step.
                    vDoneFlipping = true;
                    HelpersGame.ApplyFlipEffect(vSquareToFlip, 3, true, true);
                }
            }


            // Tells the visual side to stop the row or column visual that carries this effect's
            // ID.
            if ( vDoneFlipping ) {
                pRuneEffect.mState = -1;
                GameEventManagerIc.EnqueueEvent("StopVisualEffectRowCol", pRuneEffect.mID);
            }

        }
    }

    /// <summary>
    /// Same scheme as UpdateClearRow, along the start column. Option 1 walks increasing Y with flip
    /// direction 2, option 0 walks decreasing Y with direction 0, and 2 or null walks both. Row
    /// indices above 13 are skipped.
    /// </summary>
    private void UpdateClearCol( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        int pOption = 2;
        if ( pRuneEffect.mPrivateData != null ) {
            pOption = (int) pRuneEffect.mPrivateData;
        }

        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            pRuneEffect.mTimer = pRuneEffect.mTimeInterval;
            pRuneEffect.mI++;
            
            bool vA0 = false;
            if ( pOption == 2 || pOption == 1 ) {
                vA0 = true;
            }

            bool vDoneFlipping = true;

            // Up
            int vA1 = pRuneEffect.mStartY + pRuneEffect.mI;
            // mI was raised just above, so the first row reached is startY + 1.
            if ( vA0 && vA1 < 14 ) {
                Square vSquareToFlip = pBoard[vA1, pRuneEffect.mStartX];
                if ( HelpersGame.SquareCanHaveRunes( vSquareToFlip ) ) {
                    vDoneFlipping = false;
                    //flip
                    BoardManager.FlipSquare( vSquareToFlip );
                    if ( vSquareToFlip.mRune != null && vSquareToFlip.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquareToFlip.mRune ) ) {
                        vSquareToFlip.mRune.SetProps( Rune.Flags.ROW_DESTROYER );
                        vSquareToFlip.mRune.Disappear( 0.3f );
                    }
                } else {
                    vDoneFlipping = true;
                    HelpersGame.ApplyFlipEffect(vSquareToFlip, 2, true, true);
                }
            } 

            // Down
            bool vA30 = false;
            if ( pOption == 2 || pOption == 0 ) {
                vA30 = true;
            }

            // Row indices below 0 are skipped, so the downward side stops at that edge.
            int vA31 = pRuneEffect.mStartY - pRuneEffect.mI;
            if ( vA30 && vA31 >= 0 ) {
                Square vSquareToFlip = pBoard[vA31, pRuneEffect.mStartX];
                if ( HelpersGame.SquareCanHaveRunes( vSquareToFlip ) ) {
                    vDoneFlipping = false;

                    //flip
                    BoardManager.FlipSquare( vSquareToFlip );
                    if ( vSquareToFlip.mRune != null && vSquareToFlip.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquareToFlip.mRune ) ) {
                        vSquareToFlip.mRune.SetProps( Rune.Flags.ROW_DESTROYER );
                        vSquareToFlip.mRune.Disappear( 0.3f );
                    }
                } else {
                    vDoneFlipping = true;
                    HelpersGame.ApplyFlipEffect(vSquareToFlip, 0, true, true);
                }
            }



            if ( vDoneFlipping ) {
                pRuneEffect.mState = -1;
                GameEventManagerIc.EnqueueEvent("StopVisualEffectRowCol", pRuneEffect.mID);
            }

        }
    }

    /// <summary>
    /// Two-phase 3×3 blast. The first time the timer runs out, it flips the start square and its
    /// eight neighbours and destroys their eligible runes, then sets state 1 and waits
    /// BombDelayAfterExplosion. The second time, it only marks the effect finished.
    /// </summary>
    private void UpdateClearBomb( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            if ( pRuneEffect.mState == 1 ) {
                //we've already done the neighbors, at this point it is possible to break obstructions
                pRuneEffect.mState = -1;
                return;
            }

            // flip neighbors
            for ( int i = pRuneEffect.mStartY - 1; i <= pRuneEffect.mStartY + 1 && i < 14; i++ ) {
                // Rows below 0 are skipped, and rows above 13 end the loop; columns are clipped
                // the same way at 0 and 18. A bomb on an edge therefore covers fewer squares.
                if ( i < 0 ) {
                    continue;
                }

                for ( int j = pRuneEffect.mStartX - 1; j <= pRuneEffect.mStartX + 1 && j < 19; j++ ) {
                    if ( j < 0 ) {
                        continue;
                    }

                    Square vSquare = pBoard[i, j];

                    if ( HelpersGame.SquareCanHaveRunes( vSquare ) ) {
                        //flip
                        BoardManager.FlipSquare( vSquare );
                        // Only runes in the Normal state are destroyed; runes in any other state
                        // are left alone.
                        if ( vSquare.mRune != null && vSquare.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquare.mRune ) ) {
                            vSquare.mRune.SetProps( Rune.Flags.BOMB_DESTROYER );
                            vSquare.mRune.Disappear( 0.3f );
                        }
                    } else if ( vSquare.mType == SquareType.OBSTRUCTED || vSquare.mType == SquareType.OBSTRUCTED_TWICE || vSquare.mType == SquareType.STAR_ESSENCE_COVERED ) {
                        //still flip it, doesn't hurt
                        BoardManager.FlipSquare( vSquare ); 
                    }

                }
            }

            //lets give it an extra moment just in case there's an animation
            pRuneEffect.mState = 1;
            // State 1 makes the next time-out end the effect instead of blasting again.
            pRuneEffect.mTimer = BombDelayAfterExplosion;
        }
    }

    private void UpdateClearBombBig( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            if ( pRuneEffect.mState == 1 ) {
                //we've already done the neighbors, at this point it is possible to break obstructions
                pRuneEffect.mState = -1;
                return;
            }

            // flip neighbors
            for ( int i = pRuneEffect.mStartY - 3; i <= pRuneEffect.mStartY + 3 && i < 14; i++ ) {
                if ( i < 0 ) {
                    continue;
                }

                for ( int j = pRuneEffect.mStartX - 3; j <= pRuneEffect.mStartX + 3 && j < 19; j++ ) {
                    if ( j < 0 ) {
                        continue;
                    }

                    Square vSquare = pBoard[i, j];

                    if ( HelpersGame.SquareCanHaveRunes( vSquare ) ) {
                        //flip
                        BoardManager.FlipSquare( vSquare );
                        if ( vSquare.mRune != null && vSquare.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquare.mRune ) ) {
                            vSquare.mRune.SetProps( (uint) Rune.Flags.BOMB_DESTROYER );
                            vSquare.mRune.Disappear( 0.3f );
                        }
                    } else if ( vSquare.mType == SquareType.OBSTRUCTED || vSquare.mType == SquareType.OBSTRUCTED_TWICE || vSquare.mType == SquareType.STAR_ESSENCE_COVERED ) {
                        //still flip it, doesn't hurt
                        BoardManager.FlipSquare( vSquare ); 
                    }

                }
            }

            //lets give it an extra moment just in case there's an animation
            pRuneEffect.mState = 1;
            pRuneEffect.mTimer = BombDelayAfterExplosion;
        }
    }

    /// <summary>
    /// Grows a blast one ring per step. Each step casts 24 rays from the start square and acts only
    /// on the square each ray reaches at distance mI, so step 0 hits the centre and step 1 the ring
    /// at radius 1, up to mIDRunesToRemove. When pBlockable is set, a ray stops at blocked,
    /// invincible, disabled, Achilles heel or star essence squares, so squares behind them are
    /// spared.
    /// </summary>
    private void UpdateClearBombCircle( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt, bool pBlockable ) {
        // Squares already handled in this call. At small radii several rays round to the same
        // square, and each square is flipped only once per step.
        Dictionary<Square, int> vTemp = new Dictionary<Square, int>();

        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {
            if ( pRuneEffect.mState == 1 ) {
                //we've already done the neighbors, at this point it is possible to break obstructions
                pRuneEffect.mState = -1;
                return;
            }
            // Every ray starts at the centre, so after the first ray handles mult 0, later rays
            // skip it.
            bool vHit = false;

            for ( int k = 0; k < 24; k++ ) {
                
                // k * π/12 gives 24 directions 15° apart: 0°, 15°, and so on up to 345°.
                float vAngle = k * Mathf.PI / 12f;

                float vDirX = Mathf.Cos( vAngle );
                float vDirY = Mathf.Sin( vAngle );

                // Walks the whole ray up to mI, so the bounds and blocker checks on the way can
                // cut it short, even though only the last point is acted on.
                for ( int mult = 0; mult <= pRuneEffect.mI; mult++ ) {
                    if ( mult == 0 && vHit ) {
                        continue;
                    }
                    vHit = true;
                    float pX = mult * vDirX + pRuneEffect.mStartX;
                    float pY = mult * vDirY + pRuneEffect.mStartY;

                    // Rounds to the nearest cell. With mI 2 and k 2 (30°), the point (2·0.866,
                    // 2·0.5) = (1.73, 1) from the start becomes the offset (2, 1).
                    int pPosY = (int) ( (  Mathf.Round(pY) ) );
                    int pPosX = (int) ( (  Mathf.Round(pX) ) );

                    // Leaving the board ends this ray only; the other rays continue.
                    if ( pPosX < 0 || pPosX > 18 || pPosY < 0 || pPosY > 13 ) {
                        break;
                    }

                    Square vSquare = pBoard[pPosY, pPosX];

                    if ( pBlockable && ( vSquare.mType == SquareType.BLOCKED || vSquare.mType == SquareType.INVINCIBLE || vSquare.mType == SquareType.DISABLED ||
                        vSquare.mType == SquareType.ACHILLES_HEEL_UP || vSquare.mType == SquareType.ACHILLES_HEEL_BOT || vSquare.mType == SquareType.ACHILLES_HEEL_LEFT || vSquare.mType == SquareType.ACHILLES_HEEL_RIGHT || vSquare.mType == SquareType.STAR_ESSENCE ) ) {
                        break;
                    }

                    // Inner points are walked only for the checks above.
                    if (mult != pRuneEffect.mI) {
                        continue;
                    }

                    // A square reached by an earlier ray in this call is skipped.
                    if ( vTemp.ContainsKey( vSquare ) ) {
                        continue;
                    }
                    vTemp.Add(vSquare, 0);

                    if ( HelpersGame.SquareCanHaveRunes( vSquare ) ) {
                        //flip
                        BoardManager.FlipSquare( vSquare );
                        if ( vSquare.mRune != null && vSquare.mRune.mRuneData.mState == Rune.State.Normal && HelpersGame.CanDestroyWithEffects( vSquare.mRune ) ) {
                            vSquare.mRune.SetProps( Rune.Flags.BOMB_DESTROYER );
                            vSquare.mRune.Disappear( 0.3f );
                        }
                    } else {
                        // Other squares get a direction code from the ray. When vDirX >= vDirY,
                        // squares with a smaller X than the start get 3 and the rest get 1.
                        // Otherwise, squares with a greater Y get 2 and the rest get 0.
                        int vFlipDir = 0;
                        if ( vDirX >= vDirY ) {
                            if ( pPosX < pRuneEffect.mStartX ) { // right
                                vFlipDir = 3;
                            } else { // left
                                vFlipDir = 1;
                            }
                        } else {
                            if ( pPosY > pRuneEffect.mStartY ) { // up
                                vFlipDir = 2;
                            } else { // down
                                vFlipDir = 0;
                            }
                        }

                        if ( vSquare.mType == SquareType.OBSTRUCTED || vSquare.mType == SquareType.OBSTRUCTED_TWICE || vSquare.mType == SquareType.STAR_ESSENCE_COVERED || 
                            vSquare.mType == SquareType.ACHILLES_HEEL_UP || vSquare.mType == SquareType.ACHILLES_HEEL_BOT || vSquare.mType == SquareType.ACHILLES_HEEL_LEFT || vSquare.mType == SquareType.ACHILLES_HEEL_RIGHT ) {
                            //still flip it, doesn't hurt
                            BoardManager.FlipSquare( vSquare, vFlipDir ); 

                            if ( pBlockable ) {
                                break;
                            }
                        }
                    }
                }
            }

            // Rearms for the next ring until mI reaches mIDRunesToRemove. With BombBig's 3 and the
            // default BombInterval of 0.1, rings 0 to 3 go off 0.1 s apart, then the delay below
            // runs.
            if ( pRuneEffect.mI < pRuneEffect.mIDRunesToRemove ) {
                pRuneEffect.mI++;
                pRuneEffect.mTimer = pRuneEffect.mTimeInterval;
                return;
            }

            //lets give it an extra moment just in case there's an animation
            pRuneEffect.mState = 1;
            pRuneEffect.mTimer = BombDelayAfterExplosion;
        }
    }
    

    /// <summary>
    /// Two-phase colour clear. Phase one picks the target runes, marks them DISAPPEARING so that
    /// overlapping colour clears skip them, and launches the visual from the stored start position.
    /// After 1.8 s, phase two destroys the targets that are still eligible.
    /// </summary>
    private void UpdateClearAllOfType( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;

        if ( pRuneEffect.mTimer <= 0 ) {

            // we just started
            if ( pRuneEffect.mI == 0 ) {
                // Moving mI to 1 makes the next time-out take the destroy branch.
                pRuneEffect.mI = 1;
                pRuneEffect.mTimer = 1.8f;

                VisualEffectsManagerAk.VisualEffectColorDestroyer vArgs = new VisualEffectsManagerAk.VisualEffectColorDestroyer();
                // The start position must be a Vector3 here. It is replaced by the rune list
                // below, so this cast happens once.
                vArgs.mStartPos = ( Vector3 ) pRuneEffect.mPrivateData;
                vArgs.mRuneId = pRuneEffect.mIDRunesToRemove;
                vArgs.mDelay = 0.4f;

                List<Rune> vRunesList = new List<Rune>();

                List<Rune> vRunesInPlay = RuneSpawner.GetRunesInPlay();
                for ( int i = 0; i < vRunesInPlay.Count; i++ ) {
                    Rune vRune = vRunesInPlay[i];

                    // Skips runes already claimed by another colour clear, runes not in the Normal
                    // state, and runes with other IDs.
                    if ( vRune.mRuneData.IsSetProperty( Rune.Flags.DISAPPEARING ) ) {
                        continue;
                    }
                    if ( vRune.mRuneData.mState != Rune.State.Normal ) {
                        continue;
                    }
                    if ( vRune.mRuneData.mRuneID != pRuneEffect.mIDRunesToRemove ) {
                        continue;
                    }

                    vArgs.mEnds.Add( vRune.transform.position );

                    //register the rune to be removed
                    vRunesList.Add( vRune );

                    vRune.mRuneData.SetProperty( Rune.Flags.DISAPPEARING );
                }

                //a list with runes that need to go
                pRuneEffect.mPrivateData = vRunesList;

                // vArgs carries one end position for each selected rune, in the same order as
                // vRunesList.
                GameEventManagerIc.EnqueueEvent( "SpawnVisualEffect", vArgs );
            } 
            // it's time to destroy 
            else {

                // Both values change here, so this branch runs only once.
                pRuneEffect.mI = 2;
                pRuneEffect.mState = -1;

                List<Rune> vRunesList = (List<Rune>) pRuneEffect.mPrivateData;
                for ( int i = 0; i < vRunesList.Count; i++ ) {
                    Rune vRune = vRunesList[i];
                    // Checked again because a rune can change state or ID during the 1.8 s wait;
                    // such runes are skipped.
                    if ( vRune.mRuneData.mState != Rune.State.Normal || vRune.mRuneData.mRuneID != pRuneEffect.mIDRunesToRemove ) {
                        continue;
                    }

                    vRune.SetProps( Rune.Flags.COLOR_DESTROYER );
                    vRune.Disappear( 0.3f );
                    // Negative coordinates are skipped so that the board is never indexed outside
                    // its bounds.
                    if ( vRune.mRuneData.mY >= 0 && vRune.mRuneData.mX >= 0 ) {
                        BoardManager.FlipSquare( pBoard[vRune.mRuneData.mY, vRune.mRuneData.mX] );
                    }
                }

                // Cleared once all runes have been handled.
                vRunesList.Clear();
            }


        }
    }

    /// <summary>
    /// When the timer runs out, applies a flip effect to the four orthogonal neighbours of the
    /// start square in one step, then finishes. The direction code is 3 for the left neighbour, 1
    /// for the right, 2 for greater Y and 0 for smaller Y.
    /// </summary>
    private void UpdateFlipObstructors( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            int vFlipDir = 0;

            for ( int y = -1; y < 2; y++ ) {
                for ( int x = -1; x < 2; x++ ) {
                
                    // Narrows the 3×3 loop to the four orthogonal offsets, skipping the centre and
                    // the diagonals.
                    if ( (y == -1 && x == 0 ) || ( y == 0 && x == -1 ) || ( y == 0 && x == 1 ) || ( y == 1 && x == 0 ) ) {

                        int vY = y + pRuneEffect.mStartY;
                        int vX = x + pRuneEffect.mStartX;

                        // Neighbours off the board are skipped, so an edge square flips fewer.
                        if ( vY < 0 || vX < 0 || vY > 13 || vX > 18 ) {
                            continue;
                        }

                        vFlipDir = 0;

                        if (x == -1) {
                            vFlipDir = 3;
                        } else if ( x == 1 ) {
                            vFlipDir = 1;
                        } else if ( y == 1 ) {
                            vFlipDir = 2;
                        }

                        Square vSquareToFlip = pBoard[vY, vX];
                        HelpersGame.ApplyFlipEffect(vSquareToFlip, vFlipDir, true, true);
                    }
                }
            }
            pRuneEffect.mState = -1;
        }
    }

    //Used for bonus matches
    private void UpdateLifeEffect( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        // Waits one BombInterval, applies the stored +1 or -1 to the life counter, then finishes.
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {
            PlayHandler.ModifyLifeCounterS( pRuneEffect.mIDRunesToRemove );
            pRuneEffect.mState = -1;
        }
    }

    //FOR END OF LEVEL
    private void UpdateSpawnRowColDestroyers( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        // End-of-level bonus. Each tick spends one count from mIDRunesToRemove and turns a random
        // stone into a modifier. After every fifth tick, and when the count reaches zero or below,
        // it triggers the special modifiers. With 5 spawns, ticks 1 to 5 spawn with 4, 3, 2, 1 and
        // 0 left, tick 5 also triggers modifiers, and tick 6 drops the count to -1 and ends.
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            pRuneEffect.mI++;   // number of spawned modifiers
            pRuneEffect.mIDRunesToRemove--;    // num of starmodifiers

            // On finishing, it announces the end and undoes every auto-match pause still counted
            // in mStartX, so matching is not left off.
            if ( pRuneEffect.mIDRunesToRemove < 0 ) {
                GameEventManagerIc.EnqueueEvent("GameEndFireworksEnded", 1); // Ends State

                pRuneEffect.mState = -1;
                while ( pRuneEffect.mStartX > 0) {
                    RuneSwapAndMatch.ToggleAutoMatch( true );
                    pRuneEffect.mStartX--;
                }
            } else {
                //row or col destroyer only, TROLL and ROW TROLLS are not allowed to spawn

                Square vSquare = RuneSpawner.ReplaceRandomStoneWithModifier();

                // Only an occupied square counts. It pauses auto-matching, adds one to the pause
                // count in mStartX, and sends the remaining count with the spawn event.
                if ( vSquare.mState == SquareState.SQUARE_OCCUPIED ) {
                    pRuneEffect.mStartX++;

                    RuneSwapAndMatch.ToggleAutoMatch( false );
                    GameEventManagerIc.EnqueueEvent("GameEndFireworksSpawned", pRuneEffect.mIDRunesToRemove); // Animate Bar
                }     

                //Counter is needed for star achievement
                PlayStatsManagerIc.IncrementStarActions();

                // Wait before the next tick; the check below can lengthen it.
                pRuneEffect.mTimer = pRuneEffect.mTimeInterval;
            }

            //check match
            if ( pRuneEffect.mI % 5 == 0 || pRuneEffect.mIDRunesToRemove <= 0 ) {
                bool vDoneCheck = (bool) pRuneEffect.mPrivateData;
                pRuneEffect.mPrivateData = true;
                // Sets a longer wait of five intervals before the next tick: 1 s with the default
                // of 0.2.
                pRuneEffect.mTimer = 5f * pRuneEffect.mTimeInterval;
                RuneSpawner.TriggerSpecialModifiers();

                // Each check releases one counted auto-match pause.
                if ( pRuneEffect.mStartX > 0 ) {
                    RuneSwapAndMatch.ToggleAutoMatch( true );
                    pRuneEffect.mStartX--;
                }
            }
        }

    }

    /// <summary>
    /// When the timer runs out, flips the target square unless it is BLOCKED or NONE, destroys its
    /// rune whatever the rune's state, calls the lightning strike, and finishes.
    /// </summary>
    private void UpdateUseTrident( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            int vY = pRuneEffect.mStartY;
            int vX = pRuneEffect.mStartX;
            if ( vY < 0 || vX < 0 || vY > 13 || vX > 18 ) {
                return;
            }

            Square vSquare = pBoard[vY, vX];

            // BLOCKED and NONE squares are not flipped, but a rune on them is still destroyed
            // below.
            if ( vSquare.mType != SquareType.BLOCKED && vSquare.mType != SquareType.NONE ) {
                BoardManager.FlipSquare(vSquare);
            }
            if ( vSquare.mRune != null ) {
                vSquare.mRune.SetProps( Rune.Flags.BOMB_DESTROYER );
                vSquare.mRune.Disappear( 0.3f );
            }   

            // A square whose rune is gone by now is struck at its own place.
            GameEventManagerIc.EnqueueEvent("CallLightning", vSquare.mRune != null ? vSquare.mRune.mRuneData.mPosTarget : vSquare.transform.position);

            pRuneEffect.mState = -1;
        }
    }

    /// <summary>
    /// Three steps separated by timers. Step 0 gathers the eligible runes along arcs to one fixed
    /// local point. Step 1 deals them back out to the same set of squares in random order. Step 2
    /// finishes.
    /// </summary>
    private void UpdateUseShuffle(Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt) {
        pRuneEffect.mTimer -= pDt;

        if ( pRuneEffect.mTimer <= 0 ) { // timer is needed between steps

            if ( pRuneEffect.mI == 0 ) { // step 0

                // vTimer grows to the longest move time below, but never drops under this value.
                float vTimer = 0.6f; // defines when the next step can start

                pRuneEffect.mI = pRuneEffect.mI + 1;
                pRuneEffect.mTimer = vTimer;

                Vector3 vArcPoint = new Vector3( -20f, 64f, 0f);
                Vector2 vArcPoint2D = new Vector2( vArcPoint.x, vArcPoint.y);
                                
                List<SquareInfo> vRunesToShuffle = new List<SquareInfo>();

                Square[,] vGrid = BoardManager.GetBoardGrid();
                int vRowNum = vGrid.GetLength(0);
                int vColNum = vGrid.GetLength(1);

                for ( int vRow = 0; vRow < vRowNum; vRow++ ) {
                    for ( int vCol = 0; vCol < vColNum; vCol++ ) {
                        Square vSquare = vGrid[vRow, vCol];
                        // Only squares that can hold runes and currently have one are considered.
                        // Runes not in the Normal state stay where they are and keep their
                        // squares.
                        if ( !HelpersGame.SquareCanHaveRunes( vSquare ) || vSquare.mRune == null ) {
                            continue;
                        }

                        Rune vRune = vSquare.mRune;
                        if (vRune.mRuneData.mState == Rune.State.Normal) {
                            vRunesToShuffle.Add(new SquareInfo(vSquare, vRow, vCol));

                            Vector3 vStartPos = vRune.gameObject.transform.localPosition;
                            float vArcRadius = ( vStartPos - vArcPoint ).magnitude;

                            Vector3[] vArcPath = MathHelper.GetPointsOnArc( new Vector2( vStartPos.x, vStartPos.y ), vArcPoint2D, vArcRadius, 10, 0, 0f);
                            // mTimer was just set to 0.6, so the move time grows with distance: a
                            // radius of 383 takes 0.6 s, and 191.5 takes 0.3 s.
                            float vAnimDur = pRuneEffect.mTimer * ( vArcRadius / 383f );
                            vRune.MoveOnPath(vArcPath, vAnimDur, 0.0f);
                            vRune.mRuneData.mState = Rune.State.AnimatingMove;

                            if ( vTimer < vAnimDur ) {
                                vTimer = vAnimDur;
                            }
                        }

                    }
                }

                // Step 1 starts 0.6 s after the slowest rune arrives.
                pRuneEffect.mTimer = vTimer + 0.6f;
                // The stored squares still reference their runes, and step 1 reads the runes back
                // from them.
                pRuneEffect.mPrivateData = vRunesToShuffle;
                GameEventManagerIc.EnqueueEvent("ShuffleEffects", new Vector2(0,0)); // Sound

            } else if ( pRuneEffect.mI == 1 ) { // step 1


                float vTimer = 0.6f; // defines when the next step can start

                pRuneEffect.mI = pRuneEffect.mI + 1;
                pRuneEffect.mTimer = vTimer;

                List<SquareInfo> vRunesToShuffle = (List<SquareInfo>) pRuneEffect.mPrivateData;
                List<SquareInfo> vSquaresToFill = new List<SquareInfo>();

                // Pool of destination squares. Each draw removes one, so every gathered square
                // receives exactly one rune.
                vSquaresToFill.AddRange( vRunesToShuffle );
                List<Rune> vRunesList = new List<Rune>();
                // Runes are read from their squares before any PlaceRuneAt call, so reassignments
                // during the loop cannot change which rune each index moves.
                for ( int i = 0; i < vRunesToShuffle.Count; i++ ) {
                    vRunesList.Add( vRunesToShuffle[i].mSquare.mRune );
                }

                for ( int i = 0; i < vRunesToShuffle.Count; i++ ) {

                    SquareInfo vStartSquareInfo = vRunesToShuffle[i];
                    
                    // The upper bound is excluded, and the pool shrinks by one per pass while
                    // matching the rune list in length, so the index is always valid.
                    int vRandIndex = UnityEngine.Random.Range( 0, vSquaresToFill.Count );
                    SquareInfo vEndSquareInfo = vSquaresToFill[vRandIndex];
                    Rune vRune = vRunesList[i];

                    Vector3 vRuneStartPos = vRune.gameObject.transform.localPosition;
                    Vector3 vRuneEndPos = vEndSquareInfo.mSquare.gameObject.transform.localPosition;
                    float vArcRadius = ( vRuneStartPos - vRuneEndPos ).magnitude;

                    Vector3[] vArcPath = MathHelper.GetPointsOnArc(new Vector2(vRuneStartPos.x, vRuneStartPos.y), new Vector2(vRuneEndPos.x, vRuneEndPos.y), vArcRadius, 10, 0, vRuneStartPos.z);
                    float vAnimDur = pRuneEffect.mTimer * ( vArcRadius / 383f );
                    vRune.mRuneData.mPosTarget = vRuneEndPos;
                    vRune.MoveOnPath( vArcPath, vAnimDur, 0.0f );
                    vRune.mRuneData.mState = Rune.State.AnimatingMove;

                    // A rune drawn for its own square only animates; it needs no placement.
                    if ( vStartSquareInfo.mSquare != vEndSquareInfo.mSquare ) {
                        RuneSpawner.PlaceRuneAt( vEndSquareInfo.mY, vEndSquareInfo.mX, vRune, true, vAnimDur );
                    }
                    
                    vSquaresToFill.RemoveAt( vRandIndex );

                    if ( vTimer < vAnimDur ) {
                        vTimer = vAnimDur;
                    }

                }

                // Step 2 waits until the slowest move ends, plus 0.1 s.
                pRuneEffect.mTimer = vTimer + 0.1f; // timer is needed between steps

            } else if ( pRuneEffect.mI == 2 ) { // step 2
                // Raising mI past 2 keeps any further time-out from matching a step.
                pRuneEffect.mI++;
                pRuneEffect.mState = -1;
            }
        }
    }

    /// <summary>
    /// Same four-neighbour flip and direction codes as UpdateFlipObstructors, but it waits the 0.3
    /// s set for exploders and passes an extra true argument to ApplyFlipEffect.
    /// </summary>
    private void UpdateSquareEffectExploder( Square[,] pBoard, ref RuneEffect pRuneEffect, float pDt ) {
        pRuneEffect.mTimer -= pDt;
        if ( pRuneEffect.mTimer <= 0 ) {

            int vFlipDir = 0;

            for ( int y = -1; y < 2; y++ ) {
                for ( int x = -1; x < 2; x++ ) {
                
                    if ( (y == -1 && x == 0 ) || ( y == 0 && x == -1 ) || ( y == 0 && x == 1 ) || ( y == 1 && x == 0 ) ) {

                        int vY = y + pRuneEffect.mStartY;
                        int vX = x + pRuneEffect.mStartX;

                        if ( vY < 0 || vX < 0 || vY > 13 || vX > 18 ) {
                            continue;
                        }
                        vFlipDir = 0;

                        if (x == -1) {
                            vFlipDir = 3;
                        } else if ( x == 1 ) {
                            vFlipDir = 1;
                        } else if ( y == 1 ) {
                            vFlipDir = 2;
                        }

                        Square vSquareToFlip = pBoard[vY, vX];
                        HelpersGame.ApplyFlipEffect(vSquareToFlip, vFlipDir, true, true, true);
                    }
                }
            }
            pRuneEffect.mState = -1;
        }
    }

}
