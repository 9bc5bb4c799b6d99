using UnityEngine;

public static partial class Scenes
{
    static void Tower()
    {
    }
    static void Cutscene()
    {
    }
    static void EndScene()
    {
    }
    static void Credits()
    {
    }
}
