/*
 * Singleton hint arrow. ShowMatch places it on a source square, points it toward the destination
 * and animates it in with LeanTween; Update then pulses its scale and glow until a 7 second timer
 * runs out and the arrow hides itself. Awake stores the instance the static calls use, and Start
 * caches both sprite renderers, so neither static call works before those have run.
 */
using UnityEngine;

public class HintMatch : MonoBehaviour
{
    public Sprite[] HintSprites;
	public GameObject GameObjGlow;

    private static HintMatch _mInstance = null;
    
	private SpriteRenderer mSpriteRenderer;
	private SpriteRenderer mGlowSpriteRenderer;

	private bool mShowing = false;
	private float mShowingTimer = 0f;
	private float mFadeInTimer = 0f;
	private float mAngle = 0f;
	
    ///-------------------------------------------------------
	void Awake()
	{
		_mInstance = this;
	}
	
    ///-------------------------------------------------------
	void Start () 
	{
		mSpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		mGlowSpriteRenderer = GameObjGlow.GetComponent<SpriteRenderer>();
	}

	///-------------------------------------------------------
	///-------------------------------------------------------
	void Update () 
	{
		if(mShowing)
		{
			mShowingTimer -= Time.deltaTime;
			
			if (mShowingTimer <= 0f)
			{
				_HideMatch(0.1f);
			}
			else
			{
				mFadeInTimer -= Time.deltaTime;
				
				if (mFadeInTimer <= 0f)
				{
					// mAngle advances by π per second, so one pulse lasts 2 seconds: the scale
					// swings between 0.43 and 0.49 and the glow alpha between 0 and 1.
					mAngle += Time.deltaTime * Mathf.PI;
					
					float scaleMe = 0.46f + 0.03f*Mathf.Cos(mAngle);
					gameObject.transform.localScale = new Vector3(scaleMe, scaleMe, 1f);
					
					Color glCol = mGlowSpriteRenderer.color;
					float alpha = 0.5f + 0.5f*Mathf.Cos(mAngle);
					mGlowSpriteRenderer.color = new Color(glCol.r, glCol.g, glCol.b, alpha);
				}
			}
		}
	}
	
	///-------------------------------------------------------
	private void _ShowMatch(SquareInfo pSrc, SquareInfo pDest, float pTimer)
	{
		// X is compared before Y, so a diagonal destination gets a horizontal arrow. Index 0 means
		// smaller X, 1 larger X, 2 smaller Y and 3 larger Y; identical squares keep 0. HintSprites
		// needs at least four entries.
		int hintIx = 0;

		if(pDest.mX < pSrc.mX)
		{
			hintIx = 0;
		}
		else if(pDest.mX > pSrc.mX)
		{
			hintIx = 1;
		}
		else if(pDest.mY < pSrc.mY)
		{
			hintIx = 2;
		}
		else if(pDest.mY > pSrc.mY)
		{
			hintIx = 3;
		}		

		mSpriteRenderer.sprite = HintSprites[hintIx];
		mGlowSpriteRenderer.sprite = HintSprites[hintIx];
		gameObject.transform.localPosition = pSrc.mSquare.gameObject.transform.localPosition;
		gameObject.transform.localScale = new Vector3(4, 4, 1);

		// The arrow fades in over pTimer while it spins twice and shrinks from scale 4 to 1 over
		// 2×pTimer; mFadeInTimer gets the same 2×pTimer, so the Update pulse starts only after
		// these tweens end.
		LeanTween.alpha(gameObject, 1f, pTimer);
		LeanTween.rotateLocal(gameObject, new Vector3(0, 0, 720), pTimer*2f);
		LeanTween.scale(gameObject, new Vector3(1, 1, 1), pTimer*2f);

		LeanTween.alpha(GameObjGlow, 1f, pTimer);

		mShowing = true;
		mShowingTimer = 7f;
		mFadeInTimer = pTimer*2f;
	}

	///-------------------------------------------------------
	private void _HideMatch(float pTimer)
	{
		if (mShowing)
		{
			mShowing = false;
			mShowingTimer = 0f;
			// Running tweens are cancelled first so the spin and scale from _ShowMatch stop and do
			// not compete with the fade-out; the mShowing check makes any repeat hide do nothing.
			LeanTween.cancel(gameObject);
			LeanTween.cancel(GameObjGlow);
			LeanTween.alpha(gameObject, 0f, pTimer);
			LeanTween.alpha(GameObjGlow, 0f, pTimer);
		}
	}

	///-------------------------------------------------------
	/// Static functions
	///-------------------------------------------------------
	public static void ShowMatch(SquareInfo pSrc, SquareInfo pDest, float pTimer)
	{
		_mInstance._ShowMatch(pSrc, pDest, pTimer);
	}

	///-------------------------------------------------------
	public static void HideMatch(float pTimer)
	{
		_mInstance._HideMatch(pTimer);
	}
};
