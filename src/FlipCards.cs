/*
 * Runs one memory-game card: a click flips it face up with a two-stage tween, then passes it to
 * MemoryBoardManager, and a refused card turns face down again. The front image's alpha is
 * switched at the moment the card is edge-on at 90 degrees, so the swap is hidden by the turn.
 * ResetC turns the card back after a delay, and a Fireworks event flips any card still face down
 * and plays its particles.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class FlipCards : MonoBehaviour {
	public int mCardIndex;

	public SpriteRenderer mSprtRndrrBackImg;
	public Vector2 mBackImgSize;

	public SpriteRenderer mSprtRndrrFrontImg;
	public Vector2 mFrontImgSize;

	public BoxCollider2D mCollider;
	public GameObject mAdditiveRenderer;

	public RectTransform mSelf;

	public ParticleSystem mCelebrateParticle;
	
	/// <summary>
	/// Set true when a flip starts and false when a reset starts, so LastEffect flips only cards
	/// that are still face down.
	/// </summary>
	public bool mIsFlipped;

	private void OnMouseDown() {
		if (!MemoryBoardManager.CanSelect())
			return;
		
		GameEventManagerIc.EnqueueEvent("MemoryCardClicked", string.Empty);
		
		mIsFlipped = true;

		FlipTheCard(true);
	}

	private void OnMouseEnter() {
		if (!mAdditiveRenderer.activeInHierarchy) {
			mAdditiveRenderer.SetActive(true);
		}
	}

	private void OnMouseExit() {
		if (mAdditiveRenderer.activeInHierarchy) {
			mAdditiveRenderer.SetActive(false);
		}
	}

	private void FlipTheCard(bool pCheckForMatch = false) {
		mIsFlipped = true;
		// With the collider off the card can't be clicked again while it is up; only ResetTheCard
		// turns it back on.
		mCollider.enabled = false;
		LeanTween.rotateZ(gameObject, -15, 0.1f);
		LeanTween.rotateY(gameObject, 90, 0.1f).setOnComplete(() => { mSprtRndrrFrontImg.color = Color.white; });
		// The second half starts at 0.11 s, just after the 0.1 s first half ends, and takes the
		// card from 90 to 180 degrees.
		LeanTween.rotateZ(gameObject, 0, 0.1f).setDelay(0.11f);
		LeanTween.rotateY(gameObject, 180, 0.1f).setDelay(0.11f).setOnComplete(() => {
			if (pCheckForMatch) {
				if (!MemoryBoardManager.SetSelectedCards(this)) {
					ResetTheCard();
				}
			}
		});
	}

	private void ResetTheCard() {
		mIsFlipped = false;
		LeanTween.rotateZ(gameObject, -15, 0.075f);
		LeanTween.rotateY(gameObject, 90, 0.075f).setOnComplete(() =>
		{
			Color newCol = Color.white;
			newCol.a = 0;
			mSprtRndrrFrontImg.color = newCol;
		});
		LeanTween.rotateZ(gameObject, 0, 0.075f).setDelay(0.076f);
		LeanTween.rotateY(gameObject, 0, 0.075f).setDelay(0.076f);
		mCollider.enabled = true;
	}

	public void ResetC() {
		StartCoroutine(WaitAndReset());
	}

	IEnumerator WaitAndReset() {
		yield return new WaitForSeconds(0.41f);
		ResetTheCard();
	}

	void Start() {
		AddHandler();
	}

	void OnDestroy() {
		RemoveHandler();
	}

	void AddHandler() {
		GameEventManagerIc.AddHandler("Fireworks", LastEffect);
	}

	void RemoveHandler() {
		GameEventManagerIc.RemoveHandler("Fireworks", LastEffect);
	}

	void LastEffect(GameEventIc pEvent) {
		if (pEvent.mEventType == "Fireworks") {
			if(!mIsFlipped){
				FlipTheCard();
			}
			mCelebrateParticle.Play();
		}
	}
}
