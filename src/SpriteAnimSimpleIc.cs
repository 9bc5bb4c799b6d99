/*
 * Plays a frame-by-frame sprite animation on the SpriteRenderer of the same GameObject, stepping
 * an index through mSprArray with per-mode rules for running past either end. Square uses it for
 * its shine: Setup passes the frames in through SetupSprites, and DoShine starts a Once run with
 * auto-hide turned on. StartAnimating sets the mode, the frame time and the starting index and
 * turns animation on. Update then advances one frame each time SpriteDisplayTime elapses.
 * FinishAnimating lets a looping run play out to an end frame, while StopAnimating halts at once.
 */
using UnityEngine;

public class SpriteAnimSimpleIc : MonoBehaviour {

    public enum SpriteAnimModeIc
    {
        Loop,
        PingPong,
        Once,
        ReverseOnce,
        ReverseLoop,
        ReversePingPong
    }

    public Sprite[] mSprArray;


    public float SpriteDisplayTime = 0.1f;

    /// <summary>
    /// Public, so the inspector value is what the no-argument StartAnimating uses. FinishAnimating
    /// rewrites it at runtime.
    /// </summary>
    public SpriteAnimModeIc AnimMode;

    private SpriteRenderer mSpriteRenderer;
    private float mSpriteChangeTimer;
    private int mCurIx;
    private int mCurIxIncr = 1;     // will help us animate both ways.
    private bool mIsAnimating;

    private bool mAutoSetAlphaToZero;


    void Awake()
    {
        mSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        mSpriteChangeTimer = SpriteDisplayTime;
    }

		// Use this for initialization
		void Start ()
        {
		    	
        }
		
		// Update is called once per frame
		void Update ()
        {
            if (mSprArray != null)
            {
                if (mIsAnimating == true)
                {
                    UpdateSprite(Time.deltaTime);
                }
            }    	
        }

    private void UpdateSprite(float pDt)
    {
        mSpriteChangeTimer -= pDt;

        if (mSpriteChangeTimer <= 0)
        {
            mCurIx += mCurIxIncr;

            // With 2 frames, ping-pong alternates 0,1,0,1: an overflow to 2 lands on 0 and an
            // underflow to -1 lands on 1.
            if (mCurIx > mSprArray.Length - 1)
            {
                if (AnimMode == SpriteAnimModeIc.Loop)
                {
                    mCurIx = 0;
                }
                else if (AnimMode == SpriteAnimModeIc.PingPong || AnimMode == SpriteAnimModeIc.ReversePingPong)
                {
                    mCurIx = mSprArray.Length - 2;      // reason -2 is because we will start
                                                        // decreasing with this frame in next animation step. 
                    mCurIxIncr = -1;
                }
                else if (AnimMode == SpriteAnimModeIc.Once)
                {
                    // Once stops on the last frame. With auto-hide on, the alpha drops to 0, which
                    // is how the shine started by Square.DoShine disappears.
                    mCurIx = mSprArray.Length - 1;

                    mIsAnimating = false;
                    if (mAutoSetAlphaToZero == true)
                        SetAlpha(0);
                }
                
            }
            else if (mCurIx < 0)
            {
                if (AnimMode == SpriteAnimModeIc.PingPong || AnimMode == SpriteAnimModeIc.ReversePingPong)
                {
                    mCurIx = 1;
                    mCurIxIncr = 1;
                }
                else if (AnimMode == SpriteAnimModeIc.ReverseLoop)
                {
                    mCurIx = mSprArray.Length - 1;
                }
                else if (AnimMode == SpriteAnimModeIc.ReverseOnce)
                {
                    mCurIx = 0;

                    mIsAnimating = false;

                    if (mAutoSetAlphaToZero == true)
                        SetAlpha(0);
                }
            }

            // Sanity check
            if (mCurIx < 0)
                mCurIx = 0;
            if (mCurIx > mSprArray.Length - 1)
                mCurIx = mSprArray.Length - 1;


            // The timer is reset rather than carried over, so any time past zero is dropped and at
            // most one frame advances per Update.
            mSpriteChangeTimer = SpriteDisplayTime;

            mSpriteRenderer.sprite = mSprArray[mCurIx];
        } // end mSpriteChangeTimer <= 0
    }


    public void SetupSprites(Sprite[] pSprites)
    {
        mSprArray = pSprites;
        // Fetches the renderer if it is missing, so frames can be assigned before Awake has run.
        // An empty array fails at the index below.
        if (mSpriteRenderer == null)
            mSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();

        mSpriteRenderer.sprite = mSprArray[0];
    }

    /// <summary>
    /// This assumes that there is a sprite animation mSprArray without any problem.
    /// </summary>
    public float StartAnimating(SpriteAnimModeIc pMode, float pTimeBetweenFrames, bool pRandomize)
    {
        // A running animation is not restarted: the call only returns the pass length, and the new
        // mode and frame time are ignored.
        if (mIsAnimating == true)   // no need to worry, it's already animating.
            return (mSprArray.Length * pTimeBetweenFrames);

        // check if there is nothing to animate.
        if (mSprArray.Length == 1)
        {
            // A single frame has nothing to animate, so this returns one frame time and leaves
            // animation off.
            return pTimeBetweenFrames;
        }

        AnimMode = pMode;
        SpriteDisplayTime = pTimeBetweenFrames;

        if (pMode == SpriteAnimModeIc.Loop || pMode == SpriteAnimModeIc.Once || pMode == SpriteAnimModeIc.PingPong)
        {
            mCurIx = 0;
            mCurIxIncr = 1;
        }
        else
        {
            mCurIx = mSprArray.Length - 1;
            mCurIxIncr = -1;
        }

        if (pRandomize == true)
        {
            // Random.Range with int arguments excludes the upper bound, giving 0 to Length-1. The
            // mode's step direction is kept.
            mCurIx = UnityEngine.Random.Range(0, mSprArray.Length);
        }

        mSpriteRenderer.sprite = mSprArray[mCurIx];

        mIsAnimating = true;

        // This is the length of one pass, e.g. 8 frames at 0.1 s gives 0.8 s. The change timer is
        // not reset, so the first switch uses whatever time was left on it.
        return (mSprArray.Length * pTimeBetweenFrames);
    }

    public float StartAnimating()
    {
        // Restarts from the mode's start frame, using the current AnimMode and SpriteDisplayTime,
        // with no randomizing.
        return StartAnimating(AnimMode, SpriteDisplayTime, false);
    }

    /// <summary>
    /// If called while we are looping, the loop ends.
    /// </summary>
    public void FinishAnimating()
    {
        if (mIsAnimating == false)
            return;

        // Turns a looping mode into its one-shot form, so the run stops at the next end it
        // reaches. For example, 4 frames in PingPong at index 2 heading down switch to +1, show 3
        // next, then hold 3 and stop. Once and ReverseOnce are left as they are.
        if (AnimMode == SpriteAnimModeIc.Loop || AnimMode == SpriteAnimModeIc.PingPong)
        {
            AnimMode = SpriteAnimModeIc.Once;
            mCurIxIncr = 1;
        }
        else if (AnimMode == SpriteAnimModeIc.ReverseLoop || AnimMode == SpriteAnimModeIc.ReversePingPong)
        {
            AnimMode = SpriteAnimModeIc.ReverseOnce;
            mCurIxIncr = -1;
        }
    }

    /// <summary>
    /// This is hard stop, it will not wait for the sprite anim to end.
    /// </summary>
    public void StopAnimating()
    {
        // Freezes on the current frame and leaves the index and timer as they are; the next
        // StartAnimating sets a new index.
        mIsAnimating = false;

        if (mAutoSetAlphaToZero == true)
            SetAlpha(0);
    }


    public void SetAlpha(float pAlpha)
    {
        // Fetches the renderer lazily so the alpha can be set even before Awake has run.
        if (mSpriteRenderer == null)
            mSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();

        Color oc = mSpriteRenderer.color;
        Color nc = new Color(oc.r, oc.g, oc.b, pAlpha);
        mSpriteRenderer.color = nc;
    }

    public void AutoSetAlphaToZero(bool pSet)
    {
        mAutoSetAlphaToZero = pSet;
    }

    public bool IsAnimating()
    {
        // Lets callers poll whether a run is still active, e.g. whether a Once run has reached its
        // last frame.
        return mIsAnimating;
    }
}
