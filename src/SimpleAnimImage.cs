/*
 * Plays a frame-by-frame sprite animation on the UI Image attached to the same GameObject.
 * SetupSprites or the inspector supplies the frames, and StartAnimating picks a mode, a frame time
 * and a starting frame, then turns animation on. Update then advances one frame each time the
 * display timer runs out. The current index and its step direction (+1 or -1) are the shared
 * state, and each mode decides what happens when the index runs past either end. StopAnimating, or
 * the natural end of a Once or ReverseOnce run, switches animation off and can hide the image by
 * zeroing its alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleAnimImage : MonoBehaviour {

    /// <summary>
    /// Loop, Once and PingPong start at index 0 and step +1; the Reverse modes start at the last
    /// index and step -1.
    /// </summary>
    public enum AnimModeImage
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

    private Image mImage;
    private float mSpriteChangeTimer;
    private int mCurIx;
    /// <summary>
    /// The ping-pong modes flip this between +1 and -1 at each end.
    /// </summary>
    private int mCurIxIncr = 1;     // will help us animate both ways.
    private bool mIsAnimating;

    private AnimModeImage mAnimMode;

    private bool mAutoSetAlphaToZero;


    void Awake()
    {
        mImage = gameObject.GetComponent<Image>();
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

            // With 4 frames, ping-pong shows 0,1,2,3,2,1,0,1,...: an overflow to 4 lands on 2 and
            // an underflow to -1 lands on 1, so the end frames are not shown twice in a row.
            if (mCurIx > mSprArray.Length - 1)
            {
                if (mAnimMode == AnimModeImage.Loop)
                {
                    mCurIx = 0;
                }
                else if (mAnimMode == AnimModeImage.PingPong || mAnimMode == AnimModeImage.ReversePingPong)
                {
                    mCurIx = mSprArray.Length - 2;      // reason -2 is because we will start
                                                        // decreasing with this frame in next animation step. 
                    mCurIxIncr = -1;
                }
                else if (mAnimMode == AnimModeImage.Once)
                {
                    // Once holds the last frame, which is assigned again below, and stops.
                    mCurIx = mSprArray.Length - 1;

                    mIsAnimating = false;
                    if (mAutoSetAlphaToZero == true)
                        SetAlpha(0);
                }
                
            }
            else if (mCurIx < 0)
            {
                if (mAnimMode == AnimModeImage.PingPong || mAnimMode == AnimModeImage.ReversePingPong)
                {
                    mCurIx = 1;
                    mCurIxIncr = 1;
                }
                else if (mAnimMode == AnimModeImage.ReverseLoop)
                {
                    mCurIx = mSprArray.Length - 1;
                }
                else if (mAnimMode == AnimModeImage.ReverseOnce)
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

            mImage.sprite = mSprArray[mCurIx];
        } // end mSpriteChangeTimer <= 0
    }


    public void SetupSprites(Sprite[] pSprites)
    {
        mSprArray = pSprites;
        // Shows frame 0 at once. This relies on Awake having cached mImage, and an empty array
        // fails at this index.
        mImage.sprite = mSprArray[0];
    }

    /// <summary>
    /// This assumes that there is a sprite animation mSprArray without any problem.
    /// </summary>
    public float StartAnimating(AnimModeImage pMode, float pTimeBetweenFrames, bool pRandomize)
    {
        // check if there is nothing to animate.
        if (mSprArray.Length == 1)
        {
            // A single frame has nothing to animate, so this returns one frame time and leaves
            // animation off and the mode unchanged.
            return pTimeBetweenFrames;
        }

        mAnimMode = pMode;
        SpriteDisplayTime = pTimeBetweenFrames;

        if (pMode == AnimModeImage.Loop || pMode == AnimModeImage.Once || pMode == AnimModeImage.PingPong)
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
            // Random.Range with int arguments excludes the upper bound, so this gives 0 to
            // Length-1. It replaces the mode's start index but keeps its step direction.
            mCurIx = UnityEngine.Random.Range(0, mSprArray.Length);
        }

        mImage.sprite = mSprArray[mCurIx];

        mIsAnimating = true;

        // This is the length of one pass, e.g. 8 frames at 0.1 s gives 0.8 s. The change timer is
        // not reset here, so the first switch comes after whatever time was left on it.
        return (mSprArray.Length * pTimeBetweenFrames);
    }

    public void StopAnimating()
    {
        mIsAnimating = false;

        if (mAutoSetAlphaToZero == true)
            SetAlpha(0);
    }


    public void SetAlpha(float pAlpha)
    {
        // Fetches the Image lazily so the alpha can be set even before Awake has run.
        if (mImage == null)
            mImage = gameObject.GetComponent<Image>();

        Color oc = mImage.color;
        Color nc = new Color(oc.r, oc.g, oc.b, pAlpha);
        mImage.color = nc;
    }

    public void AutoSetAlphaToZero(bool pSet)
    {
        // When set, the end of a Once or ReverseOnce run and StopAnimating both zero the alpha.
        mAutoSetAlphaToZero = pSet;
    }
}
