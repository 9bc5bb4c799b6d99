/*
 * Wraps one jigsaw puzzle for JigsawBoardManager. Start gives every piece under the controller a
 * JigsawPiece and builds a hidden glow copy of the background. StartPuzzle prepares and breaks up
 * the puzzle, and StartP activates the pieces and calls back to the board. PuzzleWon freezes the
 * pieces and plays the win effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleParent : MonoBehaviour {
    public PuzzleController mPuzzleController;
    public SpriteRenderer mPuzzleBackground;
    public Color mBackgroundColor;
    public GameObject PrefabShadowObj;
    public GameObject PrefabGlowObj;
    public ParticleSystem Psys;

    private Color mOrigColor;
    private GameObject mGlowImg;
    public Material GlowMaterial;

    public void Start() {
        foreach (Transform child in mPuzzleController.transform) {
            var juicyPiece = child.gameObject;
            // Prefabs are set right after AddComponent, before the new component's Start runs,
            // which is where JigsawPiece uses them.
            var juicyComp = juicyPiece.AddComponent<JigsawPiece>();
            juicyComp.PrefabObjShadow = PrefabShadowObj;
            juicyComp.PrefabObjGlow = PrefabGlowObj;
        }

        // A copy of the background with the glow material, fully transparent and drawn one order
        // above the original; only FlashSize makes it visible.
        mGlowImg = Instantiate(mPuzzleBackground.gameObject, transform);
        var aGlowSpriteRenderer = mGlowImg.GetComponent<SpriteRenderer>();
        aGlowSpriteRenderer.material = GlowMaterial;
        aGlowSpriteRenderer.color = new Color(1,1,1,0);
        aGlowSpriteRenderer.sortingOrder += 1;
    }

    public IEnumerator StartPuzzle() {
        mPuzzleController.Prepare();
        yield return new WaitForSeconds(0.5f);
        mPuzzleController.DecomposePuzzle(false);
        mPuzzleController.invertedRules = false;

        // Saved here so FlashSize can tween the background back to it on a win.
        mOrigColor = mPuzzleBackground.color;
        mPuzzleBackground.color = mBackgroundColor;


        StartCoroutine(StartP());
    }

    private IEnumerator StartP() {
        yield return new WaitForSeconds(1f);
        mPuzzleController.SetPiecesActive(true);
        JigsawBoardManager.AnimFinished();
    }

    public void PuzzleWon() {
        mPuzzleController.SetPiecesActive(false);
        var obj = mPuzzleBackground.gameObject;
        StartCoroutine(FlashSize(obj, 2, 0.3f));
    }

    private IEnumerator FlashSize(GameObject pGameObj, int pHalfCycles, float pTimerPerHalfCycle) {
        int pCounter = 0;
        WaitForSeconds aWaiter = new WaitForSeconds(pTimerPerHalfCycle);
        Psys.Play();
        // The color tween and the wait both last 0.5 s, so the glow pulses start once the
        // background is back to its saved color.
        LeanTween.color(pGameObj, mOrigColor,  0.5f);
        yield return new WaitForSeconds(0.5f);
        while (pCounter < pHalfCycles) {
            // Each fade takes 95% of the half-cycle wait, so it ends before the next fade starts.
            // With 2 half cycles of 0.3 s this is one pulse up to 0.5 and back.
            LeanTween.alpha(mGlowImg, 0.5f, pTimerPerHalfCycle * 0.95f);

            yield return aWaiter;
            ++pCounter;
            LeanTween.alpha(mGlowImg, 0, pTimerPerHalfCycle * 0.95f);

            yield return aWaiter;
            ++pCounter;
        }
    }
}
