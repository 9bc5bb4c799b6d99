/*
 * Runs a hint button's refill cycle. Update starts FillHint when the refill timer drops below zero
 * and no hint is stored, and the finished fill marks the hint as ready. OnClick spends the hint,
 * drains the fill image and sets a 0.6 s timer, after which refilling starts again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIHintButton : MonoBehaviour
{
	public Sprite[] ButtonSprites;
	public GameObject ObjParticleSystem;
	public Image FillImage;
	public Button HintButton;
	public float HintRefillTime = 120f;
	private bool mHintIsFilling;
	[HideInInspector]
	public bool mHintIsFilled;
	/// <summary>
	/// Starts at zero, so the first Update with a positive frame time begins the first fill.
	/// </summary>
	private float mRefillTimer;
	private WaitForSeconds mWait01 = new WaitForSeconds(0.1f);
	private void Start()
	{
		this.ObjParticleSystem.transform.position = base.gameObject.transform.TransformPoint(0f, 0f, 0f);
	}
	private void Update()
	{
		if (!this.mHintIsFilling)
		{
			this.mRefillTimer -= Time.deltaTime;
			if (this.mRefillTimer < 0f && !this.mHintIsFilled)
			{
				this.mHintIsFilling = true;
				base.StartCoroutine(this.FillHint(this.HintRefillTime));
				// The timer is not counted down while filling, because Update skips it until
				// FillHint clears mHintIsFilling.
				this.mRefillTimer = this.HintRefillTime + 1f;
			}
		}
	}
	private IEnumerator FillHint(float pTimeToFill)
	{
		float aStartTimer = 0f;
		Image aBtnImage = this.HintButton.gameObject.GetComponent<Image>();
		while (aStartTimer < pTimeToFill)
		{
			yield return this.mWait01;
			// Progress counts 0.1 s steps, not measured time. Each wait lasts at least 0.1 s, so
			// the default 120 s needs 1200 steps and takes at least that long.
			aStartTimer += 0.1f;
			this.FillImage.fillAmount = aStartTimer / pTimeToFill;
			if (aStartTimer >= pTimeToFill)
			{
				break;
			}
		}
		this.mHintIsFilled = true;
		this.mHintIsFilling = false;
		aBtnImage.sprite = this.ButtonSprites[0];
		this.FillImage.fillAmount = 0f;
		ParticleSystem aPsys = this.ObjParticleSystem.GetComponent<ParticleSystem>();
		aPsys.Play();
		aPsys.Emit(10);
		yield break;
	}
	private IEnumerator EmptyHint(float pTimeToFill)
	{
		float aStartTimer = 0f;
		Image aBtnImage = this.HintButton.gameObject.GetComponent<Image>();
		while (aStartTimer < pTimeToFill)
		{
			yield return this.mWait01;
			aStartTimer += 0.1f;
			this.FillImage.fillAmount = 1f - aStartTimer / pTimeToFill;
			if (aStartTimer >= pTimeToFill)
			{
				break;
			}
		}
		this.FillImage.fillAmount = 0f;
		yield break;
	}
	public void OnClick()
	{
		if (!this.mHintIsFilled)
		{
			AudioManager.PlaySfx("sfx_cannot_do");
			GameEventManagerIc.EnqueueEvent("HintButtonNotFilled", 0);
			return;
		}
		AudioManager.PlaySfx("ui_button_click_big");
		GameEventManagerIc.EnqueueEvent("HintButtonActivated", 0);
		this.mHintIsFilled = false;
		ParticleSystem particles = this.ObjParticleSystem.GetComponent<ParticleSystem>();
		particles.Stop();
		Image buttonImage = this.HintButton.gameObject.GetComponent<Image>();
		buttonImage.sprite = this.ButtonSprites[1];
		this.mRefillTimer = 0.6f;
		this.FillImage.fillAmount = 1f;
		// The drain lasts 90% of the 0.6 s delay, which is 0.54 s, so the image is empty before
		// refilling begins.
		base.StartCoroutine(this.EmptyHint(this.mRefillTimer * 0.9f));
	}
}
