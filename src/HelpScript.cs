using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* 
 * 		This popup gives an introduction for the game. To do this, this script does a few things:
 * 
 * 		- Sets the proper aspect ratio for the objects spawned under MainPanel as you set Cell Size to the panel.
 * 
 * 		- Fades in/out the panel itself.
 * 
 * 		- Instantiate objects needed for the introduction.
 * 
 */


public class HelpScript : MonoBehaviour
{
	public GameObject MainPanel;
	public RectTransform HelpPanel;

	public GridLayoutGroup HelpPanelLayoutGroup;
	public GameObject HelpItemSpawnPanel;
	public GameObject HelpItems;	// This is the prefab that we will instantiate.

	public Button ContinueButton;

	private bool mIsFadingOut = false;
	private float mFadeTimer = 0.0f;

	public float aPaddingX = 20;
	public float aPaddingY = 20;

	// Use this for initialization
	void Start()
	{
		// Sets the proper aspect ratio.
		float aWidth = HelpPanel.rect.width / 2 - aPaddingX;
		float aHeight = HelpPanel.rect.height / 2 - aPaddingY;

		HelpPanelLayoutGroup.cellSize = new Vector2(aWidth, aHeight);

		// Delete any previous help items.
		for (int i = 0; i < HelpItemSpawnPanel.transform.childCount; i++)
		{
			Destroy(HelpItemSpawnPanel.transform.GetChild(i).gameObject);
		}

		// Instantiate help items. 
		for (int i = 0; i < 4; i++)
		{
			GameObject go = (GameObject)Instantiate(HelpItems, HelpItemSpawnPanel.transform);
			go.GetComponent<CanvasGroup>().alpha = 0.0f;    // Fade in alpha later.
		}

		// Fade the main panel in.
		Fade(true, 0.3f, 0.2f, LeanTweenType.easeOutBack);

		ContinueButton.interactable = false;

		if (HelpItemSpawnPanel.transform.childCount > 0)
		{
			StartCoroutine(SpawnEachHelpItem(2.0f, 0));
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Deactivates the popup only after the fade-out tween time plus its delay have passed.
		if (mIsFadingOut == true)
		{
			mFadeTimer -= Time.deltaTime;

			if (mFadeTimer <= 0.0f)
			{
				mIsFadingOut = false;
				gameObject.SetActive(false);
			}
		}
	}

	private float pEachItemDuration = 6.0f;

	public void OnClickContinueButton()
	{
		Fade(false, 0.3f, 0.2f);
	}

	public void Fade(bool pFadeIn, float pTimer, float pDelay, LeanTweenType pAnimType=LeanTweenType.linear)
	{
		if (pFadeIn == true)
		{
			HelpPanel.gameObject.SetActive(true);

			LeanTween.alphaCanvas(MainPanel.GetComponent<CanvasGroup>(), 1, pTimer).setDelay(pDelay);

			RectTransform aRecTransform = MainPanel.GetComponent<RectTransform>();
			aRecTransform.localScale = new Vector3(0.5f, 0.5f, 1);
			LeanTween.scale(aRecTransform, new Vector3(1.0f, 1.0f, 1), pTimer).setDelay(pDelay).setEase(pAnimType);
		}
		else
		{
			LeanTween.alphaCanvas(MainPanel.GetComponent<CanvasGroup>(), 0, pTimer).setDelay(pDelay);

			RectTransform aRecTransform = MainPanel.GetComponent<RectTransform>();
			LeanTween.scale(aRecTransform, new Vector3(0.5f, 0.5f, 1), pTimer).setDelay(pDelay);

			mIsFadingOut = true;

			mFadeTimer = pTimer + pDelay;

		}
	}

	/// <summary>
	/// Shows one item at a time, every 6 seconds after the first 2, fading out the one before.
	/// After the last item the Continue button is enabled and the cycle restarts from item 0
	/// without end.
	/// </summary>
	IEnumerator SpawnEachHelpItem(float pDelay, int pChildNumber)
	{
		yield return new WaitForSeconds(pDelay);

		// Fade out the previous child, ignoring the first.
		if (pChildNumber > 0)
		{
			GameObject pIndItem = HelpItemSpawnPanel.transform.GetChild(pChildNumber - 1).gameObject;
			FadeItem(pIndItem, false, 0.3f, 0.2f);
		}

		if (pChildNumber < HelpItemSpawnPanel.transform.childCount)
		{
			GameObject pIndItem = HelpItemSpawnPanel.transform.GetChild(pChildNumber).gameObject;
			FadeItem(pIndItem, true, 0.6f, 0.2f);

			StartCoroutine(SpawnEachHelpItem(pEachItemDuration, pChildNumber + 1));
		}
		else
		{
			ContinueButton.interactable = true;
			StartCoroutine(SpawnEachHelpItem(pEachItemDuration, 0));
		}
	}

	void FadeItem(GameObject pIndItem, bool pFadeIn, float pTimer, float pDelay, LeanTweenType pAnimType = LeanTweenType.linear)
	{
		if (pFadeIn == true)
		{
			LeanTween.alphaCanvas(pIndItem.GetComponent<CanvasGroup>(), 1, pTimer).setDelay(pDelay);

			RectTransform aRecTransform = pIndItem.GetComponent<RectTransform>();
			aRecTransform.localScale = new Vector3(0.5f, 0.5f, 1);
			LeanTween.scale(aRecTransform, new Vector3(1.0f, 1.0f, 1), pTimer).setDelay(pDelay).setEase(pAnimType);
		}
		else
		{
			LeanTween.alphaCanvas(pIndItem.GetComponent<CanvasGroup>(), 0, pTimer).setDelay(pDelay);

			RectTransform aRecTransform = pIndItem.GetComponent<RectTransform>();
			LeanTween.scale(aRecTransform, new Vector3(0.5f, 0.5f, 1), pTimer).setDelay(pDelay);
		}
	}
}
