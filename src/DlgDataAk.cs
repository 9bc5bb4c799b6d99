using System;
using UnityEngine;

/// <summary>
/// One line of a village story cutscene: the speaker (image and name term, both optional), the
/// speech term ("&lt;PLAYERNAME&gt;" is replaced by the profile name) and an action run when the
/// line shows ("startgameonend", "shakescreen" or empty).
/// </summary>
[Serializable]
public class DlgDataAk
{
    public Sprite mSpeakerImg;
    public string mSpeakerName;
    public string mSpeechText;
    public string mAction;
}
