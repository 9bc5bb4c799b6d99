using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The tower, the start cutscene, the end scene and the credits, played from the start with input lines. ToG1's levels
/// begin 0 match-3 ("Game"), 1 hidden object (HiddenObject01), 2-4 jigsaw, memory, slider ("MiniGames").
/// </summary>
public class TowerTests
{
    /// <summary>The index of the level set's last level (the top of the tower).</summary>
    static readonly int LastLevel = JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(PlayerRun.RepoRoot, "Assets/Resources/ToG1.json")))
        .RootElement.GetProperty("mLevels0").GetArrayLength() - 1;

    /// <summary>A returning player (see Journey) at pLevel, started from the first build scene with pLines.</summary>
    static PlayerRun Play(int pLevel, Action<PlayerSaveDataIc> pChange, params string[] pLines)
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, pLevel, 0, 1, pChange);
        return lRun.Run(null, pLines);
    }

    static JsonElement Save(PlayerRun pRun) { return pRun.Json(Journey.SaveFile); }

    static void Completed(PlayerSaveDataIc pSave, int pLevelIx)
    {
        PlayerStatsToSave lStats = pSave.mPlayerStats;
        lStats.mCountLevelsCompleted = pLevelIx;
        pSave.mPlayerStats = lStats;
    }

    /// <summary>The save as the win of the last level writes it, before the end scene has been shown.</summary>
    static void LastLevelWon(PlayerSaveDataIc pSave)
    {
        Completed(pSave, LastLevel);
        PlayerStatsToSave lStats = pSave.mPlayerStats;
        lStats.mWholeTowerScroll = lStats.mShowGameEndingCutscene = true;
        pSave.mPlayerStats = lStats;
        pSave.mShowEndCutScene = true;
    }

    static void Before(string pOutput, params string[] pInOrder)
    {
        int lAt = 0;
        foreach (string s in pInOrder)
        {
            int lFound = pOutput.IndexOf(s, lAt, StringComparison.Ordinal);
            Assert.True(lFound >= 0, "missing in order: " + s + "\n" + pOutput);
            lAt = lFound + s.Length;
        }
    }

    [Fact]
    public void PlayStartsTheSavedLevelWithTheTowersWinAndLoseConditions()
    {
        // The HUD shows the lose condition (the save's: time) and the goal of the win condition (clear all tiles).
        PlayerRun lRun = Play(0, null, Journey.Concat(Journey.ToLevel, "show"));
        Before(lRun.Output, "scene: Tower", "scene: Game", "TextMovesLeft", "\"TIME LEFT\"", "image TileIcon");
        Assert.Equal(0, Save(lRun).GetProperty("mCurLevel").GetInt32());
        Assert.DoesNotContain("Exception", lRun.Output);
    }

    [Theory]
    [InlineData(1, "HiddenObject01")]
    [InlineData(2, "MiniGames")]
    public void EachGameTypeStartsInItsScene(int pLevel, string pScene)
    {
        Assert.Equal(pScene, Play(pLevel, null, Journey.ToLevel).LastScene);
    }

    [Fact]
    public void ReplayOffersTheCompletedLevelsAndPlaysTheChosenOne()
    {
        PlayerRun lRun = Play(3, s => Completed(s, 1), Journey.Concat(Journey.ToTower, "click ButtonReplay", "wait 0.5", "show",
            "click LevelButton1", "wait 2"));
        Before(lRun.Output, "LevelButton0", "\"1\"", "LevelButton1", "\"2\"", "scene: HiddenObject01");
        Assert.DoesNotContain("LevelButton2", lRun.Output);
        Assert.Equal(3, Save(lRun).GetProperty("mCurLevel").GetInt32());
    }

    [Fact]
    public void ScrollButtonsFollowTheTowerEndsAndMainMenuLeaves()
    {
        PlayerRun lRun = Play(LastLevel - 1, null, Journey.Concat(Journey.ToTower, "click ButtonUp", "wait 0.5", "show", "click ButtonDown",
            "wait 0.5", "show", "click ButtonMainMenu", "wait 1.5"));
        Before(lRun.Output, "ButtonUp (1820, 640): image ButtonUp; button (not interactable)", "ButtonDown (1820, 440): image ButtonDown; button",
            "ButtonUp (1820, 640): image ButtonUp; button\n", "scene: MainMenu");
        Assert.Equal("MainMenu", lRun.LastScene);
    }

    [Fact]
    public void AfterTheWholeTowerTheTowerStartsAgainAtTheFirstLevel()
    {
        PlayerRun lRun = Play(3, s => { LastLevelWon(s); s.mShowEndCutScene = false; }, Journey.Concat(Journey.ToTower, "show"));
        Assert.Contains("text \"LEVEL 0\"", lRun.Output);
        JsonElement lSave = Save(lRun);
        Assert.Equal(0, lSave.GetProperty("mCurLevel").GetInt32());
        Assert.False(lSave.GetProperty("mPlayerStats").GetProperty("mWholeTowerScroll").GetBoolean());
    }

    [Fact]
    public void StartCutsceneOfANewSavePlaysItsLinesThenTheFirstLevel()
    {
        PlayerRun lRun = new PlayerRun().Run(null, "wait 4", "type TextEntry Hero", "click OKButton2", "wait 1", "click Play", "wait 1",
            "click ConfirmDifficultySelect", "wait 1", "click ConfirmTimeModeSelect", "wait 1.5", "show", "key Escape", "wait 0.5", "show",
            "click CutsceneText", "wait 0.5", "show", "wait 6");
        Before(lRun.Output, "scene: Cutscene", "audio voice_cutscene_01", "text \"Cutscene_Start_01\"", "Walker", "text \"Cutscene_Start_02\"",
            "Walker", "text \"Cutscene_Start_03\"", "scene: Game");
        Assert.Matches("Walker \\(-?[0-9.]+, -?[0-9.]+\\): sprite Walker_[0-9]\\n", lRun.Output);
        Assert.False(lRun.Json("PlayerSave0.json").GetProperty("mShowStartCutScene").GetBoolean());
    }

    [Fact]
    public void EndSceneShowsHeadingsAChoiceAndItsOutcomeThenTheCredits()
    {
        // The last level was won and saved, but the player left at the win dialog: the next level's end (here a
        // replayed hidden-object level, won by finding its four objects) brings the end scene.
        PlayerRun lRun = Play(0, LastLevelWon, Journey.Concat(Journey.ToTower, "click ButtonReplay", "wait 0.5", "click LevelButton1",
            "wait 3", "click Lantern", "click Scroll", "click Vase", "click Sword", "wait 7", "click WinButtonOK", "wait 10", "show",
            "key Escape", "wait 1.2", "show", "key Escape", "wait 1.8", "show", "click Choice1", "wait 1", "show", "click OutcomeText",
            "wait 1.5", "key Escape", "wait 1.5"));
        Before(lRun.Output, "scene: EndScene", "\"EndScene_Heading_01\"", "\"EndScene_Heading_02\"", "\"EndScene_Heading_03\"",
            "ChoiceText1", "audio voice_outcome_02", "\"EndScene_Outcome_02\"", "particles playing", "scene: Credits", "scene: MainMenu");
        Assert.False(Save(lRun).GetProperty("mShowEndCutScene").GetBoolean());
    }

    [Fact]
    public void CreditsScrollToTheirEndThenLeaveForTheMenu()
    {
        PlayerRun lRun = new PlayerRun().Run(null, "wait 4", "click Credits", "wait 1", "show", "wait 5", "show", "wait 7.5");
        Before(lRun.Output, "scene: Credits", "Credits_Title", "Credits_Title", "scene: MainMenu");
        Assert.Equal(2, lRun.Output.Split("scene: MainMenu").Length - 1); // the menu at the start, then once after the credits
        MatchCollection lYs = Regex.Matches(lRun.Output, @"Credits_Title \(960, ([-0-9.]+)\)");
        Assert.True(float.Parse(lYs[1].Groups[1].Value) > float.Parse(lYs[0].Groups[1].Value) + 500f, lRun.Output);
    }

    [Fact]
    public void AfterTheWholeTowerCreditsLeaveEarlyForTheTower()
    {
        // Options' Done loads the save into the game manager, whose whole-tower flag sends the credits to the tower.
        PlayerRun lRun = Play(0, s => { LastLevelWon(s); s.mShowEndCutScene = false; }, Journey.Concat(Journey.ToMenu, "click Options",
            "wait 1", "click OptionsDone", "wait 1", "click Credits", "wait 1", "click CreditsPanel", "wait 3", "show"));
        Before(lRun.Output, "scene: Credits", "scene: Tower", "text \"LEVEL 0\"");
        Assert.Equal(2, lRun.Output.Split("scene: Tower").Length - 1); // loaded once, shown once
        Assert.False(Save(lRun).GetProperty("mPlayerStats").GetProperty("mWholeTowerScroll").GetBoolean());
    }
}
