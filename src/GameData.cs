using UnityEngine;

public enum GameWinningCondition
{
    CLEAR_ALL_TILES = 0,
    MATCH_RUNES = 1,
    REACH_SCORE = 2,
    MAKE_RUNE_FALL = 3,
    NONE = 4,
    CLEAR = CLEAR_ALL_TILES,
    POINTS = REACH_SCORE,
    TIME_POINTS = 5,
    TIME_CLEAR = 6
}

/// <summary>
/// MOVES, TIMED and NONE follow the options/difficulty toggle order and the editor dropdown
/// (0 moves, 1 time, 2 endless). MOVE_LIMIT, LIMITED_MOVES and STANDARD (a move limit taken
/// from mLoseVals[0]) are other names of MOVES; TIME_LIMIT is TIMED.
/// </summary>
public enum GameLoseCondition
{
    MOVES = 0,
    TIMED = 1,
    NONE = 2,
    HEARTS = 3,
    MOVE_LIMIT = MOVES,
    LIMITED_MOVES = MOVES,
    STANDARD = MOVES,
    TIME_LIMIT = TIMED
}

public class GameDataIc
{
    public int mCurrentDifficulty;

    /// <summary>
    /// Defaults to no lose condition; the winning condition defaults to CLEAR, the first enum
    /// value.
    /// </summary>
    public GameLoseCondition mLoseCond = GameLoseCondition.NONE;
    public GameWinningCondition mWinCond;
    public GameTypes mGameType;

    public PlayStatsIc mPlayStats = new PlayStatsIc();

    public int mCurrentLevel;

    public string mLevelPath = string.Empty;
}
