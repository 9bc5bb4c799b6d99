using System;

/// <summary>
/// A village story cutscene: its lines, played when the current level is mTriggerLevel.
/// </summary>
[Serializable]
public class CutsceneDataAk
{
    public int mTriggerLevel;
    public DlgDataAk[] mDialogs;
}
