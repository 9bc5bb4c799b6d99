using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// One audio group of AudioManager: its name (the group key sounds are played under), the mixer
/// group its sources play through, the mixer's exposed volume parameter and the group's clips.
/// </summary>
[Serializable]
public class AudioMixerDataIc
{
    public string mName;
    public AudioMixerGroup mMixerGroup;
    public string mExposedVolVariableName;
    public AudioClip[] mAudioClips;
}
