using UnityEngine;

// This script in the scene, will be used as a helper to load all sprites from
// different sprite sheets.

public class SpritesLoaderHelper : MonoBehaviour
{
    /// <summary>
    /// Serializable, so the nested sprite lists can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class SpriteArray
    {
        public Sprite[] mSprites;
    }

    public SpriteArray[] mArrays;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
