/*
 * Plays an intro sequence of text cards, one at a time, read from CutsceneDataMain group 0. Start
 * fades the screen in, swaps the menu music for the cutscene music and waits one second. Update
 * then calls BeginDisplayCutscene, which sets the index to -1 and the timer to zero so that the
 * next frame loads card 0. Each card runs its before-actions when it is shown and its
 * after-actions when its timer runs out, and both kinds go out as ExecuteAction events. A
 * CutsceneButtonPress event zeroes the timer to skip ahead, and after the last card the screen
 * fades to black and BeginGame is enqueued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class CutsceneHandler : MonoBehaviour
{
    /// <summary>
    /// Default seconds per card; a card's own mTimeDelay, and then its voiceover length, can
    /// override it.
    /// </summary>
    public float TextDisplayTime = 4.0f;
    public GameObject mTextMesh;
    public GameObject mWalker;
    public GameObject mFader;

    /// <summary>
    /// Shared countdown: first the one-second wait before the first card, then the time left on the
    /// current card.
    /// </summary>
    float mTimer;
    bool mIsCutsceneDisplaying = false;
    /// <summary>
    /// Set once the last card finishes, so Update neither restarts the opening wait nor shows more
    /// cards.
    /// </summary>
    bool mIsCutsceneEnded = false;
    int mCutsceneGroup;
    int mCutsceneIx;
    CutsceneDataMain.CutsceneData mCutsceneDataCurrent;
    FadeTmProText mTextFader;
    ManWalking mWalkerScript;
    string mVoiceOverLast = string.Empty;

    void Start() {
        mTextFader = mTextMesh.GetComponent<FadeTmProText>();
        mWalkerScript = mTextMesh.GetComponent<ManWalking>();

        AddEventHandlers();
        mTimer = 1.0f;
        mFader.GetComponent<PanelFadeToBlack>().Fade(false, 0.3f);

        AudioManager.Fade("menu", 0.5f, true);
        AudioManager.PlayMusic("cutscene", false);
        AudioManager.Fade("cutscene", 0.5f);
        PlayerPrefs.SetInt("FadeInFromBlack", 0);
    }
    void OnDestroy() { RemoveEventHandlers(); }
    
    void Update() {
        if (mIsCutsceneDisplaying) {
            mTimer -= Time.deltaTime;

            if (mTimer <= 0.0f) {
                // handle actions after
                if (mCutsceneDataCurrent != null && mCutsceneDataCurrent.mActions != null && mCutsceneDataCurrent.mActions.Length > 0) {
                    // After-actions of the card that just expired; on the very first pass this is
                    // skipped because no card is loaded before index 0.
                    for (int i = 0; i < mCutsceneDataCurrent.mActions.Length; ++i) { ExecuteAction(mCutsceneDataCurrent.mActions[i], false); }
                }

                // look up new cutscene
                int size = CutsceneDataMain.GetCutsceneDataSize(mCutsceneGroup);
                // With N cards the end comes once the index reaches N-1; with zero cards the
                // starting index -1 already equals size-1, so the sequence ends at once.
                if (mCutsceneIx >= size - 1) {
                    mIsCutsceneEnded = true;
                    mIsCutsceneDisplaying = false;
                    mTextFader.Fade(false, 0.1f);
                    // fade to black
                    mFader.GetComponent<PanelFadeToBlack>().Fade(true, 0.3f);

                    GameEventManagerIc.EnqueueEvent("BeginGame", 0.3f);
                    return;
                }
                else {
                    mTimer = TextDisplayTime;
                    ++mCutsceneIx;
                    Debug.Log("Displaying Cutscene");
                    mCutsceneDataCurrent = CutsceneDataMain.GetCutsceneData(mCutsceneGroup, mCutsceneIx);
                    // update to new time delay
                    if (mCutsceneDataCurrent.mTimeDelay > Mathf.Epsilon) mTimer = mCutsceneDataCurrent.mTimeDelay;
                }

                StartCoroutine(DisplayCutsceneDataCurrent());
            }
        }
        else if (!mIsCutsceneEnded) {
            mTimer -= Time.deltaTime;
            if (mTimer <= 0.0f) {
                BeginDisplayCutscene();
            }
        }
    }

    void BeginDisplayCutscene() {
        Debug.Log("Begin Display Cutscene");
        mIsCutsceneDisplaying = true;
        mCutsceneGroup = 0;
        mCutsceneIx = -1;
        mTimer = 0.0f;
    }

    /// <summary>
    /// Hides the previous text for 0.1 s and shows the translated text, using the raw id when the
    /// translation is empty. It then stops the last voiceover, starts the new one and runs the
    /// before-actions. A 3.2 s voiceover sets the timer to 4.7 s; that override lands after the 0.1
    /// s wait, so the timer set in Update has already counted down a little.
    /// </summary>
    IEnumerator DisplayCutsceneDataCurrent() {
        mTextFader.Fade(false, 0.1f);
        yield return new WaitForSeconds(0.1f);

        string aText = string.Empty;
        if (!string.IsNullOrEmpty(mCutsceneDataCurrent.mTextID)) {
            aText = LocalizationManager.GetTranslation(mCutsceneDataCurrent.mTextID);
        }
        if (string.IsNullOrEmpty(aText)) aText = mCutsceneDataCurrent.mTextID;

        mTextFader.SetText(aText);
        mTextFader.Fade(true, 0.3f);

        // play audio
        if (!string.IsNullOrEmpty(mVoiceOverLast))
        {
            AudioManager.StopMusicSfx(mVoiceOverLast);
        }
        if (!string.IsNullOrEmpty(mCutsceneDataCurrent.mVoiceover)) {
            AudioManager.PlayMusic(mCutsceneDataCurrent.mVoiceover, false);
            mVoiceOverLast = mCutsceneDataCurrent.mVoiceover;
            mTimer = AudioManager.GetAudioLength(mCutsceneDataCurrent.mVoiceover) + 1.5f;
        }

        // handle actions before
        if (mCutsceneDataCurrent.mActions != null && mCutsceneDataCurrent.mActions.Length > 0) {
            for (int i = 0; i < mCutsceneDataCurrent.mActions.Length; ++i) { ExecuteAction(mCutsceneDataCurrent.mActions[i], true); }
        }
    }

    /// <summary>
    /// Action strings are split on underscores: the first token must match the phase (before or
    /// after) and the second is sent as the action name together with mActionData. For example,
    /// before_startwalk becomes an ExecuteAction event carrying startwalk.
    /// </summary>
    void ExecuteAction(CutsceneDataMain.Action pAction, bool pBefore) {
        string prefix = pAction.mAction;
        string[] tokensAction = prefix.Split('_');
        if (pBefore && tokensAction[0] != "before") return;
        else if (!pBefore && tokensAction[0] != "after") return;

        GameEventManagerIc.EnqueueEvent("ExecuteAction", new object[] { tokensAction[1], pAction.mActionData });
    }
    void AddEventHandlers() { GameEventManagerIc.AddHandler("CutsceneButtonPress", GameEventHandler); }
    void RemoveEventHandlers() { GameEventManagerIc.RemoveHandler("CutsceneButtonPress", GameEventHandler); }
    void GameEventHandler(GameEventIc pEvent) {
        // Presses before the first card or after the end are ignored, because
        // mIsCutsceneDisplaying is false then.
        if (pEvent.mEventType == "CutsceneButtonPress" && mIsCutsceneDisplaying) {
            mTimer = 0.0f;
        }
    }
}
