// Stand-in for UnityEngine.EventSystems: the pointer handler interfaces and PointerEventData, and UIInput, the
// stand-in's own public entry the start program calls to deliver a UI click or hover to a GameObject (the part
// Unity's EventSystem and raycasters play).
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public Vector2 position;
        public InputButton button;
    }

    // Public for the start program: delivers pointer events to UI objects it names.
    public static class UIInput
    {
        // Sends OnPointerClick to the handlers of the nearest object, from pTarget upward, that has enabled ones.
        // Nothing happens when pTarget is inactive or under a CanvasGroup that blocks no raycasts. True when sent.
        public static bool Click(GameObject pTarget)
        {
            if (!Reachable(pTarget)) return false;
            for (Transform lT = pTarget.transform; lT != null; lT = lT.parent)
            {
                bool lSent = false;
                foreach (IPointerClickHandler lHandler in lT.gameObject.GetComponents<IPointerClickHandler>())
                {
                    if (!Listening(lHandler)) continue;
                    lHandler.OnPointerClick(Data(pTarget));
                    lSent = true;
                }
                if (lSent) return true;
            }
            return false;
        }

        // Sends OnPointerEnter to the enabled handlers on pTarget and on each of its parents.
        public static void Enter(GameObject pTarget)
        {
            if (!Reachable(pTarget)) return;
            for (Transform lT = pTarget.transform; lT != null; lT = lT.parent)
            {
                foreach (IPointerEnterHandler lHandler in lT.gameObject.GetComponents<IPointerEnterHandler>())
                {
                    if (Listening(lHandler)) lHandler.OnPointerEnter(Data(pTarget));
                }
            }
        }

        // Sends OnPointerExit to the enabled handlers on pTarget and on each of its parents.
        public static void Exit(GameObject pTarget)
        {
            if (pTarget == null || !pTarget.activeInHierarchy) return;
            for (Transform lT = pTarget.transform; lT != null; lT = lT.parent)
            {
                foreach (IPointerExitHandler lHandler in lT.gameObject.GetComponents<IPointerExitHandler>())
                {
                    if (Listening(lHandler)) lHandler.OnPointerExit(Data(pTarget));
                }
            }
        }

        static bool Reachable(GameObject pTarget)
        {
            return pTarget != null && pTarget.activeInHierarchy && CanvasGroup.Allows(pTarget, true);
        }

        static bool Listening(object pHandler)
        {
            Behaviour lBehaviour = pHandler as Behaviour;
            return lBehaviour == null || lBehaviour.isActiveAndEnabled;
        }

        // The pointer is on the target: in the overlay canvas its position is in screen pixels.
        static PointerEventData Data(GameObject pTarget)
        {
            Vector3 lPos = pTarget.transform.position;
            return new PointerEventData { position = new Vector2(lPos.x, lPos.y), button = PointerEventData.InputButton.Left };
        }
    }
}
