/*
 * Drives the swap-and-match loop of a rune board as a per-frame state machine that a single scene
 * instance exposes through static methods. A swap starts in BeginSwap, animates for SwapTime, then
 * TryAMatch checks both runes at their new squares. A match or a special rune reaction moves to
 * Matching, where matched runes are cleared, squares are flipped and the two runes are reassigned
 * to their new squares. With no match, UndoSwap animates them back. While idle, the board is
 * rescanned on a fixed interval by AutoMatch and TryAutoMatch; _FindMatchForPlayer searches for a
 * swap that would score.
 */
using UnityEngine;
using System.Collections.Generic;

public class RuneSwapAndMatch : MonoBehaviour
{
	public	BoardManager	Board;
	public	RuneSpawner		Runes;
	public	GameObject		SquarePrefab;
	/// <summary>
	/// Seconds for one swap or unswap animation; it is also the wait in Swapping and SwappingBack
	/// before the state moves on.
	/// </summary>
	public float SwapTime = 0.3f;

	/// <summary>
	/// Seconds between automatic board scans while in Normal.
	/// </summary>
	private const float AUTO_MATCH_TIME = 0.4f;

	/// <summary>
	/// Normal is the only state in which CanSwap allows a swap and auto-matching runs. The flow is
	/// Swapping, then MatchTest for one frame, then either Matching (0.05 s) or SwappingBack
	/// (SwapTime), and back to Normal.
	/// </summary>
	private enum State
	{
		Normal,
		Swapping,
		MatchTest,
		Matching,
		SwappingBack
	}

	private bool mAutoMatch;
	/// <summary>
	/// Index 0 is the first square passed to BeginSwap and index 1 the second. Their mSquare still
	/// holds the original runes until SwapMatchedRunes reassigns them.
	/// </summary>
	private SquareInfo[] mSwappingRuneSquares = new SquareInfo[2];
	/// <summary>
	/// Entry 0 is the result of moving rune 0 into square 1, and entry 1 the reverse. Both are
	/// cleared again when Matching ends.
	/// </summary>
	private RuneMatchResult[] mMatchResults = new RuneMatchResult[2];
	private bool mInitialized;
	private State mState;
	private float mStateTimer;
	private float mAutoMatchTimer;
	/// <summary>
	/// Auto-matching runs only while this is zero or below. Each ToggleAutoMatch(false) adds one
	/// and each ToggleAutoMatch(true) takes one away.
	/// </summary>
	private int mCounterDisables;
	/// <summary>
	/// Counts up only in Normal. It is set to zero when a swap is kept, so it gives the idle time
	/// since the last kept swap.
	/// </summary>
	private float mTimerManualMatch;

	private static  RuneSwapAndMatch _mInstance = null;

	void Awake( )
	{
		// Every static method reaches the board through this reference, so they must not be called
		// before Awake has run.
		_mInstance = this;
	}

	/// <summary>
	/// Puts the controller back to Normal with empty swap data. Clearing mInitialized makes Update
	/// run Init again on the next GamePlay frame, which recomputes mAutoMatch.
	/// </summary>
	void _InitialSetup( )
	{
		mState = State.Normal;
		mInitialized = false;
		mSwappingRuneSquares = new SquareInfo[ 2 ];
		mMatchResults = new RuneMatchResult[ 2 ];
		mAutoMatch = false;
		mStateTimer = 0f;
		mAutoMatchTimer = 0f;
		mCounterDisables = 0;
		mTimerManualMatch = 0f;
		
		for( int i = 0; i < mSwappingRuneSquares.Length; ++i )
		{
			mSwappingRuneSquares[ i ].Reset( );
		}
		
		for( int i = 0; i < mMatchResults.Length; ++i )
		{
			mMatchResults[ i ].Reset( );
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Auto-matching is only switched on once the play state reaches GamePlay, because Init
		// reads the play mode at that point.
		if( !mInitialized )
		{
			if( PlayHandler.GetPlayState( ) == PlayHandler.PlayState.GamePlay )
			{
				Init( );
				mInitialized = true;
			} 
		}

		// The state changes only after SwapTime has passed, which gives the MoveSwapping
		// animations started in BeginSwap time to finish.
		if( mState == State.Swapping )
		{
			mStateTimer -= Time.deltaTime;
			if( mStateTimer <= 0f )
			{
				mState = State.MatchTest;
			}
		}
		else if( mState == State.MatchTest )
		{
			// Find matches for both the swapped runes
			// Now set each rune's status based on the matches found
			mMatchResults[ 0 ] = TryAMatch( mSwappingRuneSquares[ 0 ], mSwappingRuneSquares[ 1 ] );
			// Both directions are tested, because the swap can complete a run for either rune. The
			// arguments are reversed for the second rune.
			mMatchResults[ 1 ] = TryAMatch( mSwappingRuneSquares[ 1 ], mSwappingRuneSquares[ 0 ] );

			// Check if any of the runes want to do anything special after swap has ended.
			// Let them update themselves.
			bool bRuneSwap = false;
			// Each rune is given the other rune's ID. Using |= keeps a true from the first call
			// and still makes the second call, so both runes get the notification.
			bRuneSwap |= mSwappingRuneSquares[ 0 ].mSquare.mRune.OnSwapEnd( mSwappingRuneSquares[ 1 ].mSquare.mRune.mRuneData.mRuneID );
			bRuneSwap |= mSwappingRuneSquares[ 1 ].mSquare.mRune.OnSwapEnd( mSwappingRuneSquares[ 0 ].mSquare.mRune.mRuneData.mRuneID );

			// Both results are marked even if only one of them succeeded. SetRuneStatus does
			// nothing for a failed result.
			if( mMatchResults[ 0 ].mMatchSuccess || mMatchResults[ 1 ].mMatchSuccess )
			{
				SetRuneStatus( mMatchResults[ 0 ], 1u );
				SetRuneStatus( mMatchResults[ 1 ], 1u );
				if( mMatchResults[ 0 ].mMatchSuccess )
				{
					GameEventManagerIc.EnqueueEvent( "MatchMadeOnSwipe", mMatchResults[ 0 ] );
				}
				if( mMatchResults[ 1 ].mMatchSuccess )
				{
					GameEventManagerIc.EnqueueEvent( "MatchMadeOnSwipe", mMatchResults[ 1 ] );
				}

				mState = State.Matching;
				mStateTimer = 0.05f;
				mTimerManualMatch = 0f;
				HintMatch.HideMatch( 0.05f );
			}
			else
			{
				// A rune that reacted in OnSwapEnd keeps the swap even without a match. The same
				// Matching path runs, and ApplyMatch and FlipSquares then skip both unsuccessful
				// results.
				if( bRuneSwap )
				{
					mState = State.Matching;
					mStateTimer = 0.05f;
					mTimerManualMatch = 0f;
					HintMatch.HideMatch( 0.05f );
				}
				else
				{
					GameEventManagerIc.EnqueueEvent( "MatchFailedOnSwap", mMatchResults[ 0 ] );
					// UndoSwap only acts while mState is still MatchTest, so it must be called
					// before the state changes to SwappingBack below.
					UndoSwap( );
					mState = State.SwappingBack;
					mStateTimer = SwapTime;
				}
			}
		}
		else if( mState == State.Matching )
		{
			// The 0.05 s wait lies between SetMatched in MatchTest and the removal here. Runes are
			// told to disappear with a 0.3 s delay, and only after that are the two swapped runes
			// placed on each other's squares.
			mStateTimer -= Time.deltaTime;
			if( mStateTimer <= 0f )
			{
				// Do the actual destroying of the matched runes
				if( mMatchResults[ 0 ].mMatchSuccess )
				{
					ApplyMatch( mMatchResults[ 0 ], false );
					FlipSquares( mMatchResults[ 0 ] );
				}
				if( mMatchResults[ 1 ].mMatchSuccess )
				{
					ApplyMatch( mMatchResults[ 1 ], false );
					FlipSquares( mMatchResults[ 1 ] );
				}
				
				// Assign the swapped out runes to squares.
				SwapMatchedRunes( mSwappingRuneSquares[ 0 ], mSwappingRuneSquares[ 1 ] );

				mMatchResults[ 0 ].Reset( );
				mMatchResults[ 1 ].Reset( );
				
				mState = State.Normal;
			}
		}
		else if( mState == State.SwappingBack )
		{
			// Only waits for the unswap animation. No board data changes, because the runes were
			// never reassigned.
			mStateTimer -= Time.deltaTime;
			if( mStateTimer <= 0f )
			{
				mState = State.Normal;
			}
		}
		else
		{
			// The first auto scan fires on the first idle frame, since mAutoMatchTimer starts at
			// zero. After that it fires every AUTO_MATCH_TIME seconds, with notifications and
			// square flips and with a delayed disappear.
			mTimerManualMatch += Time.deltaTime;
			if( mAutoMatch && mCounterDisables <= 0 )
			{
				mAutoMatchTimer -= Time.deltaTime;
				if( mAutoMatchTimer <= 0f )
				{
					AutoMatch( true, true, false );
					mAutoMatchTimer = AUTO_MATCH_TIME;
				}
			}
		}
		
	}
	

	private void Init( )
	{
		// Only the three MATCH3 swipe variants and MATCH3 itself turn auto-matching on. Every
		// other mode keeps mAutoMatch false.
		GameTypes mode = PlayHandler.GetPlayMode( );
		if( mode == GameTypes.MATCH3 ||
		   mode == GameTypes.MATCH3_SWIPE2 ||
		   mode == GameTypes.MATCH3_SWIPE_ANY ||
		   PlayHandler.GetPlayMode( ) == GameTypes.MATCH3_PUZZLE)
		{
			mAutoMatch = true;
		}
	}

	/// <summary>
	/// Returns false outside Normal, when either square is not swappable, or when the end square is
	/// not occupied by a rune that allows swapping. Otherwise the play mode decides which pairs are
	/// allowed, and both runes must then accept the direction.
	/// </summary>
	public static bool CanSwap( SquareInfo pStartSqInfo, SquareInfo pEndSqInfo )
	{
		if( _mInstance.mState != State.Normal )
		{
			return false;
		}

		if( !HelpersGame.CanSwap( pStartSqInfo.mSquare ) ||
		   !HelpersGame.CanSwap( pEndSqInfo.mSquare ) )
		{
			return false;
		}

		// Can't swap into this square
		if( pEndSqInfo.mSquare.mState != SquareState.SQUARE_OCCUPIED ||
		   !pEndSqInfo.mSquare.mRune.CanSwap( ) )
		{
			return false;
		}

		// iDir stays -1 unless an adjacent pair is found. It is 1 for a neighbour in the same
		// column and 2 for one in the same row. Example: (3,4) to (3,5) has the same X, and Y
		// differs by one, so iDir is 1. Modes not listed here leave bCanSwap false.
		bool bCanSwap = false;
		int iDir = -1;

		// Limit swaps between single runes
		if( PlayHandler.GetPlayMode( ) == GameTypes.MATCH3 ||
		    PlayHandler.GetPlayMode( ) == GameTypes.MATCH3_SWIPE2 ||
			PlayHandler.GetPlayMode( ) == GameTypes.MATCH3_PUZZLE)
		{
			if( pStartSqInfo.mX == pEndSqInfo.mX )
			{
				if( pStartSqInfo.mY == pEndSqInfo.mY + 1 || 
					pStartSqInfo.mY == pEndSqInfo.mY - 1 )
				{
					bCanSwap = true;
					iDir = 1;
				}
			}
			else if( pStartSqInfo.mY == pEndSqInfo.mY )
			{
				if( pStartSqInfo.mX == pEndSqInfo.mX + 1 ||
				   pStartSqInfo.mX == pEndSqInfo.mX - 1 )
				{
					bCanSwap = true;
					iDir = 2;
				}
			}
		}
		else if( PlayHandler.GetPlayMode( ) == GameTypes.MATCH3_SWIPE_ANY )
		{
			// In this mode any two squares may be swapped, and the runes receive -1 as the
			// direction.
			bCanSwap = true;
		}
		
		// Check with rune specific conditions here.
		if( bCanSwap )
		{
			// The end rune is checked first. The start rune is checked only if the end rune
			// accepts.
			bCanSwap = HelpersGame.CanSwap( pEndSqInfo.mSquare.mRune, iDir );
		}
		if( bCanSwap )
		{
			bCanSwap = HelpersGame.CanSwap( pStartSqInfo.mSquare.mRune, iDir );
		}
		
		return bCanSwap;
	}
	
	/// <summary>
	/// Nothing is checked here, so callers are expected to have called CanSwap first. Each rune is
	/// sent toward the other's current position, and the pair is stored for MatchTest.
	/// </summary>
	public static void BeginSwap( SquareInfo pSqInfo1, SquareInfo pSqInfo2 )
	{
		GameEventManagerIc.EnqueueEvent( "RuneSwapBegin", string.Empty );
		
		Rune oRune1 = pSqInfo1.mSquare.mRune;
		Rune oRune2 = pSqInfo2.mSquare.mRune;

		// The targets are read before either rune moves, so each rune heads for the other's
		// starting spot.
		Vector3 vRuneSqPos1 = oRune2.gameObject.transform.localPosition;
		Vector3 vRuneSqPos2 = oRune1.gameObject.transform.localPosition;
		oRune1.mRuneData.mState = Rune.State.Swapping;
		oRune1.MoveSwapping( vRuneSqPos1, _mInstance.SwapTime, 0f, true );
		oRune2.mRuneData.mState = Rune.State.Swapping;
		oRune2.MoveSwapping( vRuneSqPos2, _mInstance.SwapTime, 0f, false );

		_mInstance.mStateTimer = _mInstance.SwapTime;
		_mInstance.mState = State.Swapping;
		_mInstance.mSwappingRuneSquares[ 0 ] = pSqInfo1;
		_mInstance.mSwappingRuneSquares[ 1 ] = pSqInfo2;
		
		HintMatch.HideMatch( 0.1f );
	}
	
	/// <summary>
	/// Disables nest. Two calls with false need two calls with true before auto-matching resumes.
	/// If enables outnumber disables, the counter goes below zero.
	/// </summary>
	public static void ToggleAutoMatch( bool pEnable )
	{
		if( pEnable )
		{
			_mInstance.mCounterDisables--;
		}
		else
		{
			_mInstance.mCounterDisables++;
		}
	}

	/// <summary>
	/// Runs one scan at once: runes disappear immediately, with no events and no square flips. It
	/// ignores mAutoMatch and the disable counter, and returns whether anything matched.
	/// </summary>
	public static bool AutoMatchOnSpawn( )
	{
		return _mInstance.AutoMatch( false, false, true );
	}

	/// <summary>
	/// Sends each rune back to its own square's position. This works because mSquare.mRune was
	/// never changed during the swap.
	/// </summary>
	private void UndoSwap( )
	{
		if( _mInstance.mState != State.MatchTest )
		{
			return;
		}

		GameEventManagerIc.EnqueueEvent( "RuneSwapUndo", string.Empty );
		
		Rune oRune1 = mSwappingRuneSquares[ 0 ].mSquare.mRune;
		Rune oRune2 = mSwappingRuneSquares[ 1 ].mSquare.mRune;

		GameObject oSqObj1 = mSwappingRuneSquares[ 0 ].mSquare.gameObject;
		GameObject oSqObj2 = mSwappingRuneSquares[ 1 ].mSquare.gameObject;
		Vector3 vRuneSqPos1 = oSqObj1.transform.localPosition;
		Vector3 vRuneSqPos2 = oSqObj2.transform.localPosition;
		
		oRune1.mRuneData.mState = Rune.State.UnSwapping;
		oRune1.mRuneData.mTimer = SwapTime;
		oRune1.MoveSwapping( vRuneSqPos1, SwapTime, 0f, false );
		oRune2.mRuneData.mState = Rune.State.UnSwapping;
		oRune2.mRuneData.mTimer = SwapTime;
		oRune2.MoveSwapping( vRuneSqPos2, SwapTime, 0f, true );
	}

	/// <summary>
	/// Asks what runs would form if the rune at pStartSq sat at pDestSq. It scans out from the
	/// destination along its row and then its column, collecting runes that CanMatch the moving
	/// rune's ID. The result lists the squares to clear, and mSqTested is set to the destination.
	/// </summary>
	private RuneMatchResult TryAMatch( SquareInfo pStartSq, SquareInfo pDestSq )
	{
		// Horizontal 1, 2, 3 etc
		List<Square> listMatchesHoriz1 = new List<Square>( );
		List<Square> listMatchesVert1 = new List<Square>( );
		
		// Horizontal left and right of dest
		List<Square> listMatchesHorizRight = new List<Square>( );
		// Horizontal left and right of dest
		List<Square> listMatchesHorizLeft = new List<Square>( );

		RuneMatchResult pResultToReturn = new RuneMatchResult( );
		pResultToReturn.Reset( );

		Rune oRuneToSwap = pStartSq.mSquare.mRune;
		int iRuneIDToMatch = pStartSq.mSquare.mRune.mRuneData.mRuneID;
		Square[,] _oBoard = BoardManager.GetBoardGrid( );
		
		// Standard horizontal match. 
		int iY = pDestSq.mY;
		int iX = pDestSq.mX;
		int iHorizCount = 0;
		int iVertCount = 0;
		bool bDontStop = false;
		bool bIsVert = false;

		int iRuneToMatch_R = iRuneIDToMatch;
		int iRuneToMatch_L = iRuneIDToMatch;

		// The row is scanned only if the moving rune allows horizontal matching. Despite the name,
		// the row count is kept in iVertCount and the column count in iHorizCount.
		if( pStartSq.mSquare.mRune.CanMatch( bIsVert ) )
		{
			iX = pDestSq.mX + 1;
			for( ; iX < 19; ++iX )
			{
				bDontStop = false;
				if( HelpersGame.IsMatchPossible( _oBoard[ iY, iX ] ) )
				{
					Rune oRune = _oBoard[ iY, iX ].mRune;
					// Don't match the rune being swapped
					if( oRune == oRuneToSwap )
					{
						break;
					}
					if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch_R, bIsVert ) )
					{
						listMatchesHorizRight.Add( _oBoard[ iY, iX ] );
						iVertCount++;
						bDontStop = true;
						// ID 1 acts as a wildcard target. Once a run that started as 1 meets
						// another ID, that side keeps matching the new ID.
						if( iRuneToMatch_R == 1 && oRune.mRuneData.mRuneID != 1 )
						{
							iRuneToMatch_R = oRune.mRuneData.mRuneID;
						}
					}
				}
				if( !bDontStop )
				{
					break;
				}
			}
			iX = pDestSq.mX - 1;
			for( ; iX >= 0; --iX )
			{
				bDontStop = false;
				if( HelpersGame.IsMatchPossible( _oBoard[ iY, iX ] ) )
				{
					Rune oRune = _oBoard[ iY, iX ].mRune;
					// Don't match the rune being swapped
					if( oRune == oRuneToSwap )
					{
						break;
					}
					if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch_L, bIsVert ) )
					{
						listMatchesHorizLeft.Add( _oBoard[ iY, iX ] );
						iVertCount++;
						bDontStop = true;
						if( iRuneToMatch_L == 1 && oRune.mRuneData.mRuneID != 1 )
						{
							iRuneToMatch_L = oRune.mRuneData.mRuneID;
						}
					}
				}
				if( !bDontStop )
				{
					break;
				}
			}
		}

		// When both sides ended on the same target, they join if together they hold two or more.
		// Example: one match on the right and one on the left gives iVertCount 2, and with the
		// moved rune that makes a run of three. If the targets differ, a side counts only if it
		// alone holds two or more.
		if( iRuneToMatch_R == iRuneToMatch_L )
		{
			if( iVertCount >= 2 )
			{
				listMatchesHoriz1.AddRange( listMatchesHorizRight );
				listMatchesHoriz1.AddRange( listMatchesHorizLeft );
			}
		}
		else
		{
			iVertCount = 0;
			if( listMatchesHorizRight.Count >= 2 )
			{
				iVertCount += listMatchesHorizRight.Count;
				listMatchesHoriz1.AddRange( listMatchesHorizRight );
			}
			if( listMatchesHorizLeft.Count >= 2 )
			{
				iVertCount += listMatchesHorizLeft.Count;
				listMatchesHoriz1.AddRange( listMatchesHorizLeft );
			}
		}


		
		// Standard vertical match. 
		iX = pDestSq.mX;
		// The two side lists are reused for the column. The wildcard targets are reset so the
		// column scan is not affected by the row scan. The column scan stops below row 14, as the
		// row scan stops below column 19.
		bIsVert = true;
		listMatchesHorizRight.Clear( );
		listMatchesHorizLeft.Clear( );
		iRuneToMatch_R = iRuneIDToMatch;
		iRuneToMatch_L = iRuneIDToMatch;
		if( pStartSq.mSquare.mRune.CanMatch( bIsVert ) )
		{
			iY = pDestSq.mY + 1;
			for( ; iY < 14; ++iY )
			{
				bDontStop = false;
				if( HelpersGame.IsMatchPossible( _oBoard[ iY, iX ] ) )
				{
					Rune oRune = _oBoard[ iY, iX ].mRune;
					// Don't match the rune being swapped
					if( oRune == oRuneToSwap )
					{
						break;
					}
					if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch_R, bIsVert ) )
					{
						listMatchesHorizRight.Add( _oBoard[ iY, iX ] );
						iHorizCount++;
						bDontStop = true;
						if( iRuneToMatch_R == 1 && oRune.mRuneData.mRuneID != 1 )
						{
							iRuneToMatch_R = oRune.mRuneData.mRuneID;
						}
					}
				}
				if( !bDontStop )
				{
					break;
				}
			}
			iY = pDestSq.mY - 1;
			for( ; iY >= 0; --iY )
			{
				bDontStop = false;
				if( HelpersGame.IsMatchPossible( _oBoard[ iY, iX ] ) )
				{
					Rune oRune = _oBoard[ iY, iX ].mRune;
					// Don't match the rune being swapped
					if( oRune == oRuneToSwap )
					{
						break;
					}
					if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch_L, bIsVert ) )
					{
						listMatchesHorizLeft.Add( _oBoard[ iY, iX ] );
						iHorizCount++;
						bDontStop = true;
						if( iRuneToMatch_L == 1 && oRune.mRuneData.mRuneID != 1 )
						{
							iRuneToMatch_L = oRune.mRuneData.mRuneID;
						}
					}
				}
				if( !bDontStop )
				{
					break;
				}
			}
		}
		
		if( iRuneToMatch_R == iRuneToMatch_L )
		{
			if( iHorizCount >= 2 )
			{
				listMatchesVert1.AddRange( listMatchesHorizRight );
				listMatchesVert1.AddRange( listMatchesHorizLeft );
			}
		}
		else
		{
			iHorizCount = 0;
			if( listMatchesHorizRight.Count >= 2 )
			{
				iHorizCount += listMatchesHorizRight.Count;
				listMatchesVert1.AddRange( listMatchesHorizRight );
			}
			if( listMatchesHorizLeft.Count >= 2 )
			{
				iHorizCount += listMatchesHorizLeft.Count;
				listMatchesVert1.AddRange( listMatchesHorizLeft );
			}
		}
		// A line of three, the moved rune included, in either direction is enough for success.
		if( iHorizCount + 1 >= 3 || iVertCount + 1 >= 3 )
		{
			pResultToReturn.mMatchSuccess = true;
		}

		// Clone the matches that were obtained in stage by stage loop in an order we have an easy access to
		List<Square> orderedHorizMatches = new List<Square>( );
		orderedHorizMatches.AddRange( listMatchesHoriz1 );
		
		List<Square> orderedVertMatches = new List<Square>( );
		orderedVertMatches.AddRange( listMatchesVert1 );
		
		// Add the matches between the many
		bool bAnyMatch = false;
		pResultToReturn.mMatchCount = 0;

		// The rune lists get the start square, which still holds the moving rune, so it is cleared
		// too. The ordered lists get the destination square instead. mMatchCount counts the moved
		// rune once.
		if( listMatchesHoriz1.Count >= 2 )
		{
			listMatchesHoriz1.Add( pStartSq.mSquare );
			orderedHorizMatches.Add( pDestSq.mSquare );
			iVertCount++;
			bAnyMatch = true;
			pResultToReturn.mMatchCount = iVertCount;
		}
		// The moved rune is added to the column list only if the row list did not already take it.
		// Example: two in the row and two in the column gives mMatchCount 3 + 2 = 5.
		if( listMatchesVert1.Count >= 2 )
		{
			if( !bAnyMatch )
			{
				listMatchesVert1.Add( pStartSq.mSquare );
				orderedVertMatches.Add( pDestSq.mSquare );
				iHorizCount++;
				bAnyMatch = true;
			}
			pResultToReturn.mMatchCount += iHorizCount;
		}

		pResultToReturn.mMatchesHoriz = listMatchesHoriz1.ToArray( );
		pResultToReturn.mMatchesVert = listMatchesVert1.ToArray( );
		pResultToReturn.mMatchesHorizSquares = orderedHorizMatches.ToArray( );
		pResultToReturn.mMatchesVertSquares = orderedVertMatches.ToArray( );
		pResultToReturn.mSqTested = pDestSq;
		return pResultToReturn;
	}

	/// <summary>
	/// Uses the line of three or more, preferring the row, plus the crossing line when it has at
	/// least two. A value of 1u marks the runes as matched; any other value is passed to SetProps.
	/// </summary>
	private void SetRuneStatus( RuneMatchResult pMatchResult, uint pRuneProps )
	{
		if( pMatchResult.mMatchSuccess )
		{
			List<Square> oSquareList = new List<Square>( );
			if( pMatchResult.mMatchesHoriz.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesHoriz );
				if( pMatchResult.mMatchesVert.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesVert );
				}
			}
			else if( pMatchResult.mMatchesVert.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesVert );
				if( pMatchResult.mMatchesHoriz.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesHoriz );
				}
			}

			foreach( Square sq in oSquareList )
			{
				if( pRuneProps == 1u )
				{
					sq.mRune.SetMatched( );
				}
				else
				{
					sq.mRune.SetProps( pRuneProps );
				}
			}
		}
	}

	/// <summary>
	/// Chooses squares the same way as SetRuneStatus. Each chosen rune disappears at once when
	/// pImmediate is set, and after 0.3 s otherwise.
	/// </summary>
	private void ApplyMatch( RuneMatchResult pMatchResult, bool pImmediate )
	{
		if( pMatchResult.mMatchSuccess )
		{
			List<Square> oSquareList = new List<Square>( );

			if( pMatchResult.mMatchesHoriz.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesHoriz );
				if( pMatchResult.mMatchesVert.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesVert );
				}
			}
			else if( pMatchResult.mMatchesVert.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesVert );
				if( pMatchResult.mMatchesHoriz.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesHoriz );
				}
			}

			foreach( Square sq in oSquareList )
			{
				if( pImmediate )
				{
					sq.mRune.Disappear( 0f );
				}
				else
				{
					sq.mRune.Disappear( 0.3f );
				}
			}
		}
	}

	/// <summary>
	/// Uses the ordered position arrays instead of the rune arrays, with the same rule of three or
	/// more plus a crossing line of two.
	/// </summary>
	private void FlipSquares( RuneMatchResult pMatchResult )
	{
		if( pMatchResult.mMatchSuccess )
		{
			List<Square> oSquareList = new List<Square>( );
			
			if( pMatchResult.mMatchesHorizSquares.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesHorizSquares );
				if( pMatchResult.mMatchesVertSquares.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesVertSquares );
				}
			}
			else if( pMatchResult.mMatchesVertSquares.Length >= 3 )
			{
				oSquareList.AddRange( pMatchResult.mMatchesVertSquares );
				if( pMatchResult.mMatchesHorizSquares.Length >= 2 )
				{
					oSquareList.AddRange( pMatchResult.mMatchesHorizSquares );
				}
			}

			Square [ , ] oSquares = BoardManager.GetBoardGrid( );
			foreach( Square sq in oSquareList )
			{
				// The board square is looked up by the coordinates stored in the rune, not by the
				// square in the list. Only squares with flag 256 set are flipped.
				Square oRuneSq = oSquares[ sq.mRune.mRuneData.mY, sq.mRune.mRuneData.mX ];
				if( oRuneSq.IsFlagSet( 256 ) )
				{
					BoardManager.FlipSquare( oRuneSq );
				}
			}
		}
	}
	
	/// <summary>
	/// Assigns the passed runes to the new respective squares
	/// </summary>
	/// <param name="pOldSquareInfo">P old square info.</param>
	/// <param name="pNewSquareInfo">P new square info.</param>
	private void SwapMatchedRunes( SquareInfo pOldSquareInfo, SquareInfo pNewSquareInfo )
	{
		// SwapEnd is called on both runes before either is placed. Each rune is then put on the
		// other's coordinates, which commits the swap.
		Rune oOldSqRune = pOldSquareInfo.mSquare.mRune;
		oOldSqRune.SwapEnd( );
		Rune oNewSqRune = pNewSquareInfo.mSquare.mRune;
		oNewSqRune.SwapEnd( );

		RuneSpawner.PlaceRuneAt( pNewSquareInfo.mY, pNewSquareInfo.mX, oOldSqRune, false, 0f );
		RuneSpawner.PlaceRuneAt( pOldSquareInfo.mY, pOldSquareInfo.mX, oNewSqRune, false, 0f );
	}

	/// <summary>
	/// Assigns the passed rune to the new respective square
	/// </summary>
	/// <param name="pOldSquareInfo">P old square info.</param>
	/// <param name="pNewSquareInfo">P new square info.</param>
	private void AssignToNewSquare( SquareInfo pOldSquareInfo, SquareInfo pNewSquareInfo )
	{
		Rune oOldSqRune = pOldSquareInfo.mSquare.mRune;
		
		RuneSpawner.PlaceRuneAt( pNewSquareInfo.mY, pNewSquareInfo.mX, oOldSqRune, false, 0f );
	}

	/// <summary>
	/// Scans every cell of the rune grid and indexes the board with the same row and column. It
	/// skips empty cells, runes not in the Normal state and squares that are not occupied. Each run
	/// found is marked with props 32u, cleared, and optionally flipped and announced. Returns true
	/// if at least one run matched.
	/// </summary>
	private bool AutoMatch( bool pTriggerNotifications, bool pFlipSquares, bool pImmediate )
	{
		Square[ , ] oBoard = BoardManager.GetBoardGrid( );
		Rune[ , ] oRunes = RuneSpawner.GetRuneGrid( );
		
		int iRows = oRunes.GetLength( 0 );
		int iCols = oRunes.GetLength( 1 );
		
		bool bMatched = false;

		for( int i = 0; i < iRows; ++i )
		{
			for( int j = 0; j < iCols; ++j )
			{
				Rune oRune = oRunes[ i, j ];
				if( oRune == null ||
				   oRune.mRuneData.mState != Rune.State.Normal )
				{
					continue;
				}
				Square oSq = oBoard[ i, j ];
				if( oSq.mState != SquareState.SQUARE_OCCUPIED )
				{
					continue;
				}

				SquareInfo oSqInfo = new SquareInfo( );
				oSqInfo.mX = j;
				oSqInfo.mY = i;
				oSqInfo.mSquare = oSq;
				RuneMatchResult oResult = TryAutoMatch( oSqInfo );
				if( !oResult.mMatchSuccess )
				{
					continue;
				}

				bMatched = true;
				
				// Set the matches to matched status
				SetRuneStatus( oResult, 32u );

				ApplyMatch( oResult, pImmediate );
				if( pFlipSquares )
				{
					FlipSquares( oResult );
				}

				if( pTriggerNotifications )
				{
					GameEventManagerIc.EnqueueEvent( "MatchMadeAuto", oResult );
				}
			}
		}

		return bMatched;
	}

	/// <summary>
	/// Walks right, then left, from the start square along its row, stopping at the first square
	/// that cannot be matched. The start square itself is not included. Returns an empty list if
	/// the start rune does not allow horizontal matching.
	/// </summary>
	private List<SquareInfo> TryMatchHorizontal( Square[ , ] pBoard, SquareInfo pStartSq, int pRuneIDToMatch )
	{
		List<SquareInfo> listReturn = new List<SquareInfo>( );
		
		if( !pStartSq.mSquare.mRune.CanMatch( false ) )
		{
			return listReturn;
		}

		// Standard horizontal match. 
		bool bDontStop = false;
		bool bIsVert = false;
		int iRuneToMatch = pRuneIDToMatch;
		
		int iY = pStartSq.mY;
		int iX = pStartSq.mX;
		// Right
		iX = pStartSq.mX + 1;
		// Unlike TryAMatch, this does not check whether a rune is the starting rune, because the
		// walk begins next to the start square. The wildcard target is shared by both directions
		// here, not kept separately for each side.
		for( ; iX < 19; ++iX )
		{
			bDontStop = false;
			if( HelpersGame.IsMatchPossible( pBoard[ iY, iX ] ) )
			{
				Rune oRune = pBoard[ iY, iX ].mRune;
				if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch, bIsVert ) )
				{
					listReturn.Add( new SquareInfo( pBoard[ iY, iX ], iY, iX ) );
					bDontStop = true;
					if( iRuneToMatch == 1 && oRune.mRuneData.mRuneID != 1 )
					{
						iRuneToMatch = oRune.mRuneData.mRuneID;
					}
				}
			}
			if( !bDontStop )
			{
				break;
			}
		}
		// Left
		iX = pStartSq.mX - 1;
		for( ; iX >= 0; --iX )
		{
			bDontStop = false;
			if( HelpersGame.IsMatchPossible( pBoard[ iY, iX ] ) )
			{
				Rune oRune = pBoard[ iY, iX ].mRune;
				if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch, bIsVert ) )
				{
					listReturn.Add( new SquareInfo( pBoard[ iY, iX ], iY, iX ) );
					bDontStop = true;
					if( iRuneToMatch == 1 && oRune.mRuneData.mRuneID != 1 )
					{
						iRuneToMatch = oRune.mRuneData.mRuneID;
					}
				}
			}
			if( !bDontStop )
			{
				break;
			}
		}
		
		return listReturn;
	}

	/// <summary>
	/// The column version of TryMatchHorizontal. It walks down the rows, then up, stops below row
	/// 14, and returns an empty list if the start rune does not allow vertical matching.
	/// </summary>
	private List<SquareInfo> TryMatchVertical( Square[ , ] pBoard, SquareInfo pStartSq, int pRuneIDToMatch )
	{
		List<SquareInfo> listReturn = new List<SquareInfo>( );
		
		if( !pStartSq.mSquare.mRune.CanMatch( true ) )
		{
			return listReturn;
		}

		// Standard vertical match. 
		bool bDontStop = false;
		bool bIsVert = true;
		int iRuneToMatch = pRuneIDToMatch;
		
		int iY = pStartSq.mY;
		int iX = pStartSq.mX;
		
		iY = pStartSq.mY + 1;
		for( ; iY < 14; ++iY )
		{
			bDontStop = false;
			if( HelpersGame.IsMatchPossible( pBoard[ iY, iX ] ) )
			{
				Rune oRune = pBoard[ iY, iX ].mRune;
				if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch, bIsVert ) )
				{
					listReturn.Add( new SquareInfo( pBoard[ iY, iX ], iY, iX ) );
					bDontStop = true;
					if( iRuneToMatch == 1 && oRune.mRuneData.mRuneID != 1 )
					{
						iRuneToMatch = oRune.mRuneData.mRuneID;
					}
				}
			}
			if( !bDontStop )
			{
				break;
			}
		}
		iY = pStartSq.mY - 1;
		for( ; iY >= 0; --iY )
		{
			bDontStop = false;
			if( HelpersGame.IsMatchPossible( pBoard[ iY, iX ] ) )
			{
				Rune oRune = pBoard[ iY, iX ].mRune;
				if( oRune.CanSwap( ) && oRune.CanMatch( iRuneToMatch, bIsVert ) )
				{
					listReturn.Add( new SquareInfo( pBoard[ iY, iX ], iY, iX ) );
					bDontStop = true;
					if( iRuneToMatch == 1 && oRune.mRuneData.mRuneID != 1 )
					{
						iRuneToMatch = oRune.mRuneData.mRuneID;
					}
				}
			}
			if( !bDontStop )
			{
				break;
			}
		}
		
		return listReturn;
	}

	/// <summary>
	/// Finds a run through a rune already in place. A horizontal run of two or more neighbours is
	/// kept. Then the start square and each square in that run are tested vertically, and every
	/// vertical run of two or more is gathered into listMatchesHoriz1.
	/// </summary>
	private RuneMatchResult TryAutoMatch( SquareInfo pStartSq )
	{
		// Horizontal 1, 2, 3 etc
		List<SquareInfo> listMatchesHoriz1 = new List<SquareInfo>( );
		List<SquareInfo> listMatchesVert1 = new List<SquareInfo>( );
		
		// Horizontal left and right of dest
		List<SquareInfo> listMatchesHorizRight = new List<SquareInfo>( );

		RuneMatchResult pResultToReturn = new RuneMatchResult( );
		pResultToReturn.Reset( );
		
		Square[ , ] _oBoard = BoardManager.GetBoardGrid( );
		
		int iRuneIDToMatch = pStartSq.mSquare.mRune.mRuneData.mRuneID;
		
		List <SquareInfo> listSqInfoToTest = new List<SquareInfo>( );
		listSqInfoToTest.Add( pStartSq );
		
		// Example: the start is at column 3 with ID 2, and columns 4 and 5 also hold ID 2. The
		// list then has 2 entries, so all three squares are tested for vertical runs.
		listMatchesHorizRight = TryMatchHorizontal( _oBoard, pStartSq, iRuneIDToMatch );
		if( listMatchesHorizRight.Count >= 2 )
		{
			listSqInfoToTest.AddRange( listMatchesHorizRight );
		}

		// Now for the squares, continue vertical
		foreach( SquareInfo sqInfo in listSqInfoToTest )
		{
			// The start square is always tested vertically, even when no horizontal run was found.
			listMatchesVert1 = TryMatchVertical( _oBoard, sqInfo, iRuneIDToMatch );
			if( listMatchesVert1.Count >= 2 )
			{
				listMatchesHoriz1.AddRange( listMatchesVert1 );
			}
		}

		// Check if we have any matches
		if( listMatchesHoriz1.Count + 1 >= 3 || listMatchesHorizRight.Count + 1 >= 3 )
		{
			pResultToReturn.mMatchSuccess = true;
		}
		
		// Add the matches between the many
		bool bAnyMatch = false;
		pResultToReturn.mMatchCount = 0;
		
		// The start square goes into the horizontal list when that list has a run, and into the
		// vertical collection only otherwise. Both counts add to mMatchCount. In the example
		// above, that gives 3.
		if( listMatchesHorizRight.Count >= 2 )
		{
			listMatchesHorizRight.Add( pStartSq );
			bAnyMatch = true;
			pResultToReturn.mMatchCount += listMatchesHorizRight.Count;
		}
		if( listMatchesHoriz1.Count >= 2 )
		{
			if( !bAnyMatch )
			{
				listMatchesHoriz1.Add( pStartSq );
				bAnyMatch = true;
			}
			pResultToReturn.mMatchCount += listMatchesHoriz1.Count;
		}
		
		// mMatchesHoriz comes from the horizontal run, and mMatchesVert from the combined vertical
		// runs.
		pResultToReturn.mMatchesHoriz = new Square[ listMatchesHorizRight.Count ];
		for( int i = 0; i < listMatchesHorizRight.Count; ++i )
		{
			pResultToReturn.mMatchesHoriz[ i ] = listMatchesHorizRight[ i ].mSquare;
		}
		if( listMatchesHoriz1.Count == 0 )
		{
			// This is done because we will be calling BoardManager.FlipSquare on this, and
			// that'll be erroring out without a square.
			pResultToReturn.mMatchesVert = new Square[ 1 ];
		}
		else
		{
			pResultToReturn.mMatchesVert = new Square[ listMatchesHoriz1.Count ];
			for( int i = 0; i < listMatchesHoriz1.Count; ++i )
			{
				pResultToReturn.mMatchesVert[ i ] = listMatchesHoriz1[ i ].mSquare;
			}
		}

		// The position arrays are shallow copies of the rune arrays, so here both name the same
		// squares. mSqTested is the start square.
		pResultToReturn.mMatchesHorizSquares = ( Square [ ] ) pResultToReturn.mMatchesHoriz.Clone( );
		pResultToReturn.mMatchesVertSquares = ( Square [ ] ) pResultToReturn.mMatchesVert.Clone( );
		pResultToReturn.mSqTested = pStartSq;
		return pResultToReturn;
	}

	/// <summary>
	/// Returns the first pair of neighbouring squares that TryAMatch says would score, scanning
	/// rows then columns. Returns null if there is none. Only the move of the outer square's rune
	/// into each neighbour is tested.
	/// </summary>
	private SquareInfo [ ] _FindMatchForPlayer( )
	{
		Square[ , ] _oBoard = BoardManager.GetBoardGrid( );
		
		int _iRows = _oBoard.GetLength( 0 );
		int _iColumns = _oBoard.GetLength( 1 );

		List <SquareInfo> listSqs = new List<SquareInfo>( );

		for( int i = 0; i < _iRows; ++i )
		{
			for( int j = 0; j < _iColumns; ++j )
			{
				Square oSq = _oBoard[ i, j ];
				if( !HelpersGame.IsMatchPossible( oSq ) || !HelpersGame.CanSwap( oSq ) )
				{
					continue;
				}

				// Test matches between this one and its neighbouring squares, if possible
				SquareInfo oSqInfo = new SquareInfo( oSq, i, j );
				// The list is reused for each square. Neighbours only need IsMatchPossible;
				// swappability is checked only for the outer square.
				listSqs.Clear( );

				// Try swapping with the previous row
				if( i > 0 && HelpersGame.IsMatchPossible( _oBoard[ i - 1, j ] ) )
				{
					listSqs.Add( new SquareInfo( _oBoard[ i - 1, j ], i - 1, j ) );
				}

				// Try swapping with the next row
				if( i < _iRows - 1 && HelpersGame.IsMatchPossible( _oBoard[ i + 1, j ] ) )
				{
					listSqs.Add( new SquareInfo( _oBoard[ i + 1, j ], i + 1, j ) );
				}

				// Try swapping with left
				if( j > 0 && HelpersGame.IsMatchPossible( _oBoard[ i, j - 1 ] ) )
				{
					listSqs.Add( new SquareInfo( _oBoard[ i, j - 1 ], i, j - 1 ) );
				}

				// Try swapping with right
				if( j < _iColumns - 1 && HelpersGame.IsMatchPossible( _oBoard[ i, j + 1 ] ) )
				{
					listSqs.Add( new SquareInfo( _oBoard[ i, j + 1 ], i, j + 1 ) );
				}
				
				// No square to swap with
				if( listSqs.Count == 0 )
				{
					continue;
				}

				// Both runes are marked Swapping only for the test. Each is given back its saved
				// state afterwards, on both the early return and the normal path.
				Rune.State eRuneStateForTest = oSqInfo.mSquare.mRune.mRuneData.mState;
				oSqInfo.mSquare.mRune.mRuneData.mState = Rune.State.Swapping;

				for( int k = 0; k < listSqs.Count; ++k )
				{
					Rune.State eRuneState = listSqs[ k ].mSquare.mRune.mRuneData.mState;
					listSqs[ k ].mSquare.mRune.mRuneData.mState = Rune.State.Swapping;

					// The neighbour's state is restored right after the test, before the result is
					// looked at, so only the outer rune still needs restoring when a match is
					// returned.
					RuneMatchResult pSwapResult = TryAMatch( oSqInfo, listSqs[ k ] );
					listSqs[ k ].mSquare.mRune.mRuneData.mState = eRuneState;

					// Check if we got a match
					if( pSwapResult.mMatchSuccess )
					{
						oSqInfo.mSquare.mRune.mRuneData.mState = eRuneStateForTest;
						return new SquareInfo[ 2 ] { oSqInfo, listSqs[ k ] };
					}
				}

				oSqInfo.mSquare.mRune.mRuneData.mState = eRuneStateForTest;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Static entry point to reset the single instance before a new game.
	/// </summary>
	public static void InitialSetup( )
	{
		_mInstance._InitialSetup( );
	}
	
	/// <summary>
	/// Static wrapper that returns a scoring pair, or null when no swap on the board would match.
	/// </summary>
	public static SquareInfo [ ] FindMatchForPlayer( )
	{
		return _mInstance._FindMatchForPlayer( );
	}

	/// <summary>
	/// Seconds spent in Normal since the last kept swap or the last reset.
	/// </summary>
	public static float GetTimeSinceLastSwapMatch( )
	{
		return _mInstance.mTimerManualMatch;
	}

	/// <summary>
	/// Resets the idle timer that GetTimeSinceLastSwapMatch reports.
	/// </summary>
	public static void ResetTimeSinceLastSwapMatch( )
	{
		_mInstance.mTimerManualMatch = 0f;
	}
}
