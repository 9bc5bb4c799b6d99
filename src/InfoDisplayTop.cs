/*
 * Shows a translated message at the top of the screen for each DisplayInfoTextTop game event,
 * listening from Start until OnDestroy.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class InfoDisplayTop : MonoBehaviour
{
	public GameObject InfoBG;
	public Text mText;
	public float mFadeInTime = 0.3f;
	public float mDisplayTime = 3f;
	private void Start()
	{
		this.AddEventHandlers();
	}
	private void OnDestroy()
	{
		this.RemoveEventHandlers();
	}
	public void DisplayText(string pText)
	{
		if (string.IsNullOrEmpty(pText))
		{
			return;
		}
		// Cancelling the tweens on this object lets a new message restart the timing instead of
		// being cut off by the older message's scheduled fade-out.
		LeanTween.cancel(base.gameObject);
		this.mText.text = pText;
		CanvasGroup canvasGroup = base.gameObject.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(canvasGroup, 1f, this.mFadeInTime);
		// With the default values, the fade-out starts at 3.3 s and is done by 3.4 s.
		LeanTween.alphaCanvas(canvasGroup, 0f, 0.1f).setDelay(this.mFadeInTime + this.mDisplayTime);
	}
	private void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler("DisplayInfoTextTop", new GameEventHandler(this.GameEventHandler));
	}
	private void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler("DisplayInfoTextTop", new GameEventHandler(this.GameEventHandler));
	}
	private void GameEventHandler(GameEventIc pEvent)
	{
		if (pEvent.mEventType == "DisplayInfoTextTop")
		{
			string textKey = (string)pEvent.mEventData;
			string translated = LocalizationManager.GetTranslation(textKey, true, 0, true, false, null, null);
			// An empty translation falls back to showing the key itself.
			if (string.IsNullOrEmpty(translated))
			{
				translated = textKey;
			}
			this.DisplayText(translated);
		}
	}
}
