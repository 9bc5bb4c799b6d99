/*
 * Builds the level editor scene entirely in code and wires each widget into fields and listeners
 * on LevelLoader, GameEditorUIHandler and LevelDataSpawner. It first gives the persistent
 * DialogSpawner its three dialog prefabs, then creates the canvas and handler objects. After that
 * it lays out the settings panel, the button bar, the two palettes and the grid. Several widgets
 * are shared between components rather than duplicated: the winning-conditions, background and
 * border dropdowns and the four goal fields are handed to both the loader and the spawner. The
 * helpers place dropdowns and fields in a column at x 0, and palette buttons on a nine-column
 * grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// "GameEditor", the level editor (started directly, and the end of an editor playtest): the level loader with its
    /// dropdowns, difficulty toggles, fields and buttons; the tile and rune palettes; the 15x10 grid of ReplaceRune
    /// cells; the dialogs the editor reports through.
    /// </summary>
    static void GameEditor()
    {
        Persistent();
        DialogSpawner lSpawner = Object.FindObjectOfType<DialogSpawner>();
        // Only the info prefab is tested, but all three are assigned together, so this one check
        // stands for the set. A spawner that already holds them keeps its prefabs.
        if (lSpawner.PrefabDialogInfo == null)
        {
            lSpawner.PrefabDialogInfo = Prefabs.DialogInfo();
            lSpawner.PrefabDialogYesNo = Prefabs.DialogYesNo();
            lSpawner.PrefabDialogEntry = Prefabs.DialogTextEntry();
        }
        Transform lCanvas = Build.Canvas().transform;
        Build.Go("GameEditorLevelDataHandler").AddComponent<GameEditorLevelDataHandler>();
        LevelLoader lLoader = Build.Go("LevelLoader").AddComponent<LevelLoader>();
        GameEditorUIHandler lUi = Build.Go("GameEditorUIHandler").AddComponent<GameEditorUIHandler>();
        LevelDataSpawner lSpawn = Build.Go("LevelDataSpawner").AddComponent<LevelDataSpawner>();

        // Level settings: dropdowns in the order LevelLoader maps them, the number fields, file and campaign names.
        Transform lTop = Build.Ui("LevelPanel", lCanvas, -660, 200, 560, 600).transform;
        // The first four dropdowns are stacked 50 units apart, from y 200 down to 50. The list of
        // option strings fixes each option's index. LevelBGDropdown is given no options here.
        lLoader.GameModeDropdown = EditorDropdown("GameModeDropdown", lTop, 200, "Match3", "HOG", "Jigsaw", "Slider", "Memory");
        lLoader.WinningConditionsDropdown = EditorDropdown("WinningConditionsDropdown", lTop, 150, "Clear all tiles", "Match runes", "Reach score", "Make rune fall", "None");
        lLoader.LosingConditionsDropdown = EditorDropdown("LosingConditionsDropdown", lTop, 100, "Moves", "Timed", "None");
        lLoader.BorderDropdown = EditorDropdown("BorderDropdown", lTop, 50, "", "Bamboo");
        lLoader.LevelBGDropdown = EditorDropdown("LevelBGDropdown", lTop, 0);
        lLoader.LoseValueTextMoves = EditorField("LoseValueTextMoves", lTop, -50);
        lLoader.LoseValueTextTime = EditorField("LoseValueTextTime", lTop, -100);
        lLoader.ModifiersPercentText = EditorField("ModifiersPercentText", lTop, -150);
        lLoader.ModifiersMaxCountText = EditorField("ModifiersMaxCountText", lTop, -200);
        lLoader.LevelDataFileName = EditorField("LevelDataFileName", lTop, 350);
        lLoader.CampaignName = EditorField("CampaignName", lTop, 300);
        lLoader.CurrentDataFileText = Build.Text("CurrentDataFileText", lTop, "", 0, 400);
        lLoader.CurrentLevel = Build.Text("CurrentLevel", lTop, "", 0, 250);

        // Difficulty 0 and 1, one on at a time; each change goes to OnDifficultyToggleSelect.
        GameObject lGroupGo = Build.Ui("DifficultyToggles", lTop, 0, -250, 300, 50);
        ToggleGroup lGroup = lGroupGo.AddComponent<ToggleGroup>();
        lLoader.TogglesDifficulty = new Toggle[2];
        for (int i = 0; i < 2; i++)
        {
            // The two toggles sit at x -80 and 80 inside the 300-wide group.
            Toggle lToggle = Build.Ui("Difficulty" + i, lGroupGo.transform, -80 + 160 * i, 0, 150, 50).AddComponent<Toggle>();
            lToggle.group = lGroup;
            // Only toggle 0 starts on, so difficulty 0 is the initial choice.
            lToggle.isOn = i == 0;
            // Within a group, the listener receives the new bool, so it is called for the toggle
            // turning off as well as the one turning on.
            lToggle.onValueChanged.AddListener(lLoader.OnDifficultyToggleSelect);
            lLoader.TogglesDifficulty[i] = lToggle;
        }

        // The level set and navigation buttons.
        Transform lButtons = Build.Ui("EditorButtons", lCanvas, 0, 480, 1900, 100).transform;
        var lActions = new List<(string, UnityAction)>
        {
            ("ButtonNew", lLoader.OnClickCreateNewData), ("ButtonLoad", lLoader.OnClickLoadLevelButton),
            ("ButtonSave", lLoader.OnClickSaveLevelButton), ("ButtonPlay", lLoader.OnClickButtonPlay),
            ("ButtonAddLevel", lLoader.AddNewLevel), ("ButtonRemoveLevel", lLoader.RemoveLevel),
            ("ButtonFirstLevel", lLoader.GoToFirstLevel), ("ButtonPreviousLevel", lLoader.GoToPreviousLevel),
            ("ButtonNextLevel", lLoader.GoToNextLevel), ("ButtonLastLevel", lLoader.GoToLastLevel),
            ("ButtonJumpBack", () => lLoader.LoadNextLevel(-5)), ("ButtonJumpForward", () => lLoader.LoadNextLevel(5)),
            ("ButtonCopy", lLoader.CopyTheCurrentLevel), ("ButtonPaste", lLoader.PasteTheCurrentLevel),
            ("ButtonClear", lLoader.ClearTheLevel),
        };
        // List order decides position: x runs from -875 for the first button to 875 for the
        // fifteenth, which fits the 1900-wide bar.
        for (int i = 0; i < lActions.Count; i++) { Build.Button(lActions[i].Item1, lButtons, lActions[i].Item2, -875 + 125 * i, 0); }

        // The palettes: tiles (index = SquareType) with the B/D/H modifiers, runes (index = rune id) with their spawn
        // fields and modifier bits; two panels of which one shows at a time.
        GameObject lSquares = Build.Ui("PanelSquares", lCanvas, 660, 0, 560, 900);
        // The squares panel keeps the default CanvasGroup values and starts visible, while the
        // runes panel below starts hidden and ignores input.
        lSquares.AddComponent<CanvasGroup>();
        GameObject lRunes = Build.Ui("PanelRunes", lCanvas, 660, 0, 560, 900);
        CanvasGroup lRunesGroup = lRunes.AddComponent<CanvasGroup>();
        lRunesGroup.alpha = 0;
        lRunesGroup.interactable = false;
        lRunesGroup.blocksRaycasts = false;
        // The index into UIObjects matches the argument the two palette buttons pass: 0 for
        // squares, 1 for runes.
        lUi.UIObjects = new GameObject[] { lSquares, lRunes };
        Build.Button("ButtonSquaresPalette", lCanvas, () => lUi.OnRuneOrSquarePaletteSelect(0), 560, 480);
        Build.Button("ButtonRunesPalette", lCanvas, () => lUi.OnRuneOrSquarePaletteSelect(1), 760, 480);
        // The array has one button for each SquareType value from 0 through NONE inclusive.
        lUi.SquareButtons = new ButtonSelectable[(int)SquareType.NONE + 1];
        for (int i = 0; i < lUi.SquareButtons.Length; i++)
        {
            // A copy is taken because the loop variable is shared across iterations, so a lambda
            // that captured i would see its final value.
            int lIx = i;
            lUi.SquareButtons[i] = EditorSelectable("Square_" + (SquareType)i, lSquares.transform, () => lUi.OnSquareButtonClick(lIx), i, i);
        }
        // The square modifiers carry the values 1, 2 and 4 as distinct bits. They take slots 50 to
        // 52, clear of the tile slots as long as there are fewer than 50 tile types.
        int[] lModifiers = { 1, 2, 4 };
        lUi.SquareModifiers = new ButtonSelectable[3];
        for (int i = 0; i < 3; i++)
        {
            int lIx = i;
            lUi.SquareModifiers[i] = EditorSelectable("SquareModifier" + "BDH"[i], lSquares.transform, () => lUi.OnSquareModifierButtonClick(lIx), lModifiers[i], 50 + i);
        }
        // Rune buttons use the rune index both as their value and as their grid slot.
        lUi.RuneButtons = new ButtonSelectable[RuneIds.RUNE_NUM];
        for (int i = 0; i < RuneIds.RUNE_NUM; i++)
        {
            int lIx = i;
            lUi.RuneButtons[i] = EditorSelectable("Rune_" + i, lRunes.transform, () => lUi.OnRuneButtonClick(lIx), i, i);
        }
        lUi.RuneModifierButtons = new ButtonSelectable[5];
        for (int i = 0; i < 5; i++)
        {
            int lIx = i;
            // Rune modifier buttons carry the plain values 0 to 4 and use slots 50 to 54, in the
            // same rows as the square modifiers but on the other panel.
            lUi.RuneModifierButtons[i] = EditorSelectable("RuneModifier_" + i, lRunes.transform, () => lUi.OnRuneModifierButtonClick(lIx), i, 50 + i);
        }
        lUi.RuneSpawnPercent = EditorField("RuneSpawnPercent", lRunes.transform, -300);
        // Both spawn fields report only on end of edit, not on every keystroke.
        lUi.RuneSpawnPercent.onEndEdit.AddListener(lUi.OnRunePercentChanged);
        lUi.RuneSpawnMax = EditorField("RuneSpawnMax", lRunes.transform, -350);
        lUi.RuneSpawnMax.onEndEdit.AddListener(lUi.OnRuneMaxChanged);
        lUi.RuneSpawnID = Build.Text("RuneSpawnID", lRunes.transform, "", 0, -250);
        // The set button reuses the rune click handler with -99, a value outside the range of rune
        // indices 0 to RUNE_NUM-1.
        Build.Button("ButtonRuneSpawnSet", lRunes.transform, () => lUi.OnRuneButtonClick(-99), 0, -400);

        // The grid: the cell prefab (image child 0, modifier letter child 1), laid out 15 a row.
        GameObject lCell = Build.Prefab("ReplaceRune", true);
        lCell.AddComponent<ReplaceRune>();
        Build.Image(Build.Ui("Image", lCell.transform, 0, 0, 48, 48));
        Build.Text("Text", lCell.transform);
        GameObject lGrid = Build.Ui("SquareSpawnPanel", lCanvas, 0, 0, 750, 500);
        GridLayoutGroup lLayout = lGrid.AddComponent<GridLayoutGroup>();
        lLayout.cellSize = new Vector2(50, 50);
        // A 750 by 500 panel with 50-unit cells holds exactly 15 columns and 10 rows.
        lLayout.constraintCount = 15;
        lSpawn.SquareSpawnPanel = lGrid;
        lSpawn.SquareObj = lCell;
        lSpawn.DefaultSquareSprite = Build.Blank("DefaultSquare");
        lSpawn.WinningConditionsDropdown = lLoader.WinningConditionsDropdown;
        lSpawn.WinningRunesNumPanel = Build.Ui("WinningRunesNumPanel", lTop, 0, -300, 300, 50);
        // One field for each of the HUD's four goal panels: LevelLoader reads them, the spawner knows them by its own name.
        lLoader.WinningRunesNum = lSpawn.WinningRuneNumbers = new InputField[4];
        // The four goal fields sit at x -113, -38, 37 and 112, each 70 wide.
        for (int i = 0; i < 4; i++) { lLoader.WinningRunesNum[i] = Build.Ui("WinningRunesNum" + i, lSpawn.WinningRunesNumPanel.transform, -113 + 75 * i, 0, 70, 40).AddComponent<InputField>(); }
        lSpawn.LevelBGDropdown = lLoader.LevelBGDropdown;
        lSpawn.BorderDropdown = lLoader.BorderDropdown;
        lSpawn.SquareUnlockCount = EditorField("SquareUnlockCount", lTop, -350);
        // The unlock count and the unlock rune id go to separate handlers, each fired on end of
        // edit.
        lSpawn.SquareUnlockCount.onEndEdit.AddListener(lSpawn.OnSquareLockDataChange);
        lSpawn.SquareUnlockRuneID = EditorField("SquareUnlockRuneID", lTop, -400);
        lSpawn.SquareUnlockRuneID.onEndEdit.AddListener(lSpawn.OnSquareLockRuneIDDataChange);
    }

    static Dropdown EditorDropdown(string pName, Transform pParent, float pY, params string[] pOptions)
    {
        // Every dropdown is 300 by 40 and centred at x 0; only y varies.
        Dropdown lDropdown = Build.Ui(pName, pParent, 0, pY, 300, 40).AddComponent<Dropdown>();
        foreach (string lText in pOptions) { lDropdown.options.Add(new Dropdown.OptionData(lText)); }
        return lDropdown;
    }

    static InputField EditorField(string pName, Transform pParent, float pY)
    {
        return Build.Ui(pName, pParent, 0, pY, 300, 40).AddComponent<InputField>();
    }

    /// <summary>A palette button: its image is the sprite it paints, a highlight shows it selected.</summary>
    static ButtonSelectable EditorSelectable(string pName, Transform pParent, UnityAction pOnClick, int pValue, int pSlot)
    {
        // Slot s goes to column s % 9 and row s / 9, with columns and rows 55 apart. For example,
        // slot 10 gives column 1 and row 1, so x is -165 and y is 365; slot 50 gives x 55 and y
        // 145.
        Button lButton = Build.Button(pName, pParent, pOnClick, -220 + 55 * (pSlot % 9), 420 - 55 * (pSlot / 9));
        ButtonSelectable lSelectable = lButton.gameObject.AddComponent<ButtonSelectable>();
        lSelectable.IntValue = pValue;
        // The 54 by 54 highlight covers the button slightly and starts at alpha 0, so nothing is
        // shown as selected when the editor opens.
        GameObject lHighlight = Build.Ui("Highlight", lButton.transform, 0, 0, 54, 54);
        Build.Image(lHighlight, "Highlight");
        lSelectable.mHighlighter = lHighlight.AddComponent<CanvasGroup>();
        lSelectable.mHighlighter.alpha = 0;
        return lSelectable;
    }
}
