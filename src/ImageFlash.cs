/*
 * Flashes an Image's alpha between 0 and MaxAlpha with a linear ramp, for a set number of
 * half-cycles, then hides it.
 */
using UnityEngine;
using UnityEngine.UI;


public class ImageFlash : MonoBehaviour {

    public Image ImageToFlash;

    public float MaxAlpha;
    public float FlashTime;
    public int MaxFlashCount;

    bool mFlashing = false;
    Color mColorImg;
    float mTimer = 0.0f;

    float mDAlpha;

    bool mIncreasing;

    int mFlashCounts;

    void Update()
    {
        if (mFlashing)
        {
            mTimer += Time.deltaTime;
            // Alpha moves at MaxAlpha/FlashTime per second, so each FlashTime period covers one
            // full rise or fall.
            mColorImg.a += mDAlpha * Time.deltaTime;
            ImageToFlash.color = mColorImg;

            if (mTimer >= FlashTime)
            {
                mTimer = 0.0f;
                mDAlpha = -mDAlpha;
                mIncreasing = !mIncreasing;

                ++mFlashCounts;

                // Each reversal counts once, so MaxFlashCount 4 gives two up-and-down pulses
                // before stopping at alpha 0.
                if (mFlashCounts >= MaxFlashCount)
                {
                    ToggleFlash(false);
                }
            }
        }
    }

    public void ToggleFlash(bool pStart)
    {
        mFlashing = pStart;

        if (mFlashing)
        {
            // The image keeps its RGB; only alpha is driven, starting from 0 and rising first.
            mColorImg = ImageToFlash.color;
            mColorImg.a = 0.0f;

            ImageToFlash.color = mColorImg;

            mTimer = 0.0f;
            mDAlpha = MaxAlpha / FlashTime;
            mIncreasing = false;

            mFlashCounts = 0;
        }
        else
        {
            mFlashing = false;
            mColorImg.a = 0.0f;

            ImageToFlash.color = mColorImg;
        }
	}
}
