/*
 * Sets text on, and fades the alpha of, whichever TextMeshPro component sits on this object. The
 * world-space TextMeshPro is preferred over the UI variant. Fades run as LeanTween value tweens
 * whose update callbacks write the alpha into the shared mCurColor and copy it onto the text.
 */
using UnityEngine;
using TMPro;


public class FadeTmProText : MonoBehaviour {

  
  
    TextMeshPro mTMesh;
    TextMeshProUGUI mTMeshUI;

    /// <summary>
    /// Shared by every tween callback. Its RGB is captured when a fade starts, so colour changes
    /// made to the text during a fade are overwritten.
    /// </summary>
    Color mCurColor = Color.white;
    

    void Awake()
    {
        mTMesh = GetComponent<TextMeshPro> ();
        mTMeshUI = GetComponent<TextMeshProUGUI> ();
    }

    public void SetText(string pText)
    {
        // Null or empty text is ignored and the previous text stays.
        if (string.IsNullOrEmpty (pText) == false) {
            if (mTMesh != null) {
                mTMesh.text = pText;
            } else if (mTMeshUI != null) {
                mTMeshUI.text = pText;
            }
        }
    }

    public void Fade(bool pFadeIn , float pTimer){

        if (pFadeIn) {
            if (mTMesh != null) {
                mCurColor = mTMesh.color;
                // A fade-in first snaps alpha to 0, so it always runs from fully transparent to
                // fully opaque over pTimer seconds, whatever the current alpha.
                mCurColor = new Color (mCurColor.r, mCurColor.g, mCurColor.b, 0.0f);

                mTMesh.color = mCurColor;

                LeanTween.value (0.0f, 1.0f, pTimer).setOnUpdate ((float pVal) => {
                    mCurColor.a = pVal;
                    mTMesh.color = mCurColor;
                });
            } else if (mTMeshUI != null) {
                mCurColor = mTMeshUI.color;
                mCurColor = new Color (mCurColor.r, mCurColor.g, mCurColor.b, 0.0f);

                mTMeshUI.color = mCurColor;

                LeanTween.value (0.0f, 1.0f, pTimer).setOnUpdate ((float pVal) => {
                    mCurColor.a = pVal;
                    mTMeshUI.color = mCurColor;
                });
            }
        } else {
            if (mTMesh != null) {
                mCurColor = mTMesh.color;
                // A fade-out starts from the current alpha, e.g. 0.6 falls to 0 over pTimer
                // seconds. Earlier tweens are not cancelled and keep writing alpha too.
                LeanTween.value(mCurColor.a, 0.0f, pTimer).setOnUpdate ((float pVal) => {
                    mCurColor.a = pVal;
                    mTMesh.color = mCurColor;
                });
            } else if (mTMeshUI != null) {
                mCurColor = mTMeshUI.color;
                LeanTween.value(mCurColor.a, 0.0f, pTimer).setOnUpdate ((float pVal) => {
                    mCurColor.a = pVal;
                    mTMeshUI.color = mCurColor;
                });
            }
        }
    }
}
