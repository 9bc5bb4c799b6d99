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
/// 30 moves) or level 5 (3 moves, 40 seconds) goes through the menu and the tower into the level. The runes are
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

        /// <summary>Waits until every playable square holds a rune and no match stands; gives back runes and square types by (y, x).</summary>
        public (Dictionary<(int, int), int> Runes, Dictionary<(int, int), string> Types) Board()
        {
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
                if ((lRunes.Count == lSquares.Count && Matched(lRunes).Count == 0) || i == 20) { return (lRunes, lTypes); }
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
        NoErrors(s);
    }

    [Fact]
    public void FullTridentFlipsTheSquareClickedAndFullShuffleMovesTheRunes()
    {
        using Session s = new Session(0);
        var (lBefore, lTypes) = s.Board();
        var (y, x) = lTypes.First(t => t.Value == "COVERED").Key;
        string lShow = s.Send("click SpritePowerTridentBase", $"click Square_{y}_{x}", "wait 1", "show");
        Assert.Matches($@"Square_{y}_{x} \([^)]*\): sprite SquareCLEARED", lShow);
        Assert.True(int.Parse(s.Text(lShow, "TextGoldLeftNo")) < lTypes.Count(t => t.Value == "COVERED"));

        (lBefore, _) = s.Board();
        s.Send("wait 3", "click SpritePowerShuffleBase", "click Square_7_7", "wait 3");
        var (lAfter, _) = s.Board();
        Assert.True(lAfter.Count(r => lBefore[r.Key] != r.Value) > 75);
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
    public void FlippingEveryCoveredSquareWinsSavesTheLevelAndGoesBackToTheTower()
    {
        using Session s = new Session(0);
        for (int i = 0; i < 20; i++)
        {
            var (lRunes, lTypes) = s.Board();
            if (!lTypes.ContainsValue("COVERED")) { break; }
            var lBest = Swaps(lRunes).OrderByDescending(w => w.Cells.Count(c => lTypes[c] == "COVERED")).ThenByDescending(w => w.Cells.Count).First();
            s.Swap(lBest.A, lBest.B, 0.5f);
        }
        string lShow = s.WaitFor(@"WinMainDialog \([^)]*\): image WinDialog$", 20);
        Assert.Contains("Level Stats lvl = 0, mstars = ", s.Output);
        Assert.Matches(@"TextAchievName \([^)]*\): text ""\w", s.Output);
        JsonElement lSave = s.Save;
        Assert.Equal(1, lSave.GetProperty("mCurLevel").GetInt32());
        JsonElement lStats = lSave.GetProperty("mPlayerStats");
        Assert.True(lStats.GetProperty("mLevelStats")[0].GetProperty("mStars").GetInt32() >= 1);
        Assert.True(lStats.GetProperty("mTrophies")[0].GetBoolean());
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
        s.Send("click OptionsDone", "wait 1", "click ButtonStopPlaying", "wait 2");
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

    static string Dump(Dictionary<(int, int), int> r) { var sb = new System.Text.StringBuilder(); for (int y = 2; y < 12; y++) { for (int x = 2; x < 17; x++) sb.Append(r.TryGetValue((y, x), out int v) ? v.ToString().PadLeft(3) : "  ."); sb.AppendLine(); } return sb.ToString(); }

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
        var lCells = pCells.Where(c => pBefore.TryGetValue(c, out string t) && (t == "INVISIBLE" || t.StartsWith("COVERED"))).ToList();
        Assert.True(lCells.Count > 0, pWhat + ": nothing to flip " + string.Join(",", pCells.Select(c => c + (pBefore.TryGetValue(c, out string t) ? t : "-"))));
        Assert.All(lCells, c => Assert.True(pBefore[c] != pAfter[c], $"{pWhat}: {c} still {pAfter[c]}"));
    }

    [Fact]
    public void LinesOfFourToSevenMakeBombBigBombAndColourRunesWhichFlipWhatTheirCodeSays()
    {
        using Session s = new Session(6);
        HashSet<int> lMade = new HashSet<int>(), lUsed = new HashSet<int>();
        for (int i = 0; i < 40 && (lMade.Count < 3 || lUsed.Count < 3); i++)
        {
            var (lRunes, lTypes) = s.Board();
            int lId = new[] { 2, 3, 4 }.FirstOrDefault(id => !lUsed.Contains(id) && lRunes.ContainsValue(id));
            if (lId == 0)
            {
                // The swap that makes a special rune not made or not tried yet, else the smallest plain match.
                var lSwap = Swaps(lRunes).Where(w => w.Cells.Count > 0 && lRunes[w.A] > 10 && lRunes[w.B] > 10).Select(w => (w.A, w.B, w.Cells, Ids: Specials(lRunes, w.A, w.B)))
                    .OrderByDescending(w => w.Ids.Count(id => !lMade.Contains(id) || !lUsed.Contains(id))).ThenBy(w => w.Ids.Count).ThenBy(w => w.Cells.Count).First();
                s.Swap(lSwap.A, lSwap.B, 1f);
                var (lAfter, _) = s.Board();
                // (Unless a chain of matched special runes went off meanwhile.)
                if (new[] { 2, 3, 4 }.Any(id => lAfter.Values.Count(v => v == id) < lRunes.Values.Count(v => v == id))) { continue; }
                foreach (int id in lSwap.Ids)
                {
                    if (!(lAfter.Values.Count(v => v == id) > lRunes.Values.Count(v => v == id))) { File.WriteAllText("/tmp/f1/dbg.txt", Dump(lRunes) + "\n" + Dump(lAfter)); }
                    Assert.True(lAfter.Values.Count(v => v == id) > lRunes.Values.Count(v => v == id), $"no rune {id} made by swap {lSwap.A} {lSwap.B}");
                    lMade.Add(id);
                }
                // Ten matches by themselves in a row (within 10 s) also make rune 2.
                if (lAfter.ContainsValue(2)) { lMade.Add(2); }
                continue;
            }
            // Swapped with a neighbour (one that makes no match, if any), the special rune goes off where it lands.
            var lAt = lRunes.First(r => r.Value == lId).Key;
            var lTo = Around(lAt, -1, 1, false).Where(c => lRunes.TryGetValue(c, out int r) && r > 10).OrderBy(c => Matched(Swapped(lRunes, lAt, c)).Count).First();
            s.Swap(lAt, lTo, 3f);
            var (_, lTypesAfter) = s.Board();
            var lHit = lId == 3 ? Around(lTo, -1, 1, true) : lId == 4 ? Around(lTo, -3, 3, false)
                : lRunes.Where(r => r.Value == lRunes[lTo] && r.Key != lTo).Select(r => r.Key).Append(lAt);
            Flipped(lHit, lTypes, lTypesAfter, "rune " + lId);
            lUsed.Add(lId);
        }
        Assert.True(lMade.Count == 3 && lUsed.Count == 3, string.Join(",", lMade) + " / " + string.Join(",", lUsed));
        NoErrors(s);
    }
}
