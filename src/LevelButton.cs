using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level's button on the level map: its number, the stars won on it and whether it can be
/// played yet.
/// </summary>
public class LevelButton : MonoBehaviour
{
    public Text mLevelText;
    /// <summary>
    /// Star images in order; the first pStars of them are shown.
    /// </summary>
    public Image[] mStarImages;

    /// <summary>
    /// pLevelNumber is the 0-based level index; the button shows it counted from 1.
    /// </summary>
    public void SetupLevel(int pLevelNumber, int pStars, bool pEnabled)
    {
        if (mLevelText != null)
        {
            mLevelText.text = (pLevelNumber + 1).ToString();
        }

        if (mStarImages != null)
        {
            for (int i = 0; i < mStarImages.Length; i++)
            {
                mStarImages[i].enabled = i < pStars;
            }
        }

        gameObject.GetComponent<Button>().interactable = pEnabled;
    }
}
