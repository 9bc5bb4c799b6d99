// The prefabs that several scenes share (dialogs, the in-game achievement panel, and the options and achievements
// panels that the menu and the tower both hold), built as the prefab files would hold them: inspector arrays in the
// order the scripts' UIIDs enums give, buttons wired to the scripts' handlers.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The three dialog prefabs and the in-game achievement panel are built on the first call and kept
/// in static fields, so every later call returns that same prefab. The options and achievements
/// panels are built anew under the given parent on each call. Throughout the file, most buttons
/// pass their own slot in the mUIObjects array as their id: OK in slot 0 passes 0,
/// DialogTextEntry's OK2 in slot 7 passes 7, and the options Done in slot 4 passes 4.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Each field is null until its builder first runs; the builder fills it through the assignment
    /// in its return statement.
    /// </summary>
    static GameObject sDialogInfo, sDialogYesNo, sDialogTextEntry, sInGameAchievement;

    /// <summary>
    /// Build.Prefab with pUi true gives the root a RectTransform, so its children are laid out in
    /// pixels. All four cached prefabs get this CanvasGroup at their root.
    /// </summary>
    static GameObject DialogRoot(string pName)
    {
        GameObject lRoot = Build.Prefab(pName, true);
        lRoot.AddComponent<CanvasGroup>();
        return lRoot;
    }

    /// <summary>DialogInfo: OK button, main dialog, instruction text, OK text.</summary>
    public static GameObject DialogInfo()
    {
        // A second call skips building, so only one DialogInfo prefab and one set of its children
        // exist.
        if (sDialogInfo != null) { return sDialogInfo; }
        GameObject lRoot = DialogRoot("DialogInfo");
        // The OK button's listener below captures this component, so the component has to exist
        // before the button is made.
        DialogInfo lDlg = lRoot.AddComponent<DialogInfo>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 600, 300);
        // At y -100 the button sits 100 px below the main dialog's centre, inside its 150 px lower
        // half.
        Button lOk = Build.Button("OKButton", lMain.transform, () => lDlg.OnButtonPressed(0), 0, -100);
        // The texts are created inside the array initializer, so InstructionText is a child of the
        // main dialog and OKButtonText a child of the button. Reordering the entries changes which
        // object each slot holds.
        lDlg.mUIObjects = new GameObject[] { lOk.gameObject, lMain, Build.Text("InstructionText", lMain.transform).gameObject, Build.Text("OKButtonText", lOk.transform).gameObject };
        // The assignment both caches the root and returns it.
        return sDialogInfo = lRoot;
    }

    /// <summary>DialogYesNo: OK, Cancel, main dialog, instruction text, OK text, Cancel text.</summary>
    public static GameObject DialogYesNo()
    {
        if (sDialogYesNo != null) { return sDialogYesNo; }
        GameObject lRoot = DialogRoot("DialogYesNo");
        DialogYesNo lDlg = lRoot.AddComponent<DialogYesNo>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 600, 300);
        // OK at x -100 and Cancel at x 100 sit side by side; their ids 0 and 1 equal their slots.
        Button lOk = Build.Button("OKButton", lMain.transform, () => lDlg.OnButtonPressed(0), -100, -100);
        Button lCancel = Build.Button("CancelButton", lMain.transform, () => lDlg.OnButtonPressed(1), 100, -100);
        // Six entries; each button's text is parented to its own button.
        lDlg.mUIObjects = new GameObject[]
        {
            lOk.gameObject, lCancel.gameObject, lMain, Build.Text("InstructionText", lMain.transform).gameObject,
            Build.Text("OKButtonText", lOk.transform).gameObject, Build.Text("CancelButtonText", lCancel.transform).gameObject,
        };
        return sDialogYesNo = lRoot;
    }

    /// <summary>DialogTextEntry: the 11 objects of its UIIDs (input, OK1, Cancel, main dialog, text, the two button panels, OK2, texts).</summary>
    public static GameObject DialogTextEntry()
    {
        if (sDialogTextEntry != null) { return sDialogTextEntry; }
        GameObject lRoot = DialogRoot("DialogTextEntry");
        DialogTextEntry lDlg = lRoot.AddComponent<DialogTextEntry>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 600, 300);
        // A 400 by 50 entry 20 px above the dialog's centre. The type command finds it by this
        // name and reads its InputField.
        GameObject lInput = Build.Ui("TextEntry", lMain.transform, 0, 20, 400, 50);
        lInput.AddComponent<InputField>();
        // Both button panels share one position and size, so they occupy the same spot. OK1 and
        // Cancel go into the first panel, OK2 alone into the second.
        GameObject lPanelOkCancel = Build.Ui("ButtonPanelOKCancel", lMain.transform, 0, -100, 400, 60);
        GameObject lPanelOk = Build.Ui("ButtonPanelOK", lMain.transform, 0, -100, 400, 60);
        // Ids 1, 2 and 7 are the slots these buttons take in the array below.
        Button lOk1 = Build.Button("OKButton1", lPanelOkCancel.transform, () => lDlg.OnButtonPressed(1), -100, 0);
        Button lCancel = Build.Button("CancelButton", lPanelOkCancel.transform, () => lDlg.OnButtonPressed(2), 100, 0);
        Button lOk2 = Build.Button("OKButton2", lPanelOk.transform, () => lDlg.OnButtonPressed(7), 0, 0);
        // Eleven entries; the instruction text at y 80 sits 60 px above the entry field.
        lDlg.mUIObjects = new GameObject[]
        {
            lInput, lOk1.gameObject, lCancel.gameObject, lMain, Build.Text("InstructionText", lMain.transform, "", 0, 80).gameObject,
            lPanelOkCancel, lPanelOk, lOk2.gameObject, Build.Text("OKButton1Text", lOk1.transform).gameObject,
            Build.Text("OKButton2Text", lOk2.transform).gameObject, Build.Text("CancelButtonText", lCancel.transform).gameObject,
        };
        return sDialogTextEntry = lRoot;
    }

    /// <summary>PanelInGameAchievement: panel base, icon, text, name.</summary>
    public static GameObject InGameAchievement()
    {
        if (sInGameAchievement != null) { return sInGameAchievement; }
        GameObject lRoot = DialogRoot("PanelInGameAchievement");
        PanelInGameAchievement lPanel = lRoot.AddComponent<PanelInGameAchievement>();
        // The 500 by 120 base is the parent of the icon (at x -180) and of both texts, so they all
        // move with it.
        GameObject lBase = Build.Ui("PanelBase", lRoot.transform, 0, 0, 500, 120);
        Build.Image(lBase, "AchievementPanelBase");
        GameObject lImg = Build.Ui("ImgAchiev", lBase.transform, -180, 0, 96, 96);
        // No sprite name is given, so the icon Image is left without a sprite.
        Build.Image(lImg);
        lPanel.mUIObjects = new GameObject[] { lBase, lImg, Build.Text("TextAchiev", lBase.transform).gameObject, Build.Text("TextAchievName", lBase.transform).gameObject };
        // These are anchored positions. With centred anchors and a 1080-pixel-high parent, y 700
        // lies beyond the top edge at 540 and y 400 lies inside it.
        lPanel.pStart = new Vector2(0, 700);
        lPanel.pStop = new Vector2(0, 400);
        return sInGameAchievement = lRoot;
    }

    /// <summary>
    /// OptionsPanel (inactive until its Fade), its 14 objects in UIIDs order: the volume sliders (mixer dB), full screen,
    /// the difficulty group, Done, the main dialog, the ending-mode group and the toggles. The toggles of a group call
    /// their handler with their own id whenever they change, as an inspector call with a fixed argument does: the one
    /// switched off first, then the one switched on.
    /// </summary>
    public static OptionsPanel OptionsPanel(Transform pParent)
    {
        GameObject lRoot = Build.Ui("OptionsPanel", pParent, 0, 0, 1920, 1080);
        // Alpha 0 together with the SetActive(false) at the end leaves the panel both invisible
        // and inactive.
        lRoot.AddComponent<CanvasGroup>().alpha = 0f;
        OptionsPanel lPanel = lRoot.AddComponent<OptionsPanel>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 800, 700);
        // Music at y 250, sound effects at y 180. Each slider's float goes straight to its handler
        // through a method-group listener.
        Slider lMusic = VolumeSlider("SliderMusic", lMain.transform, 250);
        lMusic.onValueChanged.AddListener(lPanel.OnChangeGameVolumeSlider);
        Slider lSfx = VolumeSlider("SliderSfx", lMain.transform, 180);
        lSfx.onValueChanged.AddListener(lPanel.OnChangeSoundFXSlider);
        // A null group leaves full screen as an independent toggle rather than one of a set.
        Toggle lFullScreen = Toggle("ToggleFullscreen", lMain.transform, null, 0, 110);
        lFullScreen.onValueChanged.AddListener(lPanel.OnToggleFullScreen);
        GameObject lChallenge = Build.Ui("ToggleGroupChallenge", lMain.transform, 0, 40, 600, 60);
        ToggleGroup lChallengeGroup = lChallenge.AddComponent<ToggleGroup>();
        GameObject lEndLimit = Build.Ui("ToggleGroupEndLimit", lMain.transform, 0, -30, 600, 60);
        ToggleGroup lEndLimitGroup = lEndLimit.AddComponent<ToggleGroup>();
        // Only this group's two toggles take slots. The group object itself has none, unlike the
        // difficulty and ending-mode groups in slots 3 and 6.
        ToggleGroup lGraphicsGroup = Build.Ui("ToggleGroupGraphics", lMain.transform, 0, -100, 600, 60).AddComponent<ToggleGroup>();
        Button lDone = Build.Button("OptionsDone", lMain.transform, () => lPanel.OnButtonPressed(4), 0, -250);
        // Fourteen entries. The ending-mode ids follow neither array nor screen order: Endless
        // passes 2, Moves 0 and Time 1, while on screen Moves is at x -200, Time at 0 and Endless
        // at x 200.
        lPanel.mUIObjects = new GameObject[]
        {
            lMusic.gameObject, lSfx.gameObject, lFullScreen.gameObject, lChallenge, lDone.gameObject, lMain, lEndLimit,
            Toggle("ToggleDifficultyCasual", lChallenge.transform, lChallengeGroup, -150, 0, () => lPanel.OnToggleDifficulty(0)).gameObject,
            Toggle("ToggleDifficultyExpert", lChallenge.transform, lChallengeGroup, 150, 0, () => lPanel.OnToggleDifficulty(1)).gameObject,
            Toggle("ToggleEndingEndless", lEndLimit.transform, lEndLimitGroup, 200, 0, () => lPanel.OnToggleGameEndingMode(2)).gameObject,
            Toggle("ToggleEndingMoves", lEndLimit.transform, lEndLimitGroup, -200, 0, () => lPanel.OnToggleGameEndingMode(0)).gameObject,
            Toggle("ToggleEndingTime", lEndLimit.transform, lEndLimitGroup, 0, 0, () => lPanel.OnToggleGameEndingMode(1)).gameObject,
            Toggle("ToggleGraphicsFast", lGraphicsGroup.transform, lGraphicsGroup, -150, 0, () => lPanel.OnToggleGraphics(0)).gameObject,
            Toggle("ToggleGraphicsHigh", lGraphicsGroup.transform, lGraphicsGroup, 150, 0, () => lPanel.OnToggleGraphics(1)).gameObject,
        };
        lRoot.SetActive(false);
        return lPanel;
    }

    static Slider VolumeSlider(string pName, Transform pParent, float pY)
    {
        Slider lSlider = Build.Ui(pName, pParent, 0, pY, 400, 40).AddComponent<Slider>();
        // The range is -80 to 0 dB, with 0 at the slider's top end.
        lSlider.minValue = -80f;
        lSlider.maxValue = 0f;
        return lSlider;
    }

    /// <summary>A toggle in pGroup (none when null) whose change calls pOnChange.</summary>
    public static Toggle Toggle(string pName, Transform pParent, ToggleGroup pGroup, float pX, float pY, UnityEngine.Events.UnityAction pOnChange = null)
    {
        // Every toggle is 60 by 60 and shows the shared cached "Checkbox" sprite.
        GameObject lGo = Build.Ui(pName, pParent, pX, pY, 60, 60);
        Build.Image(lGo, "Checkbox");
        Toggle lToggle = lGo.AddComponent<Toggle>();
        lToggle.group = pGroup;
        // The bool from onValueChanged is discarded, so the handler receives only the fixed id
        // captured in pOnChange and cannot tell on from off.
        if (pOnChange != null) { lToggle.onValueChanged.AddListener(v => pOnChange()); }
        return lToggle;
    }

    /// <summary>
    /// PanelAchievements (inactive until its Fade): Close, main dialog, the single-achievement panel (its 8 objects in
    /// UIIDs order); one button per achievement with the locked and unlocked icons.
    /// </summary>
    public static PanelAchievements AchievementsPanel(Transform pParent)
    {
        // The same full-screen, transparent, finally deactivated root as the options panel.
        GameObject lRoot = Build.Ui("PanelAchievements", pParent, 0, 0, 1920, 1080);
        lRoot.AddComponent<CanvasGroup>().alpha = 0f;
        PanelAchievements lPanel = lRoot.AddComponent<PanelAchievements>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 1200, 800);
        Button lClose = Build.Button("AchievementsClose", lMain.transform, () => lPanel.OnButtonPressed(0), 0, -350);
        // One slot per AchievementIDs value below AchievementCount. All three arrays share this
        // length, so index i names the same achievement in each.
        int lCount = (int)PlrAchievementsManager.AchievementIDs.AchievementCount;
        lPanel.mAchievements = new GameObject[lCount];
        lPanel.mAchievementSprites = new Sprite[lCount];
        lPanel.mUnlockedAchievementSprites = new Sprite[lCount];
        for (int i = 0; i < lCount; i++)
        {
            // Casting the index to the enum and calling ToString gives the member name, which then
            // names both of that achievement's sprites.
            string lId = ((PlrAchievementsManager.AchievementIDs)i).ToString();
            // Seven buttons a row: x = -450 + 150 × column and y = 200 − 200 × row. Achievement 9
            // is column 2, row 1, so it lands at (-150, 0). The null listener leaves the button
            // with no click handler.
            Button lButton = Build.Button("Achievement" + i, lMain.transform, null, -450 + 150 * (i % 7), 200 - 200 * (i / 7));
            lPanel.mAchievementSprites[i] = Build.Blank("AchievementLocked_" + lId);
            lPanel.mUnlockedAchievementSprites[i] = Build.Blank("Achievement_" + lId);
            // This replaces the sprite Build.Button gave the button, so every button starts on its
            // locked icon.
            lButton.image.sprite = lPanel.mAchievementSprites[i];
            lPanel.mAchievements[i] = lButton.gameObject;
        }

        // The single-achievement panel is a child of the root, not of the main dialog, so it spans
        // the full 1920 by 1080 area and starts transparent.
        GameObject lSingle = Build.Ui("PanelIndividualAchievements", lRoot.transform, 0, 0, 1920, 1080);
        lSingle.AddComponent<CanvasGroup>().alpha = 0f;
        PanelIndividualAchievements lSinglePanel = lSingle.AddComponent<PanelIndividualAchievements>();
        GameObject lSingleMain = Build.Ui("MainDialog", lSingle.transform, 0, 0, 700, 600);
        GameObject lStar = Build.Ui("ImageBGStar", lSingleMain.transform, 0, 60, 400, 400);
        Build.Image(lStar, "AchievementStar");
        GameObject lRainbow = Build.Ui("ImageBGRainbow", lSingleMain.transform, 0, 60, 400, 400);
        Build.Image(lRainbow, "AchievementRainbow");
        // The glow (220) and icon (200) share a centre with the star and rainbow. Because the icon
        // is made last, it is the last sibling and draws on top.
        GameObject lGlow = Build.Ui("AchImageGlow", lSingleMain.transform, 0, 60, 220, 220);
        Build.Image(lGlow);
        GameObject lIcon = Build.Ui("AchImage", lSingleMain.transform, 0, 60, 200, 200);
        Build.Image(lIcon);
        // Eight entries; the icon is listed before the glow even though the glow was created
        // first.
        lSinglePanel.mUIObjects = new GameObject[]
        {
            Build.Button("IndividualClose", lSingleMain.transform, () => lSinglePanel.OnButtonPressed(0), 0, -250).gameObject, lSingleMain,
            lStar, lRainbow, lIcon, lGlow, Build.Text("AchTextTitle", lSingleMain.transform, "", 0, -120).gameObject,
            Build.Text("AchTextDesc", lSingleMain.transform, "", 0, -170).gameObject,
        };
        lSingle.SetActive(false);
        // The single panel, already deactivated, fills slot 2 after Close and the main dialog.
        lPanel.mUIObjects = new GameObject[] { lClose.gameObject, lMain, lSingle };
        lRoot.SetActive(false);
        return lPanel;
    }
}
