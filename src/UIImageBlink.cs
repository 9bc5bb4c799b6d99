using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blends the image between the first two colors with a cosine over time.
/// </summary>
public class UIImageBlink : MonoBehaviour
{
	public Color[] FadeColors;
	public Image ImageToFade;
	public bool AutoStartFading;
	public float CycleTime = 1f;
	private bool mIsFading;
	private float mTimer;
	private void Start()
	{
		// Needs two colors and an image; otherwise blinking never starts.
		if (this.AutoStartFading && this.FadeColors.Length >= 2 && this.ImageToFade != null)
		{
			this.mIsFading = true;
		}
	}
	private void Update()
	{
		if (this.mIsFading)
		{
			this.mTimer += Time.deltaTime;
			// One CycleTime is half a cosine period, e.g. CycleTime 1 goes color 0 to color 1 in 1
			// s and back in the next.
			float f = this.mTimer / this.CycleTime * Mathf.PI;
			float a = (Mathf.Cos(f) + 1f) * 0.5f;
			// Weights a and b always sum to 1, and a runs from 1 to 0, so b stays within 0 to 1 and
			// colors blend between the two.
			float b = 1f - a;
			this.ImageToFade.color = this.FadeColors[0] * a + this.FadeColors[1] * b;
		}
	}
}
