/*
 * Inherits all HOGSceneOBJI behaviour unchanged, so its clicks return false.
 */
using UnityEngine;

public class HOGSceneBG : HOGSceneOBJI
{
    void Start()
    {
    }

    void Update()
    {
    }
}
