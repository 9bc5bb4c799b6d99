/*
 * Shows a help dialog for a minigame type ("Memory", "Jigsaw" or "Slider") unless the save data
 * says it was skipped or already seen. ShowHelp starts SetGType, which fades in the background and
 * the matching panel and pauses both the game and the minigame. After 1.2 s it sets a flag for
 * that type. Update reads the flags and replays that type's demo animation in cycles, guarded by
 * mAnimating. CloseHelp unpauses, marks the help as seen in the save data, saves it and fades the
 * background out.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MiniGameHelp : MonoBehaviour {
	public GameObject mTutorialUIElements;
	public CanvasGroup mHelpBg;
	public CanvasGroup mHelpDialogBase;

	public CanvasGroup mMemoryGameHelp, mJigsawGameHelp, mSliderGameHelp;
	public UnityEngine.UI.Text mMemoryGameTitle, mJigsawGameTitle, mSliderGameTitle;

	public GameObject[] mMemoryGameHelpFlips;
	public GameObject[] mMemoryCards;

	public GameObject mJigsawPiece;
	public Vector3 mJigsawInitPos;
	public Vector3 mJigsawFinalPos;

	public RectTransform mMainSlider;
	public RectTransform mSliderKey;
	public Vector3 mMainInitPos;
	public Vector3 mMainFinalPos;
	public Vector3 mKeyInitPos;
	public Vector3 mKeyFinalPos;

	/// <summary>
	/// Stays set while a demo cycle runs; Update starts a new cycle only after that cycle's last
	/// callback clears it.
	/// </summary>
	private bool mAnimating;
	/// <summary>
	/// SetGType sets these 1.2 s after the matching panel appears. Update checks them in the order
	/// Memory, Jigsaw, Slider, and CloseHelp records the first set one as seen.
	/// </summary>
	private bool mMemory, mJigsaw, mSlider;

	public void ShowHelp(string pGameType) {
		StartCoroutine(SetGType(pGameType));
	}

	/// <summary>
	/// The dialog base fades in at 0.2 s with a scale pop and the memory panel at 0.4 s. The title
	/// fades in at 2.8 s and slides to zero at 3.3 s. The jigsaw and slider versions use the same
	/// timing with their own panel and title.
	/// </summary>
	void ShowMemoryGameHelp() {
		AudioManager.PlaySfx ("sfx_dialog_appears_whoosh", -1, 0.1f);
		Fade(true, mHelpDialogBase, 0.5f, 0.2f, true);
		Fade (true, mMemoryGameHelp, 0.5f, 0.4f);
		LeanTween.textAlpha(mMemoryGameTitle.rectTransform, 1f, 1f).setDelay(2.8f);
		LeanTween.move(mMemoryGameTitle.rectTransform, Vector3.zero, 1f).setEaseOutBack().setDelay(3.3f);
		GameManagerIc.GamePause (true);
		MiniGameManager.Pause (true);
	}

	void ShowJigsawGameHelp() {
		AudioManager.PlaySfx ("sfx_dialog_appears_whoosh", -1, 0.1f);
		Fade(true, mHelpDialogBase, 0.5f, 0.2f, true);
		Fade (true, mJigsawGameHelp, 0.5f, 0.4f);
		LeanTween.textAlpha(mJigsawGameTitle.rectTransform, 1f, 1f).setDelay(2.8f);
		LeanTween.move(mJigsawGameTitle.rectTransform, Vector3.zero, 1f).setEaseOutBack().setDelay(3.3f);
		GameManagerIc.GamePause (true);
		MiniGameManager.Pause (true);
 	}

	void ShowSliderGameHelp() {
		AudioManager.PlaySfx ("sfx_dialog_appears_whoosh", -1, 0.1f);
		Fade(true, mHelpDialogBase, 0.5f, 0.2f, true);
		Fade (true, mSliderGameHelp, 0.5f, 0.4f);
		LeanTween.textAlpha(mSliderGameTitle.rectTransform, 1f, 1f).setDelay(2.8f);
		LeanTween.move(mSliderGameTitle.rectTransform, Vector3.zero, 1f).setEaseOutBack().setDelay(3.3f);
		GameManagerIc.GamePause (true);
		MiniGameManager.Pause (true);
	}

	/// <summary>
	/// Shows nothing if the player skipped help overall or has already seen this type's help.
	/// Unrecognized type strings also show nothing.
	/// </summary>
	IEnumerator SetGType(string pType) {
		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats ();

		if (aPlayStats.mPlrSaveData.mHelpIsSkipped) {
			yield break;
		}

		if (pType == "Memory") {
			if(aPlayStats.mPlrSaveData.mMemoryHelpCheck)
				yield break;
			Fade (true, mHelpBg, 0.3f, 0.1f, true);
			ShowMemoryGameHelp ();
			// The wait holds back the Update demo loop until the panel has started fading in.
			yield return new WaitForSeconds (1.2f);
			mMemory = true;
		} else if (pType == "Jigsaw") {
			if(aPlayStats.mPlrSaveData.mJigsawHelpCheck)
				yield break;
			Fade (true, mHelpBg, 0.3f, 0.1f, true);
			ShowJigsawGameHelp ();
			yield return new WaitForSeconds (1.2f);
			mJigsaw = true;
		} else if (pType == "Slider") {
			if(aPlayStats.mPlrSaveData.mSliderHelpCheck)
				yield break;
			Fade (true, mHelpBg, 0.3f, 0.1f, true);
			ShowSliderGameHelp ();
			yield return new WaitForSeconds (1.2f);
			mSlider = true;
		}
	}

	void Update() {
		if(!mAnimating) {		
			if(mMemory) {
				mAnimating = true;

				// Each card flips by rotating to 90 degrees on Y, where it is edge-on and its face
				// is swapped, then finishes at 180 degrees, with a brief Z tilt. Card 0 flips at 0
				// s and card 1 at 0.42 s. Both flip back at 1.8 s and 2.22 s, and the cycle
				// repeats after 4 s.
				LeanTween.rotateZ(mMemoryGameHelpFlips[0].gameObject, -15f, 0.1f);
				LeanTween.rotateY(mMemoryGameHelpFlips[0].gameObject, 90f, 0.1f).setOnComplete(() => { mMemoryCards[0].SetActive(true); });
				LeanTween.rotateZ(mMemoryGameHelpFlips[0].gameObject, 0f, 0.1f).setDelay(0.11f);
				LeanTween.rotateY(mMemoryGameHelpFlips[0].gameObject, 180f, 0.1f).setDelay(0.11f);
				LeanTween.rotateZ(mMemoryGameHelpFlips[1].gameObject, -15f, 0.1f).setDelay(0.42f);
				LeanTween.rotateY(mMemoryGameHelpFlips[1].gameObject, 90f, 0.1f).setDelay(0.42f).setOnComplete(() => { mMemoryCards[1].SetActive(true); });
				LeanTween.rotateZ(mMemoryGameHelpFlips[1].gameObject, 0f, 0.1f).setDelay(0.53f);
				LeanTween.rotateY(mMemoryGameHelpFlips[1].gameObject, 180f, 0.1f).setDelay(0.53f);

				LeanTween.rotateZ(mMemoryGameHelpFlips[0].gameObject, -15f, 0.1f).setDelay(1.8f);
				LeanTween.rotateY(mMemoryGameHelpFlips[0].gameObject, 90f, 0.1f).setDelay(1.8f).setOnComplete(() => { mMemoryCards[0].SetActive(false); });
				LeanTween.rotateZ(mMemoryGameHelpFlips[0].gameObject, 0f, 0.1f).setDelay(1.91f);
				LeanTween.rotateY(mMemoryGameHelpFlips[0].gameObject, 180f, 0.1f).setDelay(1.91f);
				LeanTween.rotateZ(mMemoryGameHelpFlips[1].gameObject, -15f, 0.1f).setDelay(2.22f);
				LeanTween.rotateY(mMemoryGameHelpFlips[1].gameObject, 90f, 0.1f).setDelay(2.22f).setOnComplete(() => { mMemoryCards[1].SetActive(false); });
				LeanTween.rotateZ(mMemoryGameHelpFlips[1].gameObject, 0f, 0.1f).setDelay(2.33f);
				LeanTween.rotateY(mMemoryGameHelpFlips[1].gameObject, 180f, 0.1f).setDelay(2.33f);

				LeanTween.delayedCall(4.0f, () => { mAnimating = false; });
			}

			else if(mJigsaw) {
				mAnimating = true;

				// Slides the piece to its final position over 1 s and flashes it, then returns it
				// after a 1.2 s delay, so the cycle ends at about 2.2 s.
				LeanTween.moveLocal(mJigsawPiece, mJigsawFinalPos, 1f).setOnComplete(() => { mJigsawPiece.GetComponent<ImageFlash>().ToggleFlash(true); });
				LeanTween.moveLocal(mJigsawPiece, mJigsawInitPos, 1f).setDelay(1.2f).setOnComplete(() => { mAnimating = false; });
			}

			else if(mSlider) {
				mAnimating = true;

				// The key moves in over 0.5 s and the slider travels from 0.5 s to 2.0 s. The
				// slider returns from 2.2 s to 3.7 s, and the key leaves by 4.2 s, which ends the
				// cycle.
				LeanTween.move(mSliderKey, mKeyFinalPos, 0.5f);
				LeanTween.move(mMainSlider, mMainFinalPos, 1.5f).setDelay(0.5f);
				LeanTween.move(mMainSlider, mMainInitPos, 1.5f).setDelay(2.2f);
				LeanTween.move(mSliderKey, mKeyInitPos, 0.5f).setDelay(3.7f).setOnComplete(() => { mAnimating = false; });

			}
		}
	}

	/// <summary>
	/// Fading in activates the group and tweens alpha to 1. With pSizeAnimate, the alpha tween
	/// takes 80% of pTime and the object starts at 70% of its scale, then pops back to its original
	/// scale over pTime; pTime 0.5 gives 0.4 s of alpha and 0.5 s of scaling. Fading out tweens
	/// alpha to 0 over 90% of pTime, deactivates the group at the end and shrinks it to 20% of its
	/// current scale.
	/// </summary>
	void Fade(bool pFadeIn, CanvasGroup pCanvas, float pTime, float pDelay, bool pSizeAnimate = false) {
		if(pFadeIn) {
			var lTime = pTime;
			if(pSizeAnimate) {
				lTime *= 0.8f;
			}
			pCanvas.gameObject.SetActive(true);
			LeanTween.alphaCanvas(pCanvas, 1f, lTime).setDelay(pDelay);
			if (pSizeAnimate) {
				var lGObj = pCanvas.gameObject;
				var lOrigGObjSize = lGObj.transform.localScale;
				lGObj.transform.localScale = lOrigGObjSize * 0.7f;
				LeanTween.scale (lGObj, lOrigGObjSize, pTime).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
			}
		}else {
			LeanTween.alphaCanvas(pCanvas, 0f, pTime * 0.9f).setDelay(pDelay).setOnComplete(() => { pCanvas.gameObject.SetActive(false); }).setEase(LeanTweenType.easeOutBack);
			var lGObj = pCanvas.gameObject;
			LeanTween.scale (lGObj, lGObj.transform.localScale * 0.2f, pTime).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
		}
	}

	/// <summary>
	/// Unpauses the game and the minigame, stores the seen flag for the shown type and saves. Only
	/// the background group is faded out.
	/// </summary>
	public void CloseHelp() {
		AudioManager.PlaySfx("ui_button_click_big");
		GameManagerIc.GamePause (false);
		MiniGameManager.Pause (false);

		PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats ();
		if (mMemory) {
			aPlayStats.mPlrSaveData.mMemoryHelpCheck = mMemory;
		} else if (mJigsaw) {
			aPlayStats.mPlrSaveData.mJigsawHelpCheck = mJigsaw;
		} else if (mSlider) {
			aPlayStats.mPlrSaveData.mSliderHelpCheck = mSlider;
		}
		SaveGameManager.SetSaveData (aPlayStats.mPlrSaveData);
		SaveGameManager.Save ();
		AudioManager.PlaySfx("sfx_dialog_disappears_whoosh", -1, 0);
		Fade(false, mHelpBg, 0.3f, 0);
	}
}
