using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The level editor (scene "GameEditor", started directly): level settings, painting, levels and difficulties, save and
/// load of Assets/Resources/&lt;name&gt;.json, and the playtest through Logo and the level's scene back to the editor.
/// Cells of a level without a grid yet are "Sqr_(x,y)" (board x 2..16, y 2..11), else "Sqr_0".."Sqr_149" row by row
/// from (2,2); the saved grid is 19 wide, so (x,y) is y*19+x.
/// </summary>
public class EditorTests
{
    static string NewName() { return "EditorTest_" + Guid.NewGuid().ToString("N").Substring(0, 8); }

    static string FileOf(string pName) { return Path.Combine(PlayerRun.RepoRoot, "Assets", "Resources", pName + ".json"); }

    static PlayerRun Run(PlayerRun pRun, params string[] pLines)
    {
        pRun.Run("GameEditor", pLines);
        Assert.DoesNotContain("Exception", pRun.Output);
        Assert.DoesNotContain("command failed", pRun.Output);
        return pRun;
    }

    /// <summary>Runs the editor with the lines, saves under a new name and gives back the saved set (the file is deleted).</summary>
    static JsonElement Saved(params string[] pLines)
    {
        string lName = NewName();
        try
        {
            PlayerRun lRun = Run(new PlayerRun(), pLines.Concat(new[] { "type LevelDataFileName " + lName, "click ButtonSave" }).ToArray());
            Assert.Equal(lName, lRun.Prefs.GetProperty("LevelEditorLastFileName").GetString());
            return JsonDocument.Parse(File.ReadAllText(FileOf(lName))).RootElement;
        }
        finally { File.Delete(FileOf(lName)); }
    }

    static int Int(JsonElement pLevel, string pField) { return pLevel.GetProperty(pField).GetInt32(); }

    static float[] Floats(JsonElement pLevel, string pField) { return pLevel.GetProperty(pField).EnumerateArray().Select(e => e.GetSingle()).ToArray(); }

    static int[] PaintedCells(JsonElement pLevel)
    {
        return pLevel.GetProperty("mSquareData").EnumerateArray().Select((e, i) => Int(e, "mSquareType") != 0 ? i : -1).Where(i => i >= 0).ToArray();
    }

    [Fact]
    public void NewLevelKeepsModeConditionsAndValues()
    {
        // A level made before "new data" is dropped with it.
        JsonElement lSet = Saved("wait 0.2", "click ButtonAddLevel", "click ButtonNew", "wait 1", "click OKButton", "wait 1", "click ButtonAddLevel",
            "choose GameModeDropdown 3", "choose WinningConditionsDropdown 4", "choose LosingConditionsDropdown 1",
            "type LoseValueTextMoves 12", "type LoseValueTextTime 90", "type ModifiersPercentText 5", "type ModifiersMaxCountText 3",
            "choose BorderDropdown 1", "type CampaignName Camp");
        Assert.Equal(1, lSet.GetProperty("mLevels0").GetArrayLength());
        Assert.Equal(1, lSet.GetProperty("mLevels1").GetArrayLength());
        JsonElement lLevel = lSet.GetProperty("mLevels0")[0];
        Assert.Equal("Camp", lSet.GetProperty("mLevelSetName").GetString());
        Assert.Equal((int)GameTypes.SLIDER, Int(lLevel, "mGamePlayMode"));
        Assert.Equal((int)GameWinningCondition.NONE, Int(lLevel, "mWinningCond"));
        Assert.Equal((int)GameLoseCondition.TIMED, Int(lLevel, "mLoseCond"));
        Assert.Equal(new float[] { 12, 90 }, Floats(lLevel, "mLoseVals"));
        Assert.Equal(5f, lLevel.GetProperty("mPercentChanceOfSpawningModifedRunes").GetSingle());
        Assert.Equal(3, Int(lLevel, "mMaxModifiedRunesInPlay"));
        Assert.Equal("Bamboo", lLevel.GetProperty("mBorderImgSet").GetString());
        Assert.Equal(266, lLevel.GetProperty("mSquareData").GetArrayLength());
    }

    [Fact]
    public void PaintedSquaresModifiersAndRuneSpawnsAreSaved()
    {
        JsonElement lLevel = Saved("wait 0.2", "click ButtonAddLevel", "click Square_NORMAL", "drag Sqr_(2,2) Sqr_(3,2)",
            "click SquareModifierD", "drag Sqr_(2,2) Sqr_(4,2)", "click Sqr_(4,2)", "type SquareUnlockCount 3", "type SquareUnlockRuneID 12",
            "click ButtonRunesPalette", "click Rune_11", "type RuneSpawnPercent 40", "type RuneSpawnMax 5", "click Rune_12",
            "click RuneModifier_1").GetProperty("mLevels0")[0];
        Assert.Equal(new[] { 41, 42 }, PaintedCells(lLevel));
        JsonElement lCell = lLevel.GetProperty("mSquareData")[42];
        Assert.Equal((int)SquareType.NORMAL, Int(lCell, "mSquareType"));
        Assert.Equal(SquareProperties.SQUARE_DROP, Int(lCell, "mProperties"));
        Assert.Equal(3, Int(lCell, "mUnlockCount"));
        Assert.Equal(12, Int(lCell, "mUnlockRuneID"));
        Assert.Equal(0, Int(lLevel.GetProperty("mSquareData")[41], "mProperties"));
        // Rune 12 was chosen without values: it is kept with -1 (unset) for both.
        Assert.Equal(new float[] { 11, 12 }, Floats(lLevel, "mAllowedNormalRunes"));
        Assert.Equal(new float[] { 40, -1 }, Floats(lLevel, "mAllowedNormalRunePercentages"));
        Assert.Equal(new float[] { 5, -1 }, Floats(lLevel, "mAllowedNormalMaxCount"));
        Assert.Equal(new float[] { 2 }, Floats(lLevel, "mAllowedRuneModifiers"));
    }

    [Fact]
    public void LevelsDifficultiesCopyPasteClearAndRemove()
    {
        JsonElement lSet = Saved("wait 0.2", "click ButtonAddLevel", "type LoseValueTextMoves 10", "click ButtonAddLevel", "click ButtonAddLevel",
            "click ButtonNextLevel", "type LoseValueTextMoves 20", "click Difficulty1", "type LoseValueTextMoves 25", "click Difficulty0",
            "click Square_NORMAL", "drag Sqr_0 Sqr_1", "click ButtonCopy", "click ButtonLastLevel", "click ButtonPaste",
            "click ButtonFirstLevel", "click ButtonClear", "click ButtonRemoveLevel");
        // Level 0 (10 moves) was removed; level 1 and the level 2 it was pasted onto (edits on screen included) remain.
        JsonElement lLevels0 = lSet.GetProperty("mLevels0"), lLevels1 = lSet.GetProperty("mLevels1");
        Assert.Equal(2, lLevels0.GetArrayLength());
        Assert.Equal(2, lLevels1.GetArrayLength());
        foreach (JsonElement lLevel in lLevels0.EnumerateArray())
        {
            Assert.Equal(20f, Floats(lLevel, "mLoseVals")[0]);
            Assert.Equal(new[] { 41 }, PaintedCells(lLevel));
        }
        Assert.Equal(25f, Floats(lLevels1[0], "mLoseVals")[0]);
    }

    [Fact]
    public void LevelAddedAtDifficulty1LeavesDifficulty0AsItWas()
    {
        JsonElement lSet = Saved("wait 0.2", "click ButtonAddLevel", "type LoseValueTextMoves 10", "click Difficulty1", "type LoseValueTextMoves 25",
            "click ButtonAddLevel", "click ButtonNextLevel");
        Assert.Equal(10f, Floats(lSet.GetProperty("mLevels0")[0], "mLoseVals")[0]);
        Assert.Equal(25f, Floats(lSet.GetProperty("mLevels1")[0], "mLoseVals")[0]);
    }

    [Fact]
    public void RuneSpawnValuesSurviveMovingBetweenLevels()
    {
        JsonElement lLevels = Saved("wait 0.2", "click ButtonAddLevel", "click ButtonAddLevel", "click ButtonRunesPalette",
            "click Rune_11", "type RuneSpawnPercent 40", "click ButtonNextLevel", "click Rune_11", "type RuneSpawnPercent 30",
            "click ButtonPreviousLevel", "click Rune_12").GetProperty("mLevels0");
        Assert.Equal(new float[] { 40, -1 }, Floats(lLevels[0], "mAllowedNormalRunePercentages"));
        Assert.Equal(new float[] { 30 }, Floats(lLevels[1], "mAllowedNormalRunePercentages"));
    }

    [Fact]
    public void SaveUnderTypedNameAndLoadItBack()
    {
        string lOld = NewName(), lNew = NewName();
        try
        {
            PlayerRun lRun = Run(new PlayerRun(), "wait 0.2", "click ButtonAddLevel", "choose GameModeDropdown 2", "choose LosingConditionsDropdown 1",
                "type LoseValueTextTime 75", "choose BorderDropdown 1", "click Square_COVERED", "drag Sqr_(2,2) Sqr_(3,2)",
                "type LevelDataFileName " + lOld, "click ButtonSave", "type LevelDataFileName " + lNew, "type LoseValueTextTime 80", "click ButtonSave");
            Assert.Contains("75", File.ReadAllText(FileOf(lOld)));
            Assert.Contains("80", File.ReadAllText(FileOf(lNew)));
            // A new start offers the last file name; Load shows its first level.
            string lShown = Run(lRun, "wait 0.2", "click ButtonLoad", "wait 0.2", "show").Output;
            Assert.Matches("LevelDataFileName .*input \"" + lNew + "\"", lShown);
            Assert.Matches("CurrentLevel .*text \"Level 0\"", lShown);
            Assert.Matches("GameModeDropdown .*dropdown 2", lShown);
            Assert.Matches("LosingConditionsDropdown .*dropdown 1", lShown);
            Assert.Matches("LoseValueTextTime .*input \"80\"", lShown);
            Assert.Matches("BorderDropdown .*\"Bamboo\"", lShown);
            Assert.Single(lShown.Split('\n'), l => l.Contains("image Square_COVERED") && !l.Contains("button"));
        }
        finally
        {
            File.Delete(FileOf(lOld));
            File.Delete(FileOf(lNew));
        }
    }

    [Fact]
    public void LoadOfMissingFileAndSaveWithoutLevelsSayWhy()
    {
        string lName = NewName();
        string lOut = Run(new PlayerRun(), "wait 0.2", "type LevelDataFileName " + lName, "click ButtonLoad", "wait 1", "show",
            "click OKButton", "wait 1", "click ButtonSave", "wait 1", "show").Output;
        Assert.Contains("InstructionText (", lOut);
        Assert.Contains("Failed to open [" + lName + "]", lOut);
        Assert.Contains("No data to save!", lOut);
        Assert.False(File.Exists(FileOf(lName)));
    }

    [Fact]
    public void LoadOfAFileThatIsNoLevelDataSaysWhyAndKeepsTheLevels()
    {
        string lBad = NewName();
        File.WriteAllText(FileOf(lBad), "not level data");
        try
        {
            JsonElement lSet = Saved("wait 0.2", "click ButtonAddLevel", "type LevelDataFileName " + lBad, "click ButtonLoad", "wait 1",
                "click OKButton", "wait 1", "click ButtonAddLevel");
            Assert.Equal(2, lSet.GetProperty("mLevels0").GetArrayLength());
        }
        finally { File.Delete(FileOf(lBad)); }
    }

    [Fact]
    public void PlayTheEditedLevelAndComeBackToTheEditor()
    {
        string lName = NewName();
        try
        {
            // A match-3 level lost after 3 seconds of play: the game ends it and goes back to the editor.
            PlayerRun lRun = Run(new PlayerRun(), "wait 0.2", "click ButtonAddLevel", "choose WinningConditionsDropdown 4",
                "choose LosingConditionsDropdown 1", "type LoseValueTextTime 3", "click Square_NORMAL", "drag Sqr_(2,2) Sqr_(3,2)",
                "drag Sqr_(2,2) Sqr_(4,2)", "drag Sqr_(2,2) Sqr_(5,2)", "drag Sqr_(2,2) Sqr_(2,3)", "drag Sqr_(2,2) Sqr_(3,3)",
                "click ButtonRunesPalette", "click Rune_11", "click Rune_12", "click Rune_13", "type LevelDataFileName " + lName,
                "click ButtonPlay", "wait 25");
            string[] lScenes = lRun.Output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7).Trim()).Distinct().ToArray();
            Assert.Equal(new[] { "GameEditor", "Logo", "Game" }, lScenes);
            Assert.Equal("GameEditor", lRun.LastScene);
            Assert.True(File.Exists(FileOf(lName)));
            JsonElement lPrefs = lRun.Prefs;
            Assert.False(lPrefs.TryGetProperty("EditorPlayFile", out _));
            Assert.Equal(0, lPrefs.GetProperty("EditorPlayLevel").GetInt32());
            Assert.Equal(0, lPrefs.GetProperty("EditorPlayDifficulty").GetInt32());
            Assert.Equal((int)GameWinningCondition.NONE, lPrefs.GetProperty("EditorWinningCond").GetInt32());
            Assert.Equal((int)GameLoseCondition.TIMED, lPrefs.GetProperty("EditorLosingCond").GetInt32());
            Assert.Equal("EditorPlayTest", lRun.Json("PlayerProfiles.json").GetProperty("mCurrentProfile").GetString());
        }
        finally { File.Delete(FileOf(lName)); }
    }

    [Fact]
    public void WinningRunesAndTargetScoreAreSavedAndFillTheFieldsAgain()
    {
        string lName = NewName();
        try
        {
            // Runes 11, 12 and 13 picked, 12's field left empty (no goal); level 1 asks for a score of 5000.
            PlayerRun lRun = Run(new PlayerRun(), "wait 0.2", "click ButtonAddLevel", "click ButtonAddLevel", "choose WinningConditionsDropdown 1",
                "click ButtonRunesPalette", "click Rune_11", "click Rune_12", "click Rune_13", "type WinningRunesNum0 15", "type WinningRunesNum2 20",
                "click ButtonNextLevel", "choose WinningConditionsDropdown 2", "type WinningRunesNum0 5000", "type LevelDataFileName " + lName, "click ButtonSave");
            JsonElement lLevels = JsonDocument.Parse(File.ReadAllText(FileOf(lName))).RootElement.GetProperty("mLevels0");
            Assert.Equal(new float[] { 11, 13 }, Floats(lLevels[0], "mWinningRunes"));
            Assert.Equal(new float[] { 15, 20 }, Floats(lLevels[0], "mWinningRuneNumber"));
            Assert.Equal(new float[] { 5000 }, Floats(lLevels[1], "mWinningRuneNumber"));
            // Loaded, then the next level: each fills the fields, which show for the score too.
            string lShown = Run(lRun, "wait 0.2", "click ButtonLoad", "wait 0.2", "show", "click ButtonNextLevel", "wait 0.2", "show").Output;
            Assert.Equal(new[] { "15", "", "20", "", "5000", "", "", "" },
                Regex.Matches(lShown, "WinningRunesNum\\d .*input \"(.*)\"").Select(m => m.Groups[1].Value));
        }
        finally { File.Delete(FileOf(lName)); }
    }

    /// <summary>A new level with no way to lose and a 3x3 board of cleared squares at (2..4, 2..4), spawners on its top row.</summary>
    static List<string> SmallBoard(int pCondition)
    {
        List<string> lLines = new List<string> { "wait 0.2", "click ButtonAddLevel", "choose WinningConditionsDropdown " + pCondition,
            "choose LosingConditionsDropdown 2", "click Square_CLEARED" };
        for (int i = 0; i < 9; i++)
        {
            if (i == 6) { lLines.Add("click SquareModifierD"); }
            lLines.Add($"drag Sqr_(9,9) Sqr_({2 + i % 3},{4 - i / 3})");
        }
        return lLines;
    }

    /// <summary>pLines, then the level saved as pName and played, shown, and the small board swept for pRounds swap pairs.</summary>
    static string[] PlayedAndSwept(List<string> pLines, string pName, int pRounds)
    {
        pLines.AddRange(new[] { "type LevelDataFileName " + pName, "click ButtonPlay", "wait 6", "show" });
        for (int i = 0; i < pRounds; i++)
        {
            int x = 2 + i % 3, y = 2 + i / 3 % 3;
            pLines.AddRange(new[] { $"drag Square_{y}_{x} Square_{y}_{Math.Min(x + 1, 4)}", "wait 0.8", $"drag Square_{y}_{x} Square_{Math.Min(y + 1, 4)}_{x}", "wait 0.8" });
        }
        return pLines.ToArray();
    }

    /// <summary>
    /// A 3x3 board of runes 11 and 12 (spawners on top), swept swap by swap; with no way to lose, only the goal's win
    /// ends the game, which goes back to the editor (the sweep's later swaps then find no board). The HUD shows the
    /// goals' runes (pRunes) while the level runs.
    /// </summary>
    [Theory]
    [InlineData(1, "Rune11_0 Rune12_0", "type WinningRunesNum0 3", "type WinningRunesNum1 3")]
    [InlineData(2, "", "type WinningRunesNum0 300")]
    [InlineData(3, "Rune12_0", "type WinningRunesNum1 3")]
    public void EachGoalPlayedFromTheEditorIsWonAndGoesBack(int pCondition, string pRunes, params string[] pGoal)
    {
        string lName = NewName();
        List<string> lLines = SmallBoard(pCondition);
        lLines.AddRange(new[] { "click ButtonRunesPalette", "click Rune_11", "click Rune_12" }.Concat(pGoal));
        try
        {
            PlayerRun lRun = new PlayerRun().Run("GameEditor", PlayedAndSwept(lLines, lName, 6 * 9));
            Assert.DoesNotContain("Exception", lRun.Output);
            Assert.Equal(pRunes, string.Join(" ", Regex.Matches(lRun.Output, "ImgResource\\d .*image (Rune\\d+_0)").Select(m => m.Groups[1].Value)));
            Assert.Equal(new[] { "GameEditor", "Logo", "Game", "Game", "GameEditor" },
                lRun.Output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7).Trim()).Take(5));
        }
        finally { File.Delete(FileOf(lName)); }
    }

    /// <summary>
    /// A rune lock painted beside the small board (square (5,3), shown as Square_3_5), its count 3 and rune 11 typed in:
    /// each matched rune 11 flies to the lock and counts it down, and at 0 or below the lock opens (CLEARED).
    /// </summary>
    [Fact]
    public void RuneLockPaintedInTheEditorCountsDownAsItsRuneIsMatchedAndOpens()
    {
        string lName = NewName();
        List<string> lLines = SmallBoard((int)GameWinningCondition.NONE);
        lLines.AddRange(new[] { "click SquareModifierD", "click Square_LOCK_RUNE_NORMAL", "drag Sqr_(9,9) Sqr_(5,3)", "click Sqr_(5,3)",
            "type SquareUnlockCount 3", "type SquareUnlockRuneID 11", "click ButtonRunesPalette", "click Rune_11", "click Rune_12" });
        try
        {
            PlayerRun lRun = new PlayerRun().Run("GameEditor", PlayedAndSwept(lLines, lName, 3 * 9).Append("show").ToArray());
            Assert.DoesNotContain("Exception", lRun.Output);
            string[] lLock = Regex.Matches(lRun.Output, "  Square_3_5 .*sprite Square(\\w+)\n(?:  (?:RuneImage|Cover) .*\n)*  Counter .*text \"(-?\\d+)\"")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();
            // Fillers already in flight when it opens count on below 0.
            Assert.Equal("LOCK_RUNE_NORMAL 3", lLock[0]);
            Assert.Matches("^CLEARED (0|-\\d+)$", lLock[1]);
        }
        finally { File.Delete(FileOf(lName)); }
    }
}
