/*
 * Polls the board and play states each frame, showing the rune powers panel when the board starts
 * playing and hiding it while the board is being removed. Fade passes shorter durations on to the
 * trident and shuffle widgets, scales the panel base, and deactivates this object once a fade-out
 * has run its full time.
 */
using UnityEngine;

public class RunePowersDisplay : MonoBehaviour
{
    enum UIIDs
    {
        DisplayBase = 0,
        TridentBase = 1,
        ShuffleBase = 2,
    };
    public GameObject[] mUIObjects;
    public Vector3 StartPos;
    public Vector3 EndPos;

    public bool mIsShowing;
    private bool mIsFadingOut;
    private bool mDieOnFadeout;
    private float mFadeTimer;

    // Fading UI
    void Update()
    {
        // Fading in/out
        if (false == mIsShowing)
        {
            // mIsShowing gates each direction, so each fade fires once per state change.
            if (BoardManager.GetBoardState() == BoardManager.State.Playing)
            {
                mIsShowing = true;
                this.Fade(true, 0.5f, 0.001f);
            }
        }
        else
        {
            if (PlayHandler.GetPlayState() == PlayHandler.PlayState.RemovingBoard)
            {
                mIsShowing = false;
                this.Fade(false, 0.5f, 0.001f);
            }
        }
        
        if (true == mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                // Once the object is inactive this Update no longer runs, so showing the panel
                // again needs a reactivation or a call to Fade from elsewhere.
                this.gameObject.SetActive(false);
            }
        }
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
		    this.gameObject.SetActive(true);
            mUIObjects[(int)UIIDs.DisplayBase].transform.localScale = Vector3.one;
            mIsFadingOut = false;

            // In the Angkor Campaign the powers appear only from level 2 on; other level sets
            // always show them.
            if (PlayHandler.GetLevelSetName() != "Angkor Campaign" || GameManagerIc.GetCurrentLevel() >= 2)
            {
                RunePowerTrident pTrident = mUIObjects[(int)UIIDs.TridentBase].GetComponent<RunePowerTrident>();
                pTrident.Fade(true, pTimer / 2.0f, pDelay);

                RunePowerShuffle pShuffle = mUIObjects[(int)UIIDs.ShuffleBase].GetComponent<RunePowerShuffle>();
                pShuffle.Fade(true, pTimer / 2.0f, pDelay);
            }
        }
        else
        {
            RunePowerTrident pTrident = mUIObjects[(int)UIIDs.TridentBase].GetComponent<RunePowerTrident>();
            // The children fade over 80% of the time, for example 0.4 s of 0.5 s, so they finish
            // before the panel deactivates.
            pTrident.Fade(false, pTimer * 0.8f, pDelay);

            RunePowerShuffle pShuffle = mUIObjects[(int)UIIDs.ShuffleBase].GetComponent<RunePowerShuffle>();
            pShuffle.Fade(false, pTimer * 0.8f, pDelay);

            GameObject pBase = mUIObjects[(int)UIIDs.DisplayBase];
            LeanTween.scale(pBase, new Vector3(0.50f, 0.50f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
            mIsFadingOut = true;
            mFadeTimer = pTimer + pDelay;
        }
    }
}
