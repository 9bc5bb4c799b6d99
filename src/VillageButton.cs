using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Hovering over this button sends the leave event for village buildings, with the button's own
/// name.
/// </summary>
public class VillageButton : MonoBehaviour, IPointerEnterHandler
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        GameEventManagerIc.EnqueueEvent("VillageBuildingMouseLeave", 0, gameObject.name);
    }
}
