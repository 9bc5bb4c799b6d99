/*
 * Shows one dialogue line at a time through a singleton that Awake registers and the static
 * wrappers reach, so an instance must have woken before any caller. DisplayText sets the portrait
 * and speaker name at once. A coroutine then waits the delay, picks the conversation or big text
 * slot, fades the panel in and types the translated line character by character. The shared
 * mDialogueEnd flag is cleared when typing starts. It can be set from outside to finish the line
 * at once, and it is set again when the line is complete.
 */
using I2.Loc;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DialogTextDisplay : MonoBehaviour {
    public class UIIDs {
        public const int PanelDlg = 0;
        public const int ImgSpeaker = 1;
        public const int TextSpeakerName = 2;
        public const int TextConversation = 3;
        public const int TextPressToContinue = 4;
        public const int TextBig = 5;
        public const int ImgSpeakerFrame = 6;
    }

    private static DialogTextDisplay _mInstance = null;

	public Sprite TransparentSprite;
	public GameObject[] mUIObjects;
	public Vector3 TextPosSmall;
	public Vector3 TextPosBig;
	private bool mDialogueEnd;
	/// <summary>
	/// Index in mUIObjects of the text slot the current line uses. It stays -1 until the first line
	/// picks a slot.
	/// </summary>
	private int mTextDisplayedIx = -1;
	private string mPlrName = string.Empty;
	private void Awake()
	{
		DialogTextDisplay._mInstance = this;
	}
	private void Start()
	{
		this.mPlrName = PlrProfileManager.GetCurrentProfile();
	}
	private void Update()
	{
	}
	public void _FadeInfo(bool pFadeIn, float pTimer, float pDelay)
	{
		if (pFadeIn)
		{
			// Tweens run for 90% of pTimer; for example, a pTimer of 0.4 gives 0.36 s.
			float fadeTime = pTimer * 0.9f;
			GameObject dialogBase = this.mUIObjects[UIIDs.PanelDlg];
			CanvasGroup dialogGroup = dialogBase.GetComponent<CanvasGroup>();
			// Each fade-in restarts the panel from half alpha and a slightly squashed scale, so
			// the fade-in stays visible even when the panel was already fully shown.
			dialogGroup.alpha = 0.5f;
			LeanTween.alphaCanvas(dialogGroup, 1f, fadeTime).setDelay(pDelay);
			RectTransform dialogRect = dialogBase.GetComponent<RectTransform>();
			dialogRect.localScale = new Vector3(0.95f, 0.9f, 1f);
			LeanTween.scale(dialogRect, new Vector3(1f, 1f, 1f), fadeTime).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
			// Text slot indexes are always above 0, and the line's slot is picked before its
			// fade-in, so this always holds.
			if (this.mTextDisplayedIx > 0)
			{
				GameObject textObj = this.mUIObjects[this.mTextDisplayedIx];
				RectTransform textRect = textObj.GetComponent<RectTransform>();
				LeanTween.alphaText(textRect, 1f, fadeTime).setDelay(pDelay);
				if (this.mTextDisplayedIx == UIIDs.TextConversation)
				{
					textRect.anchoredPosition = new Vector2(this.TextPosSmall.x, this.TextPosSmall.y);
				}
				else if (this.mTextDisplayedIx == UIIDs.TextBig)
				{
					textRect.anchoredPosition = new Vector2(this.TextPosBig.x, this.TextPosBig.y);
				}
			}
		}
		else if (this.mTextDisplayedIx > 0)
		{
			float fadeTime = pTimer * 0.9f;
			GameObject dialogBase = this.mUIObjects[UIIDs.PanelDlg];
			RectTransform dialogRect = dialogBase.GetComponent<RectTransform>();
			LeanTween.scale(dialogRect, new Vector3(0.95f, 0.9f, 1f), fadeTime).setDelay(pDelay).setEase(LeanTweenType.easeInQuad);
			GameObject textObj = this.mUIObjects[this.mTextDisplayedIx];
			RectTransform textRect = textObj.GetComponent<RectTransform>();
			LeanTween.alphaText(textRect, 0f, fadeTime).setDelay(pDelay);
			// The target is the slot's rest position shifted 20 units on x. The next fade-in snaps
			// the text back to its rest position.
			Vector3 to = new Vector3(20f, 0f, 0f);
			if (this.mTextDisplayedIx == UIIDs.TextConversation)
			{
				to += this.TextPosSmall;
			}
			else if (this.mTextDisplayedIx == UIIDs.TextBig)
			{
				to += this.TextPosBig;
			}
			LeanTween.move(textRect, to, fadeTime).setDelay(pDelay);
		}
	}
	private IEnumerator TextTypingAnim(DlgDataAk pDlgData, float pTimer, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);

		// Both text slots are cleared so that text from a line that used the other slot does not
		// linger.
		this.mUIObjects[UIIDs.TextConversation].GetComponent<Text>().text = string.Empty;
        this.mUIObjects[UIIDs.TextBig].GetComponent<Text>().text = string.Empty;

		this.mTextDisplayedIx = UIIDs.TextConversation;
        
		// A line with neither a portrait nor a speaker name is shown in the big text slot.
		if (pDlgData.mSpeakerImg == null && string.IsNullOrEmpty(pDlgData.mSpeakerName))
		{
			this.mTextDisplayedIx = UIIDs.TextBig;
		}
		// The fade-in runs once the slot is picked, so it brings back the slot this line uses.
		this._FadeInfo(true, pTimer, 0f);

		Text aDialogText =this.mUIObjects[this.mTextDisplayedIx].GetComponent<Text>();
		string aLocText = LocalizationManager.GetTranslation(pDlgData.mSpeechText, true, 0, true, false, null, null);
        // The <PLAYERNAME> token in the translated text is replaced with the profile name read in
        // Start.
        string aSpeechText = aLocText.Replace("<PLAYERNAME>", this.mPlrName);

		aDialogText.text = string.Empty;
		// Cleared here, after the delay, so GetDialogueEnd reports false only while this line is
		// typing.
		this.mDialogueEnd = false;
		char[] speechChars = aSpeechText.ToCharArray();
		for (int i = 0; i < speechChars.Length; i++)
		{
			char c = speechChars[i];
			// Checked before each character, so setting mDialogueEnd from outside fills in the
			// rest of the line at the next step.
			if (!this.mDialogueEnd)
			{
				aDialogText.text += c;
                // Each wait lasts at least one frame, so the line appears at about one character
                // per frame.
                yield return new WaitForSeconds(0.005f);
			}
			else
			{
				aDialogText.text = aSpeechText;
				break;
			}
		}
		this.mDialogueEnd = true;
	}
	private void _DisplayText(DlgDataAk pDlgData, float pTimer, float pDelay)
	{
		if (pDlgData.mSpeakerImg == null)
		{
			// A missing portrait shows the transparent sprite and hides the frame through its
			// CanvasGroup alpha.
			this.mUIObjects[UIIDs.ImgSpeaker].GetComponent<Image>().sprite = this.TransparentSprite;
			this.mUIObjects[UIIDs.ImgSpeakerFrame].GetComponent<CanvasGroup>().alpha = 0f;
		}
		else
		{
			this.mUIObjects[UIIDs.ImgSpeaker].GetComponent<Image>().sprite = pDlgData.mSpeakerImg;
			this.mUIObjects[UIIDs.ImgSpeakerFrame].GetComponent<CanvasGroup>().alpha = 1f;
		}
		this.mUIObjects[UIIDs.TextSpeakerName].GetComponent<Text>().text = LocalizationManager.GetTranslation(pDlgData.mSpeakerName, true, 0, true, false, null, null);
		base.StartCoroutine(this.TextTypingAnim(pDlgData, pTimer, pDelay));
	}
	public static void DisplayText(DlgDataAk pDlgData, float pTimer, float pDelay)
	{
		DialogTextDisplay._mInstance._DisplayText(pDlgData, pTimer, pDelay);
	}
	public static void FadeText(bool pFadeIn, float pTimer, float pDelay)
	{
		DialogTextDisplay._mInstance._FadeInfo(pFadeIn, pTimer, pDelay);
	}
	public static void SetDialogueEnd(bool pDlgEnd)
	{
		DialogTextDisplay._mInstance.mDialogueEnd = pDlgEnd;
	}
	public static bool GetDialogueEnd()
	{
		return DialogTextDisplay._mInstance.mDialogueEnd;
	}
}
