/*
 * Receives pointer enter and exit events, but both handlers are empty, so hovering does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapAnimations : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {


    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
