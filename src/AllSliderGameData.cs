using System;
using System.Collections.Generic;

/// <summary>
/// Every slider level, read from the "SliderGameData" resource with JsonUtility; difficulty 1
/// plays the medium list, any other the easy list.
/// </summary>
[Serializable]
public class AllSliderGameData
{
    public List<SliderGameData> mEasySliderGames;
    public List<SliderGameData> mMediumSliderGames;
}
