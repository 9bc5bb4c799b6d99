/// <summary>
/// Bits of Square.mFlags that BoardManager.UpdateSquareFlags rebuilds from the square type each
/// frame. They are the bits SquareProperties documents: the level bits (B, D, H = 1, 2, 4) are
/// the ones the rebuild keeps, and Square.CanBeFilled (32), Square.CanBeFilledFromTop (64) and
/// the over-match flip (256) test the rest by number.
/// </summary>
public enum ESquarePropertyType
{
    PropertyFrozen          = SquareProperties.SQUARE_BOTTOM,         // kept: level bit B
    PropertyStickyDouble    = SquareProperties.SQUARE_DROP,           // kept: level bit D
    PropertyTreasureChest   = SquareProperties.SQUARE_DROP_HOLY,      // kept: level bit H
    PropertyIndictator      = SquareProperties.SQUARE_DROP_HOLY,      // holy water drops here (level bit H)

    PropertyClickable       = SquareProperties.SQUARE_VISIBLE,
    PropertyDoesntHaveRune  = SquareProperties.SQUARE_CAN_HAVE_RUNES, // no rune now: can be filled
    PropertyCounted         = SquareProperties.SQUARE_IS_FILLEABLE,   // filled from the top
    PropertyIsWall          = SquareProperties.SQUARE_IS_BLOCKER,
    PropertyAffectedByRune  = SquareProperties.SQUARE_FLIP_ON_OVERMATCH, // flipped by matches on it
    PropertyIsCompulsory    = (1 << 9),
    PropertyIsDraggable     = (1 << 10)
}
