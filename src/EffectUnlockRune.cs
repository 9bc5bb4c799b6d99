/*
 * Drives a pooled sprite through a fixed sequence: it grows and fades in, travels along an arc to
 * a target, then shrinks and fades out, queues a game event and returns itself to the Lean pool. A
 * caller sets the path with BeginMovement or BeginMovementS and then calls Fade(true, ...). Update
 * steps through the State values in order, and once fade-in ends it sets mIsMoving so that
 * FixedUpdate starts moving the transform. When FixedUpdate clears mIsMoving on arrival, Update
 * starts the fade-out, and the last countdown despawns the object. Init resets the shared timers
 * and state on every spawn, so reused instances start fresh.
 */
using UnityEngine;
using Lean.Pool;

public class EffectUnlockRune : MonoBehaviour, IPoolable
{
    public bool DisplayParticleSystem = false;
    public Vector3 mTarget = Vector3.zero;
    /// <summary>
    /// Peak sideways offset of the arc in world units; BeginMovementS scales it down for short
    /// paths.
    /// </summary>
    public float mCurveMagnitude = 10.0f;
    Transform  mTform;
    bool       mIsMoving = false;
    float      mMoveTimeTotal = 0.0f;
    float      mMoveTimer = 0.0f;
    State      mState = State.None;
    float      mFadeTimer = 0.0f;
    float      mDelay = 0.0f;
    Vector3    mStartPos = Vector3.zero;
    Vector3    mDpos = Vector3.zero;
    Vector3    mRotPerUpdate = Vector3.zero;
    /// <summary>
    /// Sign of the arc offset, -1 or 1, chosen in Init.
    /// </summary>
    int        mDirX = 0;
    ParticleSystem mPsys = null;
    SpriteAnimSimpleIc mSpriteAnim = null;
    Transform mTransform;
    /// <summary>
    /// True bends the arc along x and false along y; only BeginMovementS sets it, and Init leaves
    /// it unchanged.
    /// </summary>
    bool      mCurveAlongX = true;
    float     mCurveMagToUse = 0.0f;
    public string EventToFireOnEnd = string.Empty;
    public int    RuneLockID = -1;
    
    enum State
    {
        None,
        BeginFadeIn,
        FadingIn,
        Living,
        FadingOut,
        Finished
    }
    void Init()
    {
        mTform = gameObject.GetComponent<Transform>();
        mPsys  = gameObject.GetComponent<ParticleSystem>();
        mSpriteAnim = gameObject.GetComponent<SpriteAnimSimpleIc>();
        SpriteRenderer spr = gameObject.GetComponent<SpriteRenderer>();
        spr.color = new Color(255,255,255,0);

        mStartPos     = Vector3.zero;
        mDpos         = Vector3.zero;
        mMoveTimeTotal = 0.0f;
        mMoveTimer    = 0.0f;
        mState        = State.None;
        mFadeTimer    = 0.0f;
        mIsMoving     = false;

        // The int overload excludes the upper bound, so this yields -1 or 0, and 0 becomes 1
        // below; each sign therefore has an even chance.
        mDirX         = Random.Range(-1, 1);
        if (mDirX == 0)
        {
            mDirX = 1;
        }
    }

    void Start()
    {
        // Skips Init if OnSpawn or BeginMovement already ran it, so Start does not wipe a path
        // that was already set.
        if (mTform == null)
        {
            Init();
        }
    }
    
    void Update()
    {
        if (mState == State.BeginFadeIn)
        {
            mState = State.FadingIn;
            mTform.position = mStartPos;
            mTform.localScale = new Vector3(0.1f, 0.1f, 0.1f);


            LeanTween.scale(gameObject, Vector3.one * 0.3f, mFadeTimer).setEase(LeanTweenType.easeOutBack).setDelay(mDelay);
            LeanTween.alpha(gameObject, 1.0f, mFadeTimer).setDelay(mDelay);

            // Adds the delay to the countdown so FadingIn lasts for the delay plus the tween; for
            // example, a 0.5 s fade with a 0.2 s delay holds for 0.7 s before the rune moves.
            mFadeTimer += mDelay;
        }
        else if (mState == State.FadingIn)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mState    = State.Living;
                // Movement starts only here, so the rune stays still while it fades in;
                // FixedUpdate reads this flag.
                mIsMoving = true;
            }
        }
        else if (mState == State.Living)
        {
            // FixedUpdate clears mIsMoving on arrival, which triggers this one-time exit;
            // Fade(false) switches the state to FadingOut, so the branch runs once.
            if (!mIsMoving)
            {
                float fadeTime = 0.3f;
                mState = State.FadingOut;
                LeanTween.scale(gameObject, Vector3.one * 0.32f, 0.10f).setEase(LeanTweenType.easeInBack);
                Fade (false, fadeTime, 0.10f);

                mSpriteAnim.FinishAnimating();

                // The event is queued 0.2 s later with RuneLockID, and only if an event name was
                // set.
                LeanTween.delayedCall(0.2f, delegate ()
                {
                    if(!string.IsNullOrEmpty(EventToFireOnEnd))
                    {
                        GameEventManagerIc.EnqueueEvent(EventToFireOnEnd, RuneLockID);
                    }
                });

            }
        }
        else if (mState == State.FadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mState = State.Finished;
                // Despawn waits another 0.4 s after the countdown ends.
                LeanPool.Despawn(gameObject, 0.4f);
            }
        }
    }

    void FixedUpdate()
    {
        if (!mIsMoving)
        {
            return;
        }
        // Inside FixedUpdate, Time.deltaTime returns the fixed step. The timer starts at minus the
        // delay, so the rune holds still until the timer passes zero.
        mMoveTimer += Time.deltaTime;
        if(mMoveTimer <= 0.0f)
        {
            return;
        }

        if (!mSpriteAnim.IsAnimating())
        {
            mSpriteAnim.StartAnimating();
        }

        // On the last step the rune snaps exactly onto the target and mIsMoving is cleared; Update
        // uses that change to start the fade-out.
        if (mMoveTimer >= mMoveTimeTotal )
        {
            mIsMoving           = false;
            mTform.position     = mTarget;
            transform.rotation = Quaternion.identity;
        }
        else
        {
            mTform.position     = mStartPos + (mDpos * mMoveTimer);
            Vector3 dPosCurve = Vector3.zero;

            // curveX runs from 0 to PI, so Sin traces an arc that is zero at both ends and full
            // size halfway; at half the total time the offset is mCurveMagToUse * mDirX.
            float curveX = (mMoveTimer / mMoveTimeTotal) * Mathf.PI;
            if (mCurveAlongX)
            {
                dPosCurve.x = Mathf.Sin(curveX) * mCurveMagToUse * mDirX;
            }
            else
            {
                dPosCurve.y = Mathf.Sin(curveX) * mCurveMagToUse * mDirX;
            }

            mTform.position     += dPosCurve;
        }
    }

    public void BeginMovement(Vector3 pTarget, float pTime, float pDelay)
    {
        if (mTform == null)
        {
            Init();
        }

        mTarget           = pTarget;
        mStartPos         = mTform.position;
        // Velocity per second, chosen so that start + mDpos * pTime lands on the target.
        mDpos             = (mTarget - mStartPos) / pTime;

        mRotPerUpdate.z   = 1440.36f / pTime;

        mCurveMagToUse = mCurveMagnitude;

        mTransform        = this.gameObject.transform;
        mMoveTimer        = -pDelay;
        mMoveTimeTotal    = pTime;
    }

    public void BeginMovementS(Vector3 pTarget, float pSpeed, float pDelay)
    {
        if (mTform == null)
        {
            Init();
        }

        mTarget = pTarget;
        mStartPos = mTform.position;
        Vector3 vectDiff = (mTarget - mStartPos);
        // Turns a speed into a duration; a 600-unit path at 300 units per second takes 2 s.
        float   time = vectDiff.magnitude / pSpeed;
        mDpos = (mTarget - mStartPos) / time;

        mRotPerUpdate.z = 1440.36f / time;

        mCurveAlongX = false;
        // The arc bends across the main direction of travel, so a mostly vertical path curves
        // along x.
        if (Mathf.Abs(vectDiff.y) > Mathf.Abs(vectDiff.x))
        {
            mCurveAlongX = true;
        }


        mCurveMagToUse = mCurveMagnitude;
        // Paths shorter than 384 units scale the arc down linearly; a 192-unit path with a
        // magnitude of 10 uses 5.
        if (vectDiff.magnitude < 384.0f)
        {
            mCurveMagToUse = (vectDiff.magnitude * mCurveMagnitude) / 384.0f;
        }

        mTransform = this.gameObject.transform;
        mMoveTimer = -pDelay;
        mMoveTimeTotal = time;
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if(pFadeIn)
        {
            if (mTform == null)
            {
                Init();
            }

            // Fade(true) activates the object and only arms BeginFadeIn; Update starts the tweens
            // on its next frame.
            this.gameObject.SetActive(true);
            mState       = State.BeginFadeIn;
            mFadeTimer   = pTimer;
            mDelay       = pDelay;
        }
        else
        {
            mState     = State.FadingOut;
            mFadeTimer = pTimer;

            // The alpha tween runs for 90% of the countdown, so it finishes before FadingOut
            // despawns the object.
            LeanTween.alpha(gameObject, 0.0f, pTimer * 0.9f).setDelay(pDelay);
            mPsys.Stop();
        }
    }

    public void OnSpawn()
    {
        // Calling Init on every spawn clears the timers and state left over from the previous use
        // of this pooled instance.
        Init();
        if(DisplayParticleSystem)
        {
            mPsys.Play();
        }
    }
    public void OnDespawn()
    {
        mPsys.Stop();
    }
}
