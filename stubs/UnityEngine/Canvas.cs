// Stand-in for UnityEngine's Canvas, CanvasGroup and RectTransformUtility. The canvases are screen-space overlay:
// a UI object's transform.position is in screen pixels, so screen points and UI world points are the same.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;

        // Product of the alphas of the groups on pObj and its parents (what a graphic on pObj is drawn with).
        internal static float GroupAlpha(GameObject pObj)
        {
            float lAlpha = 1f;
            for (Transform lT = pObj.transform; lT != null; lT = lT.parent)
            {
                foreach (CanvasGroup lGroup in lT.gameObject.GetComponents<CanvasGroup>())
                {
                    if (lGroup.enabled) lAlpha *= lGroup.alpha;
                }
            }
            return lAlpha;
        }

        // False when a group on pObj or its parents turns off raycasts (pBlocks) or interaction.
        internal static bool Allows(GameObject pObj, bool pBlocks)
        {
            for (Transform lT = pObj.transform; lT != null; lT = lT.parent)
            {
                foreach (CanvasGroup lGroup in lT.gameObject.GetComponents<CanvasGroup>())
                {
                    if (lGroup.enabled && !(pBlocks ? lGroup.blocksRaycasts : lGroup.interactable)) return false;
                }
            }
            return true;
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 lWorld = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                lWorld = cam.ScreenToWorldPoint(lWorld);
            }
            Vector3 lLocal = rect.InverseTransformPoint(lWorld);
            localPoint = new Vector2(lLocal.x, lLocal.y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam != null) return cam.WorldToScreenPoint(worldPoint);
            return worldPoint;
        }

        // The rect in the rect transform's own space; the overlay canvas has one unit per pixel, so nothing is snapped.
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            return rectTransform.rect;
        }
    }
}
