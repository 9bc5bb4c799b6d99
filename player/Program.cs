// The start program: plays the Unity player's part. It builds the first build scene (or the scene named as the first
// argument), then reads input commands from standard input, one a line, and runs frames of the stand-in engine for
// them. It ends at the end of its input or when the game calls Application.Quit.
//
// Commands:
//   wait SECONDS            run frames for that much game time
//   click NAME [BUTTON]     mouse down and up on the named active object (0 left, 1 right, 2 middle): its button,
//                           toggle, pointer handlers and collider
//   drag NAME TARGET        press on NAME, move (held) to TARGET (a name, or world "X,Y"), release there
//   point NAME              move the pointer onto the named object (pointer exit/enter)
//   key KEY                 press a key for one frame (Escape, F1, Space, Return)
//   type NAME TEXT          type TEXT into the named InputField and end the edit
//   slide NAME VALUE        set the named Slider's value
//   choose NAME INDEX       set the named Dropdown's value
//   focus on|off            the application gains or loses focus
//   show                    print the active scene and the active objects that draw or play something
// NAME is an object's name, or a path from an ancestor: "Parent/Child"; "NAME#N" is the Nth (from 0) of several with
// that name. Lines starting with # are comments.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] pArgs)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.SceneBuilder = Scenes.Load;
        Engine.BuildScenes = Scenes.BuildOrder;
        SceneManager.activeSceneChanged += (pOld, pNew) => Console.WriteLine("scene: " + pNew.name);
        Engine.LoadSceneNow(pArgs.Length > 0 ? pArgs[0] : Scenes.BuildOrder[0]);
        Commands lCommands = new Commands(Console.Out);
        string lLine;
        while (!Engine.QuitRequested && (lLine = Console.In.ReadLine()) != null)
        {
            try
            {
                lCommands.Run(lLine);
            }
            catch (Exception e)
            {
                Console.WriteLine("command failed: " + lLine + ": " + e.Message);
            }
        }
        if (Engine.QuitRequested) { Console.WriteLine("quit"); }
        PlayerPrefs.Save();
        return 0;
    }
}

/// <summary>Carries out the input commands on the stand-in engine.</summary>
public sealed class Commands
{
    readonly TextWriter mOut;
    static GameObject sPointed;

    public Commands(TextWriter pOut) { mOut = pOut; }

    public void Run(string pLine)
    {
        string lLine = pLine.Trim();
        if (lLine.Length == 0 || lLine.StartsWith("#")) { return; }
        string[] lParts = lLine.Split(' ', 2);
        string lArgs = lParts.Length > 1 ? lParts[1].Trim() : "";
        switch (lParts[0])
        {
            case "wait": Wait(float.Parse(lArgs, CultureInfo.InvariantCulture)); break;
            case "click": Click(lArgs); break;
            case "drag": Drag(lArgs); break;
            case "point": Point(Find(lArgs)); Frames(1); break;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), lArgs, true)); Frames(1); break;
            case "type": Type(lArgs); break;
            case "slide": Slide(lArgs); break;
            case "choose": Choose(lArgs); break;
            case "focus": Engine.SetFocus(lArgs == "on"); Frames(1); break;
            case "show": Show(); break;
            default: mOut.WriteLine("unknown command: " + lParts[0]); break;
        }
    }

    static void Frames(int pCount)
    {
        for (int i = 0; i < pCount && !Engine.QuitRequested; i++) { Engine.Step(); }
    }

    static void Wait(float pSeconds)
    {
        Frames(Math.Max(1, (int)Math.Round(pSeconds / Time.captureDeltaTime)));
    }

    /// <summary>The active object with that name (or path "A/B"): the most recently made one, or with "#N" the Nth (from 0) in the order they were made.</summary>
    public static GameObject Find(string pName)
    {
        int lIndex = -1;
        int lHash = pName.LastIndexOf('#');
        if (lHash > 0 && int.TryParse(pName.Substring(lHash + 1), out lIndex)) { pName = pName.Substring(0, lHash); }
        else { lIndex = -1; }
        GameObject lFound = null;
        int lSeen = 0;
        string[] lPath = pName.Split('/');
        foreach (GameObject go in Engine.AllObjects())
        {
            if (!go.activeInHierarchy || go.name != lPath[lPath.Length - 1]) { continue; }
            Transform lUp = go.transform.parent;
            bool lMatch = true;
            for (int i = lPath.Length - 2; i >= 0; i--)
            {
                while (lUp != null && lUp.name != lPath[i]) { lUp = lUp.parent; }
                if (lUp == null) { lMatch = false; break; }
                lUp = lUp.parent;
            }
            if (lMatch && (lIndex < 0 || lSeen++ == lIndex)) { lFound = go; }
            if (lFound != null && lIndex >= 0) { break; }
        }
        if (lFound == null) { throw new ArgumentException("no active object named " + pName); }
        return lFound;
    }

    /// <summary>Screen position of an object: a UI object's position is in screen pixels; a world one goes through the camera.</summary>
    static Vector3 ScreenPos(GameObject pGo)
    {
        if (pGo.transform is RectTransform || Camera.main == null) { return pGo.transform.position; }
        return Camera.main.WorldToScreenPoint(pGo.transform.position);
    }

    static void Point(GameObject pGo)
    {
        if (sPointed != null && sPointed != pGo) { UIInput.Exit(sPointed); }
        Input.SetMouse(ScreenPos(pGo), pGo.GetComponent<Collider2D>());
        if (sPointed != pGo) { UIInput.Enter(pGo); }
        sPointed = pGo;
    }

    void Click(string pArgs)
    {
        string[] lParts = pArgs.Split(' ');
        int lButton = 0;
        string lName = pArgs;
        if (lParts.Length > 1 && int.TryParse(lParts[lParts.Length - 1], out int b) && b >= 0 && b <= 2)
        {
            lButton = b;
            lName = pArgs.Substring(0, pArgs.LastIndexOf(' '));
        }
        GameObject lGo = Find(lName);
        Point(lGo);
        Input.SetMouseButton(lButton, true);
        Frames(1);
        Input.SetMouseButton(lButton, false);
        if (lButton == 0) { UIInput.Click(lGo); }
        Frames(1);
    }

    void Drag(string pArgs)
    {
        string[] lParts = pArgs.Split(' ');
        GameObject lFrom = Find(lParts[0]);
        Vector3 lStart = ScreenPos(lFrom);
        Vector3 lEnd;
        GameObject lTo = null;
        string[] xy = lParts[1].Split(',');
        if (xy.Length == 2 && Camera.main != null && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
        {
            lEnd = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
        }
        else
        {
            lTo = Find(lParts[1]);
            lEnd = ScreenPos(lTo);
        }
        Point(lFrom);
        Input.SetMouseButton(0, true);
        Frames(1);
        const int Steps = 10;
        for (int i = 1; i <= Steps; i++)
        {
            Input.SetMouse(Vector3.Lerp(lStart, lEnd, i / (float)Steps), lFrom.GetComponent<Collider2D>());
            Frames(1);
        }
        if (lTo != null)
        {
            UIInput.Exit(lFrom);
            UIInput.Enter(lTo);
            sPointed = lTo;
            Frames(1);
        }
        Input.SetMouseButton(0, false);
        Frames(1);
        Input.SetMouse(lEnd, lTo != null ? lTo.GetComponent<Collider2D>() : null);
    }

    void Type(string pArgs)
    {
        string[] lParts = pArgs.Split(' ', 2);
        InputField lField = Find(lParts[0]).GetComponent<InputField>();
        string lText = lParts.Length > 1 ? lParts[1] : "";
        lField.text = lText;
        lField.onEndEdit.Invoke(lField.text);
        Frames(1);
    }

    void Slide(string pArgs)
    {
        string[] lParts = pArgs.Split(' ');
        Find(lParts[0]).GetComponent<Slider>().value = float.Parse(lParts[1], CultureInfo.InvariantCulture);
        Frames(1);
    }

    void Choose(string pArgs)
    {
        string[] lParts = pArgs.Split(' ');
        Find(lParts[0]).GetComponent<Dropdown>().value = int.Parse(lParts[1]);
        Frames(1);
    }

    void Show()
    {
        mOut.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (GameObject go in Engine.AllObjects())
        {
            if (!go.activeInHierarchy) { continue; }
            string lDrawn = null;
            foreach (Component c in go.GetComponents<Component>())
            {
                string d = Engine.DrawnBy(c);
                if (d != null) { lDrawn = lDrawn == null ? d : lDrawn + "; " + d; }
            }
            if (lDrawn == null) { continue; }
            Vector3 p = go.transform.position;
            mOut.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} ({1:0.#}, {2:0.#}): {3}", go.name, p.x, p.y, lDrawn));
        }
    }
}
