/*
 * Animates a pooled tile sprite, with an optional second sprite on the TopObj child, that is
 * tossed with a random velocity and spin. It fades in, lives for LifeTime seconds and fades out
 * before it returns to the pool. The random draw goes into the private mFallingSpeed, so
 * FallingSpeed and FallingSpeedMax stay as bounds and each reuse draws fresh values from them.
 * SetSprite decides whether the top sprite joins the alpha tweens. Fade starts those tweens and
 * sets the state, Update advances the state by timers, and FixedUpdate moves and rotates the tile.
 */
using UnityEngine;
using Lean.Pool;

public class EffectSquareToss : MonoBehaviour, IPoolable
{
    private enum State
    {
        None = 0,
        FadingIn = 1,
        Living = 2,
        FadingOut = 3,
        Finished = 4
    }

    public float LifeTime = 10.0f;
    public float mRotSpeedMin = 128.0f;
    public float mRotSpeedMax = 256.0f;

    //OPTIONAL
    public GameObject TopObj;


    public Vector3 FallingSpeed;
    public Vector3 Acceleration;
    public Vector3 FallingSpeedMax;

    private SpriteRenderer mRenderer;
    private Transform mTform;

    private SpriteRenderer mTopRenderer;
    private Transform mTformTop;

    private bool mTopSpriteToo = false;

    private float mFadeTimer = 0;

    private Vector3 mFallingSpeed = Vector3.zero;
    private float mRotation = 1.0f;
    private float mRotSpeed = 0f;
    private State mState = State.None;

    void Start()
    {
        if (mRenderer == null)
        {
            Init();
        }
    }
    
    private void Init()
    {
        mRenderer = gameObject.GetComponent<SpriteRenderer>();
        mTform = gameObject.GetComponent<Transform>();

        // TopObj must be assigned, because its renderer is read here without a check.
        mTopRenderer = TopObj.GetComponent<SpriteRenderer>();
        mTformTop = TopObj.GetComponent<Transform>();

        InitData();
    }

    private void InitData()
    {
        float ratio = Random.Range(0.0f, 1.0f);

        mRotSpeed = ratio * mRotSpeedMax + (1 - ratio) * mRotSpeedMin;
        ratio = Random.Range(0.0f, 1.0f);
        // With ratio 0.5, FallingSpeed (0,-2,0) and FallingSpeedMax (0,-6,0) give (0,-4,0).
        mFallingSpeed = ratio * FallingSpeedMax + (1 - ratio) * FallingSpeed;

        // Clears the spin left from a previous toss so that each toss starts upright.
        mTform.rotation = Quaternion.Euler(0, 0, 0);

        // Clears the top-sprite flag and the reverse direction. On reuse, SetSprite has to be
        // called again to restore them.
        mTopSpriteToo = false;
        mRotation = 1.0f;

        mFadeTimer = 0;
    }

    public void SetSprite(Sprite pSpr, Sprite pTopSpr, bool pReverse)
    {
        if (mRenderer == null)
        {
            Init();
        }

        mRenderer.sprite = pSpr;
        if(pTopSpr != null)
        {
            mTopRenderer.sprite = pTopSpr;
            mTopRenderer.enabled = true;
            mTopSpriteToo = true;
        }
        else
        {
            // Without a top sprite the top renderer is disabled and skipped by the fade tweens; it
            // is enabled again above when a reused tile is given a top sprite.
            mTopRenderer.enabled = false;
        }

        if (pReverse)
        {
            mRotation = -1.0f;
            // Flips only the drawn speed, so the public bounds are not changed and the next spawn
            // draws unmirrored again.
            mFallingSpeed.x = -mFallingSpeed.x;
        }
    }

    public void Fade(bool pFadeIn, float pTimer)
    {
        if (pFadeIn)
        {
            mState = State.FadingIn;
            mFadeTimer = pTimer;

            // Alpha reaches its target at 90% of the fade time, a little before the state timer
            // moves on.
            LeanTween.alpha(gameObject, 1.0f, pTimer * 0.9f);
            if(mTopSpriteToo)
            {
                LeanTween.alpha(TopObj, 1.0f, pTimer * 0.9f);
            }
        }
        else
        {
            mState = State.FadingOut;
            mFadeTimer = pTimer;

            LeanTween.alpha(gameObject, 0.0f, pTimer * 0.9f);
            if (mTopSpriteToo)
            {
                LeanTween.alpha(TopObj, 0.0f, pTimer * 0.9f);
            }
        }
    }

    void Update()
    {
        if(mState == State.FadingIn)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                mState = State.Living;
                mFadeTimer = LifeTime;
            }
        }else if(mState == State.Living)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                // Fade(false) moves the state to FadingOut. The 0.21 s despawn comes just after
                // the 0.2 s fade ends.
                Fade(false, 0.2f);
                LeanPool.Despawn(gameObject, 0.21f);
            }
        }
        else if (mState == State.FadingOut)
        {
            // This branch also covers fade-outs that callers start. When its timer runs out, it
            // asks for a despawn after 0.02 s and moves to Finished so that the request is made
            // once.
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                LeanPool.Despawn(gameObject, 0.02f);
                mState = State.Finished;
            }
        }
    }

    void FixedUpdate()
    {
        mTform.Translate(mFallingSpeed * Time.deltaTime, Space.World);
        // Acceleration is subtracted, so a negative y component makes the tile speed up downward
        // or fall back after an upward toss.
        mFallingSpeed -= Acceleration * Time.deltaTime;

        float rot = Time.deltaTime * mRotSpeed * mRotation;
        mTform.Rotate(new Vector3(0, 0, rot), Space.Self);
    }

    public void SetSpeeds(Vector3 pFallingSpeed, Vector3 pFallingSpeedMax, Vector3 pAcceleration)
    {
        FallingSpeed = pFallingSpeed;
        FallingSpeedMax = pFallingSpeedMax;
        Acceleration = pAcceleration;

        Init();
    }

    void Reset()
    {
        mState = State.None;
        mFadeTimer = 0;
        InitData();
    }
    
    public void OnSpawn()
    {
        // The first spawn caches components. Later spawns keep the cached ones and only reset the
        // state and roll new motion.
        if (mRenderer == null)
        {
            Init();
        }
        else
        {
            Reset();
        }
    }
    
    public void OnDespawn()
    {
    }
}
