/*
 * Turns left clicks into picks: the click is converted to a world point and every 2D collider
 * under it is tested. The search ends at the first object tagged HogObjPickable whose OnClick
 * returns true. Input starts paused and is released on the first Update; the static
 * ToggleInputHandling pauses it through the instance recorded in Awake.
 */
using UnityEngine;

public class HOGInputHandler : MonoBehaviour
{
    static HOGInputHandler _mInstance = null;

    bool mIsInitialized = false;
    bool mButtonPressed = false;
    Camera mCamera;
    Vector2 mClickStartingPos = Vector2.zero;

    bool mPauseInput = true;

    static Vector3 _OldMousePos = default(Vector3);
    static Vector3 _MousePosInWorld = default(Vector3);

    void Awake() {
        _mInstance = this;
    }

    void Start() { AddEventHandlers(); }
    void OnDestroy() { RemoveEventHandlers(); }

    void Update() {
        if (!mIsInitialized) {
            InitInputHandler();
            mIsInitialized = true;
        }
        if (!mPauseInput) {
            if (mCamera == null) mCamera = Camera.main;

            if (Input.GetMouseButtonDown(0)) {
                Vector3 mousePos = mCamera.ScreenToWorldPoint(Input.mousePosition);
                Vector2 aPos = new Vector2(mousePos.x, mousePos.y);

                bool objClicked = false;
                // A zero direction makes the cast report the colliders that overlap the point
                // itself.
                RaycastHit2D[] raycastAll = Physics2D.RaycastAll(aPos, Vector2.zero);
                if (raycastAll != null && raycastAll.Length > 0) {

                    foreach(RaycastHit2D aCastResult in raycastAll) {
                        if (aCastResult.collider.tag == "HogObjPickable") {
                            HOGSceneOBJI objScript = aCastResult.collider.gameObject.GetComponent<HOGSceneOBJI>();
                            objClicked = objScript.OnClick(objScript, mousePos);
                            if (objClicked) break;
                        }
                    }
                }

                // Each left click counts as a move, whether or not it hit anything.
                if (GameManagerIc.IsInstantiated()) {
                    PlayStatsIc aPlayStat = GameManagerIc.GetPlayStats();
                    ++aPlayStat.mMoves;
                }
            }
        }

        // Checked even while input is paused.
        if (Input.GetKeyDown(KeyCode.F1)) {
            GenMiscHelpers.TakeScreenshot("TowerOfGod");
        }
    }
    private void InitInputHandler() {
        mPauseInput = false;
    }

    void AddEventHandlers() {
    }
    void RemoveEventHandlers() {
    }
    void GameEventHandler(GameEventIc pEvent) {
    }

    public static void ToggleInputHandling(bool pEnable) {
        _mInstance.mPauseInput = !pEnable;
    }

    /// <summary>
    /// Converts to world space only when the screen position changes, so a camera move on its own
    /// leaves the cached value as it was.
    /// </summary>
    public static Vector3 GetMousePos() {
        if (Input.mousePosition != _OldMousePos) {
            _OldMousePos = Input.mousePosition;
            _MousePosInWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        return _MousePosInWorld;
    }
}
