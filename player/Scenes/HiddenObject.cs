using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The scene objects of "HiddenObject01" (ObjectsAll); the list shows the term "HOG_" + name.</summary>
    static readonly string[] sHogObjects = { "Lantern", "Scroll", "Vase", "Sword" };

    /// <summary>
    /// "HiddenObject01": the hidden-object level. Round 0 lists Lantern and Scroll (fixed) and Vase (the one random
    /// pick); Sword stays in the scene but is not in the round. The list panel (with the two entries it was laid out
    /// with), hint and skip buttons, info banner, win dialog, the tutorial's named objects and the fader are on the canvas.
    /// </summary>
    static void HiddenObject()
    {
        // The camera looks at the canvas's middle, one world unit a pixel: the scene's objects and the canvas share one
        // space, so a list entry's world point is where the found object flies to.
        Build.MainCamera(960f, 540f);
        Persistent();

        HOGHandler lHog = Build.Go("HOGHandler").AddComponent<HOGHandler>();
        lHog.ObjectsAll = new GameObject[sHogObjects.Length];
        for (int i = 0; i < sHogObjects.Length; i++) { lHog.ObjectsAll[i] = HogObject(sHogObjects[i], 360f + 400f * i, 690f - 100f * (i % 2)); }
        lHog.mHOGData = new HOGData[]
        {
            new HOGData
            {
                ObjectsFixed = new GameObject[] { lHog.ObjectsAll[0], lHog.ObjectsAll[1] },
                ObjectsRandomized = new GameObject[] { lHog.ObjectsAll[2] },
                NumObjectsToFind = 3,
            },
        };

        Canvas lCanvas = Build.Canvas();
        Transform lTop = Build.Ui("TopBar", lCanvas.transform, 0, 540, 1920, 0).transform;
        Transform lBottom = Build.Ui("BottomBar", lCanvas.transform, 0, -476, 1920, 0).transform;

        GameObject lListPanel = Build.Ui("HOGListPanel", lBottom, 0, -128, 1600, 128);
        Build.Image(lListPanel, "HOGListPanel");
        GameObject lGrid = Build.Ui("ObjGrid", lListPanel.transform, 0, 0, 1500, 60);
        lGrid.AddComponent<GridLayoutGroup>().cellSize = new Vector2(300f, 50f);
        // The entries the list was laid out with in the editor; LoadHogListText clears them.
        for (int i = 0; i < 2; i++) { Build.Ui("HOGText", lGrid.transform).AddComponent<TextMeshProUGUI>().text = "HOG_Placeholder"; }
        HOGListHandler lList = Build.Go("HOGListHandler").AddComponent<HOGListHandler>();
        lList.mObjGrid = lGrid;
        lList.PrefaHOGText = HogTextPrefab();

        HOGPlayHandler lPlay = Build.Go("HOGPlayHandler").AddComponent<HOGPlayHandler>();
        lPlay.mHOGHandler = lHog;
        lPlay.mHOGListHandler = lList;
        Build.Go("HOGInputHandler").AddComponent<HOGInputHandler>();
        Build.Go("HOGPlayStatsManager").AddComponent<HOGPlayStatsManager>();
        Build.Go("HOGSfxPlayer").AddComponent<HOGSfxPlayer>();
        HOGHintDisplay lHintDisplay = Build.Go("HOGHintDisplay").AddComponent<HOGHintDisplay>();
        lHintDisplay.HintParticleSystem = Build.Go("HintParticles");
        lHintDisplay.HintParticleSystem.AddComponent<ParticleSystem>();
        lHintDisplay.mScriptHogHandler = lHog;

        UIHandler lUi = Build.Go("UIHandler").AddComponent<UIHandler>();
        lUi.mHOGListPanel = lListPanel;
        lUi.mButtonSkip = Build.Button("ButtonSkip", lTop, lUi.OnButtonClicked, 800, 50).gameObject;
        lUi.mButtonHint = HintButton(lTop);
        InfoBanner(lCanvas.transform);
        lUi.mWinDialog = GameParts.WinDialog(lCanvas.transform);
        HogTutorial(lCanvas.transform);
        lUi.mFader = Fader(lCanvas.transform).gameObject;
    }

    /// <summary>A findable object (pickable collider, data with the "ObjectActivatedHOG" event) and its inactive picked sprite.</summary>
    static GameObject HogObject(string pName, float pX, float pY)
    {
        GameObject lPicked = Build.Go(pName + "Found", null, pX, pY);
        Build.SpriteOn(lPicked, "HOG_" + pName, 96f);
        lPicked.AddComponent<BoxCollider2D>().size = new Vector2(96f, 96f);
        HOGSceneObjPicked lPickedScript = lPicked.AddComponent<HOGSceneObjPicked>();
        lPickedScript.mObjData = new HOGSceneOBJI.SceneObjectData { mId = pName + "Found" };
        lPicked.SetActive(false);

        GameObject lGo = Build.Go(pName, null, pX, pY);
        lGo.tag = "HogObjPickable";
        Build.SpriteOn(lGo, "HOG_" + pName, 96f);
        lGo.AddComponent<BoxCollider2D>().size = new Vector2(96f, 96f);
        HOGSceneOBJPickable lScript = lGo.AddComponent<HOGSceneOBJPickable>();
        lScript.mObjData = new HOGSceneOBJI.SceneObjectData { mId = pName, mName = "HOG_" + pName, mEvents = new string[] { "ObjectActivatedHOG" } };
        lScript.mObjDataStatic = new HOGSceneOBJI.SceneObjectDataStatic { mObjs = new GameObject[] { lPicked } };
        return lGo;
    }

    /// <summary>A list entry: TextMeshProUGUI with TextObjToFind and its particle child.</summary>
    static GameObject HogTextPrefab()
    {
        GameObject lPrefab = Build.Prefab("HOGText", true);
        lPrefab.AddComponent<TextMeshProUGUI>();
        TextObjToFind lText = lPrefab.AddComponent<TextObjToFind>();
        lText.aPsys = Build.Ui("Sparkles", lPrefab.transform, 0, 0, 100, 50).AddComponent<ParticleSystem>();
        return lPrefab;
    }

    /// <summary>The hint button (UIHintButton, refilling over 30 s) with its fill image and glow particles.</summary>
    static GameObject HintButton(Transform pParent)
    {
        UIHintButton lHint = null;
        Button lButton = Build.Button("ButtonHint", pParent, () => lHint.OnClick(), -800, 50);
        lHint = lButton.gameObject.AddComponent<UIHintButton>();
        lHint.HintButton = lButton;
        lHint.ButtonSprites = new Sprite[] { Build.Blank("HintReady"), Build.Blank("HintUsed") };
        lButton.image.sprite = lHint.ButtonSprites[1];
        lHint.FillImage = Build.Image(Build.Ui("HintFill", lButton.transform, 0, 0, 160, 50), "HintFill");
        lHint.FillImage.fillAmount = 0f;
        lHint.ObjParticleSystem = Build.Ui("HintGlow", lButton.transform);
        lHint.ObjParticleSystem.AddComponent<ParticleSystem>();
        lHint.HintRefillTime = 30f;
        return lButton.gameObject;
    }

    /// <summary>InfoDisplayTop: a hidden banner (CanvasGroup alpha 0) with its background and text.</summary>
    static void InfoBanner(Transform pCanvas)
    {
        GameObject lGo = Build.Ui("InfoDisplayTop", pCanvas, 0, 420, 900, 80);
        lGo.AddComponent<CanvasGroup>().alpha = 0f;
        InfoDisplayTop lInfo = lGo.AddComponent<InfoDisplayTop>();
        lInfo.InfoBG = Build.Ui("InfoBG", lGo.transform, 0, 0, 900, 80);
        Build.Image(lInfo.InfoBG, "InfoBG");
        lInfo.mText = Build.Text("InfoText", lGo.transform);
    }

    /// <summary>The objects TutorialScript looks up in a hidden-object scene: "TutorialUIElements" (tip panel first, the indicator) and "SceneObjBanner".</summary>
    static void HogTutorial(Transform pCanvas)
    {
        Transform lT = Build.Ui("TutorialUIElements", pCanvas, 0, 0, 1920, 1080).transform;
        GameParts.TutorialPanel("HOGTutPanel", lT);
        GameObject lIndicator = Build.Go("Indicator", lT);
        lIndicator.AddComponent<SpriteRenderer>();
        Build.Go("IndicatorGlow", lIndicator.transform).AddComponent<SpriteRenderer>();
        Build.Go("SceneObjBanner", null, 960, 840);
    }
}
