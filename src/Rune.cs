/*
 * Drives one piece on a match board as a Unity component. Its board data lives in the RuneData
 * struct, and Update runs a small state machine that counts mRuneData.mTimer down and moves the
 * rune on through falling, unswapping, path moves, disappearing, Dead and CanRemove. Movement,
 * swap, fade, bounce and removal effects are LeanTween animations, and mTweenTimer lets IsTweening
 * report them. Disappear queues a "RuneRemoved" event and starts the Disappearing, Dead and
 * CanRemove sequence, during which Update queues "ApplyRuneEffect". SetModifiers should come
 * before SetSprites, because the sprite layout is chosen from mFlags.
 */
using System;
using UnityEngine;

public class Rune : MonoBehaviour
{
/// <summary>
/// Gives the rune blank data: ids and grid coordinates of -1, no flags or props, and state None. It
/// then caches the renderers and animators of the three child objects and leaves every animator
/// disabled until SetSprites turns one on.
/// </summary>
private void Awake()
{
	mRuneData.mRuneID = -1;
	mRuneData.mX = -1;
	mRuneData.mY = -1;
	mRuneData.mFlags = 0U;
	mRuneData.mState = Rune.State.None;
	mRuneData.mTimer = 0f;
	mRuneData.mCanPulseSize = false;
	mRuneData.mPosTarget = new Vector3(0f, 0f);
	mRuneData.mPosStarting = new Vector3(0f, 0f);
	mRuneData.mOtherRuneID = -1;
	mRuneData.mProps = 0U;
	mSpriteRenderer = this.ObjBaseSprite.GetComponent<SpriteRenderer>();
	mSpriteRendererShine = this.ObjShine.GetComponent<SpriteRenderer>();
	mSprAnim = this.ObjBaseSprite.GetComponent<SpriteAnimSimpleIc>();
	mSprAnimShine = this.ObjShine.GetComponent<SpriteAnimSimpleIc>();
	mSprAnimSmallSprite = this.ObjSmallSprite.GetComponent<SpriteAnimSimpleIc>();
	mSprAnim.enabled = false;
	mSprAnimShine.enabled = false;
	mSprAnimSmallSprite.enabled = false;
	// A random starting phase in [0, 2π) keeps neighbouring runes from pulsing in step.
	this.mSizeAngle = UnityEngine.Random.Range(0f, 6.2831855f);
	// With pStartNow false this only resets mEndFall and starts no bounce.
	this.InitFxEndFall(0.1f, false);
}

private void Start()
{
	// Graphics quality is read once here and again in Reset, so Update only pulses when it is
	// above 0.
	PlrGameSettingsManager.PlayerGameSettingsData plrSettingsData = PlrGameSettingsManager.GetPlrSettingsData();
	mGraphicsQuality = plrSettingsData.mGraphicsQuality;
}

	/// <summary>
	/// Each timed state counts mRuneData.mTimer down by the frame time and changes state when it
	/// reaches zero. Only one state branch runs per frame, but the mTweenTimer countdown and the
	/// pulse below run on every frame.
	/// </summary>
	private void Update()
	{
		if (mRuneData.mState == State.UnSwapping)
		{
			mRuneData.mTimer -= Time.deltaTime;
			if (mRuneData.mTimer <= 0f)
			{
				mRuneData.mTimer = 0f;
				mRuneData.mState = Rune.State.Normal;
			}
		}
		else if (mRuneData.mState == State.Falling)
		{
			mRuneData.mTimer -= Time.deltaTime;
			if (mRuneData.mTimer <= 0f)
			{
				mRuneData.mTimer = 0f;
				mRuneData.mState = Rune.State.Normal;
				// Landing plays the small bounce on the base sprite.
				InitFxEndFall(0.1f, true);
			}
		}
		else if (mRuneData.mState == State.AnimatingMove)
		{
			mRuneData.mTimer -= Time.deltaTime;
			// A path step waits for both the timer and the running tween, so a tween that runs
			// late holds back the next segment.
			if (mRuneData.mTimer <= 0f && !LeanTween.isTweening(gameObject))
			{
				if (mRuneData.mPathIx < mRuneData.mPath.Length - 1)
				{
					mRuneData.mPathIx++;
					// MoveOnPath stores a single timer, so later segments keep reusing mPathTimer.
					// A shorter list from MoveOnPathWithTime likewise repeats its last value.
					if (mRuneData.mPathIx < mRuneData.mPathTimerVec.Length)
					{
						mRuneData.mPathTimer = mRuneData.mPathTimerVec[mRuneData.mPathIx];
					}
					// The tween takes 90% of the segment time, so a 0.5 s segment moves in 0.45 s
					// and has finished before the timer runs out.
					LeanTween.moveLocal(gameObject, mRuneData.mPath[mRuneData.mPathIx], mRuneData.mPathTimer * 0.9f);
					mRuneData.mTimer = mRuneData.mPathTimer;
				}
				else
				{
					mRuneData.mTimer = 0f;
					mRuneData.mState = Rune.State.Normal;
					InitFxEndFall(0.1f, true);
				}
			}
		}
		else if (mRuneData.mState == State.Disappearing)
		{
			mRuneData.mTimer -= Time.deltaTime;
			if (mRuneData.mTimer <= 0f)
			{
				// Dead lasts the rest of the removal animation, as computed in Disappear into
				// mTimerAnim.
				mRuneData.mTimer = mTimerAnim;
				mRuneData.mState = Rune.State.Dead;
				// Because RuneData is a struct, the event receives a copy taken now, already in
				// state Dead.
				GameEventManagerIc.EnqueueEvent("ApplyRuneEffect", mRuneData);
			}
		}
		else if (mRuneData.mState == State.Dead)
		{
			mRuneData.mTimer -= Time.deltaTime;
			if (mRuneData.mTimer <= 0f)
			{
				mRuneData.mTimer = 0f;
				mRuneData.mState = Rune.State.CanRemove;
			}
		}
		if (mTweenTimer > 0f)
		{
			mTweenTimer -= Time.deltaTime;
		}
		// The pulse only runs at rest, so it never fights a move or scale tween.
		if (mRuneData.mState == State.Normal && mRuneData.mCanPulseSize && mGraphicsQuality > 0)
		{
			mSizeAngle += UnityEngine.Time.deltaTime * mSizeChangeTimeScaling;
			// With BaseScale 0.5 the scale swings between 0.40 and 0.46, which is below BaseScale
			// itself.
			float pulseScale = BaseScale - 0.07f + 0.03f * Mathf.Cos(mSizeAngle);
			gameObject.transform.localScale = new Vector3(pulseScale, pulseScale, 1f);
			// Wrapping keeps the angle small. At a scaling of 0.1 a full cycle takes about 62.8 s.
			if (mSizeAngle > 6.2831855f)
			{
				mSizeAngle -= 6.2831855f;
			}
		}
	}

	/// <summary>
	/// Replaces mEndFall entirely. When pStartNow is true, the base sprite rises 10 units and then
	/// drops back to 0, and the completion callback clears the display flag.
	/// </summary>
	public void InitFxEndFall(float pTimer, bool pStartNow)
	{
		mEndFall = new FxDisplay
{
	mFxEndFallDisplay = pStartNow, 
	mFxEndFallCount = 0, 
	mFxEndFallOneSideTime = pTimer, 
	mFxEndFallTimer = 0f
};
		if (pStartNow)
		{
			float bounceHeight = 10f;
			// With pTimer 0.1 the rise takes 0.095 s, and the fall starts at 0.1 s and lasts 0.1
			// s, so the two tweens don't overlap.
			LeanTween.moveLocalY(ObjBaseSprite, bounceHeight, mEndFall.mFxEndFallOneSideTime * 0.95f).setEase(LeanTweenType.easeOutQuad);
			LeanTween.moveLocalY(ObjBaseSprite, 0f, mEndFall.mFxEndFallOneSideTime).setEase(LeanTweenType.easeInQuad).setDelay(mEndFall.mFxEndFallOneSideTime)
				.setOnComplete(delegate
				{
					mEndFall.mFxEndFallDisplay = false;
				});
		}
	}

	/// <summary>
	/// Sets the alpha at once on all three animators, with no tween.
	/// </summary>
	public void SetAlpha(float pAlpha)
	{
		mSprAnim.SetAlpha(pAlpha);
		mSprAnimShine.SetAlpha(pAlpha);
		mSprAnimSmallSprite.SetAlpha(pAlpha);
	}

	public void Fade(float pAlphaTarget, float pTimer, float pDelay = 0f)
	{
		// Delays of 0.01 or less are ignored. When there is a delay, mTweenTimer covers it as
		// well, so IsTweening stays true while the fade waits.
		if (pDelay > 0.01f)
		{
			LeanTween.alpha(gameObject, pAlphaTarget, pTimer).setDelay(pDelay);
			mTweenTimer = pTimer + pDelay;
		}
		else
		{
			LeanTween.alpha(gameObject, pAlphaTarget, pTimer);
			mTweenTimer = pTimer;
		}
	}

	public void SetPos(Vector3 pTarget)
	{
		// An instant jump: running tweens are not cancelled and may move the rune again.
		gameObject.transform.localPosition = pTarget;
	}

	public void Move(Vector3 pTarget, float pTimer, float pDelay)
	{
		// Delays of 0.0001 or less are treated as no delay.
		if (pDelay <= 0.0001f)
		{
			LeanTween.moveLocal(gameObject, pTarget, pTimer).setEase(LeanTweenType.easeInQuad);
		}
		else
		{
			LeanTween.moveLocal(gameObject, pTarget, pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
		}
		// Each call sets the scale to 10% below BaseScale, so repeated calls do not compound.
		gameObject.transform.localScale = new Vector3(BaseScale * 0.9f, BaseScale * 0.9f, gameObject.transform.localScale.z);
		mTweenTimer = pTimer;
	}

	/// <summary>
	/// Moves the rune while it shrinks to 0.7 (upper) or 0.4 over the first half and grows back to
	/// BaseScale over the second. For example, with pTimer 0.4 each scale tween lasts 0.18 s and
	/// the regrowth starts at pDelay + 0.2.
	/// </summary>
	public void MoveSwapping(Vector3 pTarget, float pTimer, float pDelay, bool pIsUpper)
	{
		if (pDelay <= 0.0001f)
		{
			LeanTween.moveLocal(gameObject, pTarget, pTimer).setEase(LeanTweenType.easeInSine);
		}
		else
		{
			LeanTween.moveLocal(gameObject, pTarget, pTimer).setEase(LeanTweenType.easeInSine).setDelay(pDelay);
		}
		float scaleTime = pTimer / 2f * 0.9f;
		if (pIsUpper)
		{
			LeanTween.scale(gameObject, new Vector3(0.7f, 0.7f, 1f), scaleTime).setEase(LeanTweenType.easeInSine).setDelay(pDelay);
			LeanTween.scale(gameObject, new Vector3(BaseScale, BaseScale, 1f), scaleTime).setEase(LeanTweenType.easeInSine).setDelay(pDelay + pTimer / 2f);
		}
		else
		{
			LeanTween.scale(gameObject, new Vector3(0.4f, 0.4f, 1f), scaleTime).setEase(LeanTweenType.easeInSine).setDelay(pDelay);
			LeanTween.scale(gameObject, new Vector3(BaseScale, BaseScale, 1f), scaleTime).setEase(LeanTweenType.easeInSine).setDelay(pDelay + pTimer / 2f);
		}
		mTweenTimer = pTimer;
	}

	/// <summary>
	/// Splits the total time evenly, so 4 points over 1 s give 0.25 s each, and starts the first
	/// segment itself. pPath needs at least one point. mState is left unchanged, so the caller sets
	/// AnimatingMove for Update to carry out the later segments.
	/// </summary>
	public void MoveOnPath(Vector3[] pPath, float pTimer, float pDelay)
	{
		// The clone keeps later changes to the caller's array from altering the route.
		mRuneData.mPath = (Vector3[])pPath.Clone();
		mRuneData.mPathTimer = pTimer / pPath.Length;
		mRuneData.mPathIx = 0;
		mRuneData.mPathTimerVec = new float[] { mRuneData.mPathTimer };
		if (pDelay <= 0.0001f)
		{
			// The first segment uses its full time, while the segments started in Update use 90%
			// of it.
			LeanTween.moveLocal(gameObject, pPath[mRuneData.mPathIx], mRuneData.mPathTimer);
		}
		else
		{
			LeanTween.moveLocal(gameObject, pPath[mRuneData.mPathIx], mRuneData.mPathTimer).setDelay(pDelay);
		}
		mTweenTimer = pTimer;
		mRuneData.mTimer = mRuneData.mPathTimer;
	}

	/// <summary>
	/// Like MoveOnPath, but each segment has its own duration. pTimers must hold at least one
	/// entry, and if it has fewer entries than points, the last one is reused.
	/// </summary>
	public void MoveOnPathWithTime(Vector3[] pPath, float[] pTimers, float pDelay)
	{
		mRuneData.mPath = (Vector3[])pPath.Clone();
		mRuneData.mPathIx = 0;
		mRuneData.mPathTimer = pTimers[mRuneData.mPathIx];
		mRuneData.mPathTimerVec = (float[])pTimers.Clone();
		if (pDelay <= 0.0001f)
		{
			LeanTween.moveLocal(gameObject, pPath[mRuneData.mPathIx], mRuneData.mPathTimer * 0.9f);
		}
		else
		{
			LeanTween.moveLocal(gameObject, pPath[mRuneData.mPathIx], mRuneData.mPathTimer * 0.9f).setDelay(pDelay);
		}
		mTweenTimer = mRuneData.mPathTimer;
		mRuneData.mTimer = mRuneData.mPathTimer;
	}

	/// <summary>
	/// Marks property 64 first, so CanMatch and CanSwap refuse the rune from that moment. A pTimer
	/// of 0.01 or less resets the rune at once and queues no event.
	/// </summary>
	public void Disappear(float pTimer)
	{
		mRuneData.SetProperty(64);
		// This is the world position, not the local one the move methods use.
		mRuneData.mPosTarget = base.transform.position;
		if (pTimer <= 0.01f)
		{
			Reset();
			return;
		}
		GameEventManagerIc.EnqueueEvent("RuneRemoved", mRuneData);
		float shrinkTime = 0.25f;
		float shrinkDelay = pTimer - shrinkTime;
		float shrinkScale = 0.6f;
		float flashTime = 0.1f;
		// Cancelling first stops pending moves or pulses from fighting the removal tweens.
		LeanTween.cancel(gameObject);
		// The shine child takes a copy of the current sprite in the selected material. It flashes
		// from transparent to 0.8 and back within flashTime.
		mSpriteRendererShine.sprite = mSpriteRenderer.sprite;
		mSpriteRendererShine.material = RuneSelectedMaterial;
		mSpriteRendererShine.color = new Color(1f, 1f, 1f, 0f);
		LeanTween.alpha(ObjShine, 0.8f, flashTime / 2f);
		LeanTween.alpha(ObjShine, 0f, flashTime / 2f).setDelay(flashTime / 2f);
		LeanTween.rotateAroundLocal(gameObject, Vector3.forward, 359f, pTimer).setDelay(flashTime);
		LeanTween.scale(gameObject, new Vector3(shrinkScale, shrinkScale, 1f), shrinkTime).setEase(LeanTweenType.easeOutQuad).setDelay(flashTime + shrinkDelay);
		LeanTween.alpha(gameObject, 0f, shrinkTime).setDelay(flashTime + shrinkDelay);
		// For pTimer 0.3: the flash ends at 0.1 s, and the rotation, shrink and fade all end at
		// 0.4 s. Disappearing lasts 0.2 s and Dead lasts 0.4 − 0.2 = 0.2 s, so the rune reaches
		// CanRemove at about 0.4 s.
		mRuneData.mTimer = flashTime + 0.1f;
		mRuneData.mState = Rune.State.Disappearing;
		mTweenTimer = flashTime + pTimer;
		mTimerAnim = flashTime + pTimer - mRuneData.mTimer;
		if (ParticleSystemChild != null)
		{
			ParticleSystemChild.GetComponent<ParticleSystem>().Stop(true);
		}
	}

	public void SwapEnd()
	{
		// Only a swapping rune returns to Normal; any other state is left as it is.
		if (mRuneData.mState == State.Swapping)
		{
			mRuneData.mState = Rune.State.Normal;
		}
	}

	public void SetProps(uint pProps)
	{
		// Bits are only added here. Reset is what clears them.
		mRuneData.mProps |= pProps;
	}

	public void SetMatched()
	{
		mRuneData.mState = Rune.State.Matching;
		// Bit 1 is the value of RuneProps.WasSwapped.
		mRuneData.mProps |= 1U;
	}

	public bool HasProps(uint pProps)
	{
		// Every requested bit must be set: HasProps(5) needs both 1 and 4, and HasProps(0) is
		// always true.
		return (mRuneData.mProps & pProps) == pProps;
	}

	public bool IsTweening()
	{
		return mTweenTimer > 0f || LeanTween.isTweening(gameObject);
	}

	public void CancelTweens()
	{
		LeanTween.cancel(gameObject);
	}

	/// <summary>
	/// Returns the rune to a blank, invisible state for reuse. State Dead with a zero timer means
	/// the next Update turns it into CanRemove.
	/// </summary>
	public void Reset()
	{
		Deselect();
		LeanTween.cancel(gameObject);
		SetAlpha(0f);
		if (ParticleSystemChild != null)
		{
			ParticleSystemChild.SetActive(false);
			// The particle child is hidden and forgotten, so a later Disappear won't stop it
			// again.
			ParticleSystemChild = null;
		}
		gameObject.transform.localScale = new Vector3(BaseScale, BaseScale, BaseScale);
		gameObject.transform.localRotation = Quaternion.identity;
		mRuneData.mRuneID = -1;
		mRuneData.mX = -1;
		mRuneData.mY = -1;
		mRuneData.mFlags = 0U;
		mRuneData.mState = Rune.State.Dead;
		mRuneData.mTimer = 0f;
		mRuneData.mCanPulseSize = false;
		mRuneData.mPosTarget = new Vector3(0f, 0f);
		mRuneData.mPosStarting = new Vector3(0f, 0f);
		mRuneData.mOtherRuneID = -1;
		mRuneData.mProps = 0U;
		ObjShine.GetComponent<SpriteRenderer>().enabled = false;
		ObjSmallSprite.GetComponent<SpriteRenderer>().enabled = false;
		mSprAnimShine.StopAnimating();
		// Re-reads the animators from their original children, which undoes the remapping that
		// SetSprites makes for flags 1 and 2.
		mSprAnim = ObjBaseSprite.GetComponent<SpriteAnimSimpleIc>();
		mSprAnimShine = ObjShine.GetComponent<SpriteAnimSimpleIc>();
		mSprAnimSmallSprite = ObjSmallSprite.GetComponent<SpriteAnimSimpleIc>();
		mSprAnim.enabled = false;
		mSprAnimShine.enabled = false;
		mSprAnimSmallSprite.enabled = false;
		PlrGameSettingsManager.PlayerGameSettingsData plrSettingsData = PlrGameSettingsManager.GetPlrSettingsData();
		mGraphicsQuality = plrSettingsData.mGraphicsQuality;
	}

	private void Select()
	{
		mSpriteRenderer.material = RuneSelectedMaterial;
	}

	private void Deselect()
	{
		mSpriteRenderer.material = RuneUnSelectedMaterial;
	}

	/// <summary>
	/// Flag bit 1 blocks horizontal matches and bit 2 blocks vertical ones. Property 64 blocks
	/// both.
	/// </summary>
	public bool CanMatch(bool pMatchVertical)
	{
		if (mRuneData.IsSetProperty(64))
		{
			return false;
		}
		if (!pMatchVertical)
		{
			if ((mRuneData.mFlags & 1U) == 1U)
			{
				return false;
			}
		}
		else if ((mRuneData.mFlags & 2U) == 2U)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Id 1 matches 1 or any id above 10, and any other id matches its own id, with ids above 10
	/// also matching 1. So self 12 with 1 is true, but 12 with 13 and 1 with 5 are false.
	/// </summary>
	public bool CanMatch(int pRuneID, bool pMatchVertical)
	{
		if (mRuneData.IsSetProperty(64))
		{
			return false;
		}
		if (!HelpersGame.CanMatch(pRuneID) || !HelpersGame.CanMatch(mRuneData.mRuneID))
		{
			return false;
		}
		if (CanMatch(pMatchVertical))
		{
			if (mRuneData.mRuneID == 1)
			{
				if (pRuneID == 1 || pRuneID > 10)
				{
					return true;
				}
			}
			else
			{
				if (mRuneData.mRuneID == pRuneID)
				{
					return true;
				}
				if (mRuneData.mRuneID > 10 && pRuneID == 1)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool CanSwap()
	{
		// Only a rune at rest in Normal and not marked for removal can be swapped.
		return !mRuneData.IsSetProperty(64) && mRuneData.mState == Rune.State.Normal;
	}

	public void SetModifiers(uint pModifier)
	{
		// Replaces every flag bit; SetSprites reads them.
		mRuneData.mFlags = pModifier;
	}

	/// <summary>
	/// Only the first matching flag branch applies. With bits 1 or 2, the main sprites go on the
	/// small child at scale 0.6 and the modifier sprites on this rune's own object. With bits 4 or
	/// 8, or with 16, only the small sprite and shine are rescaled. Sprite arrays of more than one
	/// frame loop with an interval of 0.2.
	/// </summary>
	public void SetSprites(Sprite[] pSpriteMain, Sprite[] pSpriteShine, Sprite[] pSpriteModifer)
	{
		GameObject mainSpriteObj = this.ObjBaseSprite;
		GameObject shineObj = this.ObjShine;
		GameObject modifierObj = this.ObjSmallSprite;
		if (mRuneData.mFlags > 0U)
		{
			if ((mRuneData.mFlags & 2U) == 2U || (mRuneData.mFlags & 1U) == 1U)
			{
				mainSpriteObj = this.ObjSmallSprite;
				shineObj = this.ObjShine;
				// Needs a SpriteAnimSimpleIc on the rune's own object whenever modifier sprites
				// are given.
				modifierObj = base.gameObject;
				mainSpriteObj.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
			}
			else if ((mRuneData.mFlags & 4U) == 4U || (mRuneData.mFlags & 8U) == 8U)
			{
				modifierObj.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
				shineObj.transform.localScale = new Vector3(1.11f, 1.11f, 1f);
			}
			else if ((mRuneData.mFlags & 16U) == 16U)
			{
				modifierObj.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
				shineObj.transform.localScale = new Vector3(1.665f, 1.665f, 1f);
			}
			if (pSpriteModifer != null)
			{
				mSprAnimSmallSprite = modifierObj.GetComponent<SpriteAnimSimpleIc>();
				mSprAnimSmallSprite.SetupSprites(pSpriteModifer);
				if (pSpriteModifer.Length > 1)
				{
					mSprAnimSmallSprite.enabled = true;
					mSprAnimSmallSprite.StartAnimating(SpriteAnimSimpleIc.SpriteAnimModeIc.Loop, 0.2f, true);
				}
				modifierObj.GetComponent<SpriteRenderer>().enabled = true;
			}
		}
		mSprAnim = mainSpriteObj.GetComponent<SpriteAnimSimpleIc>();
		mSprAnimShine = shineObj.GetComponent<SpriteAnimSimpleIc>();
		mSprAnim.SetupSprites(pSpriteMain);
		if (pSpriteMain.Length > 1)
		{
			mSprAnim.enabled = true;
			mSprAnim.StartAnimating(SpriteAnimSimpleIc.SpriteAnimModeIc.Loop, 0.2f, true);
		}
		mainSpriteObj.GetComponent<SpriteRenderer>().enabled = true;
		if (pSpriteShine != null)
		{
			mSprAnimShine.enabled = true;
			mSprAnimShine.SetupSprites(pSpriteShine);
			// The shine is prepared hidden and transparent until ShineOnce shows it.
			shineObj.GetComponent<SpriteRenderer>().enabled = false;
			mSprAnimShine.SetAlpha(0f);
		}
	}

	/// <summary>
	/// Shows the shine, plays it once and lets the animator drop its alpha back to zero.
	/// </summary>
	public void ShineOnce(float pFrameInterval)
	{
		mSprAnimShine.gameObject.GetComponent<SpriteRenderer>().enabled = true;
		mSprAnimShine.SetAlpha(1f);
		mSprAnimShine.AutoSetAlphaToZero(true);
		mSprAnimShine.StartAnimating(SpriteAnimSimpleIc.SpriteAnimModeIc.Once, pFrameInterval, false);
	}

	/// <summary>
	/// Ids 2, 3 and 4 remove themselves over 0.3 s and return true. Only id 2 records the partner's
	/// id before its effect event.
	/// </summary>
	public bool OnSwapEnd(int pOppRuneID)
	{
		if (mRuneData.mRuneID == 2)
		{
			mRuneData.mOtherRuneID = pOppRuneID;
			Disappear(0.3f);
			return true;
		}
		if (mRuneData.mRuneID == 3)
		{
			Disappear(0.3f);
			return true;
		}
		if (mRuneData.mRuneID == 4)
		{
			Disappear(0.3f);
			return true;
		}
		return false;
	}

	// Rune ids that trigger an effect when the rune is removed (RuneIds numbers).
	public const int RAINBOW = RuneIds.RUNE_DESTRY_ALL_OFTYPE;

	public const int PLAIN_BOMB = RuneIds.RUNE_BOMB;

	public const int BOMB_BIG = RuneIds.RUNE_BOMB_BIG;

	public const int TRANSFORMED_BOMB = RuneIds.RUNE_EXPLODER;

	// Adds a used move (or 10 s): the death rune, shown as -1.
	public const int ADJUST_MOVES_UP = RuneIds.RUNE_DEATH;

	// Gives back a move (or 10 s): the life rune, shown as +1.
	public const int ADJUST_MOVES_DOWN = RuneIds.RUNE_LIFE;

	/// <summary>
	/// A struct field, so callers that write through rune.mRuneData change this rune's data
	/// directly.
	/// </summary>
	public Rune.RuneData mRuneData;

	public Material RuneSelectedMaterial;

	public Material RuneUnSelectedMaterial;

	public GameObject ObjShine;

	public GameObject ObjSmallSprite;

	public GameObject ObjBaseSprite;

	public GameObject ParticleSystemChild;

	private SpriteRenderer mSpriteRenderer;

	private SpriteRenderer mSpriteRendererShine;

	/// <summary>
	/// A countdown that IsTweening checks alongside LeanTween.
	/// </summary>
	private float mTweenTimer;

	/// <summary>
	/// The time the Dead state should last, set by Disappear.
	/// </summary>
	private float mTimerAnim;

	/// <summary>
	/// Phase of the size pulse, in radians.
	/// </summary>
	private float mSizeAngle;

	public float BaseScale = 0.5f;

	private SpriteAnimSimpleIc mSprAnim;

	private SpriteAnimSimpleIc mSprAnimShine;

	private SpriteAnimSimpleIc mSprAnimSmallSprite;

	private int mGraphicsQuality;

	private Rune.FxDisplay mEndFall;

	/// <summary>
	/// Radians added to the pulse phase each second.
	/// </summary>
	public float mSizeChangeTimeScaling = 0.1f;

	public struct RuneData
	{
		public override string ToString()
		{
			return string.Format("mRuneID {0}, mY {1}, mX {2}, mFlags {3}, mState {4}", new object[]
			{
				this.mRuneID,
				this.mY,
				this.mX,
				this.mFlags,
				this.mState
			});
		}

		/// <summary>
		/// True only when every bit of pProp is set in mProps.
		/// </summary>
		public bool IsSetProperty(int pProp)
		{
			return ((int)this.mProps & pProp) == pProp;
		}

		public void SetProperty(int pProp)
		{
			this.mProps |= (uint)pProp;
		}

		public int mRuneID;

		public int mX;

		public int mY;

		/// <summary>
		/// Modifier bits, read by CanMatch and SetSprites.
		/// </summary>
		public uint mFlags;

		public Rune.State mState;

		public float mTimer;

		public bool mCanPulseSize;

		public Vector3 mPosTarget;

		public Vector3 mPosStarting;

		public int mOtherRuneID;

		/// <summary>
		/// Property bits of RuneProps, added by SetProps, SetMatched and Disappear.
		/// </summary>
		public uint mProps;

		public Vector3[] mPath;

		/// <summary>
		/// Per-segment durations that Update reads by mPathIx.
		/// </summary>
		public float[] mPathTimerVec;

		public float mPathTimer;

		public int mPathIx;
	}

	/// <summary>
	/// Update advances only UnSwapping, Falling, AnimatingMove, Disappearing and Dead by timer. The
	/// other states change through method calls.
	/// </summary>
	public enum State
	{
		None,
		Normal,
		Swapping,
		UnSwapping,
		Falling,
		Matching,
		Disappearing,
		Animating,
		AnimatingMove,
		FallingToDisappear,
		Dead,
		CanRemove
	}

	/// <summary>
	/// Single-bit values for mProps. Disappear's 64 is MarkedForDestruction.
	/// </summary>
	public class RuneProps
	{
		public const int None = 0;

		public const int WasSwapped = 1;

		public const int FellOutOfBottom = 2;

		public const int DestroyedByBomb = 4;

		public const int DestroyedByRowCol = 8;

		public const int DestroyedByColDestroyer = 16;

		public const int AutoMatched = 32;

		public const int MarkedForDestruction = 64;
	}

	/// <summary>
	/// Bits of mFlags (modifiers, the RuneModifiers bits) and of mProps (the RuneProps bits).
	/// Constant ints, so they work with the uint fields and with IsSetProperty(int).
	/// </summary>
	public static class Flags
	{
		// mFlags: the two modifiers that spawn on runes (bits 1 and 2, see CanMatch)
		public const int DieAdjacent = 1 << 0;

		public const int NoMatch = 1 << 1;

		public const int COLUMN_DESTROYER = (int)global::RuneModifiers.RUNEMODIF_CLEAR_COLUMN;

		public const int ROW_DESTROYER = (int)global::RuneModifiers.RUNEMODIF_CLEAR_ROW;    // also RuneProps.DestroyedByRowCol

		public const int BOMB = (int)global::RuneModifiers.RUNEMODIF_BOMB;

		// No level gives these bits, so no rune is a troll.
		public const int TROLL = 1 << 5;

		public const int TROLL_KING = 1 << 6;

		// mProps
		public const int BOMB_DESTROYER = RuneProps.DestroyedByBomb;

		public const int COLOR_DESTROYER = RuneProps.DestroyedByColDestroyer;

		public const int DISAPPEARING = RuneProps.MarkedForDestruction;

		// Every removed rune breaks the obstructions next to it.
		public const int BREAK_ADJ = RuneProps.MarkedForDestruction;
	}

	/// <summary>
	/// Bits of mProps.
	/// </summary>
	public static class RuneFlags
	{
		// Holy water that fell out of the bottom and goes to a lock.
		public const int IS_INLOCK_QUEUE = RuneProps.FellOutOfBottom;
	}

	/// <summary>
	/// Bits of mFlags, the modifiers of global::RuneModifiers under the tutorial's names.
	/// </summary>
	public static class RuneModifiers
	{
		public const uint RUNE_MODIFIER_TYPE_VERTICAL_FOUR = global::RuneModifiers.RUNEMODIF_VERT_MATCHER;

		public const uint RUNE_MODIFIER_TYPE_HORIZONTAL_FOUR = global::RuneModifiers.RUNEMODIF_HORIZ_MATCHER;

		public const uint RUNE_MODIFIER_TYPE_COLUMN = global::RuneModifiers.RUNEMODIF_CLEAR_COLUMN;

		public const uint RUNE_MODIFIER_TYPE_ROW = global::RuneModifiers.RUNEMODIF_CLEAR_ROW;

		public const uint RUNE_MODIFIER_TYPE_BOMB = global::RuneModifiers.RUNEMODIF_BOMB;
	}

	/// <summary>
	/// After InitFxEndFall, the display flag is the only field that changes, cleared when the
	/// bounce completes.
	/// </summary>
	public struct FxDisplay
	{
		public bool mFxEndFallDisplay;

		public int mFxEndFallCount;

		public float mFxEndFallOneSideTime;

		public float mFxEndFallTimer;
	}
}
