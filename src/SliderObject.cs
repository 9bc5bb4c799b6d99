/*
 * Handles pointer input for one block. Hover shows a highlight sprite, and press records the
 * pointer's world position. Each drag frame turns the pointer's change since the last frame into a
 * move along the block's axis through SliderController.TryMoveSlider. A blocked move snaps the
 * block, flashes the obstacle if it is another block and ignores further dragging until the next
 * press. Release snaps the block and, if it moved during the press, reports a move to
 * SliderBoardManager.
 */
using UnityEngine;

public class SliderObject : MonoBehaviour
{
    public SpriteRenderer mSelfRenderer;

    public GameObject mAdditiveRenderer;
    public BoxCollider2D mCollider;
    public int mSize;
    public bool mHorizontal;

    public bool mIsMain;

    /// <summary>
    /// mMouseDown tracks the press, mMouseBeginDrag whether this press has moved the block, and
    /// mSliderIsMoving whether dragging is still allowed after a collision.
    /// </summary>
    private bool mMouseDown;
    private bool mMouseBeginDrag;
    private bool mSliderIsMoving;

    private SpriteRenderer mRendererAdditive;

    private Vector3 mOldPosition = new Vector3(1500f, 1500f, 1500f);

    /// <summary>
    /// Fades the highlight in over 0.1 s and out over the next 0.1 s, then hides it and resets its
    /// colour to white; the cancel stops an earlier hover or flash tween from fighting this one.
    /// </summary>
    private void Flash()
    {
        mAdditiveRenderer.SetActive(true);
        if (mRendererAdditive == null)
        {
            mRendererAdditive = mAdditiveRenderer.GetComponent<SpriteRenderer>();
        }
        mRendererAdditive.color = new Color(1f, 1f, 1f, 0f);
        LeanTween.cancel(mAdditiveRenderer);
        LeanTween.alpha(mAdditiveRenderer, 1f, 0.1f);
        LeanTween.alpha(mAdditiveRenderer, 0f, 0.1f).setDelay(0.1f).setOnComplete(
            delegate()
            {
                mAdditiveRenderer.SetActive(false);
                mRendererAdditive.color = Color.white;
            });
    }

    private void OnMouseEnter()
    {
        if (!mAdditiveRenderer.activeInHierarchy)
        {
            mAdditiveRenderer.SetActive(true);
        }
        if (mRendererAdditive == null)
        {
            mRendererAdditive = mAdditiveRenderer.GetComponent<SpriteRenderer>();
        }
        LeanTween.cancel(mAdditiveRenderer);
        LeanTween.alpha(mAdditiveRenderer, 1f, 0.1f);
    }

    private void OnMouseExit()
    {
        // The highlight stays on while the block is pressed, even if the pointer leaves it.
        if(mAdditiveRenderer.activeInHierarchy && !mMouseDown)
        {
            mAdditiveRenderer.SetActive(false);
        }
    }

    private void OnMouseDown()
    {
        // Stops a snap tween still running so it cannot pull the block away during the new drag.
        if (LeanTween.isTweening(this.gameObject))
        {
            LeanTween.cancel(this.gameObject);
        }

        mOldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // z comes from the sprite's centre, so later drag deltas have no z part.
        mOldPosition = new Vector3(mOldPosition.x, mOldPosition.y, mSelfRenderer.bounds.center.z);

        GameEventManagerIc.EnqueueEvent("SliderClicked", string.Empty);

        mMouseDown = true;
        mSliderIsMoving = true;
        mMouseBeginDrag = false;
    }

    private void OnMouseUp()
    {        
        if (mMouseBeginDrag)
        {
            SliderBoardManager.MoveMade();
        }

        SliderController.SnapToSquare(this);
        if (mAdditiveRenderer.activeInHierarchy)
        {
            mAdditiveRenderer.SetActive(false);
        }
        mMouseDown = false;
        mMouseBeginDrag = false;
    }

    private void OnMouseDrag()
    {
        if (!mMouseDown || !mSliderIsMoving || !SliderController.IsSliderControllerActive())
        {
            return;
        }

        Vector3 aMoveDir = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        aMoveDir = new Vector3(aMoveDir.x, aMoveDir.y, mSelfRenderer.bounds.center.z);

        // Each move is driven by the delta from the previous drag frame, not from the press, and
        // mOldPosition updates even when the move is then rejected.
        Vector3 aOldPos = aMoveDir;
        aMoveDir = aMoveDir - mOldPosition;
        mOldPosition = aOldPos;

        // Frames with no motion along the block's axis are dropped, and the other component is
        // zeroed, so TryMoveSlider sees only on-axis motion.
        if (mHorizontal && Mathf.Abs(aMoveDir.x) < Mathf.Epsilon)
        {
            return;
        }

        if (!mHorizontal && Mathf.Abs(aMoveDir.y) < Mathf.Epsilon)
        {
            return;
        }

        aMoveDir = mHorizontal ? new Vector3(aMoveDir.x, 0, 0) : new Vector3(0, aMoveDir.y, 0);

        GameObject aColldingObject = SliderController.TryMoveSlider(this, aMoveDir);

        if (aColldingObject == null)
        {
            if (!mMouseBeginDrag)
            {
                GameEventManagerIc.EnqueueEvent("SliderMoveBegin", string.Empty);
            }
            mMouseBeginDrag = true;
        }    
        else
        {
            SliderController.SnapToSquare(this);

            // Obstacles such as walls or the winning square carry no SliderObject here only if
            // none is attached; then no flash or obstructed event happens.
            SliderObject aObject = aColldingObject.GetComponent<SliderObject>();
            if (aObject != null)
            {
                aObject.Flash();
                GameEventManagerIc.EnqueueEvent("SlideMoveObstructed", string.Empty);
            }

            // Stays false for the rest of this press; only OnMouseDown sets it back.
            mSliderIsMoving = false;
        }
    }
}
