/*
 * Fades a panel in and out by driving its CanvasGroup. Fade tweens the alpha with LeanTween and
 * turns input blocking on or off. On a fade-out it also starts a countdown, and Update runs that
 * countdown down and deactivates the GameObject once the delay and tween have both finished.
 */
using UnityEngine;
using System; // For the Action and Func classes
using UnityEngine.UI; // For the Text class
using I2.Loc;

public class PanelFadeToBlack : MonoBehaviour
{
	public bool StartWithBlack;
	private bool mIsFadingOut;
	private float mFadeTimer;

	void Awake()
	{
		// With StartWithBlack set, the panel starts fully opaque and already blocks input before
		// any Fade call.
		if (StartWithBlack)
		{
			CanvasGroup aCanvasGrp = gameObject.GetComponent<CanvasGroup>();;
			aCanvasGrp.interactable   = true;
			aCanvasGrp.blocksRaycasts = true;
			aCanvasGrp.alpha          = 1.0f;
		}
	}

	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if (mIsFadingOut)
		{
			mFadeTimer -= Time.deltaTime;
			if (mFadeTimer <= 0.0f)
			{
				mIsFadingOut = false;
				gameObject.SetActive(false);
			}
		}
	}

	public void SetAlpha(float aAlpha) {
		CanvasGroup aCanvasGrp = gameObject.GetComponent<CanvasGroup>();;
		aCanvasGrp.alpha          = aAlpha;
		bool bInteractible = false;
		// Below 0.1 the panel stops blocking clicks: alpha 0.05 leaves it non-interactive, while
		// 0.5 makes it catch input.
		if (aAlpha > 0.1f) {
			bInteractible = true;
		}
		aCanvasGrp.interactable   = bInteractible;
		aCanvasGrp.blocksRaycasts = bInteractible;
	}

	public void Fade(bool pFadeIn, float pTimer, float pDelay = 0f)
	{
		if (pFadeIn) {
			gameObject.SetActive(true);

			CanvasGroup aCanvasGrp = gameObject.GetComponent<CanvasGroup>();;
			aCanvasGrp.interactable   = true;
			aCanvasGrp.blocksRaycasts = true;
			LeanTween.alphaCanvas(aCanvasGrp, 1.0f, pTimer).setDelay(pDelay);
		} else {
			CanvasGroup aCanvasGrp = gameObject.GetComponent<CanvasGroup>();;
			aCanvasGrp.interactable   = false;
			aCanvasGrp.blocksRaycasts = false;
			// A zero or near-zero duration sets alpha directly instead of starting a tween.
			if (pTimer > Mathf.Epsilon) {
				LeanTween.alphaCanvas(aCanvasGrp, 0.0f, pTimer).setDelay(pDelay);
			} else {
				aCanvasGrp.alpha = 0.0f;
			}

			mIsFadingOut = true;
			// Deactivation waits for delay plus duration, e.g. 0.2 + 0.1 gives 0.3 seconds.
			mFadeTimer = pTimer + pDelay;
		}
	}
}
