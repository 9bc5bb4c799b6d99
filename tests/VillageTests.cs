/*
 * Seeds a returning player's profile and save into a fresh data folder, with a chosen cutscene
 * index and resource amounts, then starts the player process directly at the "LevelMap" or
 * "Village" scene with input lines. Each test checks the printed "Name (x, y): ..." lines and the
 * save JSON the run left behind.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

/// <summary>
/// The level map and the village, each started directly as the editor plays them, with a returning
/// player's profile and save seeded in the run's data folder.
/// </summary>
public class VillageTests
{
    /// <summary>A player at pLevel with pResources (gold, iron, wood, stone, star essence), by default 50, 30, 40, 30, 7.</summary>
    static PlayerRun Seeded(int pLevel, int pCutsceneIx = 0, params int[] pResources)
    {
        PlayerRun lRun = new PlayerRun();
        // The change runs on the seeded save before it is written, so the player reads these
        // values when it starts.
        Journey.SeedReturningPlayer(lRun, pLevel, pChange: s =>
        {
            s.mCutsceneIx = pCutsceneIx;
            // A call with no resources gets an empty params array, which selects the defaults.
            int[] lResources = pResources.Length > 0 ? pResources : new[] { 50, 30, 40, 30, 7 };
            // Only as many slots as were given are overwritten; with four values, the fifth slot
            // keeps its seeded value.
            for (int i = 0; i < lResources.Length; i++) { s.mResources[i] = lResources[i]; }
        });
        return lRun;
    }

    /// <summary>
    /// Reads the save the run left in its own data folder, after the process has ended.
    /// </summary>
    static JsonElement Save(PlayerRun pRun) { return pRun.Json(Journey.SaveFile); }

    /// <summary>
    /// Turns a JSON int array field of the save into an int[] for sequence asserts.
    /// </summary>
    static int[] Ints(JsonElement pSave, string pField) { return pSave.GetProperty(pField).EnumerateArray().Select(e => e.GetInt32()).ToArray(); }

    [Fact]
    public void MapPicksALevelShowsItsGoalAndLimitAndStartsItTimed()
    {
        PlayerRun lRun = Seeded(3).Run("LevelMap", "wait 2", "click Area0", "wait 1", "click Level1", "wait 1", "show",
            "click StartTimed", "wait 2", "show");
        // The player was seeded at level 3, so 0 here shows that picking "Level 1" on the map
        // wrote index 0 into the save; headings count from 1.
        Assert.Equal(0, Save(lRun).GetProperty("mCurLevel").GetInt32());
        Assert.Contains("LevelHeading (960, 740): text \"Level 1\"", lRun.Output);
        Assert.Contains("WinCondition (960, 600): text \"Clear all tiles\"", lRun.Output);
        Assert.Contains("LoseParamNumber (1110, 440): text \"30\"", lRun.Output);
        Assert.Equal("Game", lRun.LastScene);
        Assert.Contains("TextMovesLeft (260, 1040): text \"TIME LEFT\"", lRun.Output);
    }

    [Fact]
    public void VillageAndMapLinkToEachOtherAndToTheMainMenu()
    {
        PlayerRun lRun = Seeded(3).Run("Village", "wait 2", "click Map", "wait 1.5", "click Village", "wait 1.5", "click MainMenu", "wait 1.5");
        // Keeps every "scene: X" line in print order, not only the last one as LastScene does.
        string[] lScenes = lRun.Output.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7).Trim()).ToArray();
        Assert.Equal(new[] { "Village", "LevelMap", "Village", "MainMenu" }, lScenes);
    }

    [Fact]
    public void RepairSpendsTheResourcesAndIsSavedButTooCostlyARepairIsRefused()
    {
        PlayerRun lRun = Seeded(3).Run("Village", "wait 2", "point TempleButton", "point ForgeButton", "wait 0.5", "show",
            "click RepairButton", "wait 1.5", "point TempleButton", "wait 0.5", "show", "click RepairButton", "wait 1");
        Assert.Contains("BuildingName (560, 531): text \"Repair Forge to level 0?\"", lRun.Output);
        Assert.Contains("IronNeeded (521, 440): text \"5\"", lRun.Output);
        Assert.Contains("RequiredResources (1360, 479): text \"You need more resources.\"", lRun.Output);
        Assert.Contains("RepairButton (1360, 349): image RepairButton; button (not interactable)", lRun.Output);
        JsonElement lSave = Save(lRun);
        // From the defaults 50, 30, 40, 30, 7, the one accepted repair cost 10 gold, 5 iron, 10
        // wood and 5 stone; star essence is unchanged. Take(5) ignores any later slots.
        Assert.Equal(new[] { 40, 25, 30, 25, 7 }, Ints(lSave, "mResources").Take(5));
        // One building went up one repair level; the second, refused repair left the other at 0.
        Assert.Equal(new[] { 1, 0 }, Ints(lSave, "mBuildingsRepairLevel"));
    }

    [Fact]
    public void StoryOfTheLevelPlaysLineByLineOnceThenShowsTheLevelInfo()
    {
        PlayerRun lRun = Seeded(0).Run("Village", "wait 2", "show", "click StoryText", "wait 1", "click StoryText", "wait 0.3",
            "show", "wait 0.7", "show", "click StoryText", "wait 1", "show");
        Assert.Contains("StoryText (1060, 240): text \"Welcome to the village, Tester.\"", lRun.Output);
        // The line after the big-text line fades in its own slot.
        Assert.Matches("StoryText \\(1060, 240\\): text \"[^\"]*\" alpha 0\\.", lRun.Output);
        Assert.Contains("StoryText (1060, 240): text \"Go, the runes await.\"", lRun.Output);
        Assert.Contains("LevelHeading (960, 740): text \"Level 1\"", lRun.Output);
        // The story marks itself played by advancing the cutscene index from 0 to 1.
        Assert.Equal(1, Save(lRun).GetProperty("mCutsceneIx").GetInt32());
        // A second run in the same data folder reads that index, so the story is not shown again;
        // Run replaces Output.
        Assert.DoesNotContain("StoryText", lRun.Run("Village", "wait 2", "show").Output);
    }

    [Fact]
    public void VillageButtonsOpenTheAchievementsAndTheLevelInfoAndStartTheLevel()
    {
        PlayerRun lRun = Seeded(0, 1).Run("Village", "wait 2", "click Achievements", "wait 1", "show", "click AchievementsClose",
            "wait 1", "click Play", "wait 1", "show", "click Start", "wait 2");
        Assert.Contains(": image AchievementLocked_GrandmasterMatcher; button (not interactable)", lRun.Output);
        Assert.Contains("LevelHeading (960, 740): text \"Level 1\"", lRun.Output);
        Assert.Equal("Game", lRun.LastScene);
    }

    [Fact]
    public void CountersEndOnTheSavesCountsAChangeOfOneOrTwoToo()
    {
        // Small values such as 1 and 2 are included because the counters must land exactly on the
        // save's amounts after the 4-second wait.
        string lOut = Seeded(3, 0, 12, 1, 2, 100).Run("Village", "wait 4", "show").Output;
        Assert.Contains("GoldCountText (860, 1030): text \"12\"", lOut);
        Assert.Contains("IronCountText (1010, 1030): text \"1\"", lOut);
        Assert.Contains("WoodCountText (1160, 1030): text \"2\"", lOut);
        Assert.Contains("StoneCountText (1310, 1030): text \"100\"", lOut);
    }
}
