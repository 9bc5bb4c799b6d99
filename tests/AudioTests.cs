using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Music and sound played from the start. The stand-in has no speakers: `show` prints each playing pooled
/// source of the AudioManager ("audio CLIP vol V", "oneshot CLIP vol V"); the mixer keeps what SetFloat was given.
/// </summary>
[Collection("Engine")]
public class AudioTests
{
    /// <summary>The audio lines of each `show` in the output, in order ("--" after a show ends its block).</summary>
    static List<string> Shows(PlayerRun pRun)
    {
        return pRun.Output.Split("unknown command: --").SkipLast(1)
            .Select(b => string.Join("\n", b.Split('\n').Where(l => l.Contains("audio ") || l.Contains("oneshot ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim())))
            .ToList();
    }

    /// <summary>The volume `show` printed for the clip, or -1 when it does not play.</summary>
    static float Volume(string pShow, string pClip)
    {
        Match m = Regex.Match(pShow, "audio " + pClip + @" vol ([\d.]+)");
        return m.Success ? float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : -1f;
    }

    /// <summary>Job 1: the menu music plays, stops at its end (60 s clip) and the menu's poll starts it again.</summary>
    [Fact]
    public void MenuMusicStartsAgainAfterItEnds()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0);
        lRun.Run(null, "wait 6", "show", "--", "wait 62", "show", "--", "wait 28", "show", "--");
        List<string> lShows = Shows(lRun);
        Assert.Equal(1f, Volume(lShows[0], "menu"));
        Assert.Equal(-1f, Volume(lShows[1], "menu"));
        Assert.Equal(1f, Volume(lShows[2], "menu"));
    }

    /// <summary>The replay of the hidden-object level 1 from the tower, its four objects clicked at once.</summary>
    static readonly string[] ReplayHiddenObjects = { "click ButtonReplay", "wait 0.5", "click LevelButton1", "wait 3", "click Lantern",
        "click Scroll", "click Vase", "click Sword" };

    /// <summary>
    /// A returning player who won the whole tower replays hidden-object level 1 (`show` as it plays), wins it and goes
    /// through the end scene, whose voice fades out as it leaves for the credits; then pThen.
    /// </summary>
    static PlayerRun AfterTheEndScene(params string[] pThen)
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0, 0, 1, pSave =>
        {
            PlayerStatsToSave lStats = pSave.mPlayerStats;
            lStats.mCountLevelsCompleted = 5;
            lStats.mWholeTowerScroll = lStats.mShowGameEndingCutscene = true;
            pSave.mPlayerStats = lStats;
            pSave.mShowEndCutScene = true;
        });
        return lRun.Run(null, Journey.Concat(Journey.ToTower, ReplayHiddenObjects).Concat(new[] { "show", "--", "wait 7", "click WinButtonOK",
            "wait 10", "key Escape", "wait 1.2", "key Escape", "wait 1.8", "click Choice1", "wait 1", "click OutcomeText", "wait 1.5",
            "key Escape", "wait 6.5" }).Concat(pThen).ToArray());
    }

    /// <summary>
    /// Job 2: the hidden-object events play their sounds, a pick-up no more than twice at once (four objects found in
    /// one go); the end scene's voice, faded out as it leaves, does not leave its pooled source silent for the next
    /// level's win voice.
    /// </summary>
    [Fact]
    public void EventSoundsKeepTheirCapAndAFadedSourceIsHeardAgain()
    {
        PlayerRun lRun = AfterTheEndScene(Journey.Concat(new[] { "click Play", "wait 3.5" }, ReplayHiddenObjects).Concat(new[] { "wait 2.5", "show", "--" }).ToArray());
        List<string> lShows = Shows(lRun);
        Assert.Equal(1f, Volume(lShows[0], "hog"));
        Assert.Equal(2, Regex.Matches(lShows[0], "oneshot sfx_ObjectPickup vol 1.00").Count);
        Assert.Contains("scene: EndScene", lRun.Output);
        Assert.Contains("oneshot sfx_LevelComplete vol 1.00", lShows[1]);
        Assert.Equal(1f, Volume(lShows[1], "voice_level_complete"));
    }

    /// <summary>That faded voice source, taken again by a new profile's start cutscene for its voice (PlayMusic), is heard.</summary>
    [Fact]
    public void AFadedSourceIsHeardAgainThroughPlayMusic()
    {
        PlayerRun lRun = AfterTheEndScene("click ChangePlayer", "wait 1", "click AddPlayer", "wait 1", "type TextEntry Cid", "click OKButton1",
            "wait 1", "click ProfileDone", "wait 1", "click Play", "wait 1", "click ConfirmDifficultySelect", "wait 1",
            "click ConfirmTimeModeSelect", "wait 1.5", "show", "--");
        Assert.Contains("scene: Cutscene", lRun.Output);
        Assert.Equal(1f, Volume(Shows(lRun)[1], "voice_cutscene_01"));
    }

    /// <summary>
    /// PlaySfxMusicHelper, among the persistent objects, plays its table's rows: the loading music when a
    /// level is chosen to replay (until the level's start fades it), a sound when all hidden objects are found.
    /// </summary>
    [Fact]
    public void SfxMusicHelperPlaysWhatItsEventsMap()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 1, pChange: pSave => pSave.mPlayerStats.mCountLevelsCompleted = 1);
        List<string> lShows = Shows(lRun.Run(null, Journey.Concat(Journey.ToTower, ReplayHiddenObjects.Take(3).ToArray()).Concat(new[] { "wait 0.5",
            "show", "--" }).Concat(ReplayHiddenObjects.Skip(3)).Concat(new[] { "wait 2.5", "show", "--" }).ToArray()));
        Assert.Equal(1f, Volume(lShows[0], "Loading"));
        Assert.Equal(-1f, Volume(lShows[1], "Loading"));
        Assert.Contains("oneshot sfx_magic_happens vol 1.00", lShows[1]);
    }

    /// <summary>
    /// Job 3: the saved volumes reach the mixer groups at the start, the options sliders change them (and Done saves
    /// them), and a fade moves a source's volume frame by frame. Run in this process (as the start program runs) so
    /// the mixer can be read.
    /// </summary>
    [Fact]
    public void SavedAndSliderVolumesReachTheMixer()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0);
        File.WriteAllText(lRun.PathOf("PlayerGameSettings.json"), "{\"mMasterVolume\":-20,\"mSoundFXVolume\":-10}");
        StringWriter lOut = new StringWriter();
        try
        {
            Commands lCommands = lRun.InProcess(lOut);
            Action<string[]> lSend = pLines => { foreach (string l in pLines) { lCommands.Run(l); } };

            lSend(new[] { "wait 0.1", "show", "wait 0.2", "show", "wait 6" });
            Assert.Matches(@"audio Loading vol 0\.12[\s\S]*audio Loading vol 0\.52", lOut.ToString());
            Assert.Equal((-20f, -10f), Mixer());
            lSend(new[] { "click Options", "wait 1", "slide SliderMusic -5", "slide SliderSfx -30" });
            Assert.Equal((-5f, -30f), Mixer());
            lSend(new[] { "wait 0.3", "show", "click OptionsDone", "wait 1" });
            Assert.Contains("oneshot ui_sfx_vol_test vol 1.00", lOut.ToString());
        }
        finally
        {
            Engine.Reset();
        }
        Assert.Equal(-5f, lRun.Json("PlayerGameSettings.json").GetProperty("mMasterVolume").GetSingle());
        Assert.Equal(-30f, lRun.Json("PlayerGameSettings.json").GetProperty("mSoundFXVolume").GetSingle());
    }

    /// <summary>
    /// Job 4: a match-3 level's start plays the game track after the saved one (GameMusic1..4, wrapping) in place of
    /// the menu music, with the level's own sounds, and keeps the choice in the save, so the next start goes on from it.
    /// </summary>
    [Fact]
    public void GameMusicRotatesFromTheChoiceKeptInTheSave()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0, pChange: pSave =>
        {
            PlayerStatsToSave lStats = pSave.mPlayerStats;
            lStats.mLastGameMusicIx = 3;
            pSave.mPlayerStats = lStats;
        });
        string[] lLines = Journey.Concat(Journey.ToLevel, "show", "--");
        foreach (int lIx in new[] { 0, 1 })
        {
            string lShow = Shows(lRun.Run(null, lLines))[0];
            Assert.Equal(1f, Volume(lShow, "GameMusic" + (lIx + 1)));
            Assert.Equal(-1f, Volume(lShow, "menu"));
            Assert.Contains("audio sfx_board_slidein", lShow);
            Assert.Equal(lIx, lRun.Json(Journey.SaveFile).GetProperty("mPlayerStats").GetProperty("mLastGameMusicIx").GetInt32());
            Assert.Equal("GameMusic" + (lIx + 1), lRun.Json(Journey.SaveFile).GetProperty("mPlayerStats").GetProperty("mLastGameMusicStr").GetString());
        }
    }

    /// <summary>Job 2: a mini game's start (MiniGamePlaySfx on PlayBegins) fades the menu music out for its own, with the board's sound.</summary>
    [Fact]
    public void MiniGameStartPlaysItsMusicInPlaceOfTheMenu()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 2);
        string lShow = Shows(lRun.Run(null, Journey.Concat(Journey.ToLevel, "show", "--")))[0];
        Assert.Equal(1f, Volume(lShow, "jigsaw"));
        Assert.Equal(-1f, Volume(lShow, "menu"));
        Assert.Contains("audio sfx_board_slidein", lShow);
    }

    static (float, float) Mixer()
    {
        UnityEngine.Audio.AudioMixer lMixer = UnityEngine.Object.FindObjectOfType<AudioManager>().mMixer;
        lMixer.GetFloat("MusicVolume", out float lMusic);
        lMixer.GetFloat("SfxVolume", out float lSfx);
        return (lMusic, lSfx);
    }
}
