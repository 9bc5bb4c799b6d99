// Stand-in for Unity's object model: UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour.
// A destroyed object compares equal to null; Destroy takes effect at the end of the frame; Instantiate clones a
// GameObject hierarchy, pointing references into the source hierarchy at the matching clone objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId = 1;
        readonly int mInstanceId = sNextId++;
        internal bool mDestroyed;
        string mName = "";

        public string name
        {
            get { return this is Component c && c.mGameObject != null ? c.mGameObject.name : mName; }
            set { if (this is Component c && c.mGameObject != null) { c.mGameObject.name = value; } else { mName = value; } }
        }

        public int GetInstanceID() { return mInstanceId; }

        static bool IsNull(Object pObj) { return ReferenceEquals(pObj, null) || pObj.mDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) { return IsNull(a) && IsNull(b); }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object pObj) { return !IsNull(pObj); }
        public override bool Equals(object pOther) { return pOther is Object o ? this == o : pOther == null && IsNull(this); }
        public override int GetHashCode() { return mInstanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object pObj) { Engine.Destroy(pObj, 0f); }
        public static void Destroy(Object pObj, float pDelay) { Engine.Destroy(pObj, pDelay); }
        public static void DestroyImmediate(Object pObj) { Engine.DestroyNow(pObj); }
        public static void DontDestroyOnLoad(Object pObj)
        {
            GameObject lGo = pObj is Component c ? c.gameObject : pObj as GameObject;
            // A component or child object moves its whole root hierarchy here, while Unity acts
            // only on root objects and warns for others.
            if (lGo != null) { Engine.SetSceneOf(lGo.transform.root.gameObject, Engine.DontDestroyHandle); }
        }

        public static T Instantiate<T>(T pOriginal) where T : Object { return Engine.Instantiate(pOriginal, null, false, null); }
        public static T Instantiate<T>(T pOriginal, Transform pParent) where T : Object { return Engine.Instantiate(pOriginal, pParent, false, null); }
        public static T Instantiate<T>(T pOriginal, Transform pParent, bool pWorldPositionStays) where T : Object { return Engine.Instantiate(pOriginal, pParent, pWorldPositionStays, null); }
        public static T Instantiate<T>(T pOriginal, Vector3 pPosition, Quaternion pRotation) where T : Object { return Engine.Instantiate(pOriginal, null, true, (pPosition, pRotation)); }
        public static T Instantiate<T>(T pOriginal, Vector3 pPosition, Quaternion pRotation, Transform pParent) where T : Object { return Engine.Instantiate(pOriginal, pParent, true, (pPosition, pRotation)); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Engine.SceneComponents())
            {
                if (c is T t && c.gameObject.activeInHierarchy) { return t; }
            }
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> lList = new List<T>();
            foreach (Component c in Engine.SceneComponents())
            {
                if (c is T t && c.gameObject.activeInHierarchy) { lList.Add(t); }
            }
            return lList.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal int mScene;
        internal Transform mTransform;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws for a tag not defined
        /// in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string pName, params Type[] pComponents)
        {
            name = pName;
            mScene = Engine.CurrentHandle;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Engine.Register(this);
            foreach (Type t in pComponents) { AddComponent(t); }
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = mTransform; t != null; t = t.mParent) { if (!t.mGameObject.mActiveSelf) { return false; } }
                return !mDestroyed;
            }
        }
        /// <summary>
        /// Compares the strings only; Unity also reports an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string pTag) { return tag == pTag; }

        public void SetActive(bool pValue)
        {
            if (mActiveSelf == pValue) { return; }
            List<Behaviour> lWasActive = Engine.ActiveBehaviours(this);
            mActiveSelf = pValue;
            Engine.ActivationChanged(this, lWasActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type pType)
        {
            if (pType == typeof(Transform)) { return mTransform; }
            if (pType == typeof(RectTransform))
            {
                if (mTransform is RectTransform lRt) { return lRt; }
                return mTransform.BecomeRect();
            }
            Component lComp = (Component)Activator.CreateInstance(pType, true);
            lComp.mGameObject = this;
            mComponents.Add(lComp);
            Engine.ComponentAdded(lComp);
            return lComp;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents) { if (c is T t && !c.mDestroyed) { return t; } }
            return default(T);
        }
        public Component GetComponent(Type pType)
        {
            foreach (Component c in mComponents) { if (pType.IsInstanceOfType(c) && !c.mDestroyed) { return c; } }
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> lList = new List<T>();
            foreach (Component c in mComponents) { if (c is T t && !c.mDestroyed) { lList.Add(t); } }
            return lList.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool pIncludeInactive)
        {
            if (!pIncludeInactive && !activeInHierarchy) { return default(T); }
            T lFound = GetComponent<T>();
            if (lFound != null) { return lFound; }
            foreach (Transform t in mTransform.mChildren.ToArray())
            {
                lFound = t.gameObject.GetComponentInChildren<T>(pIncludeInactive);
                if (lFound != null) { return lFound; }
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool pIncludeInactive)
        {
            List<T> lList = new List<T>();
            CollectInChildren(lList, pIncludeInactive);
            return lList.ToArray();
        }
        void CollectInChildren<T>(List<T> pList, bool pIncludeInactive)
        {
            if (!pIncludeInactive && !activeInHierarchy) { return; }
            pList.AddRange(GetComponents<T>());
            foreach (Transform t in mTransform.mChildren.ToArray()) { t.gameObject.CollectInChildren(pList, pIncludeInactive); }
        }
        /// <summary>
        /// Inactive parents are searched too, unlike Unity's GetComponentInParent without
        /// arguments, which returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                T lFound = t.gameObject.GetComponent<T>();
                if (lFound != null) { return lFound; }
            }
            return default(T);
        }

        /// <summary>The first active scene object with that name; a name with '/' is a path from a root.</summary>
        public static GameObject Find(string pName)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                if (pName.Contains("/"))
                {
                    if (go.transform.mParent == null && pName.StartsWith(go.name + "/"))
                    {
                        Transform lT = go.transform.Find(pName.Substring(go.name.Length + 1));
                        if (lT != null && lT.gameObject.activeInHierarchy) { return lT.gameObject; }
                    }
                }
                else if (go.name == pName) { return go; }
            }
            return null;
        }
        public static GameObject FindWithTag(string pTag)
        {
            // An undefined tag just finds nothing here, where Unity throws.
            foreach (GameObject go in Engine.SceneObjects()) { if (go.activeInHierarchy && go.tag == pTag) { return go; } }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;
        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.mTransform; } }
        public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
        public bool CompareTag(string pTag) { return mGameObject.tag == pTag; }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type pType) { return mGameObject.GetComponent(pType); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool pIncludeInactive) { return mGameObject.GetComponentInChildren<T>(pIncludeInactive); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool pIncludeInactive) { return mGameObject.GetComponentsInChildren<T>(pIncludeInactive); }
        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

        /// <summary>What this component draws or plays, for the start program's `show`; null when nothing.</summary>
        internal virtual string Drawn() { return null; }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;
        internal bool mAwoken;
        internal bool mOnEnableCalled;
        internal bool mStarted;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) { return; }
                mEnabled = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator pRoutine) { return Coroutine.Start(this, pRoutine); }
        public void StopCoroutine(Coroutine pRoutine) { if (pRoutine != null) { pRoutine.mDone = true; } }
        public void StopAllCoroutines() { Coroutine.StopAll(this); }
        public static void print(object pMessage) { Debug.Log(pMessage); }
    }
}
