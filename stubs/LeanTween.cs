// Stand-in for the LeanTween tweening asset: LeanTween (static), LTDescr and LeanTweenType, with only the
// tweens, settings and ease curves the game's scripts call. Tweens really interpolate once per frame in
// scaled time (UpdateAll, called by the engine's frame loop).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// LeanTween's own LeanTweenType has many more curves than these ten, so a member's integer value
/// here need not match the library's; only the names carry over.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeOutQuart,
    easeInSine,
    easeInBack,
    easeOutBack
}

/// <summary>One running tween: what it changes, from/to, timing, ease and callbacks.</summary>
public class LTDescr
{
    internal enum Kind
    {
        Move, MoveRect, MoveLocal, MoveLocalX, MoveLocalY, Scale, ScaleY, Rotate, RotateZ, RotateY, RotateLocal,
        RotateAroundLocal, AlphaSprite, AlphaGraphic, AlphaCanvas, AlphaText, ColorSprite, Value
    }

    internal Kind mKind;
    internal GameObject mTarget;    // null for tweens bound to no object (value(float, ...), delayedCall)
    internal Transform mTransform;
    internal CanvasGroup mCanvasGroup;
    internal Vector3 mFrom;
    internal Vector3 mTo;
    internal Color mFromColor;
    internal Color mToColor;
    internal float mTime;
    internal float mDelay;
    internal float mPassed;
    internal float mLastAngle;
    internal bool mStarted;
    internal bool mFromGiven;
    internal bool mDone;
    internal LeanTweenType mEase = LeanTweenType.linear;
    internal Action mOnStart;
    internal Action<float> mOnUpdate;
    internal Action mOnComplete;
    internal SpriteRenderer[] mSpriteRenderers;
    internal Graphic mGraphic;

    public LTDescr setDelay(float pDelay)
    {
        mDelay = pDelay;
        return this;
    }

    public LTDescr setEase(LeanTweenType pEase)
    {
        mEase = pEase;
        return this;
    }

    public LTDescr setEaseOutBack()
    {
        mEase = LeanTweenType.easeOutBack;
        return this;
    }

    public LTDescr setOnStart(Action pOnStart)
    {
        mOnStart = pOnStart;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> pOnUpdate)
    {
        mOnUpdate = pOnUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action pOnComplete)
    {
        mOnComplete = pOnComplete;
        return this;
    }

    /// <summary>Reads the start values off the target when the tween starts (after its delay).</summary>
    internal void CaptureFrom()
    {
        switch (mKind)
        {
            case Kind.Move: mFrom = mTransform.position; break;
            case Kind.MoveRect:
                Vector2 lAnchored = ((RectTransform)mTransform).anchoredPosition;
                mFrom = new Vector3(lAnchored.x, lAnchored.y, 0f);
                break;
            case Kind.MoveLocal: mFrom = mTransform.localPosition; break;
            case Kind.MoveLocalX: mFrom.x = mTransform.localPosition.x; break;
            case Kind.MoveLocalY: mFrom.x = mTransform.localPosition.y; break;
            case Kind.Scale: mFrom = mTransform.localScale; break;
            case Kind.ScaleY: mFrom.x = mTransform.localScale.y; break;
            case Kind.Rotate: mFrom = SignedAngles(mTransform.eulerAngles); break;
            case Kind.RotateZ: mFrom.x = SignedAngle(mTransform.eulerAngles.z); break;
            case Kind.RotateY: mFrom.x = SignedAngle(mTransform.eulerAngles.y); break;
            case Kind.RotateLocal: mFrom = SignedAngles(mTransform.localEulerAngles); break;
            case Kind.RotateAroundLocal: mLastAngle = 0f; break;
            case Kind.AlphaSprite:
            case Kind.ColorSprite:
                mSpriteRenderers = mTarget.GetComponentsInChildren<SpriteRenderer>(true);
                if (mSpriteRenderers.Length > 0)
                {
                    mFromColor = mSpriteRenderers[0].color;
                }
                mFrom.x = mFromColor.a;
                break;
            case Kind.AlphaGraphic:
            case Kind.AlphaText:
                mGraphic = mKind == Kind.AlphaText ? mTarget.GetComponent<Text>() : mTarget.GetComponent<Graphic>();
                mFrom.x = mGraphic != null ? mGraphic.color.a : 0f;
                break;
            case Kind.AlphaCanvas: mFrom.x = mCanvasGroup != null ? mCanvasGroup.alpha : 0f; break;
            case Kind.Value:
                if (!mFromGiven)
                {
                    mFrom.x = 0f;
                }
                break;
        }
    }

    /// <summary>Sets the target to the eased ratio pV (0 = from, 1 = to).</summary>
    internal void Apply(float pV)
    {
        float lValue = mFrom.x + (mTo.x - mFrom.x) * pV;
        Vector3 lVec = mFrom + (mTo - mFrom) * pV;
        switch (mKind)
        {
            case Kind.Move: mTransform.position = lVec; break;
            case Kind.MoveRect: ((RectTransform)mTransform).anchoredPosition = new Vector2(lVec.x, lVec.y); break;
            case Kind.MoveLocal: mTransform.localPosition = lVec; break;
            case Kind.MoveLocalX:
                Vector3 lPosX = mTransform.localPosition;
                mTransform.localPosition = new Vector3(lValue, lPosX.y, lPosX.z);
                break;
            case Kind.MoveLocalY:
                Vector3 lPosY = mTransform.localPosition;
                mTransform.localPosition = new Vector3(lPosY.x, lValue, lPosY.z);
                break;
            case Kind.Scale: mTransform.localScale = lVec; break;
            case Kind.ScaleY:
                Vector3 lScale = mTransform.localScale;
                mTransform.localScale = new Vector3(lScale.x, lValue, lScale.z);
                break;
            case Kind.Rotate: mTransform.eulerAngles = lVec; break;
            case Kind.RotateZ:
                Vector3 lAnglesZ = mTransform.eulerAngles;
                mTransform.eulerAngles = new Vector3(lAnglesZ.x, lAnglesZ.y, lValue);
                break;
            case Kind.RotateY:
                Vector3 lAnglesY = mTransform.eulerAngles;
                mTransform.eulerAngles = new Vector3(lAnglesY.x, lValue, lAnglesY.z);
                break;
            case Kind.RotateLocal: mTransform.localEulerAngles = lVec; break;
            case Kind.RotateAroundLocal:
                // mFrom holds the local axis, mTo.x the total degrees.
                float lAngle = mTo.x * pV;
                mTransform.Rotate(mFrom, lAngle - mLastAngle);
                mLastAngle = lAngle;
                break;
            case Kind.AlphaSprite:
                foreach (SpriteRenderer lRenderer in mSpriteRenderers)
                {
                    if (lRenderer != null)
                    {
                        Color lColor = lRenderer.color;
                        lRenderer.color = new Color(lColor.r, lColor.g, lColor.b, lValue);
                    }
                }
                break;
            case Kind.ColorSprite:
                Color lLerped = new Color(mFromColor.r + (mToColor.r - mFromColor.r) * pV, mFromColor.g + (mToColor.g - mFromColor.g) * pV,
                    mFromColor.b + (mToColor.b - mFromColor.b) * pV, mFromColor.a + (mToColor.a - mFromColor.a) * pV);
                foreach (SpriteRenderer lRenderer in mSpriteRenderers)
                {
                    if (lRenderer != null)
                    {
                        lRenderer.color = lLerped;
                    }
                }
                break;
            case Kind.AlphaGraphic:
            case Kind.AlphaText:
                if (mGraphic != null)
                {
                    Color lColor = mGraphic.color;
                    mGraphic.color = new Color(lColor.r, lColor.g, lColor.b, lValue);
                }
                break;
            case Kind.AlphaCanvas:
                if (mCanvasGroup != null)
                {
                    mCanvasGroup.alpha = lValue;
                }
                break;
        }
        if (mOnUpdate != null)
        {
            mOnUpdate(lValue);
        }
    }

    static float SignedAngle(float pAngle)
    {
        pAngle %= 360f;
        if (pAngle > 180f)
        {
            pAngle -= 360f;
        }
        else if (pAngle <= -180f)
        {
            pAngle += 360f;
        }
        return pAngle;
    }

    static Vector3 SignedAngles(Vector3 pAngles)
    {
        return new Vector3(SignedAngle(pAngles.x), SignedAngle(pAngles.y), SignedAngle(pAngles.z));
    }

    internal static float Ease(LeanTweenType pEase, float pT)
    {
        const float lBack = 1.70158f;
        switch (pEase)
        {
            case LeanTweenType.easeInQuad: return pT * pT;
            case LeanTweenType.easeOutQuad: return 1f - (1f - pT) * (1f - pT);
            case LeanTweenType.easeInOutQuad: return pT < 0.5f ? 2f * pT * pT : 1f - 2f * (1f - pT) * (1f - pT);
            case LeanTweenType.easeInCubic: return pT * pT * pT;
            case LeanTweenType.easeOutCubic: return 1f - (1f - pT) * (1f - pT) * (1f - pT);
            case LeanTweenType.easeOutQuart: return 1f - (1f - pT) * (1f - pT) * (1f - pT) * (1f - pT);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(pT * Math.PI / 2.0);
            case LeanTweenType.easeInBack: return pT * pT * ((lBack + 1f) * pT - lBack);
            case LeanTweenType.easeOutBack:
                float lU = pT - 1f;
                return 1f + lU * lU * ((lBack + 1f) * lU + lBack);
            default: return pT;
        }
    }
}

/// <summary>Starts, cancels and advances the tweens.</summary>
public static class LeanTween
{
    static List<LTDescr> mTweens = new List<LTDescr>();

    #region Tween creation
    static LTDescr Add(LTDescr.Kind pKind, GameObject pTarget, Vector3 pTo, float pTime)
    {
        LTDescr lTween = new LTDescr();
        lTween.mKind = pKind;
        lTween.mTarget = pTarget;
        lTween.mTransform = pTarget != null ? pTarget.transform : null;
        lTween.mTo = pTo;
        lTween.mTime = pTime;
        mTweens.Add(lTween);
        return lTween;
    }

    static LTDescr AddFloat(LTDescr.Kind pKind, GameObject pTarget, float pTo, float pTime)
    {
        return Add(pKind, pTarget, new Vector3(pTo, 0f, 0f), pTime);
    }

    /// <summary>
    /// LeanTween's init sets how many tweens may run at once and sets up its tween pool for that
    /// count; this stub ignores the count and keeps no limit, because mTweens simply grows with
    /// each tween added.
    /// </summary>
    public static void init(int pMaxSimultaneousTweens)
    {
    }

    public static LTDescr move(GameObject pObj, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.Move, pObj, pTo, pTime); }
    public static LTDescr move(RectTransform pRect, Vector3 pTo, float pTime)
    {
        LTDescr lTween = Add(LTDescr.Kind.MoveRect, pRect.gameObject, pTo, pTime);
        lTween.mTransform = pRect;
        return lTween;
    }

    public static LTDescr moveLocal(GameObject pObj, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.MoveLocal, pObj, pTo, pTime); }
    public static LTDescr moveLocalX(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.MoveLocalX, pObj, pTo, pTime); }
    public static LTDescr moveLocalY(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.MoveLocalY, pObj, pTo, pTime); }
    public static LTDescr scale(GameObject pObj, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.Scale, pObj, pTo, pTime); }
    public static LTDescr scale(RectTransform pRect, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.Scale, pRect.gameObject, pTo, pTime); }
    public static LTDescr scaleY(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.ScaleY, pObj, pTo, pTime); }
    public static LTDescr rotate(GameObject pObj, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.Rotate, pObj, pTo, pTime); }
    public static LTDescr rotate(RectTransform pRect, float pTo, float pTime) { return AddFloat(LTDescr.Kind.RotateZ, pRect.gameObject, pTo, pTime); }
    public static LTDescr rotateZ(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.RotateZ, pObj, pTo, pTime); }
    public static LTDescr rotateY(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.RotateY, pObj, pTo, pTime); }
    public static LTDescr rotateLocal(GameObject pObj, Vector3 pTo, float pTime) { return Add(LTDescr.Kind.RotateLocal, pObj, pTo, pTime); }

    public static LTDescr rotateAroundLocal(GameObject pObj, Vector3 pAxis, float pDegrees, float pTime)
    {
        LTDescr lTween = AddFloat(LTDescr.Kind.RotateAroundLocal, pObj, pDegrees, pTime);
        lTween.mFrom = pAxis;
        return lTween;
    }

    public static LTDescr alpha(GameObject pObj, float pTo, float pTime) { return AddFloat(LTDescr.Kind.AlphaSprite, pObj, pTo, pTime); }
    public static LTDescr alpha(RectTransform pRect, float pTo, float pTime) { return AddFloat(LTDescr.Kind.AlphaGraphic, pRect.gameObject, pTo, pTime); }
    public static LTDescr alphaText(RectTransform pRect, float pTo, float pTime) { return AddFloat(LTDescr.Kind.AlphaText, pRect.gameObject, pTo, pTime); }
    public static LTDescr textAlpha(RectTransform pRect, float pTo, float pTime) { return AddFloat(LTDescr.Kind.AlphaText, pRect.gameObject, pTo, pTime); }

    public static LTDescr alphaCanvas(CanvasGroup pCanvasGroup, float pTo, float pTime)
    {
        LTDescr lTween = AddFloat(LTDescr.Kind.AlphaCanvas, pCanvasGroup.gameObject, pTo, pTime);
        lTween.mCanvasGroup = pCanvasGroup;
        return lTween;
    }

    public static LTDescr color(GameObject pObj, Color pTo, float pTime)
    {
        LTDescr lTween = Add(LTDescr.Kind.ColorSprite, pObj, Vector3.zero, pTime);
        lTween.mToColor = pTo;
        return lTween;
    }

    public static LTDescr value(GameObject pObj, float pFrom, float pTo, float pTime)
    {
        LTDescr lTween = AddFloat(LTDescr.Kind.Value, pObj, pTo, pTime);
        lTween.mFrom = new Vector3(pFrom, 0f, 0f);
        lTween.mFromGiven = true;
        return lTween;
    }

    public static LTDescr value(float pFrom, float pTo, float pTime)
    {
        return value(null, pFrom, pTo, pTime);
    }

    /// <summary>Runs pCallback once pDelay seconds of scaled time have passed.</summary>
    public static LTDescr delayedCall(float pDelay, Action pCallback)
    {
        LTDescr lTween = AddFloat(LTDescr.Kind.Value, null, 0f, pDelay);
        lTween.mFromGiven = true;
        lTween.mOnComplete = pCallback;
        return lTween;
    }
    #endregion

    #region Queries and cancelling
    public static bool isTweening(GameObject pObj)
    {
        foreach (LTDescr lTween in mTweens)
        {
            if (!lTween.mDone && (object)lTween.mTarget == (object)pObj && pObj != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Removes the object's tweens without running their onComplete.</summary>
    public static void cancel(GameObject pObj)
    {
        if ((object)pObj == null)
        {
            return;
        }
        foreach (LTDescr lTween in mTweens)
        {
            if ((object)lTween.mTarget == (object)pObj)
            {
                lTween.mDone = true;
            }
        }
        mTweens.RemoveAll(pTween => pTween.mDone);
    }

    public static void cancel(RectTransform pRect)
    {
        if ((object)pRect != null)
        {
            cancel(pRect.gameObject);
        }
    }
    #endregion

    #region Engine hooks
    /// <summary>Advances every tween by Time.deltaTime; called by the engine once per frame.</summary>
    internal static void UpdateAll()
    {
        float lDeltaTime = Time.deltaTime;
        foreach (LTDescr lTween in mTweens.ToArray())
        {
            if (lTween.mDone)
            {
                continue;
            }
            if ((object)lTween.mTarget != null && lTween.mTarget == null)
            {
                // Its GameObject was destroyed: dropped silently.
                lTween.mDone = true;
                continue;
            }
            try
            {
                float lStep = lDeltaTime;
                if (lTween.mDelay > 0f)
                {
                    lTween.mDelay -= lStep;
                    if (lTween.mDelay > 0f)
                    {
                        continue;
                    }
                    lStep = -lTween.mDelay;
                    lTween.mDelay = 0f;
                }
                if (!lTween.mStarted)
                {
                    lTween.mStarted = true;
                    lTween.CaptureFrom();
                    if (lTween.mOnStart != null)
                    {
                        lTween.mOnStart();
                    }
                }
                lTween.mPassed += lStep;
                float lRatio = lTween.mTime <= 0f ? 1f : Math.Min(1f, lTween.mPassed / lTween.mTime);
                lTween.Apply(LTDescr.Ease(lTween.mEase, lRatio));
                if (lRatio >= 1f && !lTween.mDone)
                {
                    lTween.mDone = true;
                    if (lTween.mOnComplete != null)
                    {
                        lTween.mOnComplete();
                    }
                }
            }
            catch (Exception e)
            {
                // As in Unity, an exception in a tween's callback is logged and the game goes on; the tween ends.
                lTween.mDone = true;
                UnityEngine.Engine.ReportException(e);
            }
        }
        mTweens.RemoveAll(pTween => pTween.mDone);
    }

    internal static void ResetAll()
    {
        mTweens.Clear();
    }
    #endregion
}
