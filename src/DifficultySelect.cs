using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A choice panel shown before the first game (difficulty: 0 casual / 1 expert; ending mode:
/// 0 moves / 1 time / 2 endless). The player turns one toggle on and presses the confirm button,
/// whose onClick calls OnConfirmPressed; the panel then fades out and DifficultySelected is true
/// until the next fade in.
/// </summary>
public class DifficultySelect : MonoBehaviour
{
    /// <summary>
    /// In choice order: the index of the toggle that is on is the choice.
    /// </summary>
    public List<Toggle> mToggles;

    private bool mDifficultySelected;
    private bool mIsFadingOut;
    private float mFadeTimer;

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
        CanvasGroup lCanvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (pFadeIn)
        {
            mDifficultySelected = false;
            mIsFadingOut = false;
            gameObject.SetActive(true);
            lCanvasGroup.alpha = 0f;
            lCanvasGroup.interactable = true;
            lCanvasGroup.blocksRaycasts = true;
            LeanTween.alphaCanvas(lCanvasGroup, 1f, pTimer).setDelay(pDelay);
        }
        else
        {
            lCanvasGroup.interactable = false;
            lCanvasGroup.blocksRaycasts = false;
            LeanTween.alphaCanvas(lCanvasGroup, 0f, pTimer).setDelay(pDelay);
            mIsFadingOut = true;
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void OnConfirmPressed()
    {
        AudioManager.PlaySfx("ui_button_click_small");
        mDifficultySelected = true;
        Fade(false, 0.2f, 0.1f);
    }

    public bool DifficultySelected()
    {
        return mDifficultySelected;
    }

    /// <summary>
    /// The first toggle that is on; 0 when none is.
    /// </summary>
    public int GetToggleSelectedIx()
    {
        for (int i = 0; i < mToggles.Count; i++)
        {
            if (mToggles[i].isOn)
            {
                return i;
            }
        }
        return 0;
    }
}
