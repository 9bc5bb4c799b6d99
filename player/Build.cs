// Helpers with which the start program builds what a scene file would hold: objects, components, inspector values,
// prefabs and blank placeholder art (the game's art and sound are not here).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Build
{
    static readonly Dictionary<string, Sprite> sSprites = new Dictionary<string, Sprite>();

    /// <summary>A world object (plain Transform), under the parent when one is given.</summary>
    public static GameObject Go(string pName, Transform pParent = null, float pX = 0f, float pY = 0f)
    {
        GameObject lGo = new GameObject(pName);
        if (pParent != null) { lGo.transform.SetParent(pParent, false); }
        lGo.transform.localPosition = new Vector3(pX, pY, 0f);
        return lGo;
    }

    /// <summary>A UI object (RectTransform) at a position in screen pixels relative to its parent.</summary>
    public static GameObject Ui(string pName, Transform pParent = null, float pX = 0f, float pY = 0f, float pW = 100f, float pH = 100f)
    {
        GameObject lGo = new GameObject(pName);
        RectTransform lRt = lGo.AddComponent<RectTransform>();
        if (pParent != null) { lGo.transform.SetParent(pParent, false); }
        lRt.anchoredPosition = new Vector2(pX, pY);
        lRt.sizeDelta = new Vector2(pW, pH);
        return lGo;
    }

    /// <summary>A prefab: outside every scene until Instantiate (or LeanPool.Spawn) clones it.</summary>
    public static GameObject Prefab(string pName, bool pUi = false)
    {
        GameObject lGo = Engine.CreatePrefab(pName);
        if (pUi) { lGo.AddComponent<RectTransform>(); }
        return lGo;
    }

    /// <summary>A blank placeholder sprite named after what it stands for (cached by name).</summary>
    public static Sprite Blank(string pName, float pWidth = 64f, float pHeight = 64f)
    {
        if (sSprites.TryGetValue(pName, out Sprite lSprite)) { return lSprite; }
        Texture2D lTex = new Texture2D((int)pWidth, (int)pHeight) { name = pName };
        lSprite = Sprite.Create(lTex, new Rect(0f, 0f, pWidth, pHeight), new Vector2(0.5f, 0.5f), 1f);
        lSprite.name = pName;
        sSprites[pName] = lSprite;
        return lSprite;
    }

    public static Sprite[] Blanks(string pName, int pCount, float pSize = 64f)
    {
        Sprite[] lSprites = new Sprite[pCount];
        for (int i = 0; i < pCount; i++) { lSprites[i] = Blank(pName + "_" + i, pSize, pSize); }
        return lSprites;
    }

    /// <summary>A blank placeholder clip of that length in seconds.</summary>
    public static AudioClip Clip(string pName, float pSeconds)
    {
        AudioClip lClip = AudioClip.Create(pName, (int)(pSeconds * 1000f), 1, 1000, false);
        lClip.name = pName;
        return lClip;
    }

    public static SpriteRenderer SpriteOn(GameObject pGo, string pSpriteName, float pSize = 64f)
    {
        SpriteRenderer lSr = pGo.AddComponent<SpriteRenderer>();
        lSr.sprite = Blank(pSpriteName, pSize, pSize);
        return lSr;
    }

    public static Image Image(GameObject pGo, string pSpriteName = null)
    {
        Image lImg = pGo.AddComponent<Image>();
        if (pSpriteName != null) { lImg.sprite = Blank(pSpriteName); }
        return lImg;
    }

    public static Text Text(string pName, Transform pParent, string pText = "", float pX = 0f, float pY = 0f)
    {
        Text lText = Ui(pName, pParent, pX, pY, 300f, 40f).AddComponent<Text>();
        lText.text = pText;
        return lText;
    }

    /// <summary>A UI button with an image, whose click calls the listener (an inspector-wired OnClick).</summary>
    public static Button Button(string pName, Transform pParent, UnityAction pOnClick, float pX = 0f, float pY = 0f)
    {
        GameObject lGo = Ui(pName, pParent, pX, pY, 160f, 50f);
        Image(lGo, pName);
        Button lButton = lGo.AddComponent<Button>();
        if (pOnClick != null) { lButton.onClick.AddListener(pOnClick); }
        return lButton;
    }

    public static T With<T>(GameObject pGo) where T : Component { return pGo.AddComponent<T>(); }

    public static Canvas Canvas(string pName = "Canvas")
    {
        GameObject lGo = Ui(pName, null, Screen.width * 0.5f, Screen.height * 0.5f, Screen.width, Screen.height);
        lGo.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
        return lGo.AddComponent<Canvas>();
    }

    /// <summary>The scene's main camera, looking at world point (pX, pY) from z = -10.</summary>
    public static Camera MainCamera(float pX = 0f, float pY = 0f)
    {
        GameObject lGo = Go("Main Camera");
        lGo.tag = "MainCamera";
        lGo.transform.position = new Vector3(pX, pY, -10f);
        return lGo.AddComponent<Camera>();
    }
}
