/*
 * Gives each jigsaw piece a drop shadow and a glow, both copies of the piece's own sprite made
 * from prefabs that PuzzleParent assigns before Start runs. JigsawBoardManager raises a piece
 * while it is dragged, lowers it on drop or placement, and on placement fades the shadow and
 * flashes the glow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JigsawPiece : MonoBehaviour {
    public GameObject PrefabObjShadow;
    public GameObject PrefabObjGlow;
    
    private GameObject mObjShadow;
    private SpriteRenderer mShadowSpriteRenderer;
    private Color mShadowColor;
    private GameObject mObjGlow;
    private SpriteRenderer mGlowSpriteRenderer;
    private Color mGlowColor;
    private SpriteRenderer mSpriteRenderer;
    /// <summary>
    /// Sorting order the piece had in Start; every raise and lower is measured from it.
    /// </summary>
    private int mLayerPosOld;
    private ParticleSystem mPsys;
    void Start() {
        mSpriteRenderer = this.gameObject.GetComponent<SpriteRenderer>();
        var sprt = mSpriteRenderer.sprite;
        
        mLayerPosOld = mSpriteRenderer.sortingOrder;
        
        mObjShadow = Instantiate(PrefabObjShadow, transform);
        // The shadow is offset 4 units right and 4 down, and the dragged offset is 6 and 6, so a
        // raised piece looks higher.
        mObjShadow.transform.localPosition = new Vector3(4,-4,0);
        mObjShadow.SetActive(true);
        mShadowSpriteRenderer = mObjShadow.GetComponent<SpriteRenderer>();
        mShadowColor = mShadowSpriteRenderer.color;
        mShadowSpriteRenderer.sprite = sprt;

        mObjGlow = Instantiate(PrefabObjGlow, transform);
        mObjGlow.SetActive(true);
        mObjGlow.GetComponent<SpriteRenderer>().sprite = sprt;
        mPsys = mObjGlow.GetComponent<ParticleSystem>();
    }

    public void ToggleShadow(bool pOn) {
        // Cancelling first stops an earlier fade on the shadow from overriding this one.
        LeanTween.cancel(mObjShadow);
        if (pOn) {
            LeanTween.alpha(mObjShadow, 1, 0.3f);
        }
        else {
            LeanTween.alpha(mObjShadow, 0, 0.1f);
        }
    }

    public void ToggleElevate(bool pElevate) {
        if (pElevate) {
            // Raised: piece at old+2 and shadow at old+1, so both draw above resting pieces;
            // lowered: piece at old and shadow at old-1, under it.
            mSpriteRenderer.sortingOrder = mLayerPosOld + 2;
            mShadowSpriteRenderer.sortingOrder = mLayerPosOld + 1;
            mObjShadow.transform.localPosition = new Vector3(6,-6,0);
        }
        else {
            mSpriteRenderer.sortingOrder = mLayerPosOld;
            mShadowSpriteRenderer.sortingOrder = mLayerPosOld - 1;
            mObjShadow.transform.localPosition = new Vector3(4,-4,0);
        }
    }

    public void Flash(int pHalfCycles, float pHalfCycleTime) {
        StartCoroutine(FlashJigsaw(pHalfCycles, pHalfCycleTime));
        mPsys.Play();
    }

    IEnumerator FlashJigsaw(int pHalfCycles, float pHalfCycleTime) {
        WaitForSeconds aWaitHalf = new WaitForSeconds(pHalfCycleTime);
        int aCounter = 0;
        // Each loop counts two half cycles, so the count rounds up to an even number. Flash(2,
        // 0.2) runs one loop: glow up to 0.7 over 0.2 s, then back to 0 over 0.2 s. A count of 3
        // would run two loops.
        while(aCounter < pHalfCycles) {
            LeanTween.alpha(mObjGlow, 0.7f, pHalfCycleTime);
            
            yield return aWaitHalf;
            ++aCounter;

            LeanTween.alpha(mObjGlow, 0, pHalfCycleTime);
            
            yield return aWaitHalf;
            ++aCounter;
        }
    }
}
