/// <summary>
/// The star-essence fill of the tower door that a level's win adds to. The levels climb the tower
/// in floors of LEVELS_PER_FLOOR (the main level groups of the level map); each win of a floor
/// fills its door by one share, and the floor's last level fills it and opens it.
/// </summary>
public class TowerScrollData
{
    public const int LEVELS_PER_FLOOR = 10;

    public class TowerScrollDataBase
    {
        public float mFillStart;
        public float mFillEnd;
    }

    #region Globally accessable functions
    public static TowerScrollDataBase GetTowerScrollData(int pLevelIx)
    {
        int lLevelInFloor = pLevelIx % LEVELS_PER_FLOOR;
        if (lLevelInFloor < 0)
        {
            lLevelInFloor = 0;
        }

        TowerScrollDataBase lData = new TowerScrollDataBase();
        lData.mFillStart = (float)lLevelInFloor / LEVELS_PER_FLOOR;
        lData.mFillEnd = (float)(lLevelInFloor + 1) / LEVELS_PER_FLOOR;
        return lData;
    }
    #endregion
}
