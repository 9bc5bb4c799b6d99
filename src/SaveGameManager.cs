using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the current profile's save data and reads and writes it as JSON in the profile's save
/// file under Application.persistentDataPath. GetSaveData returns the live object: callers change
/// it, hand it back with SetSaveData and write it with Save.
/// </summary>
public class SaveGameManager
{
    static PlayerSaveDataIc mSaveData = null;
    static string mSaveFileName = string.Empty;

    static string GetSaveFilePath(string pFileName)
    {
        return Path.Combine(Application.persistentDataPath, pFileName);
    }

    #region Globally accessable functions
    /// <summary>
    /// Makes pFileName the current save file and loads it; with no such file (or an unreadable
    /// one) no save is loaded afterwards.
    /// </summary>
    public static void LoadSave(string pFileName)
    {
        mSaveFileName = pFileName;
        mSaveData = null;

        string lPath = GetSaveFilePath(pFileName);
        if (!File.Exists(lPath))
        {
            return;
        }

        try
        {
            mSaveData = JsonUtility.FromJson<PlayerSaveDataIc>(File.ReadAllText(lPath));
        }
        catch (Exception e)
        {
            GenLog.LogError("SaveGameManager.LoadSave(): cannot read {0}: {1}", lPath, e.Message);
        }
    }

    public static bool IsSaveLoaded()
    {
        return mSaveData != null;
    }

    /// <summary>
    /// A new save for pProfileName becomes the current one, written to pFileName by Save.
    /// </summary>
    public static void CreateSaveData(string pProfileName, string pFileName)
    {
        mSaveData = new PlayerSaveDataIc(pProfileName);
        mSaveFileName = pFileName;
    }

    public static void Save()
    {
        if (mSaveData == null || string.IsNullOrEmpty(mSaveFileName))
        {
            GenLog.LogWarning("SaveGameManager.Save(): no save data to write");
            return;
        }

        File.WriteAllText(GetSaveFilePath(mSaveFileName), JsonUtility.ToJson(mSaveData, true));
    }

    public static PlayerSaveDataIc GetSaveData()
    {
        return mSaveData;
    }

    public static void SetSaveData(PlayerSaveDataIc pSaveData)
    {
        mSaveData = pSaveData;
    }
    #endregion
}
