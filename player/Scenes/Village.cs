using UnityEngine;

public static partial class Scenes
{
    static void Village()
    {
    }
    static void LevelMap()
    {
    }
}
