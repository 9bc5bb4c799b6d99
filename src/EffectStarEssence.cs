/*
 * Flies a pooled star, with particles and a sprite animation, from its current position to a
 * target along a sideways arc, then fades it out and returns it to the pool. After spawn, a caller
 * gives BeginMovement the target, duration and delay, and Fade(true) requests the fade-in. Update
 * drives the states: it starts the scale and alpha tweens, enables movement when the fade-in ends,
 * and fades out once FixedUpdate reports arrival by clearing mIsMoving. On arrival FixedUpdate
 * enqueues a StarEssenceGained event.
 */
using UnityEngine;
using Lean.Pool;
using I2.Loc;

public class EffectStarEssence : MonoBehaviour, IPoolable
{
    private enum State
    {
        None = 0,
        BeginFadeIn = 1,
        FadingIn = 2,
        Living = 3,
        FadingOut = 4,
        Finished = 5
    }
    
    public Vector3 mTarget = Vector3.zero;

    private Transform mTform;

    private bool mIsMoving;

    private float mMoveTimeTotal;
    private float mMoveTimer;
    public float mCurveMagnitude = 10.0f;
    private int mDirX;

    private Vector3 mStartPos = Vector3.zero;
    private Vector3 mDpos = Vector3.zero;
    private Vector3 mRotPerUpdate = Vector3.zero;
    private State mState = State.None;
    private float mFadeTimer = 0.0f;
    private float mDelay = 0.0f;
    private ParticleSystem mPsys;
    private SpriteAnimSimpleIc mSpriteAnim;
    private Transform mTransform;

    private void Init()
    {
        mTform = gameObject.GetComponent<Transform>();
        mPsys = gameObject.GetComponent<ParticleSystem>();
        mSpriteAnim = gameObject.GetComponent<SpriteAnimSimpleIc>();
        SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();

        renderer.color = new Color(255, 255, 255, 0);

        mStartPos = Vector3.zero;
        mDpos = Vector3.zero;
        mMoveTimeTotal = 0;
        mMoveTimer = 0;
        mState = State.None;
        mFadeTimer = 0;

        mIsMoving = false;

        // The integer overload excludes the upper bound, so this yields -1 or 0. Mapping 0 to 1
        // leaves an arc to one side or the other.
        mDirX = Random.Range(-1, 1);
        if(mDirX == 0)
        {
            mDirX = 1;
        }
    }

    void Start()
    {
        if (mTform == null)
        {
            Init();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (mState == State.BeginFadeIn)
        {
            mState = State.FadingIn;
            // Snaps to the start recorded by BeginMovement. Init clears mStartPos to zero on
            // spawn, so BeginMovement must run before this first Update.
            mTform.position = mStartPos;

            mTform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            LeanTween.scale(gameObject, Vector3.one * 0.4f, mFadeTimer).setEase(LeanTweenType.easeOutBack);
            // Only the alpha tween waits for mDelay, and the state timer is extended by that same
            // delay. For example, a 0.5 s fade with a 0.2 s delay reaches Living after 0.7 s.
            LeanTween.alpha(gameObject, 1.0f, mFadeTimer).setDelay(mDelay);

            mFadeTimer += mDelay;
        }
        else if (mState == State.FadingIn)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mState = State.Living;
                mIsMoving = true;
            }
        }
        else if (mState == State.Living)
        {
            // mIsMoving goes false only when FixedUpdate reaches the target, and that starts the
            // fade-out here.
            if(!mIsMoving)
            {
                float fadeOutTime = 0.3f;
                mState = State.FadingOut;
                // The state timer is 0.3 s, while the alpha tween waits 0.1 s and runs 0.27 s. The
                // despawn is then delayed another 0.4 s, so the star leaves about 0.7 s after it
                // arrives.
                Fade(false, fadeOutTime, 0.1f);
                mSpriteAnim.FinishAnimating();
            }
        }
        else if (mState == State.FadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mState = State.Finished;
                LeanPool.Despawn(gameObject, 0.4f);
            }
        }
    }

    void FixedUpdate()
    {
        if(!mIsMoving)
        {
            return;
        }

        mMoveTimer += Time.deltaTime;

        // mMoveTimer starts at minus the delay, so the star holds still until the timer passes
        // zero. FixedUpdate does nothing until the fade-in ends, so this delay counts from that
        // point.
        if(mMoveTimer <= 0)
        {
            return;
        }

        if(!mSpriteAnim.IsAnimating())
        {
            mSpriteAnim.StartAnimating();
        }

        if (mMoveTimer >= mMoveTimeTotal)
        {
            mIsMoving = false;
            mTform.position = mTarget;

            GameEventManagerIc.EnqueueEvent("StarEssenceGained", string.Empty);

            transform.rotation = Quaternion.identity;
        }
        else
        {
            transform.Rotate(mRotPerUpdate * Time.deltaTime);

            // Straight-line position from the per-second displacement, plus a sideways half-sine
            // offset that is zero at start and end and mCurveMagnitude at the midpoint. With
            // magnitude 10 and ratio 0.5, the x offset is 10 times mDirX.
            mTform.position = mStartPos + mDpos * mMoveTimer;
            Vector3 newDpos = Vector3.zero;
            float ratio = mMoveTimer / mMoveTimeTotal;
            float sin = Mathf.Sin(ratio * Mathf.PI);
            newDpos.x = sin * mCurveMagnitude * mDirX;

            mTform.position += newDpos;
        }
    }

    public void BeginMovement(Vector3 pTarget, float pTime, float pDelay)
    {
        if (mTform == null)
        {
            Init();
        }

        mTarget = pTarget;

        mStartPos = mTform.position;
        // pTime must be positive. mDpos is the velocity that covers the straight distance in pTime
        // seconds.
        mDpos = (mTarget - mStartPos) / pTime;

        // Gives just over four full turns across the move; for example, pTime 2 gives 720.18
        // degrees per second. Rotation returns to identity on arrival.
        mRotPerUpdate.z = 360.0f * 4.001f / pTime;

        mTransform = gameObject.transform;

        mMoveTimer = -pDelay;
        mMoveTimeTotal = pTime;
    }
    
    public void Fade(bool pFadeIn, float pTimer, float pDelay = 0f)
    {
        if (pFadeIn)
        {
            if (mTform == null)
            {
                Init();
            }

            gameObject.SetActive(true);

            mState = State.BeginFadeIn;
            mFadeTimer = pTimer;
            mDelay = pDelay;
        }
        else
        {
            mState = State.FadingOut;
            mFadeTimer = pTimer;

            LeanTween.alpha(gameObject, 0.0f, pTimer * 0.9f).setDelay(pDelay); ;
            // Stops emission for the fade-out. OnSpawn starts the particles again for the next
            // use.
            mPsys.Stop();
        }
    }
    
    public void OnSpawn()
    {
        Init();
        mPsys.Play();
    }
    
    public void OnDespawn()
    {
        mPsys.Stop();
    }
}
