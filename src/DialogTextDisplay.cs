using I2.Loc;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single instance that shows a dialog line with speaker image and name and types the text out.
/// </summary>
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

    /// <summary>
    /// Set in Awake; the static methods use the most recently awoken instance and need one to
    /// exist.
    /// </summary>
    private static DialogTextDisplay _mInstance = null;

	public Sprite TransparentSprite;
	public GameObject[] mUIObjects;
	public Vector3 TextPosSmall;
	public Vector3 TextPosBig;
	private bool mDialogueEnd;
	/// <summary>
	/// Slot of the text in use: 3 for small text beside a speaker, 5 for big text; -1 before any
	/// line.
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
			float pTimer2 = pTimer * 0.9f;
			GameObject gameObject = this.mUIObjects[0];
			CanvasGroup component = gameObject.GetComponent<CanvasGroup>();
			component.alpha = 0.5f;
			LeanTween.alphaCanvas(component, 1f, pTimer2).setDelay(pDelay);
			RectTransform component2 = gameObject.GetComponent<RectTransform>();
			component2.localScale = new Vector3(0.95f, 0.9f, 1f);
			LeanTween.scale(component2, new Vector3(1f, 1f, 1f), pTimer2).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
			// Text slot indexes are always above 0, so this skips only the first line before any
			// text was chosen.
			if (this.mTextDisplayedIx > 0)
			{
				GameObject gameObject2 = this.mUIObjects[this.mTextDisplayedIx];
				RectTransform component3 = gameObject2.GetComponent<RectTransform>();
				LeanTween.alphaText(component3, 1f, pTimer2).setDelay(pDelay);
				if (this.mTextDisplayedIx == 3)
				{
					component3.anchoredPosition = new Vector2(this.TextPosSmall.x, this.TextPosSmall.y);
				}
				else if (this.mTextDisplayedIx == 5)
				{
					component3.anchoredPosition = new Vector2(this.TextPosBig.x, this.TextPosBig.y);
				}
			}
		}
		else if (this.mTextDisplayedIx > 0)
		{
			float pTimer3 = pTimer * 0.9f;
			GameObject gameObject3 = this.mUIObjects[0];
			RectTransform component4 = gameObject3.GetComponent<RectTransform>();
			LeanTween.scale(component4, new Vector3(0.95f, 0.9f, 1f), pTimer3).setDelay(pDelay).setEase(LeanTweenType.easeInQuad);
			GameObject gameObject4 = this.mUIObjects[this.mTextDisplayedIx];
			RectTransform component5 = gameObject4.GetComponent<RectTransform>();
			LeanTween.alphaText(component5, 0f, pTimer3).setDelay(pDelay);
			// The text slides 20 units right of its resting position while fading out.
			Vector3 to = new Vector3(20f, 0f, 0f);
			if (this.mTextDisplayedIx == 3)
			{
				to += this.TextPosSmall;
			}
			else if (this.mTextDisplayedIx == 5)
			{
				to += this.TextPosBig;
			}
			LeanTween.move(component5, to, pTimer3).setDelay(pDelay);
		}
	}
	private IEnumerator TextTypingAnim(DlgDataAk pDlgData, float pTimer, float pDelay)
	{
		yield return new WaitForSeconds(pDelay);

		this.mUIObjects[3].GetComponent<Text>().text = string.Empty;
        this.mUIObjects[5].GetComponent<Text>().text = string.Empty;

		// The fade-in runs with the previous slot before the new one is picked, so it positions
		// the old text slot.
		this._FadeInfo(true, pTimer, 0f);
		this.mTextDisplayedIx = 3;
        
		// A line with neither speaker image nor name uses the big text slot.
		if (pDlgData.mSpeakerImg == null && string.IsNullOrEmpty(pDlgData.mSpeakerName))
		{
			this.mTextDisplayedIx = 5;
		}

		Text aDialogText =this.mUIObjects[this.mTextDisplayedIx].GetComponent<Text>();
		string aLocText = LocalizationManager.GetTranslation(pDlgData.mSpeechText, true, 0, true, false, null, null);
        // "<PLAYERNAME>" is replaced by the current profile name.
        string aSpeechText = aLocText.Replace("<PLAYERNAME>", this.mPlrName);

		aDialogText.text = string.Empty;
		this.mDialogueEnd = false;
		char[] array = aSpeechText.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			char c = array[i];
			// mDialogueEnd set from outside stops typing and shows the whole line at once.
			if (!this.mDialogueEnd)
			{
				aDialogText.text += c;
                // About 5 ms per character, though each wait lasts at least one frame.
                yield return new WaitForSeconds(0.005f);
			}
			else
			{
				aDialogText.text = aSpeechText;
				break;
			}
		}
		// Also set when typing finishes normally, so the next click advances.
		this.mDialogueEnd = true;
	}
	private void _DisplayText(DlgDataAk pDlgData, float pTimer, float pDelay)
	{
		if (pDlgData.mSpeakerImg == null)
		{
			this.mUIObjects[1].GetComponent<Image>().sprite = this.TransparentSprite;
			// Without a speaker image the frame is hidden and a transparent sprite is shown.
			this.mUIObjects[6].GetComponent<CanvasGroup>().alpha = 0f;
		}
		else
		{
			this.mUIObjects[1].GetComponent<Image>().sprite = pDlgData.mSpeakerImg;
			this.mUIObjects[6].GetComponent<CanvasGroup>().alpha = 1f;
		}
		this.mUIObjects[2].GetComponent<Text>().text = LocalizationManager.GetTranslation(pDlgData.mSpeakerName, true, 0, true, false, null, null);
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
