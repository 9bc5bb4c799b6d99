using UnityEngine;

public enum GameWinningCondition
{
    CLEAR,
    POINTS,
    TIME_LIMIT,
    TIME_POINTS,
    TIME_CLEAR
}

public enum GameLoseCondition
{
    NONE,
    TIME_LIMIT,
    HEARTS
}

public class PlayStatsIc
{
    public int mStars;
    public int mPoints;
    public float mTimeElapsed;
    public int mTapCount;
    public int mThingsCleared;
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
