/// <summary>
/// What PuzzleController.ProcessPuzzle did this frame.
/// </summary>
public enum PuzzleState
{
    None,               // nothing happened, or the held piece follows the pointer
    DragPiece,          // a piece was picked up
    ReturnPiece,        // the held piece was let go near its place and put there
    DropPiece,          // the held piece was let go elsewhere
    PuzzleAssembled     // every piece is in its place
}
