// What the game's scenes would hold, as code: for each scene name, the objects, components, inspector values and
// prefabs that the game's code looks up or binds on its jobs' paths; and the scenes' build order.
using System;
using System.Collections.Generic;

public static partial class Scenes
{
    /// <summary>The build order: index 0 is the first scene the player starts.</summary>
    public static readonly string[] BuildOrder =
    {
        "Splash", "Logo", "MainMenu", "Tower", "Cutscene", "Game", "MiniGames", HiddenObjectScene, "EndScene", "Credits",
        "GameEditor", "Village", "LevelMap",
    };

    /// <summary>The hidden-object scene, as GameSceneLoader.HOGSceneNames names it.</summary>
    public const string HiddenObjectScene = "HiddenObject01";

    static readonly Dictionary<string, Action> sBuilders = new Dictionary<string, Action>
    {
        { "Splash", Splash }, { "Logo", Logo }, { "MainMenu", MainMenu },
        { "Tower", Tower }, { "Cutscene", Cutscene }, { "EndScene", EndScene }, { "Credits", Credits },
        { "Game", Game }, { "MiniGames", MiniGames }, { HiddenObjectScene, HiddenObject },
        { "GameEditor", GameEditor }, { "Village", Village }, { "LevelMap", LevelMap },
    };

    public static void Load(string pName)
    {
        if (sBuilders.TryGetValue(pName, out Action lBuild)) { lBuild(); }
        else { Console.WriteLine("no scene named " + pName); }
    }
}
