/*
 * Drives the hidden-object scene's HUD from game events. One handler is subscribed to five event
 * names in Start and removed in OnDestroy, and it switches on the event's type string. When play
 * begins, it fades in and slides the list panel and the hint and skip buttons into view, then
 * queues a tutorial event. When all objects are found, it slides them back out. Win-dialog events
 * either show the dialog with the current stars and score or fade out and queue a fade-out event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHandler : MonoBehaviour
{
    /// <summary>
    /// Scene objects the handler moves, fades or shows, each looked up with GetComponent when an
    /// event arrives.
    /// </summary>
    public GameObject mWinDialog;
    public GameObject mHOGListPanel;
    public GameObject mButtonHint;
    public GameObject mButtonSkip;
    public GameObject mFader;

	// Start is called before the first frame update
    void Start()
    {
        AddEventHandlers();
    }

	
    private void OnDestroy()
    {
        // Uses the same five names and the same method as AddEventHandlers, so every registration
        // made in Start is undone here.
        RemoveEventHandlers();
	}

	
	private void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("HOGObjectsAllFound", GameEventHandler);
        GameEventManagerIc.AddHandler("HOGShowWinDialog", GameEventHandler);
        GameEventManagerIc.AddHandler("HOGBeginPlay", GameEventHandler);
        GameEventManagerIc.AddHandler("WinDialogExitGame", GameEventHandler);
        GameEventManagerIc.AddHandler("WinDialogContinueGame", GameEventHandler);
	}

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("HOGObjectsAllFound", GameEventHandler);
        GameEventManagerIc.RemoveHandler("HOGShowWinDialog", GameEventHandler);
        GameEventManagerIc.RemoveHandler("HOGBeginPlay", GameEventHandler);
        GameEventManagerIc.RemoveHandler("WinDialogExitGame", GameEventHandler);
        GameEventManagerIc.RemoveHandler("WinDialogContinueGame", GameEventHandler);
	}

    /// <summary>
    /// Events of any other type match no branch and are ignored.
    /// </summary>
    private void GameEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "HOGObjectsAllFound")
        {
            float aDelay = 1.6f;
            float aTime = 0.5f;

            RectTransform aRectTform = mHOGListPanel.gameObject.GetComponent<RectTransform>();

            // The panel's y goes from 0 to -128 over 0.5 s after a 1.6 s delay, ending 2.1 s after
            // the event; x is re-read on each update so only y changes.
            LeanTween.value(0, -128, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float aVal)=>
            {
                aRectTform.anchoredPosition = new Vector2(aRectTform.anchoredPosition.x, aVal);
            });

            RectTransform aRectTformSk = mButtonSkip.gameObject.GetComponent<RectTransform>();
            // The skip and hint buttons move the opposite way, from -50 to 50, with the same delay
            // and duration, so all three finish together.
            LeanTween.value(-50, 50, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float aVal)=>
            {
                aRectTformSk.anchoredPosition = new Vector2(aRectTformSk.anchoredPosition.x, aVal);
            });

            RectTransform aRectTformHint = mButtonHint.gameObject.GetComponent<RectTransform>();
            LeanTween.value(-50, 50, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutQuad).setOnUpdate((float aVal)=>
            {
                aRectTformHint.anchoredPosition = new Vector2(aRectTformHint.anchoredPosition.x, aVal);
            });
        }
        else if (pEvent.mEventType == "HOGBeginPlay")
        {
            float aDelay = 0.5f;
            float aTime = 0.4f;

            PanelFadeToBlack aFade = mFader.GetComponent<PanelFadeToBlack>();
            aFade.Fade(false, 0.3f, 0.0f);

            RectTransform aRectTform = mHOGListPanel.gameObject.GetComponent<RectTransform>();

            // Reverses the all-found slide with easeOutCubic: -128 to 0 for the panel and 50 to
            // -50 for the buttons, each ending 0.9 s after the event.
            LeanTween.value(-128, 0, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float aVal)=>
            {
                aRectTform.anchoredPosition = new Vector2(aRectTform.anchoredPosition.x, aVal);
            });

            RectTransform aRectTformSk = mButtonSkip.gameObject.GetComponent<RectTransform>();

            LeanTween.value(50, -50, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float aVal)=>
            {
                aRectTformSk.anchoredPosition = new Vector2(aRectTformSk.anchoredPosition.x, aVal);
            });

            RectTransform aRectTformHint = mButtonHint.gameObject.GetComponent<RectTransform>();

            LeanTween.value(50, -50, aTime).setDelay(aDelay).setEase(LeanTweenType.easeOutCubic).setOnUpdate((float aVal)=>
            {
                aRectTformHint.anchoredPosition = new Vector2(aRectTformHint.anchoredPosition.x, aVal);
            }).setOnComplete(()=>
            {
                GameEventManagerIc.EnqueueEvent("ShowHOGTutorials", mHOGListPanel, mButtonHint);
            });
        }
        else if (pEvent.mEventType == "HOGShowWinDialog")
        {
            PlayStatsIc aPlayStats = GameManagerIc.GetPlayStats();
            // The dialog is activated before Show is called; the star count is cast to int.
            mWinDialog.SetActive(true);
            mWinDialog.GetComponent<UIWinDialog>().Show((int)aPlayStats.mStars, aPlayStats.mScore, 0.5f);
        }
        else if (pEvent.mEventType == "WinDialogExitGame")
        {
            PanelFadeToBlack aFader = mFader.GetComponent<PanelFadeToBlack>();
            // The 0.6 delay on StartFadeOutGame equals the sum of the two 0.3 values passed to
            // Fade. The PlayerPrefs flag persists beyond this object.
            aFader.Fade(true, 0.3f, 0.3f);
            PlayerPrefs.SetInt("FadeInFromBlack", 1);
            GameEventManagerIc.EnqueueEvent("StartFadeOutGame", 0.6f);
        }
        else if (pEvent.mEventType == "WinDialogContinueGame")
        {
            // Does exactly the same as the exit branch.
            PanelFadeToBlack aFader = mFader.GetComponent<PanelFadeToBlack>();
            aFader.Fade(true, 0.3f, 0.3f);
            PlayerPrefs.SetInt("FadeInFromBlack", 1);
            GameEventManagerIc.EnqueueEvent("StartFadeOutGame", 0.6f);
        }
    }

    public void OnButtonClicked()
    {
        AudioManager.PlaySfx("ui_button_click_big", -1, 0f);
        // Queues the same event that the all-found path handles, so the click triggers the
        // slide-out.
        GameEventManagerIc.EnqueueEvent("HOGObjectsAllFound", 1.2f);
    }
}
