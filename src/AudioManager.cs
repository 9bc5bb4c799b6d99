/*
 * Plays audio clips by name through pools of AudioSources, each pool routed to one mixer group,
 * with a single manager kept across scene loads. Start flattens the inspector mixer data into a
 * clip list, maps each clip's name to its list index, and builds one pool per group. A play call
 * looks the clip up by name and takes the first idle source of that clip's group. One-shot effects
 * are capped per clip through mPlayCount. Looped effects and music are also recorded in
 * mAudioSrcPlaying, which the stop, fade and is-playing calls use and which Update prunes. Fades
 * wait in mFadingData and are stepped each frame by Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// One registered clip and the name of the mixer group whose pool plays it; Start makes one for
/// each clip of each mixer data entry.
/// </summary>
[System.Serializable]
public struct AudioDataIc
{
    public AudioClip mAudioClip;
    public string mAudioGroup;
}

/// <summary>
/// A pending or running volume fade on one source; being a struct, a copy taken from mFadingData
/// must be written back for changes to its own fields to last.
/// </summary>
[System.Serializable]
public struct AudioFadeDataIc
{
    public AudioSource mAudioSource;

    /// <summary>
    /// Signed volume change per second: negative when fading out, positive when fading in.
    /// </summary>
    public float mDv;
    /// <summary>
    /// Seconds still to wait before the volume starts to change; Update counts it down.
    /// </summary>
    public float mDelay;

    /// <summary>
    /// Sound ID the fade was started for, used to replace an earlier fade for the same ID and to
    /// drop the ID from mAudioSrcPlaying when a fade-out ends.
    /// </summary>
    public string mAudioID;

    public bool mFadingIn;
}


// -----------------------------------------------------------


public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// The one live manager; Awake sets it and every static method goes through it.
    /// </summary>
    private static AudioManager _mInstance = null;

    // MEMBERS

    public AudioMixer mMixer;
    /// <summary>
    /// Pool size per mixer group, matched by index to mAudioMixerData; a group past the end of this
    /// array gets 10 sources.
    /// </summary>
    public int[] AudioSrcSizes;
    public AudioMixerDataIc[] mAudioMixerData;

    /// <summary>
    /// Default cap on copies of one sound effect playing at once, used when PlaySfx gets a negative
    /// limit and always by PlaySfxLooped.
    /// </summary>
    public int mMaxSimultaneousPlayOfSameSfx = 2;

    /// <summary>
    /// Every clip of every group, in group then clip order; an entry with a null clip stays in the
    /// list but gets no ID.
    /// </summary>
    private List<AudioDataIc> mAudioData = new List<AudioDataIc>();
    /// <summary>
    /// Maps a clip's asset name, the sound ID callers pass, to its index in mAudioData; if two
    /// clips share a name the later one wins.
    /// </summary>
    private Dictionary<string, int> mAudioDataDic = new Dictionary<string, int>();

    /// <summary>
    /// Source pool per mixer group name; a later group with the same name replaces the earlier pool
    /// here.
    /// </summary>
    private Dictionary<string, AudioSource[]> mAudioSources = new Dictionary<string, AudioSource[]>();

    /// <summary>
    /// Sources started by the looped and music calls, one per sound ID with the latest start
    /// replacing an earlier one; one-shot effects never enter it, so stop, fade and is-playing
    /// calls don't reach them.
    /// </summary>
    private Dictionary<string, AudioCurrentlyPlayingIc> mAudioSrcPlaying = new Dictionary<string, AudioCurrentlyPlayingIc>();
    /// <summary>
    /// Sources last handed each sound ID, pruned by GetAdjustCountPlaying to those still playing
    /// that clip, which gives the count the play cap checks.
    /// </summary>
    private Dictionary<string, List<AudioSource>> mPlayCount = new Dictionary<string, List<AudioSource>>();
    /// <summary>
    /// Counts down to the next pass over mAudioSrcPlaying, which runs about every 0.1 seconds
    /// rather than each frame.
    /// </summary>
    private float mTimerUpdatePlaying;

    /// <summary>
    /// Fades in progress, at most one per sound ID because _Fade removes an earlier one first.
    /// </summary>
    private List<AudioFadeDataIc> mFadingData = new List<AudioFadeDataIc>();

    /// <summary>
    /// Set at the end of Start and read by IsInitialized, so callers can wait until clips and pools
    /// exist; before that no ID is known and play calls do nothing.
    /// </summary>
    private bool mInitialized;


    /// <summary>
    /// A second manager destroys its own GameObject and leaves the first in place.
    /// </summary>
    void Awake()
    {
        if (_mInstance != null)
        {
            Destroy(gameObject);
            return;
        }

        _mInstance = this;
        DontDestroyOnLoad(this);
    }
    
    void Start()
    {
        #region Fill In Audio Data Lists
        // Each group's clips are tagged with the group's name; groups with no clips add nothing.
        if (mAudioMixerData != null && mAudioMixerData.Length > 0)
        {
            for (int i = 0; i < mAudioMixerData.Length; i++)
            {
                if (mAudioMixerData[i].mAudioClips == null || mAudioMixerData[i].mAudioClips.Length < 1)
                {
                    continue;
                }

                for (int j = 0; j < mAudioMixerData[i].mAudioClips.Length; j++)
                {
                    AudioDataIc Data;
                    Data.mAudioClip = mAudioMixerData[i].mAudioClips[j];
                    Data.mAudioGroup = mAudioMixerData[i].mName;

                    mAudioData.Add(Data);
                }
            }
        }

        if (mAudioData != null && mAudioData.Count > 0)
        {
            for (int i = 0; i < mAudioData.Count; i++)
            {
                if (mAudioData[i].mAudioClip == null)
                {
                    continue;
                }

                // The clip's asset name becomes its sound ID for every play, stop and fade call.
                string ID = mAudioData[i].mAudioClip.name;

                mAudioDataDic[ID] = i;
                // Every registered ID starts with an empty play list, which IncrementCountPlaying
                // relies on.
                mPlayCount[ID] = new List<AudioSource>();
            }
        }
        #endregion
        
        #region Set Audio Source Pool
        if (mAudioMixerData != null && mAudioMixerData.Length > 0)
        {
            // Each mixer group gets AudioSrcSizes[i] sources, or 10 if no size is given.
            for (int i = 0; i < mAudioMixerData.Length; i++)
            {
                int Size = 10;
                if (AudioSrcSizes != null && AudioSrcSizes.Length > i)
                {
                    Size = AudioSrcSizes[i];
                }

                AudioSource[] AudSrcs = new AudioSource[Size];
                for (int j = 0; j < AudSrcs.Length; j++)
                {
                    // Each source sits on its own child object, so the pool moves and is destroyed
                    // with the manager.
                    GameObject SrcObj = new GameObject("AudioSrc_Grp" + i + "_Ix_" + j);
                    SrcObj.transform.SetParent(transform);

                    AudSrcs[j] = SrcObj.AddComponent<AudioSource>();
                    // A source only ever plays through its own group, which is why play calls pick
                    // the pool by the clip's group.
                    AudSrcs[j].outputAudioMixerGroup = mAudioMixerData[i].mMixerGroup;
                    AudSrcs[j].playOnAwake = false;
                }

                mAudioSources[mAudioMixerData[i].mName] = AudSrcs;
            }
        }
        #endregion

        // END
        mInitialized = true;
    }
    
    void Update()
    {
        // The subtraction runs every frame even while AudioListener.pause is set, so after a pause
        // the timer is already at or below zero and the pass runs on the first unpaused frame.
        if ((mTimerUpdatePlaying -= Time.deltaTime) <= 0 && AudioListener.pause == false)
        {
            mTimerUpdatePlaying = 0.1f;

            // Remove non-playing sounds
            #region Update Currently Playing List
            List<string> RemoveKeys = new List<string>();
            // Keys are gathered first and removed after the loop, since a Dictionary can't be
            // changed while it is being enumerated.
            foreach (KeyValuePair<string, AudioCurrentlyPlayingIc> kvp in mAudioSrcPlaying)
            {
                AudioCurrentlyPlayingIc Data = kvp.Value;

                bool NotPlaying = false;

                if (Data.mAudioSource.isPlaying == false)
                {
                    // A stopped source whose time sits at the clip's start or end counts as
                    // finished; one stopped partway, as after Pause, keeps its entry.
                    if (Data.mAudioSource.time < Mathf.Epsilon ||
                        Data.mAudioSource.time > Data.mAudioSource.clip.length - Mathf.Epsilon)
                    {
                        NotPlaying = true;
                    }
                }

                if (NotPlaying)
                {
                    Data.mNonPlayingTimer += Time.deltaTime;

                    if (Data.mNonPlayingTimer < 1.0f)
                    {
                        continue;
                    }

                    RemoveKeys.Add(kvp.Key);
                }
                else
                {
                    Data.mNonPlayingTimer = 0;
                    continue;
                }
            }

            if (RemoveKeys.Count > 0)
            {
                for (int i = 0; i < RemoveKeys.Count; i++)
                {
                    mAudioSrcPlaying.Remove(RemoveKeys[i]);
                }

                RemoveKeys.Clear();
            }
            #endregion
        }

        #region Fade List
        if (mFadingData.Count > 0)
        {
            for (int i = 0; i < mFadingData.Count; i++)
            {
                AudioFadeDataIc dataIc = mFadingData[i];
                
                // While the delay lasts only the decremented copy is written back; without that
                // write the countdown would restart from the same value every frame.
                if ((dataIc.mDelay -= Time.deltaTime) > 0)
                {
                    mFadingData[i] = dataIc;
                    continue;
                }
            
                // Volume moves by rate times frame time; e.g. a fade-out from 1 over 2 seconds has
                // mDv -0.5, so at 60 frames per second each frame takes about 0.0083 off and the
                // fade ends near the 2 second mark.
                dataIc.mAudioSource.volume += dataIc.mDv * Time.deltaTime;

                if (dataIc.mFadingIn)
                {
                    // The 0.999 and 0.001 thresholds snap the volume to its end value instead of
                    // waiting for an exact float match.
                    if (dataIc.mAudioSource.volume >= 0.999f)
                    {
                        dataIc.mAudioSource.volume = 1f;
                        mFadingData.RemoveAt(i);
                    }
                }
                else
                {
                    if (dataIc.mAudioSource.volume <= 0.001f)
                    {
                        dataIc.mAudioSource.volume = 0f;
                        // A finished fade-out also stops the source and drops its ID from
                        // mAudioSrcPlaying, so IsPlaying turns false and GetEmptySource can hand
                        // the source out again.
                        dataIc.mAudioSource.Stop();

                        mFadingData.RemoveAt(i);

                        if (mAudioSrcPlaying.ContainsKey(dataIc.mAudioID))
                        {
                            mAudioSrcPlaying.Remove(dataIc.mAudioID);
                        }
                    }
                }
            }
        }
        #endregion
    }

    #region Private Functions
    /// <summary>
    /// Returns the first source in the group's pool that isn't playing, or null for an unknown
    /// group or when every source is busy, in which case the caller plays nothing.
    /// </summary>
    AudioSource GetEmptySource(string pGroup)
    {
        if (!mAudioSources.ContainsKey(pGroup))
        {
            return null;
        }

        AudioSource[] Sources = mAudioSources[pGroup];
        for (int i = 0; i < Sources.Length; i++)
        {
            if (Sources[i].isPlaying == false)
            {
                return Sources[i];
            }
        }

        return null;
    }
    #endregion

    #region Playback Count Functions
    /// <summary>
    /// Returns -1 for an unknown ID, otherwise the number of sources still playing this clip;
    /// sources that finished or were given another clip are removed first, walking backward so
    /// RemoveAt doesn't shift entries not yet checked.
    /// </summary>
    public int GetAdjustCountPlaying(string pSoundID)
    {
        if (!mAudioDataDic.ContainsKey(pSoundID))
        {
            return -1;
        }

        if (!mPlayCount.ContainsKey(pSoundID))
        {
            mPlayCount.Add(pSoundID, new List<AudioSource>());
            return 0;
        }

        List<AudioSource> List = mPlayCount[pSoundID];
        if (List.Count < 1)
        {
            return 0;
        }

        AudioDataIc Data = mAudioData[mAudioDataDic[pSoundID]];
        for (int i = List.Count - 1; i >= 0; i--)
        {
            if (List[i].clip == Data.mAudioClip && List[i].isPlaying)
            {
                continue;
            }

            List.RemoveAt(i);
        }

        return List.Count;
    }

    /// <summary>
    /// Needs an entry for pSoundID in mPlayCount, which Start creates for every registered ID; an
    /// ID without one throws KeyNotFoundException.
    /// </summary>
    public void IncrementCountPlaying(string pSoundID, AudioSource pAudioSource)
    {
        List<AudioSource> List = mPlayCount[pSoundID];
        List.Add(pAudioSource);
    }
    #endregion
    
    #region Play Functions
    /// <summary>
    /// Starts one unlooped play unless pMaxPlay copies already play; e.g. with pMaxPlay 2 and two
    /// pool sources still on the clip, the call returns silently. An unknown ID or a full pool also
    /// does nothing.
    /// </summary>
    public void _PlaySfx(string pSoundID, int pMaxPlay = 2, float pDelay = 0)
    {
        if (mAudioDataDic.ContainsKey(pSoundID))
        {
            int CountPlaying = GetAdjustCountPlaying(pSoundID);
            if (CountPlaying >= pMaxPlay)
            {
                return;
            }

            AudioDataIc Data = mAudioData[mAudioDataDic[pSoundID]];
            AudioSource Src = GetEmptySource(Data.mAudioGroup);
            
            if (Src == null)
            {
                return;
            }

            Src.loop = false;
            // A pooled source keeps the volume a finished fade-out left it at.
            Src.volume = 1f;

            if (pDelay <= 0.001f)
            {
                // PlayOneShot leaves clip as it was, so clip is set for the play count to see this
                // source; a source playing one-shots still reports isPlaying, so it is not handed
                // out again meanwhile.
                Src.clip = Data.mAudioClip;
                Src.PlayOneShot(Data.mAudioClip);
            }
            else
            {
                Src.playOnAwake = false;
                Src.clip = Data.mAudioClip;
                Src.PlayDelayed(pDelay);
            }
            
            // The source counts against the cap even though nothing here keeps it for stop or fade
            // calls.
            IncrementCountPlaying(pSoundID, Src);
        }
    }

    /// <summary>
    /// Like _PlaySfx but loops the clip and registers its source in mAudioSrcPlaying, so it plays
    /// until stopped or faded out; returns the source, or null when nothing started.
    /// </summary>
    public AudioSource _PlaySfxLooped(string pSoundID, int pMaxPlay = 2, float pDelay = 0)
    {
        if (mAudioDataDic.ContainsKey(pSoundID))
        {
            int CountPlaying = GetAdjustCountPlaying(pSoundID);
            if (CountPlaying >= pMaxPlay)
            {
                return null;
            }

            AudioDataIc Data = mAudioData[mAudioDataDic[pSoundID]];
            AudioSource Src = GetEmptySource(Data.mAudioGroup);

            if (Src == null)
            {
                return null;
            }

            Src.volume = 1f;

            if (pDelay <= 0.001f)
            {
                Src.clip = Data.mAudioClip;
                Src.Play();
                Src.loop = true;
            }
            else
            {
                Src.playOnAwake = false;
                Src.clip = Data.mAudioClip;
                Src.PlayDelayed(pDelay);
                Src.loop = true;
            }

            IncrementCountPlaying(pSoundID, Src);

            // Replaces any earlier entry for this ID, so later stop or fade calls act only on the
            // newest loop while an older one keeps playing untracked.
            mAudioSrcPlaying[pSoundID] = new AudioCurrentlyPlayingIc(Src);

            return Src;
        }

        return null;
    }

    /// <summary>
    /// Stops only the source registered for the ID by the looped or music calls; an unregistered ID
    /// does nothing.
    /// </summary>
    public void _StopSfx(string pSoundID)
    {
        if (!mAudioSrcPlaying.ContainsKey(pSoundID))
        {
            return;
        }

        mAudioSrcPlaying[pSoundID].mAudioSource.Stop();
        mAudioSrcPlaying.Remove(pSoundID);
        // A fade left running would go on changing the pooled source once another sound takes it.
        mFadingData.RemoveAll(pFade => pFade.mAudioID == pSoundID);
    }

    /// <summary>
    /// Plays the clip on a free source of its group with no cap on copies and without touching the
    /// play counts; the source is registered for stop, fade and IsPlaying, replacing any earlier
    /// entry for the ID.
    /// </summary>
    public AudioSource _PlayMusic(string pSoundID, bool pLoop, float pDelay = 0)
    {
        if (mAudioDataDic.ContainsKey(pSoundID))
        {
            AudioDataIc Data = mAudioData[mAudioDataDic[pSoundID]];
            AudioSource Src = GetEmptySource(Data.mAudioGroup);

            if (Src == null)
            {
                return null;
            }

            Src.playOnAwake = false;
            Src.clip = Data.mAudioClip;
            Src.loop = pLoop;
            Src.volume = 1f;
            
            if (pDelay <= 0.001f)
            {
                Src.Play();
            }
            else
            {
                Src.PlayDelayed(pDelay);
            }

            mAudioSrcPlaying[pSoundID] = new AudioCurrentlyPlayingIc(Src);

            return Src;
        }

        return null;
    }

    /// <summary>
    /// Fades the registered source of the ID over pFadeTimer seconds after pDelay seconds; an
    /// unregistered ID does nothing, and the rate is worked out from the current volume.
    /// </summary>
    public void _Fade(string pSoundID, float pFadeTimer, bool pFadeOut, float pDelay = 0)
    {
        if (!mAudioSrcPlaying.ContainsKey(pSoundID))
        {
            return;
        }

        int CurIx = -1;
        for (int i = 0; i < mFadingData.Count; i++)
        {
            if (mFadingData[i].mAudioID == pSoundID)
            {
                CurIx = i;
                break;
            }
        }

        // If already exists in the list then remove it
        //  > NOTE: We essentially want to CHANGE its current parameters
        if (CurIx > -1)
        {
            mFadingData.RemoveAt(CurIx);
        }

        AudioSource EffectSource = mAudioSrcPlaying[pSoundID].mAudioSource;

        AudioFadeDataIc NewData = new AudioFadeDataIc();
        NewData.mAudioSource = EffectSource;

        if (pFadeOut)
        {
            // Fade-out rate is the current volume over the time, e.g. 0.8 over 4 seconds gives
            // -0.2 per second.
            NewData.mDv = -EffectSource.volume / pFadeTimer;
        }
        else
        {
            // On the other hand, if the volume is already at max then assume obviously we want to start from empty
            if (EffectSource.volume > 0.99f)
            {
                EffectSource.volume = 0;
                NewData.mDv = 1 / pFadeTimer;
            }
            else
            {
                // Otherwise, the delt will be based on the remaining percentage left
                NewData.mDv = (1 - EffectSource.volume) / pFadeTimer;
            }            
        }
        // mFadingIn decides which end Update waits for; e.g. a fade-in from 0.4 over 2 seconds has
        // mDv (1 - 0.4) / 2 = 0.3 and reaches 1 after 2 seconds.
        NewData.mFadingIn = !pFadeOut;
        NewData.mDelay = pDelay;

        NewData.mAudioID = pSoundID;

        mFadingData.Add(NewData);
    }

    /// <summary>
    /// Sets the exposed parameter of the first group with this name to pVolume as given; an unknown
    /// name changes nothing.
    /// </summary>
    public void _SetMixerGroupVolume(string pMixerGroupName, float pVolume)
    {
        for (int i = 0; i < mAudioMixerData.Length; i++)
        {
            if (mAudioMixerData[i].mName == pMixerGroupName)
            {
                mMixer.SetFloat(mAudioMixerData[i].mExposedVolVariableName, pVolume);
                break;
            }
        }
    }
    
    /// <summary>
    /// True while the ID has a registered source, which covers looped and music plays only, until
    /// Update, _StopSfx or a finished fade-out drops the entry.
    /// </summary>
    public bool _IsPlaying(string pSoundID)
    {
        if (!mAudioSrcPlaying.ContainsKey(pSoundID))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Clip length in seconds, or -1 for an unknown ID.
    /// </summary>
    private float _GetAudioLength(string pSoundID)
    {
        if (mAudioDataDic.ContainsKey(pSoundID))
        {
            return mAudioData[mAudioDataDic[pSoundID]].mAudioClip.length;
        }

        return -1;
    }
    #endregion

    #region Static Functions
    /// <summary>
    /// False with no manager, and until its Start has run.
    /// </summary>
    static public bool IsInitialized()
    {
        if (_mInstance != null)
        {
            return _mInstance.mInitialized;
        }

        return false;
    }

    static public void PlaySfx(string pSoundID, int pSimultaneousMax = -1, float pDelay = 0)
    {
        if (_mInstance == null)
        {
            return;
        }

        int SimulMax = pSimultaneousMax;

        // A negative limit, the default, means the manager's mMaxSimultaneousPlayOfSameSfx.
        if (SimulMax < 0)
        {
            SimulMax = _mInstance.mMaxSimultaneousPlayOfSameSfx;
        }

        _mInstance._PlaySfx(pSoundID, SimulMax, pDelay);
    }

    static public AudioSource PlaySfxLooped(string pSoundID, float pDelay = 0)
    {
        if (_mInstance == null)
        {
            return null;
        }

        // The cap here is always the manager's default.
        return _mInstance._PlaySfxLooped(pSoundID, _mInstance.mMaxSimultaneousPlayOfSameSfx, pDelay);
    }

    static public AudioSource PlayMusic(string pSoundID, bool pLoop = false, float pDelay = 0)
    {
        if (_mInstance != null)
        {
            return _mInstance._PlayMusic(pSoundID, pLoop, pDelay);
        }

        return null;
    }

    static public void Fade(string pSoundID, float pFadeTimer, bool pFadeOut = false, float pDelay = 0)
    {
        if (_mInstance != null)
        {
            _mInstance._Fade(pSoundID, pFadeTimer, pFadeOut, pDelay);
        }
    }

    static public void SetMixerGroupVolume(string pMixerGroupName, float pVolume)
    {
        if (_mInstance != null)
        {
            _mInstance._SetMixerGroupVolume(pMixerGroupName, pVolume);
        }
    }

    static public bool IsPlaying(string pSoundID)
    {
        if (_mInstance != null)
        {
            return _mInstance._IsPlaying(pSoundID);
        }

        return false;
    }

    static public void StopMusicSfx(string pSoundID)
    {
        if (_mInstance != null)
        {
            // Stops any registered looped or music sound by ID.
            _mInstance._StopSfx(pSoundID);
        }
    }

    static public float GetAudioLength(string pSoundID)
    {
        if (_mInstance != null)
        {
            return _mInstance._GetAudioLength(pSoundID);
        }

        return -1;
    }
    #endregion
}
