/*
 * Turns Escape, left-click and middle-click into CutsceneButtonPress events while input is
 * unpaused; input starts paused, is released on the first Update, and ToggleInputHandling can
 * pause it again.
 */
using UnityEngine;

public class CutsceneInputHandler : MonoBehaviour
{
    bool mIsInitialized = false;
    bool mPauseInput = true;

    void Start() {
        AddEventHandlers();
    }
    void OnDestroy() { RemoveEventHandlers(); }

    void Update() {
        if (!mIsInitialized) {
            InitInputHandler();
            mIsInitialized = true;
        }
        if (!mPauseInput) {
            // Mouse button 2 is the middle button; right-click is not counted.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2)) {
                GameEventManagerIc.EnqueueEvent("CutsceneButtonPress", 0);
            }
        }
    }

    void InitInputHandler() {
        mPauseInput = false;
    }


    void AddEventHandlers() { }

    void RemoveEventHandlers() { }

    void GameEventHandler(GameEventIc pEvent) { }

    public void ToggleInputHandling(bool pEnable) {
        mPauseInput = !pEnable;
    }
}
