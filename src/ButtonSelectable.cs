/*
 * Tracks whether a palette button is selected and shows that state by setting its highlighter's
 * alpha to 1 or 0. IntValue and FloatValue hold per-button values that callers can read.
 */
using UnityEngine;

public class ButtonSelectable : MonoBehaviour
{
    public CanvasGroup mHighlighter;    // toggles this depends on IsSelected
    public bool mIsSelected;

    public int IntValue;
    public float FloatValue;

    public void SelectionToggle(bool pSelect)
    {
        mIsSelected = pSelect;

        if (pSelect)
        {
            mHighlighter.alpha = 1;
        }
        else
        {
            mHighlighter.alpha = 0;
        }
    }

    public bool IsSelected()
    {
        return mIsSelected;
    }
}
