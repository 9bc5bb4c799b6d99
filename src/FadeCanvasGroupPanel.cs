/*
 * Fades a panel in or out with tweens on the CanvasGroup alpha of element 0 and the scale of
 * element 1, each used only if present and non-null. After each call, Update counts down pTimer
 * plus pDelay. After a fade-out, the countdown deactivates this object and destroys it if asked.
 * After a fade-in, it marks the panel as fully shown so that further fade-in calls are ignored.
 */
using System;
using UnityEngine;

public class FadeCanvasGroupPanel : MonoBehaviour
{
    private enum UIIDs
    {
        DialogBase,
        MainDialog
    }
	public GameObject[] mUIObjects;
	private bool mIsFadingOut;
	private bool mDieOnFadeout;
	private float mFadeTimer;
	/// <summary>
	/// True once a fade-in's countdown ends; cleared by a fade-out.
	/// </summary>
	private bool mFadedIn;
	private void Update()
	{
		if (this.mIsFadingOut)
		{
			this.mFadeTimer -= Time.deltaTime;
			if (this.mFadeTimer <= 0f)
			{
				this.mIsFadingOut = false;
				base.gameObject.SetActive(false);
				if (this.mDieOnFadeout)
				{
					UnityEngine.Object.Destroy(base.gameObject, 0.001f);
				}
			}
		}
		else if (this.mFadeTimer > 0f)
		{
			this.mFadeTimer -= Time.deltaTime;
			if (this.mFadeTimer <= 0f)
			{
				this.mFadedIn = true;
			}
		}
	}
	public void ToogleDieOnFadeout(bool pDieOnFadeOut)
	{
		this.mDieOnFadeout = pDieOnFadeOut;
	}
	public void Fade(bool pFadeIn, float pTimer, float pDelay)
	{
		if (pFadeIn)
		{
			// Only a finished fade-in blocks a repeat. A call while a fade-in is still running
			// restarts it from zero alpha.
			if (this.mFadedIn)
			{
				return;
			}
			if (this.mUIObjects.Length > 0)
			{
				GameObject dialogBase = this.mUIObjects[(int)UIIDs.DialogBase];
				if (dialogBase != null)
				{
					dialogBase.SetActive(true);
					CanvasGroup dialogGroup = dialogBase.GetComponent<CanvasGroup>();
					dialogGroup.alpha = 0f;
					LeanTween.alphaCanvas(dialogGroup, 1f, pTimer).setDelay(pDelay);
				}
			}
			if (this.mUIObjects.Length > 1)
			{
				GameObject mainDialog = this.mUIObjects[(int)UIIDs.MainDialog];
				if (mainDialog != null)
				{
					RectTransform mainDialogRect = mainDialog.GetComponent<RectTransform>();
					mainDialogRect.localScale = new Vector3(0.5f, 0.5f, 1f);
					LeanTween.scale(mainDialogRect, new Vector3(1f, 1f, 1f), pTimer * 0.95f).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
				}
			}
			// Cancels any pending deactivation from a fade-out still in progress.
			this.mIsFadingOut = false;
			// For example, pTimer 0.3 and pDelay 0.1 give 0.4 s before mFadedIn is set.
			this.mFadeTimer = pTimer + pDelay;
		}
		else
		{
			// Element 0 may be missing or null; an inactive panel is left alone.
			GameObject dialogBase = this.mUIObjects.Length > 0 ? this.mUIObjects[(int)UIIDs.DialogBase] : null;
			if (dialogBase != null && !dialogBase.activeSelf)
			{
				return;
			}
			this.mFadedIn = false;
			if (dialogBase != null)
			{
				// Alpha runs for 90% of pTimer, so it reaches zero before the countdown
				// deactivates the object.
				LeanTween.alphaCanvas(dialogBase.GetComponent<CanvasGroup>(), 0f, pTimer * 0.9f).setDelay(pDelay);
			}
			if (this.mUIObjects.Length > 1)
			{
				GameObject mainDialog = this.mUIObjects[(int)UIIDs.MainDialog];
				if (mainDialog != null)
				{
					RectTransform mainDialogRect = mainDialog.GetComponent<RectTransform>();
					LeanTween.scale(mainDialogRect, new Vector3(0.5f, 0.5f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
				}
			}
			this.mIsFadingOut = true;
			this.mFadeTimer = pTimer + pDelay;
		}
	}
}
