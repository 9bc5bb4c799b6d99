/*
 * Animates a walking sprite. Frames cycle every TimePerFrame, and while walking it moves through
 * WalkPath one point per WalkTimePerStep, shrinking as it climbs. ExecuteAction events whose data
 * is walker fade it in or out and start or stop the walk. After the last point it stops animating
 * and fades out.
 */
using Lean.Pool;
using UnityEngine;

public class ManWalking : MonoBehaviour {
    public float TimePerFrame = 0.1f;
    public Sprite[] WalkingSprites;
    public float WalkTimePerStep = 1.0f;
    public Vector3[] WalkPath;

    float mWalkAnimTimer;
    int mCurIx;
    SpriteRenderer mRend;

    bool mWalking;
    bool mWalkAnimPlaying = true;
    int mWalkIx;
    float mWalkTimer;

    Vector3 mLocalScaleOld = Vector3.one;

    void Start() {
        mWalkAnimTimer = TimePerFrame;
        mRend = gameObject.GetComponent<SpriteRenderer>();

        AddEventHandlers();
    }
    void OnDestroy() { RemoveEventHandlers(); }

    void Update() {
        if (mWalkAnimPlaying) {
            mWalkAnimTimer -= Time.deltaTime;
            if (mWalkAnimTimer <= 0.0f) {
                mWalkAnimTimer = TimePerFrame;

                ++mCurIx;
                if (mCurIx > WalkingSprites.Length - 1) mCurIx = 0;
                mRend.sprite = WalkingSprites[mCurIx];
            }
        }
        if (mWalking) {
            mWalkTimer -= Time.deltaTime;
            // LeanTween.cancel drops every tween on this object, including a running fade, before
            // the next step starts.
            if (mWalkTimer < 0.0f) {
                LeanTween.cancel(gameObject);
                LeanTween.moveLocal(gameObject, WalkPath[mWalkIx], WalkTimePerStep);

                mWalkTimer = WalkTimePerStep;

                ++mWalkIx;
                // The fade-out starts together with the move to the final point, not after it.
                if (mWalkIx > WalkPath.Length-1) {
                    mWalking = false;
                    ToggleWalkAnim(false);
                    Fade(false, 0.1f);
                }
            }

            // scale the walker by its height
            const float CLOUD_SPRITE_OFFSET = 352.0f;

            Vector3 aWalkerPos = transform.localPosition;
            // Example: at y 352 the scale is 1, at y 307 it is 0.75 and at y 262 it is 0.5, each
            // multiplied by the scale held at walk start; above 352 the factor grows past 1.
            float lerpAmt = (Mathf.Abs(CLOUD_SPRITE_OFFSET) - Mathf.Abs(aWalkerPos.y)) / 90.0f;

            float curScale = 1.0f - (lerpAmt * 0.5f);
            transform.localScale = mLocalScaleOld * curScale;
        }
    }

    public void ToggleWalk(bool pTurnOn) {
        mWalking = pTurnOn;
        if (pTurnOn) {
            mWalkTimer = 0.0f;
            mWalkIx = 0;

            // Saved so that the height scaling multiplies a fixed base instead of compounding
            // every frame.
            mLocalScaleOld = transform.localScale;

            AudioManager.PlaySfx("sfx_footsteps_ground", -1, 0.5f);
        }
    }
    public void ToggleWalkAnim(bool pTurnOn) { mWalkAnimPlaying = pTurnOn; }

    public void Fade(bool pFadeIn, float pFadeTime, float pDelay = 0.0f) {
        if (pFadeIn) LeanTween.alpha(gameObject, 1.0f, pFadeTime).setDelay(pDelay);     // fade in
        else LeanTween.alpha(gameObject, 0.0f, pFadeTime).setDelay(pDelay);
    }

    void AddEventHandlers() { GameEventManagerIc.AddHandler("ExecuteAction", GameEventHandler); }
    void RemoveEventHandlers() { GameEventManagerIc.RemoveHandler("ExecuteAction", GameEventHandler); }
    void GameEventHandler(GameEventIc pEvent) {
        if (pEvent.mEventType == "ExecuteAction") {
            object[] aData = (object[])pEvent.mEventData;
            string action = (string)aData[0];
            string data = (string)aData[1];
            if (data != "walker") return;

            if (action == "fadein") {
                Fade(true, 0.1f);
                // If the walk is already running, the next step waits 0.2 s, which gives the 0.1 s
                // fade time to finish before LeanTween.cancel.
                mWalkTimer = 0.2f;
            }
            else if (action == "fadeout") Fade(false, 0.1f);
            else if (action == "startwalk") { ToggleWalk(true); ToggleWalkAnim(true); }
            else if (action == "endwalk") { ToggleWalk(false); ToggleWalkAnim(false); }
        }
    }
}
