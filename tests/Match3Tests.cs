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

    /// <summary>The longest line of one rune id.</summary>
    static int Longest(Dictionary<(int, int), int> pRunes, (int, int) pA, (int, int) pB)
    {
        var lAfter = new Dictionary<(int, int), int>(pRunes) { [pA] = pRunes[pB], [pB] = pRunes[pA] };
        int lMax = 0;
        foreach (var (lAt, lId) in lAfter)
        {
            foreach (var (dy, dx) in new[] { (0, 1), (1, 0) })
            {
                int n = 1;
                while (lAfter.TryGetValue((lAt.Item1 + dy * n, lAt.Item2 + dx * n), out int r) && r == lId) { n++; }
                lMax = Math.Max(lMax, n);
            }
        }
        return lMax;
    }

    [Fact]
    public void AMatchOfFourMakesABombWhichBlastsWhenSwapped()
    {
        using Session s = new Session(0);
        (int, int) lBomb = (-1, -1);
        Dictionary<(int, int), int> lRunes = null;
        for (int i = 0; i < 12 && lBomb.Item1 < 0; i++)
        {
            var (lNow, lTypes) = s.Board();
            lRunes = lNow;
            lBomb = lRunes.FirstOrDefault(r => r.Value == 3, new KeyValuePair<(int, int), int>((-1, -1), 0)).Key;
            if (lBomb.Item1 >= 0) { break; }
            var lSwap = Swaps(lRunes).Where(w => w.Cells.Count > 0 && !w.Cells.Any(c => lTypes[c] == "COVERED"))
                .OrderByDescending(w => Longest(lRunes, w.A, w.B)).First();
            s.Swap(lSwap.A, lSwap.B, 1f);
        }
        Assert.True(lBomb.Item1 >= 0, "no bomb made");
        var lNeighbour = lRunes.Keys.First(k => Math.Abs(k.Item1 - lBomb.Item1) + Math.Abs(k.Item2 - lBomb.Item2) == 1);
        string lShow = s.Swap(lBomb, lNeighbour, 0.6f);
        Assert.Matches(@"CircularRune \([^)]*\): particles playing", lShow);
        var (lAfter, _) = s.Board();
        Assert.DoesNotContain(3, lAfter.Values);
        NoErrors(s);
    }
}
