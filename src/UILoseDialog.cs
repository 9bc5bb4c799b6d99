/*
 * Shows a localized lose message that fades in, stays on screen for Life seconds, then asks the
 * game to fade out. Fade(true) sets the FadingIn state with a timer of pTimer plus pDelay. Update
 * moves FadingIn to Idle, reloading the same timer with Life, and moves Idle to FadingOut by
 * enqueuing "StartFadeOutGame". Fade(false) starts its own countdown that deactivates the object,
 * and destroys it when mDieOnFadeout is set. Every frame the background alpha also pulses around
 * its starting colour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

//####
public class UILoseDialog : MonoBehaviour 
{
	public GameObject[] mUIObjects;

	private bool  mIsFadingOut  = false;
	private bool  mDieOnFadeout = false;
	private float mFadeTimer    = 0f;
	
	public float Life = 5f;

	private Image mBgImg;
	
	private Color mBgImgCol;
	
	private float mBgImgTimerAccu = 0;

	private enum State
	{
		Start,
		FadingIn,
		FadingOut,
		Idle,
		End
	}

	private State mState = State.Start;

	private enum UIIDs
	{
		BGImg,
		TextBG,
		TextTitle,
	}


	//####
	void Start () 
	{
		mBgImg       = mUIObjects[(int)(UIIDs.BGImg)].
										 GetComponent<Image>();

		// The starting colour is the base for the pulse, so Start must run before Update changes
		// mBgImg.color.
		mBgImgCol = mBgImg.color;
	}
	
	//####
	void Update () 
	{
		if ( mIsFadingOut )
		{
			mFadeTimer -= Time.deltaTime;
			if ( mFadeTimer <= 0 )
			{
				mIsFadingOut = false;
				this.gameObject.SetActive(false);
				
				if ( mDieOnFadeout )
				{
					Destroy(this.gameObject, 0.001f);
				}
			}
		}

		if ( mState ==  State.FadingIn )
		{
			mFadeTimer -= Time.deltaTime;
			if ( mFadeTimer <= 0 )
			{
				mState = State.Idle;
				// Idle reuses mFadeTimer, so with Life 5 the message holds for 5 s after the
				// fade-in ends.
				mFadeTimer = Life;
			}
		}
		else if ( mState == State.Idle )
		{
			mFadeTimer -= Time.deltaTime;
			if ( mFadeTimer <= 0 )
			{
				mState = State.FadingOut;
				// Sent once, because the state leaves Idle right here.
				GameEventManagerIc.EnqueueEvent("StartFadeOutGame", 0f);
			}
		}

		//#### scale background alpha

		mBgImgTimerAccu += Time.deltaTime;

		Color aCol = mBgImgCol;
		// Adds a sine wave of amplitude 0.1 and period about 1.57 s, so a base alpha of 0.8 swings
		// between 0.7 and 0.9.
		aCol.a += (float)( 0.1 * System.Math.Sin(4 * mBgImgTimerAccu) );
		
		mBgImg.color = aCol;
	}

	//####
	public void Setup(string pText)
	{
		mUIObjects[(int)(UIIDs.TextTitle)].GetComponent<TextMeshProUGUI>().
		     text = I2.Loc.LocalizationManager.GetTranslation(pText);

	}
	
	//####
	public void Fade( bool pFadeIn, float pTimer, float pDelay )
	{
		if ( pFadeIn )
		{
			AudioManager.PlaySfx("sfx_level_stats_fadein");
			
			this.gameObject.SetActive(true);
			
			LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 
			                      1.0f, pTimer).setDelay(pDelay);
			
			RectTransform aTransform = mUIObjects[(int)(UIIDs.TextBG)].GetComponent<RectTransform>();
			
			aTransform.localScale = new Vector3(0.2f, 0.2f, 1.0f);
			LeanTween.scale(aTransform, 
			                new Vector3(1f, 1f, 1.0f), pTimer*0.95f).setDelay(pDelay).
				setEase(LeanTweenType.easeInQuad);
			LeanTween.rotate (aTransform, 361.0f, pTimer).setDelay(pDelay).setEase(LeanTweenType.easeInQuad);

			mFadeTimer = pTimer + pDelay;
			mState = State.FadingIn;
		}
		else
		{
			AudioManager.PlaySfx("sfx_level_stats_fadeout");

			LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 
			                      0.0f, pTimer*0.9f).setDelay(pDelay);
			
			RectTransform aTransform = mUIObjects[(int)(UIIDs.TextBG)].GetComponent<RectTransform>();
			
			LeanTween.scale(aTransform, 
			                new Vector3(0.1f, 0.1f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
			
			mIsFadingOut = true;
			mFadeTimer = pTimer + pDelay;
			mState = State.FadingOut;
		}
	}
}
