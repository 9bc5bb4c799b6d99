/// <summary>
/// The level being played by PlayHandler: its index and the mode and winning condition read from
/// its level data.
/// </summary>
public class PlayDataIc
{
    public int mLevelIx;
    public GameTypes mPlayMode;
    public GameWinningCondition mWinCond;
}
