/// <summary>
/// Holder of RUNE_STATES, the rune values the visual effects test: modifier bits of
/// Rune.RuneData.mFlags and rune ids (RuneIds numbers) of Rune.RuneData.mRuneID.
/// </summary>
public class RuneStates
{
    public enum RUNE_STATES
    {
        // rune ids
        BOMB                = RuneIds.RUNE_BOMB,
        LAVA_BOMB           = RuneIds.RUNE_BOMB_BIG,
        LAVA                = RuneIds.RUNE_EXPLODER,

        // normal runes that can lock a square (ids 11 to 22)
        LOCK0_NORMAL        = RuneIds.RUNE_001,
        LOCK11_NORMAL       = RuneIds.RUNE_012,

        // mFlags bits
        RUNE_COLUMNDESTROY  = (int)RuneModifiers.RUNEMODIF_CLEAR_COLUMN,
        RUNE_ROWDESTROY     = (int)RuneModifiers.RUNEMODIF_CLEAR_ROW,
        RUNE_EXPLODES       = (int)RuneModifiers.RUNEMODIF_BOMB,
        RUNE_GAMEOVER       = (1 << 7),    // no level gives these two bits
        RUNE_INCHARGE       = (1 << 8)
    }
}
