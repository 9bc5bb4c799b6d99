/*
 * Loads a list of tower repair records from a JSON text asset under Resources during Awake. The
 * static methods reach the list through the instance stored in Awake, so Awake must have run
 * before any of them is called. TowerRepairData is Serializable so JsonUtility can fill it.
 * TowerRepairInfo wraps the list because JsonUtility needs an object at the top level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class TowerRepairManager : MonoBehaviour
{
    private static TowerRepairManager _mInstance = null;

    [Serializable]
    public class TowerRepairData
    {
        public long[]      mGoldRequired;
        public long[]      mIronRequired;
        public long[]      mWoodRequired;
        public long[]      mStoneRequired;

        public string      mBuildingName;
        public int         mBuildingID;

        public TowerRepairData()
        {
            // Each resource array starts with two entries, which the JSON data replaces.
            mGoldRequired = new long[2];
            mIronRequired = new long[2];
            mWoodRequired = new long[2];
            mStoneRequired = new long[2];

            mBuildingName = string.Empty;
            mBuildingID = 0;
        }
    };

    public GameObject[] mVillageBuildings;

    // Holds runtime information read from file
    public class TowerRepairInfo
    {
        public List<TowerRepairData> mTowerRepairInfo = new List<TowerRepairData>();
    }

    private TowerRepairInfo mInfo = new TowerRepairInfo();

    // Tower repair data resource file
    public string PlayerAchievementsFileName = "TowerRepairInfo";

    void Awake()
    {
        _mInstance = this;

        LoadTowerRepairDataI(PlayerAchievementsFileName);
    }

    private void LoadTowerRepairDataI(string pFilePath)
    {
        try
        {
            TextAsset textAsset = Resources.Load(pFilePath) as TextAsset;

            // A missing asset leaves textAsset null, and the resulting exception is caught below.
            mInfo = JsonUtility.FromJson<TowerRepairInfo>(textAsset.text);
        }
        catch (Exception pEx)
        {
            GenLog.LogError("{0}.LoadTowerRepairDataI(): {1}: Stacktrace:\n{2}", GetType().FullName, pEx.Message, pEx.StackTrace);

            // After any failure mInfo is null, and GetTowerRepairDataI reads through it without a
            // check.
            mInfo = null;
        }
    }

    private List<TowerRepairData> GetTowerRepairDataI()
    {
        return mInfo.mTowerRepairInfo;
    }

    static public List<TowerRepairData> GetTowerRepairData()
    {
        return _mInstance.GetTowerRepairDataI();
    }

    static public void LoadTowerRepairData(string pFilePath)
    {
        _mInstance.LoadTowerRepairDataI(pFilePath);
    }
}
