/*
 * Holds the game's shared integer constants: board dimensions, match and score values, resource
 * and direction indices, rune ids, and bit flags for rune modifiers and square properties. It also
 * defines two small structs that carry a square position and a match result. The id ranges and
 * flag bits are the values that other code stores and compares, so renumbering any of them changes
 * their meaning everywhere.
 */
using UnityEngine;


public class GenDefs
{
    /// <summary>
    /// Padding added to the inner board size; with it the full board is 10 + 4 = 14 rows by 15 + 4
    /// = 19 columns.
    /// </summary>
    public const int aExtraX = 4;
    public const int aExtraY = 4;
    public const int LEVEL_HEIGHT_INNER = 10;
    public const int LEVEL_WIDTH_INNER = 15;
    public const int LEVEL_HEIGHT      = LEVEL_HEIGHT_INNER + aExtraY;
    public const int LEVEL_WIDTH       = LEVEL_WIDTH_INNER + aExtraX;

    public const int MATCH_NUM          = 3;
    public const int SWAP_NUM           = 3;
    public const int MATCH_SCORE        = 100;
    public const int SQUARE_FLIP_SCORE  = 10000;
    public const int EXTRA_MOVE_SCORE   = 100000;
    public const int EXTRA_TIME_SCORE   = 100000;
    public const int TRIAL_TIME_MINUTES = 40;
    public const int EXTRA_STAR_ACTIONS = 5;

    public const int RES_GOLD = 0;
    public const int RES_IRON = 1;
    public const int RES_WOOD = 2;
    public const int RES_STONE = 3;
    public const int RES_STAR_ESSENCE = 4;
    /// <summary>
    /// RES_SIZE is 4 + 8 = 12, so resource arrays have room beyond the five named indices.
    /// </summary>
    public const int RES_SIZE = RES_STAR_ESSENCE + 8;

    public const int TUTORIAL_FLAG_SIZE = 20;

    /// <summary>
    /// Directions are numbered clockwise from up, so (dir + 2) % 4 gives the opposite direction.
    /// </summary>
    public const int DIR_UP     = 0;
    public const int DIR_RIGHT  = 1;
    public const int DIR_DOWN   = 2;
    public const int DIR_LEFT   = 3;

    public const float TIME_RUNE_DISAPPEAR = 0.3f;
}

public class RuneIds
{
    /// <summary>
    /// Ids 1 to LAST_SPECIALRUNE are special runes and ids above it are normal runes, so a single
    /// comparison tells the two apart.
    /// </summary>
    public const int RUNE_NONE               = 0;

    //special runes
    public const int RUNE_ANY                = 1;
    public const int RUNE_DESTRY_ALL_OFTYPE  = 2;
    public const int RUNE_BOMB               = 3;
    public const int RUNE_BOMB_BIG           = 4;
    public const int RUNE_BULWARK            = 5;
    public const int RUNE_HOLY_WATER         = 6;
    public const int RUNE_LIFE               = 7;
    public const int RUNE_DEATH              = 8;
    public const int RUNE_EXPLODER           = 9;
    public const int RUNE_2X                 = 10;
    public const int LAST_SPECIALRUNE        = 10;

    //Normal Runes
    public const int RUNE_001                = 11;
    public const int RUNE_002                = 12;
    public const int RUNE_003                = 13;
    public const int RUNE_004                = 14;
    public const int RUNE_005                = 15;
    public const int RUNE_006                = 16;
    public const int RUNE_007                = 17;
    public const int RUNE_008                = 18;
    public const int RUNE_009                = 19;
    public const int RUNE_010                = 20;
    public const int RUNE_011                = 21;
    public const int RUNE_012                = 22;
    public const int RUNE_013                = 23;
    public const int RUNE_014                = 24;
    public const int RUNE_015                = 25;
    public const int RUNE_016                = 26;
    public const int RUNE_017                = 27;
    public const int RUNE_018                = 28;
    public const int RUNE_019                = 29;
    public const int RUNE_020                = 30;
    public const int RUNE_021                = 31;
    public const int RUNE_022                = 32;
    public const int RUNE_023                = 33;
    public const int RUNE_024                = 34;
    public const int RUNE_025                = 35;
    public const int RUNE_026                = 36;
    public const int RUNE_027                = 37;
    public const int RUNE_028                = 38;
    public const int RUNE_029                = 39;
    public const int RUNE_030                = 40;
    public const int RUNE_031                = 41;
    public const int RUNE_032                = 42;
    public const int RUNE_033                = 43;
    public const int RUNE_034                = 44;
    public const int RUNE_035                = 45;
    public const int RUNE_036                = 46;


    /// <summary>
    /// One past the highest id (46), usable as the length of arrays indexed by rune id.
    /// </summary>
    public const int RUNE_NUM                = 47; 
}

//For all the runes that can contain properties along with them.
public class RuneModifiers
{
    /// <summary>
    /// Single-bit flags combined with OR into a uint; test one with (mods &amp; flag) != 0.
    /// </summary>
    public const uint RUNEMODIF_VERT_MATCHER            = 1 << 0;
    public const uint RUNEMODIF_HORIZ_MATCHER           = 1 << 1;
    public const uint RUNEMODIF_CLEAR_COLUMN            = 1 << 2;
    public const uint RUNEMODIF_CLEAR_ROW               = 1 << 3;
    public const uint RUNEMODIF_BOMB                    = 1 << 4;
}

public class SquareProperties
{
    /// <summary>
    /// SQUARE_NORMAL is zero, meaning no flag is set; bit 3 (value 8) has no name.
    /// </summary>
    public const int SQUARE_NORMAL                      = 0;

    public const int SQUARE_BOTTOM                      = (1 << 0);
    public const int SQUARE_DROP                        = (1 << 1);
    public const int SQUARE_DROP_HOLY                   = (1 << 2);

    public const int SQUARE_VISIBLE                     = (1 << 4);
    public const int SQUARE_CAN_HAVE_RUNES              = (1 << 5);
    public const int SQUARE_IS_FILLEABLE                = (1 << 6);
    public const int SQUARE_IS_BLOCKER                  = (1 << 7);
    public const int SQUARE_FLIP_ON_OVERMATCH           = (1 << 8);
}

/// <summary>
/// Board coordinates together with the square found there.
/// </summary>
public struct SquareInfo
{
    public int    mX;
    public int    mY;
    public Square mSquare;

    /// <summary>
    /// Takes y before x, unlike the field order; swapping the two arguments transposes the
    /// position.
    /// </summary>
    public SquareInfo(Square pSquare, int pY, int pX)
    {
        mX = pX;
        mY = pY;
        mSquare = pSquare;
    }

    public void Reset()
    {
        // -1 coordinates mark an empty entry; a default-constructed SquareInfo has coordinates 0
        // instead.
        mX = -1;
        mY = -1;
        mSquare = null;
    }

    public override string ToString()
    {
        // Prints x first, then y.
        return string.Format("SquareInfo: ({0}, {1}), {2}", mX, mY, this.mSquare);
    }
}

public struct RuneMatchResult
{
    public bool   mMatchSuccess;
    public int    mMatchCount;
    public Square[] mMatchesVert;
    public Square[] mMatchesHoriz;
    public Square[] mMatchesVertSquares;
    public Square[] mMatchesHorizSquares;
    public SquareInfo mSqTested; //Which square was tested for match?

    /// <summary>
    /// Clears the vertical and horizontal match arrays, the count and the success flag, while
    /// mMatchesVertSquares and mMatchesHorizSquares keep their previous arrays; mSqTested becomes a
    /// default SquareInfo at (0, 0) with no square, not the -1 values of SquareInfo.Reset.
    /// </summary>
    public void Reset()
    {
        mMatchesVert  = null;
        mMatchesHoriz = null;
        mSqTested     = new SquareInfo();
        mMatchSuccess = false;
        mMatchCount   = 0;
    }
}
