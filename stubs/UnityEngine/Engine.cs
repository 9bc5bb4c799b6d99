// Stand-in for the Unity player loop: the object registry, the message calls (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy, mouse and 2D physics messages), deferred destruction, Instantiate's cloning
// and scene loading. The start program builds scenes through SceneBuilder and drives frames with Step().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal const int AssetHandle = 0;
        internal const int DontDestroyHandle = 1;
        static int sSceneHandle = 2;
        static bool sBuildingScene;
        static readonly List<GameObject> sObjects = new List<GameObject>();
        static readonly List<Behaviour> sBehaviours = new List<Behaviour>();
        static readonly List<(Object obj, float time)> sDestroyQueue = new List<(Object, float)>();
        static string sPendingScene;
        static bool sAssetMode;

        /// <summary>Set by the start program: builds the named scene's objects (called with Awake held back).</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Set by the start program: the scenes in build order (index = build index).</summary>
        public static string[] BuildScenes = new string[0];
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Where exceptions thrown by game code are reported (as Unity logs them and goes on).</summary>
        public static Action<Exception> ExceptionLogger = e => Console.WriteLine("Exception: " + e);
        public static int ExceptionCount { get; private set; }

        internal static int CurrentHandle { get { return sAssetMode ? AssetHandle : sSceneHandle; } }
        internal static int CurrentHandleFor(GameObject pGo) { return pGo.mScene == AssetHandle || pGo.mScene == DontDestroyHandle ? pGo.mScene : sSceneHandle; }
        internal static string ActiveSceneName = "";
        internal static int ActiveSceneIndex = -1;

        #region Registry
        internal static void Register(GameObject pGo) { sObjects.Add(pGo); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in sObjects.ToArray()) { if (!go.mDestroyed && go.mScene != AssetHandle) { yield return go; } }
        }
        internal static IEnumerable<Component> SceneComponents()
        {
            foreach (GameObject go in SceneObjects())
            {
                foreach (Component c in go.mComponents.ToArray()) { if (!c.mDestroyed) { yield return c; } }
            }
        }

        internal static void SetSceneOf(GameObject pGo, int pHandle)
        {
            bool lWasAsset = pGo.mScene == AssetHandle;
            pGo.mScene = pHandle;
            foreach (Transform c in pGo.transform.mChildren) { SetSceneOf(c.gameObject, pHandle); }
            if (lWasAsset && pHandle != AssetHandle && pGo.transform.mParent != null) { ActivationChanged(pGo, new List<Behaviour>()); }
        }

        /// <summary>Makes a prefab: a GameObject outside every scene, never updated, used as Instantiate's source.</summary>
        public static GameObject CreatePrefab(string pName, params Type[] pComponents)
        {
            sAssetMode = true;
            try { return new GameObject(pName, pComponents); }
            finally { sAssetMode = false; }
        }
        #endregion

        #region Messages
        /// <summary>
        /// These are the only message names this stub ever looks up, so methods such as
        /// OnTriggerExit2D or OnCollisionExit2D are never called, unlike Unity, which sends those
        /// messages too.
        /// </summary>
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            public MethodInfo OnMouseDown, OnMouseDrag, OnMouseUp, OnMouseEnter, OnMouseExit;
            public MethodInfo OnTriggerEnter2D, OnCollisionEnter2D, OnApplicationFocus;
        }
        static readonly Dictionary<Type, Messages> sMessages = new Dictionary<Type, Messages>();

        static Messages MessagesOf(Type pType)
        {
            if (sMessages.TryGetValue(pType, out Messages lMsgs)) { return lMsgs; }
            lMsgs = new Messages();
            foreach (FieldInfo f in typeof(Messages).GetFields())
            {
                for (Type t = pType; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    MethodInfo m = null;
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == f.Name && !mi.IsGenericMethod) { m = mi; break; }
                    }
                    if (m != null) { f.SetValue(lMsgs, m); break; }
                }
            }
            sMessages[pType] = lMsgs;
            return lMsgs;
        }

        static object Call(Behaviour pTarget, MethodInfo pMethod, params object[] pArgs)
        {
            if (pMethod == null) { return null; }
            try
            {
                object[] lArgs = pMethod.GetParameters().Length == 0 ? null : pArgs;
                return pMethod.Invoke(pTarget, lArgs);
            }
            catch (TargetInvocationException e) { ReportException(e.InnerException ?? e); }
            return null;
        }

        public static void ReportException(Exception e)
        {
            ExceptionCount++;
            ExceptionLogger(e);
        }

        /// <summary>Sends a message to every MonoBehaviour of the object (as Unity's mouse and physics messages).</summary>
        internal static void SendMessage(GameObject pGo, string pName, params object[] pArgs)
        {
            if (pGo == null) { return; }
            foreach (Component c in pGo.mComponents.ToArray())
            {
                // Disabled behaviours are skipped here, unlike Unity, which also sends collision
                // and trigger messages to disabled MonoBehaviours.
                if (c is MonoBehaviour mb && !mb.mDestroyed && mb.mEnabled && mb.mAwoken)
                {
                    Call(mb, MessageNamed(mb.GetType(), pName), pArgs);
                }
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> sNamed = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo MessageNamed(Type pType, string pName)
        {
            if (!sNamed.TryGetValue((pType, pName), out MethodInfo m))
            {
                m = (MethodInfo)typeof(Messages).GetField(pName).GetValue(MessagesOf(pType));
                sNamed[(pType, pName)] = m;
            }
            return m;
        }

        internal static bool HasMessage(Component pComp, string pName)
        {
            return pComp is MonoBehaviour && MessageNamed(pComp.GetType(), pName) != null;
        }

        static void Awaken(Behaviour pB)
        {
            if (pB.mAwoken || pB.mDestroyed) { return; }
            pB.mAwoken = true;
            if (pB is MonoBehaviour) { Call(pB, MessagesOf(pB.GetType()).Awake); }
        }
        static void Enable(Behaviour pB)
        {
            if (pB.mOnEnableCalled || pB.mDestroyed || !pB.mEnabled) { return; }
            pB.mOnEnableCalled = true;
            if (pB is MonoBehaviour) { Call(pB, MessagesOf(pB.GetType()).OnEnable); }
        }
        static void Disable(Behaviour pB)
        {
            if (!pB.mOnEnableCalled) { return; }
            pB.mOnEnableCalled = false;
            if (pB is MonoBehaviour) { Call(pB, MessagesOf(pB.GetType()).OnDisable); }
        }

        internal static void ComponentAdded(Component pComp)
        {
            if (!(pComp is Behaviour lB)) { return; }
            sBehaviours.Add(lB);
            if (!sBuildingScene && pComp.gameObject.mScene != AssetHandle && pComp.gameObject.activeInHierarchy)
            {
                Awaken(lB);
                Enable(lB);
            }
        }

        internal static void EnabledChanged(Behaviour pB)
        {
            if (!pB.mAwoken || !pB.gameObject.activeInHierarchy) { return; }
            if (pB.mEnabled) { Enable(pB); } else { Disable(pB); }
        }

        /// <summary>The behaviours of the object's hierarchy that are live now (awake, enabled, active).</summary>
        internal static List<Behaviour> ActiveBehaviours(GameObject pGo)
        {
            List<Behaviour> lList = new List<Behaviour>();
            foreach (Behaviour b in pGo.GetComponentsInChildren<Behaviour>(true))
            {
                if (b.mOnEnableCalled) { lList.Add(b); }
            }
            return lList;
        }

        internal static void ActivationChanged(GameObject pGo, List<Behaviour> pWasActive)
        {
            if (sBuildingScene || pGo.mScene == AssetHandle) { return; }
            foreach (Behaviour b in pGo.GetComponentsInChildren<Behaviour>(true))
            {
                bool lActive = b.gameObject.activeInHierarchy;
                if (lActive)
                {
                    Awaken(b);
                    Enable(b);
                }
                else if (pWasActive.Contains(b))
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) { Coroutine.StopAll(mb); }
                }
            }
        }
        #endregion

        #region Destroy
        internal static void Destroy(Object pObj, float pDelay)
        {
            if (ReferenceEquals(pObj, null) || pObj.mDestroyed) { return; }
            sDestroyQueue.Add((pObj, Time.time + pDelay));
        }

        internal static void DestroyNow(Object pObj)
        {
            if (ReferenceEquals(pObj, null) || pObj.mDestroyed) { return; }
            if (pObj is GameObject lGo)
            {
                foreach (Transform c in lGo.transform.mChildren.ToArray()) { DestroyNow(c.gameObject); }
                foreach (Component c in lGo.mComponents.ToArray()) { DestroyComponent(c); }
                if (lGo.transform.mParent != null) { lGo.transform.mParent.mChildren.Remove(lGo.transform); }
                lGo.mDestroyed = true;
                sObjects.Remove(lGo);
            }
            else if (pObj is Transform lT)
            {
                DestroyNow(lT.gameObject);
            }
            else if (pObj is Component lC)
            {
                DestroyComponent(lC);
                lC.gameObject.mComponents.Remove(lC);
            }
            else
            {
                pObj.mDestroyed = true;
            }
        }

        static void DestroyComponent(Component pC)
        {
            if (pC.mDestroyed) { return; }
            if (pC is Behaviour b)
            {
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    Coroutine.StopAll(mb);
                    if (b.mAwoken) { Call(b, MessagesOf(b.GetType()).OnDestroy); }
                }
                sBehaviours.Remove(b);
            }
            pC.mDestroyed = true;
        }
        #endregion

        #region Instantiate
        internal static T Instantiate<T>(T pOriginal, Transform pParent, bool pWorldPositionStays, (Vector3 pos, Quaternion rot)? pPlace) where T : Object
        {
            if (pOriginal == null) { throw new ArgumentException("The Object you want to instantiate is null."); }
            if (!(pOriginal is GameObject) && !(pOriginal is Component))
            {
                Object lCopy = (Object)CloneValue(pOriginal, new Dictionary<object, object>(), true);
                lCopy.name = pOriginal.name + "(Clone)";
                return (T)lCopy;
            }
            GameObject lSource = pOriginal is Component lComp ? lComp.gameObject : (GameObject)(object)pOriginal;
            Dictionary<object, object> lMap = new Dictionary<object, object>();
            bool lBuilding = sBuildingScene;
            sBuildingScene = true;
            GameObject lClone;
            try
            {
                lClone = CloneHierarchy(lSource, lMap);
                foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(lMap))
                {
                    if (kv.Key is Component lFrom && !(kv.Key is Transform)) { CopyFields(lFrom, (Component)kv.Value, lMap); }
                }
                lClone.name = lSource.name + "(Clone)";
                lClone.mScene = sSceneHandle;
                if (pParent != null)
                {
                    lClone.transform.SetParent(pParent, pWorldPositionStays);
                }
                if (pPlace.HasValue)
                {
                    lClone.transform.position = pPlace.Value.pos;
                    lClone.transform.rotation = pPlace.Value.rot;
                }
                SetSceneOf(lClone, pParent != null ? pParent.gameObject.mScene : sSceneHandle);
            }
            finally { sBuildingScene = lBuilding; }
            if (!sBuildingScene && lClone.mScene != AssetHandle) { WakeHierarchy(lClone); }
            return (T)lMap[pOriginal];
        }

        static GameObject CloneHierarchy(GameObject pSource, Dictionary<object, object> pMap)
        {
            GameObject lGo = new GameObject(pSource.name);
            lGo.mActiveSelf = pSource.mActiveSelf;
            lGo.tag = pSource.tag;
            lGo.layer = pSource.layer;
            pMap[pSource] = lGo;
            if (pSource.transform is RectTransform lSrcRt)
            {
                RectTransform lRt = lGo.transform.BecomeRect();
                lRt.mSizeDelta = lSrcRt.mSizeDelta; lRt.mPivot = lSrcRt.mPivot; lRt.anchorMin = lSrcRt.anchorMin; lRt.anchorMax = lSrcRt.anchorMax;
            }
            Transform lT = lGo.transform;
            lT.mLocalPosition = pSource.transform.mLocalPosition;
            lT.mLocalRotation = pSource.transform.mLocalRotation;
            lT.mLocalScale = pSource.transform.mLocalScale;
            pMap[pSource.transform] = lT;
            foreach (Component c in pSource.mComponents)
            {
                if (c is Transform || c.mDestroyed) { continue; }
                Component lNew = (Component)Activator.CreateInstance(c.GetType(), true);
                lNew.mGameObject = lGo;
                lGo.mComponents.Add(lNew);
                if (lNew is Behaviour lB) { lB.mEnabled = ((Behaviour)c).mEnabled; sBehaviours.Add(lB); }
                pMap[c] = lNew;
            }
            foreach (Transform c in pSource.transform.mChildren)
            {
                GameObject lChild = CloneHierarchy(c.gameObject, pMap);
                lChild.transform.mParent = lT;
                lT.mChildren.Add(lChild.transform);
            }
            return lGo;
        }

        static readonly Assembly sStubAssembly = typeof(Engine).Assembly;

        /// <summary>Copies the serialized state: every field of stand-in types, the public fields of game types.</summary>
        static void CopyFields(object pFrom, object pTo, Dictionary<object, object> pMap)
        {
            for (Type t = pFrom.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool lStub = t.Assembly == sStubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) { continue; }
                    // Private fields of game types are never copied, even when marked
                    // SerializeField, unlike Unity's Instantiate, which copies serialized private
                    // fields.
                    if (!lStub && !(f.IsPublic && IsSerializable(f.FieldType))) { continue; }
                    f.SetValue(pTo, CloneValue(f.GetValue(pFrom), pMap, false));
                }
            }
        }

        static bool IsSerializable(Type pType)
        {
            if (pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || typeof(Object).IsAssignableFrom(pType)) { return true; }
            if (pType.IsArray) { return IsSerializable(pType.GetElementType()); }
            if (pType.IsGenericType && pType.GetGenericTypeDefinition() == typeof(List<>)) { return IsSerializable(pType.GetGenericArguments()[0]); }
            if (pType.Assembly == sStubAssembly) { return !typeof(Delegate).IsAssignableFrom(pType); }
            return pType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(pType) && !pType.IsInterface;
        }

        static object CloneValue(object pValue, Dictionary<object, object> pMap, bool pRoot)
        {
            if (pValue == null) { return null; }
            Type lType = pValue.GetType();
            if (lType.IsPrimitive || lType.IsEnum || pValue is string) { return pValue; }
            if (!pRoot && pValue is Object lObj) { return pMap.TryGetValue(lObj, out object lMapped) ? lMapped : pValue; }
            if (!lType.IsValueType && pMap.TryGetValue(pValue, out object lDone)) { return lDone; }
            // Delegates are copied into the clone, with targets inside the copied hierarchy
            // remapped. Unity's Instantiate copies no C# delegates.
            if (pValue is Delegate lDel) { return CloneDelegate(lDel, pMap); }
            if (pValue is Array lArr)
            {
                Array lNewArr = Array.CreateInstance(lType.GetElementType(), lArr.Length);
                pMap[pValue] = lNewArr;
                for (int i = 0; i < lArr.Length; i++) { lNewArr.SetValue(CloneValue(lArr.GetValue(i), pMap, false), i); }
                return lNewArr;
            }
            if (pValue is IList lList && lType.IsGenericType)
            {
                IList lNewList = (IList)Activator.CreateInstance(lType);
                pMap[pValue] = lNewList;
                foreach (object o in lList) { lNewList.Add(CloneValue(o, pMap, false)); }
                return lNewList;
            }
            if (lType.IsValueType && lType.Assembly != sStubAssembly && !lType.IsDefined(typeof(SerializableAttribute), false)) { return pValue; }
            if (lType.Namespace != null && lType.Namespace.StartsWith("System")) { return pValue; }
            object lNew = RuntimeHelpers.GetUninitializedObject(lType);
            if (!lType.IsValueType) { pMap[pValue] = lNew; }
            for (Type t = lType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(lNew, CloneValue(f.GetValue(pValue), pMap, false));
                }
            }
            return lNew;
        }

        /// <summary>Listeners wired in a prefab to objects inside it call the matching objects of the clone.</summary>
        static Delegate CloneDelegate(Delegate pDel, Dictionary<object, object> pMap)
        {
            Delegate lResult = null;
            foreach (Delegate d in pDel.GetInvocationList())
            {
                object lTarget = d.Target;
                if (lTarget is Object lObj) { lTarget = pMap.TryGetValue(lObj, out object m) ? m : lTarget; }
                else if (lTarget != null && lTarget.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) { lTarget = CloneValue(lTarget, pMap, false); }
                Delegate lNew = lTarget == d.Target ? d : Delegate.CreateDelegate(d.GetType(), lTarget, d.Method);
                lResult = Delegate.Combine(lResult, lNew);
            }
            return lResult;
        }

        static void WakeHierarchy(GameObject pGo)
        {
            foreach (Behaviour b in pGo.GetComponentsInChildren<Behaviour>(false))
            {
                Awaken(b);
                Enable(b);
            }
        }
        #endregion

        #region Scenes
        internal static void RequestScene(string pName) { sPendingScene = pName; }

        /// <summary>Destroys the current scene's objects (not the DontDestroyOnLoad ones), builds the named scene and wakes it.</summary>
        public static void LoadSceneNow(string pName)
        {
            SceneManagement.Scene lOld = SceneManagement.SceneManager.GetActiveScene();
            foreach (GameObject go in sObjects.ToArray())
            {
                if (!go.mDestroyed && go.mScene == sSceneHandle && go.transform.mParent == null) { DestroyNow(go); }
            }
            sSceneHandle++;
            ActiveSceneName = pName;
            ActiveSceneIndex = Array.IndexOf(BuildScenes, pName);
            sBuildingScene = true;
            List<GameObject> lBefore = new List<GameObject>(sObjects);
            try
            {
                if (SceneBuilder != null) { SceneBuilder(pName); }
            }
            catch (Exception e) { ReportException(e); }
            finally { sBuildingScene = false; }
            foreach (GameObject go in sObjects.ToArray())
            {
                if (!go.mDestroyed && go.mScene != AssetHandle && !lBefore.Contains(go) && go.activeInHierarchy)
                {
                    foreach (Component c in go.mComponents.ToArray())
                    {
                        if (c is Behaviour b) { Awaken(b); Enable(b); }
                    }
                }
            }
            SceneManagement.SceneManager.FireActiveSceneChanged(lOld, SceneManagement.SceneManager.GetActiveScene());
        }
        #endregion

        #region Frame loop
        /// <summary>Runs one frame of fixed length Time.captureDeltaTime.</summary>
        public static void Step()
        {
            Time.Advance();
            foreach (Behaviour b in sBehaviours.ToArray())
            {
                if (b is MonoBehaviour && b.mAwoken && !b.mStarted && !b.mDestroyed && b.mEnabled && b.gameObject.activeInHierarchy && b.gameObject.mScene != AssetHandle)
                {
                    b.mStarted = true;
                    object lRet = Call(b, MessagesOf(b.GetType()).Start);
                    if (lRet is IEnumerator lRoutine) { ((MonoBehaviour)b).StartCoroutine(lRoutine); }
                }
            }
            // FixedUpdate runs exactly once per Step, even when timeScale is 0, unlike Unity,
            // which runs it zero or more times per frame as scaled time accumulates.
            RunPhase(m => m.FixedUpdate);
            Physics2D.Step();
            Input.DispatchMouseMessages();
            RunPhase(m => m.Update);
            Coroutine.Tick();
            LeanTween.UpdateAll();
            Lean.Pool.LeanPool.UpdateAll();
            RunPhase(m => m.LateUpdate);
            AudioSource.UpdateAll();
            EndOfFrame();
            Input.EndFrame();
        }

        static void RunPhase(Func<Messages, MethodInfo> pPick)
        {
            foreach (Behaviour b in sBehaviours.ToArray())
            {
                if (!(b is MonoBehaviour) || !b.mStarted || b.mDestroyed || !b.mEnabled || !b.gameObject.activeInHierarchy) { continue; }
                MethodInfo m = pPick(MessagesOf(b.GetType()));
                if (m != null) { Call(b, m); }
            }
        }

        static void EndOfFrame()
        {
            for (int i = 0; i < sDestroyQueue.Count; i++)
            {
                if (sDestroyQueue[i].time <= Time.time + 1e-5f)
                {
                    Object lObj = sDestroyQueue[i].obj;
                    sDestroyQueue.RemoveAt(i--);
                    DestroyNow(lObj);
                }
            }
            if (sPendingScene != null)
            {
                string lName = sPendingScene;
                sPendingScene = null;
                LoadSceneNow(lName);
            }
        }

        /// <summary>Sends OnApplicationFocus to every live behaviour (the start program's focus command).</summary>
        public static void SetFocus(bool pFocus)
        {
            foreach (Behaviour b in sBehaviours.ToArray())
            {
                if (b is MonoBehaviour && b.mAwoken && b.mEnabled && !b.mDestroyed && b.gameObject.activeInHierarchy) { Call(b, MessagesOf(b.GetType()).OnApplicationFocus, pFocus); }
            }
        }

        /// <summary>Every live object of the scenes, in creation order (for the start program's `show` and look-ups).</summary>
        public static List<GameObject> AllObjects()
        {
            return new List<GameObject>(SceneObjects());
        }

        /// <summary>What a component draws or plays (Component.Drawn), for the start program's `show`.</summary>
        public static string DrawnBy(Component pComp) { return pComp.Drawn(); }

        /// <summary>Destroys everything and clears the engine's static state (a fresh start within one process).</summary>
        public static void Reset()
        {
            foreach (GameObject go in sObjects.ToArray()) { if (go.transform.mParent == null) { DestroyNow(go); } }
            sObjects.Clear();
            sBehaviours.Clear();
            sDestroyQueue.Clear();
            sPendingScene = null;
            QuitRequested = false;
            Coroutine.ResetAll();
            LeanTween.ResetAll();
            Lean.Pool.LeanPool.ResetAll();
            AudioSource.ResetAll();
            Input.ResetAll();
            Time.ResetAll();
            PlayerPrefs.ResetAll();
        }
        #endregion
    }
}
