/*
 * Runs the level-complete dialog as a per-frame state machine: it fades in, brings in the earned
 * stars one at a time, then counts up the score and after it the gold. OnEnable or Show loads the
 * totals and starts the fade, and Update then advances mState. WaitStateChange holds for
 * mStateChangeTimer, then switches to mNextState and gives it mStateChangeTimer2 as its duration.
 * Each BeginUpdate method fixes a per-second rate and starts the shared icon pulse and scroll loop
 * before its count state runs. The first click starts the door coroutine; a later click, or the
 * coroutine's end, fades the dialog out and queues a game event.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;







/// <summary>
/// Implements Fadeable; Fade(false, ...) hides it, and ToogleDieOnFadeout decides whether the
/// hidden object is also destroyed.
/// </summary>
public class UIWinDialog : MonoBehaviour, Fadeable

{

  /// <summary>
  /// Each value is an index into mUIObjects, so the inspector array must list its objects in
  /// exactly this order; ImgStar1 to ImgStar3 are consecutive, which AnimateStar relies on.
  /// </summary>
  private enum UIIDs

  {

    MainDialog,

    Score,

    WoodNum,

    IronNum,

    StoneNum,

    GoldNum,

    StarBase,

    WoodImg,

    IronImg,

    StoneImg,

    GoldImg,

    TextScore,

    TextTitle,

    ImgBgStar1,

    ImgStar1,

    ImgStar2,

    ImgStar3,

    ImgBgStar2,

    PsysTrophyStars,

    ObjTrophyDisplay, 

    ObjDoorDisplay,

    ButtonOK

  }
  /// <summary>
  /// Declaration order matters: OnClick treats every state before DisplayDoor as not yet showing
  /// the door.
  /// </summary>
  private enum State

  {

    WaitStateChange,

    FadingIn,

    StarAnim,

    ScoreAnim,

    WoodAnim,

    IronAnim,

    StoneAnim,

    GoldAnim,

    Idle,

    DisplayDoor,
  }


  public GameObject[]

    mUIObjects;
  


  private bool

    mIsFadingOut,

    mDieOnFadeout;


  private float

    mFadeTimer,

    mStarAnimTimer;

  private bool

    mStarAnimActive;


  /// <summary>
  /// mStateChangeTimer is the time left in the current step; mStateChangeTimer2 is the duration
  /// WaitStateChange loads into it when it hands over to mNextState.
  /// </summary>
  private float

    mStateChangeTimer,

    mStateChangeTimer2;


  /// <summary>
  /// Displayed values are floats so per-frame increments smaller than one accumulate instead of
  /// being lost.
  /// </summary>
  private float

    mShownScore,

    mShownWood,

    mShownIron,

    mShownStone,

    mShownGold;

  

  private int

    mCurScore,

    mCurWood,

    mCurIron,

    mCurStone,

    mCurGold;


  /// <summary>
  /// Count rates in units per second, truncated to int; for a score of 5 over 0.8 s, 5 / 0.8 = 6.25
  /// gives 6, so the exact target is written once the timer expires.
  /// </summary>
  private int

    mDiffScore,

    mDiffWood,

    mDiffIron,

    mDiffStone,

    mDiffGold;


  /// <summary>
  /// Index of the star being animated; 99 is its value until the first star animation sets it to 0.
  /// </summary>
  private int mAnimatingStar = 99;


  private UIWinDialog.State

    mState = UIWinDialog.State.FadingIn, mNextState = UIWinDialog.State.FadingIn;


  private float

    mCounterTime = 0.8f;


  /// <summary>
  /// mIconAnimTime is the pulse time left; mIconAnimTimeAccu is the sine phase, reset when the
  /// pulse ends.
  /// </summary>
  private float

    mIconAnimTime,

    mIconAnimTimeAccu;


  private Transform

    mIconTform;


  /// <summary>
  /// Target totals loaded by OnEnable or Show; each BeginUpdate method copies one into its mCur
  /// field.
  /// </summary>
  private int

    mScoreNum,

    mWoodNum,

    mIronNum,

    mStoneNum,

    mGoldNum;

  

  private Transform

    mBgStar1Tform,

    mBgStar2Tform,

    mStarTform,

    mTitleTform;

  

  float

    mRotateScale = 1.0f;

  private float

    mTitleTime;

  private int

    mStarsTotal;


  /// <summary>
  /// Handle of the looping scroll sound; null means none is playing, which Update and Fade check
  /// before stopping it.
  /// </summary>
  private AudioSource

    mScrollingSfx;


  



  public

    UIWinDialog()

  {

  }


  private void OnEnable()

  {

    PlayStatsIc aPlrStatObj = GameManagerIc.GetPlayStats();

    int aCurrentLevel = GameManagerIc.GetCurrentLevel();


    // Returns early when the saved stats have no entry for the current level, leaving the totals,
    // cached transforms and fade untouched.
    if (aPlrStatObj.mPlrSaveData.mPlayerStats.mLevelStats.Count <= aCurrentLevel)

      return;


    PlayerStatsPerLevel aStatsPerLevel = aPlrStatObj.mPlrSaveData.mPlayerStats.mLevelStats[aCurrentLevel];


    mScoreNum = aPlrStatObj.mScore;

    mWoodNum = aStatsPerLevel.mCountWoodCollected;

    mIronNum = aStatsPerLevel.mCountIronCollected;

    mStoneNum = aStatsPerLevel.mCountStoneCollected;

    // Gold is set to 100 here rather than read from the stats.
    mGoldNum = 100;


    Fade(true, 0.5f, 0);

    // Keeps FadingIn 0.1 s longer than the tween, so with 0.5 s the first star starts at 0.6 s.
    mFadeTimer += 0.1f;

    // Update uses these transforms every frame, so it depends on this method or Show having run.
    mBgStar1Tform = mUIObjects[(int)UIWinDialog.UIIDs.ImgBgStar1].GetComponent<Transform>();

    mBgStar2Tform = mUIObjects[(int)UIWinDialog.UIIDs.ImgBgStar2].GetComponent<Transform>();

    mTitleTform = mUIObjects[(int)UIWinDialog.UIIDs.TextTitle].GetComponent<Transform>();


    mStarsTotal = (int)aPlrStatObj.mStars;


    AudioManager.PlayMusic("VictoryMusic");

    AudioManager.Fade("VictoryMusic", 0.5f);

  }


  public void Show(int pStarsTotal, int pScoreTotal, float pFadeTime)
  {
    // If the object is inactive, the SetActive call inside Fade can run OnEnable first; the values
    // assigned below then replace the ones it loaded.
    Fade(true, pFadeTime, 0);

    mFadeTimer += 0.1f;

    mBgStar1Tform = mUIObjects[(int)UIWinDialog.UIIDs.ImgBgStar1].GetComponent<Transform>();

    mBgStar2Tform = mUIObjects[(int)UIWinDialog.UIIDs.ImgBgStar2].GetComponent<Transform>();

    mTitleTform = mUIObjects[(int)UIWinDialog.UIIDs.TextTitle].GetComponent<Transform>();


    mStarsTotal = pStarsTotal;


    mScoreNum = pScoreTotal;

    mGoldNum = 100;

    

    AudioManager.PlayMusic("VictoryMusic");

    AudioManager.Fade("VictoryMusic", 0.5f);

  }


  void OnDestroy()

  {

    // Just in case, which you shouldn't do while the game is running for the mini games

    AudioManager.StopMusicSfx("sfx_score_scroll");

  }


  void Update()

  {

    if (mIsFadingOut == true)

    {

      mFadeTimer -= Time.deltaTime;

      if (mFadeTimer <= 0)

      {

        mIsFadingOut = false;

        // Deactivating the object also stops coroutines it started, such as the door display.
        gameObject.SetActive(false);

        if (mDieOnFadeout == true)

          Destroy(gameObject, 0.001f);

      }

    }


    // While waiting only the timer runs; when it expires mNextState becomes current with
    // mStateChangeTimer2 as its duration, e.g. 0.8 s after a BeginUpdate call.
    if (mState == State.WaitStateChange)

    {

      mStateChangeTimer -= Time.deltaTime;

      if (mStateChangeTimer <= 0)

      {

        mState = mNextState;

        mStateChangeTimer = mStateChangeTimer2;

      }

    }

    else if (mState == State.FadingIn)

    {

      mFadeTimer -= Time.deltaTime;

      if (mFadeTimer <= 0)

      {

        // Start fading objects per needed animation

        if (mStarsTotal >= 1)

        {

          mState = State.StarAnim;

          mAnimatingStar = 0;

          mStarAnimActive = true;

          AnimateStar(mAnimatingStar, 0.35f);

        }

        else

        {

          // With no stars earned the star animation is skipped and the score count follows a 0.1 s
          // pause.
          BeginUpdateScore();

          mStateChangeTimer = 0.1f;

          mState = State.WaitStateChange;

          mNextState = State.ScoreAnim;

        }

      }

    }

    else if (mState == State.StarAnim)

    {

      if (mAnimatingStar < mStarsTotal)

      {

        if (mStarAnimActive == true)

        {

          // Just keep rotating the star so it looks like it's getting dragged in through the screen


          mStarTform.Rotate(new Vector3(0, 0, Time.deltaTime * mRotateScale), Space.Self);


          // After the timer runs out the star has turned back the full 240 degrees AnimateStar
          // added.
          mStarAnimTimer -= Time.deltaTime;

          if (mStarAnimTimer <= 0)

          {

            mStarAnimActive = false;

            // Makes sure we reset the rotation so that the next star looks properly rotated

            mStarTform.localRotation = Quaternion.identity;


          }

        }

        else

        {

          // Advances only on the frame after the current star's timer expires, so each star gets
          // its own 0.35 s spin.
          mAnimatingStar++;

          if (mAnimatingStar == mStarsTotal)

          {

            BeginUpdateScore();

            mStateChangeTimer = 0.1f;

            mState = State.WaitStateChange;

            mNextState = State.ScoreAnim;

          }

          else

          {

            mStarAnimActive = true;

            AnimateStar(mAnimatingStar, 0.35f);

          }

        }

      }

    }

    else if (mState == State.ScoreAnim)

    {

      // ScoreAnim hands over directly to the gold count; the wood, iron and stone states chain
      // into each other the same way but are not entered from here.
      mStateChangeTimer -= Time.deltaTime;

      // Before the timer is reloaded, so the frame the count ends shows the exact score.
      UpdateScore(Time.deltaTime);

      if (mStateChangeTimer <= 0)

      {

        // BeginUpdateGold runs now, so its scroll loop and icon pulse already start during the
        // 0.105 s pause.
        mStateChangeTimer = 0.1f+0.005f;

        mState = State.WaitStateChange;

        BeginUpdateGold();

        mNextState = State.GoldAnim;

      }

    }

    else if( mState == State.WoodAnim )

    {

      mStateChangeTimer -= Time.deltaTime;

      if( mStateChangeTimer <= 0 )

      {

        mStateChangeTimer = 0.1f+0.005f;

        mState = State.WaitStateChange;

        BeginUpdateIron();

        mNextState = State.IronAnim;

      }


      UpdateWood( Time.deltaTime );

    }

    else if( mState == State.IronAnim )

    {

      mStateChangeTimer -= Time.deltaTime;

      if( mStateChangeTimer <= 0 )

      {

        mStateChangeTimer = 0.1f+0.005f;

        mState = State.WaitStateChange;

        BeginUpdateStone();

        mNextState = State.StoneAnim;

      }


      UpdateIron( Time.deltaTime );

    }

    else if( mState == State.StoneAnim )

    {

      mStateChangeTimer -= Time.deltaTime;

      if( mStateChangeTimer <= 0 )

      {

        mStateChangeTimer = 0.1f+0.005f;

        mState = State.WaitStateChange;

        BeginUpdateGold();

        mNextState = State.GoldAnim;

      }


      UpdateStone( Time.deltaTime );

    }

    else if( mState == State.GoldAnim )

    {

      mStateChangeTimer -= Time.deltaTime;

      mStateChangeTimer2 = mCounterTime;

      if( mStateChangeTimer <= 0 )

      {

        // Idle has no branch, so from here only the background animations below keep running until
        // a click.
        mState = State.Idle;

      }


      UpdateGold( Time.deltaTime );

    }

    else if( mState == State.DisplayDoor )
    {
      
    }


    // Background stars turn at 4 and -2 degrees per second, and the title scale swings between 0.9
    // and 1.1 with a period of about 6.3 s.
    float aRotAmt = (UnityEngine.Time.deltaTime * 4.0f);

    mBgStar1Tform.Rotate( new Vector3( 0, 0, aRotAmt ), Space.Self );

    mBgStar2Tform.Rotate( new Vector3( 0, 0, -aRotAmt/2.0f ), Space.Self );


    mTitleTime += Time.deltaTime;

    float aTitleScaleAmt = 1.0f + 0.1f * Mathf.Sin( mTitleTime );

    mTitleTform.localScale = new Vector3( aTitleScaleAmt, aTitleScaleAmt, 1 );


    // Pulses the icon chosen by the last BeginUpdate call between 0.8 and 1.0 scale; when the 0.8
    // s run ends it restores full scale and stops the scroll loop.
    if( mIconAnimTime > 0 )

    {

      mIconAnimTime -= Time.deltaTime;

      if( mIconAnimTime <= 0 )

      {

        mIconTform.localScale = Vector3.one;

        mIconAnimTimeAccu = 0;

        if (mScrollingSfx != null)

        {

          AudioManager.StopMusicSfx("sfx_score_scroll");

          mScrollingSfx = null;

        }

      }

      else

      {

        mIconAnimTimeAccu += Time.deltaTime * 16.0f;

        float aScaleAmt = 0.9f + 0.1f * Mathf.Sin( mIconAnimTimeAccu );

        mIconTform.localScale = new Vector3( aScaleAmt, aScaleAmt, 1 );

      }

    }

  }


  public void Fade( bool pFadeIn, float pTimer, float pDelay )

  {

    if( pFadeIn == true )

    {

      AudioManager.PlaySfx("sfx_dialog_appears_whoosh");

      gameObject.SetActive( true );


      // The canvas group fades to full opacity while the main panel grows from half size,
      // overshooting slightly with easeOutBack and finishing at 95% of the fade time.
      LeanTween.alphaCanvas( gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer ).setDelay( pDelay );

      RectTransform aRectTransform = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();

      aRectTransform.localScale = new Vector3( 0.5f, 0.5f, 1.0f );

      LeanTween.scale( aRectTransform, new Vector3( 1, 1, 1 ), pTimer * 0.95f ).setDelay( pDelay ).setEase( LeanTweenType.easeOutBack );


      mFadeTimer = pTimer + pDelay;

      mState = State.FadingIn;
    }

    else

    {

      if (mScrollingSfx != null)

      {

        AudioManager.StopMusicSfx("sfx_score_scroll");

        mScrollingSfx.Stop();

        mScrollingSfx = null;

      }


      AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

      // The alpha tween ends at 90% of pTimer, before Update deactivates the object at pTimer +
      // pDelay.
      LeanTween.alphaCanvas( gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer * 0.9f ).setDelay( pDelay ).setOnComplete( RemoveStars );


      mUIObjects[(int)UIIDs.PsysTrophyStars].GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

      mIsFadingOut = true;

      mFadeTimer = pTimer + pDelay;
    }

  }


  /// <summary>
  /// Returns the three earned-star images to transparent and 0.1 scale, the same starting point
  /// AnimateStar sets.
  /// </summary>
  private void RemoveStars()

  {

    CanvasGroup aStar = mUIObjects[(int)UIIDs.ImgStar1].GetComponent<CanvasGroup>();

    LeanTween.alphaCanvas( aStar, 0, 0.2f ).setDelay( 0.1f );

    aStar.transform.localScale = new Vector3( 0.1f, 0.1f, 1 );


    aStar = mUIObjects[(int)UIIDs.ImgStar2].GetComponent<CanvasGroup>();

    LeanTween.alphaCanvas( aStar, 0, 0.2f ).setDelay( 0.1f );

    aStar.transform.localScale = new Vector3( 0.1f, 0.1f, 1 );


    aStar = mUIObjects[(int)UIIDs.ImgStar3].GetComponent<CanvasGroup>();

    LeanTween.alphaCanvas( aStar, 0, 0.2f ).setDelay( 0.1f );

    aStar.transform.localScale = new Vector3( 0.1f, 0.1f, 1 );

  }


  public void ToogleDieOnFadeout( bool pDieOnFadeOut )

  {

    mDieOnFadeout = pDieOnFadeOut;

  }


  /// <summary>
  /// aStarNum 0, 1 and 2 select ImgStar1 to ImgStar3. The star is pre-rotated by 240 degrees and
  /// Update turns it back at -240 / pFadeTime degrees per second; with 0.35 s that is about -686
  /// degrees per second.
  /// </summary>
  public void AnimateStar( int aStarNum, float pFadeTime )

  {

    mStarAnimTimer = pFadeTime;


    GameObject aStar = mUIObjects[(int)UIIDs.ImgStar1 + aStarNum];

    mStarTform = aStar.GetComponent<Transform>();

    mStarTform.localScale = new Vector3( 0.1f, 0.1f, 1 );


    float aRotAmt = 360 - 120;

    mStarTform.Rotate( new Vector3( 0, 0, aRotAmt ), Space.Self );

    mRotateScale = -aRotAmt / pFadeTime;


    CanvasGroup aStarCg = aStar.GetComponent<CanvasGroup>();

    LeanTween.alphaCanvas( aStarCg, 1.0f, pFadeTime *0.8f );


    RectTransform aStarRt = aStar.GetComponent<RectTransform>();

    // Scale overshoots to 1.2 by 96% of pFadeTime, then settles to 1 over pFadeTime / 1.1 * 0.2,
    // about 0.064 s for 0.35 s.
    LeanTween.scale( aStarRt, new Vector3( 1.2f, 1.2f, 1 ), pFadeTime * 0.96f ).setEase( LeanTweenType.easeInQuad );


    float aScaleDownTime = pFadeTime / ( 1.0f + 0.1f ) * 0.2f;

    LeanTween.scale( aStarRt, new Vector3( 1, 1, 1 ), aScaleDownTime ).setEase( LeanTweenType.easeOutQuad ).setDelay( pFadeTime );


    AudioManager.PlaySfx("sfx_star_appears");

  }


  public void BeginUpdateScore()

  {

    Text aScoreText = mUIObjects[(int)UIWinDialog.UIIDs.TextScore].GetComponent<Text>();

    mCurScore = mScoreNum;


    // Rate from the currently shown value, e.g. a score of 400 counted from 0 gives 400 / 0.8 =
    // 500 per second.
    mDiffScore = (int)((mCurScore - mShownScore) / mCounterTime);

    mIconAnimTime = mCounterTime;

    mIconTform = aScoreText.GetComponent<Transform>();


    mStateChangeTimer2 = mCounterTime;


    mScrollingSfx = AudioManager.PlaySfxLooped( "sfx_score_scroll" );

  }


  /// <summary>
  /// Adds rate times frame time while the step timer is positive, showing the integer part; once it
  /// is not, the exact target is shown.
  /// </summary>
  public void UpdateScore( float pDt )

  {

    Text aScoreText = mUIObjects[(int)UIWinDialog.UIIDs.Score].GetComponent<Text>();


    if( mStateChangeTimer > 0 )

    {

      mShownScore += mDiffScore * pDt;

      aScoreText.text = ( (int)mShownScore ).ToString();

    }

    else

    {

      aScoreText.text = mCurScore.ToString();

    }

  }


  private void BeginUpdateWood()

  {

    mCurWood = mWoodNum;


    mDiffWood = (int)((mCurWood - mShownWood) / mCounterTime);

    mIconAnimTime = mCounterTime;

    mIconTform = mUIObjects[(int)UIWinDialog.UIIDs.WoodImg].GetComponent<Transform>();


    mStateChangeTimer2 = mCounterTime;


    mScrollingSfx = AudioManager.PlaySfxLooped( "sfx_score_scroll" );

  }


  public void UpdateWood( float pDt )

  {

    Text aWoodText = mUIObjects[(int)UIWinDialog.UIIDs.WoodNum].GetComponent<Text>();


    if( mStateChangeTimer > 0 )

    {

      mShownWood += mDiffWood * pDt;

      aWoodText.text = ( (int)mShownWood ).ToString();

    }

    else

    {

      aWoodText.text = mCurWood.ToString();

    }

  }


  private void BeginUpdateIron()

  {

    mCurIron = mIronNum;


    mDiffIron = (int)((mCurIron - mShownIron) / mCounterTime);

    mIconAnimTime = mCounterTime;

    mIconTform = mUIObjects[(int)UIWinDialog.UIIDs.IronImg].GetComponent<Transform>();


    mStateChangeTimer2 = mCounterTime;


    mScrollingSfx = AudioManager.PlaySfxLooped( "sfx_score_scroll" );

  }


  public void UpdateIron( float pDt )

  {

    Text aIronText = mUIObjects[(int)UIWinDialog.UIIDs.IronNum].GetComponent<Text>();


    if( mStateChangeTimer > 0 )

    {

      mShownIron += mDiffIron * pDt;

      aIronText.text = ( (int)mShownIron ).ToString();

    }

    else

    {

      aIronText.text = mCurIron.ToString();

    }

  }


  private void BeginUpdateStone()

  {

    mCurStone = mStoneNum;


    mDiffStone = (int)((mCurStone - mShownStone) / mCounterTime);

    mIconAnimTime = mCounterTime;

    mIconTform = mUIObjects[(int)UIWinDialog.UIIDs.StoneImg].GetComponent<Transform>();


    mStateChangeTimer2 = mCounterTime;


    mScrollingSfx = AudioManager.PlaySfxLooped( "sfx_score_scroll" );

  }


  public void UpdateStone( float pDt )

  {

    Text aStoneText = mUIObjects[(int)UIWinDialog.UIIDs.StoneNum].GetComponent<Text>();


    if( mStateChangeTimer > 0 )

    {

      mShownStone += mDiffStone * Time.deltaTime;

      aStoneText.text = ( (int)mShownStone ).ToString();

    }

    else

    {

      aStoneText.text = mCurStone.ToString();

    }

  }


  private void BeginUpdateGold()

  {

    mCurGold = mGoldNum;


    mDiffGold = (int)((mCurGold - mShownGold) / mCounterTime);

    mIconAnimTime = mCounterTime;

    mIconTform = mUIObjects[(int)UIWinDialog.UIIDs.GoldImg].GetComponent<Transform>();


    mStateChangeTimer2 = mCounterTime;


    mScrollingSfx = AudioManager.PlaySfxLooped( "sfx_score_scroll" );

  }


  public void UpdateGold( float pDt )

  {

    Text aGoldText = mUIObjects[(int)UIWinDialog.UIIDs.GoldNum].GetComponent<Text>();


    if( mStateChangeTimer > 0 )

    {

      mShownGold += mDiffGold * Time.deltaTime;

      aGoldText.text = ( (int)mShownGold ).ToString();

    }

    else

    {

      aGoldText.text = mCurGold.ToString();

    }

  }


  /// <summary>
  /// The first click in any state before DisplayDoor, even mid-animation, starts the door sequence
  /// with the current level's fill range; any later click closes the dialog.
  /// </summary>
  public void OnClick( int pId )

  {

    AudioManager.PlaySfx("ui_button_click_big");

    // If the door display has not started yet
    if (mState < State.DisplayDoor)
    {
      // Get current level
      // Get it's appropriate tower definition from that level
      // Display door-essence system

      mState = State.DisplayDoor;
      int aCurrentLevel = GameManagerIc.GetCurrentLevel();
      TowerScrollData.TowerScrollDataBase aTowerScrollData = TowerScrollData.GetTowerScrollData(aCurrentLevel);
      StartCoroutine(DisplayStarEssenceCollection(aTowerScrollData.mFillStart, aTowerScrollData.mFillEnd));
    }
    // else (usually in displaydialog state)
    else
    {
      // Close dialog
      CloseDialog(pId);
    }
  }

  public void CloseDialog(int pButtonID)
  {
    Fade(false, 0.5f, 0);
    // If pId = back to level select
    if (pButtonID == 1)
    {
      GameEventManagerIc.EnqueueEvent("StartFadeOutGame", 0.0f);
    }
    else
    {
      GameEventManagerIc.EnqueueEvent("WinDialogContinueGame", 0);
    }
  }

  /// <summary>
  /// After the panel swap the timeline is fixed: 2 s wait, 15 essences whose last ends at 1.4 + 0.7
  /// + 0.2 = 2.3 s (waited 2.5 s with the extra 0.2), a 0.7 s fill, a 0.5 s pause, then a lock
  /// shake or unlock before closing.
  /// </summary>
  private IEnumerator DisplayStarEssenceCollection( float aStartFill, float aEndFill)
  {
    // Get trophy panel object
    GameObject aObjTrophyPanel = mUIObjects[(int)UIIDs.ObjTrophyDisplay];
    UIWinDialogPanelTrophy aTrophyPanelScript = aObjTrophyPanel.GetComponent<UIWinDialogPanelTrophy>();
    aTrophyPanelScript.StopParticles();
    // Trophy Star Particle fades out

    aObjTrophyPanel.GetComponent<FadeCanvasGroupPanel>().Fade(false, 0.2f, 0.0f);
    AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");

    // Door panel object fades in.
    GameObject aObjDoorPanel = mUIObjects[(int)UIIDs.ObjDoorDisplay];
    aObjDoorPanel.GetComponent<FadeCanvasGroupPanel>().Fade(true, 0.2f, 1.0f);
    AudioManager.PlaySfx("sfx_dialog_appears_whoosh", -1, 1f);

    // Get door panel component
    UIWindialogPanelDoor aScriptDoorPanel = aObjDoorPanel.GetComponent<UIWindialogPanelDoor>();
    aScriptDoorPanel.SetFill(aStartFill);
    
    yield return new WaitForSeconds(2f);
   
    // Spawn 15 star essence animations. This happens along with a counter deducting from Gold. 
    float aDelay = aScriptDoorPanel.SpawnStarEssence(15, 0.0f);
    StartCoroutine(CountDownGold(0.2f, 0.0f));
    yield return new WaitForSeconds(0.2f+aDelay);

    // Once minigame and animation is done, animate door complete based on number of end essence collected by player.
    aScriptDoorPanel.SetFillAnimate(aEndFill, 0.7f, 0f);
    AudioManager.PlaySfx("sfx_fill_bar");
    yield return new WaitForSeconds(0.7f);
    AudioManager.PlaySfx("sfx_magical_hit");
    yield return new WaitForSeconds(0.5f);

    // If not full, shake and do not unlock the door.
    if (aEndFill < 1.0f - Mathf.Epsilon)
    {
      // Two full shakes of eight 0.01 s steps plus a 1 s pause each take a little over 2 s,
      // covered by the 2.2 s wait.
      aScriptDoorPanel.ShakeLock(2, 4f, 8, 0.01f, 1f);
      yield return new WaitForSeconds(2.2f);
    }
    else
    {
      aScriptDoorPanel.Unlock(1f, 1f, 0f);
      yield return new WaitForSeconds(3.0f);
    }
    // After a certain time, close dialog properly.
    CloseDialog(0);
  }
  /// <summary>
  /// Shows every value from mCurGold down to 0, one per 0.01 s wait, so 100 gives 101 values over
  /// at least 1.01 s; if the gold count has not begun, mCurGold is still 0 and only 0 is shown.
  /// </summary>
  private IEnumerator CountDownGold(float pTime, float pDelay)
  {
    // Simple countdown of the gold counter

    yield return new WaitForSeconds(pDelay);
    int aCurGold = mCurGold;
    Text aGoldText = mUIObjects[(int)UIWinDialog.UIIDs.GoldNum].GetComponent<Text>();
    WaitForSeconds aWaiter = new WaitForSeconds(0.01f);
    while (aCurGold >= 0)
    {
      aGoldText.text = aCurGold.ToString();
      yield return aWaiter;
      aCurGold--;
    }

  }



}
