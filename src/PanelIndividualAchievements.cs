/*
 * Shows a single achievement popup. Setup fills its image, glow and text fields. Fade(true) plays
 * a sound, activates the object, and tweens the CanvasGroup alpha and the main dialog's scale from
 * half to full size. Once that fade-in has run out, Update animates the popup: the star and
 * rainbow backgrounds rotate in opposite directions while the image, rainbow and glow pulse.
 * Fade(false), reached from the Close button or from a click anywhere on the panel, tweens it back
 * down, and Update deactivates the object when the same timer expires.
 */
using UnityEngine;
using System; // For the Action and Func classes
using UnityEngine.UI; // For the Text class
using I2.Loc;
using UnityEngine.EventSystems;

public class PanelIndividualAchievements : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Values index mUIObjects, so the Inspector array must follow this order; they also serve as
    /// the button IDs passed to OnButtonPressed.
    /// </summary>
    private enum UIIDs
    {
		Close = 0,
		MainDialog,
		ImageBGStar,
		ImageBGRainbow,
		AchImage,
		AchImageGlow,
		AchTextTitle,
		AchTextDesc
	};
	public GameObject[] mUIObjects;
	private bool mIsShowing;
	private bool mIsFadingOut;
	private float mFadeTimer;

	/// <summary>
	/// Phase in radians for the pulsing; it grows by 0.5 per second, so one full cycle takes about
	/// 12.6 seconds (2π / 0.5).
	/// </summary>
	private float mSizeAngleAccu = 0.0f;

	Transform BgImgStarTform;
	Transform BgImgRainbowTform;
	Transform ImgAchTform;
	Image ImgAchGlow;
	Color ImgAchGlowColor = Color.white;
	// Use this for initialization
	void Start()
	{
		BgImgStarTform     = mUIObjects[(int)UIIDs.ImageBGStar].GetComponent<Transform>();
		BgImgRainbowTform  = mUIObjects[(int)UIIDs.ImageBGRainbow].GetComponent<Transform>();
		ImgAchTform        = mUIObjects[(int)UIIDs.AchImage].GetComponent<Transform>();
		ImgAchGlow         = mUIObjects[(int)UIIDs.AchImageGlow].GetComponent<Image>();
		// The glow's base colour is captured once, so each frame's pulse is an offset from it
		// rather than piling up.
		ImgAchGlowColor    = ImgAchGlow.color;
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
		} else if (mIsShowing)
		{
			// mFadeTimer here is the fade-in wait, so the idle animation starts only after delay
			// plus duration have passed.
			mFadeTimer -= Time.deltaTime;
			if (mFadeTimer <= 0.0f)
			{
				// Rotate takes degrees, so this spins the backgrounds at 3 degrees per second.
				float aRotAngle = Time.deltaTime * 3.0f;
				BgImgStarTform.Rotate(new Vector3(0.0f,0.0f, aRotAngle), Space.Self);
				BgImgRainbowTform.Rotate(new Vector3(0.0f,0.0f, -aRotAngle), Space.Self);

				mSizeAngleAccu += Time.deltaTime * 0.5f;
				// Cosine and sine keep both scales between 0.8 and 1.0, a quarter cycle apart.
				float aScaleFactor = 0.9f + 0.1f * Mathf.Cos(mSizeAngleAccu);
				ImgAchTform.localScale = new Vector3(aScaleFactor, aScaleFactor, 1.0f);
				aScaleFactor = 0.9f + 0.1f * Mathf.Sin(mSizeAngleAccu);
				BgImgRainbowTform.localScale = new Vector3(aScaleFactor, aScaleFactor, 1.0f);

				Color aColor = ImgAchGlowColor;
				// Glow alpha swings by up to 0.1 either way around the stored base alpha.
				aColor.a += 0.1f * Mathf.Sin(mSizeAngleAccu);
				ImgAchGlow.color = aColor;
			}
		}
	}

	public void Setup(String pTextName, String pTextDesc, Sprite pImage) {
		Image img = mUIObjects[(int)UIIDs.AchImage].GetComponent<Image>();
		img.overrideSprite = pImage;

		img = mUIObjects[(int)UIIDs.AchImageGlow].GetComponent<Image>();
		img.overrideSprite = pImage;

		Text aTextUi = mUIObjects[(int)UIIDs.AchTextTitle].GetComponent<Text>();
		aTextUi.text = pTextName;

		aTextUi = mUIObjects[(int)UIIDs.AchTextDesc].GetComponent<Text>();
		aTextUi.text = pTextDesc;
	}

	public void Fade(bool pFadeIn, float pTimer, float pDelay)
	{
		if (pFadeIn) {
			AudioManager.PlaySfx("sfx_dialog_appears_whoosh");
			gameObject.SetActive(true);
			LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform rect = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            // Each show starts from half scale, whatever scale a previous fade-out left behind.
            rect.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(rect, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);

            mIsShowing       = true;
			mFadeTimer       = pTimer + pDelay;
		} else {
			AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");
			LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform rect = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(rect, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeInQuad);

            // mIsShowing stays set, but Update checks the fading-out branch first, so the idle
            // animation stops during the fade-out.
            mIsFadingOut = true;
			mFadeTimer = pTimer + pDelay;
		}
	}

	/// <summary>
	/// Called when a button is pressed - use in the Inspector to link the button events.
	/// </summary>
	public void OnButtonPressed(int pButtonID)
	{
		AudioManager.PlaySfx("ui_button_click_small");

		UIIDs aUiItem = (UIIDs)pButtonID;
		switch (aUiItem)
		{
			case UIIDs.Close:
				{
					Fade(false, 0.2f, 0.1f);
					break;
				}
			default:
				break;
		}
	}

	/// <summary>
	/// A click anywhere on the panel closes it the same way the Close button does.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		AudioManager.PlaySfx("ui_button_click_small");

		// Close this window
		Fade(false, 0.2f, 0.1f);
	}
}
