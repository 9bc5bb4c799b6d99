using System;

/// <summary>
/// One block of a slider level as stored in the "SliderGameData" JSON. The indices pick the slot in
/// SliderBoardManager's position tables: mXIx the column, mYIx the row.
/// </summary>
[Serializable]
public class SliderObjs
{
    public bool mHoriz;     // moves left and right
    public int  mSize;      // 2 or 3 slots long
    public bool mMain;      // the block that must reach the exit (a horizontal 2-block)
    public int  mXIx;
    public int  mYIx;
}
