/*
 * Refills a mana value each unpaused frame and scales an image mask to match; when the value
 * reaches 1 it shows the shuffle icon, pulses the button and raises "ShuffleFilled". While the bar
 * is full, hovering enlarges the button. A click then raises "ShuffleButtonClicked" and hides the
 * icon. Mana is spent only when a "ShuffleUsed" event comes back, and "ShuffleNotUsed" restores
 * the ready look. Fade shows or hides the whole widget and deactivates it once a fade-out's time
 * has run.
 */
using UnityEngine;

public class RunePowerShuffle : MonoBehaviour
{
    /// <summary>
    /// At 0.1, an empty bar fills in 10 seconds and the starting half bar fills in 5.
    /// </summary>
    public float mManaFillRate = 0.1f;
    public float mBaseScale = 0.75f;

    /// <summary>
    /// These are indices into mUIObjects, so the array must hold these objects in this order; Fade
    /// walks every value.
    /// </summary>
    enum UIIDs
    {
        Base = 0,
        ManaFill = 1,
        Shuffle = 2,
        ImageMask = 3,
        ParticleSystem = 4,
    };

    enum MouseState
    {
        None = 0,
        MouseOver = 1,
        Click = 2,
        UnClick = 3,
    };

    public GameObject[] mUIObjects;
    public ParticleSystem mPsysHover;
    private bool mIsFadingOut;
    private float mFadeTimer;
    private SpriteRenderer mSpriteRenderer;
    private MouseState mMouseState;
    private float mManaFill = 0.5f;
    private SpriteAnimSimpleIc mAnimScript;

    // Use this for initialization
    void Start()
    {
        mSpriteRenderer = this.GetComponent<SpriteRenderer>();
        // The animation lives on the Shuffle icon object. It starts when the bar fills or a
        // shuffle is cancelled, and stops on a click.
        mAnimScript = mUIObjects[(int)UIIDs.Shuffle].GetComponent<SpriteAnimSimpleIc>();
        AddEventHandlers();
    }
    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    // Update is called once per frame
    void Update()
    {
        // Fading in/out
        if (true == mIsFadingOut)
        {
            // A fade-in that arrives before this reaches zero clears mIsFadingOut, so the object
            // is not deactivated.
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                this.gameObject.SetActive(false);
            }
        }

        // Hover or Clicks
        Vector3 pMousePos = InputHandlerIc.GetMousePos();
        pMousePos.z = 0.0f;
        if (false == GameManagerIc.IsGamePaused())
        {
            if (mSpriteRenderer.bounds.Contains(pMousePos) == true)
            {
                if (Input.GetButtonDown("Fire1"))
                {
                    // Clicked
                    this.ActivateShuffle();
                }
                else if (mMouseState == MouseState.None)
                {
                    // Mouse Over
                    mMouseState = MouseState.MouseOver;
                    // Entering the button always sets MouseOver, but the enlarge and hover
                    // particles happen only with a full bar; leaving resets the scale either way.
                    if (mManaFill >= 1.0f)
                    {
                        this.DoScale(0.8f, 0.3f, 0.0f);
                        mPsysHover.Play();
                    }
                }
            }
            else if (mMouseState == MouseState.MouseOver)
            {
                // Only MouseOver is undone here; a Click state lasts until a ShuffleUsed or
                // ShuffleNotUsed event.
                this.DoScale(mBaseScale, 0.1f, 0.0f);
                mPsysHover.Stop();
                mMouseState = MouseState.None;
            }

            // Mana
            if (mManaFill < 1.0f)
            {
                mManaFill += Time.deltaTime * mManaFillRate;

                GameObject pImageMask = mUIObjects[(int)UIIDs.ImageMask];
                // Mask height is the fill times 0.95, so a fill of 0.5 gives a Y scale of 0.475.
                LeanTween.scaleY(pImageMask, mManaFill * 0.95f, Time.deltaTime);

                // Done
                if (mManaFill >= 1.0f)
                {
                    GameEventManagerIc.EnqueueEvent("ShuffleFilled", "");

                    // Show Shuffle
                    pImageMask = mUIObjects[(int)UIIDs.Shuffle];
                    LeanTween.alpha(pImageMask, 1.0f, 0.2f);
                    // The button pulses to 0.9, then a tween delayed 0.2 s returns it to base;
                    // because the second call has a delay, it does not cancel the first.
                    this.DoScale(0.9f, 0.2f, 0.0f);
                    this.DoScale(mBaseScale, 0.1f, 0.2f);
                    if (mMouseState == MouseState.MouseOver)
                    {
                        // Going back to None makes the next frame treat a still-hovering mouse as
                        // a fresh entry with a full bar, so it gets the hover effects.
                        mMouseState = MouseState.None;
                    }
                    mAnimScript.StartAnimating();
                }
            }
        }
    }

    public void ActivateShuffle()
    {
        // The Click check stops repeat clicks while a shuffle is pending; mana is reset only by
        // "ShuffleUsed".
        if (mManaFill >= 1.0f &&
            mMouseState != MouseState.Click)
        {
            mMouseState = MouseState.Click;

            this.DoScale(0.5f, 0.25f, 0.01f);
            GameEventManagerIc.EnqueueEvent("ShuffleButtonClicked", "");

            GameObject pPsysGameObject;
            pPsysGameObject = mUIObjects[(int)UIIDs.ParticleSystem];
            ParticleSystem pPsys = pPsysGameObject.GetComponent<ParticleSystem>();
            if (null != pPsys)
            {
                pPsys.Play();
            }

            GameObject pShuffle = mUIObjects[(int)UIIDs.Shuffle];
            LeanTween.alpha(pShuffle, 0.0f, 0.2f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Shuffle);

            mAnimScript.StopAnimating();
        }
    }

    private void DoScale(float pScale, float pTimer, float pDelay)
    {
        GameObject pBase = mUIObjects[(int)UIIDs.Base];
        // A near-zero delay means the new scale should take over at once, so tweens on the base
        // are cancelled; delayed calls run after earlier ones instead.
        if (pDelay <= 0.0001f)
        {
            LeanTween.cancel(pBase);
        }
        LeanTween.scale(pBase, new Vector3(pScale, pScale, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            this.gameObject.SetActive(true);
            mIsFadingOut = false;

            GameObject pBase = mUIObjects[(int)UIIDs.Base];
            Transform pBaseTransform = pBase.GetComponent<Transform>();
            pBaseTransform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
            LeanTween.scale(pBase, new Vector3(mBaseScale, mBaseScale, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);

            UIIDs[] pids = (UIIDs[])System.Enum.GetValues(typeof(UIIDs));
            foreach (UIIDs pID in pids)
            {
                // Particle objects are played, not faded. All others, including the Shuffle icon
                // whatever the mana level, go from transparent white to opaque.
                GameObject pObj = mUIObjects[(int)pID];
                ParticleSystem pPsys = pObj.GetComponent<ParticleSystem>();
                if (null != pPsys)
                {
                    pPsys.Play();
                }
                else
                {
                    SpriteRenderer pSpriteRenderer = pObj.GetComponent<SpriteRenderer>();
                    if (null != pSpriteRenderer)
                    {
                        pSpriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    }
                    LeanTween.alpha(pObj, 1.0f, pTimer).setDelay(pDelay);
                }
            }
        }
        else
        {
            UIIDs[] pids = (UIIDs[])System.Enum.GetValues(typeof(UIIDs));
            foreach (UIIDs pID in pids)
            {
                GameObject pObj = mUIObjects[(int)pID];
                LeanTween.alpha(pObj, 0.0f, pTimer).setDelay(pDelay);
            }
            mIsFadingOut = true;
            // For example, a 0.4 s fade after a 0.001 s delay deactivates the object after 0.401
            // s.
            mFadeTimer = pTimer + pDelay;
        }
    }

    private void AddEventHandlers()
    {
        // One handler serves all three events and tells them apart by mEventType.
        GameEventManagerIc.AddHandler("ShuffleUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.AddHandler("ShuffleNotUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.AddHandler("ShuffleFillImmediate", new GameEventHandler(GameEventHandler));
    }
    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("ShuffleUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleNotUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.RemoveHandler("ShuffleFillImmediate", new GameEventHandler(GameEventHandler));
    }

    private void GameEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "ShuffleUsed")
        {
            mManaFill = 0.0f;

            GameObject pImageMask = mUIObjects[(int)UIIDs.ImageMask];
            LeanTween.cancel(pImageMask);
            LeanTween.scaleY(pImageMask, mManaFill * 0.95f, 0.2f);

            GameObject pShuffle = mUIObjects[(int)UIIDs.Shuffle];
            // The icon returns to fully opaque even though the bar restarts from zero.
            LeanTween.alpha(pShuffle, 1.0f, 0.2f);

            mPsysHover.Stop();
            mMouseState = MouseState.None;
            this.DoScale(mBaseScale, 0.1f, 0.0f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Pointer);
        }
        else if (pEvent.mEventType == "ShuffleNotUsed")
        {
            mPsysHover.Stop();
            mMouseState = MouseState.None;
            this.DoScale(mBaseScale, 0.1f, 0.0f);

            GameObject pShuffle = mUIObjects[(int)UIIDs.Shuffle];
            LeanTween.alpha(pShuffle, 1.0f, 0.2f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Pointer);

            mAnimScript.StartAnimating();
        }
        else if (pEvent.mEventType == "ShuffleFillImmediate")
        {
            if (mManaFill < 1.0f)
            {
                // This leaves the bar one frame's increment short, so the next Update with a
                // similar frame time finishes it through the normal completion path. For example,
                // rate 0.1 and a 0.02 s frame give 0.998.
                mManaFill = 1.0f - (Time.deltaTime * mManaFillRate);
            }
        }
    }
}
