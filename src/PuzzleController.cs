using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A jigsaw: its children are the pieces (PuzzlePiece with a SpriteRenderer). Prepare records
/// where each piece sits in the assembled picture, DecomposePuzzle scatters them, and
/// ProcessPuzzle, called every frame with the pointer, lets the player drag them back.
/// </summary>
public class PuzzleController : MonoBehaviour
{
    #region Inspector
    // A piece let go within this distance (world units) of its place snaps there.
    public float mSnapDistance = 30f;

    // Time the pieces take to fly apart in DecomposePuzzle.
    public float mDecomposeTime = 0.5f;

    // Inverted rules: a piece already in its place can be picked up again.
    public bool invertedRules;
    #endregion

    #region Logic
    private List<PuzzlePiece> mPieces = new List<PuzzlePiece>();
    private PuzzlePiece mCurrentPiece;
    private Vector3 mGrabOffset;
    #endregion

    /// <summary>
    /// Takes the child pieces as they are now as the assembled picture.
    /// </summary>
    public void Prepare()
    {
        mPieces.Clear();
        mCurrentPiece = null;

        foreach (Transform lChild in transform)
        {
            PuzzlePiece lPiece = lChild.GetComponent<PuzzlePiece>();

            if (lPiece != null)
            {
                lPiece.mHomePosition = lChild.localPosition;
                lPiece.mIsPlaced = false;
                mPieces.Add(lPiece);
            }
        }
    }

    /// <summary>
    /// Sends every piece to a random spot in and around the picture, away from its own place; at
    /// once when pImmediate, else flying there.
    /// </summary>
    public void DecomposePuzzle(bool pImmediate)
    {
        if (mPieces.Count == 0)
        {
            return;
        }

        Vector3 lMin = mPieces[0].mHomePosition;
        Vector3 lMax = lMin;

        foreach (PuzzlePiece lPiece in mPieces)
        {
            lMin.x = System.Math.Min(lMin.x, lPiece.mHomePosition.x);
            lMin.y = System.Math.Min(lMin.y, lPiece.mHomePosition.y);
            lMax.x = System.Math.Max(lMax.x, lPiece.mHomePosition.x);
            lMax.y = System.Math.Max(lMax.y, lPiece.mHomePosition.y);
        }

        // The area is the picture grown on each side by a quarter of its size, and by at least a
        // few snap distances so that a small picture has room.
        float lLocalSnap = ToLocalDistance(mSnapDistance);
        float lMarginX = System.Math.Max((lMax.x - lMin.x) * 0.25f, lLocalSnap * 3f);
        float lMarginY = System.Math.Max((lMax.y - lMin.y) * 0.25f, lLocalSnap * 3f);

        foreach (PuzzlePiece lPiece in mPieces)
        {
            Vector3 lTarget = lPiece.mHomePosition;

            // Up to 20 draws for a spot that is not within two snap distances of the piece's place.
            for (int lTry = 0; lTry < 20; lTry++)
            {
                lTarget.x = Random.Range(lMin.x - lMarginX, lMax.x + lMarginX);
                lTarget.y = Random.Range(lMin.y - lMarginY, lMax.y + lMarginY);

                if ((lTarget - lPiece.mHomePosition).magnitude > lLocalSnap * 2f)
                {
                    break;
                }
            }

            lPiece.mIsPlaced = false;

            if (pImmediate)
            {
                lPiece.transform.localPosition = lTarget;
            }
            else
            {
                LeanTween.moveLocal(lPiece.gameObject, lTarget, mDecomposeTime).setEase(LeanTweenType.easeOutQuad);
            }
        }

        mCurrentPiece = null;
        GameEventManagerIc.EnqueueEvent("JigsawDecomposed", string.Empty);
    }

    public void SetPiecesActive(bool pActive)
    {
        foreach (PuzzlePiece lPiece in mPieces)
        {
            lPiece.gameObject.SetActive(pActive);
        }
    }

    /// <summary>
    /// One frame of input. pPressed down with nothing held picks up the top free piece under the
    /// pointer (DragPiece); the held piece follows the pointer; on release it goes to its place if
    /// it is near it (ReturnPiece), else stays where it is let go (DropPiece). With every piece in
    /// place it returns PuzzleAssembled. pRotation is not used: pieces don't turn.
    /// </summary>
    public PuzzleState ProcessPuzzle(Vector3 pPointerWorld, bool pPressed, float pRotation)
    {
        if (mCurrentPiece == null)
        {
            if (IsAssembled())
            {
                return PuzzleState.PuzzleAssembled;
            }

            if (pPressed)
            {
                mCurrentPiece = GetPieceAt(pPointerWorld);

                if (mCurrentPiece != null)
                {
                    mCurrentPiece.mIsPlaced = false;
                    mGrabOffset = mCurrentPiece.transform.position - pPointerWorld;
                    return PuzzleState.DragPiece;
                }
            }

            return PuzzleState.None;
        }

        Transform lPieceTrans = mCurrentPiece.transform;
        lPieceTrans.position = new Vector3(pPointerWorld.x + mGrabOffset.x, pPointerWorld.y + mGrabOffset.y, lPieceTrans.position.z);

        if (pPressed)
        {
            return PuzzleState.None;
        }

        PuzzlePiece lPiece = mCurrentPiece;
        mCurrentPiece = null;

        Vector3 lHomeWorld = transform.TransformPoint(lPiece.mHomePosition);
        Vector2 lDelta = new Vector2(lHomeWorld.x - lPieceTrans.position.x, lHomeWorld.y - lPieceTrans.position.y);

        if (lDelta.magnitude <= mSnapDistance)
        {
            lPieceTrans.localPosition = lPiece.mHomePosition;
            lPiece.mIsPlaced = true;
            return PuzzleState.ReturnPiece;
        }

        return PuzzleState.DropPiece;
    }

    /// <summary>
    /// The piece being dragged, or null.
    /// </summary>
    public PuzzlePiece GetCurrentPiece()
    {
        return mCurrentPiece;
    }

    public bool IsAssembled()
    {
        foreach (PuzzlePiece lPiece in mPieces)
        {
            if (!lPiece.mIsPlaced)
            {
                return false;
            }
        }

        return mPieces.Count > 0;
    }

    /// <summary>
    /// The drawn-on-top active piece whose sprite covers pPointerWorld; pieces in their place only
    /// with inverted rules.
    /// </summary>
    private PuzzlePiece GetPieceAt(Vector3 pPointerWorld)
    {
        PuzzlePiece lFound = null;
        int lFoundOrder = int.MinValue;

        foreach (PuzzlePiece lPiece in mPieces)
        {
            if (!lPiece.gameObject.activeInHierarchy || (lPiece.mIsPlaced && !invertedRules))
            {
                continue;
            }

            SpriteRenderer lRenderer = lPiece.GetComponent<SpriteRenderer>();
            Bounds lBounds = lRenderer.bounds;

            if (lBounds.Contains(new Vector3(pPointerWorld.x, pPointerWorld.y, lBounds.center.z)) && lRenderer.sortingOrder >= lFoundOrder)
            {
                lFound = lPiece;
                lFoundOrder = lRenderer.sortingOrder;
            }
        }

        return lFound;
    }

    /// <summary>
    /// A world distance in the pieces' local units.
    /// </summary>
    private float ToLocalDistance(float pWorldDistance)
    {
        float lScale = Mathf.Abs(transform.lossyScale.x);

        return lScale > Mathf.Epsilon ? pWorldDistance / lScale : pWorldDistance;
    }
}
