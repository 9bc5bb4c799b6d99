using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The match-3 levels (scene "Game") played from the start: a returning player at level 0 (three COVERED squares,
/// 30 moves), level 5 (3 moves, 40 seconds), level 6 (three colours, the big-match runes 2, 3, 4, the life, death and
/// multiplier runes 7, 8, 10) or level 7 (a bottom row of tiles) goes through the menu and the tower into the level;
/// levels 6 and 7 have squares that take three flips, so that no test wins them by chance. The runes are
/// random, so the tests read the board from `show` between input lines and pick their swaps from it.
/// </summary>
public class Match3Tests
{
    /// <summary>The player fed line by line; Send gives back what the lines printed.</summary>
    sealed class Session : IDisposable
    {
        readonly Process mProc;
        public readonly PlayerRun Run;
        public string Output = "";

        public Session(int pLevel, int pLossCondition = 0, Action<PlayerSaveDataIc> pChange = null)
        {
            Run = new PlayerRun();
            Journey.SeedReturningPlayer(Run, pLevel, 0, pLossCondition, pChange);
            ProcessStartInfo lInfo = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = PlayerRun.RepoRoot, RedirectStandardInput = true, RedirectStandardOutput = true,
                RedirectStandardError = true, UseShellExecute = false,
            };
            lInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            lInfo.Environment["UNITY_PERSISTENT_DATA_PATH"] = Run.DataDir;
            mProc = Process.Start(lInfo);
            mProc.StandardError.ReadToEndAsync();
            Send(Journey.ToLevel);
            Send("wait 3");
        }

        public string Send(params string[] pLines)
        {
            foreach (string l in pLines) { mProc.StandardInput.WriteLine(l); }
            mProc.StandardInput.WriteLine("end-of-lines");
            List<string> lOut = new List<string>();
            string lLine;
            while ((lLine = mProc.StandardOutput.ReadLine()) != null && lLine != "unknown command: end-of-lines") { lOut.Add(lLine); }
            string lText = string.Join("\n", lOut);
            Output += lText + "\n";
            return lText;
        }

        /// <summary>The text an object shows (first match), or null.</summary>
        public string Text(string pShow, string pName)
        {
            Match m = Regex.Match(pShow, "^  " + pName + @" \([^)]*\): text ""([^""]*)""", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Waits until every playable square holds a rune, no match stands and nothing changes for half a second (a
        /// minute at most: level 6's three colours can cascade for over 20 seconds after a shuffle); gives back runes and
        /// square types by (y, x).
        /// </summary>
        public (Dictionary<(int, int), int> Runes, Dictionary<(int, int), string> Types) Board()
        {
            Dictionary<(int, int), int> lWas = null;
            for (int i = 0; ; i++)
            {
                string lShow = Send("show");
                Dictionary<string, (int, int, string)> lSquares = new Dictionary<string, (int, int, string)>();
                foreach (Match m in Regex.Matches(lShow, @"^  Square_(\d+)_(\d+) (\([^)]*\)): sprite Square(\w+)$", RegexOptions.Multiline))
                {
                    lSquares[m.Groups[3].Value] = (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), m.Groups[4].Value);
                }
                Dictionary<(int, int), int> lRunes = new Dictionary<(int, int), int>();
                foreach (Match m in Regex.Matches(lShow, @"^  RuneBase (\([^)]*\)): sprite Rune(\d+)_0$", RegexOptions.Multiline))
                {
                    if (lSquares.TryGetValue(m.Groups[1].Value, out var s)) { lRunes[(s.Item1, s.Item2)] = int.Parse(m.Groups[2].Value); }
                }
                var lTypes = lSquares.Values.ToDictionary(s => (s.Item1, s.Item2), s => s.Item3);
                if ((lRunes.Count == lTypes.Values.Count(Holds) && Matched(lRunes).Count == 0 && lWas != null && lWas.SequenceEqual(lRunes)) || i == 120) { return (lRunes, lTypes); }
                lWas = lRunes;
                Send("wait 0.5");
            }
        }

        public string Swap((int, int) pA, (int, int) pB, float pWait = 1.5f)
        {
            return Send($"drag Square_{pA.Item1}_{pA.Item2} Square_{pB.Item1}_{pB.Item2}", "wait " + pWait, "show");
        }

        /// <summary>Runs the game a second at a time until `show` prints a line matching the pattern; gives back that `show`.</summary>
        public string WaitFor(string pPattern, int pSeconds = 60)
        {
            string lShow = "";
            for (int i = 0; i < pSeconds && !Regex.IsMatch(lShow, pPattern, RegexOptions.Multiline); i++) { lShow = Send("wait 1", "show"); }
            return lShow;
        }

        public JsonElement Save { get { return Run.Json(Journey.SaveFile); } }

        public void Dispose()
        {
            mProc.StandardInput.Close();
            Output += mProc.StandardOutput.ReadToEnd();
            mProc.WaitForExit(60000);
            File.WriteAllText(Run.PathOf("output.txt"), Output);
        }
    }

    /// <summary>Whether a square of this type holds a rune (level 7's bottom row has tiles that do not).</summary>
    static bool Holds(string pType)
    {
        return pType == "CLEARED" || pType == "INVISIBLE" || pType.StartsWith("COVERED");
    }

    /// <summary>The runes in lines of three or more.</summary>
    static HashSet<(int, int)> Matched(Dictionary<(int, int), int> pRunes)
    {
        HashSet<(int, int)> lCells = new HashSet<(int, int)>();
        foreach (var (lAt, lId) in pRunes)
        {
            foreach (var (dy, dx) in new[] { (0, 1), (1, 0) })
            {
                List<(int, int)> lLine = new List<(int, int)> { lAt };
                while (pRunes.TryGetValue((lLine[^1].Item1 + dy, lLine[^1].Item2 + dx), out int n) && n == lId) { lLine.Add((lLine[^1].Item1 + dy, lLine[^1].Item2 + dx)); }
                if (lLine.Count >= 3) { lCells.UnionWith(lLine); }
            }
        }
        return lCells;
    }

    /// <summary>All swaps of neighbours with the runes they would match (none: an empty set).</summary>
    static IEnumerable<((int, int) A, (int, int) B, HashSet<(int, int)> Cells)> Swaps(Dictionary<(int, int), int> pRunes)
    {
        foreach (var lA in pRunes.Keys.OrderBy(k => k))
        {
            foreach (var lB in new[] { (lA.Item1, lA.Item2 + 1), (lA.Item1 + 1, lA.Item2) })
            {
                if (!pRunes.ContainsKey(lB)) { continue; }
                var lAfter = new Dictionary<(int, int), int>(pRunes) { [lA] = pRunes[lB], [lB] = pRunes[lA] };
                yield return (lA, lB, Matched(lAfter));
            }
        }
    }

    static readonly string[] Exceptions = { "Exception:", "command failed" };

    static void NoErrors(Session pS)
    {
        Assert.DoesNotContain(pS.Output.Split('\n'), l => Exceptions.Any(l.StartsWith));
    }

    /// <summary>
    /// The tip titled pTitle stands 96 px plus its half width (400) to the pSide (1 right, -1 left) of the object pTarget, its
    /// title 60 px above that object's middle; both are on the 1920 x 1080 screen. The camera shows world point (x, y) at
    /// pixel (x, y), as the canvas does, so `show` gives both in screen pixels. Gives back the title's x.
    /// </summary>
    static float TipBeside(string pShow, string pTitle, string pTarget, int pSide)
    {
        Match lTip = Regex.Match(pShow, @"^  Title \((\S+), (\S+)\): text """ + pTitle + @"""$", RegexOptions.Multiline);
        Match lAt = Regex.Match(pShow, "^  " + pTarget + @" \((\S+), (\S+)\):", RegexOptions.Multiline);
        float lX = float.Parse(lTip.Groups[1].Value), lY = float.Parse(lTip.Groups[2].Value);
        float lAtX = float.Parse(lAt.Groups[1].Value), lAtY = float.Parse(lAt.Groups[2].Value);
        Assert.Equal(lAtX + pSide * 496f, lX, 1f);
        Assert.Equal(lAtY + 60f, lY, 1f);
        Assert.All(new[] { lAtX, lX }, x => Assert.InRange(x, 0f, 1920f));
        Assert.All(new[] { lAtY, lY }, y => Assert.InRange(y, 0f, 1080f));
        return lX;
    }

    [Fact]
    public void BoardFillsAndASwapOnClearedSquaresMatchesScoresAndRefills()
    {
        using Session s = new Session(0);
        var (lRunes, lTypes) = s.Board();
        Assert.Equal(lTypes.Count(t => t.Value != "BLOCKED"), lRunes.Count);
        Assert.Equal(150, lRunes.Count);

        var lNoMatch = Swaps(lRunes).First(w => w.Cells.Count == 0 && lRunes[w.A] != lRunes[w.B]);
        string lShow = s.Swap(lNoMatch.A, lNoMatch.B);
        var (lAfterUndo, _) = s.Board();
        Assert.Equal((lRunes[lNoMatch.A], lRunes[lNoMatch.B]), (lAfterUndo[lNoMatch.A], lAfterUndo[lNoMatch.B]));
        Assert.Equal("30", s.Text(lShow, "TextMovesLeftNo"));

        // Cleared squares hold runes that swap as well as covered ones do.
        var lMatch = Swaps(lAfterUndo).First(w => w.Cells.Count > 0 && lTypes[w.A] == "CLEARED" && lTypes[w.B] == "CLEARED");
        lShow = s.Swap(lMatch.A, lMatch.B);
        Assert.True(int.Parse(s.Text(lShow, "TextMovesLeftNo")) < 30);
        Assert.True(int.Parse(s.Text(lShow, "TextScoreNo")) > 0);
        var (lRefilled, _) = s.Board();
        Assert.Equal(150, lRefilled.Count);
        Assert.Empty(Matched(lRefilled));
        // The score label ends on the score, which is made of hundreds (100 a rune, times the multiplier).
        Assert.Equal(0, int.Parse(s.Text(s.Send("wait 1", "show"), "TextScoreNo")) % 100);
        NoErrors(s);
    }

    [Fact]
    public void FullTridentFlipsTheSquareClickedAndStrikesLifeRunesAndFullShuffleMovesTheRunes()
    {
        using Session s = new Session(6);
        var (lBefore, lTypes) = s.Board();
        var (y, x) = lTypes.First(t => t.Value == "COVERED").Key;
        int lLeft = int.Parse(s.Text(s.Send("show"), "TextGoldLeftNo"));
        string lShow = s.Send("click SpritePowerTridentBase", $"click Square_{y}_{x}", "wait 1", "show");
        Assert.Matches($@"Square_{y}_{x} \([^)]*\): sprite SquareCLEARED", lShow);
        Assert.True(int.Parse(s.Text(lShow, "TextGoldLeftNo")) < lLeft);

        (lBefore, _) = s.Board();
        s.Send("wait 3", "click SpritePowerShuffleBase", "click Square_7_7", "wait 3");
        var (lAfter, _) = s.Board();
        Assert.True(lAfter.Count(r => lBefore.TryGetValue(r.Key, out int b) && b != r.Value) > 75);

        // The trident, full again, strikes a life rune (a move back), then a death rune (a move more).
        foreach (var (lId, lChange) in new[] { (7, 1), (8, -1) })
        {
            s.Send("wait 10");
            for (int i = 0; i < 20 && !lAfter.ContainsValue(lId); i++)
            {
                var lSwap = Swaps(lAfter).First(w => w.Cells.Count > 0 && lAfter[w.A] > 10 && lAfter[w.B] > 10);
                s.Swap(lSwap.A, lSwap.B, 1f);
                (lAfter, _) = s.Board();
            }
            var lAt = lAfter.First(r => r.Value == lId).Key;
            int lMoves = int.Parse(s.Text(s.Send("show"), "TextMovesLeftNo"));
            s.Send("click SpritePowerTridentBase", $"click Square_{lAt.Item1}_{lAt.Item2}", "wait 1");
            (lAfter, _) = s.Board();
            Assert.Equal(lMoves + lChange, int.Parse(s.Text(s.Send("show"), "TextMovesLeftNo")));
        }
        NoErrors(s);
    }

    [Fact]
    public void IdlePlayerSeesAHintAndThePowerTipWhoseFlagIsSaved()
    {
        using Session s = new Session(0);
        s.WaitFor(@"HintMatch \([^)]*\): sprite HintArrow_\d$", 15);
        Assert.Matches(@"(?m)HintMatch \([^)]*\): sprite HintArrow_\d$", s.Output);
        Assert.Matches(@"(?m)text ""TUT_Trident""$", s.Output);
        s.Send("wait 8");
        Assert.True(s.Save.GetProperty("mTridentHelpCheck").GetBoolean());
        NoErrors(s);
    }

    [Fact]
    public void StartHelpsDoneButtonEndsItTheTipsThatWaitedFollowAndSkipHelpSkipsThem()
    {
        using Session s = new Session(0);
        Assert.Contains("HelpDoneButton", s.Send("show"));
        string lShow = s.Send("click HelpDoneButton", "wait 1", "show");
        Assert.DoesNotContain("Panel_HelpBG", lShow);
        TipBeside(lShow, "TUT_MakeAMatch", "HintMatch", 1);
        // Taken for a square in column 16 (the shipped levels' rightmost), that 800 px panel ends on screen; the board's
        // columns 1..17, its border among them, stand on it too.
        Func<int, float> lColumnX = c => float.Parse(Regex.Match(lShow, $@"(?m)^  Square_\d+_{c} \((\S+),").Groups[1].Value);
        Assert.InRange(lColumnX(16) + 496f + 400f, 0f, 1920f);
        Assert.True(lColumnX(1) - 32f >= 0f && lColumnX(17) + 32f <= 1920f);
        Assert.True(s.Save.GetProperty("mStartHelpFinished").GetBoolean());
        Assert.Contains("text \"TUT_ClearAllTiles\"", s.WaitFor("text \"TUT_ClearAllTiles\"", 30));
        // The power tip, opening to the button's left, is whole on screen.
        Assert.InRange(TipBeside(s.WaitFor("text \"TUT_Trident\"", 30), "TUT_Trident", "SpritePowerTridentBase", -1), 400f, 1520f);
        lShow = s.Send("click PowTutPanels/SkipHelp", "wait 2", "show");
        Assert.DoesNotContain("TUT_Trident", lShow);
        JsonElement lSave = s.Save;
        Assert.All(new[] { "mTridentHelpCheck", "mHelpIsSkipped" }, f => Assert.True(lSave.GetProperty(f).GetBoolean(), f));
        Assert.Equal(1, lSave.GetProperty("mWinningCondFlipSquaresCount").GetInt32());
        NoErrors(s);
    }

    [Fact]
    public void FlippingEveryCoveredSquareWinsSavesTheLevelAndGoesBackToTheTower()
    {
        using Session s = new Session(0, 0, p => p.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0) { mBestPlayTime = 1000f }));
        for (int i = 0; i < 20; i++)
        {
            var (lRunes, lTypes) = s.Board();
            var lCovered = lTypes.Where(t => t.Value == "COVERED").Select(t => t.Key).ToList();
            if (lCovered.Count == 0) { break; }
            // The swap that matches the most covered squares, else one that matches under one (a new rune falls onto it).
            var lBest = Swaps(lRunes).OrderByDescending(w => w.Cells.Count(lCovered.Contains))
                .ThenByDescending(w => w.Cells.Count(c => lCovered.Any(k => k.Item2 == c.Item2 && k.Item1 < c.Item1))).ThenByDescending(w => w.Cells.Count).First();
            s.Swap(lBest.A, lBest.B, 0.5f);
        }
        // The fireworks spawn a modifier for each move left, and the HUD counts them down from there (the first look,
        // half a second at most after the one before, may come a few spawns late).
        for (int i = 0; i < 100 && !s.Output.Contains("text \"FIREWORKS\""); i++) { s.Send("wait 0.1", "show"); }
        const string lLabelAndCount = @"TextMovesLeft \([^)]*\): text ""{0}""\n  TextMovesLeftNo \([^)]*\): text ""(\d+)""";
        int lFirstFireworks = int.Parse(Regex.Match(s.Output, string.Format(lLabelAndCount, "FIREWORKS")).Groups[1].Value);
        int lMovesLeft = int.Parse(Regex.Match(s.Output, string.Format(lLabelAndCount, "MOVES LEFT"), RegexOptions.RightToLeft).Groups[1].Value);
        Assert.InRange(lFirstFireworks, lMovesLeft - 5, lMovesLeft - 1);
        string lShow = s.WaitFor(@"WinMainDialog \([^)]*\): image WinDialog$", 20);
        Assert.Contains("Level Stats lvl = 0, mstars = ", s.Output);
        Assert.Matches(@"TextAchievName \([^)]*\): text ""\w", s.Output);
        JsonElement lSave = s.Save;
        Assert.Equal(1, lSave.GetProperty("mCurLevel").GetInt32());
        JsonElement lStats = lSave.GetProperty("mPlayerStats");
        Assert.True(lStats.GetProperty("mLevelStats")[0].GetProperty("mStars").GetInt32() >= 1);
        // The seeded best of 1000 seconds gives way to this faster win.
        Assert.InRange(lStats.GetProperty("mLevelStats")[0].GetProperty("mBestPlayTime").GetSingle(), 1f, 999f);
        Assert.True(lStats.GetProperty("mTrophies")[0].GetBoolean());
        // The level's runes pay for a first repair (TowerRepairInfo: 10 gold, 5 iron, 10 wood, 5 stone).
        int[] lFirstRepair = { 10, 5, 10, 5 };
        Assert.All(Enumerable.Range(0, 4), i => Assert.True(lSave.GetProperty("mResources")[i].GetInt32() >= lFirstRepair[i], "resource " + i));
        s.Send("click WinButtonOK", "wait 15");
        Assert.Equal("Tower", LastScene(s.Output));
        NoErrors(s);
    }

    static string LastScene(string pOutput)
    {
        return pOutput.Split('\n').Where(l => l.StartsWith("scene: ")).Select(l => l.Substring(7).Trim()).LastOrDefault();
    }

    [Theory]
    [InlineData(0, "Out of moves!")]
    [InlineData(1, "Out of time!")]
    public void RunningOutOfMovesOrTimeLosesSavesTheLossAndGoesBackToTheTower(int pLossCondition, string pTitle)
    {
        using Session s = new Session(5, pLossCondition);
        string lShow = s.Send("show");
        Assert.StartsWith(pLossCondition == 0 ? "3" : "00: 3", s.Text(lShow, "TextMovesLeftNo"));
        // Each matching swap counts down the moves left, until the HUD stops with the round lost.
        for (string lLeft = "3", lWas = null; pLossCondition == 0 && lLeft != lWas && lLeft != "0"; )
        {
            var (lRunes, _) = s.Board();
            var lSwap = Swaps(lRunes).First(w => w.Cells.Count > 0);
            lWas = lLeft;
            lLeft = s.Text(s.Swap(lSwap.A, lSwap.B, 0.5f), "TextMovesLeftNo");
        }
        lShow = s.WaitFor("LoseTitle");
        Assert.Equal(pTitle, Regex.Match(lShow, @"LoseTitle \([^)]*\): text ""([^""]*)""").Groups[1].Value);
        Assert.Equal(1, s.Save.GetProperty("mPlayerStats").GetProperty("mLevelStats")[5].GetProperty("mLosses").GetInt32());
        s.Send("wait 8");
        Assert.Equal("Tower", LastScene(s.Output));
        NoErrors(s);
    }

    [Fact]
    public void InGameMenuPausesResumesShowsOptionsAndStopsPlaying()
    {
        using Session s = new Session(0);
        var (lRunes, _) = s.Board();
        string lShow = s.Send("click ButtonMenu", "wait 1", "show");
        Assert.Matches(@"(?m)InGameMenuDialog \([^)]*\): image MenuDialog$", lShow);
        var lSwap = Swaps(lRunes).First(w => w.Cells.Count > 0);
        lShow = s.Swap(lSwap.A, lSwap.B);
        Assert.Equal("30", s.Text(lShow, "TextMovesLeftNo"));
        lShow = s.Send("click ButtonResume", "wait 1", "show");
        Assert.DoesNotContain("InGameMenuDialog", lShow);
        lShow = s.Swap(lSwap.A, lSwap.B);
        Assert.NotEqual("30", s.Text(lShow, "TextMovesLeftNo"));
        lShow = s.Send("click ButtonMenu", "wait 1", "click ButtonOptions", "wait 1", "show");
        Assert.Contains("OptionsDone", lShow);
        // Done in a round leaves the round as it was.
        Assert.Equal(s.Text(lShow, "TextMovesLeftNo"), s.Text(s.Send("click OptionsDone", "wait 1", "click ButtonResume", "wait 1", "show"), "TextMovesLeftNo"));
        s.Send("click ButtonMenu", "wait 1", "click ButtonStopPlaying", "wait 2");
        Assert.Equal("Tower", LastScene(s.Output));
        NoErrors(s);
    }

    static Dictionary<(int, int), int> Swapped(Dictionary<(int, int), int> pRunes, (int, int) pA, (int, int) pB)
    {
        return new Dictionary<(int, int), int>(pRunes) { [pA] = pRunes[pB], [pB] = pRunes[pA] };
    }

    /// <summary>The runes of the lines of three or more through pAt, pAt counted once (RuneSwapAndMatch's count for a swapped rune).</summary>
    static int LineCount(Dictionary<(int, int), int> pRunes, (int, int) pAt)
    {
        int lCount = 1;
        foreach (var (dy, dx) in new[] { (0, 1), (1, 0) })
        {
            int n = 0;
            foreach (int lSign in new[] { 1, -1 })
            {
                for (int k = 1; pRunes.TryGetValue((pAt.Item1 + lSign * dy * k, pAt.Item2 + lSign * dx * k), out int r) && r == pRunes[pAt]; k++) { n++; }
            }
            if (n >= 2) { lCount += n; }
        }
        return lCount;
    }

    /// <summary>The special runes a swap of two normal runes makes (RuneSpawner: 4 gives 3, 5-6 give 4, 7 gives 2).</summary>
    static List<int> Specials(Dictionary<(int, int), int> pRunes, (int, int) pA, (int, int) pB)
    {
        var lAfter = Swapped(pRunes, pA, pB);
        return new[] { pA, pB }.Select(c => LineCount(lAfter, c)).Select(n => n == 4 ? 3 : n == 5 || n == 6 ? 4 : n == 7 ? 2 : 0).Where(id => id > 0).ToList();
    }

    static IEnumerable<(int, int)> Around((int, int) pAt, int pFrom, int pTo, bool pDiagonals)
    {
        for (int dy = pFrom; dy <= pTo; dy++)
        {
            for (int dx = pFrom; dx <= pTo; dx++)
            {
                if (pDiagonals || dy == 0 || dx == 0) { yield return (pAt.Item1 + dy, pAt.Item2 + dx); }
            }
        }
    }

    /// <summary>Asserts that each of the cells that still had a layer to lose (they hold runes, not yet cleared) has been flipped.</summary>
    static void Flipped(IEnumerable<(int, int)> pCells, Dictionary<(int, int), string> pBefore, Dictionary<(int, int), string> pAfter, string pWhat)
    {
        var lCells = pCells.Where(c => pBefore.TryGetValue(c, out string t) && t != "CLEARED" && Holds(t)).ToList();
        Assert.True(lCells.Count > 0, pWhat + ": nothing to flip");
        Assert.All(lCells, c => Assert.True(pBefore[c] != pAfter[c], $"{pWhat}: {c} still {pAfter[c]}"));
    }

    [Theory]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(2)]
    public void LinesOfFourToSevenMakeBombBigBombAndColourRunesWhichFlipWhatTheirCodeSays(int pId)
    {
        using Session s = new Session(6);
        for (int i = 0; i < 40; i++)
        {
            var (lRunes, lTypes) = s.Board();
            if (!lRunes.ContainsValue(pId))
            {
                // A swap that makes the rune if there is one, else the biggest match (rune 2 also comes of ten matches by themselves).
                var lSwap = Swaps(lRunes).Where(w => w.Cells.Count > 0 && lRunes[w.A] > 10 && lRunes[w.B] > 10).Select(w => (w.A, w.B, w.Cells, Ids: Specials(lRunes, w.A, w.B)))
                    .OrderByDescending(w => w.Ids.Contains(pId)).ThenBy(w => w.Ids.Count).ThenByDescending(w => w.Cells.Count).First();
                s.Swap(lSwap.A, lSwap.B, 1f);
                var (lAfter, _) = s.Board();
                if (lSwap.Ids.Contains(pId) && new[] { 2, 3, 4 }.All(id => lAfter.Values.Count(v => v == id) >= lRunes.Values.Count(v => v == id)))
                {
                    Assert.True(lAfter.ContainsValue(pId), $"no rune {pId} made by swap {lSwap.A} {lSwap.B}");
                }
                continue;
            }
            // Swapped with a neighbour (one that makes no match, if any), the special rune goes off where it lands.
            var lAt = lRunes.First(r => r.Value == pId).Key;
            var lTo = Around(lAt, -1, 1, false).Where(c => lRunes.TryGetValue(c, out int r) && r > 10).OrderBy(c => Matched(Swapped(lRunes, lAt, c)).Count).First();
            s.Swap(lAt, lTo, 3f);
            var (_, lTypesAfter) = s.Board();
            var lHit = pId == 3 ? Around(lTo, -1, 1, true) : pId == 4 ? Around(lTo, -3, 3, false)
                : lRunes.Where(r => r.Value == lRunes[lTo] && r.Key != lTo).Select(r => r.Key).Append(lAt);
            Flipped(lHit, lTypes, lTypesAfter, "rune " + pId);
            NoErrors(s);
            return;
        }
        Assert.Fail("no rune " + pId);
    }

    /// <summary>
    /// Level 7's bottom row: spear thrower right, spear thrower up, rune remover, fire blower up, exploder, star essence.
    /// The rune above one, struck by the trident, sets it off.
    /// </summary>
    [Theory]
    [InlineData(14, "EXPLODER")]
    [InlineData(5, "SPEAR_THROWER_UP")]
    [InlineData(11, "FIRE_BLOWER_UP")]
    [InlineData(8, "RUNE_REMOVER")]
    [InlineData(2, "SPEAR_THROWER_RIGHT")]
    public void TilesBesideARemovedRuneClearTheirLineTheirColourOrTheirNeighbours(int x, string pName)
    {
        using Session s = new Session(7);
        var (lRunes, lTypes) = s.Board();
        Assert.Equal(pName, lTypes[(11, x)]);
        s.Send("click SpritePowerTridentBase", $"click Square_10_{x}", "wait 2");
        var (_, lAfter) = s.Board();
        if (x == 14)
        {
            // The exploder, cleared, flips the star essence beside it.
            Assert.Equal("CLEARED", lAfter[(11, 14)]);
            Assert.Equal("CLEARED", lAfter[(11, 15)]);
        }
        else if (x == 8)
        {
            // The remover takes all the runes of one colour.
            Assert.Contains(Enumerable.Range(11, 5), id => lRunes.Count(r => r.Value == id) > 10 && lRunes.Where(r => r.Value == id).All(r => lAfter[r.Key] != lTypes[r.Key]));
        }
        else
        {
            // The throwers up sweep their column, the thrower right its row up to the next tile.
            Flipped(x == 2 ? new[] { (11, 3), (11, 4) } : Enumerable.Range(2, 8).Select(y => (y, x)), lTypes, lAfter, pName);
        }
        NoErrors(s);
    }
}
