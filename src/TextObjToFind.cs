/*
 * Drives one entry of the objects-to-find list, shown as TextMeshPro text. The text setter and
 * Fade(true) look up the text component lazily. Fade(false) starts a removal sequence that Update
 * runs: particles, a 1.2x grow, then a shrink and fade before the object is destroyed. GetCentre
 * and SetPivotAtTextCentre both measure from the text bounds centre with its y set to zero.
 */
using UnityEngine;
using TMPro;

public class TextObjToFind : MonoBehaviour
{
    string _text;
    public string text
    {
        get { return _text; }
        set
        {
            _text = value;
            // Caches the component on first use, so text can be set before any other setup.
            if (mText == null)
            {
                mText = gameObject.GetComponent<TextMeshProUGUI>();
            }
            mText.text = value;
        }
    }

    public ParticleSystem aPsys;
    TextMeshProUGUI mText;
    int mState;
    float mStateTimer;

    public void Fade(bool pFadeIn, float pTimer, float pDelay = 0f)
    {
        if (pFadeIn == true)
        {
            if (mText == null)
            {
                mText = gameObject.GetComponent<TextMeshProUGUI>();
            }
            Color aCol = mText.color;
            LeanTween.cancel(gameObject);
            // aCol is a copy of the colour taken once, and each tween step writes only its alpha
            // back.
            LeanTween.value(gameObject, 0.0f, 1.0f, pTimer).setDelay(pDelay).setOnUpdate((float pValue) => 
            {
                aCol.a = pValue;
                mText.color = aCol;
            });
        }
        else
        {
            // Requires aPsys to be assigned. The delay lengthens only the first wait before the
            // grow.
            aPsys.Play();
            mState = 1;
            // With a delay of 0, the grow starts after 0.8 s, the shrink at 1.1 s, and the object
            // is destroyed at about 1.8 s.
            mStateTimer = 0.8f + pDelay;
        }
    }

    void Update()
    {
        if (mState == 1)
        {
            mStateTimer -= Time.deltaTime;

            if (mStateTimer <= 0.0f)
            {
                mState++;
                mStateTimer = 0.3f;
                Vector3 lScale = gameObject.transform.localScale;
                // The grow is based on the current scale, so an earlier scale change compounds
                // with it.
                LeanTween.scale(gameObject, lScale * 1.2f, mStateTimer).setEase(LeanTweenType.easeInBack);
            }
        }
        else if (mState == 2)
        {
            mStateTimer -= Time.deltaTime;

            if (mStateTimer <= 0.0f)
            {
                mState++;
                mStateTimer = 0.3f;
                // Stops the grow tween so it cannot fight the shrink.
                LeanTween.cancel(gameObject);
                Vector3 lScale = gameObject.transform.localScale;
                LeanTween.scale(gameObject, lScale * 0.1f, mStateTimer).setEase(LeanTweenType.easeInQuad);

                Color aCol = mText.color;
                LeanTween.value(gameObject, aCol.a, 0.0f, mStateTimer).setOnUpdate((float pValue) =>
                {
                    aCol.a = pValue;
                    mText.color = aCol;
                });

                // Destruction waits 0.4 s longer than the tweens, so they finish first.
                Destroy(gameObject, mStateTimer + 0.4f);
            }
        }
    }

    public void SetPivotAtTextCentre()
    {
        TextMeshProUGUI lText = gameObject.GetComponent<TextMeshProUGUI>();
        Vector3 lTextBoundsCentre = lText.bounds.center;
        lTextBoundsCentre.y = 0.0f;
        RectTransform rTform = null;
       
        if (aPsys != null)
        {
            // Moves the particle system so it sits at the horizontal centre of the text. For a
            // width of 200 and a centre x of 20, the anchored x becomes -80.
            rTform = aPsys.gameObject.GetComponent<RectTransform>();
            Vector3 lTpos = lTextBoundsCentre;
            lTpos.x = rTform.rect.width / 2.0f - lTextBoundsCentre.x;
            rTform.anchoredPosition = -lTpos;
        }

        rTform = gameObject.GetComponent<RectTransform>();
        // Skips a zero-width rect to avoid dividing by zero. For a width of 200 and a centre x of
        // 20, the pivot x becomes 0.1.
        if (rTform.rect.width > 0)
        {
            Vector2 lVec = rTform.pivot;
            lVec.x = lText.bounds.center.x / rTform.rect.width;
            rTform.pivot = lVec;
        }
    }

    public Vector3 GetCentre()
    {
        TextMeshProUGUI lText = gameObject.GetComponent<TextMeshProUGUI>();
        Vector3 lTextBoundsCentre = lText.bounds.center;
        lTextBoundsCentre.y = 0.0f;
        // The local bounds offset is added to the world origin as it is, without the transform's
        // scale or rotation.
        return transform.TransformPoint(Vector3.zero) + lTextBoundsCentre;
    }
}
