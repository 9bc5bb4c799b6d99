/*
 * Runs the in-game menu panel's show and hide animations. Fade(true) activates the object, stops
 * any tweens still running on it or its main dialog, and tweens its CanvasGroup to opaque while
 * the dialog grows from half size. Fade(false) reverses both tweens and starts a countdown. When
 * the countdown runs out, Update deactivates the object, and it is also destroyed if
 * ToogleDieOnFadeout set the flag.
 */
using UnityEngine;

//####
public class UIInGameMenu : MonoBehaviour, Fadeable
{
	private enum UIIDs
	{
		MainDialog,
	}

	public GameObject[] mUIObjects;
	
	private bool  mIsFadingOut = false;
	private bool  mDieOnFadeout = false;
	private float mFadeTimer   = 0f;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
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
	}
    
	//####
	public void Fade( bool pFadeIn, float pTimer, float pDelay )
	{
		if ( pFadeIn )
		{
			this.gameObject.SetActive(true);
			// Clearing the flag stops an earlier fade-out countdown from deactivating the menu in
			// the middle of this fade-in.
			mIsFadingOut = false;
			LeanTween.cancel(this.gameObject);
			LeanTween.cancel(mUIObjects[(int)(UIIDs.MainDialog)]);
			
			LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 
			                      1.0f, pTimer).setDelay(pDelay);
			
			RectTransform aTransform = mUIObjects[(int)(UIIDs.MainDialog)].GetComponent<RectTransform>();
			
			aTransform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
			LeanTween.scale(aTransform, 
			                new Vector3(1f, 1f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
		}
		else
		{
			LeanTween.alphaCanvas(this.gameObject.GetComponent<CanvasGroup>(), 
			                      0.0f, pTimer).setDelay(pDelay);
			
			RectTransform aTransform = mUIObjects[(int)(UIIDs.MainDialog)].GetComponent<RectTransform>();
			
			LeanTween.scale(aTransform, 
			                new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);
			
			mIsFadingOut = true;
			// The countdown covers delay plus tween, e.g. 0.3 + 0.2 = 0.5 s, so the object is
			// deactivated only after the fade-out has finished.
			mFadeTimer = pTimer + pDelay;
		}
	}

	//####
	public void ToogleDieOnFadeout(bool pDieOnFadeOut)
	{
		mDieOnFadeout = pDieOnFadeOut;
	}
}
