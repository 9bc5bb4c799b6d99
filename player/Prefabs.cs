// The prefabs that several scenes share (dialogs, the in-game achievement panel), built as the prefab files would
// hold them: inspector arrays in the order the scripts' UIIDs enums give, buttons wired to the scripts' handlers.
using UnityEngine;
using UnityEngine.UI;

public static class Prefabs
{
    static GameObject sDialogInfo, sDialogYesNo, sDialogTextEntry, sInGameAchievement;

    static GameObject DialogRoot(string pName)
    {
        GameObject lRoot = Build.Prefab(pName, true);
        lRoot.AddComponent<CanvasGroup>();
        return lRoot;
    }

    /// <summary>DialogInfo: OK button, main dialog, instruction text, OK text.</summary>
    public static GameObject DialogInfo()
    {
        if (sDialogInfo != null) { return sDialogInfo; }
        GameObject lRoot = DialogRoot("DialogInfo");
        DialogInfo lDlg = lRoot.AddComponent<DialogInfo>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 600, 300);
        Button lOk = Build.Button("OKButton", lMain.transform, () => lDlg.OnButtonPressed(0), 0, -100);
        lDlg.mUIObjects = new GameObject[] { lOk.gameObject, lMain, Build.Text("InstructionText", lMain.transform).gameObject, Build.Text("OKButtonText", lOk.transform).gameObject };
        return sDialogInfo = lRoot;
    }

    /// <summary>DialogYesNo: OK, Cancel, main dialog, instruction text, OK text, Cancel text.</summary>
    public static GameObject DialogYesNo()
    {
        if (sDialogYesNo != null) { return sDialogYesNo; }
        GameObject lRoot = DialogRoot("DialogYesNo");
        DialogYesNo lDlg = lRoot.AddComponent<DialogYesNo>();
        GameObject lMain = Build.Ui("MainDialog", lRoot.transform, 0, 0, 600, 300);
        Button lOk = Build.Button("OKButton", lMain.transform, () => lDlg.OnButtonPressed(0), -100, -100);
        Button lCancel = Build.Button("CancelButton", lMain.transform, () => lDlg.OnButtonPressed(1), 100, -100);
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
        GameObject lInput = Build.Ui("TextEntry", lMain.transform, 0, 20, 400, 50);
        lInput.AddComponent<InputField>();
        GameObject lPanelOkCancel = Build.Ui("ButtonPanelOKCancel", lMain.transform, 0, -100, 400, 60);
        GameObject lPanelOk = Build.Ui("ButtonPanelOK", lMain.transform, 0, -100, 400, 60);
        Button lOk1 = Build.Button("OKButton1", lPanelOkCancel.transform, () => lDlg.OnButtonPressed(1), -100, 0);
        Button lCancel = Build.Button("CancelButton", lPanelOkCancel.transform, () => lDlg.OnButtonPressed(2), 100, 0);
        Button lOk2 = Build.Button("OKButton2", lPanelOk.transform, () => lDlg.OnButtonPressed(7), 0, 0);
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
        GameObject lBase = Build.Ui("PanelBase", lRoot.transform, 0, 0, 500, 120);
        Build.Image(lBase, "AchievementPanelBase");
        GameObject lImg = Build.Ui("ImgAchiev", lBase.transform, -180, 0, 96, 96);
        Build.Image(lImg);
        lPanel.mUIObjects = new GameObject[] { lBase, lImg, Build.Text("TextAchiev", lBase.transform).gameObject, Build.Text("TextAchievName", lBase.transform).gameObject };
        lPanel.pStart = new Vector2(0, 700);
        lPanel.pStop = new Vector2(0, 400);
        return sInGameAchievement = lRoot;
    }
}
