/*
 * Animates a found object's copy into its entry in the object list. Fade(true) sets state 1.
 * Update then asks for the matching list entry by the stored "ObjectPickedID", and the
 * "TakeHOGListObjText" reply moves it to state 2. Later states wait for a size pulse, pause 0.4 s,
 * fly to the entry in 0.7 s, fade out and ask for the entry's removal. FixedUpdate runs the pulse
 * and the curved flight, which share timers with Update.
 */
using UnityEngine;

public class HOGSceneObjPicked : HOGSceneOBJI
{
    bool mIsMoving;
    Transform mTform;
    Vector3 mTarget = Vector3.zero;
    Vector3 mStartPos = Vector3.zero;
    Vector3 mDpos = Vector3.zero;
    /// <summary>
    /// Peak sideways offset of the flight arc, in world units, reached halfway through the move.
    /// </summary>
    public float mCurveMagnitude = 60.0f;
    float mMoveTimeTotal = 0.0f;
    float mMoveTimer = 0.0f;

    int mDirX = 1;
    /// <summary>
    /// Starts above mSizeAnimTimeTotal, so no pulse runs until state 1 resets it to zero.
    /// </summary>
    float mSizeAnimTimer = 99.0f;
    public float mSizeAnimTimeTotal = 1.0f;

    /// <summary>
    /// These flags make the request and the removal events go out only once per pick.
    /// </summary>
    bool mRequestedHOGListItem;
    bool mRemovedHOGListItem;

    GameObject mObjHOGListItem;
    TextObjToFind mHOGListItem;
    
    Vector3 mLocalScaleOrig;

    void Start()
    {
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void Update()
    {
        if (mObjData.mState == 1)
        {
            // Saves the current scale before the pulse, so FixedUpdate can scale from it and
            // restore it exactly.
            if (mRequestedHOGListItem == false)
            {
                mRequestedHOGListItem = true;
                string lData = GetUserData("ObjectPickedID");
                GameEventManagerIc.EnqueueEvent("GetHOGListObjByID", new object[] { lData });

                mSizeAnimTimer = 0.0f;
                mLocalScaleOrig = transform.localScale;
            }
        }
        else if (mObjData.mState == 2)
        {
            mObjData.mStateTimer -= Time.deltaTime;

            // State 2 waits until the pulse in FixedUpdate has finished.
            if (mSizeAnimTimer >= mSizeAnimTimeTotal)
            {
                mObjData.mState++;
                mObjData.mStateTimer = 0.4f;
            }

        }
        else if (mObjData.mState == 3)
        {
            mObjData.mStateTimer -= Time.deltaTime;

            if (mObjData.mStateTimer <= 0.0f)
            {
                mObjData.mState++;
                mObjData.mStateTimer = 0.7f;
                // The flight target is the list entry's world origin, which replaces the bounds
                // centre taken from the reply.
                Vector3 aWorldPos = mObjHOGListItem.transform.TransformPoint(Vector3.zero);
                BeginMovement(aWorldPos, mObjData.mStateTimer);
            }
        }
        else if (mObjData.mState == 4)
        {
            mObjData.mStateTimer -= Time.deltaTime;

            if (mObjData.mStateTimer <= 0.0f)
            {
                // The fade-out disables the GameObject when it completes, which also stops Update.
                mObjData.mState++;
                Fade(false, 0.1f, 0.0f);
            }

        }
        else if (mObjData.mState == 5)
        {
            if (mRemovedHOGListItem == false)
            {
                mRemovedHOGListItem = true;
                string lData = GetUserData("ObjectPickedID");
                GameEventManagerIc.EnqueueEvent("RemoveHOGListObjByID", new object[] { lData });
            }
            // The timer is already at or below zero after state 4, so state 6 follows in the same
            // frame. No branch handles state 6.
            mObjData.mStateTimer -= Time.deltaTime;

            if (mObjData.mStateTimer <= 0.0f)
            {
                mObjData.mState++;
            }

        }
    }

    public override void Fade(bool pFadeIn, float pFadeTimer, float pDelay)
    {
        if (pFadeIn == true)
        {
            LeanTween.alpha(gameObject, 1.0f, pFadeTimer).setDelay(pDelay);
            // Fading in also restarts the sequence at state 1.
            mObjData.mState = 1;
            mObjData.mStateTimer = pFadeTimer + 1.0f;
        }
        else
        {
            // Cancelling first stops the scale tween from the flight, so the fade and deactivation
            // are not overridden.
            LeanTween.cancel(gameObject);
            LeanTween.alpha(gameObject, 0.0f, pFadeTimer).setDelay(pDelay).setOnComplete(() =>
            {
                gameObject.SetActive(false);
            } );
        }
    }

    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("TakeHOGListObjText", GameEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("TakeHOGListObjText", GameEventHandler);
    }

    void GameEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "TakeHOGListObjText")
        {
            object[] aEventData = (object[])pEvent.mEventData;
            string lId = (string)aEventData[0];
            string lData = GetUserData("ObjectPickedID");
            // Several picked objects may listen, and only the one whose stored ID matches accepts
            // the reply.
            if (lId == lData)
            {
                mHOGListItem = (TextObjToFind)(aEventData[1]);
                mTarget = mHOGListItem.GetCentre();
                mObjHOGListItem = mHOGListItem.gameObject;
                mObjData.mState = mObjData.mState + 1;
            }
        }
    }

    /// <summary>
    /// Lazily caches the Transform and clears the motion state. BeginMovement calls it on the first
    /// move.
    /// </summary>
    void Init()
    {
        mTform = gameObject.GetComponent<Transform>();

        mStartPos = Vector3.zero;
        mDpos = Vector3.zero;
        mMoveTimeTotal = 0.0f;
        mMoveTimer = 0.0f;
        mIsMoving = false;

        mDirX = 1;
    }

    public void BeginMovement(Vector3 pTarget, float pTime)
    {
        if (mTform == null)
        {
            Init();
        }

        mTarget = pTarget;
        mStartPos = mTform.position;
        // Stores a velocity, so the position is start plus velocity times elapsed time. A pTime of
        // zero would divide by zero.
        mDpos = (mTarget - mStartPos) / pTime;

        // Shrinks the object to one sixth of unit scale over the same time as the flight.
        LeanTween.scale(gameObject, Vector3.one / 6.0f, pTime);

        mIsMoving = true;
        mMoveTimer = 0;
        mMoveTimeTotal = pTime;
    }

    void FixedUpdate()
    {
        if (mSizeAnimTimer < mSizeAnimTimeTotal)
        {
            mSizeAnimTimer += Time.deltaTime;
            // Runs two full cosine cycles over the pulse time, so the scale dips to 0.84 of its
            // original at a quarter and at three quarters, and is back to 1.0 at the middle and at
            // the end.
            float lVal = 2.0f * (mSizeAnimTimer / mSizeAnimTimeTotal) * (2.0f * Mathf.PI);
            float lScale = 0.92f + 0.08f * Mathf.Cos(lVal);
            transform.localScale = mLocalScaleOrig * lScale;

            if (mSizeAnimTimer >= mSizeAnimTimeTotal)
            {
                transform.localScale = mLocalScaleOrig;
            }
        }

        if (mIsMoving == false)
        {
            return;
        }

        mMoveTimer += Time.deltaTime;

        // Snaps to the exact target when time runs out, so frame steps leave no gap.
        if (mMoveTimer >= mMoveTimeTotal)
        {
            mIsMoving = false;
            mTform.position = mTarget;
            return;
        }

        mTform.position = mStartPos + mDpos * mMoveTimer;

        Vector3 aCorrection = Vector3.zero;
        // The sine arc is zero at both ends and peaks at mid-flight. With mCurveMagnitude 60 and
        // mDirX 1, the halfway offset is (-60, +60).
        float aPi = mMoveTimer / mMoveTimeTotal * Mathf.PI;
        aCorrection.y = Mathf.Sin(aPi) * mCurveMagnitude * mDirX;
        aCorrection.x = -Mathf.Sin(aPi) * mCurveMagnitude * mDirX;
        mTform.position += aCorrection;

        // Spins the object at 720 degrees per second while it moves.
        float aRotZ = Time.deltaTime * 2.0f * 360.0f;
        mTform.Rotate(new Vector3(0.0f, 0.0f, aRotZ));

    }
}
