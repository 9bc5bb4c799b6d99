/*
 * Shows an achievement banner that Setup fills with an icon and name, then Fade slides it from
 * pStart.y to pStop.y. A positive life passed to the fade-in starts a countdown in Update. When it
 * ends, a 0.2 s fade-out moves the banner back to pStart.y, after which the object is deactivated
 * and, if requested, destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelInGameAchievement : MonoBehaviour
{
    private enum UIIDs
    {
        PanelBase,
        ImgAchiev,
        TextAchiev,
        TextAchievName
    }
	public GameObject[] mUIObjects;
	public Vector2 pStart;
	public Vector2 pStop;
	private bool mIsFadingOut;
	private bool mDieOnFadeout;
	private float mFadeTimer;
	/// <summary>
	/// Seconds left before the automatic fade-out. Zero or less disables it.
	/// </summary>
	private float mLife;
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
				this.mIsFadingOut = false;
				base.gameObject.SetActive(false);
				if (this.mDieOnFadeout)
				{
					UnityEngine.Object.Destroy(base.gameObject, 0.001f);
				}
			}
		}
		if (this.mLife > 0f)
		{
			this.mLife -= Time.deltaTime;
			if (this.mLife <= 0f)
			{
				// The fade-out starts the deactivation countdown that the block above checks on
				// later frames.
				this.Fade(false, 0.2f, 0f, 0f);
			}
		}
	}
	public void Fade(bool pFadeIn, float pTimer, float pDelay, float aLife)
	{
		if (pFadeIn)
		{
			base.gameObject.SetActive(true);
			this.mLife = aLife;
			// Alpha fades in over the first half of pTimer, and the name pop and icon spin start
			// at that halfway point. For pTimer 1 and pDelay 0, they run from 0.5 s to 1.5 s.
			LeanTween.alphaCanvas(base.gameObject.GetComponent<CanvasGroup>(), 1f, pTimer / 2f).setDelay(pDelay);
			RectTransform rect = this.mUIObjects[(int)UIIDs.PanelBase].GetComponent<RectTransform>();
			// x is set to 0 before the slide, and the slide keeps that x.
			rect.anchoredPosition = new Vector2(0f, this.pStart.y);
			LeanTween.move(rect, new Vector3(rect.anchoredPosition.x, this.pStop.y, 0f), pTimer).setEase(LeanTweenType.easeOutQuad).setDelay(pDelay);
			rect = this.mUIObjects[(int)UIIDs.TextAchievName].GetComponent<RectTransform>();
			rect.localScale = new Vector3(0.5f, 0.5f, 1f);
			LeanTween.scale(rect, new Vector3(1f, 1f, 1f), pTimer).setDelay(pDelay + pTimer / 2f).setEase(LeanTweenType.easeOutBack);
			rect = this.mUIObjects[(int)UIIDs.ImgAchiev].GetComponent<RectTransform>();
			LeanTween.rotate(rect, 361f, pTimer).setDelay(pDelay + pTimer / 2f);
		}
		else
		{
			LeanTween.alphaCanvas(base.gameObject.GetComponent<CanvasGroup>(), 0f, pTimer).setDelay(pDelay);
			RectTransform panelRect = this.mUIObjects[(int)UIIDs.PanelBase].GetComponent<RectTransform>();
			LeanTween.move(panelRect, new Vector3(panelRect.anchoredPosition.x, this.pStart.y, 0f), pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
			this.mIsFadingOut = true;
			this.mFadeTimer = pTimer + pDelay;
		}
	}
	public void ToggleDieOnFadeout(bool pDieOnFadeOut)
	{
		this.mDieOnFadeout = pDieOnFadeOut;
	}
	public void Setup(Sprite pAchievementSprite, string pAchieveName, bool pDieOnFadeOut)
	{
		this.mUIObjects[(int)UIIDs.ImgAchiev].GetComponent<Image>().sprite = pAchievementSprite;
		this.mUIObjects[(int)UIIDs.TextAchievName].GetComponent<Text>().text = pAchieveName;
		this.ToggleDieOnFadeout(pDieOnFadeOut);
	}
}
