/*
 * Fades and scales the story dialog in and out, and switches the panel object off once a fade-out
 * has had time to finish. A static FadeDialog forwards to the instance registered in Awake, so
 * callers such as VillageScreen need no reference.
 */
using UnityEngine;
using UnityEngine.UI;

public class VillageStoryPanel : MonoBehaviour
{
    public GameObject Dialog;
    
    private bool mIsFadingOut    = false;
    private float mFadeTimer     = 0f;

    private static VillageStoryPanel _mInstance = null;

    // --------------------------------------------------------------------------

    private void Awake()
    {
        _mInstance = this;
    }

    // --------------------------------------------------------------------------

    // Update is called once per frame
    void Update()
    {
        // Counts down pTimer + pDelay after a fade-out; for example, a 0.3 s fade with a 0.1 s
        // delay deactivates the panel 0.4 s later.
        if (mIsFadingOut)
        {
            mFadeTimer -= Time.deltaTime;
            if (mFadeTimer <= 0f)
            {
                mIsFadingOut = false;
                gameObject.SetActive(false);
            }
        }
    }

    // --------------------------------------------------------------------------
    // Note : Tween Library reference at https://github.com/dentedpixel/LeanTween/wiki/Methods
    public void FadeInfoPanel(bool pFadeIn, float pTimer, float pDelay)
    {
        // Fade In
        if (pFadeIn)
        {
            gameObject.SetActive(true);
            // Fading in cancels a pending deactivation and any running dialog tweens, so an
            // earlier fade-out can't hide the panel afterwards.
            mIsFadingOut = false;
            LeanTween.cancel(Dialog);

            // Fade In Dialog text
            LeanTween.alphaCanvas(Dialog.GetComponent<CanvasGroup>(), 1f, pTimer).setDelay(pDelay);
            
            // Apply scale effect to the panel
            RectTransform panelDialogRectTransform  = Dialog.GetComponent<RectTransform>();
            // The dialog starts at 80% and grows to full size while its alpha rises to 1.
            panelDialogRectTransform.localScale     = new Vector3(0.8f, 0.8f, 1f);
            LeanTween.scale(panelDialogRectTransform, new Vector3(1f, 1f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutQuad);
        }
        else // Fade Out
        {
            // FadeOut Out Dialog text
            LeanTween.alphaCanvas(Dialog.GetComponent<CanvasGroup>(), 0f, pTimer).setDelay(pDelay);

            // Apply scale effect to the panel
            RectTransform panelDialogRectTransform  = Dialog.GetComponent<RectTransform>();
            // Shrinks to 85% while fading; the object stays active until Update's timer runs out.
            LeanTween.scale(panelDialogRectTransform, new Vector3(0.85f, 0.85f, 1f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeInQuad);

            mIsFadingOut = true;
            mFadeTimer   = pTimer + pDelay;
        }
    }

    // --------------------------------------------------------------------------

    public static void FadeDialog(bool pFadeIn, float pTimer, float pDelay)
    {
        // Requires the instance set in Awake; the most recently woken panel receives the call.
        _mInstance.FadeInfoPanel(pFadeIn, pTimer, pDelay);
    }
}
