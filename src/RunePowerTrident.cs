/*
 * Runs the same mana-bar button logic as the shuffle power, here for the trident. Mana refills
 * each unpaused frame, and at 1 a colored trident fades in and animates while a gray one fades
 * out, and "TridentFilled" is raised. A click while full raises "TridentButtonClicked", hides the
 * colored trident and sets the trident cursor. "TridentUsed" empties the bar and shows the gray
 * trident, while "TridentNotUsed" brings the colored one back. Fade shows only the trident image
 * that matches the mana state and deactivates the widget after a fade-out.
 */
using UnityEngine;
public class RunePowerTrident : MonoBehaviour 
{
    public float mManaFillRate = 0.1f;
    public float mBaseScale = 0.75f;

    /// <summary>
    /// mUIObjects must list these six objects in this order for every index to resolve.
    /// </summary>
    enum UIIDs
    {
        Base = 0,
        ManaFill = 1,
        TridentGray = 2,
        TridentColored = 3,
        ImageMask = 4,
        ParticleSystem = 5,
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
    /// <summary>
    /// The bar starts at three quarters, so at the default rate it is ready after 2.5 seconds.
    /// </summary>
    private float mManaFill = 0.75f;

	// Use this for initialization
	void Start () 
    {
        mSpriteRenderer = this.GetComponent<SpriteRenderer>();
        AddEventHandlers();
    }
    void OnDestroy()
    {
        RemoveEventHandlers();
    }
	
	// Update is called once per frame
	void Update () 
    {
        // Fading in/out
        if (true == mIsFadingOut)
        {
            // Deactivation waits for the whole fade-out; a fade-in that arrives before zero clears
            // the flag.
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                this.gameObject.SetActive(false);
            }
        }

        // Hover or Clicks
        Vector3 pMousePos = InputHandlerIc.GetMousePos();
        // The point is flattened to z 0 so its depth does not fail the bounds test.
        pMousePos.z = 0.0f;
        if (false == GameManagerIc.IsGamePaused())
        {
            if (mSpriteRenderer.bounds.Contains(pMousePos) == true)
            {
                if (Input.GetButtonDown("Fire1"))
                {
                    // Clicked
                    this.ActivateTrident();
                }
                else if (mMouseState == MouseState.None)
                {
                    // Mouse Over
                    mMouseState = MouseState.MouseOver;
                    // Entering always records MouseOver; the enlarge and hover particles need a
                    // full bar, and leaving resets the scale either way.
                    if (mManaFill >= 1.0f)
                    {
                        this.DoScale(0.8f, 0.3f, 0.0f);
                        mPsysHover.Play();
                    }
                }
            }
            else if (mMouseState == MouseState.MouseOver)
            {
                // A Click state is not undone on leaving; only the TridentUsed or TridentNotUsed
                // events clear it.
                this.DoScale(mBaseScale, 0.1f, 0.0f);
                mPsysHover.Stop();
                mMouseState = MouseState.None;
            }

            // Mana
            if (mManaFill < 1.0f)
            {
                mManaFill += Time.deltaTime * mManaFillRate;

                GameObject pImageMask = mUIObjects[(int)UIIDs.ImageMask];
                // Each frame starts a short tween toward the fill times 0.95, so 0.75 gives 0.7125
                // and a full bar shows at about 0.95.
                LeanTween.scaleY(pImageMask, mManaFill * 0.95f, Time.deltaTime);

                // Done
                if (mManaFill >= 1.0f)
                {
                    GameEventManagerIc.EnqueueEvent("TridentFilled", "");

                    // Show Trident
                    pImageMask = mUIObjects[(int)UIIDs.TridentColored];
                    LeanTween.alpha(pImageMask, 1.0f, 0.2f);
                    pImageMask.GetComponent<SpriteAnimSimpleIc>().StartAnimating();

                    pImageMask = mUIObjects[(int)UIIDs.TridentGray];
                    LeanTween.alpha(pImageMask, 0.0f, 0.2f);
                    this.DoScale(0.9f, 0.2f, 0.0f);
                    // The delayed return to base scale does not cancel the immediate 0.9 pulse, so
                    // the button pops and then settles.
                    this.DoScale(mBaseScale, 0.1f, 0.2f);
                    if (mMouseState == MouseState.MouseOver)
                    {
                        // Resetting to None lets a still-hovering mouse trigger the full-bar hover
                        // effects on the next frame.
                        mMouseState = MouseState.None;
                    }
                }
            }
        }
	}

    public void ActivateTrident()
    {
        // Mana is not spent here; it stays full until "TridentUsed", and the Click check blocks
        // repeat activations in the meantime.
        if (mManaFill >= 1.0f &&
            mMouseState != MouseState.Click)
        {
            mMouseState = MouseState.Click;

            this.DoScale(0.5f, 0.25f, 0.01f);
            GameEventManagerIc.EnqueueEvent("TridentButtonClicked", "");

            GameObject pPsysGameObject;
            pPsysGameObject = mUIObjects[(int)UIIDs.ParticleSystem];
            ParticleSystem pPsys = pPsysGameObject.GetComponent<ParticleSystem>();
            if (null != pPsys)
            {
                pPsys.Play();
            }

            GameObject pTridentColored = mUIObjects[(int)UIIDs.TridentColored];
            LeanTween.alpha(pTridentColored, 0.0f, 0.2f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Trident);
        }
    }

    private void DoScale(float pScale, float pTimer, float pDelay)
    {
        GameObject pBase = mUIObjects[(int)UIIDs.Base];
        // Only an undelayed scale cancels tweens on the base, which lets a delayed call follow an
        // earlier one.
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
            // The button starts at quarter scale so easeOutBack grows it, overshooting slightly,
            // up to mBaseScale.
            pBaseTransform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
            LeanTween.scale(pBase, new Vector3(mBaseScale, mBaseScale, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);

            UIIDs[] pids = (UIIDs[])System.Enum.GetValues(typeof(UIIDs));
            foreach (UIIDs pID in pids)
            {
                // Only the trident image that matches the mana state is faded in; the skipped one
                // keeps its current alpha, which is 0 after a fade-out.
                if (pID == UIIDs.TridentColored && mManaFill < 1.0f)
                {
                    // Do not show it
                    continue;
                }
                else if (pID == UIIDs.TridentGray && mManaFill >= 1.0f)
                {
                    continue;
                }
                else
                {
                    GameObject pObj = mUIObjects[(int)pID];
                    // Particle objects are played instead of faded; the others go from transparent
                    // white to opaque.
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
            // For example, 0.4 s of fade after a 0.001 s delay deactivates the object after 0.401
            // s.
            mFadeTimer = pTimer + pDelay;
        }
    }

    private void AddEventHandlers()
    {
        // A single handler serves all three events and dispatches on mEventType.
        GameEventManagerIc.AddHandler("TridentUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.AddHandler("TridentNotUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.AddHandler("TridentFillImmediate", new GameEventHandler(GameEventHandler));
    }
    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("TridentUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.RemoveHandler("TridentNotUsed", new GameEventHandler(GameEventHandler));
        GameEventManagerIc.RemoveHandler("TridentFillImmediate", new GameEventHandler(GameEventHandler));
    }

    private void GameEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "TridentUsed")
        {
            mManaFill = 0.0f;

            GameObject pImageMask = mUIObjects[(int)UIIDs.ImageMask];
            LeanTween.scaleY(pImageMask, mManaFill * 0.95f, 0.2f);

            GameObject pTridentGray = mUIObjects[(int)UIIDs.TridentGray];
            LeanTween.alpha(pTridentGray, 1.0f, 0.2f);

            mPsysHover.Stop();
            mMouseState = MouseState.None;
            this.DoScale(mBaseScale, 0.1f, 0.0f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Pointer);
        }
        else if (pEvent.mEventType == "TridentNotUsed")
        {
            mPsysHover.Stop();
            mMouseState = MouseState.None;
            this.DoScale(mBaseScale, 0.1f, 0.0f);

            // The bar is still full, so the colored trident is simply shown again.
            GameObject pTridentColored = mUIObjects[(int)UIIDs.TridentColored];
            LeanTween.alpha(pTridentColored, 1.0f, 0.2f);

            MouseCursorManager.SetMouseCursor(MouseCursorManager.MouseCursorId.Pointer);
        }
        else if (pEvent.mEventType == "TridentFillImmediate")
        {
            if (mManaFill < 1.0f)
            {
                // This sets the bar one frame's increment short of 1, so the next Update with a
                // similar frame time fills it through the normal path. For example, rate 0.1 and
                // 0.02 s frames give 0.998, which the next such frame brings to about 1.
                mManaFill = 1.0f - (Time.deltaTime * mManaFillRate);
            }
        }
    }
}
