/*
 * A yes/no dialog that pops in with a scale tween and reports the choice to every delegate added
 * through AddDelegate. A button press disables that button, starts a fade-out and calls the
 * delegates with true for OK or false for Cancel. Update then counts the fade time down. When it
 * reaches zero, Update re-enables the button and deactivates the dialog, and it also destroys the
 * dialog if ToogleDieOnFadeout was set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogYesNo : MonoBehaviour, Fadeable
{
	public delegate void DialogResponse(bool pYes);

    private enum UIIDs
    {
        OKButton,
        CancelButton,
        MainDialog,
        InstructionText,
        OKButtonText,
        CancelButtonText
    }
	public GameObject[] mUIObjects;
	private DialogYesNo.DialogResponse mDialogResponseDelegates;
	private bool mIsFadingOut;
	private bool mDieOnFadeout;
	private float mFadeTimer;
	/// <summary>
	/// Index of the button disabled by the last press, or -1. The button is made interactable again
	/// once the fade-out ends, so a reused dialog works again.
	/// </summary>
	private int mPressedButton = -1;
	private void Start()
	{
	}
	private void Update()
	{
		if (this.mIsFadingOut)
		{
			this.mFadeTimer -= Time.deltaTime;
			if (this.mFadeTimer <= 0f)
			{
				if (this.mPressedButton >= 0)
				{
					this.mUIObjects[this.mPressedButton].GetComponent<Button>().interactable = true;
					this.mPressedButton = -1;
				}
				this.mIsFadingOut = false;
				base.gameObject.SetActive(false);
				if (this.mDieOnFadeout)
				{
					UnityEngine.Object.Destroy(base.gameObject, 0.001f);
				}
			}
		}
	}
	public void Fade(bool pFadeIn, float pTimer, float pDelay)
	{
		if (pFadeIn)
		{
			base.gameObject.SetActive(true);
			LeanTween.alphaCanvas(base.gameObject.GetComponent<CanvasGroup>(), 1f, pTimer).setDelay(pDelay);
			RectTransform mainDialogRect = this.mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
			mainDialogRect.localScale = new Vector3(0.5f, 0.5f, 1f);
			LeanTween.scale(mainDialogRect, new Vector3(1f, 1f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
		}
		else
		{
			LeanTween.alphaCanvas(base.gameObject.GetComponent<CanvasGroup>(), 0f, pTimer).setDelay(pDelay);
			RectTransform mainDialogRect = this.mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
			LeanTween.scale(mainDialogRect, new Vector3(0.5f, 0.5f, 1f), pTimer).setDelay(pDelay);
			this.mIsFadingOut = true;
			// Countdown that Update uses to deactivate the object after the tweens; Fade(false,
			// 0.2f, 0.1f) gives 0.3 s.
			this.mFadeTimer = pTimer + pDelay;
		}
	}
	public void ToogleDieOnFadeout(bool pDieOnFadeOut)
	{
		this.mDieOnFadeout = pDieOnFadeOut;
	}
	public void OnButtonPressed(int pButtonID)
	{
        // A failure to play the click sound is logged and does not stop the button from acting.
        try {
            AudioManager.PlaySfx("ui_button_click_small");
        }
        catch (Exception e) {
            GenLog.LogError( "{0}.OnButtonPressed(): {1}", GetType().FullName, e.Message );
        }
        UIIDs uiIds = (UIIDs)pButtonID;
        // Presses during a fade-out are ignored, so a second click cannot call the delegates
        // again.
        if( mIsFadingOut ) {
            return;
        }
        // IDs other than OKButton and CancelButton do nothing beyond the click sound.
        switch( uiIds ) {
            case UIIDs.OKButton:
                mPressedButton = (int)uiIds;
                mUIObjects[this.mPressedButton].GetComponent<Button>().interactable = false;
                Fade( false, 0.2f, 0.1f );
                // Delegates run after the fade-out has started, while the dialog is still visible.
                if( mDialogResponseDelegates != null ) {
                    mDialogResponseDelegates( true );
                }
                break;
            case UIIDs.CancelButton:
                mPressedButton = (int)uiIds;
                mUIObjects[this.mPressedButton].GetComponent<Button>().interactable = false;
                Fade( false, 0.2f, 0.1f );
                if( mDialogResponseDelegates != null ) {
                    mDialogResponseDelegates( false );
                }
                break;
        }
	}
	public void AddDelegate(DialogYesNo.DialogResponse pDelegate)
	{
		this.mDialogResponseDelegates = (DialogYesNo.DialogResponse)System.Delegate.Combine(this.mDialogResponseDelegates, pDelegate);
	}
	public void SetInstructionText(string pText)
	{
		Text instructionText = this.mUIObjects[(int)UIIDs.InstructionText].GetComponent<Text>();
		instructionText.text = pText;
	}
	/// <summary>
	/// Both texts must be non-null. An empty string keeps that button's current label.
	/// </summary>
	public void SetButtonText(string pOkButtonText, string pCancelButtonText)
	{
		if (pOkButtonText.Length > 0)
		{
			this.mUIObjects[(int)UIIDs.OKButtonText].GetComponent<Text>().text = pOkButtonText;
		}
		if (pCancelButtonText.Length > 0)
		{
			this.mUIObjects[(int)UIIDs.CancelButtonText].GetComponent<Text>().text = pCancelButtonText;
		}
	}
}
