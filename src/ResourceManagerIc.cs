using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprites looked up by name and folder (Backgrounds/&lt;name&gt;) or by array index and folder
/// (Modifiers/&lt;ix&gt;, the animation frames of one rune modifier). The game's art is not here, so
/// each lookup gives a blank placeholder named after the sprite it stands for; the same name gives
/// the same sprite.
/// </summary>
public class ResourceManagerIc
{
    const int PLACEHOLDER_SIZE = 64;

    static Dictionary<string, Sprite> mSprites = new Dictionary<string, Sprite>();

    #region Globally accessable functions
    public static Sprite GetSprite(string pName, string pFolder)
    {
        string lPath = pFolder + "/" + pName;
        Sprite lSprite;
        if (!mSprites.TryGetValue(lPath, out lSprite) || lSprite == null)
        {
            Texture2D lTexture = new Texture2D(PLACEHOLDER_SIZE, PLACEHOLDER_SIZE);
            lTexture.name = lPath;
            lSprite = Sprite.Create(lTexture, new Rect(0f, 0f, PLACEHOLDER_SIZE, PLACEHOLDER_SIZE), new Vector2(0.5f, 0.5f), 100f);
            lSprite.name = lPath;
            mSprites[lPath] = lSprite;
        }

        return lSprite;
    }

    /// <summary>
    /// The frames of sprite array pIx in pFolder; a placeholder array has one frame, which the
    /// callers show as a still image.
    /// </summary>
    public static Sprite[] GetSpriteArray(int pIx, string pFolder)
    {
        return new Sprite[] { GetSprite(pIx.ToString(), pFolder) };
    }
    #endregion
}
