/*
 * Shows a pooled TextMeshPro UI label that drifts and spins like the sprite effect. It fades its
 * alpha in, holds for LifeTime seconds and fades out before it returns to the pool. A caller sets
 * motion with SetSpeeds, text with SetText and timing with LifeCycle, which starts the fade-in and
 * stores the hold and fade-out times. Fade records start and target colors, and Update blends
 * between them by the share of the timer that is left. Three flags act as the state machine,
 * checked in the order fading out, showing, fading in.
 */
using UnityEngine;
using Lean.Pool;
using TMPro;

public class EffectMatchMadeLife : MonoBehaviour, IPoolable
{
    private enum State
    {
        None = 0,
        FadingIn = 1,
        Living = 2,
        FadingOut = 3,
        Finished = 4
    }

    public float LifeTime = 0.6f;
    public float mRotSpeedMin;
    public float mRotSpeedMax;
    //OPTIONAL
    public Vector3 VelocityMin;
    public Vector3 Acceleration;
    public Vector3 VelocityMax;

    private Color mStartColor = Color.white;
    private Color mTargetColor = Color.white;
    private Transform mTForm;

    private float mRotation = 1.0f;
    private float mRotSpeed = 0f;
    private TextMeshProUGUI mTMesh;
    private float mAlpha = 0;
    private State mState = State.None;

    bool mIsFadingIn = false;
    bool mIsFadingOut = false;
    bool mIsShowing = false;
    float mFadeTimer = 0;
    float mFadeOutTime = 0;
    float mTotalFadeTime = 0;

    void Awake()
    {
        if(mTMesh == null)
        {
            Init();
        }
    }

    private void Init()
    {
        // Resets fade flags, timers and colors so the label starts idle. Init runs from Awake,
        // OnSpawn and SetSpeeds, and each run rolls spin and velocity again. LifeTime itself is
        // kept.
        mIsFadingIn = false;
        mIsFadingOut = false;
        mIsShowing = false;
        mFadeTimer = 0;
        mFadeOutTime = 0;
        mTotalFadeTime = 0;

        mStartColor = Color.white;
        mTargetColor = Color.white;
        mRotation = 1.0f;
        mRotSpeed = 0.0f;
        mAlpha = 0;
        mTForm = null;
        mState = State.None;

        mTMesh = GetComponent<TextMeshProUGUI>();
        mTForm = gameObject.GetComponent<Transform>();

        float ratio = Random.Range(0.0f, 1.0f);

        // mRotSpeedMin and mRotSpeedMax have no initial values, so unless they are set elsewhere
        // the label does not spin.
        mRotSpeed = ratio * mRotSpeedMax + (1 - ratio) * mRotSpeedMin;
        ratio = Random.Range(0.0f, 1.0f);
        // Blends from the current VelocityMin toward VelocityMax, so calling Init again moves the
        // velocity further toward the maximum.
        VelocityMin = ratio * VelocityMax + (1 - ratio) * VelocityMin;
    }

    public void SetText(string pText, bool pReverse = false)
    {
        if (mTMesh == null)
        {
            Init();
        }

        mTMesh.text = pText;
        if (pReverse)
        {
            mRotation = -1.0f;
            VelocityMin.x = -VelocityMin.x;
        }
    }

    public void Fade(bool pFadeIn, float pTimer)
    {
        if (mTMesh == null)
        {
            Init();
        }

        if (pFadeIn)
        {
            gameObject.SetActive(true);

            // Keeps the label's current RGB and animates only alpha, from 0 up to 1.
            mStartColor = mTMesh.color;
            mTargetColor = new Color(mStartColor.r, mStartColor.g, mStartColor.b, 1.0f);
            mStartColor = new Color(mStartColor.r, mStartColor.g, mStartColor.b, 0.0f);
            mTMesh.color = mStartColor;

            mIsFadingIn = true;
            mIsShowing = false;
            mIsFadingOut = false;
            mFadeTimer = pTimer;
            mTotalFadeTime = pTimer;
        }
        else
        {
            // A fade-out is ignored unless the label is fading in or showing, so a label that is
            // idle or already fading out keeps its current fade.
            if (!mIsFadingIn && !mIsShowing)
            {
                return;
            }

            mStartColor = mTMesh.color;
            mTargetColor = new Color(mStartColor.r, mStartColor.g, mStartColor.b, 0.0f);

            mIsFadingIn = false;
            mIsShowing = false;
            mIsFadingOut = true;
            mFadeTimer = pTimer;
            mTotalFadeTime = pTimer;
        }
    }

    void Update()
    {
        if (mIsFadingOut )
        {
            mFadeTimer -= Time.deltaTime;

            // ratio falls from 1 to 0. With a 0.5 s fade and 0.2 s left it is 0.4, which gives 40%
            // start color and 60% target color. A zero fade time ends the fade on the first
            // Update, which then sets the target color outright.
            float ratio = mFadeTimer / mTotalFadeTime;
            mTMesh.color = mStartColor * (ratio) + mTargetColor * (1 - ratio);

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                // The last step can push the timer below zero, so the exact target color is set
                // before the object is hidden.
                mTMesh.color = mTargetColor;

                // Deactivating stops Update until a later Fade(true) reactivates the object.
                gameObject.SetActive(false);
            }
        }else if (mIsShowing)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                Fade(false, mFadeOutTime);
                // The extra 0.1 s lets the fade-out reach zero and deactivate the label before the
                // pool takes it back.
                LeanPool.Despawn(gameObject, mFadeOutTime + 0.1f);
            }
        }else if (mIsFadingIn)
        {
            mFadeTimer -= Time.deltaTime;

            float ratio = mFadeTimer / mTotalFadeTime;
            mTMesh.color = mStartColor * (ratio) + mTargetColor * (1-ratio);

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingIn = false;
                mTMesh.color = mTargetColor;

                // With LifeTime at zero or less, the label stays fully visible with no countdown,
                // and Update never despawns it.
                if(LifeTime > 0)
                {
                    mIsShowing = true;
                    mFadeTimer = LifeTime;
                }
            }
        }
    }

    void FixedUpdate()
    {
        mTForm.Translate(VelocityMin * Time.deltaTime, Space.World);
        VelocityMin -= Acceleration * Time.deltaTime;

        float rot = Time.deltaTime * mRotSpeed * mRotation;
        mTForm.Rotate(new Vector3(0, 0, rot), Space.Self);
    }

    public void SetSpeeds(Vector3 pFallingSpeed, Vector3 pFallingSpeedMax, Vector3 pAcceleration)
    {
        VelocityMin = pFallingSpeed;
        VelocityMax = pFallingSpeedMax;
        Acceleration = pAcceleration;

        Init();
    }

    public void LifeCycle(float pFadeInTime, float pLife, float pFadeOutTime)
    {
        if (mTMesh == null)
        {
            Init();
        }

        // Fade runs before LifeTime and mFadeOutTime are stored. This order is harmless because
        // Update reads them only after the fade-in ends.
        Fade(true, pFadeInTime);
        LifeTime = pLife;
        mFadeOutTime = pFadeOutTime;
    }
    
    public void OnSpawn()
    {
        Init();
    }

    public void OnDespawn()
    {
    }
}
