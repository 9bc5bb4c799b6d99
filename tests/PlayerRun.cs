using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Runs the start program as a process from the repo root, at a scene, with input lines, in a persistent-data folder
/// of its own; gives back what it printed and reads what it wrote (PlayerPrefs, profiles, saves, settings).
/// </summary>
public sealed class PlayerRun
{
    public string Output { get; private set; }
    public string DataDir { get; }

    public PlayerRun(string pDataDir = null)
    {
        DataDir = pDataDir ?? Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
    }

    public static string RepoRoot
    {
        get
        {
            foreach (System.Reflection.AssemblyMetadataAttribute a in typeof(PlayerRun).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false))
            {
                if (a.Key == "RepoRoot" && File.Exists(Path.Combine(a.Value, "Game.slnx"))) { return a.Value; }
            }
            throw new DirectoryNotFoundException("the repo root (Game.slnx) is not above the tests or the working directory");
        }
    }

    /// <summary>Starts the player (at the first build scene when pScene is null) and feeds it the input lines.</summary>
    public PlayerRun Run(string pScene, params string[] pInput)
    {
        ProcessStartInfo lInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = RepoRoot,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        lInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        if (pScene != null) { lInfo.ArgumentList.Add(pScene); }
        lInfo.Environment["UNITY_PERSISTENT_DATA_PATH"] = DataDir;
        using (Process lProc = Process.Start(lInfo))
        {
            var lErr = lProc.StandardError.ReadToEndAsync();
            var lOut = lProc.StandardOutput.ReadToEndAsync();
            foreach (string lLine in pInput) { lProc.StandardInput.WriteLine(lLine); }
            lProc.StandardInput.Close();
            if (!lProc.WaitForExit(180000)) { lProc.Kill(true); throw new TimeoutException("player did not end"); }
            Output = lOut.Result + lErr.Result;
        }
        return this;
    }

    /// <summary>
    /// Runs the start program's scenes in this test process instead, with this run's data folder, from the first build
    /// scene, for what only the engine's state shows (the mixer, the game's managers, one clone among many). Tests that
    /// use it carry [Collection("Engine")].
    /// </summary>
    public Commands InProcess(TextWriter pOut = null)
    {
        Environment.SetEnvironmentVariable(Application.PersistentDataVariable, DataDir);
        Directory.SetCurrentDirectory(RepoRoot);
        Engine.Reset();
        Engine.SceneBuilder = Scenes.Load;
        Engine.BuildScenes = Scenes.BuildOrder;
        Engine.LoadSceneNow(Scenes.BuildOrder[0]);
        return new Commands(pOut ?? TextWriter.Null);
    }

    public string PathOf(string pName) { return Path.Combine(DataDir, pName); }

    public JsonElement Json(string pName) { return JsonDocument.Parse(File.ReadAllText(PathOf(pName))).RootElement; }

    public JsonElement Prefs { get { return Json("PlayerPrefs.json"); } }

    /// <summary>The last "scene: X" line the player printed.</summary>
    public string LastScene
    {
        get
        {
            string lScene = null;
            foreach (string l in Output.Split('\n')) { if (l.StartsWith("scene: ")) { lScene = l.Substring(7).Trim(); } }
            return lScene;
        }
    }
}
