/*
 * Holds the level editor's single level set in static state: a set name plus two parallel
 * LevelData lists, one for difficulty 0 and one for difficulty 1. Awake stores the component
 * instance, and the static SaveLevelData and LoadLevelData use it for JSON conversion, so they
 * need this component to have awoken first. LoadLevelData reads a TextAsset from Resources and
 * parses it with JsonUtility. Only on success does it replace the set and remember the file name
 * in PlayerPrefs, which Start reads back in the next session. The edit methods grow and shrink
 * both lists together, so the same level index refers to the same level at both difficulties.
 */
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using Object = UnityEngine.Object;

public class GameEditorLevelDataHandler : MonoBehaviour
{
    /// <summary>
    /// Serializable so JsonUtility can read and write the struct; the public field names become the
    /// JSON keys.
    /// </summary>
    [System.Serializable]
    public struct LevelDataList {
        public string mLevelSetName;
        public List<LevelData> mLevels0;       
        public List<LevelData> mLevels1;

        /// <summary>
        /// pList is not read. Calling any constructor with an argument gives non-null empty lists,
        /// which the parameterless default struct does not.
        /// </summary>
        public LevelDataList(int pList)
        {
            mLevelSetName = string.Empty;
            mLevels0 = new List<LevelData>();
            mLevels1 = new List<LevelData>();
        }
    };

    /// <summary>
    /// Assigned in Awake. The static methods that convert JSON dereference it.
    /// </summary>
    private static GameEditorLevelDataHandler _mInstance = null;
    /// <summary>
    /// A Resources-relative name without extension. LoadLevelData sets it, and SaveLevelData writes
    /// to it.
    /// </summary>
    public static string mCurFileName = string.Empty;
    /// <summary>
    /// The live level set. GetLevelDataList returns a copy of this struct, but the copy still
    /// shares these same List objects.
    /// </summary>
    private static LevelDataList mLevelData = new LevelDataList(1);

    // Use this for initialization
    void Awake () {
        _mInstance = this;
    }
    void Start ()
    {
        // Restores the name saved by UpdateCurFileName, or an empty string if none was saved.
        mCurFileName = UnityEngine.PlayerPrefs.GetString("LevelEditorLastFileName", string.Empty);
    }

    // Update is called once per frame
    void Update ()
    {
	}

    private LevelDataList JsonToLevelDataList(string pJson)
    {
        // A default struct has null lists, so an empty input leaves GetNumLevels and
        // GetLevelData throwing on the null list; a failed parse is rethrown to the caller.
        LevelDataList lList = new LevelDataList();

        if (string.IsNullOrEmpty(pJson)) {
            return lList;
        }

        try
        {
            lList = UnityEngine.JsonUtility.FromJson<LevelDataList>(pJson);
        }
        catch (System.Exception e)
        {
            GenLog.LogError("GameEditorLevelDataHandler.JsonToLevelDataList(): Error : " + e.Message);
            throw;
        }
        return lList;
    }

    private string LevelDataListToJson(LevelDataList pData)
    {
        try
        {
            // The true argument produces indented, pretty-printed JSON.
            string lStr = UnityEngine.JsonUtility.ToJson(pData, true);
            return lStr;
        }
        catch (System.Exception e)
        {
            GenLog.LogError("GameEditorLevelDataHandler.LevelDataListToJson(): Error : " + e.Message);
            // On failure, SaveLevelData writes just an empty line to the file.
            return string.Empty;
        }        
    }

    private void UpdateCurFileName(string pStr)
    {
        mCurFileName = pStr;
        // Persisting the name lets the next session's Start restore it, so a save without a fresh
        // load goes to the same file.
        UnityEngine.PlayerPrefs.SetString("LevelEditorLastFileName", mCurFileName);
    }

    public static LevelDataList GetLevelDataList()
    {
        return mLevelData;
    }

    public static int GetNumLevels()
    {
        // Counts only the difficulty-0 list. The edit methods keep the difficulty-1 list the same
        // length.
        return mLevelData.mLevels0.Count;
    }

    /// <summary>
    /// Returns null for a negative or too-large index and for any difficulty other than 0 or 1. For
    /// example, GetLevelData(3, 1) with three hard levels returns null.
    /// </summary>
    public static LevelData GetLevelData(int pIx, int pDifficulty)
    {
        if (pDifficulty == 0)
        {
            if (pIx >= 0 && pIx < mLevelData.mLevels0.Count)
            {
                return mLevelData.mLevels0[pIx];
            }
        }
        else if (pDifficulty == 1)
        {
            if (pIx >= 0 && pIx < mLevelData.mLevels1.Count)
            {
                return mLevelData.mLevels1[pIx];
            }
        }

        return null;
    }

    /// <summary>
    /// Writes under the project's Assets folder using the current file name (the last loaded or
    /// typed one), so it works only where that folder exists on disk.
    /// </summary>
    public static void SaveLevelData()
    {
        // convert to JSON
        string lJson = _mInstance.LevelDataListToJson(mLevelData);

        // save
        StreamWriter lWriter = File.CreateText("Assets/Resources/" + mCurFileName + ".json");
        // The target is "Assets/Resources/<name>.json", which is the file that
        // Resources.Load(<name>) in LoadLevelData finds as a TextAsset.
        lWriter.WriteLine(lJson);
        lWriter.Close();
    }

    public static string LoadLevelData(string pLevelFile)
    {
        string lMessage = string.Empty;
        // Returns an error message, or an empty string on success. Callers test for empty.
        if (string.IsNullOrEmpty(pLevelFile))
        {
            lMessage = "LoadLevelData(): Filename is empty!";
            GenLog.LogError(lMessage);
            return lMessage;
        }
        // try loading the file
        TextAsset lFile = Resources.Load(pLevelFile) as TextAsset;

        // Resources.Load gives null for a missing asset, and the as-cast gives null for a non-text
        // asset. Both cases keep the current set.
        if (lFile == null || string.IsNullOrEmpty(lFile.text))
        {
            lMessage = string.Format("{0}.LoadLevelData(): Failed to open [{1}]. File doesn't exist or the path is wrong.",
                typeof(GameEditorLevelDataHandler).Name, pLevelFile);
            GenLog.LogError(lMessage);
            return lMessage;
        }

        // parse into LevelDataList
        try
        {
            // JsonToLevelDataList logs and rethrows parse errors, so a bad file reaches this catch
            // and the previously loaded set is kept.
            mLevelData = _mInstance.JsonToLevelDataList(lFile.text);
        }
        catch (System.Exception e)
        {
            // This path returns the message without logging it, because JsonToLevelDataList has
            // already logged the parse error.
            lMessage = string.Format("{0}.LoadLevelData(): Failed to convert data to level data [{1}]: {2}",
                typeof(GameEditorLevelDataHandler).Name, pLevelFile, e.Message);
            return lMessage;
        }

        // Update the current loaded file name
        _mInstance.UpdateCurFileName(pLevelFile);

        return lMessage;
    }

    /// <summary>
    /// Traced with both lists at 3 entries. Calling (3, 0, d) appends d to mLevels0, and since 3
    /// equals mLevels1.Count it also appends d.Clone() to mLevels1, so both reach 4. Calling (1, 0,
    /// d) replaces mLevels0[1] only. Calling (5, 0, d) changes nothing, because 5 is neither inside
    /// nor exactly at the end of either list.
    /// </summary>
    public static void AddUpdateLevelData(int pLevelNo, int pDiffculty, LevelData pData)
    {
        if (pLevelNo < 0) { return; }
        if (pData == null) { return; }

        if (pDiffculty == 0)
        {
            if (pLevelNo < mLevelData.mLevels0.Count)
            {
                mLevelData.mLevels0[pLevelNo] = pData;
            }
            else if (pLevelNo == mLevelData.mLevels0.Count)
            {
                mLevelData.mLevels0.Add(pData);
            }

            if (pLevelNo == mLevelData.mLevels1.Count)
            {
                mLevelData.mLevels1.Add(pData.Clone());
            }
        }
        else if (pDiffculty == 1)
        {
            if (pLevelNo < mLevelData.mLevels1.Count)
            {
                mLevelData.mLevels1[pLevelNo] = pData;
            }
            else if (pLevelNo == mLevelData.mLevels1.Count)
            {
                mLevelData.mLevels1.Add(pData);
            }

            if (pLevelNo == mLevelData.mLevels0.Count)
            {
                mLevelData.mLevels0.Add(pData.Clone());
            }
        }
    }

    public static void ClearLevelData()
    {
        // Also empties the set name. mCurFileName is kept, so a later save overwrites the last
        // file.
        mLevelData = new LevelDataList(1);
    }

    public static void UpdateLevelsetName(string pName)
    {
        // Null is ignored, but an empty name is accepted.
        if (pName != null)
        {
            mLevelData.mLevelSetName = pName;
        }
    }

    public static void RemoveAt(int pIndex)
    {
        // Each list is bounds-checked on its own, so an index present in only one list is still
        // removed from that list.
        if (pIndex >= 0 && pIndex < mLevelData.mLevels0.Count)
        {
            mLevelData.mLevels0.RemoveAt(pIndex);
        }
        if (pIndex >= 0 && pIndex < mLevelData.mLevels1.Count)
        {
            mLevelData.mLevels1.RemoveAt(pIndex);
        }
    }
}
