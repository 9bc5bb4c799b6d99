using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Door panel of the win dialog: fill bar, flying star essences and lock shake or unlock.
/// </summary>
public class UIWindialogPanelDoor : MonoBehaviour {
  // Inspectors
  public GameObject ObjPanelBase;
  public GameObject ObjLock;
  public GameObject ObjLockUnlocked;
  public GameObject ObjLockGlow;
  public GameObject ObjFiller;
  public GameObject ObjFillerHiLight;
  public GameObject ObjFillerCollide;
  public GameObject ObjAnimStart;
  public GameObject PrefabStarEssenceCollision;

  // UI Panel Objects Cache
  private Image mFill;
  private Image mFillHighlight;
  private Image mLock;
  private Image mLockGlow;
  private Image mFillCollide;

  // Use this for initialization
  void Awake () {
		// Get cached ui elements
    mFill = ObjFiller.GetComponent<Image>();
    mFillHighlight = ObjFillerHiLight.GetComponent<Image>();
    mFillCollide = ObjFillerCollide.GetComponent<Image>();
    mLock = ObjLock.GetComponent<Image>();
    mLockGlow = ObjLockGlow.GetComponent<Image>();
  }

  /// <summary>
  /// Change the Canvas' displayed amount of fill in the filler bar
  /// Will also mirror fill in the filler highlight component
  /// </summary>
  /// <param name="pFillValue">Fill amount ranging from 0.0f - 1.0f</param>
  public void SetFill(float pFillValue)
  {
    mFill.fillAmount = pFillValue;
    mFillHighlight.fillAmount = pFillValue;
  }

  /// <summary>
  /// Animate a fill change from it's starting point towards the end
  /// </summary>
  /// <param name="pNewFillValue">The new fill value, ranging from 0.0f - 1.0f</param>
  /// <param name="pTimer">Time in sec</param>
  /// <param name="pDelay">Time delay in sec</param>
  public void SetFillAnimate(float pNewFillValue, float pTimer, float pDelay)
  {
    LeanTween.value(mFill.fillAmount , pNewFillValue, pTimer)
      .setOnUpdate
      (
        (float pVal) =>
        {
          mFill.fillAmount = pVal;
          mFillHighlight.fillAmount = pVal;
        }
      ).setDelay(pDelay);
  }

  /// <summary>
  /// isTweening is checked on ObjFillerHiLight, so overlapping hits during a flash are skipped
  /// instead of stacking.
  /// </summary>
  public void FlashFillBar(float pTimer)
  {
    // If a flash is already occuring, don't flash again
    if (LeanTween.isTweening(ObjFillerHiLight) == true)
      return;

    // Fade in Highlight bar quickly
    LeanTween.alpha(mFillHighlight.rectTransform, 0.5f, pTimer * 0.9f);

    // Fade out Highlight bar
    LeanTween.alpha(mFillHighlight.rectTransform, 0f, pTimer * 0.9f).setDelay(pTimer);

    // Fade in Collide bar quickly
    LeanTween.alpha(mFillCollide.rectTransform, 1f, pTimer * 0.9f);

    // Fade out Collide bar
    LeanTween.alpha(mFillCollide.rectTransform, 0f, pTimer * 0.9f).setDelay(pTimer);
  }

  /// <summary>
  /// Instantiates an itemGO on the appropriate fill bar. This star essence animates towards the lock panel located in ObjAnimStart.
  /// Upon colliding with the ObjAnimStart area, it will spawn another itemGO and will kill itself, thus occluding any errors when colliding.
  /// Each star spawns in succession, spaced at 0.1s. Order of operations: instantiate, destroy
  /// </summary>
  /// <param name="pNum">The number of star essences to spawn</param>
  /// <param name="pDelay">The entire animation's start point</param>
  /// <returns>The delay needed to end the process</returns>
  public float SpawnStarEssence(int pNum, float pDelay)
  {
    float aTimeDelayToStart = 0f;
    float aAnimationTime = 0.7f;

    // Spawn each star essence
    for(int i=0; i< pNum; i++)
    {
      // Instantiate each star and initialize
      GameObject aObjImg = Instantiate(ObjAnimStart, ObjAnimStart.transform.position, Quaternion.identity, ObjAnimStart.transform);
      RectTransform aImgRect = aObjImg.GetComponent<RectTransform>();
      aImgRect.anchoredPosition = Vector2.zero;
      aObjImg.transform.SetParent(ObjFiller.transform, true);

      // Calculated delay start
      float aDelay = pDelay + (i * 0.1f);

      // Animate each star to the lock panel for the specified anim time
      LeanTween.move(aImgRect, new Vector3(0, -10, 0), aAnimationTime)
        .setDelay(aDelay)
        .setEase(LeanTweenType.easeOutQuad)
        .setOnComplete(
        () => {
          Destroy(aObjImg, 0.1f);
          FlashFillBar(0.1f);
        })
        .setOnStart(() => { AudioManager.PlaySfx("sfx_whoosh_small"); });

      // Fade it out near the end of the anim
      LeanTween.alpha(aImgRect, 0f, 0.1f).setDelay(aDelay + (aAnimationTime * 0.9f) - 0.1f)
        .setOnStart(
        ()=>
        {
          // Spawn star essence collision anim
          GameObject aObjHitAnim = Instantiate(PrefabStarEssenceCollision, ObjFillerCollide.transform.position, Quaternion.identity, ObjFillerCollide.transform);
          RectTransform aHitRect = aObjHitAnim.GetComponent<RectTransform>();
          aHitRect.anchoredPosition = Vector2.zero;
          Destroy(aObjHitAnim, 0.7f);
        });

      // Save end time
      aTimeDelayToStart = aDelay + aAnimationTime + 0.2f;
    }

    return aTimeDelayToStart;
  }

  /// <summary>
  /// Coroutine that does a shaking animation manually on the door lock. 
  /// Has a waiting timer between two frames as wsll as a pause after a number of interval frames.
  /// </summary>
  /// <param name="pFullShakes">Number of full shakes to play in one coroutine play</param>
  /// <param name="aMagnitude">Magnitude of shake </param>
  /// <param name="pNumShakes">Number of shakes per full shake</param>
  /// <param name="pTime">Time length of each shake</param>
  /// <param name="aBigPause">Time length of big pause</param>
  /// <returns></returns>
  private IEnumerator LockShaker(int pFullShakes, float aMagnitude, int pNumShakes ,float pTime, float aBigPause)
  {
    // Initialize used times wait time
    WaitForSeconds aShakePause = new WaitForSeconds(pTime);
    WaitForSeconds aBigWait = new WaitForSeconds(aBigPause);

    // Cache old position
    RectTransform aRect = ObjLock.GetComponent<RectTransform>();
    Vector2 aOldPos = aRect.anchoredPosition;

    int aShakes = pFullShakes;

    // pFullShakes of 0 or less never breaks, so the shake runs until the object is disabled or
    // destroyed.
    while(true)
    {
      AudioManager.PlaySfx("sfx_slider_move_failed");
      // Do small shakes
      for (int i = 0; i < pNumShakes; i++)
      {
        // Randomize shake magnitude
        Vector2 aShake1 = new Vector2(UnityEngine.Random.Range(0, aMagnitude), UnityEngine.Random.Range(0, aMagnitude));
        aRect.anchoredPosition = aOldPos + aShake1;
        yield return aShakePause;
      }
      // Timeout
      yield return aBigWait;
      // Break if pFullShakes is more than zero and aShakes is 0
      if(pFullShakes > 0)
      {
        aShakes -= 1;
        if (aShakes <= 0)
          break;
      }
    }
  }

  /// <summary>
  /// Shakes the lock on this panel for N full shakes
  /// </summary>
  /// <param name="pFullShakes">Number of full shakes before stopping. If 0 it will shake forever</param>
  /// <param name="aMagnitude">Magnitude of the shake from 0 to N</param>
  /// <param name="pNumShakes">Number of shakes per full shake</param>
  /// <param name="pTime">Time of each shake</param>
  /// <param name="aBigPause">Time length of the big pause between each interval</param>
  public void ShakeLock(int pFullShakes, float aMagnitude, int pNumShakes ,float pTime, float aBigPause)
  {
    // Play shaker coroutine will death operation manually implemented by monobehaviour class
    StartCoroutine(LockShaker(pFullShakes, aMagnitude, pNumShakes, pTime, aBigPause));
  }

  public void Unlock(float pRotTime, float pSize, float pDelay)
  {
    // Rotate Lock glow in place after a tad bit of delay
    RectTransform aLockGlowRect = ObjLockGlow.GetComponent<RectTransform>();
    RectTransform aLockRect = ObjLock.GetComponent<RectTransform>();
    RectTransform aLockClearedRect = ObjLockUnlocked.GetComponent<RectTransform>();

    LeanTween.alpha(aLockGlowRect, 0.54f, 0.1f).setDelay(pDelay);
    // 361 degrees so the glow makes one full turn.
    LeanTween.rotate(aLockGlowRect, 361, pRotTime).setDelay(pDelay + 0.05f).setOnComplete(
      ()=>
      {
        AudioManager.PlaySfx("sfx_door_opens");
      });
    // One full shake alongside the glow spin.
    ShakeLock(1, 4, 8, 0.01f, 1);



    // Fade in new lock design, fade out old one
    float aTotalDelay = pDelay + pRotTime;
    LeanTween.alpha(aLockRect, 0.0f, 0.1f).setDelay(aTotalDelay);
    LeanTween.alpha(aLockGlowRect, 0, 0.1f).setDelay(aTotalDelay);
    LeanTween.alpha(aLockClearedRect, 1, 0.1f).setDelay(aTotalDelay);

    // Spawn happy animation
    GameObject aObjHitAnim = Instantiate(PrefabStarEssenceCollision, ObjLockGlow.transform.position, Quaternion.identity, ObjLockGlow.transform);
    RectTransform aHitRect = aObjHitAnim.GetComponent<RectTransform>();
    aHitRect.anchoredPosition = Vector2.zero;
    Destroy(aObjHitAnim, 0.7f);
  }
}
