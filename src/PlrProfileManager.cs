using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player profiles and the current one, kept in PROFILES_FILE_NAME under
/// Application.persistentDataPath and read from it on first use. Each profile gets its own save
/// file name, never given to another profile. Add, Remove and SetCurrentProfile change the list in
/// memory; SavePlrProfiles writes it.
/// </summary>
public class PlrProfileManager
{
    const string PROFILES_FILE_NAME = "PlayerProfiles.json";

    [Serializable]
    public class PlayerProfileData
    {
        public string mPlayerName;
        public string mSaveFileName;
    }

    [Serializable]
    public class PlayerProfilesData
    {
        public string mCurrentProfile = string.Empty;
        public List<PlayerProfileData> mProfiles = new List<PlayerProfileData>();
        /// <summary>
        /// Number of the next save file; it only grows, so a removed profile's file name is not
        /// reused.
        /// </summary>
        public int mNextSaveFileNum;
    }

    static PlayerProfilesData mData = null;
    static string mDataFilePath = string.Empty;

    /// <summary>
    /// Reads the profiles file the first time, and again when the persistent data folder changes.
    /// </summary>
    static PlayerProfilesData GetData()
    {
        string lPath = Path.Combine(Application.persistentDataPath, PROFILES_FILE_NAME);
        if (mData == null || mDataFilePath != lPath)
        {
            mDataFilePath = lPath;
            mData = null;
            if (File.Exists(lPath))
            {
                try
                {
                    mData = JsonUtility.FromJson<PlayerProfilesData>(File.ReadAllText(lPath));
                }
                catch (Exception e)
                {
                    GenLog.LogError("PlrProfileManager.GetData(): cannot read {0}: {1}", lPath, e.Message);
                }
            }
            if (mData == null)
            {
                mData = new PlayerProfilesData();
            }
        }
        return mData;
    }

    #region Globally accessable functions
    public static string GetCurrentProfile()
    {
        return GetData().mCurrentProfile;
    }

    public static void SetCurrentProfile(string pPlayerName)
    {
        GetData().mCurrentProfile = pPlayerName;
    }

    public static string[] GetPlayers()
    {
        List<PlayerProfileData> lProfiles = GetData().mProfiles;
        string[] lNames = new string[lProfiles.Count];
        for (int i = 0; i < lNames.Length; i++)
        {
            lNames[i] = lProfiles[i].mPlayerName;
        }
        return lNames;
    }

    public static bool ExistsProfile(string pPlayerName)
    {
        return GetPlrProfile(pPlayerName) != null;
    }

    /// <summary>
    /// Null when there is no profile of that name.
    /// </summary>
    public static PlayerProfileData GetPlrProfile(string pPlayerName)
    {
        foreach (PlayerProfileData lProfile in GetData().mProfiles)
        {
            if (lProfile.mPlayerName == pPlayerName)
            {
                return lProfile;
            }
        }
        return null;
    }

    /// <summary>
    /// A name that is already a profile is not added again.
    /// </summary>
    public static void AddPlrProfile(string pPlayerName)
    {
        if (ExistsProfile(pPlayerName))
        {
            return;
        }

        PlayerProfilesData lData = GetData();
        PlayerProfileData lProfile = new PlayerProfileData();
        lProfile.mPlayerName = pPlayerName;
        lProfile.mSaveFileName = "PlayerSave" + lData.mNextSaveFileNum + ".json";
        lData.mNextSaveFileNum++;
        lData.mProfiles.Add(lProfile);
    }

    /// <summary>
    /// Removes the profile and deletes its save file; false when there is no such profile. A removed
    /// current profile leaves no profile current until SetCurrentProfile.
    /// </summary>
    public static bool RemovePlrProfile(string pPlayerName)
    {
        PlayerProfileData lProfile = GetPlrProfile(pPlayerName);
        if (lProfile == null)
        {
            return false;
        }

        PlayerProfilesData lData = GetData();
        lData.mProfiles.Remove(lProfile);
        if (lData.mCurrentProfile == pPlayerName)
        {
            lData.mCurrentProfile = string.Empty;
        }

        string lSavePath = Path.Combine(Application.persistentDataPath, lProfile.mSaveFileName);
        if (File.Exists(lSavePath))
        {
            File.Delete(lSavePath);
        }
        return true;
    }

    public static void SavePlrProfiles()
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, PROFILES_FILE_NAME), JsonUtility.ToJson(GetData(), true));
    }
    #endregion
}
