using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The game settings shared by all profiles, kept in SETTINGS_FILE_NAME under
/// Application.persistentDataPath. GetPlrSettingsData returns the stored live object, read from
/// the file on first use (defaults when there is no file); SavePlrSettings writes it.
/// </summary>
public class PlrGameSettingsManager
{
    const string SETTINGS_FILE_NAME = "PlayerGameSettings.json";

    /// <summary>
    /// Volumes are mixer values in dB (0 = full). mDifficultyLevel 0 casual / 1 expert;
    /// mEndingMode 0 moves / 1 time / 2 endless; mGraphicsQuality 0 fast / 1 high.
    /// </summary>
    [Serializable]
    public class PlayerGameSettingsData
    {
        public float mMasterVolume = 0f;
        public float mSoundFXVolume = 0f;
        public bool mIsFullScreen = true;
        public int mDifficultyLevel = 0;
        public int mEndingMode = 0;
        public int mGraphicsQuality = 1;
    }

    static PlayerGameSettingsData mData = null;
    static string mDataFilePath = string.Empty;

    static string GetFilePath()
    {
        return Path.Combine(Application.persistentDataPath, SETTINGS_FILE_NAME);
    }

    #region Globally accessable functions
    /// <summary>
    /// Reads the settings file the first time, and again when the persistent data folder changes.
    /// </summary>
    public static PlayerGameSettingsData GetPlrSettingsData()
    {
        string lPath = GetFilePath();
        if (mData == null || mDataFilePath != lPath)
        {
            mDataFilePath = lPath;
            mData = null;
            if (File.Exists(lPath))
            {
                try
                {
                    mData = JsonUtility.FromJson<PlayerGameSettingsData>(File.ReadAllText(lPath));
                }
                catch (Exception e)
                {
                    GenLog.LogError("PlrGameSettingsManager.GetPlrSettingsData(): cannot read {0}: {1}", lPath, e.Message);
                }
            }
            if (mData == null)
            {
                mData = new PlayerGameSettingsData();
            }
        }
        return mData;
    }

    public static void SavePlrSettings()
    {
        File.WriteAllText(GetFilePath(), JsonUtility.ToJson(GetPlrSettingsData(), true));
    }

    /// <summary>
    /// pData becomes the stored settings and is written.
    /// </summary>
    public static void SavePlrSettings(PlayerGameSettingsData pData)
    {
        GetPlrSettingsData();
        mData = pData;
        SavePlrSettings();
    }
    #endregion
}
