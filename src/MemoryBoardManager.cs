/*
 * Builds and runs a memory card board. Init creates cards from a prefab in pairs that share a
 * picture index, shuffles them and gives them alternating back sprites. It then animates the board
 * in and enables each card's collider once that card has scaled in. Cards report picks through the
 * static SetSelectedCards, which reaches the board through the instance stored in Awake. The
 * second pick runs CheckMatch, which counts matches, resets mismatched cards and calls Won when
 * every pair is found. Won and Lost stop selection, notify MiniGameManager and start RemoveBoard,
 * which animates the board out and destroys it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MemoryBoardManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake. The static CanSelect and SetSelectedCards read it, so they act on the most
	/// recently awoken board and need Awake to have run.
	/// </summary>
	private static MemoryBoardManager mInstance;

	[Tooltip("Memory Card Parent Transform")]
	public RectTransform mSelf;
	[Tooltip("Memory Card Background Renderer")]
	public SpriteRenderer mSelfBackground;
	[Tooltip("Memory Flip Card Prefab")]
	public GameObject mCardPrefab;

	#region "Options"
	[Tooltip("The number of flip cards in grid Max = 30, Mid = 24, Min = 20")]
	public GridSize mGridSize;
	[Tooltip("The sprites used in flip cards")]
	public Sprite[] mAllFlipCardPictures;
	[Tooltip("The sprites used in back flips")]
	public Sprite[] mBackFlipCardPictures;
	#endregion

	/// <summary>
	/// The values are card counts. Init casts them to int to size the card array, and CheckMatch
	/// uses half the value as the pair total, so Mid gives 24 cards and 12 pairs.
	/// </summary>
	public enum GridSize{
		Max = 30,
		Mid = 24,
		Min = 20
	}
	/// <summary>
	/// Init picks the entry by grid size: 0 for Max, 1 for Mid, 2 for Min. It needs at least three
	/// entries.
	/// </summary>
	public Vector2[] mBoardSizes;
	#region "Logic"
	/// <summary>
	/// Gates card picks. It is false until the first card finishes scaling in, while a second pick
	/// is being checked, and after the game ends.
	/// </summary>
	private bool mCanSelect;
	/// <summary>
	/// Two slots that SetSelectedCards fills in order; when both are set, a pair is being checked.
	/// </summary>
	private FlipCards[] mSelectedCards;
	private int mMatchCount;
	private bool mGameEnded;
	/// <summary>
	/// Counts consecutive correct matches and drives the praise pop-ups; any mismatch resets it to
	/// 0.
	/// </summary>
	private int mContinuousMemoryFlips;
	#endregion
	void Awake(){
		mInstance = this;
	}

	void Start() {
		AddEventHandlers();
	}

	void OnDestroy() {
		RemoveEventHandlers();
	}

	public void Init(){
		mSelectedCards = new FlipCards[2];
		mSelectedCards [0] = null;
		mSelectedCards [1] = null;
		GameObject[] aFlipCards = new GameObject[(int)mGridSize];

		//resizing the background depending on the grid size
		if (mGridSize == GridSize.Max) {
			mSelfBackground.size = mBoardSizes [0];
		} else if (mGridSize == GridSize.Mid) {
			mSelfBackground.size = mBoardSizes [1];
		} else {
			mSelfBackground.size = mBoardSizes [2];
		}

		mMatchCount = 0;
		int lPrevInx = 0;
		List<int> lUsedIndices = new List<int> ();
		// Each even slot picks a picture and the odd slot after it copies that picture, so cards
		// come in adjacent pairs before the shuffle.
		for(int iii = 0; iii < aFlipCards.Length; iii++) {
			aFlipCards[iii] = Instantiate(mCardPrefab, mSelf, false);
			FlipCards aFlipC = aFlipCards[iii].GetComponent<FlipCards>();
			if(iii % 2 != 0) {
				aFlipC.mCardIndex = lPrevInx;
			}else {
				aFlipC.mCardIndex = UnityEngine.Random.Range(0, mAllFlipCardPictures.Length);
				// When every picture is already used, the probing is skipped and a repeat is
				// allowed; without this check the while loop could not end. With 5 pictures and 2
				// and 3 used, a roll of 2 steps to 3 and then to 4.
				if(lUsedIndices.Count < mAllFlipCardPictures.Length) {
					while(lUsedIndices.Contains(aFlipC.mCardIndex)) {
						aFlipC.mCardIndex = (aFlipC.mCardIndex + 1) % mAllFlipCardPictures.Length;
					}
				}
				lPrevInx = aFlipC.mCardIndex;
				lUsedIndices.Add(lPrevInx);
			}
			aFlipC.mSprtRndrrFrontImg.sprite = mAllFlipCardPictures[aFlipC.mCardIndex];
			aFlipC.mSprtRndrrFrontImg.size = aFlipC.mFrontImgSize;
		}
			

		// The children are detached, shuffled with Fisher–Yates and re-parented below in the new
		// order, so their sibling order follows the shuffle rather than the pair order.
		mSelf.DetachChildren ();
		for (int iii = aFlipCards.Length - 1; iii > 0; iii--) {
			int randomIndex = UnityEngine.Random.Range (0, iii + 1);
			GameObject lTempG = aFlipCards [randomIndex];
			aFlipCards [randomIndex] = aFlipCards [iii];
			aFlipCards [iii] = lTempG;
		}
		//Set background images to cards
		int lBackInx = -1;
		//resetting index if grid size is mid
		if (mGridSize == GridSize.Mid) {
			lBackInx = 0;
		}
		// Back sprites follow the parity of lBackInx. Max increments on every card, giving
		// 0,1,0,1. Mid starts at 0 and skips the increment on every fourth card, so eight cards
		// get 0,1,0,1,1,0,1,0. Min never increments, so -1 maps to back sprite 1 for every card.
		for (int iii = 0; iii < aFlipCards.Length; iii++) {
			FlipCards aFlipC = aFlipCards [iii].GetComponent<FlipCards> (); 
			// Each collider stays off and each card stays at zero scale until its intro tween
			// completes, so a card can't be clicked while it is still animating.
			aFlipC.mCollider.enabled = false;
			if ((mGridSize == GridSize.Mid && iii % 4 != 0) || mGridSize == GridSize.Max) {
				lBackInx++;
			}
			// In C#, -1 % 2 is -1, so the remainder is wrapped into 0..1 before indexing the back
			// array.
			aFlipC.mSprtRndrrBackImg.sprite = mBackFlipCardPictures [((lBackInx % 2) + 2) % 2];
			aFlipC.mSprtRndrrBackImg.size = aFlipC.mBackImgSize;
			aFlipC.mSelf.SetParent (mSelf);
			aFlipC.mSelf.transform.localScale = Vector3.zero;

		}
		// The board starts rotated 180 degrees, at 20% scale and at (1280,-900). The three tweens
		// bring it upright, to full scale and to local (0,-30) over 0.8 s after a 0.5 s delay.
		transform.Rotate (0, 0, 180);
		transform.localScale = new Vector3(0.2f,0.2f,1);
		transform.position = new Vector3 (1280,-900,0);
		LeanTween.scale (gameObject, Vector3.one, 0.8f).setEase (LeanTweenType.easeOutQuad).setDelay (0.5f);
		LeanTween.rotateZ (gameObject, 0f, 0.8f).setEase (LeanTweenType.easeOutQuad).setDelay (0.5f);
		LeanTween.moveLocal (gameObject, new Vector3 (0f,-30,0f), 0.8f).setEase (LeanTweenType.easeOutQuad).setDelay (0.5f).setOnComplete (()=>{
			
			GameEventManagerIc.EnqueueEvent ("PopUpText", 0);//popup the memory game starts here motivational prompt
			// Only the first card's completion enables selection and sends the level-start sound
			// and the help request; the other cards only enable their own colliders.
			LeanTween.scale (aFlipCards [0], Vector3.one, 0.5f).setEase (LeanTweenType.easeOutBack).setOnComplete(()=>{
				aFlipCards [0].GetComponent<FlipCards> ().mCollider.enabled = true;
				GameEventManagerIc.EnqueueEvent ("PlaySfxLevelStart", "Memory");
				GameEventManagerIc.EnqueueEvent ("ShowMiniGameHelpIfRequired", "Memory");
				mCanSelect = true;
			});
			for (int iii = 1; iii < aFlipCards.Length; iii++) {
				// The card is copied into a per-iteration local so each callback enables its own
				// card. The delay of 0.02 s per index staggers the pop-in.
				GameObject aFCard = aFlipCards [iii];
				LeanTween.scale (aFCard, Vector3.one, 0.5f).setEase (LeanTweenType.easeOutBack).setDelay (0.02f*iii).setOnComplete(()=>{
					aFCard.GetComponent<FlipCards> ().mCollider.enabled = true;
				});
			}
		});
		GameEventManagerIc.EnqueueEvent ("BoardSlidingIn", 0.1f);
	}


	/// <summary>
	/// Selection is stopped and mGameEnded is set before the notifications, so a later SkipMinigame
	/// event can't trigger a second win.
	/// </summary>
	private void Won(){
		Pause ( true );
		mGameEnded=true;
		GameEventManagerIc.EnqueueEvent ("Fireworks", string.Empty);
		GameEventManagerIc.EnqueueEvent ("MemoryGameCleared", string.Empty);
		MiniGameManager.GameEnded(true);
		StartCoroutine (RemoveBoard());
		Debug.Log ("You Won");
	}

    public void Lost() {
        Pause( true );
        mGameEnded=true;
		MiniGameManager.GameEnded(false);
		StartCoroutine (RemoveBoard());
	}

	/// <summary>
	/// Waits 2 s, then shrinks the board to 20% and slides it back to the intro start point over
	/// 1.8 s while spinning it. The GameObject is destroyed once the shrink time has passed.
	/// </summary>
	IEnumerator RemoveBoard(){
		yield return new WaitForSeconds (2f);
		float lscaleDur = 1.8f;
		float lRotateExtra = 0.9f;
		float lscaleSize = 0.2f;

		GameEventManagerIc.EnqueueEvent ("SfxRemoveBoard", string.Empty);
		LeanTween.scale (gameObject, new Vector3(lscaleSize, lscaleSize,1f), lscaleDur).setEase (LeanTweenType.easeInQuad);
		LeanTween.rotateAroundLocal (gameObject, Vector3.forward, -720f, lscaleDur + lRotateExtra).setEase (LeanTweenType.easeInQuad);
		LeanTween.moveLocal (gameObject, new Vector3 (1280,-900,0), lscaleDur).setEase (LeanTweenType.easeInCubic);
		yield return new WaitForSeconds (lscaleDur);
		GameEventManagerIc.EnqueueEvent ("FinishedRemoveBoard", string.Empty);
		Destroy (gameObject);

	}

	#region "Selection"

	/// <summary>
	/// Pausing always blocks selection. Unpausing allows it only while a selection slot is still
	/// empty, so a pair that is being checked stays locked.
	/// </summary>
	private void Pause(bool pPause){
		if(pPause){
			mCanSelect = false;
            return;
        }
		mCanSelect = (mSelectedCards [0] == null || mSelectedCards [1] == null);
    }

	public static bool CanSelect(){
        return mInstance.mCanSelect;
    }

	/// <summary>
	/// Returns false without storing the card when the minigame is paused or two cards are already
	/// held. The first card fills slot 0 and re-enables selection; the second fills slot 1 and runs
	/// CheckMatch at once. mCanSelect is cleared first, so no pick is accepted while this runs.
	/// </summary>
	public static bool SetSelectedCards(FlipCards pSelectedCard){
		if (MiniGameManager.IsPaused ()) {
			return false;
		}
		mInstance.mCanSelect = false;
		if (mInstance.mSelectedCards [0] != null && mInstance.mSelectedCards [1] != null) {
			mInstance.mCanSelect = true;
			return false;
		}

		if (mInstance.mSelectedCards [0] == null) {
			mInstance.mSelectedCards [0] = pSelectedCard;
			mInstance.mCanSelect = true;
		} else {
			mInstance.mSelectedCards [1] = pSelectedCard;
			mInstance.CheckMatch ();
		}
		return true;
	}

	/// <summary>
	/// When mMatchCount reaches half the grid size, Won runs and the method returns before
	/// ResetSelection, so selection stays disabled. A mismatch instead resets the streak and calls
	/// ResetC on both cards.
	/// </summary>
	void CheckMatch(){
		if (mSelectedCards [0].mCardIndex == mSelectedCards [1].mCardIndex) {	//if both cards have the same index it is a correct match
			mContinuousMemoryFlips ++;
			if (mContinuousMemoryFlips == 2) {
				GameEventManagerIc.EnqueueEvent ("PopUpText", 1);	//Popup the two in a row excellent motivation text
			} else if (mContinuousMemoryFlips == 4) {
				GameEventManagerIc.EnqueueEvent ("PopUpText", 2);	//Popup the four in a row amazing motivation text
			} else if (mContinuousMemoryFlips == 6) {
				GameEventManagerIc.EnqueueEvent ("PopUpText", 3);	//Popup the six in a row super duper motivation text
			}
			mSelectedCards [0].mCelebrateParticle.Play ();
			mSelectedCards [1].mCelebrateParticle.Play ();
			mMatchCount++;
			GameEventManagerIc.EnqueueEvent ("MemoryCardsMatched", string.Empty);

			if (mMatchCount == (int)mGridSize / 2) {
				//You Won 
                Won();
                return;
            }

        } else {	//if both cards do not match
			mContinuousMemoryFlips = 0;	//reset the flip count for continuous flips
			mSelectedCards [0].ResetC ();
			mSelectedCards [1].ResetC ();
			GameEventManagerIc.EnqueueEvent ("MemoryCardsNotMatched", string.Empty);
        }
		ResetSelection ();
	}

	private void ResetSelection(){
		mSelectedCards [0] = null;
		mSelectedCards [1] = null;
		mCanSelect = true;
    }
    #endregion

    #region "Event Handler"
    private void AddEventHandlers() {
        GameEventManagerIc.AddHandler("SkipMinigame", JigsawEventHandler);
    }

	private void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("SkipMinigame", JigsawEventHandler);
    }

	/// <summary>
	/// The mGameEnded check keeps a skip that arrives after the game has ended from running Won
	/// again.
	/// </summary>
	private void JigsawEventHandler(GameEventIc pEvent) {
		if( pEvent.mEventType == "SkipMinigame" && !mGameEnded ) {
            Won();
		}
    }
    #endregion
}
