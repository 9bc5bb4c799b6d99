/*
 * A modal message dialog with one OK button that pops in and out with LeanTween. Fade drives both
 * directions. Fading in activates the object, raises the CanvasGroup alpha and grows the main
 * dialog from half scale with an overshoot. Fading out tweens back and arms a timer, which Update
 * counts down before it deactivates, and optionally destroys, the object. UI elements are found by
 * position in mUIObjects, so the inspector array must follow the UIIDs order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogInfo : MonoBehaviour, Fadeable
{
    /// <summary>
    /// Values are indices into mUIObjects, not identifiers of their own.
    /// </summary>
    private enum UIIDs
    {
        OKButton = 0,
        MainDialog = 1,
        InstructionText = 2,
        OKButtonText = 3
    }

    public GameObject[] mUIObjects;

    private bool mIsFadingOut;
    private bool mDieOnFadeout;
    private float mFadeTimer;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
        if (mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOut = false;

                this.gameObject.SetActive(false);

                if (mDieOnFadeout == true)
                {
                    Destroy(this.gameObject, 0.001f);
                }
            }
        }
    }

    public void Fade(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            this.gameObject.SetActive(true);

            LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform _maindialog = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            _maindialog.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(_maindialog, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform _maindialog = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(_maindialog, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

            mIsFadingOut = true;
            // The object stays active until both the delay and the tween have run, e.g. 0.1 + 0.2
            // = 0.3 seconds for an OK press.
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void ToogleDieOnFadeout(bool pDieOnFadeOut)
    {
        mDieOnFadeout = pDieOnFadeOut;
    }

    public void OnButtonPressed(int pButtonID)
    {
        try
        {
            // A failing click sound is only logged, so the button still closes the dialog.
            AudioManager.PlaySfx("ui_button_click_small", -1, 0.0f);
        }
        catch (Exception _e)
        {
            GenLog.LogError("{0}.OnButtonPressed(): {1}", GetType().FullName, _e.Message);
        }

        if ((UIIDs)pButtonID == UIIDs.OKButton)
        {
            Fade(false, 0.2f, 0.1f);
        }
    }

    public void SetInstructionText(string pText)
    {
        Text _instructionsText = mUIObjects[(int)UIIDs.InstructionText].GetComponent<Text>();
        _instructionsText.text = pText;
    }

    public void SetButtonText(string pOkButtonText)
    {
        // An empty string keeps the label set in the scene.
        if (pOkButtonText.Length > 0)
        {
            mUIObjects[(int)UIIDs.OKButtonText].GetComponent<Text>().text = pOkButtonText;
        }
    }
}
