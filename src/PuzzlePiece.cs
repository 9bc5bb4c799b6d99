using UnityEngine;

/// <summary>
/// One jigsaw piece, a child of a PuzzleController, drawn by its SpriteRenderer.
/// </summary>
public class PuzzlePiece : MonoBehaviour
{
    public Vector3 mHomePosition;   // local position in the assembled picture
    public bool    mIsPlaced;       // put back on mHomePosition
}
