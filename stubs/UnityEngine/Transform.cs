// Stand-in for Unity's Transform and RectTransform: a hierarchy with local and world position, rotation and scale.
// A RectTransform's anchoredPosition is its local x,y (anchors at the parent's pivot); rect follows sizeDelta and pivot.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition = Vector3.zero;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        internal RectTransform BecomeRect()
        {
            RectTransform lRt = new RectTransform();
            lRt.mGameObject = mGameObject;
            lRt.mParent = mParent;
            lRt.mChildren.AddRange(mChildren);
            lRt.mLocalPosition = mLocalPosition;
            lRt.mLocalRotation = mLocalRotation;
            lRt.mLocalScale = mLocalScale;
            if (mParent != null) { mParent.mChildren[mParent.mChildren.IndexOf(this)] = lRt; }
            foreach (Transform c in mChildren) { c.mParent = lRt; }
            mGameObject.mComponents[mGameObject.mComponents.IndexOf(this)] = lRt;
            mGameObject.mTransform = lRt;
            return lRt;
        }

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
        public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { mLocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// This multiplies scales component by component and ignores the parents' rotations, unlike
        /// Unity, whose lossyScale accounts for a rotated parent.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 pLocal)
        {
            Vector3 lWorld = mLocalRotation * Vector3.Scale(mLocalScale, pLocal) + mLocalPosition;
            return mParent == null ? lWorld : mParent.TransformPoint(lWorld);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 pWorld)
        {
            Vector3 lInParent = mParent == null ? pWorld : mParent.InverseTransformPoint(pWorld);
            Vector3 lUnrotated = Quaternion.Inverse(mLocalRotation) * (lInParent - mLocalPosition);
            return new Vector3(Div(lUnrotated.x, mLocalScale.x), Div(lUnrotated.y, mLocalScale.y), Div(lUnrotated.z, mLocalScale.z));
        }
        public Vector3 TransformDirection(Vector3 pDir) { return rotation * pDir; }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform parent { get { return mParent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.mParent != null) { t = t.mParent; } return t; } }
        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int pIndex) { return mChildren[pIndex]; }
        /// <summary>
        /// A root object reports 0 here and SetSiblingIndex does nothing on a root, unlike Unity,
        /// where root objects have and change their order in the scene.
        /// </summary>
        public int GetSiblingIndex() { return mParent == null ? 0 : mParent.mChildren.IndexOf(this); }
        public void SetSiblingIndex(int pIndex)
        {
            if (mParent == null) { return; }
            mParent.mChildren.Remove(this);
            mParent.mChildren.Insert(Mathf.Clamp(pIndex, 0, mParent.mChildren.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public bool IsChildOf(Transform pParent)
        {
            for (Transform t = this; t != null; t = t.mParent) { if (t == pParent) { return true; } }
            return false;
        }

        public void SetParent(Transform pParent) { SetParent(pParent, true); }
        public void SetParent(Transform pParent, bool pWorldPositionStays)
        {
            if (pParent == mParent) { return; }
            Vector3 lPos = position; Quaternion lRot = rotation; Vector3 lScale = lossyScale;
            List<Behaviour> lWasActive = Engine.ActiveBehaviours(mGameObject);
            if (mParent != null) { mParent.mChildren.Remove(this); }
            mParent = pParent;
            if (pParent != null) { pParent.mChildren.Add(this); }
            if (pWorldPositionStays)
            {
                position = lPos;
                rotation = lRot;
                Vector3 lParentScale = pParent == null ? Vector3.one : pParent.lossyScale;
                mLocalScale = new Vector3(Div(lScale.x, lParentScale.x), Div(lScale.y, lParentScale.y), Div(lScale.z, lParentScale.z));
            }
            Engine.SetSceneOf(mGameObject, pParent == null ? Engine.CurrentHandleFor(mGameObject) : pParent.mGameObject.mScene);
            Engine.ActivationChanged(mGameObject, lWasActive);
        }
        public void DetachChildren()
        {
            foreach (Transform c in mChildren.ToArray()) { c.SetParent(null, true); }
        }

        /// <summary>The child at that name, or at a path of names separated by '/'.</summary>
        public Transform Find(string pName)
        {
            Transform lCur = this;
            foreach (string lPart in pName.Split('/'))
            {
                Transform lNext = null;
                foreach (Transform c in lCur.mChildren) { if (c.name == lPart) { lNext = c; break; } }
                if (lNext == null) { return null; }
                lCur = lNext;
            }
            return lCur;
        }

        public void Rotate(Vector3 pEulers) { Rotate(pEulers, Space.Self); }
        public void Rotate(Vector3 pEulers, Space pRelativeTo)
        {
            Quaternion lRot = Quaternion.Euler(pEulers);
            if (pRelativeTo == Space.Self) { mLocalRotation = mLocalRotation * lRot; }
            else { rotation = lRot * rotation; }
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space pRelativeTo) { Rotate(new Vector3(x, y, z), pRelativeTo); }
        public void Rotate(Vector3 pAxis, float pAngle) { Rotate(pAxis, pAngle, Space.Self); }
        public void Rotate(Vector3 pAxis, float pAngle, Space pRelativeTo)
        {
            Quaternion lRot = Quaternion.AngleAxis(pAngle, pAxis);
            if (pRelativeTo == Space.Self) { mLocalRotation = mLocalRotation * lRot; }
            else { rotation = lRot * rotation; }
        }
        public void Translate(Vector3 pTranslation) { Translate(pTranslation, Space.Self); }
        public void Translate(Vector3 pTranslation, Space pRelativeTo)
        {
            position = position + (pRelativeTo == Space.Self ? rotation * pTranslation : pTranslation);
        }

        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 mSizeDelta = new Vector2(100f, 100f);
        internal Vector2 mPivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// anchorMin and anchorMax are never read here, unlike Unity. In Unity they set the point
        /// that anchoredPosition is measured from and make rect stretch with the parent. Here
        /// anchoredPosition is the local x,y and rect is sizeDelta alone.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(mLocalPosition.x, mLocalPosition.y); }
            set { mLocalPosition = new Vector3(value.x, value.y, mLocalPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Vector2 sizeDelta { get { return mSizeDelta; } set { mSizeDelta = value; } }
        public Vector2 pivot { get { return mPivot; } set { mPivot = value; } }
        public Rect rect { get { return new Rect(-mPivot.x * mSizeDelta.x, -mPivot.y * mSizeDelta.y, mSizeDelta.x, mSizeDelta.y); } }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(mSizeDelta, mPivot); }
            set { Vector2 lMax = offsetMax; mSizeDelta = lMax - value; anchoredPosition = value + Vector2.Scale(mSizeDelta, mPivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(mSizeDelta, Vector2.one - mPivot); }
            set { Vector2 lMin = offsetMin; mSizeDelta = value - lMin; anchoredPosition = lMin + Vector2.Scale(mSizeDelta, mPivot); }
        }
    }
}
