/*
 * Runs the active slider board: it checks where blocks may go, moves them, snaps them to grid
 * positions and reports the win. StartGame runs when the manager's fly-in ends; it grows each
 * block in turn, then activates play and calls SliderBoardManager.AnimFinished. SliderObject drags
 * go through TryMoveSlider, which shifts the block, asks the test for that direction for an
 * obstacle and restores the old position if every try is blocked; releases go through
 * SnapToSquare. Blocking is judged by overlapping collider bounds against the other blocks in
 * mAllSliders and the wall colliders, so every static member relies on mInstance being the current
 * board.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SliderController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static entry points and several private checks reach mAllSliders and the
    /// walls through it.
    /// </summary>
    private static SliderController mInstance;

    public Transform mSliderParent;
    public SpriteRenderer mSelfBackground;
    
    /// <summary>
    /// Filled by SliderBoardManager.Init; each collision test scans every entry.
    /// </summary>
    public List<SliderObject> mAllSliders;

    /// <summary>
    /// The left wall here and the two right walls below bound horizontal moves;
    /// CollidesOnRightMovement also treats the winning square as an obstacle.
    /// </summary>
    public BoxCollider2D mLeftCollider;
    public BoxCollider2D mRightCollider1;
    public BoxCollider2D mRightCollider2;
    
    public BoxCollider2D mUpCollider;
    public BoxCollider2D mDownCollider;

    public SliderWinningSquare mWinningSquare;

    /// <summary>
    /// Changed only through PauseUnPause; drags and the win check do nothing while it is false.
    /// </summary>
    public bool mIsActive;

    /// <summary>
    /// Distance per second for MoveSlider, scaled by Time.deltaTime.
    /// </summary>
    public float mMoveSpeed;


    public int mDifficulty;
    /// <summary>
    /// Assigned in StartGame; CollidesOnRightMovement reads it, so rightward drags depend on
    /// StartGame having run.
    /// </summary>
    private BoxCollider2D mWinCollider;

    private void Awake()
    {
        mInstance = this;
    }

    /// <summary>
    /// Staggers the grow-in by 0.05 s per block, each tween lasting 0.5 s. With 10 blocks the last
    /// starts at 0.45 s, aStartAnimTime ends at 0.5 and play starts after 1.0 s, just after the
    /// last tween ends at 0.95 s.
    /// </summary>
    public void StartGame()
    {
        float aStartAnimTime = 0f;
        foreach (SliderObject aSlider in mAllSliders)
        {
            // The delegate captures the foreach variable, which C# scopes per iteration, so each
            // completion enables its own block's collider.
            LeanTween.scale(aSlider.gameObject, Vector3.one, 0.5f).setDelay(aStartAnimTime).setEase(LeanTweenType.easeOutQuart).setOnComplete(
                delegate() {
                    aSlider.mCollider.enabled = true;
                });
            aStartAnimTime += 0.05f;
        }

        mWinCollider = mWinningSquare.GetComponent<BoxCollider2D>();

        StartCoroutine(StartG(0.5f + aStartAnimTime));
    }

    /// <summary>
    /// Activates the board before AnimFinished, so play is already possible when the manager queues
    /// its intro events.
    /// </summary>
    private System.Collections.IEnumerator StartG(float aDelay)
    {
        yield return new WaitForSeconds(aDelay);
        PauseUnPause(true);
        SliderBoardManager.AnimFinished();
    }
    
    public static bool IsSliderControllerActive()
    {
        return mInstance.mIsActive;
    }

    public void PauseUnPause(bool pUnPause)
    {
        mIsActive = pUnPause;
    }

    private void Update()
    {
        // Polled every frame: while mIsWon stays true and the board is active, it calls
        // MoveMade(true) again each frame until the manager's Update deactivates the board after
        // Won.
        if (mWinningSquare.mIsWon && mIsActive)
        {
            Debug.Log("Slider Puzzle Complete!");
            SliderBoardManager.MoveMade(true);
        }
    }

    //check for slider collisions
    private bool CheckForIntersection(Bounds pBound1, Bounds pBound2)
    {        
        // Axis-aligned overlap test with inclusive comparisons, so blocks whose edges just touch
        // count as intersecting.
        return (pBound1.min.x <= pBound2.max.x && pBound1.max.x >= pBound2.min.x) && (pBound1.min.y <= pBound2.max.y && pBound1.max.y >= pBound2.min.y);
    }
    
    /// <summary>
    /// Runs after MoveSlider has already nudged the block right. Any other overlapping block whose
    /// right edge is at or beyond this block's right edge lies ahead and blocks the move, and so
    /// does touching either right wall.
    /// </summary>
    private bool CanMoveRight(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }
            
            if (CheckForIntersection(aSlider.mCollider.bounds, pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.x >= pSlider.mCollider.bounds.max.x)
                {
                    return false;
                }
            }
        }        
        return !((CheckForIntersection(mInstance.mRightCollider1.bounds, pSlider.mCollider.bounds)||CheckForIntersection(mInstance.mRightCollider2.bounds, pSlider.mCollider.bounds)));
    }

    /// <summary>
    /// Same rule as CanMoveRight but with Bounds.Intersects, returning the first obstacle found. It
    /// checks blocks ahead first, then either right wall, then the winning square; null means the
    /// new spot is free.
    /// </summary>
    private GameObject CollidesOnRightMovement(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }

            if (aSlider.mCollider.bounds.Intersects(pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.x >= pSlider.mCollider.bounds.max.x)
                {
                    return aSlider.gameObject;
                }
            }
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mRightCollider1.bounds))
        {
            return mInstance.mRightCollider1.gameObject;
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mRightCollider2.bounds))
        {
            return mInstance.mRightCollider2.gameObject;
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mWinCollider.bounds))
        {
            return mInstance.mWinCollider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Mirror of CanMoveRight: an overlapping block whose right edge is at or left of this block's
    /// right edge lies behind it and blocks a leftward move, as does the left wall.
    /// </summary>
    private bool CanMoveLeft(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }
            
            if (CheckForIntersection(aSlider.mCollider.bounds, pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.x <= pSlider.mCollider.bounds.max.x)
                {
                    return false;
                }
            }
        }
        return !CheckForIntersection(mInstance.mLeftCollider.bounds, pSlider.mCollider.bounds);
    }

    /// <summary>
    /// Returns the first overlapping block whose right edge is at or left of this one's, else the
    /// left wall if touched, else null.
    /// </summary>
    private GameObject CollidesOnLeftMovement(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }

            if (aSlider.mCollider.bounds.Intersects(pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.x <= pSlider.mCollider.bounds.max.x)
                {
                    return aSlider.gameObject;
                }
            }
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mLeftCollider.bounds))
        {
            return mInstance.mLeftCollider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Compares top edges: an overlapping block whose top is at or above this block's top blocks an
    /// upward move, as does the upper wall.
    /// </summary>
    private bool CanMoveUp(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }
            
            if (CheckForIntersection(aSlider.mCollider.bounds, pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.y >= pSlider.mCollider.bounds.max.y)
                {
                    return false;
                }
            }
        }
        return !mInstance.CheckForIntersection(mInstance.mUpCollider.bounds, pSlider.mCollider.bounds);
    }

    /// <summary>
    /// Returns the first overlapping block whose top is at or above this one's, else the upper
    /// wall, else null.
    /// </summary>
    private GameObject CollidesOnUpMovement(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }

            if (aSlider.mCollider.bounds.Intersects(pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.y >= pSlider.mCollider.bounds.max.y)
                {
                    return aSlider.gameObject;
                }
            }
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mUpCollider.bounds))
        {
            return mInstance.mUpCollider.gameObject;
        }
        return null;
    }

    /// <summary>
    /// An overlapping block whose top is at or below this block's top blocks a downward move, as
    /// does the lower wall.
    /// </summary>
    private bool CanMoveDown(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }
            
            if (CheckForIntersection(aSlider.mCollider.bounds, pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.y <= pSlider.mCollider.bounds.max.y)
                {
                    return false;
                }
            }
        }
        return !mInstance.CheckForIntersection(mInstance.mDownCollider.bounds, pSlider.mCollider.bounds);
    }

    /// <summary>
    /// Returns the first overlapping block whose top is at or below this one's, else the lower
    /// wall, else null.
    /// </summary>
    private GameObject CollidesOnDownMovement(SliderObject pSlider)
    {
        foreach (SliderObject aSlider in mInstance.mAllSliders)
        {
            if (aSlider.Equals(pSlider))
            {
                continue;
            }

            if (aSlider.mCollider.bounds.Intersects(pSlider.mCollider.bounds))
            {
                if (aSlider.mCollider.bounds.max.y <= pSlider.mCollider.bounds.max.y)
                {
                    return aSlider.gameObject;
                }
            }
        }
        if (pSlider.mCollider.bounds.Intersects(mInstance.mDownCollider.bounds))
        {
            return mInstance.mDownCollider.gameObject;
        }
        return null;
    }
    
    //slide the slider object
    public static bool MoveSlider(SliderObject pSlider, Vector3 pDirection)
    {
        bool aCanMove = false;

        Vector3 aOldPos = pSlider.transform.position;

        if (pSlider.mHorizontal)
        {            
            if (pDirection.x > 0)
            {
                pSlider.transform.position += pSlider.transform.right * Time.deltaTime * mInstance.mMoveSpeed;
                if (mInstance.CanMoveRight(pSlider))
                {
                    aCanMove = true;
                }
            }
            else if (pDirection.x < 0)
            {
                pSlider.transform.position -= pSlider.transform.right * Time.deltaTime * mInstance.mMoveSpeed;
                if (mInstance.CanMoveLeft(pSlider))
                {
                    aCanMove = true;
                }
            }
        }
        else
        {
            if (pDirection.y > 0)
            {
                pSlider.transform.position += pSlider.transform.up * Time.deltaTime * mInstance.mMoveSpeed;
                if (mInstance.CanMoveUp(pSlider))
                {
                    aCanMove = true;
                }
            }
            else if (pDirection.y < 0)
            {
                pSlider.transform.position -= pSlider.transform.up * Time.deltaTime * mInstance.mMoveSpeed;
                if (mInstance.CanMoveDown(pSlider))
                {
                    aCanMove = true;
                }
            }
        }
        if (!aCanMove)
        {
            pSlider.transform.position = aOldPos;
        }

        return aCanMove;
    }

    /// <summary>
    /// Tries the drag distance along the block's axis, capped at just under half a grid step. On a
    /// collision it retries with half and then a quarter of that. It returns null once a try fits,
    /// leaving the block there, or else the last obstacle found, with the block restored. If
    /// pDirection has no component along the axis, nothing moves and null is returned.
    /// </summary>
    public static GameObject TryMoveSlider(SliderObject pSlider, Vector3 pDirection)
    {
        bool aCanMove = false;
        GameObject aColldingSlider = null;

        Vector3 aOldPos = pSlider.transform.position;

        float aMoveAmmount = 999999.0f;
        float[] aBoardLocs = SliderBoardManager.GetLocationArray("TwoBlockHorizontalX");
        // Half the spacing of the first two columns minus 1: (-236.5 - -353.5) / 2 - 1 = 57.5,
        // kept at least 1, so one drag frame never moves a block more than 57.5.
        float aMaxDist = (aBoardLocs[1] - aBoardLocs[0]) / 2f - 1f;
        if (aMaxDist < 1f)
        {
            aMaxDist = 1f;
        }

        if (pSlider.mHorizontal)
        {
            aMoveAmmount = (Mathf.Abs(pDirection.x));
        }
        else
        {
            aMoveAmmount = (Mathf.Abs(pDirection.y));
        }

        if (aMoveAmmount > aMaxDist)
        {
            aMoveAmmount = aMaxDist;
        }

        // Example: a drag of 80 is capped to 57.5; if that is blocked, 28.75 is tried, then
        // 14.375, and then the loop stops.
        int aMaxMovesToMake = 3;

        while(aMaxMovesToMake > 0 && !aCanMove)
        {
            // Every try starts from the original position, so the halved steps are offsets from
            // there, not added to earlier tries.
            pSlider.transform.position = aOldPos;

            if (pSlider.mHorizontal)
            {
                if (pDirection.x > 0)
                {
                    pSlider.transform.position += pSlider.transform.right * aMoveAmmount;
                    aColldingSlider = mInstance.CollidesOnRightMovement(pSlider);
                    if (aColldingSlider == null)
                    {
                        aCanMove = true;
                    }
                }
                else if (pDirection.x < 0)
                {
                    pSlider.transform.position -= pSlider.transform.right * aMoveAmmount;
                    aColldingSlider = mInstance.CollidesOnLeftMovement(pSlider);
                    if (aColldingSlider == null)
                    {
                        aCanMove = true;
                    }
                }
            }
            else
            {
                if (pDirection.y > 0)
                {
                    pSlider.transform.position += pSlider.transform.up * aMoveAmmount;
                    aColldingSlider = mInstance.CollidesOnUpMovement(pSlider);
                    if (aColldingSlider == null)
                    {
                        aCanMove = true;
                    }
                }
                else if (pDirection.y < 0)
                {
                    pSlider.transform.position -= pSlider.transform.up * aMoveAmmount;
                    aColldingSlider = mInstance.CollidesOnDownMovement(pSlider);
                    if (aColldingSlider == null)
                    {
                        aCanMove = true;
                    }
                }
            }
            --aMaxMovesToMake;
            aMoveAmmount /= 2f;
        }
        
        if (!aCanMove)
        {
            pSlider.transform.position = aOldPos;
        }

        return aColldingSlider;
    }


    /// <summary>
    /// Tweens the block over 0.05 s to the nearest entry of the table for its size and orientation,
    /// comparing its local position along its axis. Example: a two-block horizontal at x = -200 is
    /// 36.5 from -236.5 and 81.5 from -118.5, so it goes to -236.5.
    /// </summary>
    public static void SnapToSquare(SliderObject pSlider)
    {        
        float[] aLocArray;
        float aMousePos;
        if (pSlider.mHorizontal)
        {
            aMousePos = pSlider.gameObject.transform.localPosition.x;
            aLocArray = SliderBoardManager.GetLocationArray(pSlider.mSize == 3 ? "ThreeBlockHorizontalX" : "TwoBlockHorizontalX");
        }
        else
        {
            aMousePos = pSlider.gameObject.transform.localPosition.y;
            aLocArray = SliderBoardManager.GetLocationArray(pSlider.mSize == 3 ? "ThreeBlockVerticalY" : "TwoBlockVerticalY");
        }

        float aClosestValue = 999999f;
        float aChoosenPos = 0f;

        foreach (float aValue in aLocArray)
        {
            float aAbsoluteVal = Mathf.Abs(aValue - aMousePos);
            if (aAbsoluteVal < aClosestValue)
            {
                aClosestValue = aAbsoluteVal;
                aChoosenPos = aValue;
            }
        }
        // The main block may also snap to 353.5, outside the table, when that is strictly closer.
        // At x = 300 the best table value, 235.5, is 64.5 away and 353.5 only 53.5, so the block
        // goes to 353.5.
        if (pSlider.mIsMain)
        {            
            float aExitPos = 353.5f;
            float aExitVal = Mathf.Abs(aExitPos - aMousePos);
            if (aExitVal < aClosestValue)
            {
                aChoosenPos = aExitPos;
            }
        }
        if (pSlider.mHorizontal)
        {
            LeanTween.moveLocalX(pSlider.gameObject, aChoosenPos, 0.05f).setEase(LeanTweenType.easeInOutQuad);
        }
        else
        {
            LeanTween.moveLocalY(pSlider.gameObject, aChoosenPos, 0.05f).setEase(LeanTweenType.easeInOutQuad);
        }
    }

}
