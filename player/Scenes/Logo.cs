/*
 * Builds the splash and "Logo" scenes and the managers every scene needs. Persistent is called by
 * each scene builder, and it creates the managers only when no GameEventManagerIc exists yet, so
 * they are made once whichever scene starts first. Persistent also runs Audio, SfxMusicHelper and
 * Achievements, which fill the audio, music-trigger and achievement tables from the string lists
 * kept here. Fader is shared by several scenes: it makes the full-screen black panel that
 * PanelFadeToBlack drives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The first build scene: a splash with no image, which goes straight on to the next build scene.</summary>
    static void Splash()
    {
        Build.Go("Splash").AddComponent<Splash>();
    }

    /// <summary>"Logo": the logo display with its fader, and the persistent objects the whole game uses.</summary>
    static void Logo()
    {
        Build.MainCamera();
        Persistent();
        GameObject lLogo = Build.Go("LogoDisplay");
        LogoManager lManager = Build.Go("LogoManager").AddComponent<LogoManager>();
        lManager.mLogoDisplay = lLogo.AddComponent<SpriteRenderer>();
        // The logo list holds a single image name, so LogoManager has one logo to show.
        lManager.mLogoImageName = new List<string> { "logo.png" };
        Canvas lCanvas = Build.Canvas();
        // The fader is made on this scene's own canvas, and LogoManager gets its GameObject rather
        // than the PanelFadeToBlack component.
        lManager.FaderPanel = Fader(lCanvas.transform).gameObject;
    }

    /// <summary>A full-screen black panel with PanelFadeToBlack.</summary>
    static PanelFadeToBlack Fader(Transform pCanvas, string pName = "FaderPanel")
    {
        GameObject lGo = Build.Ui(pName, pCanvas, 0, 0, 1920, 1080);
        // The panel is opaque black at full size (1920x1080 at the canvas centre), so it covers
        // the screen. The CanvasGroup added next gives the whole panel one alpha value.
        Build.Image(lGo, "Black").color = new Color(0f, 0f, 0f, 1f);
        lGo.AddComponent<CanvasGroup>();
        return lGo.AddComponent<PanelFadeToBlack>();
    }

    /// <summary>
    /// The persistent managers that "Logo" holds (DontDestroyOnLoad in their Awake). A scene started directly, as the
    /// editor plays any scene, gets them too when they are not there yet.
    /// </summary>
    static void Persistent()
    {
        // GameEventManagerIc stands for the whole set: if it is found, none of the managers below
        // is built again. This keeps a scene loaded after "Logo" from getting duplicates. The
        // check depends on the managers surviving scene loads.
        if (Object.FindObjectOfType<GameEventManagerIc>() != null) { return; }
        Build.Go("GameEventManager").AddComponent<GameEventManagerIc>();
        Build.Go("GameManager").AddComponent<GameManagerIc>();
        Build.Go("GameSceneLoader").AddComponent<GameSceneLoader>().HOGSceneNames = new string[] { HiddenObjectScene };
        Build.Go("LevelDataManager").AddComponent<LevelDataMananger>();
        MouseCursorManager lCursor = Build.Go("MouseCursorManager").AddComponent<MouseCursorManager>();
        // Both arrays have five slots. The loop below starts at 1, so slot 0 keeps a null texture,
        // and every hotspot stays at Vector2.zero.
        lCursor.MouseTextures = new Texture2D[5];
        lCursor.Hotspots = new Vector2[5];
        // Each texture is a blank 32x32 named after the MouseCursorId member with the same index.
        // For example, i = 2 gives the name of member 2.
        for (int i = 1; i < 5; i++) { lCursor.MouseTextures[i] = new Texture2D(32, 32) { name = ((MouseCursorManager.MouseCursorId)i).ToString() }; }
        GenLog lLog = Build.Go("GenLog").AddComponent<GenLog>();
        lLog.SaveLogToPersistentData = true;
        lLog.DisplayLevel = GenLog.LogType.Warning;
        Build.Go("LocalizationSettings").AddComponent<LocalizationSettings>();
        Build.Go("DialogSpawner").AddComponent<DialogSpawner>();
        TutorialScript lTutorial = Build.Go("TutorialScript").AddComponent<TutorialScript>();
        lTutorial.CircleIndicator = Build.Blank("CircleIndicator");
        lTutorial.LeftArrow = Build.Blank("LeftArrow");
        lTutorial.UpArrow = Build.Blank("UpArrow");
        lTutorial.RightArrow = Build.Blank("RightArrow");
        lTutorial.DownArrow = Build.Blank("DownArrow");
        Audio();
        SfxMusicHelper();
        Achievements();
    }

    /// <summary>
    /// PlaySfxMusicHelper's tables: all hidden objects found plays a sound; a level chosen to replay plays the loading
    /// music, which the level's start fades out as it fades "Loading" at the game's start.
    /// </summary>
    static void SfxMusicHelper()
    {
        PlaySfxMusicHelper lHelper = Build.Go("PlaySfxMusicHelper").AddComponent<PlaySfxMusicHelper>();
        // A single entry each: the "HOGObjectsAllFound" event plays the sfx "sfx_magic_happens",
        // and "StartPlayingLevel" plays the music "Loading".
        lHelper.mSfxVec = new[] { new PlaySfxMusicHelper.PlayInfo { mType = PlaySfxMusicHelper.PlayType.Sfx, mEventToListen = "HOGObjectsAllFound", mToPlay = "sfx_magic_happens" } };
        lHelper.mMusicVec = new[] { new PlaySfxMusicHelper.PlayInfo { mType = PlaySfxMusicHelper.PlayType.Music, mEventToListen = "StartPlayingLevel", mToPlay = "Loading" } };
    }

    /// <summary>
    /// Music ids. Audio turns each one into a 60-second blank clip in the Music group, so these
    /// names must match the ids the game asks AudioManager to play.
    /// </summary>
    static readonly string[] sMusic =
    {
        "Loading", "menu", "map", "village", "GodRoom", "credits", "cutscene", "conversation", "VictoryMusic", "hog", "jigsaw",
        "GameMusic1", "GameMusic2", "GameMusic3", "GameMusic4",
    };

    /// <summary>AudioManager with its mixer groups (Music, Sfx, AmbientMusic, UI, Voice) and blank clips named by the ids the code plays.</summary>
    static void Audio()
    {
        AudioManager lAudio = Build.Go("AudioManager").AddComponent<AudioManager>();
        AudioMixer lMixer = new AudioMixer { name = "MainMixer" };
        lAudio.mMixer = lMixer;
        List<AudioClip> lSfx = new List<AudioClip>(), lUi = new List<AudioClip>(), lVoice = new List<AudioClip>(), lMusic = new List<AudioClip>();
        // SfxIds is declared below this method. This still works because static readonly fields
        // are initialised before any static method of the class runs.
        foreach (string lId in sMusic) { lMusic.Add(Build.Clip(lId, 60f)); }
        // Ids are routed by prefix. "ui_button_click_big" and "ui_sfx_vol_test" go to UI,
        // "voice_game_over" goes to Voice, and anything else, such as "sfx_bomb", goes to Sfx.
        // Each of these clips is 1 second long.
        foreach (string lId in SfxIds) { (lId.StartsWith("ui_") ? lUi : lId.StartsWith("voice_") ? lVoice : lSfx).Add(Build.Clip(lId, 1f)); }
        string[] lGroups = { "Music", "Sfx", "AmbientMusic", "UI", "Voice" };
        // lClips matches lGroups index for index. AmbientMusic gets an empty list, so its group
        // has no clips.
        List<AudioClip>[] lClips = { lMusic, lSfx, new List<AudioClip>(), lUi, lVoice };
        lAudio.mAudioMixerData = new AudioMixerDataIc[lGroups.Length];
        for (int i = 0; i < lGroups.Length; i++)
        {
            // Each entry is built from its group name. For "Music" this gives the mixer group
            // "Music" and the exposed volume variable "MusicVolume".
            lAudio.mAudioMixerData[i] = new AudioMixerDataIc
            {
                mName = lGroups[i],
                mMixerGroup = new AudioMixerGroup { name = lGroups[i] },
                mExposedVolVariableName = lGroups[i] + "Volume",
                mAudioClips = lClips[i].ToArray(),
            };
        }
    }

    static readonly string[] SfxIds =
    {
        "sfx_LevelComplete", "sfx_MagicBuildingRepair", "sfx_ObjectPickup", "sfx_achievement_appears", "sfx_activate_trident",
        "sfx_board_slidein", "sfx_board_slideout", "sfx_bomb", "sfx_bomb_big", "sfx_cannot_do", "sfx_colour_destroyer",
        "sfx_combine1", "sfx_combine2", "sfx_combine3", "sfx_combine_all", "sfx_combine_anystone", "sfx_combine_chain1",
        "sfx_combine_chain2", "sfx_combine_chain3", "sfx_dialog_appears_whoosh", "sfx_dialog_disappears_whoosh",
        "sfx_door_opens", "sfx_fill_bar", "sfx_fireworks_explo_1", "sfx_fireworks_explo_2", "sfx_fireworks_launch",
        "sfx_footsteps_ground", "sfx_game_over", "sfx_gem_clicked", "sfx_help_balloon_popup", "sfx_jigsaw_click",
        "sfx_jigsaw_drop", "sfx_jigsaw_grab", "sfx_jigsaw_placesuccess", "sfx_level_start", "sfx_level_stats_fadein",
        "sfx_level_stats_fadeout", "sfx_magic_01", "sfx_magic_dust", "sfx_magic_happens", "sfx_magical_hit", "sfx_max_chain",
        "sfx_menu_bar_slides_in", "sfx_score_scroll", "sfx_shine_swoosh", "sfx_shuffle_charged", "sfx_shuffle_clicked",
        "sfx_shuffle_used", "sfx_slider_move_failed", "sfx_spear_launch", "sfx_spearthrower_triggered",
        "sfx_square_flipped_destroyer", "sfx_star_appears", "sfx_stone_unchained", "sfx_swap_failed", "sfx_trident_charged",
        "sfx_trident_destroys_stone", "sfx_village_earthquake", "sfx_whoosh_small", "ui_button_click_big",
        "ui_button_click_small", "ui_check_box_click", "ui_dialog_advance", "ui_sfx_vol_test", "voice_game_over",
        "voice_level_complete", "voice_cutscene_01", "voice_outcome_01", "voice_outcome_02",
    };

    /// <summary>PlrAchievementsManager with the 14 achievements' ids, name and description terms, icons and popup prefab.</summary>
    static void Achievements()
    {
        PlrAchievementsManager lAch = Build.Go("PlrAchievementsManager").AddComponent<PlrAchievementsManager>();
        // The array size comes from the enum's AchievementCount member, so every index below
        // AchievementCount maps to an achievement id.
        int lCount = (int)PlrAchievementsManager.AchievementIDs.AchievementCount;
        lAch.mAchievementIDs = new string[lCount];
        lAch.mAchievementNames = new string[lCount];
        lAch.mAchievementDescs = new string[lCount];
        lAch.mAchieveImg = new Sprite[lCount];
        for (int i = 0; i < lCount; i++)
        {
            // Casting the index back to the enum and taking ToString gives the member's name as
            // the id.
            string lId = ((PlrAchievementsManager.AchievementIDs)i).ToString();
            lAch.mAchievementIDs[i] = lId;
            // For an id X, this builds the term "ACH_X" for the name, "ACH_X_Desc" for the
            // description, and the sprite "Achievement_X". All four arrays share the index.
            lAch.mAchievementNames[i] = "ACH_" + lId;
            lAch.mAchievementDescs[i] = "ACH_" + lId + "_Desc";
            lAch.mAchieveImg[i] = Build.Blank("Achievement_" + lId);
        }
        lAch.PrefabInGameAchievementDisplay = Prefabs.InGameAchievement();
    }
}
