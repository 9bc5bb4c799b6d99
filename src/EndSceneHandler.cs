/*
 * Runs the ending scene as a timed state machine driven from Update: fade in, god glow, a run of
 * headings, then a row of choices. Each heading stays 6 s or until Escape or a left or middle
 * click, and after the third heading the choices appear without that heading fading. ChoiceTaken,
 * called with a choice index, hides the choices, shows that outcome's text and voiceover and moves
 * the machine to FinalDialog. A click or a 120 s timeout then fades everything and switches to the
 * Credits scene. Alongside this, the GodRoom track is restarted whenever it stops, until a choice
 * is made.
 */
using Lean.Pool;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class EndSceneHandler : MonoBehaviour {
    public enum EndSceneState { None = 0, Loading, Heading, ShowingHeading, Choices, FinalDialog, End }

	/// <summary>
	/// Voiceover names, indexed by the same choice index as mOutcomeTextLoc.
	/// </summary>
	public string[] mOutcomeStrs;
    string mVoiceOver = string.Empty;

    public Image mGodGlow;
    public FadeTmProText mHeadingText;
    public CanvasGroup mChoiceButtons;
    public FadeTmProText[] mChoicesText;
    public CanvasGroup mFinalDialogBox;
    public FadeTmProText mOutcomeText;
    public FadeTmProText mAnywhereContinue;
    public PanelFadeToBlack mMainFader;

    /// <summary>
    /// Localization keys; the headings need at least three entries, and mChoicesTextLoc needs one
    /// entry for each entry of mChoicesText.
    /// </summary>
    public string[] mHeadingTextLoc;
    public string[] mChoicesTextLoc;
    public string[] mOutcomeTextLoc;
    public string mAnywhereContTextLoc;

    public ParticleSystem mWinPsys;

    EndSceneState mState = EndSceneState.None;
    float mStateTimer = 0.0f;
    int mHeaderIx = 0;
    bool mMusicStopped;
    /// <summary>
    /// Counts down only while GodRoom is silent: 1 s before the first play, then 20 s of silence
    /// before each replay.
    /// </summary>
    float mPlayingCounterMusic = 1.0f;

    void Start () {
        mMainFader.Fade(false, 0.3f, 0.2f);
        mStateTimer = 0.5f;
        mState = EndSceneState.Loading;

        TowerGenerator.ToggleDisplayTowerParts(false);
        TowerGenerator.ToggleClouds(false);
    }


    void Update () {
        // play another music if not already
        if (!mMusicStopped && !AudioManager.IsPlaying("GodRoom")) {
            mPlayingCounterMusic -= Time.deltaTime;
            if (mPlayingCounterMusic <= 0.0f) {
                AudioManager.PlayMusic("GodRoom", false);
                AudioManager.Fade("GodRoom", 0.5f);
                mPlayingCounterMusic = 20.0f;
            }
        }

        // None is also the waiting state after the choices are shown, until ChoiceTaken moves
        // things on.
        if (mState == EndSceneState.None) {  }
        else if (mState == EndSceneState.Loading) {
            mStateTimer -= Time.deltaTime;
            if (mStateTimer > 0.0f) return;
            
            // god glow comes on
            LeanTween.alpha(mGodGlow.rectTransform, 1.0f, 0.8f).setDelay(0.2f);
            mStateTimer = 0.6f;
            mState = EndSceneState.Heading;
        }
        else if (mState == EndSceneState.Heading) {
            mStateTimer -= Time.deltaTime;
            if (mStateTimer > 0.0f) return;
            // mHeaderIx is advanced after use, so the three passes read entries 0, 1 and 2.
            mHeadingText.SetText(LocalizationManager.GetTranslation(mHeadingTextLoc[mHeaderIx]));
            mHeadingText.Fade(true, 0.6f);
            AudioManager.PlaySfx("sfx_magic_dust", -1);
            mState = EndSceneState.ShowingHeading;
            mStateTimer = 6.0f;         // give the player some time to read it
            ++mHeaderIx;
        }
        else if (mState == EndSceneState.ShowingHeading) {
            mStateTimer -= Time.deltaTime;
            // This is checked right after the third heading is shown: the 6 s wait and the
            // fade-out are skipped, and the heading stays up until ChoiceTaken fades it.
            if (mHeaderIx == 3) {       // special case for the last heading. Just show the choices.
                mState = EndSceneState.Choices;
                mStateTimer = 0.7f;
                return;
            }
            // Waits until the timer runs out or the player presses; after that the heading fades
            // and the machine returns to Heading after 0.4 s for the next one.
            if (mStateTimer > 0.0f && !Input.GetKeyDown(KeyCode.Escape) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(2)) return;
            mHeadingText.Fade(false, 0.4f);
            mStateTimer = 0.4f;
            mState = EndSceneState.Heading;
        }
        else if (mState == EndSceneState.Choices) {
            mStateTimer -= Time.deltaTime;
            if (mStateTimer > 0.0f) return;

            mChoiceButtons.gameObject.SetActive(true);
            LeanTween.alphaCanvas(mChoiceButtons, 1.0f, 0.6f);

            for (int i=0; i<mChoicesText.Length; ++i) {
                mChoicesText[i].SetText(LocalizationManager.GetTranslation(mChoicesTextLoc[i]));
                mChoicesText[i].Fade(true, 0.3f);
            }

            // No state handles the choices after this; ChoiceTaken drives the rest.
            mState = EndSceneState.None;
        }
        else if (mState == EndSceneState.FinalDialog) {
            mStateTimer -= Time.deltaTime;
            if (mStateTimer > 0.0f && !Input.GetKeyDown(KeyCode.Escape) && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(2)) return;

            AudioManager.Fade(mVoiceOver, 0.2f, true);

            // The dialog box is deactivated only once its fade reaches zero.
            LeanTween.alphaCanvas(mFinalDialogBox, 0.0f, 0.5f).setOnComplete(() => {
                mFinalDialogBox.gameObject.SetActive(false);
            });
            mMainFader.Fade(true, 0.2f, 0.4f);

            mState = EndSceneState.End;
        }
        else if (mState == EndSceneState.End) {
            // End lasts one frame: it starts the exit coroutine and drops to None, so the
            // coroutine is not started twice.
            StartCoroutine(ExitWithDelay(0.5f));
            mState = EndSceneState.None;
        }
    }

    IEnumerator ExitWithDelay(float pDelay) {
        yield return new WaitForSeconds(pDelay);
        GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { "Credits" });
    }

    public void ChoiceTaken(int pCIx) {
        AudioManager.PlaySfx("ui_button_click_big", -1);
        // Stops the GodRoom replay loop in Update.
        mMusicStopped = true;

        LeanTween.alphaCanvas(mChoiceButtons, 0.0f, 0.3f).setOnComplete(() => {
            mChoiceButtons.gameObject.SetActive(false);
        });
        mHeadingText.Fade(false, 0.3f);
        mFinalDialogBox.gameObject.SetActive(true);
        LeanTween.alphaCanvas(mFinalDialogBox, 1.0f, 0.6f);

        StartCoroutine(ShowOutcomeText(pCIx));
    }

    /// <summary>
    /// Staggers the outcome. 0.35 s after the dialog starts fading in, the text, particles and
    /// voiceover start; 0.35 s later the continue prompt shows and FinalDialog begins, so clicks
    /// before that are not read.
    /// </summary>
    IEnumerator ShowOutcomeText(int pCIx) {
        mVoiceOver = mOutcomeStrs[pCIx];

        yield return new WaitForSeconds(0.35f);
        mOutcomeText.SetText(LocalizationManager.GetTranslation(mOutcomeTextLoc[pCIx]));
        mOutcomeText.Fade(true, 0.5f);
        mWinPsys.Play();

        AudioManager.PlayMusic(mVoiceOver, false, 0.4f);
        AudioManager.PlaySfx("sfx_magic_01", -1);
        yield return new WaitForSeconds(0.35f);

        mAnywhereContinue.SetText(LocalizationManager.GetTranslation(mAnywhereContTextLoc));
        mAnywhereContinue.Fade(true, 0.5f);
        mStateTimer = 120.0f;       // till the end of time
        mState = EndSceneState.FinalDialog;
    }
}
