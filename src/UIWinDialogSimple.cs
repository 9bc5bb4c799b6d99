/*
 * Runs a victory dialog's reveal sequence and closes it on a button press. Show starts a fade-in
 * tween, and Update then runs a timed state machine: it plays one star animation per earned star,
 * then counts the score up, then goes idle. While the dialog is open, Update also spins two
 * background stars and pulses the title every frame. Fade also drives the close: a fade-out timer
 * deactivates the object and can destroy it. The score-scroll loop sound is stopped in several
 * places so it never outlives the count.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWinDialogSimple : MonoBehaviour, Fadeable
{
    /// <summary>
    /// Indexed by the UIIDs enum values, so the array order must match that enum.
    /// </summary>
    public GameObject[] mUIObjects;

    int mAnimatingStar = 99;

    bool mIsFadingOut;
    bool mDieOnFadeout;

    float mFadeTimer;
    float mStarAnimTimer;
    bool mStarAnimActive;

    int mStarsTotal;
    float mStateChangeTimer;
    float mStateChangeTimer2;
    /// <summary>
    /// Also sets how long the icon pulses and how long the ScoreAnim state lasts, through
    /// mStateChangeTimer2.
    /// </summary>
    float mCounterTime = 0.8f; //How long to wait before shutting down the counter.

    float mShownScore;
    int mCurScore;
    int mDiffScore;

    float mIconAnimTime;
    float mIconAnimTimeAccu;
    Transform mIconTform;

    int mScoreTotal;

    State mState = State.FadingIn;
    State mNextState = State.FadingIn;

    float mRotateScale = 1.0f;

    Transform m_bgStar1Tform;
    Transform m_bgStar2Tform;
    Transform mStarTform;
    Transform m_titleTform;
    float m_titleTime;

	AudioSource mScrollingSfx = null;

    /// <summary>
    /// Must run before the first Update, because Update rotates and scales the transforms cached
    /// here on every frame.
    /// </summary>
    public void Show(int pStarsTotal, int pScoreTotal, float pFadeTime)
    {
        Fade(true, pFadeTime, 0.0f);
        // The extra 0.1 s makes the FadingIn state end slightly after the dialog tweens have
        // finished.
        mFadeTimer += 0.1f;

        m_bgStar1Tform = mUIObjects[(int)UIIDs.ImgBgStar1].GetComponent<Transform>();
        m_bgStar2Tform = mUIObjects[(int)UIIDs.ImgBgStar2].GetComponent<Transform>();
        m_titleTform = mUIObjects[(int)UIIDs.TextTitle].GetComponent<Transform>();

        mStarsTotal = pStarsTotal;
        mScoreTotal = pScoreTotal;

		AudioManager.PlayMusic ("VictoryMusic", false, 0.0f);
		AudioManager.Fade ("VictoryMusic", 0.5f, false, 0.0f);
    }

    void OnDestroy()
    {
        try
        {
    		AudioManager.StopMusicSfx("sfx_score_scroll");
    	}
    	catch (System.Exception)
    	{
    	}
    }


    void Update()
    {
        if(mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;
                gameObject.SetActive(false);
                if(mDieOnFadeout)
                    Destroy(gameObject, 0.001f);
            }
        }

        // WaitStateChange holds for mStateChangeTimer, then switches to mNextState and reloads the
        // timer with mStateChangeTimer2, which is the duration ScoreAnim counts down.
        if(mState == State.WaitStateChange)
        {
            mStateChangeTimer -= Time.deltaTime;
            if(mStateChangeTimer <= 0.0f)
            {
                mState = mNextState;
                mStateChangeTimer = mStateChangeTimer2;
            }
        }
        else if(mState == State.FadingIn)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                // With zero stars the star animation is skipped and the score count starts
                // directly.
                if(mStarsTotal > 0)
                {
                    mState = State.StarAnim;
                    mAnimatingStar = 0;
                    mStarAnimActive = true;
                    AnimateStar(mAnimatingStar, 0.35f);
                }
                else
                {
                    BeginUpdateScore();

                    mStateChangeTimer = 0.1f;
                    mState = State.WaitStateChange;
                    mNextState = State.ScoreAnim;
                }
            }
        }
        else if(mState == State.StarAnim)
        {
            if(mAnimatingStar < mStarsTotal)
            {
                if(mStarAnimActive)
                {
                    // mRotateScale is negative, so over mStarAnimTimer this undoes the 240° turn
                    // applied in AnimateStar. The exact identity reset below removes any leftover
                    // angle from frame timing.
                    mStarTform.Rotate(new Vector3(0.0f, 0.0f, Time.deltaTime * mRotateScale), Space.Self);

                    mStarAnimTimer -= Time.deltaTime;
                    if(mStarAnimTimer <= 0.0f)
                    {
                        mStarAnimActive = false;
                        mStarTform.localRotation = Quaternion.identity;
                    }
                }
                else
                {
                    // A star is finished only on the frame after its timer expires. That frame
                    // advances to the next star, or starts the score count after the last one.
                    mAnimatingStar++;
                    if(mAnimatingStar == mStarsTotal)
                    {
                        BeginUpdateScore();

                        mStateChangeTimer = 0.1f;
                        mState = State.WaitStateChange;
                        mNextState = State.ScoreAnim;
                    }
                    else
                    {
                        mStarAnimActive = true;
                        AnimateStar(mAnimatingStar, 0.35f);
                    }
                }
            }
        }
        else if(mState == State.ScoreAnim)
        {
            mStateChangeTimer -= Time.deltaTime;
            // Runs before the timer is reloaded, so the frame that ends the count writes the total.
            UpdateScore(Time.deltaTime);
            if(mStateChangeTimer <= 0.0f)
            {
                // Idle has no handling, so the sequence stops there until OnClick closes the
                // dialog.
                mStateChangeTimer = 0.105f;
                mState = State.WaitStateChange;
                mNextState = State.Idle;
            }
        }

        // The two background stars counter-rotate at 4 °/s and -2 °/s, and the title scale
        // oscillates between 0.9 and 1.1.
        float tRotAngle = Time.deltaTime * 4.0f;
        m_bgStar1Tform.Rotate(new Vector3(0.0f, 0.0f, tRotAngle), Space.Self);
        m_bgStar2Tform.Rotate(new Vector3(0.0f, 0.0f, -tRotAngle * 0.5f), Space.Self);
        m_titleTime += Time.deltaTime;
        float tScale = (1.0f + 0.1f * Mathf.Sin(m_titleTime));
        m_titleTform.localScale = new Vector3(tScale, tScale, 1.0f);

        // The score icon pulses between 0.8 and 1.0 scale for mCounterTime seconds. It is then
        // restored to scale 1, and the looping scroll sound is stopped.
        if(mIconAnimTime > 0.0f)
        {
            mIconAnimTime -= Time.deltaTime;
            if(mIconAnimTime <= 0.0f)
            {
                mIconTform.localScale = Vector3.one;
                mIconAnimTimeAccu = 0.0f;
				if (mScrollingSfx != null)
				{
					if (AudioManager.IsInitialized())
					{
						AudioManager.StopMusicSfx("sfx_score_scroll");
					}
					mScrollingSfx = null;
				}
            }
            else
            {
                mIconAnimTimeAccu += Time.deltaTime * 16.0f;
                tScale = (0.9f + 0.1f * Mathf.Sin(mIconAnimTimeAccu));
                mIconTform.localScale = new Vector3(tScale, tScale, 1.0f);
            }
        }
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if(pFadeIn)
        {
			try {
				if (AudioManager.IsInitialized()) {
					AudioManager.PlaySfx("sfx_level_stats_fadein", -1, 0.0f);
				}
			} catch (System.Exception) {
			}


            gameObject.SetActive(true);
            // mFadeTimer below is what the FadingIn state counts down before the stars begin.
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, pTimer).setDelay(pDelay);

            RectTransform uiRt = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            uiRt.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            // The dialog grows from half size over 95% of the fade, so it settles slightly before
            // the alpha tween ends.
            LeanTween.scale(uiRt, new Vector3(1.0f, 1.0f, 1.0f), pTimer * 0.95f).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);

            mFadeTimer = pTimer + pDelay;
        }
        else
        {
            // Stops the score-scroll loop, so closing mid-count does not leave it playing.
            if (mScrollingSfx != null)
            {
				if (AudioManager.IsInitialized()) {
					AudioManager.StopMusicSfx("sfx_score_scroll");
				}
                mScrollingSfx.Stop();
                mScrollingSfx = null;
            }

			if (AudioManager.IsInitialized()) {
				AudioManager.PlaySfx("sfx_level_stats_fadeout", -1, 0.0f);
			}

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, pTimer * 0.9f).setDelay(pDelay); //We need to fade faster that the window closes.

            RectTransform uiRt = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(uiRt, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeInBack);

            // Update deactivates the object when mFadeTimer reaches zero, which covers the delay
            // plus the full scale tween.
            mIsFadingOut = true;
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void ToogleDieOnFadeout(bool pDieOnFadeOut)
    {
        mDieOnFadeout = pDieOnFadeOut;
    }

    public void AnimateStar(int aStarNum, float pFadeTime)
    {
        mStarAnimTimer = pFadeTime;

        // Relies on ImgStar1..ImgStar3 being consecutive enum values, so aStarNum 0, 1 and 2
        // select the three stars.
        GameObject tStarObj = mUIObjects[(int)UIIDs.ImgStar1 + aStarNum];
        mStarTform = tStarObj.GetComponent<Transform>();
        mStarTform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
        float tRotateAngle = 240.0f;
        mStarTform.Rotate(new Vector3(0.0f, 0.0f, tRotateAngle), Space.Self);
        // For example, with pFadeTime 0.35 this is about -685.7 °/s, which returns the star to 0°
        // in 0.35 s.
        mRotateScale = -tRotateAngle / pFadeTime;

        CanvasGroup uiCg = tStarObj.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(uiCg, 1, pFadeTime * 0.8f);

        RectTransform uiRt = tStarObj.GetComponent<RectTransform>();
        LeanTween.scale(uiRt, new Vector3(1.2f, 1.2f, 1.0f), pFadeTime * 0.96f).setEase(LeanTweenType.easeInQuad);
        // The zoom back from 1.2 to 1.0 starts once pFadeTime has passed. With pFadeTime 0.35 it
        // lasts about 0.064 s.
        float tZoomOutTime = pFadeTime / 1.1f * 0.2f;
        LeanTween.scale(uiRt, new Vector3(1.0f, 1.0f, 1.0f), tZoomOutTime).setEase(LeanTweenType.easeOutQuad).setDelay(pFadeTime);

		if (AudioManager.IsInitialized()) {
			AudioManager.PlaySfx("sfx_star_appears", -1, 0.0f);
		}
    }

    public void BeginUpdateScore()
    {
        Text uiText = mUIObjects[(int)UIIDs.TextScore].GetComponent<Text>();
        mCurScore = mScoreTotal;
        // The rate is in points per second, measured from whatever mShownScore already holds. For
        // example, 1000 points from 0 gives 1250 per second, reaching about 1000 after 0.8 s. The
        // int cast can leave the count a little short, which the final write of the exact total
        // covers.
        mDiffScore = (int)((mCurScore - mShownScore) / mCounterTime);
        mIconAnimTime = mCounterTime;
        // The pulsed icon is the TextScore object's transform, while UpdateScore writes its digits
        // into the Score object's Text.
        mIconTform = uiText.GetComponent<Transform>();

        mStateChangeTimer2 = mCounterTime;

		if (AudioManager.IsInitialized()) {
			mScrollingSfx = AudioManager.PlaySfxLooped("sfx_score_scroll", 0.0f);
		}
    }

    public void UpdateScore(float pDt)
    {
        Text uiText = mUIObjects[(int)UIIDs.Score].GetComponent<Text>();
        // While time remains, shows the truncated running value. Once the timer has run out, shows
        // the exact total.
        if(mStateChangeTimer > 0.0f)
        {
            mShownScore += mDiffScore * pDt;
            uiText.text = ((int)mShownScore).ToString();
        }
        else
        {
            uiText.text = mCurScore.ToString();
        }
    }

    public void OnClick(int pId)
    {
		if (AudioManager.IsInitialized()) {
			AudioManager.PlaySfx("ui_button_click_big", -1, 0.0f);
		}

        Fade(false, 0.3f, 0.0f);

        // Id 1 exits the game, and any other id continues with the tower update result as the
        // event payload. The dialog fades out in both cases.
        if (pId == 1) {
			GameEventManagerIc.EnqueueEvent("WinDialogExitGame", "windialog");
		} else {
			GameEventManagerIc.EnqueueEvent("WinDialogContinueGame", TowerGenerator.UpdateAndScrollTower(true));
		}
    }


    enum UIIDs
    {
        MainDialog,
        Score,
        StarBase,
        TextScore,
        TextTitle,
        ImgBgStar1,
        ImgStar1,
        ImgStar2,
        ImgStar3,
        ImgBgStar2
    };

    enum State
    {
        WaitStateChange,
        FadingIn,
        StarAnim,
        ScoreAnim,
        Idle
    };
}
