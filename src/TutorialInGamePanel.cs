/*
 * Shows a tutorial help popup with a localized title and description. It animates in and out by
 * tweening the CanvasGroup alpha and RectTransform scale with LeanTween. Update counts down the
 * fade-out time and then deactivates the GameObject. A fade-out runs only if the last fade was a
 * fade-in. The skip toggle stores the skip choice in the play-stats save data and, when ticked,
 * removes the help after a short delay, while Close removes it at once.
 */
using I2.Loc;

using UnityEngine.UI;
using UnityEngine;

public class TutorialInGamePanel : MonoBehaviour
{
    public Text TextTitle;

    public Text TextDescription;

    public Toggle SkipHelpToggle;

    bool mIsFadingIn;
    bool mIsFadingOut;

    /// <summary>
    /// Seconds left before the panel is deactivated, set to duration plus delay on fade-out; for
    /// example, pTimer 0.3 and pDelay 0.2 give 0.5.
    /// </summary>
    float mFadeTimer;

    void Start()
    {
    }

    void Update()
    {
        if (mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0f)
            {
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            AudioManager.PlaySfx("sfx_help_balloon_popup");

            // Stops any running fade-out tweens so they don't fight the new fade-in.
            LeanTween.cancel(gameObject);

            gameObject.SetActive(true);

            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1f, pTimer).setDelay(pDelay);

            RectTransform tScale = gameObject.GetComponent<RectTransform>();
            // Starts at half size, and the scale tween uses 95% of the duration so it settles just
            // before the alpha tween ends.
            tScale.localScale = new Vector3(0.5f, 0.5f, 1f);
            LeanTween.scale(tScale, new Vector3(1f, 1f, 1f), pTimer * 0.95f).setDelay(pDelay).setEase(LeanTweenType.easeInBack);

            mIsFadingIn = true;
            mIsFadingOut = false;
        }
        else if (mIsFadingIn)
        {
            // Reached only when the panel is faded in, so repeated hide calls don't replay the
            // sound or restart the timer.
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0f, pTimer).setDelay(pDelay);

            LeanTween.scale(gameObject.GetComponent<RectTransform>(), new
                Vector3(0.5f, 0.5f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);

            mIsFadingIn = false;
            mIsFadingOut = true;
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void Setup(string pTitle, string pDescription)
    {
        string tTitleTranslated = LocalizationManager.GetTranslation(pTitle, true, 0, true, false, null, null);
        string tDescTranslated = LocalizationManager.GetTranslation(pDescription, true, 0, true, false, null, null);

        // A null or empty translation falls back to showing the raw key passed in.
        if (string.IsNullOrEmpty(tTitleTranslated))
        {
            TextTitle.text = pTitle;
        }
        else
        {
            TextTitle.text = tTitleTranslated;
        }

        if (string.IsNullOrEmpty(tDescTranslated))
        {
            TextDescription.text = pDescription;
        }
        else
        {
            TextDescription.text = tDescTranslated;
        }
    }

    public void SkipAllHelpToggle()
    {
        AudioManager.PlaySfx("ui_button_click_small");

        var mPlayStats = GameManagerIc.GetPlayStats();
        // Stored whether the toggle is on or off, so unticking clears the flag.
        mPlayStats.mPlrSaveData.mHelpIsSkipped = SkipHelpToggle.isOn;

        if (SkipHelpToggle.isOn == true)
        {
            // Locked so the choice can't be undone during the 1.2 second wait before the help is
            // removed.
            SkipHelpToggle.interactable = false;
            LeanTween.delayedCall(1.2f, () =>
            {
                TutorialScript.RemoveHelp();
            });
        }
    }

    public void Close()
    {
        AudioManager.PlaySfx("ui_button_click_small");

        TutorialScript.RemoveHelp();
    }
}
