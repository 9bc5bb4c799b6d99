/*
 * Keeps inspector-set cutscene groups, each an ordered array of entries with speaker, actions,
 * voiceover, delay and text ID, on one scene instance and hands them out through static getters.
 * The getters return null or 0 when no instance exists or the group index is out of range.
 */
using UnityEngine;

// Stores cutscene data per level
public class CutsceneDataMain : MonoBehaviour
{
    private static CutsceneDataMain _mInstance = null;

    [System.Serializable]
    public class Action
    {
        public string mAction;
        public string mActionData;
    }

    [System.Serializable]
    public class CutsceneData
    {
        // For closeup cutscene
        public Sprite mSpeakerImg;
        public string mSpeaker = string.Empty;

        public Action[] mActions;

        public string mVoiceover = string.Empty;
        public float mTimeDelay;

        public string mTextID = string.Empty;
    }

    [System.Serializable]
    public class CutsceneDataGroup
    {
        public CutsceneData[] mCutsceneDatas;
    }

    public CutsceneDataGroup[] Cutscenes;
    
    /// <summary>
    /// Not kept across scene loads; once the old instance is destroyed, Unity's null comparison
    /// lets the next scene's instance take over.
    /// </summary>
    void Awake()
    {
        if (_mInstance != null)
        {
            Destroy(gameObject);
            return;
        }

        _mInstance = this;
    }

    // STATIC

    static public CutsceneDataGroup[] GetCutsceneDataGroups()
    {
        if (_mInstance != null)
        {
            return _mInstance.Cutscenes;
        }

        return null;
    }

    static public CutsceneDataGroup GetCutsceneDataGroup(int pIx)
    {
        if (_mInstance != null &&
            _mInstance.Cutscenes != null &&
            pIx >= 0 && pIx < _mInstance.Cutscenes.Length)
        {
            return _mInstance.Cutscenes[pIx];
        }

        return null;
    }

    /// <summary>
    /// Entry count of the group, or 0 for an out-of-range group index or no instance.
    /// </summary>
    static public int GetCutsceneDataSize(int pIx)
    {
        if (_mInstance != null &&
            _mInstance.Cutscenes != null &&
            pIx >= 0 && pIx < _mInstance.Cutscenes.Length)
        {
            return _mInstance.Cutscenes[pIx].mCutsceneDatas.Length;
        }

        return 0;
    }

    /// <summary>
    /// Returns one entry of a group, or null if the group is missing, has no entry array, or
    /// pDataIx is not below the entry count.
    /// </summary>
    static public CutsceneData GetCutsceneData(int pIx, int pDataIx)
    {
        if (_mInstance != null &&
            _mInstance.Cutscenes != null &&
            pIx >= 0 && pIx < _mInstance.Cutscenes.Length)
        {
            CutsceneDataGroup dataGroup = _mInstance.Cutscenes[pIx];
            if (dataGroup.mCutsceneDatas != null && dataGroup.mCutsceneDatas.Length > pDataIx)
            {
                return dataGroup.mCutsceneDatas[pDataIx];
            }
        }

        return null;
    }

}
