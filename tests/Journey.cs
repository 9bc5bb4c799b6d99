using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The way from the first build scene into a level, for tests that begin at a later point of the game: a returning
/// player's profile, save and settings seeded in the run's data folder (the files PlrProfileManager, SaveGameManager
/// and PlrGameSettingsManager read), and the input lines that take the player from the start to the level running.
/// </summary>
public static class Journey
{
    public const string PlayerName = "Tester";
    public const string SaveFile = "PlayerSave0.json";

    /// <summary>
    /// Writes a profile (current) and its save: difficulty and ending mode chosen (pDifficulty 0 casual / 1 expert,
    /// pLossCondition 0 moves / 1 time / 2 endless, as the menu's choice writes them), the start cutscene seen, the
    /// current level pLevel; pChange may alter the save before it is written. Gives back the save written.
    /// </summary>
    public static PlayerSaveDataIc SeedReturningPlayer(PlayerRun pRun, int pLevel, int pDifficulty = 0, int pLossCondition = 0,
        Action<PlayerSaveDataIc> pChange = null)
    {
        PlrProfileManager.PlayerProfilesData lProfiles = new PlrProfileManager.PlayerProfilesData { mCurrentProfile = PlayerName, mNextSaveFileNum = 1 };
        lProfiles.mProfiles.Add(new PlrProfileManager.PlayerProfileData { mPlayerName = PlayerName, mSaveFileName = SaveFile });
        File.WriteAllText(pRun.PathOf("PlayerProfiles.json"), JsonUtility.ToJson(lProfiles, true));

        PlayerSaveDataIc lSave = new PlayerSaveDataIc(PlayerName)
        {
            mCurLevel = pLevel,
            mCurDifficulty = pDifficulty,
            mCurLossCondition = pLossCondition,
            mPlayerHasChosenLossCond = true,
            mShowStartCutScene = false,
        };
        pChange?.Invoke(lSave);
        File.WriteAllText(pRun.PathOf(SaveFile), JsonUtility.ToJson(lSave, true));

        PlrGameSettingsManager.PlayerGameSettingsData lSettings = new PlrGameSettingsManager.PlayerGameSettingsData
        {
            mDifficultyLevel = pDifficulty,
            mEndingMode = pLossCondition,
        };
        File.WriteAllText(pRun.PathOf("PlayerGameSettings.json"), JsonUtility.ToJson(lSettings, true));
        return lSave;
    }

    /// <summary>Input lines from the first build scene to the main menu showing its buttons.</summary>
    public static readonly string[] ToMenu = { "wait 4" };

    /// <summary>Input lines from the first build scene to the tower (a returning player's Play), its buttons up.</summary>
    public static readonly string[] ToTower = Concat(ToMenu, "click Play", "wait 3.5");

    /// <summary>Input lines from the first build scene to the save's current level running (the tower's Play).</summary>
    public static readonly string[] ToLevel = Concat(ToTower, "click ButtonPlay", "wait 2");

    /// <summary>pFirst's lines followed by pMore.</summary>
    public static string[] Concat(string[] pFirst, params string[] pMore)
    {
        List<string> lLines = new List<string>(pFirst);
        lLines.AddRange(pMore);
        return lLines.ToArray();
    }
}
