using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    /// <summary>The village buildings, in building ID order (Assets/Resources/TowerRepairInfo.json has one entry each).</summary>
    static readonly string[] sVillageBuildings = { "Forge", "Temple" };

    /// <summary>
    /// "Village": VillageScreen with its 18 UI elements (VillageScreen.UIIDs order), the buildings, the repair panel and
    /// TowerRepairManager, the story panel (Cutscenes, DialogTextDisplay, VillageStoryPanel, ScreenShakerUI), the level
    /// info panel and the achievements panel.
    /// </summary>
    static void Village()
    {
        StartedDirectly();
        Transform lCanvas = Build.Canvas().transform;
        GameObject lScreenGo = Build.Ui("VillageScreen", lCanvas, 0, 0, 1920, 1080);
        VillageScreen lScreen = lScreenGo.AddComponent<VillageScreen>();
        GameObject[] lUi = new GameObject[18];
        lScreen.mUIElements = lUi;

        GameObject lBase = lUi[13] = Build.Ui("PanelVillageBase", lScreenGo.transform, 0, 0, 1920, 1080);
        int lCount = sVillageBuildings.Length;
        lScreen.mVillageBuildings = new GameObject[lCount];
        for (int i = 0; i < lCount; i++)
        {
            string lName = sVillageBuildings[i];
            GameObject lBuildingGo = Build.Ui(lName, lBase.transform, -400 + 800 * i, -100, 300, 200);
            Build.Image(lBuildingGo);
            VillageBuilding lBuilding = Build.Ui(lName + "Building", lBuildingGo.transform).AddComponent<VillageBuilding>();
            lBuilding.BuildingID = i;
            lBuilding.BuildingName = lName;
            lBuilding.InfoPanel = Build.Ui("InfoPanel", lBuilding.transform, 0, 120, 200, 40);
            lBuilding.InfoPanel.AddComponent<CanvasGroup>().alpha = 0f;
            lBuilding.InfoPanel.SetActive(false);
            lBuilding.ParticleGroupObj = Build.Go("RepairParticles", lBuilding.transform);
            lBuilding.ParticleGroupObj.AddComponent<UIParticleGroup>().mUIParticles = new[] { Particles("Sparkles", lBuilding.ParticleGroupObj.transform) };
            lBuilding.BuildingButton = Build.Button(lName + "Button", lBuilding.transform, null);
            lScreen.mVillageBuildings[i] = lBuildingGo;
        }
        lScreen.RepairLevelZeroImages = Build.Blanks("BuildingRuined", lCount);
        lScreen.RepairLevelOneImages = Build.Blanks("BuildingHalfRepaired", lCount);
        lScreen.SpriteTransparent = Build.Blank("Transparent");
        Build.Go("TowerRepairManager").AddComponent<TowerRepairManager>().mVillageBuildings = lScreen.mVillageBuildings;

        // The menu bar slides down from mPosStart to mPosEnd; its buttons send the leave event when pointed at.
        lScreen.mPosStart = new Vector2(0, 640);
        lScreen.mPosEnd = new Vector2(0, 490);
        GameObject lMenu = lUi[4] = Build.Ui("VillageMenuPanel", lScreenGo.transform, 0, 640, 1920, 100);
        string[] lButtons = { "MainMenu", "Achievements", "Map" };
        for (int i = 0; i < lButtons.Length; i++)
        {
            int lId = i;
            lUi[i] = Build.Button(lButtons[i], lMenu.transform, () => lScreen.OnButtonPress(lId), -800 + 200 * i).gameObject;
            lUi[i].AddComponent<VillageButton>();
        }
        lUi[11] = Build.Button("Play", lMenu.transform, () => lScreen.OnButtonPress(11), 800).gameObject;
        lUi[11].AddComponent<VillageButton>();
        string[] lCounters = { "Gold", "Iron", "Wood", "Stone" };
        for (int i = 0; i < lCounters.Length; i++)
        {
            lUi[7 + i] = Build.Ui(lCounters[i] + "Count", lMenu.transform, -100 + 150 * i, 0, 140, 50);
            Build.Text(lCounters[i] + "CountText", lUi[7 + i].transform, "0");
        }

        lUi[3] = RepairPanel(lScreenGo.transform);
        lUi[14] = LevelInfo(lScreenGo.transform, out Transform lInfoDialog);
        lUi[15] = Build.Button("Start", lInfoDialog, () => lScreen.OnButtonPress(15), 0, -200).gameObject;
        lUi[12] = StoryPanel(lScreenGo.transform, lBase, lUi[14]);
        lUi[6] = Prefabs.AchievementsPanel(lScreenGo.transform).gameObject;
        lUi[17] = Particles("ParticleOverlay", lScreenGo.transform).gameObject;
        lUi[5] = Fader(lCanvas, "FadeToBlackPanel").gameObject;
    }

    /// <summary>
    /// "LevelMap": MapMenu with its 21 UI elements (MapMenu.UIIDs order): menu buttons, the ten area buttons with their
    /// flags, the level chooser (LevelButtonSpawner with its page and level button prefabs), the level info panel with
    /// its two start buttons and the achievements panel.
    /// </summary>
    static void LevelMap()
    {
        StartedDirectly();
        Transform lCanvas = Build.Canvas().transform;
        GameObject lMapGo = Build.Ui("MapMenu", lCanvas, 0, 0, 1920, 1080);
        MapMenu lMap = lMapGo.AddComponent<MapMenu>();
        GameObject[] lUi = new GameObject[21];
        lMap.mUIElements = lUi;
        lMap.mPosStart = new Vector2(-1100, 0);
        lMap.mPosEnd = new Vector2(-860, 0);

        GameObject lBg = lUi[5] = Build.Ui("PanelMapBG", lMapGo.transform, 0, 0, 1920, 1080);
        Build.Image(lBg, "Map");
        GameObject lMenu = lUi[4] = Build.Ui("PanelMapMenu", lMapGo.transform, -1100, 0, 200, 1080);
        string[] lButtons = { "MainMenu", "Village", "Play" };
        for (int i = 0; i < lButtons.Length; i++)
        {
            int lId = i;
            lUi[i] = Build.Button(lButtons[i], lMenu.transform, () => lMap.OnButtonClick(lId), 0, 300 - 100 * i).gameObject;
        }
        lUi[16] = Build.Button("Achievements", lMenu.transform, () => lMap.OnButtonClick(16), 0, 0).gameObject;

        // The level chooser: its dialog (AllLevelsPanel) opens on an area button; pages of level buttons go under "Levels".
        GameObject lAll = Build.Ui("AllLevelsPanel", lMapGo.transform, 0, 0, 1920, 1080);
        GameObject lDialog = Build.Ui("LevelsDialog", lAll.transform, 0, 0, 800, 600);
        LevelButtonSpawner lSpawner = Build.Ui("Levels", lDialog.transform, 0, 0, 752, 400).AddComponent<LevelButtonSpawner>();
        lSpawner.AllLevelsPanel = lAll.AddComponent<CanvasGroup>();
        lSpawner.AllLevelsPanel.alpha = 0f;
        lSpawner.DialogBase = lDialog;
        lSpawner.MapMenuObj = lMap;
        lSpawner.MainLevelText = Build.Text("AreaName", lDialog.transform, "", 0, 260);
        lSpawner.MainLevelNames = new string[10];
        for (int i = 0; i < 10; i++) { lSpawner.MainLevelNames[i] = "Area " + (i + 1); }
        lSpawner.mScrollButtons = new[]
        {
            Build.Button("ScrollLeft", lDialog.transform, lSpawner.OnScrollLeft, -350, 0),
            Build.Button("ScrollRight", lDialog.transform, lSpawner.OnScrollRight, 350, 0),
        };
        Build.Button("CloseLevels", lDialog.transform, lSpawner.OnClickClosePanel, 350, 260);
        GameObject lPage = Build.Prefab("MainLevelPanel", true);
        Build.Ui("Content", Build.Ui("Viewport", lPage.transform, 0, 0, 752, 400).transform, 0, 0, 752, 400);
        lSpawner.MainLevelPanel = lPage;
        GameObject lLevel = Build.Prefab("LevelButton", true);
        Build.Image(lLevel, "LevelButton");
        lLevel.AddComponent<Button>();
        LevelButton lLevelButton = lLevel.AddComponent<LevelButton>();
        lLevelButton.mLevelText = Build.Text("Number", lLevel.transform);
        lLevelButton.mStarImages = new Image[3];
        for (int i = 0; i < 3; i++) { lLevelButton.mStarImages[i] = Build.Image(Build.Ui("Star" + i, lLevel.transform, -30 + 30 * i, -40, 24, 24), "Star"); }
        lLevel.AddComponent<NamedByNumber>();
        lSpawner.EachLevelGameObject = lLevel;
        lAll.SetActive(false);

        // The ten area buttons (world order): each opens its page of levels and has a flag shown on the area in progress.
        for (int i = 0; i < 10; i++)
        {
            int lPageIx = i;
            GameObject lArea = lUi[6 + i] = Build.Button("Area" + i, lBg.transform, () => lSpawner.OnClickMainLevelButton(lPageIx), -700 + 150 * i, -300 + 60 * i).gameObject;
            GameObject lFlag = Build.Ui("ImageFlag", lArea.transform, 0, 50, 40, 40);
            Build.Image(lFlag);
            lFlag.AddComponent<CanvasGroup>().alpha = 0f;
            lFlag.AddComponent<SimpleAnimImage>().mSprArray = Build.Blanks("Flag", 2, 40f);
        }

        lUi[18] = LevelInfo(lMapGo.transform, out Transform lInfoDialog);
        lUi[19] = Build.Button("StartTimed", lInfoDialog, () => lMap.OnButtonClick(19), -120, -200).gameObject;
        lUi[20] = Build.Button("StartTimeless", lInfoDialog, () => lMap.OnButtonClick(20), 120, -200).gameObject;
        lUi[17] = Prefabs.AchievementsPanel(lMapGo.transform).gameObject;
        lUi[3] = Fader(lCanvas, "FadeToBlackPanel").gameObject;
    }

    /// <summary>
    /// The persistent managers, and what the scenes before would have loaded when the scene is started directly (as the
    /// editor plays it): the level set and the current profile's save.
    /// </summary>
    static void StartedDirectly()
    {
        if (Object.FindObjectOfType<GameEventManagerIc>() != null) { return; }
        Persistent();
        Build.Go("EditorPlayStart").AddComponent<EditorPlayStart>();
    }

    /// <summary>A UI particle system (with its ParticleSystem) that Play/Stop drive.</summary>
    static UIParticleSystem Particles(string pName, Transform pParent)
    {
        GameObject lGo = Build.Ui(pName, pParent);
        lGo.AddComponent<ParticleSystem>();
        return lGo.AddComponent<UIParticleSystem>();
    }

    /// <summary>TowerRepairPanel (inactive until a building is pointed at): close, main dialog, "resources needed" text, the building text, the four costs, the repair button.</summary>
    static GameObject RepairPanel(Transform pParent)
    {
        GameObject lGo = Build.Ui("RepairPanel", pParent, 0, 0, 500, 400);
        lGo.AddComponent<CanvasGroup>();
        TowerRepairPanel lPanel = lGo.AddComponent<TowerRepairPanel>();
        GameObject lMain = Build.Ui("RepairDialog", lGo.transform, 0, 0, 500, 400);
        lPanel.mUIObjects = new[]
        {
            Build.Button("CloseRepair", lMain.transform, () => lPanel.OnButtonPressed(0), 220, 180).gameObject, lMain,
            Build.Text("RequiredResources", lMain.transform, "", 0, 60).gameObject,
        };
        lPanel.BuildingNameText = Build.Text("BuildingName", lMain.transform, "", 0, 140);
        string[] lResources = { "Gold", "Iron", "Wood", "Stone" };
        lPanel.ResourcesCountText = new Text[4];
        for (int i = 0; i < 4; i++) { lPanel.ResourcesCountText[i] = Build.Text(lResources[i] + "Needed", lMain.transform, "", -180 + 120 * i, 0); }
        lPanel.RepairButton = Build.Button("RepairButton", lMain.transform, null, 0, -140);
        Build.Text("RepairButtonText", lPanel.RepairButton.transform);
        lPanel.mColors = new[] { new Color(0f, 1f, 0f, 1f), Color.white, new Color(1f, 0f, 0f, 1f), new Color(1f, 1f, 0f, 1f) };
        lGo.SetActive(false);
        return lGo;
    }

    /// <summary>
    /// LevelInfoPanel (inactive until opened) with its 20 objects in UIObjIDs order and a close button; pDialog is the
    /// dialog box, where the scene adds its start buttons.
    /// </summary>
    static GameObject LevelInfo(Transform pParent, out Transform pDialog)
    {
        GameObject lGo = Build.Ui("LevelInfoPanel", pParent, 0, 0, 1920, 1080);
        lGo.AddComponent<CanvasGroup>().alpha = 0f;
        LevelInfoPanel lPanel = lGo.AddComponent<LevelInfoPanel>();
        lPanel.TileSprite = Build.Blank("Tile");
        Transform lDialog = pDialog = Build.Ui("LevelInfoDialog", lGo.transform, 0, 0, 700, 500).transform;
        GameObject[] lObjs = new GameObject[20];
        lObjs[0] = Build.Text("MovesLeft", lDialog, "", -200, 100).gameObject;
        lObjs[1] = Build.Text("MovesLeftNumber", lDialog, "", 0, 100).gameObject;
        for (int i = 0; i < 4; i++)
        {
            lObjs[10 + i] = Build.Ui("PanelGoal" + i, lDialog, -225 + 150 * i, 0, 140, 80);
            lObjs[10 + i].AddComponent<CanvasGroup>();
            lObjs[6 + i] = Build.Ui("GoalImage" + i, lObjs[10 + i].transform, 0, 20, 40, 40);
            Build.Image(lObjs[6 + i]);
            lObjs[2 + i] = Build.Text("GoalCount" + i, lObjs[10 + i].transform, "", 0, -20).gameObject;
        }
        lObjs[14] = Build.Text("LoseCondition", lDialog, "", -150, -100).gameObject;
        lObjs[15] = Build.Text("WinCondition", lDialog, "", 0, 60).gameObject;
        lObjs[16] = lDialog.gameObject;
        lObjs[17] = Build.Text("LoseParamText", lDialog, "", 0, -100).gameObject;
        lObjs[18] = Build.Text("LoseParamNumber", lDialog, "", 150, -100).gameObject;
        lObjs[19] = Build.Text("LevelHeading", lDialog, "", 0, 200).gameObject;
        lPanel.UIObjs.AddRange(lObjs);
        Build.Button("CloseLevelInfo", lDialog, () => lPanel.OnButtonClick(0), 320, 220);
        lGo.SetActive(false);
        return lGo;
    }

    /// <summary>
    /// The story panel (inactive until a story is due): Cutscenes with the village's story data, VillageStoryPanel, the
    /// shaker of the village base, and DialogTextDisplay with its 7 objects (DialogTextDisplay.UIIDs order).
    /// </summary>
    static GameObject StoryPanel(Transform pParent, GameObject pVillageBase, GameObject pLevelInfo)
    {
        GameObject lGo = Build.Ui("PanelStory", pParent, 0, 0, 1920, 1080);
        GameObject lDialog = Build.Ui("StoryDialog", lGo.transform, 0, -300, 1400, 360);
        lDialog.AddComponent<CanvasGroup>().alpha = 0f;
        lGo.AddComponent<VillageStoryPanel>().Dialog = lDialog;
        lGo.AddComponent<ScreenShakerUI>().mUIObjs = new[] { pVillageBase };
        DialogTextDisplay lDisplay = lDialog.AddComponent<DialogTextDisplay>();
        lDisplay.TransparentSprite = Build.Blank("Transparent");
        lDisplay.TextPosSmall = new Vector3(100, 0, 0);
        lDisplay.TextPosBig = new Vector3(0, 0, 0);
        GameObject lPanelDlg = Build.Ui("PanelDlg", lDialog.transform, 0, 0, 1400, 360);
        lPanelDlg.AddComponent<CanvasGroup>();
        GameObject lSpeakerFrame = Build.Ui("SpeakerFrame", lDialog.transform, -550, 0, 220, 220);
        lSpeakerFrame.AddComponent<CanvasGroup>();
        GameObject lSpeaker = Build.Ui("SpeakerImage", lSpeakerFrame.transform, 0, 0, 200, 200);
        Build.Image(lSpeaker);
        lDisplay.mUIObjects = new[]
        {
            lPanelDlg, lSpeaker, Build.Text("SpeakerName", lDialog.transform, "", -550, 140).gameObject,
            Build.Text("StoryText", lDialog.transform, "", 100, 0).gameObject,
            Build.Text("PressToContinue", lDialog.transform, "", 500, -150).gameObject,
            Build.Text("StoryTextBig", lDialog.transform, "", 0, 0).gameObject, lSpeakerFrame,
        };

        Cutscenes lCutscenes = lGo.AddComponent<Cutscenes>();
        lCutscenes.TransparentSprite = lDisplay.TransparentSprite;
        lCutscenes.mUIObjects = (GameObject[])lDisplay.mUIObjects.Clone();
        lCutscenes.mUIObjects[6] = lGo;
        lCutscenes.LevelInfoDialog = pLevelInfo;
        Sprite lElder = Build.Blank("VillageElder");
        lCutscenes.mCutsceneData = new[]
        {
            new CutsceneDataAk
            {
                mTriggerLevel = 0,
                mDialogs = new[]
                {
                    new DlgDataAk { mSpeakerImg = lElder, mSpeakerName = "Elder", mSpeechText = "Welcome to the village, <PLAYERNAME>.", mAction = "" },
                    new DlgDataAk { mSpeechText = "The ground shakes.", mAction = "shakescreen" },
                    new DlgDataAk { mSpeakerImg = lElder, mSpeakerName = "Elder", mSpeechText = "Go, the runes await.", mAction = "startgameonend" },
                },
            },
        };
        lGo.SetActive(false);
        return lGo;
    }
}

/// <summary>
/// What "Logo" and the main menu leave behind when a scene is played directly: the level set "ToG1" loaded and the
/// current profile's save loaded into GameManagerIc. Its Start runs after GameManagerIc's (which starts empty game data)
/// and before the scene's own scripts' Start.
/// </summary>
public class EditorPlayStart : MonoBehaviour
{
    void Start()
    {
        LevelDataMananger.LoadLevels("ToG1");
        GameManagerIc.SetLevelFilePath("ToG1");
        if (!string.IsNullOrEmpty(PlrProfileManager.GetCurrentProfile())) { GameManagerIc.LoadSaveGame(); }
    }
}

/// <summary>Names a spawned level button "Level&lt;n&gt;" after the number it shows, so that input lines can click it.</summary>
public class NamedByNumber : MonoBehaviour
{
    void Start()
    {
        name = "Level" + GetComponent<LevelButton>().mLevelText.text;
    }
}
