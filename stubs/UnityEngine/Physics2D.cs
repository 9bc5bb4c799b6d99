// Stand-in for Unity's 2D colliders and Physics2D, by collider bounds only (no bodies, no forces): RaycastAll tests
// points and rays against the bounds, and OnTriggerEnter2D/OnCollisionEnter2D are sent when two bounds start to overlap.
// Also Camera (orthographic) and Screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        /// <summary>
        /// The bounds here are a zero-size point at the offset position, unlike Unity, where a
        /// collider's bounds cover its shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)Vector2.Scale(offset, (Vector2)transform.lossyScale), Vector3.zero); } }
        internal bool Live { get { return !mDestroyed && mEnabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// This tests the point against the axis-aligned bounds, unlike Unity, which tests the
        /// collider's actual shape.
        /// </summary>
        public bool OverlapPoint(Vector2 pPoint)
        {
            Bounds b = bounds;
            return pPoint.x >= b.min.x && pPoint.x <= b.max.x && pPoint.y >= b.min.y && pPoint.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                // Rotation moves only the centre here and the box keeps its unrotated size, unlike
                // Unity, whose bounds enclose the rotated box.
                Vector3 lScale = transform.lossyScale;
                Vector3 lCenter = transform.TransformPoint(offset);
                return new Bounds(lCenter, new Vector3(Mathf.Abs(size.x * lScale.x), Mathf.Abs(size.y * lScale.y), 0f));
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        /// <summary>Without points of its own, the polygon is the outline of the object's sprite (as Unity builds it).</summary>
        public override Bounds bounds
        {
            get
            {
                // This uses the sprite's rectangular bounds, unlike Unity, which fits the polygon
                // to the outline's points.
                SpriteRenderer lSr = GetComponent<SpriteRenderer>();
                return lSr != null ? lSr.bounds : base.bounds;
            }
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D pHit) { return pHit.collider != null; }
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> sIgnored = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(Collider2D, Collider2D)> sTouching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D a, Collider2D b) { IgnoreCollision(a, b, true); }
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool pIgnore)
        {
            if (pIgnore) { sIgnored.Add((a, b)); sIgnored.Add((b, a)); }
            else { sIgnored.Remove((a, b)); sIgnored.Remove((b, a)); }
        }

        static List<Collider2D> LiveColliders()
        {
            List<Collider2D> lList = new List<Collider2D>();
            foreach (Component c in Engine.SceneComponents()) { if (c is Collider2D col && col.Live) { lList.Add(col); } }
            return lList;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 pOrigin, Vector2 pDirection) { return RaycastAll(pOrigin, pDirection, float.PositiveInfinity); }
        public static RaycastHit2D[] RaycastAll(Vector2 pOrigin, Vector2 pDirection, float pDistance)
        {
            List<RaycastHit2D> lHits = new List<RaycastHit2D>();
            Vector2 lDir = pDirection.magnitude > 0f ? pDirection / pDirection.magnitude : Vector2.zero;
            foreach (Collider2D c in LiveColliders())
            {
                Bounds b = c.bounds;
                if (lDir == Vector2.zero)
                {
                    if (c.OverlapPoint(pOrigin)) { lHits.Add(new RaycastHit2D { collider = c, point = pOrigin, distance = 0f }); }
                    continue;
                }
                float lNear = 0f, lFar = pDistance;
                if (!Slab(pOrigin.x, lDir.x, b.min.x, b.max.x, ref lNear, ref lFar) || !Slab(pOrigin.y, lDir.y, b.min.y, b.max.y, ref lNear, ref lFar)) { continue; }
                lHits.Add(new RaycastHit2D { collider = c, point = pOrigin + lDir * lNear, distance = lNear });
            }
            lHits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return lHits.ToArray();
        }

        static bool Slab(float pOrigin, float pDir, float pMin, float pMax, ref float pNear, ref float pFar)
        {
            if (Mathf.Abs(pDir) < 1e-9f) { return pOrigin >= pMin && pOrigin <= pMax; }
            float t1 = (pMin - pOrigin) / pDir, t2 = (pMax - pOrigin) / pDir;
            pNear = Mathf.Max(pNear, Mathf.Min(t1, t2));
            pFar = Mathf.Min(pFar, Mathf.Max(t1, t2));
            return pNear <= pFar;
        }

        /// <summary>The collider under a world point that is nearest the camera (smallest z; the later one on a tie).</summary>
        internal static Collider2D TopmostAt(Vector2 pPoint)
        {
            Collider2D lBest = null;
            foreach (Collider2D c in LiveColliders())
            {
                if (c.OverlapPoint(pPoint) && (lBest == null || c.transform.position.z <= lBest.transform.position.z)) { lBest = c; }
            }
            return lBest;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;
        }

        /// <summary>Sends enter messages to colliders whose objects listen for them, when their bounds start to overlap another's.</summary>
        internal static void Step()
        {
            List<Collider2D> lAll = null;
            HashSet<(Collider2D, Collider2D)> lNow = new HashSet<(Collider2D, Collider2D)>();
            foreach (Component c in Engine.SceneComponents())
            {
                if (!(c is Collider2D lSelf) || !lSelf.Live) { continue; }
                bool lListens = false;
                foreach (Component o in lSelf.gameObject.mComponents)
                {
                    if (Engine.HasMessage(o, "OnTriggerEnter2D") || Engine.HasMessage(o, "OnCollisionEnter2D")) { lListens = true; break; }
                }
                if (!lListens) { continue; }
                if (lAll == null) { lAll = LiveColliders(); }
                Bounds lMine = lSelf.bounds;
                foreach (Collider2D lOther in lAll)
                {
                    // A message needs no Rigidbody2D here, unlike Unity, where one of the two
                    // colliders needs one. Only enter messages are sent: there are no stay or exit
                    // messages, unlike Unity.
                    if (lOther.gameObject == lSelf.gameObject || sIgnored.Contains((lSelf, lOther)) || !Overlap(lMine, lOther.bounds)) { continue; }
                    lNow.Add((lSelf, lOther));
                    if (sTouching.Contains((lSelf, lOther))) { continue; }
                    if (lSelf.isTrigger || lOther.isTrigger) { Engine.SendMessage(lSelf.gameObject, "OnTriggerEnter2D", lOther); }
                    else { Engine.SendMessage(lSelf.gameObject, "OnCollisionEnter2D", new Collision2D { collider = lOther, otherCollider = lSelf }); }
                }
            }
            sTouching.Clear();
            sTouching.UnionWith(lNow);
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        /// <summary>
        /// This defaults to 540, unlike Unity, where a new camera has an orthographic size of 5.
        /// </summary>
        public float orthographicSize = 540f;
        public Color backgroundColor;
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.SceneComponents())
                {
                    if (c is Camera cam && cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera") { return cam; }
                }
                return null;
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        /// <summary>
        /// This always maps orthographically and ignores the camera's rotation, even when
        /// orthographic is false, unlike Unity, which applies the perspective projection and the
        /// camera's orientation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 pScreen)
        {
            Vector3 lPos = transform.position;
            return new Vector3(lPos.x + (pScreen.x - Screen.width * 0.5f) * UnitsPerPixel, lPos.y + (pScreen.y - Screen.height * 0.5f) * UnitsPerPixel, lPos.z + pScreen.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 pWorld)
        {
            Vector3 lPos = transform.position;
            return new Vector3((pWorld.x - lPos.x) / UnitsPerPixel + Screen.width * 0.5f, (pWorld.y - lPos.y) / UnitsPerPixel + Screen.height * 0.5f, pWorld.z - lPos.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size starts at 1920 by 1080 and changes only through SetResolution, unlike Unity,
        /// where it reports the actual window.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.ExclusiveFullScreen;
        public static void SetResolution(int pWidth, int pHeight, FullScreenMode pMode)
        {
            width = pWidth;
            height = pHeight;
            fullScreenMode = pMode;
            fullScreen = pMode != FullScreenMode.Windowed;
        }
        public static void SetResolution(int pWidth, int pHeight, bool pFullScreen)
        {
            SetResolution(pWidth, pHeight, pFullScreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed);
        }
    }
}
