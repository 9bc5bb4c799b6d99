/*
 * Drives a returning player from the first build scene into the hidden-object level, then sends
 * more input lines and checks what `show` printed and what the save file holds. Play seeds the
 * save at level 1 and joins Journey.ToLevel with the test's own lines into one run. Shows cuts the
 * run's output into per-`show` snapshots, Line picks one object's line out of a snapshot, and
 * LevelStats reads level 1's stats from the save. One test runs the player in-process instead, so
 * that it can ask the camera where things are drawn.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The hidden-object level (ToG1 level 1, scene "HiddenObject01": Lantern, Scroll and Vase to find, Sword not in the
/// round), played from the start by a returning player.
/// </summary>
[Collection("Engine")]
public class HiddenObjectTests
{
    /// <summary>Runs from the first build scene into the level, then the input lines.</summary>
    static PlayerRun Play(params string[] pLines)
    {
        PlayerRun lRun = new PlayerRun();
        // Level 1 here must match the mLevelStats index that LevelStats reads.
        Journey.SeedReturningPlayer(lRun, 1);
        return lRun.Run(null, Journey.Concat(Journey.ToLevel, pLines));
    }

    /// <summary>What each `show` printed in the level, in order.</summary>
    static string[] Shows(PlayerRun pRun)
    {
        // The output is cut at each mention of the level's scene, and the text before the first
        // cut is dropped. Only the pieces holding indented object lines are kept, so a scene line
        // with nothing listed after it adds no snapshot.
        return pRun.Output.Split("scene: " + Scenes.HiddenObjectScene).Skip(1).Where(s => s.Contains("\n  ")).ToArray();
    }

    /// <summary>The shown line of the object named pName ("" when it is not shown): "pName (x, y): what it draws".</summary>
    static string Line(string pShow, string pName)
    {
        // Matching on the name plus " (" keeps "Lantern" from picking up the "LanternFound (...)"
        // line.
        return pShow.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(pName + " (")) ?? "";
    }

    static JsonElement Save(PlayerRun pRun) { return pRun.Json(Journey.SaveFile); }

    static JsonElement LevelStats(PlayerRun pRun) { return Save(pRun).GetProperty("mPlayerStats").GetProperty("mLevelStats")[1]; }

    [Fact]
    public void LevelOpensWithTheRoundsObjectsListedOnly()
    {
        PlayerRun lRun = Play("show");
        string lShow = Shows(lRun).Single();
        // Only the list entries are HOGText lines: there are exactly three, one per object in the
        // round. Sword is still drawn in the scene but never listed.
        string[] lListed = lShow.Split('\n').Where(l => l.Contains("HOGText")).ToArray();
        Assert.Equal(3, lListed.Length);
        foreach (string lName in new[] { "Lantern", "Scroll", "Vase" }) { Assert.Contains(lListed, l => l.Contains(lName + "\"")); }
        Assert.Contains("Sword (", lShow);
    }

    [Fact]
    public void FoundObjectFliesToTheListAndLeavesIt_MissCountsOnlyAsMove_SkipGivesFoundShareOfStars()
    {
        // Finds Lantern, clicks Sword, which is not in the round, then skips, and dismisses the
        // two dialogs that follow.
        PlayerRun lRun = Play("click Lantern", "wait 0.5", "show", "click Sword", "wait 4", "show", "click ButtonSkip", "wait 9", "show",
            "click WinButtonOK", "click WinButtonOK", "wait 3");
        string[] lShows = Shows(lRun);
        // Just after the click, the found object fades to alpha 0 while a LanternFound copy flies;
        // its list entry is still there.
        Assert.EndsWith("sprite HOG_Lantern alpha 0.00", Line(lShows[0], "Lantern"));
        Assert.EndsWith("sprite HOG_Lantern", Line(lShows[0], "LanternFound"));
        Assert.Contains("Lantern\"", lShows[0]);
        Assert.Equal("", Line(lShows[1], "LanternFound"));
        Assert.DoesNotContain("Lantern\"", lShows[1]);
        Assert.Contains("Vase\"", lShows[1]);
        // Clicking Sword leaves it drawn as before.
        Assert.EndsWith("sprite HOG_Sword", Line(lShows[1], "Sword"));
        // With one of three found, the skip scores 10000 and no stars, against 30000 and three
        // stars for all three in the last test.
        Assert.EndsWith("text \"10000\"", Line(lShows[2], "WinScore"));
        Assert.EndsWith("image Star alpha 0", Line(lShows[2], "WinStar1"));
        Assert.Equal("Tower", lRun.LastScene);
        JsonElement lStats = LevelStats(lRun);
        Assert.Equal(10000, lStats.GetProperty("mScore").GetInt32());
        Assert.Equal(3, lStats.GetProperty("mMoves").GetInt32());
        Assert.Equal(0, lStats.GetProperty("mStars").GetInt32());
    }

    /// <summary>Where the found object's flight ends and the list tip's pointer stand on the screen, through the camera.</summary>
    [Fact]
    public void FoundObjectsFlightEndsOnItsEntry_ListTipPointsAtTheList()
    {
        // Runs in-process rather than through Play, so Commands.Find and Camera.main can be read
        // after the lines run.
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 1);
        StringWriter lOut = new StringWriter();
        Commands lCommands = lRun.InProcess(lOut);
        foreach (string lLine in Journey.Concat(Journey.ToLevel, "click Lantern", "wait 2.15", "show")) { lCommands.Run(lLine); }
        Vector2 Ui(string pName) => Commands.Find(pName).transform.position;
        // Ui takes a canvas position as screen pixels; Drawn maps a world position through the
        // main camera to compare with it.
        Vector2 Drawn(string pName) => Camera.main.WorldToScreenPoint(Commands.Find(pName).transform.position);
        Assert.Equal(Ui("HOGText(Clone)#0"), Drawn("LanternFound"));
        // The down arrow stands above the list, pushed off by its own 64-pixel height.
        Assert.Equal(Ui("HOGListPanel") + new Vector2(0f, 64f), Drawn("Indicator"));
        Assert.Contains("Indicator (960, 128): sprite DownArrow", lOut.ToString());
    }

    [Fact]
    public void HintAsksToWaitUntilRefilledThenPointsAtARemainingObject()
    {
        // The first hint comes before it has refilled. After Lantern is found and 31 s pass, the
        // particles must stand on one of the two remaining objects.
        PlayerRun lRun = Play("click ButtonHint", "wait 0.5", "show", "click Lantern", "wait 31", "click ButtonHint", "wait 0.1", "show");
        string[] lShows = Shows(lRun);
        Assert.EndsWith("text \"Please wait for the hint to refill.\"", Line(lShows[0], "InfoText"));
        Assert.Equal("", Line(lShows[0], "HintParticles"));
        Assert.Contains(Line(lShows[1], "HintParticles"), new[] { "HintParticles (760, 590): particles playing", "HintParticles (1160, 690): particles playing" });
    }

    [Fact]
    public void AllFoundWinsWithStarsFromTheStats_SavesTheWin_AndGoesBackToTheTower()
    {
        PlayerRun lRun = Play("click Lantern", "click Scroll", "click Vase", "wait 10", "show",
            "click WinButtonOK", "click WinButtonOK", "wait 3");
        string lDialog = Shows(lRun).Single();
        Assert.EndsWith("text \"30000\"", Line(lDialog, "WinScore"));
        for (int i = 1; i <= 3; i++) { Assert.EndsWith("image Star", Line(lDialog, "WinStar" + i)); }
        Assert.Equal("Tower", lRun.LastScene);
        JsonElement lSave = Save(lRun);
        // Winning moves the current level from 1 to 2, and since no hint was used the no-hint
        // count reaches 1.
        Assert.Equal(2, lSave.GetProperty("mCurLevel").GetInt32());
        Assert.Equal(1, lSave.GetProperty("mPlayerStats").GetProperty("mCountHOGCompletedWithoutHint").GetInt32());
        JsonElement lStats = LevelStats(lRun);
        Assert.Equal(3, lStats.GetProperty("mStars").GetInt32());
        Assert.Equal(30000, lStats.GetProperty("mScore").GetInt32());
        Assert.Equal(3, lStats.GetProperty("mMoves").GetInt32());
    }
}
