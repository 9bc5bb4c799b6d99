// Stand-in for Unity's Input, KeyCode and SceneManagement. Input state is set by the start program between frames;
// a press or release is seen as Down/Up during the one frame that follows it. Each frame the collider under the mouse
// gets OnMouseEnter/Exit/Down/Drag/Up, as Unity sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only these five keys exist here, unlike Unity's KeyCode, which names every key; the values
    /// given match Unity's.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27, Space = 32, Return = 13, F1 = 282 }

    public static class Input
    {
        static readonly bool[] sHeld = new bool[3], sDown = new bool[3], sUp = new bool[3];
        static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>(), sKeysHeld = new HashSet<KeyCode>();
        static Collider2D sHovered, sPressedOn, sForced;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int pButton) { return sHeld[pButton]; }
        public static bool GetMouseButtonDown(int pButton) { return sDown[pButton]; }
        public static bool GetMouseButtonUp(int pButton) { return sUp[pButton]; }
        public static bool GetButton(string pName) { return sHeld[ButtonOf(pName)]; }
        public static bool GetButtonDown(string pName) { return sDown[ButtonOf(pName)]; }
        public static bool GetButtonUp(string pName) { return sUp[ButtonOf(pName)]; }
        public static bool GetKeyDown(KeyCode pKey) { return sKeysDown.Contains(pKey); }
        public static bool GetKey(KeyCode pKey) { return sKeysHeld.Contains(pKey); }
        public static bool anyKeyDown { get { return sKeysDown.Count > 0 || sDown[0] || sDown[1] || sDown[2]; } }

        /// <summary>
        /// Here Fire1 to Fire3 are fixed to mouse buttons 0 to 2 with no keys, while Unity takes
        /// button names from the project's input settings.
        /// </summary>
        static int ButtonOf(string pName)
        {
            switch (pName)
            {
                case "Fire1": return 0;
                case "Fire2": return 1;
                case "Fire3": return 2;
                default: throw new ArgumentException("Input Button " + pName + " is not setup.");
            }
        }

        #region Driven by the start program
        /// <summary>Moves the mouse to a screen position; with a collider given, that collider counts as the one under it.</summary>
        public static void SetMouse(Vector3 pScreenPos, Collider2D pForcedTarget = null)
        {
            mousePosition = pScreenPos;
            sForced = pForcedTarget;
        }
        public static void SetMouseButton(int pButton, bool pHeld)
        {
            if (sHeld[pButton] == pHeld) { return; }
            sHeld[pButton] = pHeld;
            if (pHeld) { sDown[pButton] = true; } else { sUp[pButton] = true; }
        }
        public static void PressKey(KeyCode pKey) { sKeysDown.Add(pKey); sKeysHeld.Add(pKey); }
        #endregion

        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) { sDown[i] = sUp[i] = false; }
            sKeysDown.Clear();
            // Clearing held keys every frame makes GetKey true only in the frame a key was
            // pressed, unlike Unity, where it stays true while the key is held.
            sKeysHeld.Clear();
        }

        /// <summary>
        /// OnMouseOver and OnMouseUpAsButton are never sent here, though Unity sends both.
        /// </summary>
        internal static void DispatchMouseMessages()
        {
            Camera lCam = Camera.main;
            Collider2D lUnder = sForced;
            if (lUnder != null && !(lUnder.enabled && lUnder.gameObject.activeInHierarchy)) { lUnder = null; }
            if (lUnder == null && lCam != null && sForced == null)
            {
                Vector3 lWorld = lCam.ScreenToWorldPoint(mousePosition);
                lUnder = Physics2D.TopmostAt(new Vector2(lWorld.x, lWorld.y));
            }
            if (lUnder != sHovered)
            {
                if (sHovered != null) { Engine.SendMessage(sHovered.gameObject, "OnMouseExit"); }
                sHovered = lUnder;
                if (sHovered != null) { Engine.SendMessage(sHovered.gameObject, "OnMouseEnter"); }
            }
            if (sDown[0] && sHovered != null)
            {
                sPressedOn = sHovered;
                Engine.SendMessage(sPressedOn.gameObject, "OnMouseDown");
            }
            else if (sHeld[0] && sPressedOn != null)
            {
                Engine.SendMessage(sPressedOn.gameObject, "OnMouseDrag");
            }
            if (sUp[0] && sPressedOn != null)
            {
                Engine.SendMessage(sPressedOn.gameObject, "OnMouseUp");
                sPressedOn = null;
            }
        }

        internal static void ResetAll()
        {
            EndFrame();
            for (int i = 0; i < 3; i++) { sHeld[i] = false; }
            sHovered = sPressedOn = sForced = null;
            mousePosition = Vector3.zero;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveSceneName, buildIndex = Engine.ActiveSceneIndex }; }
        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string pName) { Engine.RequestScene(pName); }
        public static void LoadScene(int pBuildIndex)
        {
            if (pBuildIndex < 0 || pBuildIndex >= Engine.BuildScenes.Length)
            {
                Debug.LogError("Cannot load scene: Invalid scene build index " + pBuildIndex);
                return;
            }
            Engine.RequestScene(Engine.BuildScenes[pBuildIndex]);
        }
        internal static void FireActiveSceneChanged(Scene pOld, Scene pNew)
        {
            if (activeSceneChanged == null) { return; }
            foreach (Events.UnityAction<Scene, Scene> d in activeSceneChanged.GetInvocationList())
            {
                try { d(pOld, pNew); } catch (Exception e) { Engine.ReportException(e); }
            }
        }
    }
}
