/*
 * Start-up and main-menu tests that drive the player from its first build scene and then check the
 * files it leaves in the run's data folder. Most tests seed profiles or saves with the helpers,
 * run the player as a separate process with input lines, and read its printed output or its JSON
 * files. Tests whose results exist only in engine state run the scenes inside this process
 * instead. The whole class shares the "Engine" collection, so xUnit never runs these tests
 * alongside others that touch the static engine.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Start-up and the main menu, each run from the first build scene; and the save, profile and
/// settings rules they rest on.
/// </summary>
[Collection("Engine")]
public class StartMenuTests
{
    /// <summary>
    /// Input line that waits 4.5 seconds after start, which is long enough to pass Splash and Logo.
    /// Input sent after it reaches the main menu.
    /// </summary>
    const string MenuUp = "wait 4.5";

    #region Helpers
    /// <summary>A run whose profiles file holds pNames (the first current, save files PlayerSave0.. in order).</summary>
    static PlayerRun WithProfiles(params string[] pNames)
    {
        // Requires at least one name, because pNames[0] becomes the current profile.
        PlayerRun lRun = new PlayerRun();
        // Setting mNextSaveFileNum to the count makes the next profile added get the next unused
        // file. With ("Ann", "Bob") it is 2, so a later profile gets PlayerSave2.json.
        PlrProfileManager.PlayerProfilesData lData = new PlrProfileManager.PlayerProfilesData { mCurrentProfile = pNames[0], mNextSaveFileNum = pNames.Length };
        for (int i = 0; i < pNames.Length; i++)
        {
            lData.mProfiles.Add(new PlrProfileManager.PlayerProfileData { mPlayerName = pNames[i], mSaveFileName = "PlayerSave" + i + ".json" });
        }
        // Written before any Run, so the player finds the profiles already present when it starts.
        File.WriteAllText(lRun.PathOf("PlayerProfiles.json"), JsonUtility.ToJson(lData));
        return lRun;
    }

    static void WriteSave(PlayerRun pRun, string pFile, Action<PlayerSaveDataIc> pChange)
    {
        // The save is always created for "Ann", whatever file it goes to. pChange edits it before
        // it is serialized.
        PlayerSaveDataIc lSave = new PlayerSaveDataIc("Ann");
        pChange(lSave);
        File.WriteAllText(pRun.PathOf(pFile), JsonUtility.ToJson(lSave));
    }

    /// <summary>The blocks the `show` command printed, in order.</summary>
    static string[] Shows(PlayerRun pRun)
    {
        // Splitting on "scene: " cuts the output into blocks that each begin with a scene name.
        // Only blocks holding an indented line, which `show` prints, are kept. A run with two
        // `show` commands yields two entries, in order.
        return pRun.Output.Split("scene: ").Where(b => b.Contains("\n  ")).ToArray();
    }

    /// <summary>The scenes loaded, in order (a run with no `show`).</summary>
    static string[] Scenes(PlayerRun pRun)
    {
        // Substring(7) drops the "scene: " prefix and leaves only the scene name.
        return pRun.Output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7).Trim()).ToArray();
    }

    /// <summary>The start program's scenes run in this process (for what only the engine's state shows), with the input lines.</summary>
    static void RunInProcess(PlayerRun pData, params string[] pInput)
    {
        // Output goes to TextWriter.Null, so these runs are checked through engine state only.
        Commands lCommands = pData.InProcess();
        foreach (string lLine in pInput) { lCommands.Run(lLine); }
    }
    #endregion

    [Fact]
    public void StartShowsTheLogoLoadsLevelsAndTowerAppliesSettingsAndLanguageFileThenTheMenu()
    {
        PlayerRun lRun = new PlayerRun();
        // Master and sound-effect volumes of -20 and -10, with graphics quality 0, are asserted
        // below as the mixer's MusicVolume and SfxVolume and as quality level 1.
        File.WriteAllText(lRun.PathOf("PlayerGameSettings.json"), "{\"mMasterVolume\":-20,\"mSoundFXVolume\":-10,\"mGraphicsQuality\":0}");
        // Set to "de" before start-up so the assertion below shows that start-up sets the language
        // back to "en" when no PlayerPrefs file exists.
        I2.Loc.LocalizationManager.CurrentLanguageCode = "de";
        RunInProcess(lRun, "wait 1.5");
        Assert.Equal("Logo", SceneManager.GetActiveScene().name);
        Assert.Equal("en", I2.Loc.LocalizationManager.CurrentLanguageCode);
        Assert.NotNull(GameObject.Find("LogoDisplay").GetComponent<SpriteRenderer>().sprite);
        Assert.True(LevelDataMananger.GetLevelSetNumLevels("ToG1") > 0);
        Assert.True(TowerGenerator.IsInitialized());
        AudioMixer lMixer = UnityEngine.Object.FindObjectOfType<AudioManager>().mMixer;
        lMixer.GetFloat("MusicVolume", out float lMusic);
        lMixer.GetFloat("SfxVolume", out float lSfx);
        Assert.Equal((-20f, -10f), (lMusic, lSfx));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        // Continues the same in-process engine for 2 more seconds, 3.5 in all, by which time
        // MainMenu is active.
        new Commands(TextWriter.Null).Run("wait 2");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void FirstStartTakesOnlyANonEmptyNameAsTheCurrentProfile()
    {
        // The first OK is clicked with an empty name. The text entry still appears in the first
        // `show` and is gone only after "Ann" is typed.
        PlayerRun lRun = new PlayerRun().Run(null, MenuUp, "click OKButton2", "wait 1", "show", "type TextEntry Ann", "click OKButton2", "wait 1", "show");
        string[] lShows = Shows(lRun);
        Assert.Contains("TextEntry", lShows[0]);
        Assert.DoesNotContain("TextEntry", lShows[1]);
        Assert.Contains("WelcomeText (960, 740): text \"Welcome, Ann!\"", lShows[1]);
        Assert.Equal("Ann", lRun.Json("PlayerProfiles.json").GetProperty("mCurrentProfile").GetString());
    }

    [Fact]
    public void ProfilesPanelSelectsRemovesAndAddsProfiles()
    {
        PlayerRun lRun = WithProfiles("Ann", "Bob");
        // Gives Bob a save file so the test can check that removing Bob deletes it.
        WriteSave(lRun, "PlayerSave1.json", s => { });
        lRun.Run(null, MenuUp, "click ChangePlayer", "wait 1", "click PlayerRow(Clone)", "click RemovePlayer", "wait 1", "click OKButton", "wait 1", "show",
            "click DialogInfo(Clone)/OKButton", "click AddPlayer", "wait 1", "type TextEntry Cid", "click OKButton1", "wait 1", "show", "click ProfileDone", "wait 1");
        string[] lShows = Shows(lRun);
        Assert.Contains("text \"Player Bob removed.\"", lShows[0]);
        Assert.Contains("PlayerRow(Clone) (960, 710): image RowHighlight; button\n  PlayerName (960, 710): text \"Cid\"", lShows[1]);
        // Removing a profile also deletes that profile's save file.
        Assert.False(File.Exists(lRun.PathOf("PlayerSave1.json")));
        PlrProfileManager.PlayerProfilesData lData = JsonUtility.FromJson<PlrProfileManager.PlayerProfilesData>(File.ReadAllText(lRun.PathOf("PlayerProfiles.json")));
        Assert.Equal("Cid", lData.mCurrentProfile);
        // Cid gets PlayerSave2 rather than Bob's freed PlayerSave1, so save numbers are not reused
        // after a removal.
        Assert.Equal(new[] { "Ann/PlayerSave0.json", "Cid/PlayerSave2.json" }, lData.mProfiles.Select(p => p.mPlayerName + "/" + p.mSaveFileName));
    }

    [Fact]
    public void OptionsSavedAreThereOnTheNextStart()
    {
        // Only "Ann" is seeded, so PlayerSave0.json is written by the run itself.
        PlayerRun lRun = WithProfiles("Ann").Run(null, MenuUp, "click Options", "wait 1", "slide SliderMusic -20", "slide SliderSfx -10", "click ToggleFullscreen",
            "click ToggleDifficultyExpert", "click ToggleEndingTime", "click ToggleGraphicsFast", "click OptionsDone", "wait 1");
        PlrGameSettingsManager.PlayerGameSettingsData lSettings = JsonUtility.FromJson<PlrGameSettingsManager.PlayerGameSettingsData>(File.ReadAllText(lRun.PathOf("PlayerGameSettings.json")));
        Assert.Equal((-20f, -10f, false, 1, 1, 0), (lSettings.mMasterVolume, lSettings.mSoundFXVolume, lSettings.mIsFullScreen, lSettings.mDifficultyLevel, lSettings.mEndingMode, lSettings.mGraphicsQuality));
        // The ending-time toggle is also written into the current profile's save as loss condition
        // 1.
        Assert.Equal(1, lRun.Json("PlayerSave0.json").GetProperty("mCurLossCondition").GetInt32());
        // A second Run on the same object reuses the data folder, which makes it the next start.
        // Output now holds only this run.
        string lShown = Shows(lRun.Run(null, MenuUp, "click Options", "wait 1", "show"))[0];
        foreach (string lLine in new[] { "SliderMusic (960, 790): slider -20", "ToggleFullscreen (960, 650): image Checkbox; toggle off", "ToggleDifficultyExpert (1110, 580): image Checkbox; toggle on",
            "ToggleEndingTime (960, 510): image Checkbox; toggle on", "ToggleGraphicsFast (810, 440): image Checkbox; toggle on" })
        {
            Assert.Contains(lLine, lShown);
        }
    }

    [Fact]
    public void AchievementsShowTheSavesUnlockedOnesAndOneInDetail()
    {
        PlayerRun lRun = WithProfiles("Ann");
        // Trophy indexes 0 and 1 are false and index 2 is true. Below, Achievement1 shows locked
        // and Achievement2 shows unlocked.
        WriteSave(lRun, "PlayerSave0.json", s => s.mPlayerStats.mTrophies.AddRange(new[] { false, false, true }));
        string[] lShows = Shows(lRun.Run(null, MenuUp, "click Achievements", "wait 1", "show", "click Achievement2", "wait 1", "show"));
        Assert.Contains("Achievement1 (660, 740): image AchievementLocked_BlastFinger; button (not interactable)", lShows[0]);
        Assert.Contains("Achievement2 (810, 740): image Achievement_LearningTheRopes; button\n", lShows[0]);
        Assert.Contains("AchImage (960, 600): image Achievement_LearningTheRopes", lShows[1]);
        Assert.Contains("AchTextTitle (960, 420): text \"Learning the ropes\"", lShows[1]);
    }

    [Fact]
    public void FirstPlayRecordsTheChoicesAndGoesToTheStartCutscene()
    {
        // Choosing Expert and Time is expected to give difficulty 1 and loss condition 1, both in
        // the save and in the game settings.
        PlayerRun lRun = WithProfiles("Ann").Run(null, MenuUp, "click Play", "wait 1", "click Expert", "click ConfirmDifficultySelect", "wait 1", "click Time",
            "click ConfirmTimeModeSelect", "wait 2");
        Assert.Equal("Cutscene", lRun.LastScene);
        PlayerSaveDataIc lSave = JsonUtility.FromJson<PlayerSaveDataIc>(File.ReadAllText(lRun.PathOf("PlayerSave0.json")));
        // mShowStartCutScene is already false once the cutscene has been reached.
        Assert.Equal((1, 1, true, false), (lSave.mCurDifficulty, lSave.mCurLossCondition, lSave.mPlayerHasChosenLossCond, lSave.mShowStartCutScene));
        Assert.Equal((1, 1), (lRun.Json("PlayerGameSettings.json").GetProperty("mDifficultyLevel").GetInt32(), lRun.Json("PlayerGameSettings.json").GetProperty("mEndingMode").GetInt32()));
    }

    [Fact]
    public void PlayZenSetsNoWinAndNoLoseCondition()
    {
        // The win and lose conditions live only in the game manager, so this test runs the scenes
        // in this process.
        RunInProcess(WithProfiles("Ann"), MenuUp, "click PlayZen", "wait 1", "click ConfirmDifficultySelect", "wait 1", "click ConfirmTimeModeSelect", "wait 0.5");
        Assert.Equal((GameWinningCondition.NONE, GameLoseCondition.NONE), (GameManagerIc.GetWinCondition(), GameManagerIc.GetLoseCondition()));
    }

    [Fact]
    public void ReturningPlayerGoesToTheTower()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0);
        // Scenes is valid here because the run has no `show`. After Play, the seeded returning
        // player skips the cutscene.
        Assert.Equal(new[] { "Splash", "Logo", "MainMenu", "Tower" }, Scenes(lRun.Run(null, MenuUp, "click Play", "wait 2")));
    }

    [Fact]
    public void MoreGamesOpensTheStoreCreditsComeBackAndExitQuits()
    {
        PlayerRun lRun = WithProfiles("Ann").Run(null, MenuUp, "click MoreGames", "click Credits", "wait 1.5", "key Escape", "wait 1.5", "click Exit", "wait 1");
        // The player prints the URL instead of opening it, so the store request is checked in the
        // output.
        Assert.Contains("OpenURL: ms-windows-store://", lRun.Output);
        Assert.Equal(new[] { "Splash", "Logo", "MainMenu", "Credits", "MainMenu" }, Scenes(lRun));
        // After Exit, the last thing the player prints is "quit".
        Assert.EndsWith("quit\n", lRun.Output);
    }

    [Fact]
    public void SavedLanguageIsUsedAndTheIntroductionCloses()
    {
        PlayerRun lRun = WithProfiles("Ann");
        // A saved language in PlayerPrefs takes the place of the default "en" on start-up.
        File.WriteAllText(lRun.PathOf("PlayerPrefs.json"), "{\"CurrentLanguageCode\":\"de\"}");
        // The help panel is still open after the 4.5-second menu wait. It is closed with
        // HelpContinue after waiting a further 26 seconds.
        string[] lShows = Shows(lRun.Run(null, MenuUp, "show", "wait 26", "click HelpContinue", "wait 1", "show"));
        Assert.Contains("WelcomeText (960, 740): text \"Willkommen, Ann!\"", lShows[0]);
        Assert.Contains("Label (960, 570): text \"Spielen\"", lShows[0]);
        Assert.Contains("VersionText (960, 540): text \"Version 1.0\"", lShows[0]);
        Assert.Contains("HelpMainPanel", lShows[0]);
        Assert.DoesNotContain("HelpMainPanel", lShows[1]);
    }

    [Fact]
    public void EachProfileKeepsItsOwnSaveWhichLoadsAsWritten()
    {
        PlayerRun lRun = new PlayerRun();
        // The managers are called directly in this process, so this variable points their files at
        // the run's folder.
        Environment.SetEnvironmentVariable(Application.PersistentDataVariable, lRun.DataDir);
        PlrProfileManager.AddPlrProfile("Ann");
        PlrProfileManager.AddPlrProfile("Bob");
        // The save number Ann held is not reused, so after Ann is removed, Bob keeps 1 and Cid
        // gets 2.
        PlrProfileManager.RemovePlrProfile("Ann");
        PlrProfileManager.AddPlrProfile("Cid");
        string[] lFiles = { PlrProfileManager.GetPlrProfile("Bob").mSaveFileName, PlrProfileManager.GetPlrProfile("Cid").mSaveFileName };
        Assert.Equal(new[] { "PlayerSave1.json", "PlayerSave2.json" }, lFiles);
        string[] lWritten = new string[2];
        for (int i = 0; i < 2; i++)
        {
            // Each pass creates, edits and saves a different profile's file. The JSON is recorded
            // after Save so it can be compared on reload.
            SaveGameManager.CreateSaveData(i == 0 ? "Bob" : "Cid", lFiles[i]);
            PlayerSaveDataIc lSave = SaveGameManager.GetSaveData();
            lSave.mCurLevel = 3 + i;
            lSave.mResources[GenDefs.RES_STAR_ESSENCE] = 7;
            lSave.mPlayerStats.mTrophies.Add(i == 1);
            lSave.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(100 * i));
            SaveGameManager.Save();
            lWritten[i] = JsonUtility.ToJson(lSave);
        }
        for (int i = 0; i < 2; i++)
        {
            // Reloading each file must give back exactly the JSON that was recorded for it, which
            // shows the two saves stay apart.
            SaveGameManager.LoadSave(lFiles[i]);
            Assert.Equal(lWritten[i], JsonUtility.ToJson(SaveGameManager.GetSaveData()));
        }
        // Loading the removed profile's file name leaves no save loaded.
        SaveGameManager.LoadSave("PlayerSave0.json");
        Assert.False(SaveGameManager.IsSaveLoaded());
    }
}
