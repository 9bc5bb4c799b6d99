/*
 * Animates a pooled sprite that spins and drifts under constant acceleration. It grows in while
 * fading in, stays for LifeTime seconds, then shrinks out and returns itself to the pool.
 * SetSpeeds, SetSprite or OnSpawn roll a random spin and velocity through Init. Fade starts the
 * LeanTween alpha and scale tweens and sets the state, Update counts the state timers down, and
 * FixedUpdate moves and rotates the transform. VelocityMin is the live velocity: Init overwrites
 * it with a random blend toward VelocityMax, and FixedUpdate keeps changing it.
 */
using UnityEngine;
using Lean.Pool;

public class EffectMatchMade : MonoBehaviour, IPoolable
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
    public Vector3 VelocityMin;
    public Vector3 Acceleration;
    public Vector3 VelocityMax;

    private SpriteRenderer mRenderer;
    private Transform mTform;

    private float mFadeTimer = 0;
    private float mRotation = 1.0f;
    private float mRotSpeed = 0f;
    private State mState = State.None;

    private void Init()
    {
        mRenderer = gameObject.GetComponent<SpriteRenderer>();
        mTform = gameObject.GetComponent<Transform>();

        float ratio = Random.Range(0.0f, 1.0f);

        // Picks a speed between the two bounds. With ratio 0.25, min 128 and max 256 give 0.25*256
        // + 0.75*128 = 160 degrees per second.
        mRotSpeed = ratio * mRotSpeedMax + (1 - ratio) * mRotSpeedMin;
        ratio = Random.Range(0.0f, 1.0f);
        // Replaces VelocityMin with a point on the line toward VelocityMax, so each Init call
        // blends from whatever VelocityMin holds at that moment.
        VelocityMin = ratio * VelocityMax + (1-ratio)*VelocityMin;
    }

    public void SetSprite(Sprite pSpr, bool pReverse)
    {
        if (mRenderer == null)
        {
            Init();
        }

        mRenderer.sprite = pSpr;
        if (pReverse)
        {
            mRotation = -1.0f;
            // Mirrors horizontal travel along with the spin direction, so a reversed effect both
            // moves and turns the opposite way.
            VelocityMin.x = -VelocityMin.x;
        }
    }

    public void Fade(bool pFadeIn, float pTimer)
    {
        if (pFadeIn)
        {
            mState = State.FadingIn;
            mFadeTimer = pTimer;

            LeanTween.alpha(gameObject, 1.0f, pTimer * 0.8f);
            gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
            LeanTween.scale(gameObject, new Vector3(0.35f, 0.35f, 1.0f), pTimer).setEase(LeanTweenType.easeInQuad);
        }
        else
        {
            mState = State.FadingOut;
            mFadeTimer = pTimer;

            LeanTween.alpha(gameObject, 0.0f, pTimer * 0.9f);
            LeanTween.scale(gameObject, new Vector3(0.1f, 0.1f, 1.0f), pTimer).setEase(LeanTweenType.easeOutQuad);
        }
    }

    void Update()
    {
        if (mState == State.FadingIn)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mState = State.Living;
                mFadeTimer = LifeTime;
            }
        }
        else if (mState == State.Living)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                // Fade(false) switches the state to FadingOut, which Update does not handle, so
                // this despawn is requested once. The 0.52 s delay lets the 0.5 s shrink finish
                // first.
                Fade(false, 0.5f);
                LeanPool.Despawn(gameObject, 0.52f);
            }
        }
    }
    
    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed physics step, so motion advances by
        // one physics step per call.
        mTform.Translate(VelocityMin * Time.deltaTime, Space.World);
        // Velocity drops by Acceleration each step, so a positive Acceleration component slows
        // motion along that axis and then reverses it.
        VelocityMin -= Acceleration * Time.deltaTime;

        float rot = Time.deltaTime * mRotSpeed * mRotation;
        mTform.Rotate(new Vector3(0, 0, rot), Space.Self);
    }

    public void SetSpeeds(Vector3 pFallingSpeed, Vector3 pFallingSpeedMax, Vector3 pAcceleration)
    {
        VelocityMin = pFallingSpeed;
        VelocityMax = pFallingSpeedMax;
        Acceleration = pAcceleration;

        Init();
    }

    public void OnSpawn()
    {
        if (mRenderer == null)
        {
            Init();
        }
    }
    
    public void OnDespawn()
    {
    }
}
