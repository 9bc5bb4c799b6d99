/*
 * Shows a pooled world-space TextMeshPro label that can fade in, hold, fade out and despawn
 * itself, and can pulse its scale once. On spawn it sets its text from the translation of TextKey.
 * On despawn, Init clears the fade and pulse state so the next use starts idle. Fade stores start
 * and target colors, LifeCycle adds the hold and fade-out times, and Update blends by the share of
 * time left. The size pulse that SizeCycle starts runs in the same Update, independent of the fade
 * branches.
 */
using UnityEngine;
using Lean.Pool;
using TMPro;
using I2.Loc;

public class EffectTextMeshText : MonoBehaviour, IPoolable
{
    public string TextKey = "";

    Color mStartColor = Color.white;
    Color mTargetColor = Color.white;

    TextMeshPro mTMesh;

    bool mIsFadingIn = false;
    bool mIsFadingOut = false;
    bool mIsShowing = false;
    float mFadeTimer = 0;
    float mFadeOutTime = 0;
    float mLifeTime = 0;

    float mTotalFadeTime = 0;

    bool mIsSizeCycle = false;
    float mSizeCycleDelay = 0.0f;
    float mSizeCycleTimer = 0;
    float mSizeCycleTotalTime = 0;
    float mSizeCycleAccu = 0;
    Vector3 mSizeCycleScaleOrig = Vector3.zero;

    void Awake()
    {
        mTMesh = GetComponent<TextMeshPro>();
    }
    
    void Init()
    {
        // Resets only the animation state, not the mesh color or scale. The text keeps whatever
        // alpha the last fade left until the next Fade(true) sets it again.
        mIsFadingIn = false;
        mIsFadingOut = false;
        mIsShowing = false;
        mFadeTimer = 0;
        mFadeOutTime = 0;
        mLifeTime = 0;

        mStartColor = Color.white;
        mTargetColor = Color.white;
        mIsSizeCycle = false;
        mSizeCycleDelay = 0f;
        mSizeCycleTimer = 0f;
        mSizeCycleTotalTime = 0f;
        mSizeCycleAccu = 0f;
        mTotalFadeTime = 0f;
    }

    void Update()
    {
        if (mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;

            // ratio falls from 1 to 0. With a 1 s fade and 0.25 s left, the color is 25% start and
            // 75% target.
            float ratio = mFadeTimer / mTotalFadeTime;
            mTMesh.color = mStartColor * (ratio) + mTargetColor * (1 - ratio);

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                mTMesh.color = mTargetColor;

                // Deactivating stops Update until a later Fade(true) activates the object again.
                gameObject.SetActive(false);
            }
        }
        else if (mIsShowing)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                Fade(false, mFadeOutTime);
                // The extra 0.1 s lets the fade-out finish and deactivate the label before the
                // pool takes it back.
                LeanPool.Despawn(gameObject, mFadeOutTime + 0.1f);
            }
        }
        else if (mIsFadingIn)
        {
            mFadeTimer -= Time.deltaTime;

            float ratio = mFadeTimer / mTotalFadeTime;
            mTMesh.color = mStartColor * (ratio) + mTargetColor * (1 - ratio);

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingIn = false;
                mTMesh.color = mTargetColor;

                // With a life of zero or less, the label stays visible, and nothing here despawns
                // it.
                if (mLifeTime > 0)
                {
                    mIsShowing = true;
                    mFadeTimer = mLifeTime;
                }
            }
        }

        if(mIsSizeCycle)
        {
            mSizeCycleDelay -= Time.deltaTime;
            if(mSizeCycleDelay <= 0.0f)
            {
                // -99 marks that the base scale has been captured. The scale at the moment the
                // delay runs out is stored once, and the delay keeps falling below -99, so the
                // capture is not repeated.
                if (mSizeCycleDelay > -99f)
                {
                    mSizeCycleScaleOrig = gameObject.transform.localScale;
                    mSizeCycleDelay = -99f;
                }

                // One full sine period spans the duration. With a 1 s duration at 0.25 s, the sine
                // is 1, which adds 0.1 to x and y and 1 to z.
                float diff = Mathf.Sin((mSizeCycleAccu / mSizeCycleTotalTime) * Mathf.PI * 2);
                Vector3 newScale = mSizeCycleScaleOrig + new Vector3(0.1f, 0.1f, 1.0f) * diff;
                gameObject.transform.localScale = newScale;

                mSizeCycleAccu += Time.deltaTime;

                mSizeCycleTimer += Time.deltaTime;
                if (mSizeCycleTimer >= mSizeCycleTotalTime)
                {
                    // Ends the pulse and restores the captured scale, so the last partial step
                    // leaves no offset.
                    mIsSizeCycle = false;

                    gameObject.transform.localScale = mSizeCycleScaleOrig;
                }
            }
        }
    }
    
    public void Fade(bool pFadeIn, float pTimer)
    {
        if (pFadeIn)
        {
            gameObject.SetActive(true);
            
            mStartColor = mTMesh.color;
            // Keeps the current RGB and animates only alpha, from 0 up to 1.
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
            // A fade-out is ignored unless the label is fading in or showing.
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
    
    public void LifeCycle(float pFadeInTime, float pLife, float pFadeOutTime)
    {
        // Fade starts before the life and fade-out times are stored. This is harmless because
        // Update reads them only after the fade-in ends.
        Fade(true, pFadeInTime);
        mLifeTime = pLife;
        mFadeOutTime = pFadeOutTime;
    }

    public void SizeCycle(float pDuration, float pDelay)
    {
        mIsSizeCycle = true;
        mSizeCycleDelay = pDelay;
        mSizeCycleTimer = 0f;
        mSizeCycleTotalTime = pDuration;
        // Restarts the pulse from a zero phase. The base scale is captured again once the new
        // delay runs out.
        mSizeCycleAccu = 0;
    }

    public void OnSpawn()
    {
        // Replaces the text only when a key is set. The mesh is fetched here if Awake has not
        // cached it yet.
        if (!string.IsNullOrEmpty(TextKey))
        {
            string translation = LocalizationManager.GetTranslation(TextKey);

            if (mTMesh == null)
            {
                mTMesh = GetComponent<TextMeshPro>();
            }

            mTMesh.text = translation;
        }
    }
    
    public void OnDespawn()
    {
        Init();
    }
}
