/*
 * Runs one jigsaw round on the puzzle chosen by Init. Init slides the board in and starts
 * PuzzleParent.StartPuzzle, which calls the static AnimFinished once the pieces are live; only
 * then does Update start passing the pointer to the puzzle controller each frame. Update reacts to
 * the state the controller returns with events, piece effects and a placement streak. A win, a
 * loss or a SkipMinigame event sets mGameFinished, which stops Update, and the board then spins
 * away and destroys itself. The static mInstance lets AnimFinished and GetPointerPosition reach
 * the scene's one board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class JigsawBoardManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake and read by the static members; a second board would overwrite it.
    /// </summary>
    private static JigsawBoardManager mInstance;
    public Camera mCamera;
    public PuzzleParent[] mAllPuzzles;
    public SpriteRenderer mSelfBackground;

    private bool mGameFinished;
    private bool mInit = false;
    /// <summary>
    /// Index into mAllPuzzles, set by Init; nothing here checks its range.
    /// </summary>
    private int mActivePuzzle;
    /// <summary>
    /// Counts placements in a row and is cleared by any drop.
    /// </summary>
    private int mContinuousJigsawPlaced = 0;

    void Awake() {
        mInstance = this;
    }

    void Start() {
        AddEventHandlers();
    }

    void OnDestroy() {
        RemoveEventHandlers();
    }

    /// <summary>
    /// Timeline from this call: the board waits 0.5 s, then over 0.8 s grows from 0.2 to full size,
    /// turns from 180 to 0 degrees and moves from (1280, -900) to (0, -30). StartPuzzle then waits
    /// 0.5 s, and StartP 1 s more, so input opens about 2.8 s after Init.
    /// </summary>
    public void Init(int pIx) {
        mActivePuzzle = pIx;

        mAllPuzzles[mActivePuzzle].gameObject.SetActive(true);
        transform.Rotate(0, 0, 180f);
        transform.localScale = new Vector3(0.2f, 0.2f, 1);
        transform.position = new Vector3(1280, -900, 0);
        LeanTween.scale(gameObject, Vector3.one, 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
        LeanTween.rotateZ(gameObject, 0, 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f);
        LeanTween.moveLocal(gameObject, new Vector3(0, -30, 0), 0.8f).setEase(LeanTweenType.easeOutQuad).setDelay(0.5f).setOnComplete(() => {
            StartCoroutine(mAllPuzzles[mActivePuzzle].StartPuzzle());
        });
        GameEventManagerIc.EnqueueEvent("BoardSlidingIn", 0.1f);
    }

    void Update() {
        // Until AnimFinished sets mInit, while the mini-game is paused, and after the round ends,
        // no input reaches the puzzle.
        if (mGameFinished || !mInit || MiniGameManager.IsPaused())
            return;

        PuzzlePiece piece = mAllPuzzles[mActivePuzzle].mPuzzleController.GetCurrentPiece();
        bool hitMouseDown = Input.GetMouseButtonDown(0);

        bool validPiece = piece != null;
        // A held piece keeps the press alive until the frame the button is released. With nothing
        // held, only a press made this frame counts, so just sweeping the pointer with the button
        // down does not pick up a piece.
        bool mousePressed = validPiece ? true : false;

        if (!mousePressed) {
            mousePressed = hitMouseDown;
        } else if (Input.GetMouseButtonUp(0)) {
            mousePressed = false;
        }
        // The rotation argument is always 0, as GetRotationDirection returns a constant.
        switch (mAllPuzzles[mActivePuzzle].mPuzzleController.ProcessPuzzle(GetPointerPosition(), mousePressed, GetRotationDirection())) {
            case PuzzleState.None:
                break;
            case PuzzleState.DragPiece:
                GameEventManagerIc.EnqueueEvent("JigsawPieceDragged", string.Empty);
                // The piece is read again because it may have been picked up during this
                // ProcessPuzzle call.
                piece = mAllPuzzles[mActivePuzzle].mPuzzleController.GetCurrentPiece();
                var juicyPieces = piece.transform.gameObject.GetComponent<JigsawPiece>();
                juicyPieces.ToggleElevate(true);
                break;
            case PuzzleState.ReturnPiece:
                mContinuousJigsawPlaced++;
                // The pop-up fires only at exactly 2, 4 and 6 in a row, with levels 1 to 3; from 7
                // on there are no more pop-ups until a drop resets the count.
                if (mContinuousJigsawPlaced == 2) {
                    GameEventManagerIc.EnqueueEvent("PopUpText",1);
                }
                else if (mContinuousJigsawPlaced == 4) {
                    GameEventManagerIc.EnqueueEvent("PopUpText",2);
                }
                else if (mContinuousJigsawPlaced == 6) {
                    GameEventManagerIc.EnqueueEvent("PopUpText",3);
                }
                GameEventManagerIc.EnqueueEvent("JigsawPiecePlaced", string.Empty);
                var juicyPiece = piece.transform.gameObject.GetComponent<JigsawPiece>();
                juicyPiece.ToggleShadow(false);
                juicyPiece.ToggleElevate(false);
                juicyPiece.Flash(2,0.2f);
                break;
            case PuzzleState.DropPiece:
                mContinuousJigsawPlaced = 0;
                var juicyDropper = piece.transform.gameObject.GetComponent<JigsawPiece>();
                juicyDropper.ToggleElevate(false);
                GameEventManagerIc.EnqueueEvent("JigsawPieceDropped", string.Empty);
                break;
            case PuzzleState.PuzzleAssembled:
                Won();
                break;
        }
    }

    public int GetPuzzleNum() {
        if (mAllPuzzles != null) {
            return mAllPuzzles.Length;
        }
        return 0;
    }

    public void Won() {
        mGameFinished = true;
        StartCoroutine(WinAnimation());
    }

    public void Lost() {
        // If the puzzle is already assembled when time runs out, the round counts as a win.
        if(mAllPuzzles[mActivePuzzle].mPuzzleController.IsAssembled()) {
            Won();        
            return;
        }
        
        mGameFinished = true;
        MiniGameManager.GameEnded(false);

        StartCoroutine(RemoveBoard());

        Debug.Log("Lost");
    }

    IEnumerator WinAnimation() {
        
        MiniGameManager.GameEnded(true);
        mAllPuzzles[mActivePuzzle].PuzzleWon();


        // The win path spends 1.5 s here and 2 s at the start of RemoveBoard before the board
        // leaves, about 5.3 s in all from Won to Destroy.
        yield return new WaitForSeconds(1.5f);
        GameEventManagerIc.EnqueueEvent("JigsawGameCleared", string.Empty);
        StartCoroutine(RemoveBoard());

    }

    IEnumerator RemoveBoard() {
        yield return new WaitForSeconds(2f);

        float aTimeTotal = 1.8f;
        float aTimeExtra = 0.9f;

        float aScaleSize = 0.2f;
        
        GameEventManagerIc.EnqueueEvent("SfxRemoveBoard", string.Empty);
        LeanTween.scale(this.gameObject, new Vector3(aScaleSize, aScaleSize, 1f), aTimeTotal).setEase(LeanTweenType.easeInQuad);
        // Two full turns over 2.7 s, which is longer than the 1.8 s wait below, so the spin is
        // still running when the object is destroyed.
        LeanTween.rotateAroundLocal(this.gameObject, Vector3.forward, -360 * 2, aTimeTotal + aTimeExtra).setEase(LeanTweenType.easeInQuad);
        // Goes back to the same point the board slid in from in Init.
        LeanTween.moveLocal(this.gameObject, new Vector3(1280, -900, 0), aTimeTotal).setEase(LeanTweenType.easeInCubic);

        yield return new WaitForSeconds(aTimeTotal);
        
        GameEventManagerIc.EnqueueEvent("FinishedRemoveBoard", string.Empty);
        Destroy(this.gameObject);

        yield break;
    }

    /// <summary>
    /// Static, so it uses mInstance's camera and not the caller's.
    /// </summary>
    static Vector3 GetPointerPosition() {
        Vector3 pointerPos = Vector3.zero;

        pointerPos = mInstance.mCamera.ScreenToWorldPoint(Input.mousePosition);
        return pointerPos;
    }

    float GetRotationDirection() {
        return 0;
    }

    void AddEventHandlers() {
        GameEventManagerIc.AddHandler("SkipMinigame", JigsawEventHandler);
    }

    void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("SkipMinigame", JigsawEventHandler);
    }

    void JigsawEventHandler(GameEventIc pEvent) {
        if(pEvent.mEventType == "SkipMinigame" && !mGameFinished){
            Won();
        }
    }

    /// <summary>
    /// Called by PuzzleParent.StartP once the pieces are active; setting mInit here is what lets
    /// Update begin.
    /// </summary>
    public static void AnimFinished() {
        mInstance.mInit = true;
        GameEventManagerIc.EnqueueEvent("ShowMiniGameHelpIfRequired", "Jigsaw");
        GameEventManagerIc.EnqueueEvent("PlaySfxLevelStart", string.Empty);
    }
}
