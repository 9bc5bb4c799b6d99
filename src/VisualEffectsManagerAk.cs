/*
 * Turns game events into pooled visual effects, screen shakes and pop-up text. Start caches the
 * main camera and registers one handler, GenEventHandler, for sixteen event names, and OnDestroy
 * removes the same names and destroys any cached materials. GenEventHandler branches on the event
 * type string, casts the event payload to the shape that branch expects, and spawns prefabs
 * through LeanPool under this object's transform. Several branches switch off automatic rune
 * falling and matching, then switch both back on with a delayed LeanTween call. Most pop-up text
 * is deferred: a branch sets an index, a position and a wait time, and Update spawns the text once
 * the wait has run out.
 */
using System.Collections.Generic;
using UnityEngine;
using Lean.Pool;

public class VisualEffectsManagerAk : MonoBehaviour
{
    /// <summary>
    /// Effect prefabs assigned in the Inspector. The event branches spawn these through LeanPool
    /// and parent them under this transform unless a branch reparents them.
    /// </summary>
    public GameObject PrefabRuneMatched;  
    public GameObject PrefabRuneExplodes;  
    public GameObject PrefabRowColumnDestroyer;
    public GameObject PrefabColorDestroyer;  

    public GameObject PrefabSquareToss;  
    public GameObject PrefabMatchMadeRes;  
    public GameObject PrefabMatchMadeLife;  
    public GameObject PrefabStarEssence;
    public GameObject PrefabCollisonEffect;
    public GameObject PrefabRuneExplodesBIG;
    public GameObject PrefabLavaSquareExplodes;
    public GameObject PrefabStarEssenceCoverRemoved;
    public GameObject PrefabSparksRecoil;
    public GameObject PrefabRunelockFiller;
    public GameObject PrefabSpecialRuneSpawn;
    public GameObject PrefabRunelockUnlocked;
    public Material MatCircularRune;
    public Material MatSmoke;
    public Material MatRandomRune;

    /// <summary>
    /// mLightning and mShuffleEffects are spawned by the CallLightning and ShuffleEffects branches.
    /// mMovesText is the move counter that the +1/-1 effect is parented to while it flies.
    /// </summary>
    public GameObject mLightning;
    public GameObject mShuffleEffects;
    public GameObject mBoard;
    public GameObject mMovesText;
    /// <summary>
    /// World position of this UI element's pivot is the target a star essence flies to when a
    /// STAR_ESSENCE square flips.
    /// </summary>
    public RectTransform mStarEssenceRemaining;
    /// <summary>
    /// Indexed directly by the pop-up index in SetPopUpTxt. Index 4 needs five entries, and a
    /// shorter list throws when that index is requested.
    /// </summary>
    public List<GameObject> mPopTxtList =  new List<GameObject>();
    public List<Sprite> mSpriteRes = new List<Sprite>();
    /// <summary>
    /// Every object in this list is passed to Destroy on each frame in which mFXTimer is zero or
    /// below.
    /// </summary>
    List<GameObject> mPopUpText = new List<GameObject>();

    /// <summary>
    /// Materials keyed by int. OnDestroy calls DestroyAll on every entry.
    /// </summary>
    private Dictionary<int,RuneDestroyMat> mMatsRuneDestroyed = new Dictionary<int, RuneDestroyMat>();
    /// <summary>
    /// Cache of one sampled colour per rune ID, filled lazily by GetRuneColor so each sprite is
    /// read only once.
    /// </summary>
    private Dictionary<int, Color> mColsRuneDestroyed = new Dictionary<int, Color>();
    private float mFXTimer = 0f;
    /// <summary>
    /// Seconds left before the pending pop-up is shown. It only counts down while mAnimateText is
    /// true.
    /// </summary>
    private float mWaitTimer = 0f;
    /// <summary>
    /// Selects both the mPopTxtList entry and the layout case in SetPopUpTxt.
    /// </summary>
    private int mPopUpIndex = 0;
    /// <summary>
    /// True while a pop-up is pending. UpdateVisualEffects clears it at the moment it spawns the
    /// text.
    /// </summary>
    private bool mAnimateText = false;
    /// <summary>
    /// Set on the first GetBoardCentrePos call that takes the board path, after which
    /// mBoardCentrePos is reused and never re-read.
    /// </summary>
    private bool mGotBoardCentre = false;

    /// <summary>
    /// Position of the next pop-up. Only x and y are used, because SetPopUpTxt forces z to 0.
    /// </summary>
    private Vector2 mAnimateTextPos = Vector2.zero;
    private Vector3 mBoardCentrePos = Vector3.zero;
    private Camera mCamera = null;  

	// Use this for initialization
	void Start ()
    {
        // Camera.main can be null at this point. GetCamera looks it up again on demand.
        mCamera = Camera.main;
        // Each name added here has a matching RemoveHandler call in OnDestroy. Keep the two lists
        // in step when an event is added or dropped.
        AddEventHandlers();
	}
	
	// Update is called once per frame
	void Update ()
    {
        UpdateVisualEffects(Time.deltaTime);	
	}

    void OnDestroy()
    {
        // Handlers are removed before the materials are destroyed, so no event can reach this
        // object while it is being torn down.
        RemoveEventHandlers();
        if (mMatsRuneDestroyed != null )
        {
            // clean up materials
            foreach ( KeyValuePair<int,RuneDestroyMat> entry in mMatsRuneDestroyed )
            {
                // Each entry owns three materials, and DestroyAll destroys all of them.
                entry.Value.DestroyAll();
            }
        }
    }

    private void AddEventHandlers()
    {
        // Every name routes to the same GenEventHandler, which compares mEventType against string
        // literals. A name registered here without a matching branch there is received and does
        // nothing.
        GameEventManagerIc.AddHandler("RuneRemoved", GenEventHandler);
        GameEventManagerIc.AddHandler("SpawnVisualEffect", GenEventHandler);
        GameEventManagerIc.AddHandler("RuneAnimInFinished", GenEventHandler);
        GameEventManagerIc.AddHandler("CallLightning", GenEventHandler);
        GameEventManagerIc.AddHandler("ShuffleEffects", GenEventHandler);
        GameEventManagerIc.AddHandler("SquareFlipped", GenEventHandler);
        GameEventManagerIc.AddHandler("MatchMadeAuto", GenEventHandler);
        GameEventManagerIc.AddHandler("GameEndFireworksSpawned", GenEventHandler);
        GameEventManagerIc.AddHandler("PopUpText", GenEventHandler);
        GameEventManagerIc.AddHandler("SpawnRowArrow", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowVfxSparks", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowVfxBombExplosion", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowVfxLavaBombExplosion", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowRecoilSparks", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowRuneSpawningHighlight", GenEventHandler);
        GameEventManagerIc.AddHandler("ShowRuneLockUnlocking", GenEventHandler);
    }

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("RuneRemoved", GenEventHandler);
        GameEventManagerIc.RemoveHandler("SpawnVisualEffect", GenEventHandler);
        GameEventManagerIc.RemoveHandler("RuneAnimInFinished", GenEventHandler);
        GameEventManagerIc.RemoveHandler("CallLightning", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShuffleEffects", GenEventHandler);
        GameEventManagerIc.RemoveHandler("SquareFlipped", GenEventHandler);
        GameEventManagerIc.RemoveHandler("MatchMadeAuto", GenEventHandler);
        GameEventManagerIc.RemoveHandler("GameEndFireworksSpawned", GenEventHandler);
        GameEventManagerIc.RemoveHandler("PopUpText", GenEventHandler);
        GameEventManagerIc.RemoveHandler("SpawnRowArrow", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowVfxSparks", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowVfxBombExplosion", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowVfxLavaBombExplosion", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowRecoilSparks", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowRuneSpawningHighlight", GenEventHandler);
        GameEventManagerIc.RemoveHandler("ShowRuneLockUnlocking", GenEventHandler);
    }

    /// <summary>
    /// Returns the cached camera and looks up Camera.main again only while the cache is null. This
    /// covers a camera that did not exist yet at Start or that was destroyed later.
    /// </summary>
    private Camera GetCamera()
    {
        if ( mCamera == null )
        {
            mCamera = Camera.main;
        }
        return mCamera;
    }

    /// <summary>
    /// Dispatches on mEventType. Each branch casts mEventData to its own payload shape, so a sender
    /// that passes a different type causes an InvalidCastException inside that branch. Only one
    /// branch runs per event.
    /// </summary>
    private void GenEventHandler(GameEventIc pEvent)
    {
        // Shows pop-up 0 immediately at the board centre. Unlike the other pop-ups, it bypasses
        // the wait timer.
        if ( pEvent.mEventType == "RuneAnimInFinished" )
        {
            mAnimateTextPos = GetBoardCentrePos();
            Debug.LogFormat("mAnimateTextPos: {0}", mAnimateTextPos);
            SetPopUpTxt(0);
        }else if ( pEvent.mEventType == "RuneRemoved" )
        {
            // The payload is a Rune.RuneData. A negative rune ID ends handling before any colour
            // lookup or effect.
            Rune.RuneData data = (Rune.RuneData)pEvent.mEventData;
            if (data.mRuneID < 0)
            {
                return;
            }

            GameObject tRuneHit = null;
            // The sampled sprite colour is split into hue, saturation and value. The explosion
            // branch below keeps this hue and saturation but replaces the value.
            Color tRuneColorOriginal = GetRuneColor(data.mRuneID);
            float tH = 0f;
            float tS = 0f;
            float tV = 0f;
            Color.RGBToHSV(tRuneColorOriginal, out tH, out tS, out tV);
            tV = 0.4f;
            if ( tRuneColorOriginal.b > tRuneColorOriginal.g * 1.2f )
            {
                tV *= 1.4f;
            }

            // runes in charges or gameover should not trigger vfx
            if ( (data.mFlags & (uint)RuneStates.RUNE_STATES.RUNE_GAMEOVER ) == (uint)RuneStates.RUNE_STATES.RUNE_GAMEOVER 
                || (data.mFlags & (uint)RuneStates.RUNE_STATES.RUNE_INCHARGE ) == (uint)RuneStates.RUNE_STATES.RUNE_INCHARGE )
            {
                return;
            }

            // Check for the locked unlocked rune
            if ( PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay )
            {
                // The range LOCK0_NORMAL..LOCK11_NORMAL is inclusive. GetPosOfSquareType must find
                // a LOCK_RUNE_NORMAL square for this rune ID, otherwise nothing is spawned.
                if ( data.mRuneID >= (int)RuneStates.RUNE_STATES.LOCK0_NORMAL && data.mRuneID <= (int)RuneStates.RUNE_STATES.LOCK11_NORMAL )
                {
                    // we are assuming that there is one locked rune type at a time
                    Vector3 targetPos;
                    if (BoardManager.GetPosOfSquareType(SquareType.LOCK_RUNE_NORMAL, data.mRuneID, out targetPos))
                    {
                        // The filler plays the rune's sprite animation from its first frame, fades
                        // in over 0.2 s and moves toward the lock square. RuneLockID tells the
                        // effect which lock it belongs to.
                        GameObject prefab = LeanPool.Spawn(PrefabRunelockFiller, data.mPosTarget, Quaternion.identity, this.transform);
                        SpriteAnimSimpleIc anim = prefab.GetComponent<SpriteAnimSimpleIc>();
                        anim.mSprArray = RuneSpawner.GetRuneSpriteArray(data.mRuneID);
                        prefab.GetComponent<SpriteRenderer>().sprite = anim.mSprArray[0];
                        EffectUnlockRune unlock = prefab.GetComponent<EffectUnlockRune>();
                        unlock.RuneLockID = data.mRuneID;
                        unlock.Fade(true, 0.2f, 0f);
                        float delay = UnityEngine.Random.Range(0f, 0.1f) + 0.4f;
                        unlock.BeginMovementS(targetPos, 578f, 0.1f);

                        // Auto fall and auto match are both switched off here and switched on
                        // again 0.25 s later. The delayed call sets them to true unconditionally,
                        // so when pauses from several branches overlap, the earliest call to fire
                        // ends all of them.
                        RuneSpawner.ToggleAutoRuneFall(false);
                        RuneSwapAndMatch.ToggleAutoMatch(false);
                        LeanTween.delayedCall(0.25f, () => {
                            RuneSpawner.ToggleAutoRuneFall(true);
                            RuneSwapAndMatch.ToggleAutoMatch(true);
                        });
                    }
                }
                else if ( data.mRuneID == 7 || data.mRuneID == 8 )
                {
                    GameObject prefabEnd = LeanPool.Spawn(PrefabMatchMadeLife, Vector3.zero, Quaternion.identity, this.transform);
                    // The rune's world position is converted to screen pixels, and after
                    // reparenting, those pixels are written as the effect's position.
                    Vector2 b = RectTransformUtility.WorldToScreenPoint(GetCamera(), data.mPosTarget);
                    prefabEnd.transform.SetParent(mMovesText.transform, true);  // Temporarily make child of movecounter so that 3rd fxs will follow movecounter
                    prefabEnd.transform.position = new Vector3(b.x, b.y, 0f);
                    EffectMatchMadeLife effectLife = prefabEnd.GetComponent<EffectMatchMadeLife>();
                    effectLife.LifeCycle(0.3f, 0.7f, 0.5f);
                    if (data.mRuneID == 8)
                    {
                        effectLife.SetText("-1");
                    }
                    else
                    {
                        effectLife.SetText("+1");
                    }

                    // animate the movecounter
                    RectTransform rectMoveCounter = mMovesText.GetComponent<RectTransform>();
                    // The target keeps the move counter's anchored x and uses y 0. The move starts
                    // after a 0.3 s delay, matching the first LifeCycle argument, and lasts 1.2 s
                    // with ease-out.
                    Vector3 targetPos = new Vector3(rectMoveCounter.anchoredPosition.x, 0f, 0f);
                    LeanTween.move(prefabEnd.GetComponent<RectTransform>(), targetPos, 1.2f).setEase(LeanTweenType.easeOutQuad).setDelay(0.3f);
                }
            }
            
            // This check sits outside the GamePlay block. Because the explosion, column and row
            // checks are chained after it with else-if, rune ID 6 never reaches them, whatever its
            // flags.
            if (data.mRuneID == 6)
            {
                // holywater had a drop from the combo
                if ( (data.mProps & (uint)Rune.RuneFlags.IS_INLOCK_QUEUE) == (uint)Rune.RuneFlags.IS_INLOCK_QUEUE )
                {

                    Vector3 targetPos;
                    // When no LOCK_HOLY_WATER square exists, the rune sprite is tossed upward and
                    // faded out in place. Otherwise it flies into the lock square the same way the
                    // normal lock filler above does, with a 0.1 s fade and a 0.25 s pause.
                    if (!BoardManager.GetPosOfSquareType(SquareType.LOCK_HOLY_WATER, out targetPos))
                    {
                        GameObject prefabEnd = LeanPool.Spawn(PrefabSquareToss, data.mPosTarget, Quaternion.identity, this.transform);
                        prefabEnd.transform.position = data.mPosTarget;
                        EffectSquareToss effectSq = prefabEnd.GetComponent<EffectSquareToss>();
                        Sprite[] sprites = RuneSpawner.GetRuneSpriteArray(data.mRuneID);
                        effectSq.SetSprite(sprites[0], null, false);
                        effectSq.SetSpeeds(new Vector3(0f, 100f, 0f), new Vector3(0f, 200f, 0f), new Vector3(0f, 600f, 0f));
                        effectSq.Fade(true, 0.05f);
                    }
                    else
                    {
                        GameObject prefabEnd = LeanPool.Spawn(PrefabRunelockFiller, data.mPosTarget, Quaternion.identity, this.transform);
                        EffectUnlockRune unlock = prefabEnd.GetComponent<EffectUnlockRune>();
                        unlock.RuneLockID = data.mRuneID;
                        unlock.Fade(true, 0.1f, 0f);
                        SpriteAnimSimpleIc anim = prefabEnd.GetComponent<SpriteAnimSimpleIc>();
                        anim.mSprArray = RuneSpawner.GetRuneSpriteArray(data.mRuneID);
                        prefabEnd.GetComponent<SpriteRenderer>().sprite = anim.mSprArray[0];
                        float delay = UnityEngine.Random.Range(0f, 0.1f) + 0.4f;
                        unlock.BeginMovementS(targetPos, 578f, 0.1f);

                        RuneSpawner.ToggleAutoRuneFall(false);
                        RuneSwapAndMatch.ToggleAutoMatch(false);
                        LeanTween.delayedCall(0.25f, () => {
                            RuneSpawner.ToggleAutoRuneFall(true);
                            RuneSwapAndMatch.ToggleAutoMatch(true);
                        });
                    }
                    // The sound plays in both cases, but only when the IS_INLOCK_QUEUE prop is
                    // set.
                    AudioManager.PlaySfx("sfx_combine_anystone");
                }
            }
            else if (((data.mFlags & (uint)RuneStates.RUNE_STATES.RUNE_EXPLODES) == (uint)RuneStates.RUNE_STATES.RUNE_EXPLODES )
                    || data.mRuneID == (int)RuneStates.RUNE_STATES.BOMB
                    || data.mRuneID == (int)RuneStates.RUNE_STATES.LAVA_BOMB)
            {
 				if ( data.mRuneID == (int)RuneStates.RUNE_STATES.LAVA_BOMB )
                {
                    tRuneHit = LeanPool.Spawn(PrefabRuneExplodesBIG, data.mPosTarget, Quaternion.identity, this.transform);
                }else {
                	tRuneHit = LeanPool.Spawn(PrefabRuneExplodes, data.mPosTarget, Quaternion.identity, this.transform);
                }
                tRuneHit.transform.SetParent(this.transform, false);
                // The tint keeps the rune's hue and saturation, with value 0.5, or 0.9 when blue
                // exceeds green by more than 20%. For example, a colour of (0.2, 0.3, 0.8) has b
                // 0.8 > 0.36, giving value 0.9, while (0.2, 0.8, 0.3) fails 0.3 > 0.96, giving
                // value 0.5.
                Color.RGBToHSV(tRuneColorOriginal, out tH, out tS, out tV);
                tV = 0.5f;
                if ( tRuneColorOriginal.b > tRuneColorOriginal.g * 1.2f )
                {
                    tV = 0.9f;
                }
                tRuneHit.GetComponent<PEffectMatchMade>().SetColor(Color.HSVToRGB(tH, tS, tV));

                // A shake starts only when none is running, so a chain of explosions does not
                // restart a shake that is already in progress.
                if ( ScreenShakeCamIc.GetShakeTimeLeftS() <= 0f )
                {
                    if (data.mRuneID == (int)RuneStates.RUNE_STATES.LAVA_BOMB)
                    {
                        ScreenShakeCamIc.StartShakeS(8f, 0.6f, 0.02f, 1f);
                    }
                    else
                    {   
                        ScreenShakeCamIc.StartShakeS(4f, 0.5f, 0.02f, 0.75f);
                    }
                }
            }
            else if ((data.mFlags & (uint)RuneStates.RUNE_STATES.RUNE_COLUMNDESTROY) == (uint)RuneStates.RUNE_STATES.RUNE_COLUMNDESTROY )
            {
                // A column destroyer does not spawn arrows itself. It enqueues two SpawnRowArrow
                // events, up and down, with match count -1, which the SpawnRowArrow branch of this
                // handler processes when the queue delivers them.
                object[] tArray1 = { -1, data.mPosTarget, (int)PeffectRowColDestroyer.Direction.Up };
                GameEventManagerIc.EnqueueEvent("SpawnRowArrow", tArray1);
                object[] tArray2 = { -1, data.mPosTarget, (int)PeffectRowColDestroyer.Direction.Down };
                GameEventManagerIc.EnqueueEvent("SpawnRowArrow", tArray2);
                if ( ScreenShakeCamIc.GetShakeTimeLeftS() <= 0f )
                {
                    ScreenShakeCamIc.StartShakeS(1f, 0.3f, 0.05f, 0.1f);
                }
            }
            else if ((data.mFlags & (uint)RuneStates.RUNE_STATES.RUNE_ROWDESTROY) == (uint)RuneStates.RUNE_STATES.RUNE_ROWDESTROY )
            {
                // Same as the column case, but along the row: one arrow left and one right.
                object[] tArray1 = { -1, data.mPosTarget, (int)PeffectRowColDestroyer.Direction.Left };
                GameEventManagerIc.EnqueueEvent("SpawnRowArrow", tArray1);
                object[] tArray2 = { -1, data.mPosTarget, (int)PeffectRowColDestroyer.Direction.Right };
                GameEventManagerIc.EnqueueEvent("SpawnRowArrow", tArray2);
                if ( ScreenShakeCamIc.GetShakeTimeLeftS() <= 0f )
                {
                    ScreenShakeCamIc.StartShakeS(1f, 0.3f, 0.05f, 0.1f);
                }
            }
            
        }else if ( pEvent.mEventType == "SpawnVisualEffect" )
        {
            // Only the ColorDestroyer type acts. Other VisualEffectData types pass through with no
            // effect.
            VisualEffectData data = (VisualEffectData)pEvent.mEventData;
            if (data.mType == VisualEffectTypeAk.ColorDestroyer )
            {
                VisualEffectColorDestroyer data1 = (VisualEffectColorDestroyer)pEvent.mEventData;
                // mRuneId keeps its default of -1 unless the sender sets it, in which case no
                // effect is shown.
                if (data1.mRuneId == -1)
                {
                    return;
                }

                Color rune1ColorOriginal = GetRuneColor(data1.mRuneId);
                float tH = 0f;
                float tS = 0f;
                float tV = 0f;
                Color.RGBToHSV(rune1ColorOriginal, out tH, out tS, out tV);
                tV = 0.5f;
                if (rune1ColorOriginal.b > rune1ColorOriginal.g * 1.2f)
                {
                    tV = 0.9f;
                }

                GameObject tPrefabSfx = null;
                // Every projectile starts at mStartPos. delay grows by 0.02 s after each
                // MoveOnPath2 call, so with three ends the path delays are 0.20, 0.22 and 0.24 s,
                // and the SetTimer delays are 0.22, 0.24 and 0.26 s.
                Vector3 tStart = data1.mStartPos;
                float delay = 0.20f;
                foreach ( Vector3 end in data1.mEnds )
                {
                    tPrefabSfx = LeanPool.Spawn(PrefabColorDestroyer, tStart, Quaternion.identity, this.transform);
                    tPrefabSfx.transform.SetParent(this.transform, true);
                    Vector3 targetPos = end;
                    float distance = (targetPos - tStart).magnitude;
                    // Only x and y of the start and end are passed to the arc builder, together
                    // with the straight-line distance and a count of 10.
                    Vector3[] path = MathHelper.GetPointsOnArc(new Vector2(tStart.x,tStart.y), new Vector2(targetPos.x,targetPos.y), distance, 10, 0, 0f);
                    Vector3 targetActual = end;
                    float delay1 = 0.4f;
                    tPrefabSfx.GetComponent<PeffectColorDestroyer>().MoveOnPath2(path, delay1, delay);
                    delay += 0.02f;
                    tPrefabSfx.GetComponent<PeffectColorDestroyer>().SetTimer(delay1, delay, 2f);
                    tPrefabSfx.GetComponent<PeffectColorDestroyer>().SetColor(Color.HSVToRGB(tH, tS, tV));
                }
                // Each colour destroyer event gives at most one shake, checked after all
                // projectiles are spawned.
                if ( ScreenShakeCamIc.GetShakeTimeLeftS() <= 0f )
                {
                    ScreenShakeCamIc.StartShakeS(1f, 0.3f, 0.05f, 0.1f);
                }
            }
        }else if ( pEvent.mEventType == "CallLightning" )
        {
            // The payload is a Vector3. This shake starts even if another one is already running,
            // unlike the explosion shakes.
            Vector3 targetPos = (Vector3)pEvent.mEventData;
            GameObject push = LeanPool.Spawn(mLightning, targetPos, Quaternion.identity, this.transform);
            Destroy(push, 0.5f);
            ScreenShakeCamIc.StartShakeS(4f, 0.5f, 0.05f, 1f);
        }else if ( pEvent.mEventType == "ShuffleEffects" )
        {
            // The payload is a Vector2 and is widened to a Vector3 with z 0 on spawn. The effect
            // returns to the pool after 3 s.
            Vector2 target = (Vector2)pEvent.mEventData;
            GameObject obj =  LeanPool.Spawn(mShuffleEffects, target, Quaternion.identity, this.transform);
            LeanPool.Despawn(obj, 3f);
            ScreenShakeCamIc.StartShakeS(3f, 0.5f, 0.05f, 1f);

        }else if ( pEvent.mEventType == "SquareFlipped" )
        {
            // The payload is object[]: [0] a SquareType, [1] a Sprite[] with at least one entry,
            // and [2] the square's GameObject. Square types not listed in the switch produce
            // nothing.
            object[] data = (object[])pEvent.mEventData;
            SquareType type = (SquareType)data[0];
            switch (type)
            {
                case SquareType.COVERED:
                case SquareType.COVERED_TWICE:
                case SquareType.OBSTRUCTED:
                case SquareType.STICKY:
                case SquareType.STICKY_TWICE:
                case SquareType.OBSTRUCTED_TWICE:
                case SquareType.STAR_ESSENCE: 
                case SquareType.STAR_ESSENCE_COVERED:
                case SquareType.LOCK_HOLY_WATER:
                case SquareType.LOCK_RUNE_NORMAL:
                case SquareType.INVISIBLE:
                case SquareType.ACHILLES_HEEL_UP:
                case SquareType.ACHILLES_HEEL_RIGHT:
                case SquareType.ACHILLES_HEEL_BOT:
                case SquareType.ACHILLES_HEEL_LEFT:
                    {
                        Sprite[] sprites = (Sprite[])data[1];
                        GameObject square = (GameObject)data[2];
                        GameObject prefabEnd = LeanPool.Spawn(PrefabSquareToss, square.transform.position, Quaternion.identity, this.transform);
                        prefabEnd.transform.position = square.transform.position;
                        EffectSquareToss effectSq = prefabEnd.GetComponent<EffectSquareToss>();
                        Square squareComp = square.GetComponent<Square>();
                        // flip is passed to SetSprite as true for squares whose mX is below 9.
                        bool flip = false;
                        if (squareComp.mX < 9)
                        {
                            flip = true;
                        }
                        // The second sprite is optional. With a single sprite, null is passed in
                        // its place.
                        if (sprites.Length > 1)
                        {
                            effectSq.SetSprite(sprites[0], sprites[1], flip);
                        }
                        else
                        {
                            effectSq.SetSprite(sprites[0], null, flip);
                        }
                        effectSq.Fade(true, 0.1f);
                        
                        // throw star essence case
                        if (type == SquareType.STAR_ESSENCE)
                        {
                            GameObject square2 = (GameObject)data[2];
                            Vector3 targetPos = ((Transform)mStarEssenceRemaining).TransformPoint(Vector3.zero);
                            GameObject prefab = LeanPool.Spawn(PrefabStarEssence, square2.transform.position, Quaternion.identity, this.transform);
                            EffectStarEssence star = prefab.GetComponent<EffectStarEssence>();
                            star.Fade(true, 0.1f);
                            star.BeginMovement(targetPos, 0.7f, 0.3f);

                            RuneSpawner.ToggleAutoRuneFall(false);
                            RuneSwapAndMatch.ToggleAutoMatch(false);
                            LeanTween.delayedCall(0.6f, () => {
                                RuneSpawner.ToggleAutoRuneFall(true);
                                RuneSwapAndMatch.ToggleAutoMatch(true);
                            });
                        }else if ( type == SquareType.STAR_ESSENCE_COVERED )
                        {
                            GameObject square2 = (GameObject)data[2];
                            GameObject prefab = LeanPool.Spawn(PrefabStarEssenceCoverRemoved, square2.transform.position, Quaternion.identity, this.transform);
                            LeanPool.Despawn(prefab, 3f);
                        }else if ( type == SquareType.LOCK_HOLY_WATER || type == SquareType.LOCK_RUNE_NORMAL 
                                   || type == SquareType.STICKY )
                        {
                            GameObject square2 = (GameObject)data[2];
                            GameObject prefab = LeanPool.Spawn(PrefabRunelockUnlocked, square2.transform.position, Quaternion.identity, this.transform);
                            LeanPool.Despawn(prefab, 5.01f);
                            RuneSpawner.ToggleAutoRuneFall(false);
                            RuneSwapAndMatch.ToggleAutoMatch(false);
                            LeanTween.delayedCall(1f, () => {
                                RuneSpawner.ToggleAutoRuneFall(true);
                                RuneSwapAndMatch.ToggleAutoMatch(true);
                            });
                        }
                    } break;
            }
        }else if ( pEvent.mEventType == "MatchMadeAuto" )
        {
            // Auto-match pop-ups appear only during GamePlay while no tutorial help is showing.
            if (PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay && TutorialScript.HelpIsShowing() == false)
            {
                RuneMatchResult data = (RuneMatchResult)pEvent.mEventData;
                
                PlayStatsIc tPlayStats = GameManagerIc.GetPlayStats();
                // Only exact counts trigger a pop-up: 4 shows index 1 after 1.5 s, 7 shows index 2
                // after 1.5 s, and 11 shows index 3 after 1 s with a shake. Any other count
                // changes nothing here.
                int count = tPlayStats.mAutoMatchCount;
                if (count == 4)
                {
                    mPopUpIndex = 1;
                    mAnimateText = true;
                    mWaitTimer = 1.5f;
                }
                else if (count == 7)
                {
                    mPopUpIndex = 2;
                    mAnimateText = true;
                    mWaitTimer = 1.5f;
                }
                else if (count == 11)
                {
                    mPopUpIndex = 3;
                    mAnimateText = true;
                    mWaitTimer = 1f;
                    if (ScreenShakeCamIc.GetShakeTimeLeftS() <= 0f)
                    {
                        ScreenShakeCamIc.StartShakeS(1f, 0.3f, 0.05f, 0.1f);
                    }
                }

                // mAnimateText can still be true from an earlier pending pop-up, in which case the
                // pending text moves to this match's square.
                if (mAnimateText)
                {
                    mAnimateTextPos = data.mSqTested.mSquare.transform.position;
                }
            }

        }
        else if ( pEvent.mEventType == "PopUpText" )
        {
            // The payload is an int pop-up index. A wait of 0.01 s is consumed on the next frame,
            // so the text spawns on the frame after that, at the board centre.
            mPopUpIndex = (int)pEvent.mEventData;
            mAnimateText = true;
            mWaitTimer = 0.01f;
            mAnimateTextPos = GetBoardCentrePos();
        }else if ( pEvent.mEventType == "SpawnRowArrow" )
        {
            // int tTotalMatchCount, Vector3 tPos, PeffectRowColDestroyer.Direction tDir
            object[] tData = (object[])pEvent.mEventData;
            // An optional fourth element, a BoxCollider2D, is read only when the array is longer
            // than three.
            int tTotalMatchCount = (int)tData[0];
            Vector3 tPos = (Vector3)tData[1];
            int tDir = (int)tData[2];
            BoxCollider2D tPropBoard = null;
            if ( tData.Length > 3 )
            {
                tPropBoard = (BoxCollider2D)tData[3];
            }

            // Vertical arrows travel 768 units in 1.8 s and horizontal arrows 1366 units in 3.2 s,
            // each starting 56 units out from tPos. For example, Up from (100, 200, 0) spawns at
            // (100, 256, 0) and tweens to (100, 968, 0). A direction outside the four cases leaves
            // both vectors at zero.
            float tAnimTime = 1.8f;
            Vector3 tEndPos = Vector3.zero;
            Vector3 tOffsetPos = Vector3.zero;
            switch ( tDir )
            {
                case (int)PeffectRowColDestroyer.Direction.Up:
                {
                    tEndPos = tPos + new Vector3(0f,768f);
                    tOffsetPos = new Vector3(0f,56f,0f);
                }break;
                case (int)PeffectRowColDestroyer.Direction.Down:
                {
                    tEndPos = tPos + new Vector3(0f,-768f);
                    tOffsetPos = new Vector3(0f,-56f,0f);
                }break;
                case (int)PeffectRowColDestroyer.Direction.Left:
                {
                    tAnimTime = 3.2f;
                    tEndPos = tPos + new Vector3(-1366f,0f);
                    tOffsetPos = new Vector3(-56f,0f,0f);
                }break;
                case (int)PeffectRowColDestroyer.Direction.Right:
                {
                    tAnimTime = 3.2f;
                    tEndPos = tPos + new Vector3(1366f,0f);
                    tOffsetPos = new Vector3(56f,0f,0f);
                }break;
            }
            
            GameObject tObj = LeanPool.Spawn(PrefabRowColumnDestroyer, tPos + tOffsetPos, Quaternion.identity, this.transform);  
            LeanTween.moveLocal(tObj, tEndPos, tAnimTime); 
            PeffectRowColDestroyer tScript = tObj.GetComponent<PeffectRowColDestroyer>();
            // Receives the match count from the payload, which is -1 for arrows enqueued by the
            // row and column branches above.
            tScript.mEffectID = tTotalMatchCount;
            // The timer uses the same duration as the move tween, so both end together.
            tScript.SetTimer(tAnimTime, 0.01f);
            tScript.DirectionSetter((PeffectRowColDestroyer.Direction)tDir);
            // When a board collider is supplied, the arrow gets a PolygonCollider2D that is told
            // to ignore collisions with that collider.
            if ( tPropBoard != null )
            {
                PolygonCollider2D tObjCollider = tObj.AddComponent<PolygonCollider2D>();
                Physics2D.IgnoreCollision(tObjCollider, tPropBoard);
            }
        }else if ( pEvent.mEventType == "ShowVfxSparks" )
        {
            // The payload is a Vector3. The sparks return to the pool after 1.01 s.
            Vector3 tPos = (Vector3)pEvent.mEventData;
            GameObject tPrefabSfx = LeanPool.Spawn(PrefabCollisonEffect, tPos, Quaternion.identity, transform);
            tPrefabSfx.transform.position = tPos;
            LeanPool.Despawn(tPrefabSfx, 1.01f);
        }else if ( pEvent.mEventType == "ShowVfxBombExplosion" )
        {
            // The payload is object[] with the position in element 0. This branch adds no shake,
            // unlike the RuneRemoved explosion branch.
            object[] tpData = (object[])pEvent.mEventData;
            Vector3 tPos = (Vector3)tpData[0];
            GameObject tPrefabSfx = LeanPool.Spawn(PrefabRuneExplodes, tPos, Quaternion.identity, transform);
            tPrefabSfx.transform.SetParent(this.transform, false);

        }else if ( pEvent.mEventType == "ShowVfxLavaBombExplosion" )
        {
            object[] tpData = (object[])pEvent.mEventData;
            Vector3 tPos = (Vector3)tpData[0];
            GameObject tPrefabSfx = LeanPool.Spawn(PrefabLavaSquareExplodes, tPos, Quaternion.identity, transform);
            tPrefabSfx.transform.SetParent(this.transform, false);

        }else if ( pEvent.mEventType == "ShowRecoilSparks" )
        {
            // The payload is object[]: [0] a position and [1] a GenDefs direction. The sparks are
            // offset 32 units in that direction, and an unmatched direction leaves the offset at
            // zero.
            object[] tData = (object[])pEvent.mEventData;
            Vector3 tPos = (Vector3)tData[0];
            int tDir = (int)tData[1];
            float tDist = 32f;
            Vector3 tOffPos = Vector3.zero;
            switch ( tDir )
            {
                case GenDefs.DIR_DOWN:
                    tOffPos.y = -tDist;
                    break;
                case GenDefs.DIR_LEFT:
                    tOffPos.x = -tDist;
                    break;
                case GenDefs.DIR_RIGHT:
                    tOffPos.x = tDist;
                    break;
                case GenDefs.DIR_UP:
                    tOffPos.y = tDist;
                    break;
            }
            GameObject tPrefabSfx = LeanPool.Spawn(PrefabSparksRecoil, tPos + tOffPos, Quaternion.identity, transform);
            LeanPool.Despawn(tPrefabSfx, 1.01f);

        }else if ( pEvent.mEventType == "ShowRuneSpawningHighlight" )
        {
            // The payload is object[] with the rune's GameObject in element 0. Objects without a
            // Rune, and LAVA runes, get no highlight.
            object[] tData = (object[])pEvent.mEventData;
            GameObject tObj = (GameObject)tData[0];
            Rune tRune = tObj.GetComponent<Rune>();
            if ( tRune != null && tRune.mRuneData.mRuneID != (int)RuneStates.RUNE_STATES.LAVA )
            {
                // The highlight is parented to the rune so it follows it. Its scale is reset to
                // one and it is stored on the Rune as ParticleSystemChild before being despawned
                // after 4.01 s.
                GameObject tPrefabSfx = LeanPool.Spawn(PrefabSpecialRuneSpawn, tObj.transform.position, Quaternion.identity, tObj.transform);
                tPrefabSfx.transform.localScale = Vector3.one;
                Rune scrRune  = tObj.GetComponent<Rune>();
                scrRune.ParticleSystemChild = tPrefabSfx;
                LeanPool.Despawn(tPrefabSfx, 4.01f);
            }

        } else if (pEvent.mEventType == "ShowRuneLockUnlocking")
        {
            // The payload is object[] with the position in element 0. The effect returns to the
            // pool after 4.01 s.
            object[] tData = (object[])pEvent.mEventData;
            Vector3 pos = (Vector3)tData[0];

            GameObject tPrefabSfx = LeanPool.Spawn(PrefabRunelockUnlocked, pos, Quaternion.identity, transform);
            LeanPool.Despawn(tPrefabSfx, 4.01f);
       
        }
        
    }

    void UpdateVisualEffects(float pDt)
    {
        // The pending pop-up fires on the first frame after mWaitTimer has reached zero or below.
        // At 60 fps, a 1.5 s wait takes about 90 frames, and a 0.01 s wait is spent in one frame
        // and shows on the next.
        if ( mWaitTimer > 0f && mAnimateText )
        {
            mWaitTimer -= Time.deltaTime;
        }else if ( mAnimateText )
        {
            mAnimateText = false;
            SetPopUpTxt(mPopUpIndex);
        }

        // While mFXTimer is above zero it counts down. Once it reaches zero or below it is clamped
        // to zero, and on every such frame each object in mPopUpText is passed to Destroy.
        if ( mFXTimer > 0f )
        {
            mFXTimer -= pDt;
        }else if ( mFXTimer <= 0f )
        {
            mFXTimer = 0f;
            for ( int i = 0 ; i < mPopUpText.Count ; i++ )
            {
                Destroy(mPopUpText[i]);
            }
        }
    }

    /// <summary>
    /// The colour is taken from the centre pixel of the middle frame of the rune's sprite array.
    /// With 8 sprites, index 4 is used, and a frame rect at x 64, width 32 gives pixel column 80.
    /// Texture.GetPixel needs the texture to be readable.
    /// </summary>
    private Color GetRuneColor( int pRuneID )
    {
        if ( !mColsRuneDestroyed.ContainsKey(pRuneID) )
        {
            Sprite[] tRuneSprites = RuneSpawner.GetRuneSpriteArray((int)pRuneID);
            // find an orb that has one color
            Sprite tSpr = tRuneSprites[tRuneSprites.Length / 2];
            int x = (int)(tSpr.rect.x + (tSpr.rect.width / 2f));
            int y = (int)(tSpr.rect.y + (tSpr.rect.height / 2f));
            Color pCol = tSpr.texture.GetPixel( x , y );
            mColsRuneDestroyed[pRuneID] = pCol;
        }
      

        return mColsRuneDestroyed[pRuneID];
    }

    /// <summary>
    /// Indices 0 to 4 each have a layout, and any other index spawns nothing. All cases spawn from
    /// mPopTxtList at mAnimateTextPos, grow in with LeanTween, and shrink to zero after roughly 2.2
    /// to 2.4 s.
    /// </summary>
    private void SetPopUpTxt(int pIndex)
    {
        RectTransform tTfFx;
        float tAnimTime = 0.5f;
        Vector3 tPos = new Vector3(mAnimateTextPos.x,mAnimateTextPos.y, 0f);
        switch ( pIndex )
        {
            case 0:
            {
                GameObject prefab = LeanPool.Spawn(mPopTxtList[0], tPos, Quaternion.identity, gameObject.transform);
                tTfFx = prefab.GetComponent<RectTransform>();
                EffectTextMeshText effect = prefab.GetComponent<EffectTextMeshText>();
                effect.LifeCycle(0.3f,2f, 0.2f);
                tTfFx.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
                LeanTween.scale(tTfFx, new Vector3(1f, 1f, 1f), tAnimTime).setEase(LeanTweenType.easeOutQuad);
                LeanTween.scale(tTfFx, new Vector3(0f, 0f, 0f), tAnimTime).setEase(LeanTweenType.easeInQuad).setDelay(2.3f);

            }break;
            case 1:
            {
                // Pop-up 1 spawns 20 units below the target, rises back to the target y over 1.8 s
                // after the 0.5 s grow, and shrinks to zero from 2.3 s.
                GameObject prefab = LeanPool.Spawn(mPopTxtList[1], new Vector3(tPos.x,tPos.y-20f,tPos.z), Quaternion.identity, gameObject.transform);
                EffectTextMeshText effect = prefab.GetComponent<EffectTextMeshText>();
                effect.LifeCycle(0.3f,2f, 0.2f);
                effect.SizeCycle(2.3f - tAnimTime, tAnimTime);
                tTfFx = prefab.GetComponent<RectTransform>();
                tTfFx.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
                LeanTween.scale(tTfFx, new Vector3(1f, 1f, 1f), tAnimTime).setEase(LeanTweenType.easeOutQuad);
                LeanTween.moveLocalY(tTfFx.gameObject, tPos.y, 2.3f  - tAnimTime).setDelay(tAnimTime);
                LeanTween.scale(tTfFx, new Vector3(0f, 0f, 0f), tAnimTime).setEase(LeanTweenType.easeInQuad).setDelay(2.3f);

            }break;
            case 2:
            case 4:
            {
                // Pop-ups 2 and 4 sit 40 units above the target and use a 0.4 s grow and shrink.
                // This case sets no starting scale, so the grow begins from whatever scale the
                // spawned object already has.
                tPos += new Vector3(0f,40f,0f);
                tAnimTime = 0.4f;
                GameObject prefab = LeanPool.Spawn(mPopTxtList[pIndex],tPos, Quaternion.identity, gameObject.transform);
                EffectTextMeshText effect = prefab.GetComponent<EffectTextMeshText>();
                effect.LifeCycle(0.2f, 2f, 0.4f);
                tTfFx = prefab.GetComponent<RectTransform>();

                LeanTween.scale(tTfFx, new Vector3(1f, 1f, 1f), tAnimTime).setEase(LeanTweenType.easeInQuad);
                LeanTween.scale(tTfFx, new Vector3(0f, 0f, 0f), tAnimTime).setEase(LeanTweenType.easeOutQuad).setDelay(2.2f);

            }break;
            case 3:
            {
                // Pop-up 3 sits 30 units below the target, grows from half size while spinning
                // -360.1 degrees in 0.5 s, and shrinks to zero from 2.4 s.
                tPos -= new Vector3(0f,30f,0f);
                GameObject prefab = LeanPool.Spawn(mPopTxtList[pIndex], tPos, Quaternion.identity, gameObject.transform);
                EffectTextMeshText effect = prefab.GetComponent<EffectTextMeshText>();
                effect.LifeCycle(0.3f,2.3f, 0.1f);
                tTfFx = prefab.GetComponent<RectTransform>();
                tTfFx.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                LeanTween.scale(tTfFx, new Vector3(1f, 1f, 1f), tAnimTime).setEase(LeanTweenType.easeInQuad);
                LeanTween.rotate(tTfFx, -360.100f, tAnimTime).setEase(LeanTweenType.easeInQuad);
                LeanTween.scale(tTfFx, new Vector3(0f, 0f, 0f), tAnimTime).setEase(LeanTweenType.easeOutQuad).setDelay(2.4f);

            }break;
        }
    }

    /// <summary>
    /// A board centre is returned only for TUTORIAL and MATCH3_PUZZLE games, and every other game
    /// type gets Vector3.zero. The first qualifying call caches the centre, so later board movement
    /// is not seen.
    /// </summary>
    private Vector3 GetBoardCentrePos()
    {
        Vector3 tPos = Vector3.zero;
        if ( (int)GameManagerIc.GetGameType() == (int)GameTypes.TUTORIAL || GameManagerIc.GetGameType() == GameTypes.MATCH3_PUZZLE )
        {
            if ( !mGotBoardCentre )
            {
                mGotBoardCentre = true;
                mBoardCentrePos = BoardManager.GetBoardCentrePos();
            }
            tPos = mBoardCentrePos;
        }
        return tPos;
    }

    /// <summary>
    /// Holds three materials that are released together. Destroy here is
    /// UnityEngine.Object.Destroy, reachable because the struct is nested inside a MonoBehaviour.
    /// </summary>
    public struct RuneDestroyMat
    {
        public Material mMatCircularRune;
        public Material mMatSmoke;
        public Material mMatRandomRune;
        public void DestroyAll()
        {
            Destroy(mMatCircularRune);
            Destroy(mMatSmoke);
            Destroy(mMatRandomRune);
        }
    }


    public enum VisualEffectTypeAk
    {
        None = 0,
        RuneMatched = 1,
        RowDestroyer = 2,
        ColumnDestroyer = 3,
        Bomb = 4,
        ColorDestroyer = 5
    }

    public struct VisualEffectAk
    {
        public int pID;
        public VisualEffectTypeAk mType;
    }

    /// <summary>
    /// Base payload for SpawnVisualEffect. mType tells the handler which subclass to cast the
    /// payload to.
    /// </summary>
    public class VisualEffectData
    {
        public VisualEffectTypeAk mType;
    }

    /// <summary>
    /// The payload for the ColorDestroyer effect: one projectile is spawned per entry in mEnds, all
    /// leaving from mStartPos.
    /// </summary>
    public class VisualEffectColorDestroyer : VisualEffectData
    {
        public int mRuneId = -1;
        public Vector3 mStartPos = Vector3.zero;
        public List<Vector3> mEnds = new List<Vector3>();
        public float mDelay = 0f;

        /// <summary>
        /// Setting mType here keeps the handler's type check and its cast to this class in
        /// agreement.
        /// </summary>
        public VisualEffectColorDestroyer()
        {
            mType = VisualEffectTypeAk.ColorDestroyer;
        }
    }
}
