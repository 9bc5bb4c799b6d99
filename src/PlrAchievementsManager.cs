/*
 * Tracks the game's trophies, checks the player's saved stats against a fixed threshold for each
 * trophy, and shows a pop-up panel when one is earned. A single instance is kept across scene
 * loads, and the static wrappers forward to it. An "UpdateAchievement" game event starts a scan of
 * every trophy in enum order. Each trophy not yet earned whose condition holds is flagged in the
 * save data, recorded against the current level, and announced with a panel. A countdown in Update
 * decides how long a shown panel counts as current, so that a newer award can fade it out.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PlrAchievementsManager : MonoBehaviour
{
	/// <summary>
	/// Both static wrappers use the instance set in Awake, so they can only be called after some
	/// manager has woken.
	/// </summary>
	public static List<PlrAchievementsManager.PlayerAchievementsData> GetPlrAchievements() { return _mInstance._GetPlayerAchievements(); }
	public static void UpdateAchievement( AchievementIDs pAchID, float aAchvData ) { _mInstance._UpdateAchievement( pAchID, aAchvData ); }

	/// <summary>
	/// Values run from 0 to 13, and AchievementCount is 14. They are used as indices into the save
	/// data's trophy flags and into every per-achievement array below.
	/// </summary>
	public enum AchievementIDs
	{
		TheJourneyBegins = 0,					// Play your fist Level	
		BlastFinger,							// Explode 10 Bombs, Cabs, Clocks
		LearningTheRopes,						// Make First Matches

		SevenInOne,								// Get a 7 Cube SuperNova  
		WellBegun,								// Complete 5 Levels
		Scoricidal,								// Score 2 Million Points

		TenMarksTheSpot,						// Complete 10 Levels
		HalfWayMark,							// Complete Half the Levels
		MasterBlaster,							// Explode 500 Bombs, Cabs, Clocks

		TheSecondComing,						//	Complete Game 2 Times
		HiddenMaster,							//	Complete 1 HOG Without The Hint

		MrMatcher,								//	Make 500 Rune Matches
		MasterMatcher,							//	Make 5,000 Rune Matches
		GrandmasterMatcher,						//	Make 25,000 Matches

		AchievementCount,
	};

	/// <summary>
	/// The ID, name and description arrays and mAchieveImg are parallel arrays indexed by
	/// AchievementIDs value. The names are localization terms passed to
	/// LocalizationManager.GetTranslation.
	/// </summary>
	public string[] mAchievementIDs;
	
	public string[] mAchievementNames;

	public string[] mAchievementDescs;

	public GameObject	PrefabInGameAchievementDisplay = null;
	public Sprite[]	mAchieveImg; 

	public class PlayerAchievementsData
	{
		public string mDescriptionText;
		public int mAchievementID;
		public string mAchievementIDStr;
		public string mAchievementName;

		public PlayerAchievementsData()
		{
			mDescriptionText = string.Empty;
			mAchievementID = (int)AchievementIDs.TheJourneyBegins;
		}
	}

	private static PlrAchievementsManager _mInstance = null;

	private int mTotalAchievementCount;
	private Canvas mCanvas = null;
	private GameObject	mPanelAchvDisplay = null;
	private float mAchvDisplayTimer = 0f;

	private List<PlayerAchievementsData> mPlrAchievements = new List<PlayerAchievementsData>();

	void Awake()
	{
		// A later copy, for example one coming from a reloaded scene, destroys its own GameObject
		// and returns, so only the first manager ever receives calls.
		if ( _mInstance != null )
		{
			GameObject.Destroy( this.gameObject );

			return;
		}

		_mInstance = this;
		DontDestroyOnLoad( this );
	}
	
	void Start()
	{
		mTotalAchievementCount = (int)AchievementIDs.AchievementCount;
		AddEventHandlers();
		InitAchievements();
	}
	
	void OnDestroy()
	{
		RemoveEventHandlers();
	}

	void Update()
	{
		// The timer is set to 6.5 s when a panel spawns. Once it runs out, only the reference is
		// dropped, so the next spawn won't try to fade a panel that has already finished its own
		// timed fade.
		if ( mAchvDisplayTimer > 0f )
		{
			mAchvDisplayTimer -= Time.deltaTime;

			if ( mAchvDisplayTimer <= 0f )
			{
				mPanelAchvDisplay = null;
			}
		}
	}

	private void AddEventHandlers()
	{
		GameEventManagerIc.AddHandler( "UpdateAchievement", new GameEventHandler( AchvEventHandler ) );
	}

	private void RemoveEventHandlers()
	{
		GameEventManagerIc.RemoveHandler( "UpdateAchievement", new GameEventHandler( AchvEventHandler ) );
	}
	
	private void AchvEventHandler( GameEventIc pEvent )
	{
		_UpdateAchievement();
	}

	private void InitAchievements()
	{
		// The loop is bounded by both the enum count and the inspector array length. The name and
		// description arrays must be at least as long as mAchievementIDs, or the indexing throws.
		for ( int i = 0; i < mTotalAchievementCount && i < mAchievementIDs.Length; ++i )
		{
			PlayerAchievementsData lNewAchvData = new PlayerAchievementsData();

			lNewAchvData.mDescriptionText = LocalizationManager.GetTranslation( mAchievementDescs[i] );;
			lNewAchvData.mAchievementID	= i;
			lNewAchvData.mAchievementIDStr = mAchievementIDs[i];
			lNewAchvData.mAchievementName = LocalizationManager.GetTranslation( mAchievementNames[i] );;

			mPlrAchievements.Add( lNewAchvData );
		}
	}

	private List<PlayerAchievementsData> _GetPlayerAchievements() { return mPlrAchievements; }

	/// <summary>
	/// Flags the trophy without checking whether it was already set. mTrophies must already hold an
	/// entry at this index: the scan pads it, but a direct call through the static wrapper does
	/// not.
	/// </summary>
	private void _UpdateAchievement( AchievementIDs pAchID, float aAchvData )
	{
		int iBit = (int)pAchID;
		PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();
		int lCurrLevel = GameManagerIc.GetCurrentLevel();

		lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] = true;

		// Pads the per-level list up to the current level. For example, with Count 3 and level 5,
		// it adds entries at indices 3, 4 and 5.
		while( lPlayStats.mPlrSaveData.mPlayerStats.mLevelStats.Count <= lCurrLevel )
		{
			lPlayStats.mPlrSaveData.mPlayerStats.mLevelStats.Add( new PlayerStatsPerLevel( 0 ) );
		}

		PlayerStatsPerLevel lLevelStats = lPlayStats.mPlrSaveData.mPlayerStats.mLevelStats[lCurrLevel];

		// Each level stores only one achievement, so a second award in the same level overwrites
		// the first.
		lLevelStats.mAchievementID = iBit;
		lLevelStats.mAchievementStr = LocalizationManager.GetTranslation( mAchievementNames[iBit] );
		// The edited entry is assigned back to the list, so the change is kept even if
		// PlayerStatsPerLevel is a value type and the read above returned a copy.
		lPlayStats.mPlrSaveData.mPlayerStats.mLevelStats[lCurrLevel] = lLevelStats;

		SpawnAchievementPanel( pAchID );
	}

	private void _UpdateAchievement()
	{
		// When PlayerPrefs holds the "EditorPlayFile" key, the whole scan is skipped and no trophy
		// can be earned.
		if ( PlayerPrefs.HasKey( "EditorPlayFile" ) )
			return;

		int lTotalTrophies = (int)AchievementIDs.AchievementCount;
		PlayStatsIc lPlayStats = GameManagerIc.GetPlayStats();

		// Older saves may hold fewer flags, so the list is padded with false up to 14 entries
		// before any index is read.
		while( lPlayStats.mPlrSaveData.mPlayerStats.mTrophies.Count < lTotalTrophies )
		{
			lPlayStats.mPlrSaveData.mPlayerStats.mTrophies.Add( false );
		}

		// Several trophies can be awarded in one pass. Each award spawns a panel that replaces the
		// one before it, so only the last panel awarded stays on screen.
		for ( int i = 0; i < lTotalTrophies; ++i )
		{
			int iBit = i;
			AchievementIDs lAchID = (AchievementIDs)i;

			switch ( lAchID )
			{
				case AchievementIDs.TheJourneyBegins:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mLevelWon )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.BlastFinger:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountBombBlasted >= 10 )
						_UpdateAchievement(lAchID, 0f );
				}
				break;

				case AchievementIDs.LearningTheRopes:
				{
					// The threshold counts auto matches and swipe matches together. For example, 6
					// auto matches plus 4 swipe matches reaches 10.
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && ( lPlayStats.mPlrSaveData.mPlayerStats.mCountAutoMatches + lPlayStats.mPlrSaveData.mPlayerStats.mCountSwipeMatches >= 10 ) )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.SevenInOne:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountMaxRunesInaSingleMatch >= 7 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.WellBegun:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted >= 5 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.Scoricidal:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mScore >= 2000000 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.TenMarksTheSpot:
				{
					// mCountLevelsCompleted holds the index of the highest level won, so 9 means ten levels.
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted >= 9 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.HalfWayMark:
				{
					// Integer division rounds down. With 25 levels in the set, 12 completed levels
					// are enough.
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountLevelsCompleted >= LevelDataMananger.GetLevelSetNumLevels( GameManagerIc.GetLevelFilePath() ) / 2 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.MasterBlaster:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountBombBlasted >= 500 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.TheSecondComing:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountGameCompleted >= 2 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.HiddenMaster:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && lPlayStats.mPlrSaveData.mPlayerStats.mCountHOGCompletedWithoutHint >= 1 )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.MrMatcher:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && ( lPlayStats.mPlrSaveData.mPlayerStats.mCountAutoMatches + lPlayStats.mPlrSaveData.mPlayerStats.mCountSwipeMatches >= 500 ) )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.MasterMatcher:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && ( lPlayStats.mPlrSaveData.mPlayerStats.mCountAutoMatches + lPlayStats.mPlrSaveData.mPlayerStats.mCountSwipeMatches >= 5000 ) )
						_UpdateAchievement( lAchID, 0f );
				}
				break;

				case AchievementIDs.GrandmasterMatcher:
				{
					if ( !lPlayStats.mPlrSaveData.mPlayerStats.mTrophies[iBit] && ( lPlayStats.mPlrSaveData.mPlayerStats.mCountAutoMatches + lPlayStats.mPlrSaveData.mPlayerStats.mCountSwipeMatches >= 25000 ) )
						_UpdateAchievement( lAchID, 0f );
				}
				break;
			}
		}
	}

	private void FindCanvas()
	{
		// The canvas is looked up again on every spawn because scenes can change under this
		// persistent object. Any active Canvas found is used.
		mCanvas = Canvas.FindObjectOfType<Canvas>();
	}

	private void SpawnAchievementPanel( AchievementIDs pAchievementID )
	{
		if ( mPanelAchvDisplay != null )
		{
			// A panel still on screen is told to fade out quickly. Any exception from doing so is
			// swallowed so that the new panel still spawns.
			try
			{
				PanelInGameAchievement lPanelCurrIGA = mPanelAchvDisplay.GetComponent<PanelInGameAchievement>();
				lPanelCurrIGA.Fade( false, 0.1f, 0f, 0f );
			}
			catch ( System.Exception )
			{

			}
		}

		int lAchID = (int)pAchievementID;

		FindCanvas();

		AudioManager.PlaySfx( "sfx_achievement_appears", -1, 0.1f );
		// The panel is placed under the canvas at instantiation and parented again with world
		// position kept.
		mPanelAchvDisplay = Instantiate( PrefabInGameAchievementDisplay, new Vector3( 0, 0, 0 ), Quaternion.identity, mCanvas.gameObject.transform ) as GameObject;
		mPanelAchvDisplay.transform.SetParent( mCanvas.gameObject.transform, true );

		PanelInGameAchievement lPanelIGA = mPanelAchvDisplay.GetComponent<PanelInGameAchievement>();

		lPanelIGA.Setup( mAchieveImg[ lAchID ], LocalizationManager.GetTranslation( mAchievementNames[ lAchID ] ), true );

		// The same 6.5 s value drives the panel's fade call and the countdown in Update.
		mAchvDisplayTimer = 6.5f;
		lPanelIGA.Fade( true, 0.5f, 0f, mAchvDisplayTimer );
	}
}
