/*
 * Tracks score, moves, stars and lifetime player statistics for a level, either on the
 * rune-matching board or in a memory, jigsaw or slider mini game, as chosen by mIsMiniGame. Game
 * events reach PlayStatsEventHandler through handlers registered in Start and removed in
 * OnDestroy, and each event updates the shared PlayStatsIc object returned by
 * GameManagerIc.GetPlayStats. Update advances the timers and recomputes stars each frame while
 * play runs. InitWinStats sets the star target from the level data before play, and the
 * CopyStatsToSaveGame methods fold a finished run into the saved per-level and player stats.
 */
using UnityEngine;
using System;

public class PlayStatsManagerIc : MonoBehaviour
{
	/// <summary>
	/// Assigned by each Awake, so the static wrappers at the end reach whichever instance woke
	/// last.
	/// </summary>
	private static PlayStatsManagerIc _mInstance = null;
	public GameObject mLoseCondition;
    /// <summary>
    /// Seconds a raised score multiplier lasts before UpdatePlayStats halves it; each multiplier
    /// rune removal restarts this countdown.
    /// </summary>
    public float ScoreCoolDownInterval = 12f;
	/// <summary>
	/// Chooses which state machine (MiniGameManager or PlayHandler) gates updates, and which score
	/// and star rules apply.
	/// </summary>
	public bool mIsMiniGame;

    private void Awake()
	{
		_mInstance = this;
	}

	private void Start()
	{
		AddEventHandlers();
	}

	private void OnDestroy()
	{
		RemoveEventHandlers();
	}

	private void Update()
	{
		// Stats advance only while the active state machine is in GamePlay and the game is not
		// paused.
		if(mIsMiniGame)
		{
			if((MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay) && (!MiniGameManager.IsPaused()))
			{
				UpdatePlayStats(Time.deltaTime);
			}
		}
		else
		{
			if((PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay) && (!GameManagerIc.IsGamePaused()))
			{
				UpdatePlayStats(Time.deltaTime);
			}
		}
	}

	/// <summary>
	/// The registrations must match RemoveEventHandlers one for one, so that a destroyed instance
	/// leaves no handler behind.
	/// </summary>
	private void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler("MatchMadeOnSwipe", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MatchMadeAuto", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("RuneRemoved", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SquareFlipped", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SquareFlippedClear", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("TridentUsed", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("ShuffleUsed", PlayStatsEventHandler);

		//for memory/jigsaw/slider game
		GameEventManagerIc.AddHandler("MemoryCardsMatched", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawPieceDropped", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawPiecePlaced", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SliderMoved", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("MemoryGameCleared", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("JigsawGameCleared", PlayStatsEventHandler);
		GameEventManagerIc.AddHandler("SliderGameCleared", PlayStatsEventHandler);
	}

	private void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler("MatchMadeOnSwipe", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MatchMadeAuto", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("RuneRemoved", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SquareFlipped", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SquareFlippedClear", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("TridentUsed", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("ShuffleUsed", PlayStatsEventHandler);

		//for memory/jigsaw/slider game
		GameEventManagerIc.RemoveHandler("MemoryCardsMatched", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MemoryCardsNotMatched", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawPieceDropped", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawPiecePlaced", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SliderMoved", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("MemoryGameCleared", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("JigsawGameCleared", PlayStatsEventHandler);
		GameEventManagerIc.RemoveHandler("SliderGameCleared", PlayStatsEventHandler);
	}

	/// <summary>
	/// Each rune is worth 100, and on the main board every rune beyond three adds another 100
	/// before the current multiplier applies. Example: a 5-rune match with multiplier 2 gives (500
	/// + 200) × 2 = 1400, while in a mini game the same input gives 1000. pRuneID does not affect
	/// the result.
	/// </summary>
	private int GetMatchScore(int pMatchCount = 0, int pRuneID = 0)
	{
		PlayStatsIc _ps = GameManagerIc.GetPlayStats();
		int _lScore = pMatchCount * 100;

		if(this.mIsMiniGame)
		{
			_lScore *= _ps.mScoreMultiplier;
			return _lScore;
		}
		else
		{
			if (pMatchCount > 3)
			{
				_lScore += (pMatchCount - 3) * 100;
			}

			_lScore *= _ps.mScoreMultiplier;
			return _lScore;
		}
	}

	/// <summary>
	/// Dispatches on the event type string. Each branch casts mEventData to the payload that event
	/// carries, and types that match no branch are ignored.
	/// </summary>
	private void PlayStatsEventHandler(GameEventIc pEvent)
	{
		if (pEvent.mEventType == "MatchMadeOnSwipe")
		{
			RuneMatchResult _lRuneMatchResult = (RuneMatchResult)pEvent.mEventData;

			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			// Stores the size of the latest swipe match, not a running total. Only swipes count as
			// moves here, not auto matches.
			_ps.mSwipeMatchCount = _lRuneMatchResult.mMatchCount;
			_ps.mMoves++;
			++_ps.mPlrSaveData.mPlayerStats.mCountSwipeMatches;

			int _lRuneID = HelpersGame.GetMatchedRuneID(_lRuneMatchResult);
			_ps.mScore += GetMatchScore(_lRuneMatchResult.mMatchCount, _lRuneID );

			if (_ps.mPlrSaveData.mPlayerStats.mCountMaxRunesInaSingleMatch < _lRuneMatchResult.mMatchCount )
			{
				_ps.mPlrSaveData.mPlayerStats.mCountMaxRunesInaSingleMatch = _lRuneMatchResult.mMatchCount;
			}

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if (pEvent.mEventType == "MatchMadeAuto")
		{
			RuneMatchResult _lRuneMatchResult = (RuneMatchResult)pEvent.mEventData;

			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mAutoMatchCount++;
			// Auto matches form a chain: each one restarts the 2-second window that
			// UpdatePlayStats counts down before resetting the chain count.
			_ps.mTimerAutoMatchTimeout = 2f;

			++_ps.mPlrSaveData.mPlayerStats.mCountAutoMatches;

			int _lRuneID = HelpersGame.GetMatchedRuneID(_lRuneMatchResult);
			_ps.mScore += GetMatchScore(_lRuneMatchResult.mMatchCount, _lRuneID );

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "RuneRemoved")
		{
			Rune.RuneData _lRune = (Rune.RuneData)pEvent.mEventData;
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();

			// Flag bit 16 marks a bomb. The achievement update is queued before the early return
			// below, so it is sent for every removal.
			if ((_lRune.mFlags & 16u) == 16u)
			{
				++_ps.mPlrSaveData.mPlayerStats.mCountBombBlasted;
			}

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);

			// Rune 6 counts only when props bit 2 is set; otherwise the removal stops here and
			// adds nothing to the match or win counts. Rune 10 doubles the multiplier and restarts
			// its cooldown.
			if (_lRune.mRuneID == 6)
			{
				if ((_lRune.mProps & 2u) != 2u)
				{
					return;
				}
			}
			else if (_lRune.mRuneID == 10)
			{
				_ps.mScoreMultiplier *= 2;
				_ps.mScoreMultiplierTimer = ScoreCoolDownInterval;
			}

			// Creates the key at zero the first time a rune id is seen, so the increment below
			// never reads a missing entry.
			if (!_ps.mRunesMatchedCount.ContainsKey(_lRune.mRuneID))
			{
				_ps.mRunesMatchedCount[_lRune.mRuneID] = 0;
			}
			_ps.mRunesMatchedCount[_lRune.mRuneID] = _ps.mRunesMatchedCount[_lRune.mRuneID] + 1;

			// Only runes that are win targets are counted down, and nothing here stops the count
			// at zero.
			if (_ps.mRunesCountToWin.ContainsKey(_lRune.mRuneID))
			{
				--_ps.mRunesCountToWin[_lRune.mRuneID];
			}

			LevelData _lData = PlayHandler.GetLevelData();
			if ((_lData.mWinningCond == GameWinningCondition.MAKE_RUNE_FALL) ||
				(_lData.mWinningCond == GameWinningCondition.MATCH_RUNES))
			{
				// For rune goals, progress rises by one per target rune and stops at
				// mOneStarActions. For REACH_SCORE, progress is set to the score only while it is
				// still below the target, so the first score at or above the target is kept and
				// can exceed it.
				if ((_ps.mOneStarActionsDone < _ps.mOneStarActions) &&
					(_ps.mRunesCountToWin.ContainsKey(_lRune.mRuneID)))
				{
					++_ps.mOneStarActionsDone;
				}
			}
			else if (_lData.mWinningCond == GameWinningCondition.REACH_SCORE)
			{
				if ((_ps.mOneStarActionsDone < _ps.mOneStarActions))
				{
					_ps.mOneStarActionsDone = _ps.mScore;
				}
			}
		}
		else if (pEvent.mEventType == "SquareFlipped")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			// A flipped square is worth a flat 10000, and the multiplier does not apply.
			_ps.mScore += 10000;

			LevelData _lData = PlayHandler.GetLevelData();
			if (_lData.mWinningCond == GameWinningCondition.REACH_SCORE)
			{
				if ((_ps.mOneStarActionsDone < _ps.mOneStarActions))
				{
					_ps.mOneStarActionsDone = _ps.mScore;
				}
			}
		}
		else if (pEvent.mEventType == "SquareFlippedClear")
		{
			// The payload is an object array holding the square type and then the square. The
			// whole array is passed on unchanged with ApplyTileEffect.
			object[] _lParameters = (object[])pEvent.mEventData;
			SquareType _lSquareType = (SquareType)_lParameters[0];
			Square _lSquareRef = (Square)_lParameters[1];

			PlayStatsIc _ps = GameManagerIc.GetPlayStats();

			LevelData _lData = PlayHandler.GetLevelData();
			if (_lData.mWinningCond == GameWinningCondition.CLEAR_ALL_TILES)
			{
				if ( _ps.mOneStarActionsDone < _ps.mOneStarActions)
				{
					++_ps.mOneStarActionsDone;
				}
			}

			if (_lSquareType == SquareType.STAR_ESSENCE)
			{
				++_ps.mStarEssenceObtained;
				GameEventManagerIc.EnqueueEvent("ApplyTileEffect", pEvent.mEventData);
			}
		}
		else if (pEvent.mEventType == "TridentUsed")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			++_ps.mPlrSaveData.mPlayerStats.mTridentUsageCount;
			// Using either power resets the idle timer that UpdatePlayStats accumulates.
			_ps.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse = 0;
		}
		else if (pEvent.mEventType == "ShuffleUsed")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			++_ps.mPlrSaveData.mPlayerStats.mShuffleUsageCount;
			_ps.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse = 0;
		}
		/* for memory/jigsaw/slider game */
		else if(pEvent.mEventType == "MemoryCardsMatched")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mMoves++;
			_ps.mScore += 10000;
			if(_ps.mOneStarActionsDone < _ps.mOneStarActions)
			{
				_ps.mOneStarActionsDone++;
			}
			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "MemoryCardsNotMatched")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mMoves++;
		}
		else if(pEvent.mEventType == "JigsawPieceDropped")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mMoves++;
		}
		else if(pEvent.mEventType == "JigsawPiecePlaced")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mMoves++;
			_ps.mScore += 10000;
			if(_ps.mOneStarActionsDone < _ps.mOneStarActions)
			{
				_ps.mOneStarActionsDone++;
			}
			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "SliderMoved")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mMoves++;
			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "JigsawGameCleared")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mScore += 10000;
			// Clearing within 180 seconds of play raises two stars to three; any other star value
			// is left as it is.
			if((_ps.mStars == 2) && (_ps.mPlayTimer < 180))
			{
				_ps.mStars++;
			}

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "SliderGameCleared")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			// A slider clear fills progress to the target and sets two stars outright, so a clear
			// in under 180 seconds always ends on three.
			_ps.mScore += 200000;
			if(_ps.mOneStarActionsDone < _ps.mOneStarActions)
			{
				_ps.mOneStarActionsDone = _ps.mOneStarActions;
			}
			_ps.mStars = 2;
			if((_ps.mStars == 2) && (_ps.mPlayTimer < 180))
			{
				_ps.mStars++;
			}

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
		else if(pEvent.mEventType == "MemoryGameCleared")
		{
			PlayStatsIc _ps = GameManagerIc.GetPlayStats();
			_ps.mScore += 10000;
			if((_ps.mStars == 2) && (_ps.mPlayTimer < 180))
			{
				_ps.mStars++;
			}

			GameEventManagerIc.EnqueueEvent("UpdateAchievement", string.Empty);
		}
	}

    /// <summary>
    /// The auto-match chain resets after 12 seconds in total or 2 seconds without a new auto match.
    /// A multiplier above 1 halves every ScoreCoolDownInterval seconds, for example from 4 to 2
    /// after 12 s and to 1 after 24 s. Play time adds Time.deltaTime directly, while the other
    /// timers use pDt.
    /// </summary>
    private void UpdatePlayStats(float pDt)
	{
		PlayStatsIc _ps = GameManagerIc.GetPlayStats();
		if (_ps.mAutoMatchCount > 0)
		{
			_ps.mTimerAutoMatchTotal += pDt;
			_ps.mTimerAutoMatchTimeout -= pDt;

			if ((_ps.mTimerAutoMatchTotal >= 12f) ||
				(_ps.mTimerAutoMatchTimeout <= 0))
			{
				_ps.mTimerAutoMatchTotal = 0;
				_ps.mTimerAutoMatchTimeout = 2f;
				_ps.mAutoMatchCount = 0;
			}
		}

		if(_ps.mScoreMultiplier > 1)
		{
			_ps.mScoreMultiplierTimer -= pDt;

			if(_ps.mScoreMultiplierTimer <= 0)
			{
				// Halves the multiplier with a shift, and the clamp keeps it at 1 or more.
				_ps.mScoreMultiplier >>= 1;
				if(_ps.mScoreMultiplier < 1)
				{
					_ps.mScoreMultiplier = 1;
				}
				_ps.mScoreMultiplierTimer = ScoreCoolDownInterval;
			}
		}

		if (mIsMiniGame)
		{
			if(MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay)
			{
				_ps.mPlayTimer += Time.deltaTime;
			}
			if((MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.GamePlay) ||
				(MiniGameManager.GetGameState() == MiniGameManager.MiniGameState.WinDisplay))
			{
				_ps.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse += pDt;
				UpdateStars();
			}
		}
		else
		{
			PlayHandler.PlayState _ps2 = PlayHandler.GetPlayState();
			if(_ps2 == PlayHandler.PlayState.GamePlay)
			{
				_ps.mPlayTimer += Time.deltaTime;
			}

			if (_ps2 == PlayHandler.PlayState.GamePlay || _ps2 == PlayHandler.PlayState.WinDisplay)
			{
				_ps.mPlrSaveData.mPlayerStats.mTimeSinceLastPowerUse += pDt;
				UpdateStars();
			}
		}
	}

	/// <summary>
	/// Stars are a float rating. In mini games it is progress as a fraction of the target, which
	/// snaps to 2 at 75% and stays there once reached. On the main board it is the same fraction up
	/// to 1; past the target, each extra star needs a band twice the size of the last, starting at
	/// 5. The remainder adds a fraction of the next band, and the total is capped at 3.
	/// </summary>
	public void UpdateStars()
	{
		PlayStatsIc _ps = GameManagerIc.GetPlayStats();
		if (mIsMiniGame)
		{
			if(_ps.mStars == 2f)
			{
				return;
			}
			_ps.mStars = ((float)_ps.mOneStarActionsDone / (float)_ps.mOneStarActions);
			if (_ps.mStars >= 0.75f)
			{
				_ps.mStars = 2;
			}
		}
		else
		{
			_ps.mStars = ((float)_ps.mOneStarActionsDone / (float)_ps.mOneStarActions);
			if (_ps.mStars >= 1f)
			{
				float _lNumerator = 5f;
				float _lStarsMoves = _ps.mOneStarActionsDone - _ps.mOneStarActions;

				_ps.mStars = 1f;

				// Example: target 20 with 32 done leaves 12 extra. Since 12 > 5, that leaves 7
				// with 2 stars and a band of 10, and 7 is not above 10, so stars end at 2 + 7/10 =
				// 2.7. With 15 extra the result is 2 + 10/10 = 3.
				while (_lStarsMoves > _lNumerator)
				{
					_lStarsMoves -= _lNumerator;
					++_ps.mStars;
					_lNumerator *= 2;
				}

				if (_lStarsMoves > 0)
				{
					_ps.mStars += (_lStarsMoves / _lNumerator);
				}

				if (_ps.mStars > 3)
				{
					_ps.mStars = 3;
				}
			}
		}
	}

    /// <summary>
    /// Sets the star target mOneStarActions and related counters from the level's winning condition
    /// before play. Mini games use condition 0 and a fixed target per mode. For rune goals the
    /// target is the sum of the required counts, and each rune's remaining count is seeded into
    /// mRunesCountToWin. On the main board, condition 0 returns with nothing set.
    /// </summary>
    public void _InitWinStats()
	{
		LevelData _lData;
		GameWinningCondition _lWinningCond;

		if ( mIsMiniGame )
		{
			_lData = MiniGameManager.GetLevelData();
			_lWinningCond = 0;
		}
		else
		{
			_lData = PlayHandler.GetLevelData();
			_lWinningCond = _lData.mWinningCond;
		}

		int[] _lWinningRuneArray = _lData.mWinningRuneNumber;

		PlayStatsIc _ps = GameManagerIc.GetPlayStats();

		int _lUnFlippedSquareCount = 0;

		// The unflipped-square count becomes the target for CLEAR_ALL_TILES and is also stored for
		// the score goal.
		for (int i = 0; i < _lData.mSquareData.Length; ++i)
		{
			if (HelpersGame.SquareIsUnFlipped(_lData.mSquareData[i].mSquareType))
			{
				_lUnFlippedSquareCount += 1;
			}
		}

		if (_lWinningCond == GameWinningCondition.CLEAR_ALL_TILES)
		{
			_ps.mOneStarActions = _lUnFlippedSquareCount;
			_ps.mSquaresFlipToWin = _lUnFlippedSquareCount;

			int _lStarEssenceCount = 0;
			for (int i = 0; i < _lData.mSquareData.Length; ++i)
			{
				if (_lData.mSquareData[i].mSquareType == SquareType.STAR_ESSENCE ||
					_lData.mSquareData[i].mSquareType == SquareType.STAR_ESSENCE_COVERED)
				{
					_lStarEssenceCount += 1;
				}
			}
			_ps.mStarEssenceOnBoard = _lStarEssenceCount;
			_ps.mStarEssenceObtained = 0;
		}
		else if (_lWinningCond == GameWinningCondition.REACH_SCORE)
		{
			// For a score goal, the first entry of mWinningRuneNumber holds the score to reach.
			_ps.mOneStarActions = _lData.mWinningRuneNumber[0];
			_ps.mSquaresFlipToWin = _lUnFlippedSquareCount;
		}
		else if (_lWinningCond == GameWinningCondition.MATCH_RUNES)
		{
			_ps.mOneStarActions = 0;
			// mWinningRunes and mWinningRuneNumber are paired by index, and the loop runs over the
			// length of mWinningRunes.
			for (int i = 0; i < _lData.mWinningRunes.Length; ++i)
			{
				_ps.mOneStarActions += _lWinningRuneArray[i];
				_ps.mRunesCountToWin[_lData.mWinningRunes[i]] = _lWinningRuneArray[i];
			}
		}
		else if (_lWinningCond == GameWinningCondition.MAKE_RUNE_FALL)
		{
			_ps.mOneStarActions = 0;
			for (int i = 0; i < _lData.mWinningRunes.Length; ++i)
			{
				_ps.mOneStarActions += _lWinningRuneArray[i];
				_ps.mRunesCountToWin[_lData.mWinningRunes[i]] = _lWinningRuneArray[i];
			}
		}
		else if (_lWinningCond == 0)
		{
			if(!mIsMiniGame)
			{
				return;
			}
			_ps.mStarEssenceOnBoard = 1;
			_ps.mStarEssenceObtained = 0;
			if(_lData.mGamePlayMode == GameTypes.MEMORY)
			{
				// The memory game needs 15 actions at difficulty 1 and 12 at any other difficulty.
				_ps.mOneStarActions = (GameManagerIc.GetCurDifficulty() == 1) ? 15 : 12;
			}
			else if(_lData.mGamePlayMode == GameTypes.JIGSAW)
			{
				_ps.mOneStarActions = 16;
			}
			else if(_lData.mGamePlayMode == GameTypes.SLIDER)
			{
				_ps.mOneStarActions = 14;
			}
		}
	}

	/// <summary>
	/// Merges a won run into the save data: lifetime counters, resources from matched resource
	/// runes, and the level's record. For the level record, stars and score keep the best value and
	/// play time keeps the shortest.
	/// </summary>
	public void _CopyStatsToSaveGameOnWin()
	{
		int _lCurLevel = GameManagerIc.GetCurrentLevel();
		PlayStatsIc _ps = GameManagerIc.GetPlayStats();

		//player stats
		if (_lCurLevel >= _ps.mPlrSaveData.mPlayerStats.mCountLevelsCompleted)
		{
            _ps.mPlrSaveData.mPlayerStats.mCountLevelsCompleted = _lCurLevel;
		}

		_ps.mPlrSaveData.mResources[4] += _ps.mStarEssenceObtained;

		//levels stats
		while (_ps.mPlrSaveData.mPlayerStats.mLevelStats.Count <= _lCurLevel)
		{
			_ps.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
		}

		// The entry is edited as a local and stored back into the list after all changes.
		PlayerStatsPerLevel _lLevelStats = _ps.mPlrSaveData.mPlayerStats.mLevelStats[_lCurLevel];

		_lLevelStats.mMoves = _ps.mMoves;

        if (!mIsMiniGame)
		{
	        _lLevelStats.mCountGoldCollected = 0;
	        // Rune ids 11–13, 14–16, 17–19 and 20–22 each pay 10 per matched rune into resource
	        // slots 0, 2, 3 and 1. Only the first group also adds to the lifetime gold total.
	        // Example: 7 matches of rune 12 add 70.
	        for (int i = 11; i <= 13; ++i)
	        {
		        if (_ps.mRunesMatchedCount.ContainsKey(i))
		        {
			        int _lCount = _ps.mRunesMatchedCount[i] * 10;
			        _ps.mPlrSaveData.mResources[0] += _lCount;

			        _ps.mPlrSaveData.mPlayerStats.mCountGoldCollected += _lCount;
			        _lLevelStats.mCountGoldCollected += _lCount;
		        }
	        }

	        _lLevelStats.mCountWoodCollected = 0;
	        for (int i = 14; i <= 16; ++i)
	        {
		        if (_ps.mRunesMatchedCount.ContainsKey(i))
		        {
			        int _lCount = _ps.mRunesMatchedCount[i] * 10;
			        _ps.mPlrSaveData.mResources[2] += _lCount;

			        _lLevelStats.mCountWoodCollected += _lCount;
		        }
	        }

	        _lLevelStats.mCountStoneCollected = 0;
	        for (int i = 17; i <= 19; ++i)
	        {
		        if (_ps.mRunesMatchedCount.ContainsKey(i))
		        {
			        int _lCount = _ps.mRunesMatchedCount[i] * 10;
			        _ps.mPlrSaveData.mResources[3] += _lCount;

			        _lLevelStats.mCountStoneCollected += _lCount;
		        }
	        }

	        _lLevelStats.mCountIronCollected = 0;
	        for (int i = 20; i <= 22; ++i)
	        {
		        if (_ps.mRunesMatchedCount.ContainsKey(i))
		        {
			        int _lCount = _ps.mRunesMatchedCount[i] * 10;
			        _ps.mPlrSaveData.mResources[1] += _lCount;

			        _lLevelStats.mCountIronCollected += _lCount;
		        }
	        }
        }

		// The first-play flag is recorded once and then cleared, so later wins store false.
		_lLevelStats.mPlayStartedHere = _ps.mFirstPlay;
		_ps.mFirstPlay = false;

		_lLevelStats.mCountSwipeMatches += _ps.mMoves;
		if (_lLevelStats.mStars < (int)_ps.mStars)
		{
			_lLevelStats.mStars = (int)_ps.mStars;
		}
		UnityEngine.Debug.LogFormat("Level Stats lvl = {0}, mstars = {1}", _lCurLevel, _lLevelStats.mStars);


		if ( _lLevelStats.mScore < _ps.mScore)
		{
			_lLevelStats.mScore = _ps.mScore;
		}

		// A stored best time of 0.1 s or less counts as unset, so the first win always records its
		// time.
		if ((_lLevelStats.mBestPlayTime <= 0.1f) || (_lLevelStats.mBestPlayTime > _ps.mPlayTimer))
		{
			_lLevelStats.mBestPlayTime = _ps.mPlayTimer;
		}

		_lLevelStats.mTotalPlayTime += _ps.mPlayTimer;

		_ps.mPlrSaveData.mPlayerStats.mLevelStats[_lCurLevel] = _lLevelStats;

        _ps.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += _ps.mPlayTimer;

		LevelData _lData = mIsMiniGame ? MiniGameManager.GetLevelData() : PlayHandler.GetLevelData();

        // Under lose condition 0, mLoseVals[0] is the move limit, and the win counts when more
        // than 5 moves remain. Under TIMED, the time left from mLoseVals[1] is divided by 20
        // before the same test; for example, a 300-second limit won at 150 seconds leaves 150, and
        // 150 / 20 exceeds 5.
        if (_lData.mLoseCond == 0)
        {
            if (((int)_lData.mLoseVals[0] - _ps.mMoves) > 5)
            {
                _ps.mPlrSaveData.mPlayerStats.mCountGamesWith5MovesRemaining += (1);
            }
        }
        else if (_lData.mLoseCond == GameLoseCondition.TIMED)
        {
            if (((_lData.mLoseVals[1] - (_ps.mPlayTimer)) / 20) > 5)
            {
                _ps.mPlrSaveData.mPlayerStats.mCountGamesWith5MovesRemaining += (1);
            }
        }

        // Winning the last level index of the current level set counts as completing the game.
        if (_lCurLevel >= LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath()) - 1)
        {
            ++_ps.mPlrSaveData.mPlayerStats.mCountGameCompleted;
        }
	}

	/// <summary>
	/// A loss records only the loss count and play time; best score, stars and resources are left
	/// untouched.
	/// </summary>
	public void _CopyStatsToSaveGameOnLoss()
	{
		PlayStatsIc _ps = GameManagerIc.GetPlayStats();

		int _lCurLevel = GameManagerIc.GetCurrentLevel();

		//levels stats
		while (_ps.mPlrSaveData.mPlayerStats.mLevelStats.Count <= _lCurLevel)
		{
			_ps.mPlrSaveData.mPlayerStats.mLevelStats.Add(new PlayerStatsPerLevel(0));
		}

		PlayerStatsPerLevel _lLevelStats = _ps.mPlrSaveData.mPlayerStats.mLevelStats[_lCurLevel];

		_lLevelStats.mLosses++;
		_lLevelStats.mTotalPlayTime += _ps.mPlayTimer;

		_ps.mPlrSaveData.mPlayerStats.mLevelStats[_lCurLevel] = _lLevelStats;
		_ps.mPlrSaveData.mPlayerStats.mTimeTotalPlayTime += _ps.mPlayTimer;
	}

    /// <summary>
    /// Adds one unit of star progress outside the event handler, with no cap, and refreshes the
    /// star rating at once.
    /// </summary>
    private void _IncrementStarActions()
    {
        PlayStatsIc _ps = GameManagerIc.GetPlayStats();

        ++_ps.mOneStarActionsDone;
        UpdateStars();

    }

	/// <summary>
	/// These static entry points call through _mInstance, so an instance must have run Awake first.
	/// </summary>
	public static void InitWinStats()
	{
		_mInstance._InitWinStats();
	}

	public static void CopyStatsToSaveGameOnWin()
	{
		_mInstance._CopyStatsToSaveGameOnWin();
	}

    public static void CopyStatsToSaveGameOnLoss()
    {
		_mInstance._CopyStatsToSaveGameOnLoss();
    }

    public static void IncrementStarActions()
    {
        _mInstance._IncrementStarActions();
    }
}
