/*
 * Each test seeds a returning player's profile, save and settings with Journey, plays the mini
 * game at that level through fixed input lines, then checks the objects that the `show` commands
 * printed and the save file written back. Most tests feed all their lines to PlayerRun.Run in one
 * go and only look at the output afterwards, so a line's effect is judged only through a later
 * `show`. The memory test runs the commands in this process instead, so it can read card fields
 * and click single cards. Every test builds its own PlayerRun, so no saved data carries over from
 * one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

/// <summary>
/// The mini games (scene "MiniGames") played from the start: jigsaw, memory and slider, their loss by moves or time,
/// the first-play help, the saved stats and the HUD buttons. ToG1 levels 2, 3, 4 are jigsaw, memory and slider
/// (60 moves or 300 seconds).
/// </summary>
[Collection("Engine")]
public class MiniGameTests
{
    /// <summary>
    /// Besides picking the level, these index mLevelStats, and plus one they give the mCurLevel a
    /// win must leave.
    /// </summary>
    const int Jigsaw = 2, Memory = 3, Slider = 4;
    readonly ITestOutputHelper mLog;

    public MiniGameTests(ITestOutputHelper pLog) { mLog = pLog; }

    /// <summary>From the win dialog's arrival to the tower: the OK button shows the door, the next click closes.</summary>
    static readonly string[] LeaveWin = { "wait 8", "click WinButtonOK", "wait 1", "click WinButtonOK", "wait 4" };

    /// <summary>A returning player at pLevel (ending mode pLoss), from the start into the level, then pMore.</summary>
    PlayerRun Play(int pLevel, int pLoss, Action<PlayerSaveDataIc> pChange, params string[] pMore)
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, pLevel, 0, pLoss, pChange);
        // The extra "wait 4" lets the level finish loading before pMore runs; pChange edits the
        // save before it is written.
        lRun.Run(null, Journey.Concat(Journey.Concat(Journey.ToLevel, "wait 4"), pMore));
        mLog.WriteLine(lRun.Output);
        return lRun;
    }

    /// <summary>
    /// Marks all three first-play helps as seen, so no help panel covers the board (the slider test
    /// checks that HelpBg is absent).
    /// </summary>
    static void HelpSeen(PlayerSaveDataIc pSave) { pSave.mJigsawHelpCheck = pSave.mMemoryHelpCheck = pSave.mSliderHelpCheck = true; }

    static JsonElement Save(PlayerRun pRun) { return pRun.Json(Journey.SaveFile); }

    /// <summary>
    /// Indexes mLevelStats by level number, so the save must hold at least pLevel + 1 entries.
    /// </summary>
    static JsonElement LevelStats(PlayerRun pRun, int pLevel) { return Save(pRun).GetProperty("mPlayerStats").GetProperty("mLevelStats")[pLevel]; }

    /// <summary>The outputs of the `show` commands, in order.</summary>
    static string[] Shows(PlayerRun pRun)
    {
        // Splits the output at each "scene: " header and keeps the pieces that list objects (lines
        // indented by two spaces) and hold no stack-trace line; index 0 is then the first `show`.
        return pRun.Output.Split("scene: ").Where(b => b.Contains("\n  ") && !b.Contains("\n   at")).ToArray();
    }

    /// <summary>The line that a show prints for the named object, or null.</summary>
    static string Line(string pShow, string pName) { return pShow.Split('\n').FirstOrDefault(l => l.StartsWith("  " + pName + " (")); }

    /// <summary>Each piece (last first, so that no other free piece lies on top) dragged to its place in the picture.</summary>
    static string[] AssembleJigsaw()
    {
        // Piece i goes to x = -150 + 100 * (i % 4), y = 120 - 100 * (i / 4), a 4 x 4 grid 100
        // apart: Piece0 lands at (-150, 120) and Piece15 at (150, -180).
        return Enumerable.Range(0, 16).Reverse().Select(i => "drag Piece" + i + " " + (-150 + 100 * (i % 4)) + "," + (120 - 100 * (i / 4))).ToArray();
    }

    [Fact]
    public void JigsawPiecesDraggedToTheirPlacesStayAndTheAssembledPictureWins()
    {
        // Three seeded stats entries make index 2 exist with 1000 seconds best and total, so the
        // win must lower the best and add to the total. Piece15 is first dragged away to (300,
        // -300), a move that places nothing.
        PlayerRun lRun = Play(Jigsaw, 1, s => s.mPlayerStats.mLevelStats.AddRange(Enumerable.Range(0, 3).Select(i => new PlayerStatsPerLevel(0) { mBestPlayTime = 1000f, mTotalPlayTime = 1000f })),
            Journey.Concat(Journey.Concat(new[] { "wait 30", "show", "click ButtonCloseHelp", "wait 0.5", "drag Piece15 300,-300" }, AssembleJigsaw()), "show", "wait 3", "show").Concat(LeaveWin).ToArray());
        string[] lShows = Shows(lRun);
        Assert.NotNull(Line(lShows[0], "JigsawGameHelp"));
        Assert.StartsWith("04: 5", Line(lShows[0], "TextMovesLeftNo").Split('"')[1]);
        Assert.Contains("(-150, 120)", Line(lShows[1], "Piece0"));
        // Piece15's stray drag did not hold it: after the later drag it sits at its place.
        Assert.Contains("(150, -180)", Line(lShows[1], "Piece15"));
        // The score counts up to 10000 a piece placed and 10000 for the picture.
        Assert.Contains("text \"170000\"", Line(lShows[2], "TextScoreNo"));
        Assert.Equal("Tower", lRun.LastScene);
        JsonElement lSave = Save(lRun), lStats = LevelStats(lRun, Jigsaw);
        Assert.Equal(Jigsaw + 1, lSave.GetProperty("mCurLevel").GetInt32());
        Assert.Equal(1, lSave.GetProperty("mJigsawPuzzleIx").GetInt32());
        Assert.True(lSave.GetProperty("mJigsawHelpCheck").GetBoolean());
        // 17 moves = the one stray drag + 16 placements.
        Assert.Equal(17, lStats.GetProperty("mMoves").GetInt32());
        Assert.Equal(3, lStats.GetProperty("mStars").GetInt32());
        Assert.InRange(lStats.GetProperty("mBestPlayTime").GetSingle(), 1f, 60f);
        Assert.InRange(lStats.GetProperty("mTotalPlayTime").GetSingle(), 1001f, 1060f);
    }

    [Fact]
    public void SliderBlocksStopAtOthersEachMoveCountsAndTheMainBlockAtTheExitWins()
    {
        PlayerRun lRun = Play(Slider, 0, HelpSeen, new[]
        {
            "show", "drag SliderMain(Clone) 300,-25", "wait 0.2", "show", "drag Slider2V(Clone) -60,155", "wait 0.2",
            "drag SliderMain(Clone) 600,-25", "wait 0.5", "show",
        }.Concat(LeaveWin).ToArray());
        string[] lShows = Shows(lRun);
        Assert.Null(Line(lShows[0], "HelpBg"));
        // The main block, dragged toward x 300, stops at -236.5 because another block stands in
        // its way.
        Assert.Contains("(-236.5, -25)", Line(lShows[1], "SliderMain(Clone)"));
        Assert.Contains("(353.5, -25)", Line(lShows[2], "SliderMain(Clone)"));
        // Three drags so far: 60 - 3 = 57 moves left.
        Assert.Contains("\"57\"", Line(lShows[2], "TextMovesLeftNo"));
        Assert.Equal("Tower", lRun.LastScene);
        Assert.Equal(Slider + 1, Save(lRun).GetProperty("mCurLevel").GetInt32());
        Assert.Equal(1, Save(lRun).GetProperty("mSliderPuzzleIx").GetInt32());
        Assert.Equal(3, LevelStats(lRun, Slider).GetProperty("mMoves").GetInt32());
    }

    [Theory]
    [InlineData(0, "Out of moves")]
    [InlineData(1, "Out of time")]
    public void OutOfMovesOrTimeTheSliderIsLostAndTheLossSaved(int pLoss, string pText)
    {
        // Ending mode 0 drags Slider2V back and forth 60 times, using up all 60 moves with the
        // main block never moved; ending mode 1 simply waits out the 300 seconds.
        IEnumerable<string> lPlay = pLoss == 0
            ? Enumerable.Range(0, 60).Select(i => i % 2 == 0 ? "drag Slider2V(Clone) -60,155" : "drag Slider2V(Clone) -60,-85")
            : new[] { "wait 300" };
        PlayerRun lRun = Play(Slider, pLoss, HelpSeen, lPlay.Concat(new[] { "wait 6", "show", "wait 8" }).ToArray());
        Assert.Contains(pText, Line(Shows(lRun)[0], "LoseTitle"));
        Assert.Equal("Tower", lRun.LastScene);
        // A loss leaves mCurLevel on the slider.
        Assert.Equal(Slider, Save(lRun).GetProperty("mCurLevel").GetInt32());
        Assert.Equal(1, LevelStats(lRun, Slider).GetProperty("mLosses").GetInt32());
    }

    [Fact]
    public void HudMenuHoldsTheClockOptionsShowStopLeavesSkipWins()
    {
        // With the menu open the clock must stand still for 20 seconds. Stop then returns to the
        // tower, and Play there goes back into the jigsaw, where Skip ends it.
        PlayerRun lRun = Play(Jigsaw, 1, HelpSeen,
            "click ButtonMenu", "wait 1", "show", "wait 20", "show", "click ButtonOptions", "wait 1", "show", "click OptionsDone",
            "wait 1", "click ButtonResume", "wait 1", "show", "click ButtonMenu", "wait 1", "click ButtonStopPlaying", "wait 4", "show",
            "click ButtonPlay", "wait 6", "click ButtonSkip", "wait 6");
        string[] lShows = Shows(lRun);
        Assert.NotNull(Line(lShows[0], "MainDialog"));
        // With ending mode 1 this text is the clock, so equal lines mean the menu paused it.
        Assert.Equal(Line(lShows[0], "TextMovesLeftNo"), Line(lShows[1], "TextMovesLeftNo"));
        Assert.NotNull(Line(lShows[2], "ToggleEndingTime"));
        Assert.Null(Line(lShows[3], "MainDialog"));
        Assert.NotNull(Line(lShows[4], "ButtonPlay"));
        // After Skip, mCurLevel has moved past the jigsaw.
        Assert.Equal(Jigsaw + 1, Save(lRun).GetProperty("mCurLevel").GetInt32());
    }

    [Fact]
    public void OptionsDoneInAMiniGameReplayedFromTheTowerKeepsTheRoundGoing()
    {
        PlayerRun lRun = new PlayerRun();
        // With mCurLevel 5 and three levels counted as completed, the replay list offers
        // LevelButton2, the jigsaw, played here on the clock (ending mode 1).
        Journey.SeedReturningPlayer(lRun, 5, 0, 1, s => { HelpSeen(s); PlayerStatsToSave l = s.mPlayerStats; l.mCountLevelsCompleted = 3; s.mPlayerStats = l; });
        lRun.Run(null, Journey.Concat(Journey.ToTower, "click ButtonReplay", "wait 0.5", "click LevelButton2", "wait 6", "click ButtonMenu", "wait 1",
            "click ButtonOptions", "wait 1", "click OptionsDone", "wait 1", "click ButtonResume", "wait 3", "show"));
        mLog.WriteLine(lRun.Output);
        string lShow = Shows(lRun).Last();
        Assert.Null(Line(lShow, "MainDialog"));
        Assert.Contains("\"04: 5", Line(lShow, "TextMovesLeftNo"));
        Assert.DoesNotContain("command failed", lRun.Output);
    }

    [Fact]
    public void AnEditorTestRunOfAMiniGameGoesBackToTheEditor()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0, 0, 0, HelpSeen);
        // These prefs make the start go straight into the slider, with no menu or tower lines
        // needed. After the win, the player must return to the editor scene and drop the
        // EditorPlayFile key.
        File.WriteAllText(lRun.PathOf("PlayerPrefs.json"), "{\"EditorPlayFile\":\"ToG1\",\"EditorPlayLevel\":" + Slider + "}");
        lRun.Run(null, new[] { "wait 8", "click ButtonSkip" }.Concat(LeaveWin).ToArray());
        mLog.WriteLine(lRun.Output);
        Assert.Equal("GameEditor", lRun.LastScene);
        Assert.False(lRun.Prefs.TryGetProperty("EditorPlayFile", out _));
    }

    /// <summary>The start program in this process, so that the test can click single cards (clones of one prefab share a name).</summary>
    [Fact]
    public void MemoryPairsStayOpenOthersTurnBackAllPairsWin()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, Memory, 0, 0, HelpSeen);
        StringWriter lOut = new StringWriter();
        // The commands run against this process's engine, so card objects can be read and clicked
        // directly.
        Commands lCommands = lRun.InProcess(lOut);
        foreach (string l in Journey.Concat(Journey.ToLevel, "wait 4")) { lCommands.Run(l); }
        // Puts the mouse on the card's screen point with its collider, holds the button for one
        // engine step, releases it, then lets the card turn for 0.3 seconds.
        void Click(FlipCards pCard)
        {
            Input.SetMouse(Camera.main.WorldToScreenPoint(pCard.transform.position), pCard.mCollider);
            Input.SetMouseButton(0, true);
            Engine.Step();
            Input.SetMouseButton(0, false);
            lCommands.Run("wait 0.3");
        }
        List<FlipCards> lCards = Engine.AllObjects().Select(g => g.GetComponent<FlipCards>()).Where(c => c != null).ToList();
        // 24 cards make 12 pairs.
        Assert.Equal(24, lCards.Count);
        // lB has a different index from lA, so this first pair cannot match.
        FlipCards lA = lCards[0], lB = lCards.First(c => c.mCardIndex != lA.mCardIndex);
        Click(lA);
        Click(lB);
        lCommands.Run("wait 1");
        // After a second, both cards of the mismatched pair have turned back.
        Assert.False(lA.mIsFlipped || lB.mIsFlipped);
        // Each group is taken to hold exactly two cards, so First and Last are a pair.
        foreach (IGrouping<int, FlipCards> lPair in lCards.GroupBy(c => c.mCardIndex))
        {
            Click(lPair.First());
            Click(lPair.Last());
            Assert.True(lPair.First().mIsFlipped && lPair.Last().mIsFlipped);
        }
        foreach (string l in new[] { "wait 2" }.Concat(LeaveWin)) { lCommands.Run(l); }
        Assert.Equal("Tower", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(Memory + 1, Save(lRun).GetProperty("mCurLevel").GetInt32());
        // 13 moves = the mismatched pair + 12 matched pairs, that is 26 clicks at two clicks a
        // move.
        Assert.Equal(13, LevelStats(lRun, Memory).GetProperty("mMoves").GetInt32());
    }
}
