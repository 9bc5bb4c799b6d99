/*
 * A village building that posts a "VillageBuildingMouseEnter" event with its ID and name when the
 * pointer enters it. It can fade its own info panel in or out and play repair particles. A
 * fade-out arms a timer that Update counts down before deactivating InfoPanel once the tweens have
 * ended.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class VillageBuilding : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
    public GameObject InfoPanel;
    public GameObject ParticleGroupObj;

    public string BuildingName = string.Empty;
    public int BuildingID;

    public Button BuildingButton;

    public int RepairLevel;

    private bool mIsFadingOutInfoPanel = false;
    private float mFadeTimer = 0;

    // Use this for initialization
    void Start () 
    {
        
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (mIsFadingOutInfoPanel)
        {
            mFadeTimer -= Time.deltaTime;

            if (mFadeTimer <= 0.0f)
            {
                mIsFadingOutInfoPanel = false;
                InfoPanel.SetActive(false);
            }
        }
    }

    public void FadeInfoPanel(bool pFadeIn, float pTimer, float pDelay)
    {
        if (pFadeIn)
        {
            // A pending fade-out is cancelled, so a panel shown again mid-fade is not then
            // deactivated by Update.
            mIsFadingOutInfoPanel = false;
            InfoPanel.SetActive(true);
            LeanTween.alphaCanvas(InfoPanel.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            // Scale UIObjects
            RectTransform rt = InfoPanel.GetComponent<RectTransform>();
            rt.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(rt, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
        }
        else
        {
            LeanTween.alphaCanvas(InfoPanel.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform rt = InfoPanel.GetComponent<RectTransform>();
            LeanTween.scale(rt, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

            mIsFadingOutInfoPanel = true;
            // The timer equals the tween length plus its delay, e.g. 0.3 + 0.1 = 0.4 s.
            mFadeTimer = pTimer + pDelay;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        GameEventManagerIc.EnqueueEvent("VillageBuildingMouseEnter", BuildingID, BuildingName);
    }

    public void OnPointerExit(PointerEventData eventData)
    {

    }

    public void ShowRepairParticles()
    {
        // ParticleGroupObj must carry a UIParticleGroup component.
        UIParticleGroup cUGroup = ParticleGroupObj.GetComponent<UIParticleGroup>();
        cUGroup.Play();
    }
}
