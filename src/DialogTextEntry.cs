/*
 * A text-entry dialog that collects one line of input and hands it to registered callbacks. It
 * pops in and out like the other Fade-based dialogs. Fade(false) starts the tweens and a timer,
 * and Update deactivates the object once the timer runs out; Update also re-enables the pressed OK
 * button and destroys the object if ToogleDieOnFadeout(true) was called. OK passes the typed text
 * to the callbacks and closes the dialog only on non-empty input, while Cancel closes it and
 * passes string.Empty. Elements are looked up by UIIDs index in mUIObjects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogTextEntry : MonoBehaviour, Fadeable
{
    public delegate void GetEnteredText(string pTextInTextEntry);

    private enum UIIDs
    {
        TextEntry = 0,
        OKButton1 = 1,
        CancelButton = 2,
        MainDialog = 3,
        InstructionText = 4,
        ButtonPanelOKCancel = 5,
        ButtonPanelOK = 6,
        OKButton2 = 7,
        OKButton1Text = 8,
        OKButton2Text = 9, 
        CancelButtonText = 10
    }

    public GameObject[] mUIObjects;

    private GetEnteredText mTextEntryDelegates;

    private bool mIsFadingOut;
    private bool mDieOnFadeout;
    private float mFadeTimer;

    /// <summary>
    /// Stored here; the limit itself is applied to the InputField by SetMaxCharsInInput.
    /// </summary>
    private int mMaxChars = -1;

    /// <summary>
    /// Index into mUIObjects of the OK button disabled during fade-out, or -1 when none is.
    /// </summary>
    private int mPressedButton = -1;

    // Use this for initialization
    void Start () {
        // Focusing the field on start lets the player type without clicking it first.
        InputField _inputField = mUIObjects[(int)UIIDs.TextEntry].GetComponent<InputField>();
        _inputField.Select();
        _inputField.ActivateInputField();
    }
	
	// Update is called once per frame
	void Update () {
		if(mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if(mFadeTimer <= 0.0f)
            {
                // The button is re-enabled only after the dialog is hidden, so the dialog is
                // usable again the next time it fades in.
                if(mPressedButton >= 0)
                {
                    mUIObjects[mPressedButton].GetComponent<Button>().interactable = true;
                    mPressedButton = -1;
                }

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
        if(pFadeIn)
        {
            AudioManager.PlaySfx("sfx_dialog_appears_whoosh", -1, 0.0f);
            this.gameObject.SetActive(true);

            LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform _maindialog = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            _maindialog.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(_maindialog, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            AudioManager.PlaySfx("sfx_dialog_disappears_whoosh", -1, 0.0f);
            LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform _maindialog = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(_maindialog, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

            mIsFadingOut =  true;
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
            AudioManager.PlaySfx("ui_button_click_small", -1, 0.0f);
        }
        catch (Exception _e)
        {
            GenLog.LogError("{0}.OnButtonPressed(): {1}", GetType().FullName, _e.Message);
        }

        if ((UIIDs)pButtonID == UIIDs.OKButton1 || (UIIDs)pButtonID == UIIDs.OKButton2)
        {
            // Prevent user from clicking the button while the fadeout is still in progress
            mPressedButton = pButtonID;
            mUIObjects[mPressedButton].GetComponent<Button>().interactable = false;

            if (mTextEntryDelegates != null)
            {
                InputField _inputField = mUIObjects[(int)UIIDs.TextEntry].GetComponent<InputField>();
                // Callbacks get the text even when it is empty, so they can react to a blank
                // submission while the dialog stays open.
                mTextEntryDelegates(_inputField.text);
                
                // Only fade the dialog out if player entered something
                if(string.IsNullOrEmpty(_inputField.text) == false)
                {
                    Fade(false, 0.2f, 0.1f);
                }
                else
                {
                    // The dialog stays open, so let the player press the button again
                    mUIObjects[mPressedButton].GetComponent<Button>().interactable = true;
                    mPressedButton = -1;
                }
            }
            else
            {
                Fade(false, 0.2f, 0.1f);
            }
        }
        else if((UIIDs)pButtonID == UIIDs.CancelButton)
        {
            Fade(false, 0.2f, 0.1f);

            // Pass an empty string since the user opted to cancel the operation
            if (mTextEntryDelegates != null)
            {
                // Listeners receive the same empty string from an empty OK press, but only Cancel
                // closes the dialog.
                mTextEntryDelegates(string.Empty);
            }
        }
    }

    public void AddDelegate(GetEnteredText pDelegate)
    {
        // Delegates are combined, so a callback added twice is invoked twice per press.
        mTextEntryDelegates += pDelegate;
    }

    public void SetInstructionText(string pText)
    {
        Text _instructionsText = mUIObjects[(int)UIIDs.InstructionText].GetComponent<Text>();
        _instructionsText.text = pText;
    }

    public void SetMaxCharsInInput(int pNum)
    {
        mMaxChars = pNum;
        InputField _input = mUIObjects[(int)UIIDs.TextEntry].GetComponent<InputField>();
        // Zero or negative input becomes 0, which InputField treats as no character limit.
        if(pNum > 0)
        {
            _input.characterLimit = mMaxChars;
        }
        else
        {
            _input.characterLimit = 0;
        }
    }

    public void ToggleCancelButton(bool pEnable)
    {
        // Exactly one of the two button panels is shown: the OK/Cancel panel when pEnable is true,
        // the OK-only panel otherwise.
        mUIObjects[(int)UIIDs.ButtonPanelOKCancel].SetActive(pEnable);
        mUIObjects[(int)UIIDs.ButtonPanelOK].SetActive(!pEnable);
    }

    public void SetButtonText(string pOkButtonText, string pCancelButtonText)
    {
        if(pOkButtonText.Length > 0)
        {
            // Both OK labels get the text, so it is right whichever panel ToggleCancelButton
            // shows; empty strings keep the current labels.
            mUIObjects[(int)UIIDs.OKButton1Text].GetComponent<Text>().text = pOkButtonText;
            mUIObjects[(int)UIIDs.OKButton2Text].GetComponent<Text>().text = pOkButtonText;
        }

        if(pCancelButtonText.Length > 0)
        {
            mUIObjects[(int)UIIDs.CancelButtonText].GetComponent<Text>().text = pCancelButtonText;
        }
    }

}
