/*
 * Plays sound effects or music when named game events fire, using PlayInfo entries set in the
 * inspector. Start registers each entry's event with GameEventManagerIc and stores the entry in a
 * dictionary keyed by event name. The shared handler looks up the incoming event's name to choose
 * the clip, and OnDestroy unregisters the same names. A later duplicate instance destroys its
 * GameObject in Awake, so one instance persists across scenes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaySfxMusicHelper : MonoBehaviour
{
    [System.Serializable]
    public enum PlayType
    {
        Sfx, Music
    }

    [System.Serializable]
    public struct PlayInfo
    {
        public PlayType mType;
        public string mEventToListen;
        public string mToPlay;
        /// <summary>
        /// Passed through to AudioManager as the delay for both sound effects and music.
        /// </summary>
        public float mDelay;
        /// <summary>
        /// Read only for music entries; sound effects ignore it.
        /// </summary>
        public bool mLoop;
    }

    public static PlaySfxMusicHelper _mInstance = null;

    public PlayInfo[] mSfxVec;
    public PlayInfo[] mMusicVec;

    /// <summary>
    /// Keyed by event name across both arrays. Dictionary.Add throws on a repeated key, so each
    /// event name may appear only once in the sfx and music lists combined.
    /// </summary>
    Dictionary<string, PlayInfo> mPlayData = new Dictionary<string, PlayInfo>();

    void Awake()
    {
        if (_mInstance != null) // there is already an instance of this
        {
            Destroy(gameObject);
            return;
        }

        _mInstance = this;
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void AddEventHandlers()
    {
        if (mSfxVec != null)
        {
            for (int i = 0; i < mSfxVec.Length; ++i)
            {
                GameEventManagerIc.AddHandler(mSfxVec[i].mEventToListen, EventHandler);
                mPlayData.Add(mSfxVec[i].mEventToListen, mSfxVec[i]);
            }
        }

        if (mMusicVec != null)
        {
            for (int i = 0; i < mMusicVec.Length; ++i)
            {
                GameEventManagerIc.AddHandler(mMusicVec[i].mEventToListen, EventHandler);
                mPlayData.Add(mMusicVec[i].mEventToListen, mMusicVec[i]);
            }
        }
    }

    void RemoveEventHandlers()
    {
        if (mSfxVec != null)
        {
            for (int i = 0; i < mSfxVec.Length; ++i)
            {
                GameEventManagerIc.RemoveHandler(mSfxVec[i].mEventToListen, EventHandler);
            }
        }

        if (mMusicVec != null)
        {
            for (int i = 0; i < mMusicVec.Length; ++i)
            {
                GameEventManagerIc.RemoveHandler(mMusicVec[i].mEventToListen, EventHandler);
            }
        }
    }

    void EventHandler(GameEventIc pEvent)
    {
        PlayInfo tInfo;

        // Events without a stored entry are ignored. The entry's type, not the array it came from,
        // decides between PlaySfx and PlayMusic.
        if (mPlayData.TryGetValue(pEvent.mEventType, out tInfo))
        {
            if (tInfo.mType == PlayType.Sfx)
            {
                AudioManager.PlaySfx(tInfo.mToPlay, -1, tInfo.mDelay);
            }
            else if (tInfo.mType == PlayType.Music)
            {
                AudioManager.PlayMusic(tInfo.mToPlay, tInfo.mLoop, tInfo.mDelay);
            }
        }
    }
}
