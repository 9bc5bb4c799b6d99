/*
 * Builds four scenes in code (Tower, Cutscene, EndScene and Credits) by creating objects through
 * the Build helpers, adding components and filling their fields and button callbacks directly.
 * LevelChooser, Line and FadingText return pieces that the scene methods plug into their handlers.
 * Objects that start hidden are fully wired first and only then given alpha 0 or set inactive, so
 * the components already hold references to them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// "Tower": TowerSceneManager with its level text, the 7 buttons (named after ButtonIds, wired to OnButtonPress),
    /// the options and achievements panels, the replay chooser and the level fader; the cloud spawner.
    /// </summary>
    static void Tower()
    {
        // Each of the four scene builders here opens with these two calls, in this order, before
        // building anything else.
        Build.MainCamera();
        Persistent();
        GameObject lClouds = Build.Go("Clouds");
        TowerCloudSpawner lSpawner = Build.Go("CloudSpawner").AddComponent<TowerCloudSpawner>();
        GameObject lCloud = Build.Prefab("Cloud");
        Build.SpriteOn(lCloud, "Cloud", 256f);
        // The one-entry array is the only cloud prefab the spawner is given, and CloudParent is
        // the Clouds object created above.
        lSpawner.PrefabCloudSpawners = new GameObject[] { lCloud };
        lSpawner.CloudParent = lClouds;
        lSpawner.CloudSpawnTime = 3f;
        lSpawner.PreSpawn = 2;

        Transform lUi = Build.Canvas().transform;
        TowerSceneManager lManager = Build.Ui("TowerSceneManager", lUi, 0, 0, 1920, 1080).AddComponent<TowerSceneManager>();
        GameObject lLevelText = Build.Ui("TextCurLevel", lUi, 0, 460, 600, 80);
        lLevelText.AddComponent<TextMeshProUGUI>();
        lLevelText.AddComponent<CanvasGroup>();
        // lX and lY are parallel arrays indexed by ButtonIds value, so button i sits at (lX[i],
        // lY[i]). For example, index 0 is at (860, 100) and index 2 is at (-860, -460). Their
        // length sets how many buttons are built, so both arrays must grow together with the enum.
        float[] lX = { 860, 860, -860, -700, -540, 0, 200 };
        float[] lY = { 100, -100, -460, -460, -460, -460, -460 };
        lManager.mButtons = new TowerButtons[lX.Length];
        for (int i = 0; i < lX.Length; i++)
        {
            // The lambda needs its own copy of the index. A for loop has a single variable i, so
            // capturing i directly would make every button pass 7 once the loop ends.
            int lId = i;
            Button lButton = Build.Button(((TowerSceneManager.ButtonIds)i).ToString(), lUi, () => lManager.OnButtonPress(lId), lX[i], lY[i]);
            CanvasGroup lGroup = lButton.gameObject.AddComponent<CanvasGroup>();
            // Every button starts invisible, and its CanvasGroup is stored in TowerButtons for the
            // manager.
            lGroup.alpha = 0f;
            lManager.mButtons[i] = new TowerButtons { mRectTransform = (RectTransform)lButton.transform, mCanvasGroup = lGroup, mButton = lButton };
        }
        // Only the entry at ButtonPlay's index gets a MainButton component.
        TowerButtons lPlay = lManager.mButtons[(int)TowerSceneManager.ButtonIds.ButtonPlay];
        lPlay.mMainButton = lPlay.mButton.gameObject.AddComponent<MainButton>();

        PanelAchievements lAchievements = Prefabs.AchievementsPanel(lUi);
        // The fourth entry is element 2 of the achievements panel's own mUIObjects rather than a
        // new object, and the replay chooser comes last.
        lManager.mUIObjs = new GameObject[]
        {
            lLevelText, Prefabs.OptionsPanel(lUi).gameObject, lAchievements.gameObject, lAchievements.mUIObjects[2], LevelChooser(lUi),
        };
        lManager.mLevelFader = Fader(lUi, "LevelFader");
        // The fader is assigned before it is deactivated, so the manager keeps its reference while
        // it is hidden.
        lManager.mLevelFader.gameObject.SetActive(false);
    }

    /// <summary>The replay chooser: FadeCanvasGroupPanel (itself, its main dialog) and UILevelChooseDialog with its button prefab.</summary>
    static GameObject LevelChooser(Transform pUi)
    {
        // The full-screen panel is the chooser's root; the 900x600 main dialog is a child of it.
        GameObject lPanel = Build.Ui("PanelLevelChooser", pUi, 0, 0, 1920, 1080);
        lPanel.AddComponent<CanvasGroup>();
        GameObject lMain = Build.Ui("MainDialog", lPanel.transform, 0, 0, 900, 600);
        Build.Image(lMain, "LevelChooserDialog");
        UILevelChooseDialog lChooser = lPanel.AddComponent<UILevelChooseDialog>();
        GameObject lButtons = Build.Ui("LevelButtons", lMain.transform, 0, 40, 800, 400);
        // The grid lays out the spawned level buttons with 20-pixel gaps inside the 800x400 area.
        lButtons.AddComponent<GridLayoutGroup>().spacing = new Vector2(20f, 20f);
        lChooser.mButtonParent = lButtons.transform;
        Build.Button("ButtonCloseChooser", lMain.transform, lChooser.OnButtonClose, 0, -250);
        // The template gets an image, a Button and a child "Text" before it is handed to the
        // chooser as mLevelButtonPrefab.
        GameObject lPrefab = Build.Prefab("LevelButton", true);
        Build.Image(lPrefab, "LevelButton");
        lPrefab.AddComponent<Button>();
        Build.Text("Text", lPrefab.transform);
        lChooser.mLevelButtonPrefab = lPrefab;
        // The fade component controls two objects: the panel itself and its main dialog.
        lPanel.AddComponent<FadeCanvasGroupPanel>().mUIObjects = new GameObject[] { lPanel, lMain };
        // The panel is returned inactive, and Tower adds it to mUIObjs last.
        lPanel.SetActive(false);
        return lPanel;
    }

    /// <summary>
    /// "Cutscene": the start cutscene's lines in CutsceneDataMain (group 0), the text that fades them in, the walker the
    /// lines' actions move, the fader (black at the start) and the input handler that lets a click or Escape advance.
    /// </summary>
    static void Cutscene()
    {
        Build.MainCamera();
        Persistent();
        CutsceneDataMain lData = Build.Go("CutsceneData").AddComponent<CutsceneDataMain>();
        lData.Cutscenes = new CutsceneDataMain.CutsceneDataGroup[]
        {
            new CutsceneDataMain.CutsceneDataGroup
            {
                // This is one group (index 0) of three lines, and each line carries exactly one
                // walker action.
                mCutsceneDatas = new CutsceneDataMain.CutsceneData[]
                {
                    Line("Narrator", "Cutscene_Start_01", "voice_cutscene_01", 0f, "before_fadein"),
                    Line("Hero", "Cutscene_Start_02", "", 3f, "before_startwalk"),
                    Line("Narrator", "Cutscene_Start_03", "", 0f, "after_endwalk"),
                },
            },
        };

        GameObject lWalker = Build.Go("Walker", null, -500f, -340f);
        // The walker's sprite starts at alpha 0, so it is invisible at its start point (-500,
        // -340).
        Build.SpriteOn(lWalker, "Walker_0").color = new Color(1f, 1f, 1f, 0f);
        ManWalking lWalking = lWalker.AddComponent<ManWalking>();
        lWalking.WalkingSprites = Build.Blanks("Walker", 4);
        // The path has three points from x -250 to 250, rising from y -320 to -290.
        lWalking.WalkPath = new Vector3[] { new Vector3(-250f, -320f, 0f), new Vector3(0f, -300f, 0f), new Vector3(250f, -290f, 0f) };

        Transform lUi = Build.Canvas().transform;
        CutsceneHandler lHandler = Build.Go("CutsceneHandler").AddComponent<CutsceneHandler>();
        lHandler.mTextMesh = FadingText("CutsceneText", lUi, 0, -400).gameObject;
        lHandler.mWalker = lWalker;
        lHandler.mFader = Fader(lUi).gameObject;
        // The input handler gets its own object and no fields are set on it.
        Build.Go("CutsceneInputHandler").AddComponent<CutsceneInputHandler>();
    }

    /// <summary>
    /// Each walker action string becomes an Action whose mActionData is "walker". For example,
    /// Line("Hero", ..., 3f, "before_startwalk") gives one Action {before_startwalk, walker} and
    /// the speaker sprite Blank("Speaker_Hero"). Calling it with no actions gives an empty array.
    /// </summary>
    static CutsceneDataMain.CutsceneData Line(string pSpeaker, string pTextId, string pVoice, float pDelay, params string[] pWalkerActions)
    {
        CutsceneDataMain.Action[] lActions = new CutsceneDataMain.Action[pWalkerActions.Length];
        for (int i = 0; i < lActions.Length; i++) { lActions[i] = new CutsceneDataMain.Action { mAction = pWalkerActions[i], mActionData = "walker" }; }
        return new CutsceneDataMain.CutsceneData
        {
            mSpeakerImg = Build.Blank("Speaker_" + pSpeaker), mSpeaker = pSpeaker, mTextID = pTextId, mVoiceover = pVoice,
            mTimeDelay = pDelay, mActions = lActions,
        };
    }

    /// <summary>A UI TextMesh Pro text, transparent until FadeTmProText fades it in.</summary>
    static FadeTmProText FadingText(string pName, Transform pParent, float pX, float pY)
    {
        GameObject lGo = Build.Ui(pName, pParent, pX, pY, 1200, 100);
        // The text starts as white with alpha 0.
        lGo.AddComponent<TextMeshProUGUI>().color = new Color(1f, 1f, 1f, 0f);
        return lGo.AddComponent<FadeTmProText>();
    }

    /// <summary>
    /// "EndScene": EndSceneHandler with the god glow, three headings, two choices (buttons "Choice0", "Choice1" wired to
    /// ChoiceTaken), the final dialog with each choice's outcome and voice, the particles and the fader.
    /// </summary>
    static void EndScene()
    {
        Build.MainCamera();
        Persistent();
        Transform lUi = Build.Canvas().transform;
        EndSceneHandler lHandler = Build.Go("EndSceneHandler").AddComponent<EndSceneHandler>();
        lHandler.mGodGlow = Build.Image(Build.Ui("GodGlow", lUi, 0, 200, 800, 800), "GodGlow");
        // The glow image is fully transparent at first.
        lHandler.mGodGlow.color = new Color(1f, 1f, 1f, 0f);
        lHandler.mHeadingText = FadingText("HeadingText", lUi, 0, 300);
        lHandler.mHeadingTextLoc = new string[] { "EndScene_Heading_01", "EndScene_Heading_02", "EndScene_Heading_03" };

        GameObject lChoices = Build.Ui("ChoiceButtons", lUi, 0, -200, 1200, 200);
        lHandler.mChoiceButtons = lChoices.AddComponent<CanvasGroup>();
        lHandler.mChoiceButtons.alpha = 0f;
        lHandler.mChoicesText = new FadeTmProText[2];
        for (int i = 0; i < 2; i++)
        {
            // The index is copied for the same capture reason as in Tower. The buttons land at x
            // -300 + 600 * i, so -300 for choice 0 and 300 for choice 1.
            int lIx = i;
            Button lButton = Build.Button("Choice" + i, lChoices.transform, () => lHandler.ChoiceTaken(lIx), -300 + 600 * i, 0);
            // Each choice's fading text is a child of its button, centred on it.
            lHandler.mChoicesText[i] = FadingText("ChoiceText" + i, lButton.transform, 0, 0);
        }
        lHandler.mChoicesTextLoc = new string[] { "EndScene_Choice_01", "EndScene_Choice_02" };
        lChoices.SetActive(false);

        GameObject lFinal = Build.Ui("FinalDialogBox", lUi, 0, 0, 1200, 500);
        lHandler.mFinalDialogBox = lFinal.AddComponent<CanvasGroup>();
        lHandler.mFinalDialogBox.alpha = 0f;
        lHandler.mOutcomeText = FadingText("OutcomeText", lFinal.transform, 0, 50);
        lHandler.mAnywhereContinue = FadingText("AnywhereContinue", lFinal.transform, 0, -200);
        // Both arrays hold two entries in choice order, so choice 1 pairs with
        // "EndScene_Outcome_02" and "voice_outcome_02".
        lHandler.mOutcomeTextLoc = new string[] { "EndScene_Outcome_01", "EndScene_Outcome_02" };
        lHandler.mOutcomeStrs = new string[] { "voice_outcome_01", "voice_outcome_02" };
        lHandler.mAnywhereContTextLoc = "EndScene_ClickToContinue";
        lFinal.SetActive(false);

        // The particle system is added to a plain object with no other setup.
        lHandler.mWinPsys = Build.Go("WinParticles").AddComponent<ParticleSystem>();
        lHandler.mMainFader = Fader(lUi);
    }

    /// <summary>"Credits": the credits panel (its height is the scroll length) scrolled by Credits, and the fader.</summary>
    static void Credits()
    {
        Build.MainCamera();
        Persistent();
        Canvas lCanvas = Build.Canvas();
        Credits lCredits = Build.Go("Credits").AddComponent<Credits>();
        // The scroll speed is set to 200.
        lCredits.Speed = 200f;
        // The 2400-tall panel starts at y -1100, so most of it lies below the centre of the
        // 1080-high screen.
        GameObject lPanel = Build.Ui("CreditsPanel", lCanvas.transform, 0, -1100, 1200, 2400);
        string[] lLines = { "Credits_Title", "Credits_Design", "Credits_Programming", "Credits_Art", "Credits_Music", "Credits_Thanks" };
        // The lines are spaced 400 apart from y 1000 downwards: i = 0 is at 1000 and i = 5 is at
        // -1000, covering 2000 of the panel's 2400 height. Each line's name is also passed as its
        // text.
        for (int i = 0; i < lLines.Length; i++) { Build.Text(lLines[i], lPanel.transform, lLines[i], 0, 1000 - 400 * i); }
        lCredits.CreditsPanel = lPanel;
        // The scaler comes from the canvas built above.
        lCredits.CanvasSclr = lCanvas.GetComponent<CanvasScaler>();
        lCredits.FadeToBlackPanel = Fader(lCanvas.transform).gameObject;
    }
}
