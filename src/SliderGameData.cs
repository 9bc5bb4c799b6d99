using System;

/// <summary>
/// One slider level: its blocks.
/// </summary>
[Serializable]
public class SliderGameData
{
    public SliderObjs[] mSliderObjects;
}
