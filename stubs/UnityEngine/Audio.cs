// Stand-in for Unity's audio: AudioClip, AudioSource and AudioListener (namespace UnityEngine) and
// AudioMixer/AudioMixerGroup (namespace UnityEngine.Audio), with only what the game's scripts use.
// Nothing is heard: a source "plays" its clip for the clip's length in game time (UpdateAll, once per frame).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A sound; only its name and length matter here.</summary>
    public class AudioClip : Object
    {
        float mLength;

        public float length
        {
            get { return mLength; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip lClip = new AudioClip();
            lClip.name = name;
            lClip.mLength = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return lClip;
        }
    }

    public static class AudioListener
    {
        /// <summary>While true no source advances.</summary>
        public static bool pause { get; set; }
    }

    /// <summary>Plays its clip (and one-shots beside it) for their length, in unscaled game time.</summary>
    public class AudioSource : Behaviour
    {
        static List<AudioSource> mSources = new List<AudioSource>();

        class OneShot
        {
            public AudioClip mClip;
            public float mTime;
        }

        float mVolume = 1f;
        // Playback state is not copied by Instantiate.
        [System.NonSerialized] bool mPlaying;
        [System.NonSerialized] float mDelay;
        [System.NonSerialized] float mTime;
        [System.NonSerialized] List<OneShot> mOneShots = new List<OneShot>();

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float volume
        {
            get { return mVolume; }
            set { mVolume = value < 0f ? 0f : value > 1f ? 1f : value; }
        }

        /// <summary>Playback position in the clip, in seconds.</summary>
        public float time
        {
            get { return mTime; }
        }

        /// <summary>True while the clip is playing or waiting out PlayDelayed's delay, or a one-shot plays.</summary>
        public bool isPlaying
        {
            get { return mPlaying || mOneShots.Count > 0; }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float pDelay)
        {
            mTime = 0f;
            mDelay = pDelay > 0f ? pDelay : 0f;
            mPlaying = clip != null;
            Register();
        }

        public void PlayOneShot(AudioClip pClip)
        {
            if (pClip == null)
            {
                return;
            }
            mOneShots.Add(new OneShot { mClip = pClip });
            Register();
        }

        /// <summary>Stops the clip and the one-shots; the position goes back to 0.</summary>
        public void Stop()
        {
            mPlaying = false;
            mDelay = 0f;
            mTime = 0f;
            mOneShots.Clear();
        }

        void Register()
        {
            if (!mSources.Contains(this))
            {
                mSources.Add(this);
            }
        }

        void Advance(float pDeltaTime)
        {
            for (int i = mOneShots.Count - 1; i >= 0; i--)
            {
                mOneShots[i].mTime += pDeltaTime;
                if (mOneShots[i].mClip == null || mOneShots[i].mTime >= mOneShots[i].mClip.length)
                {
                    mOneShots.RemoveAt(i);
                }
            }
            if (!mPlaying)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            float lStep = pDeltaTime;
            if (mDelay > 0f)
            {
                mDelay -= lStep;
                if (mDelay > 0f)
                {
                    return;
                }
                lStep = -mDelay;
                mDelay = 0f;
            }
            mTime += lStep;
            if (mTime >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    mTime %= clip.length;
                }
                else
                {
                    // A clip that ran to its end stops and rewinds, as Stop does.
                    Stop();
                }
            }
        }

        internal override string Drawn()
        {
            List<string> lParts = new List<string>();
            if (mPlaying)
            {
                lParts.Add("audio " + clip.name + " vol " + mVolume.ToString("0.00", CultureInfo.InvariantCulture) + (loop ? " (loop)" : ""));
            }
            foreach (OneShot lOneShot in mOneShots)
            {
                lParts.Add("oneshot " + lOneShot.mClip.name + " vol " + mVolume.ToString("0.00", CultureInfo.InvariantCulture));
            }
            return lParts.Count > 0 ? string.Join(", ", lParts) : null;
        }

        /// <summary>Advances every playing source by Time.unscaledDeltaTime; called by the engine once per frame.</summary>
        internal static void UpdateAll()
        {
            mSources.RemoveAll(pSource => pSource == null);
            if (AudioListener.pause)
            {
                return;
            }
            float lDeltaTime = Time.unscaledDeltaTime;
            foreach (AudioSource lSource in mSources.ToArray())
            {
                lSource.Advance(lDeltaTime);
            }
        }

        internal static void ResetAll()
        {
            mSources.Clear();
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        Dictionary<string, float> mValues = new Dictionary<string, float>();

        public bool SetFloat(string pName, float pValue)
        {
            mValues[pName] = pValue;
            return true;
        }

        public bool GetFloat(string pName, out float pValue)
        {
            return mValues.TryGetValue(pName, out pValue);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
