/*
 * Builds the "MainMenu" scene. MainMenuAK gets a 24-slot array of GameObjects, and every button,
 * image, particle system and panel is stored at its MainMenuAK.UIIDs index. The panels (profile,
 * options, achievements, the two choice panels) are built transparent and mostly inactive, and the
 * menu starts from a black fader. Button labels come from LocalizationHelper terms made by Label.
 * HelpIntro is built last, so it sits after the menu on the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    /// <summary>
    /// The button loop below uses this array by UIIDs value, from 0 to UIIDs.Exit. The names must
    /// therefore follow the UIIDs order, and Exit must not be above 7 or the index runs past the
    /// array.
    /// </summary>
    static readonly string[] sMenuButtons = { "ChangePlayer", "Play", "PlayZen", "MoreGames", "Options", "Achievements", "Credits", "Exit" };

    /// <summary>
    /// "MainMenu": MainMenuAK with its 24 elements in UIIDs order (buttons named after UIIDs, each calling
    /// OnButtonPress with its id; labels through LocalizationHelper), the profile, options and achievements panels,
    /// the fader, the two choice panels of a first Play, the first-name dialog prefab, and the game's introduction
    /// (HelpScript), which shows itself when the menu starts.
    /// </summary>
    static void MainMenu()
    {
        Build.MainCamera();
        Persistent();
        Transform lCanvas = Build.Canvas().transform;
        GameObject lMenuGo = Build.Ui("MainMenu", lCanvas, 0, 0, 1920, 1080);
        MainMenuAK lMenu = lMenuGo.AddComponent<MainMenuAK>();
        lMenu.mAddPlayerDialog = Prefabs.DialogTextEntry();
        // This must match MainMenuAK's element count. Slots are filled by UIIDs index, not in
        // order.
        GameObject[] lUi = new GameObject[24];
        lUi[MainMenuAK.UIIDs.BgImg] = Build.Ui("BgImg", lMenuGo.transform, 0, 0, 1920, 1080);
        Build.Image(lUi[MainMenuAK.UIIDs.BgImg], "MenuBackground");
        // MenuImage returns these three images transparent and at a tenth of their size, all at
        // the same point (0, 350).
        lUi[MainMenuAK.UIIDs.AngkorLogoBGStar1] = MenuImage("LogoBGStar1", lMenuGo.transform, 300, 300);
        lUi[MainMenuAK.UIIDs.AngkorLogoBGStar2] = MenuImage("LogoBGStar2", lMenuGo.transform, 300, 300);
        lUi[MainMenuAK.UIIDs.AngkorLogo] = MenuImage("GameLogo", lMenuGo.transform, 300, 300);
        for (int i = 0; i <= MainMenuAK.UIIDs.Exit; i++)
        {
            // The lambda captures lId, a fresh copy for each pass. Capturing i would make every
            // button report the value i has once the loop ends (Exit + 1).
            int lId = i;
            // Buttons stack downward 70 units apart: i = 0 at y 100, i = 7 at y -390.
            Button lButton = Build.Button(sMenuButtons[i], lMenuGo.transform, () => lMenu.OnButtonPress(lId), 0, 100 - 70 * i);
            // Only the PlayZen button starts visible. Every other button's CanvasGroup begins at
            // alpha 0.
            lButton.gameObject.AddComponent<CanvasGroup>().alpha = i == MainMenuAK.UIIDs.PlayZen ? 1f : 0f;
            // The label term is "UI_" plus the button name, for example "UI_Play".
            Label(lButton.transform, "UI_" + sMenuButtons[i]);
            lUi[i] = lButton.gameObject;
        }
        GameObject lShine = Build.Ui("Shine", lUi[MainMenuAK.UIIDs.Play].transform, 0, 0, 160, 50);
        Build.Image(lShine, "ButtonShine");
        // MainButton on Play holds the shine's CanvasGroup, which starts at alpha 0.
        MainButton lMainButton = lUi[MainMenuAK.UIIDs.Play].AddComponent<MainButton>();
        lMainButton.mShine = lShine.AddComponent<CanvasGroup>();
        lMainButton.mShine.alpha = 0f;
        UIAppstoreButton lStore = lUi[MainMenuAK.UIIDs.MoreGames].AddComponent<UIAppstoreButton>();
        lStore.WindowsAppstoreURL = "ms-windows-store://publisher/?name=Developer";
        // The MoreGames Button also calls UIAppstoreButton.OnClick, so a press reaches the store
        // button as well as the callback given to Build.Button.
        lUi[MainMenuAK.UIIDs.MoreGames].GetComponent<Button>().onClick.AddListener(lStore.OnClick);
        lUi[MainMenuAK.UIIDs.WelcomeText] = Build.Text("WelcomeText", lMenuGo.transform, "", 0, 200).gameObject;
        // Label names its text "Label", so the next line renames it to "VersionText". "1.0" is
        // passed as the format argument of the "UI_Version" term.
        lUi[MainMenuAK.UIIDs.VersionText] = Label(lMenuGo.transform, "UI_Version", "1.0").gameObject;
        lUi[MainMenuAK.UIIDs.VersionText].name = "VersionText";
        for (int i = 0; i < 4; i++)
        {
            GameObject lPsys = Build.Ui("Psys" + (i + 1), lMenuGo.transform, -600 + 400 * i, 300, 200, 200);
            lPsys.AddComponent<ParticleSystem>();
            lPsys.AddComponent<UIParticleSystem>();
            // Index mapping: i = 0, 1, 2 go to Psys1 + i, and i = 3 goes to Psys4. Psys1 to Psys3
            // must therefore be consecutive UIIDs values. The x positions run -600, -200, 200,
            // 600.
            lUi[i < 3 ? MainMenuAK.UIIDs.Psys1 + i : MainMenuAK.UIIDs.Psys4] = lPsys;
        }
        lUi[MainMenuAK.UIIDs.PanelProfile] = ProfilePanel(lCanvas).gameObject;
        lUi[MainMenuAK.UIIDs.PanelOptions] = Prefabs.OptionsPanel(lCanvas).gameObject;
        lUi[MainMenuAK.UIIDs.PanelAchievements] = Prefabs.AchievementsPanel(lCanvas).gameObject;
        PanelFadeToBlack lFader = Fader(lCanvas, "PanelFadeToBlack");
        lFader.StartWithBlack = true;
        lUi[MainMenuAK.UIIDs.PanelFadeToBlack] = lFader.gameObject;
        // Both choice panels use DifficultySelect. The difficulty panel gets two toggles and the
        // time-mode panel gets three.
        lUi[MainMenuAK.UIIDs.PanelDifficultySel] = ChoicePanel("DifficultySelect", lCanvas, "Casual", "Expert");
        lUi[MainMenuAK.UIIDs.PanelTimeModeSel] = ChoicePanel("TimeModeSelect", lCanvas, "Moves", "Time", "Endless");
        // The array is handed over only after every slot is filled.
        lMenu.mUIElements = lUi;
        HelpIntro(lCanvas);
    }

    static GameObject MenuImage(string pName, Transform pParent, float pW, float pH)
    {
        GameObject lGo = Build.Ui(pName, pParent, 0, 350, pW, pH);
        // Starts the image white at alpha 0 and at 0.1 scale, so it is invisible and small when
        // the scene opens.
        Build.Image(lGo, pName).color = new Color(1f, 1f, 1f, 0f);
        lGo.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        return lGo;
    }

    /// <summary>A text whose words come from the terms file through LocalizationHelper (formatted with pArgs).</summary>
    static Text Label(Transform pParent, string pTerm, params string[] pArgs)
    {
        Text lText = Build.Text("Label", pParent);
        LocalizationHelper lHelper = lText.gameObject.AddComponent<LocalizationHelper>();
        // The term is kept on LocalizationHelper. Build.Text gets no text here, so the words come
        // only from the term and Args.
        lHelper.TextID = pTerm;
        lHelper.Args = pArgs;
        return lText;
    }

    /// <summary>ProfilePanel (inactive until its Fade): Add, Remove, Done, the list, the main dialog; row and dialog prefabs.</summary>
    static ProfilePanel ProfilePanel(Transform pCanvas)
    {
        GameObject lRoot = Build.Ui("ProfilePanel", pCanvas, 0, 0, 1920, 1080);
        lRoot.AddComponent<CanvasGroup>().alpha = 0f;
        ProfilePanel lPanel = lRoot.AddComponent<ProfilePanel>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 800, 700);
        GameObject lList = Build.Ui("PlrList", lMain.transform, 0, 50, 400, 420);
        GridLayoutGroup lLayout = lList.AddComponent<GridLayoutGroup>();
        lLayout.cellSize = new Vector2(400, 60);
        lLayout.constraintCount = 1;
        // The order matters: 0 Add, 1 Remove, 2 Done, 3 the list, 4 the main dialog. Each button
        // passes its own index to OnButtonPressed.
        lPanel.mUIObjects = new GameObject[]
        {
            Build.Button("AddPlayer", lMain.transform, () => lPanel.OnButtonPressed(0), -250, -280).gameObject,
            Build.Button("RemovePlayer", lMain.transform, () => lPanel.OnButtonPressed(1), 0, -280).gameObject,
            Build.Button("ProfileDone", lMain.transform, () => lPanel.OnButtonPressed(2), 250, -280).gameObject,
            lList, lMain,
        };
        GameObject lRow = Build.Prefab("PlayerRow", true);
        // The row prefab's highlight image starts disabled.
        Build.Image(lRow, "RowHighlight").enabled = false;
        ProfilePanelPlrNamePrefab lRowScript = lRow.AddComponent<ProfilePanelPlrNamePrefab>();
        lRowScript.Button = lRow.AddComponent<Button>();
        lRowScript.ButtonText = Build.Text("PlayerName", lRow.transform);
        lPanel.PlayerDataPrefab = lRow;
        lPanel.PrefabTextEntry = Prefabs.DialogTextEntry();
        lPanel.PrefabDlgYesNo = Prefabs.DialogYesNo();
        lPanel.PrefabDlgInfo = Prefabs.DialogInfo();
        // The panel is deactivated only after all its children and prefabs are in place.
        lRoot.SetActive(false);
        return lPanel;
    }

    /// <summary>A DifficultySelect panel (inactive until its Fade): one toggle per choice in one group, the first on, and a confirm button.</summary>
    static GameObject ChoicePanel(string pName, Transform pCanvas, params string[] pChoices)
    {
        GameObject lRoot = Build.Ui(pName, pCanvas, 0, 0, 800, 400);
        lRoot.AddComponent<CanvasGroup>().alpha = 0f;
        DifficultySelect lSelect = lRoot.AddComponent<DifficultySelect>();
        ToggleGroup lGroup = lRoot.AddComponent<ToggleGroup>();
        lSelect.mToggles = new System.Collections.Generic.List<Toggle>();
        for (int i = 0; i < pChoices.Length; i++)
        {
            // Toggles are placed 200 units apart from x -200: three choices give -200, 0 and 200.
            // All of them share one ToggleGroup.
            lSelect.mToggles.Add(Prefabs.Toggle(pChoices[i], lRoot.transform, lGroup, -200 + 200 * i, 50));
        }
        // Assumes at least one choice. With an empty pChoices, mToggles[0] throws.
        lSelect.mToggles[0].isOn = true;
        Build.Button("Confirm" + pName, lRoot.transform, lSelect.OnConfirmPressed, 0, -120);
        lRoot.SetActive(false);
        return lRoot;
    }

    /// <summary>HelpScript: the introduction popup, its four items shown one after another in a grid; Continue closes it.</summary>
    static void HelpIntro(Transform pCanvas)
    {
        HelpScript lHelp = Build.Ui("HelpIntro", pCanvas, 0, 0, 1920, 1080).AddComponent<HelpScript>();
        lHelp.MainPanel = Build.Ui("HelpMainPanel", lHelp.transform, 0, 0, 1000, 800);
        lHelp.MainPanel.AddComponent<CanvasGroup>().alpha = 0f;
        Build.Image(lHelp.MainPanel, "HelpBackground");
        GameObject lPanel = Build.Ui("HelpPanel", lHelp.MainPanel.transform, 0, 50, 900, 600);
        // HelpPanel and HelpItemSpawnPanel are the same object, and its GridLayoutGroup arranges
        // the spawned items.
        lHelp.HelpPanel = (RectTransform)lPanel.transform;
        lHelp.HelpItemSpawnPanel = lPanel;
        lHelp.HelpPanelLayoutGroup = lPanel.AddComponent<GridLayoutGroup>();
        GameObject lItem = Build.Prefab("HelpItem", true);
        lItem.AddComponent<CanvasGroup>();
        Build.Image(lItem, "HelpItem");
        // HelpItems is one prefab with a CanvasGroup, not a list of items.
        lHelp.HelpItems = lItem;
        lHelp.ContinueButton = Build.Button("HelpContinue", lHelp.MainPanel.transform, lHelp.OnClickContinueButton, 0, -330);
        // Only the spawn panel is deactivated. MainPanel stays active, hidden by its alpha of 0.
        lPanel.SetActive(false);
    }
}
