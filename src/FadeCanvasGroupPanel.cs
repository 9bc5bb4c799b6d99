using System;
using UnityEngine;

/// <summary>
/// Panel that fades element 0 and scales element 1, with either entry allowed to be missing or
/// null.
/// </summary>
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
	/// Set only after a fade-in timer runs out; a repeat fade-in while already shown is ignored.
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
			if (this.mFadedIn)
			{
				return;
			}
			if (this.mUIObjects.Length > 0)
			{
				GameObject gameObject = this.mUIObjects[0];
				if (gameObject != null)
				{
					gameObject.SetActive(true);
					CanvasGroup component = gameObject.GetComponent<CanvasGroup>();
					component.alpha = 0f;
					LeanTween.alphaCanvas(component, 1f, pTimer).setDelay(pDelay);
				}
			}
			if (this.mUIObjects.Length > 1)
			{
				GameObject gameObject2 = this.mUIObjects[1];
				if (gameObject2 != null)
				{
					RectTransform component2 = gameObject2.GetComponent<RectTransform>();
					component2.localScale = new Vector3(0.5f, 0.5f, 1f);
					// The scale finishes at 95% of the fade time, slightly before the alpha does.
					LeanTween.scale(component2, new Vector3(1f, 1f, 1f), pTimer * 0.95f).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
				}
			}
			this.mIsFadingOut = false;
			this.mFadeTimer = pTimer + pDelay;
		}
		else
		{
			// Element 0 may be missing or null; an inactive panel is left alone.
			GameObject gameObject3 = this.mUIObjects.Length > 0 ? this.mUIObjects[0] : null;
			if (gameObject3 != null && !gameObject3.activeSelf)
			{
				return;
			}
			this.mFadedIn = false;
			if (this.mUIObjects.Length > 0 && gameObject3 != null)
			{
				LeanTween.alphaCanvas(gameObject3.GetComponent<CanvasGroup>(), 0f, pTimer * 0.9f).setDelay(pDelay);
			}
			if (this.mUIObjects.Length > 1)
			{
				GameObject gameObject4 = this.mUIObjects[1];
				if (gameObject4 != null)
				{
					RectTransform component3 = gameObject4.GetComponent<RectTransform>();
					LeanTween.scale(component3, new Vector3(0.5f, 0.5f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
				}
			}
			this.mIsFadingOut = true;
			this.mFadeTimer = pTimer + pDelay;
		}
	}
}
