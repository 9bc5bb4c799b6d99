/*
 * Stateless rule tables for the board: each static method maps a square type, rune or rune ID to a
 * yes/no answer about holding runes, flipping, swapping, matching, effect destruction, falling
 * through and spawning. InputHandlerIc calls SquareCanHaveRunes and CanSwap(Square) before it
 * selects a rune. Any SquareType left out of a switch falls to its default and counts as false, so
 * a new type has to be added to every switch where it should count. ApplyFlipEffect is the one
 * method with side effects; it forwards to BoardManager and the event queue. GetMatchedRuneID
 * reduces a match result to a single rune ID.
 */
using UnityEngine;

public class HelpersGame
{
    /// ---------------------------------------------------------------------
    public static bool SquareTypeCanHaveRunes(SquareType pType)
    {
        // Rune-holding types are cleared, both covered levels, both sticky levels, invisible and
        // dripping; obstructed, star-essence, lock, achilles-heel and special types all fall to
        // default and hold none.
        switch (pType)
        {
            case SquareType.CLEARED:
            case SquareType.COVERED:
            case SquareType.COVERED_TWICE:
            case SquareType.STICKY:
            case SquareType.STICKY_TWICE:
            case SquareType.INVISIBLE:
            case SquareType.DRIPPING:
                return true;
            default:
                return false;
        }
    }

    /// ---------------------------------------------------------------------
    public static bool SquareCanHaveRunes(Square pSquare)
    {
        // Reads only the square's type; whether a rune is actually present is checked separately
        // through mState.
        return SquareTypeCanHaveRunes(pSquare.mType);
    }

    /// ---------------------------------------------------------------------
    public static bool SquareIsUnFlipped(SquareType pType)
    {
        // CLEARED and DRIPPING are absent from this list, and unlike the one-argument
        // SquareCanBeFlipped it includes the four achilles-heel types.
        switch (pType)
        {
            case SquareType.COVERED:
            case SquareType.COVERED_TWICE:
            case SquareType.OBSTRUCTED:
            case SquareType.STICKY:
            case SquareType.STICKY_TWICE:
            case SquareType.OBSTRUCTED_TWICE:
            case SquareType.STAR_ESSENCE:
            case SquareType.STAR_ESSENCE_COVERED:
            case SquareType.LOCK_HOLY_WATER:
            case SquareType.LOCK_RUNE_NORMAL:
			case SquareType.INVISIBLE:
			case SquareType.ACHILLES_HEEL_UP:
			case SquareType.ACHILLES_HEEL_RIGHT:
			case SquareType.ACHILLES_HEEL_BOT:
			case SquareType.ACHILLES_HEEL_LEFT:
			case SquareType.EXPLODER:
               return true;
            default:
                return false;
        }
    }

    /// ---------------------------------------------------------------------
    public static bool SquareCanBeFlipped(SquareType pType)
    {
        // The achilles-heel types are excluded here because they only flip from one direction,
        // which the overload below decides; CLEARED is included even though SquareIsUnFlipped does
        // not count it.
        switch (pType)
        {
            case SquareType.CLEARED:
            case SquareType.COVERED:
            case SquareType.COVERED_TWICE:
            case SquareType.OBSTRUCTED:
            case SquareType.STICKY:
            case SquareType.STICKY_TWICE:
            case SquareType.OBSTRUCTED_TWICE:
            case SquareType.STAR_ESSENCE:
            case SquareType.STAR_ESSENCE_COVERED:
            case SquareType.LOCK_HOLY_WATER:
            case SquareType.LOCK_RUNE_NORMAL:
            case SquareType.INVISIBLE:
            case SquareType.EXPLODER:
                return true;
            default:
                return false;
        }
    }

    /// ---------------------------------------------------------------------
    public static bool SquareCanBeFlipped(SquareType pType, int pDirection)
    {
        // Each achilles-heel type accepts exactly one direction value and otherwise breaks out to
        // the final return false; e.g. ACHILLES_HEEL_UP with pDirection 2 returns true, with 0 it
        // returns false. The remaining cases match the one-argument overload.
        switch (pType)
        {
            case SquareType.ACHILLES_HEEL_BOT:
                if (pDirection == 0)
                    return true;
                break;
            case SquareType.ACHILLES_HEEL_UP:
                if (pDirection == 2)
                    return true;
                break;
            case SquareType.ACHILLES_HEEL_LEFT:
                if (pDirection == 1)
                    return true;
                break;
            case SquareType.ACHILLES_HEEL_RIGHT:
                if (pDirection == 3)
                    return true;
                break;
            case SquareType.CLEARED:
            case SquareType.COVERED:
            case SquareType.COVERED_TWICE:
            case SquareType.OBSTRUCTED:
            case SquareType.STICKY:
            case SquareType.STICKY_TWICE:
            case SquareType.OBSTRUCTED_TWICE:
            case SquareType.STAR_ESSENCE:
            case SquareType.STAR_ESSENCE_COVERED:
            case SquareType.LOCK_HOLY_WATER:
            case SquareType.LOCK_RUNE_NORMAL:
            case SquareType.INVISIBLE:
            case SquareType.EXPLODER:
                return true;
            default:
                return false;
        }
        // Reached only by the achilles-heel cases when the direction does not match.
        return false;
    }

    /// ---------------------------------------------------------------------
    public static bool SquareHasFlipEffect(SquareType pType)
    {
		// These are exactly the types that ApplyFlipEffect routes to
		// BoardManager.SquareUpdateSpecial.
		switch (pType)
        {
            case SquareType.RUNE_REMOVER:
            case SquareType.FIRE_BLOWER_UP:
            case SquareType.FIRE_BLOWER_RIGHT:
            case SquareType.FIRE_BLOWER_BOT:
            case SquareType.FIRE_BLOWER_LEFT:
            case SquareType.SPEAR_THROWER_UP:
            case SquareType.SPEAR_THROWER_RIGHT:
            case SquareType.SPEAR_THROWER_BOT:
            case SquareType.SPEAR_THROWER_LEFT:
                return true;
            default:
                return false;
        }
    }

    /// ---------------------------------------------------------------------
    public static void ApplyFlipEffect(Square pSquare, int pDir, bool pExploder, bool pStarEssence, bool pFlipStickyToo = false)
	{
		// Obstructed squares always flip; star-essence, exploder and sticky squares flip only when
		// their flag is set; specials are updated; achilles heels go through the directional flip;
		// invincible squares only show sparks. Any other type, including CLEARED and COVERED, is
		// left untouched.
		switch (pSquare.mType)
        {
			case SquareType.OBSTRUCTED:
			case SquareType.OBSTRUCTED_TWICE:
				BoardManager.FlipSquare(pSquare);
				break;
			case SquareType.STAR_ESSENCE:
			case SquareType.STAR_ESSENCE_COVERED:
				if (pStarEssence)
					BoardManager.FlipSquare(pSquare);
				break;
			case SquareType.EXPLODER:
				if (pExploder)
					BoardManager.FlipSquare(pSquare);
				break;
			case SquareType.STICKY:
			case SquareType.STICKY_TWICE:
				if (pFlipStickyToo)
					BoardManager.FlipSquare(pSquare);
				break;
			case SquareType.RUNE_REMOVER:
			case SquareType.FIRE_BLOWER_UP:
			case SquareType.FIRE_BLOWER_RIGHT:
			case SquareType.FIRE_BLOWER_BOT:
			case SquareType.FIRE_BLOWER_LEFT:
			case SquareType.SPEAR_THROWER_UP:
			case SquareType.SPEAR_THROWER_RIGHT:
			case SquareType.SPEAR_THROWER_BOT:
            case SquareType.SPEAR_THROWER_LEFT:
                BoardManager.SquareUpdateSpecial(pSquare);
				break;
			case SquareType.ACHILLES_HEEL_UP:
			case SquareType.ACHILLES_HEEL_RIGHT:
			case SquareType.ACHILLES_HEEL_BOT:
			case SquareType.ACHILLES_HEEL_LEFT:
				// When FlipSquare(pSquare, pDir) reports failure, the square recoils along pDir
				// and a spark event is queued at its position.
				if (!BoardManager.FlipSquare(pSquare, pDir))
				{
					pSquare.DoRecoil(pDir, 0.1f, 0f);
					GameEventManagerIc.EnqueueEvent("ShowRecoilSparks", pSquare.transform.position, pDir);
				}
				break;
			case SquareType.INVINCIBLE:
				GameEventManagerIc.EnqueueEvent("ShowRecoilSparks", pSquare.transform.position, pDir);
				break;
			default:
				break;
		}
	}

    /// ---------------------------------------------------------------------
    public static bool IsMatchPossible(Square pSquare)
    {
        // All three must hold: a rune-holding type, an occupied square and a rune that CanMatch
        // accepts; an unoccupied square returns false without reading mRune.
        if (SquareTypeCanHaveRunes(pSquare.mType))
        {
            if (pSquare.mState == SquareState.SQUARE_OCCUPIED)
            {
                return CanMatch(pSquare.mRune);
            }
        }

        return false;
    }

    /// ---------------------------------------------------------------------
    public static bool CanSwap(Square pSquare)
    {
        // Of the rune-holding types, only the cleared, covered and invisible types allow swapping;
        // sticky and dripping squares do not.
        if (pSquare.mType == SquareType.CLEARED || pSquare.mType == SquareType.COVERED 
            || pSquare.mType == SquareType.COVERED_TWICE || pSquare.mType == SquareType.INVISIBLE)
        {
            if (pSquare.mState == SquareState.SQUARE_OCCUPIED)
            {
                return CanSwap(pSquare.mRune, -1);
            }
        }

        return false;
    }

    /// ---------------------------------------------------------------------
    public static bool CanSwap(Rune pRune, int pDirectional)
    {
        // pDirectional == 2 already implies > 0, so only direction 2 blocks rune ID 6;
        // CanSwap(Square) passes -1, so this test never fires from there.
        if (pDirectional > 0 && pDirectional == 2 && pRune.mRuneData.mRuneID == 6)
        {
            return false;
        }

        // Property flag 64 blocks swapping in any direction; CanMatch checks the same flag.
        if (pRune.mRuneData.IsSetProperty(64))
        {
            return false;
        }

        return true;
    }

    /// ---------------------------------------------------------------------
    public static bool CanMatch(Rune pRune)
    {
        // Rune IDs 6 and 2 never match, and flag 64 blocks matching too; the int overload below
        // repeats the ID test but has no rune data to check the flag.
        if (pRune.mRuneData.mRuneID == 6 || pRune.mRuneData.mRuneID == 2)
        {
            return false;
        }

        if (pRune.mRuneData.IsSetProperty(64))
        {
            return false;
        }

        return true;
    }

    /// ---------------------------------------------------------------------
    public static bool CanMatch(int pRuneID)
    {
        if (pRuneID == 6 || pRuneID == 2)
        {
            return false;
        }

        return true;
    }

	/// ---------------------------------------------------------------------
	public static bool CanDestroyWithEffects(int pRuneID)
	{
		// Rune IDs 5, 6, 1 and 2 resist effect destruction; the Rune overload applies the same
		// list to mRuneData.mRuneID.
		if (pRuneID == 5 || pRuneID == 6 
            || pRuneID == 1 || pRuneID == 2)
		{
			return false;
		}

		return true;
	}

	/// ---------------------------------------------------------------------
	public static bool CanDestroyWithEffects(Rune pRune)
	{
		if (pRune.mRuneData.mRuneID == 5 || pRune.mRuneData.mRuneID == 6 
            || pRune.mRuneData.mRuneID == 1 || pRune.mRuneData.mRuneID == 2)
		{
			return false;
		}

		return true;
	}
	
	/// ---------------------------------------------------------------------
	public static bool SquareRunesCanFallThrough(Square pSquare)
    {
        // The type with value 0 is compared as a raw number; DISABLED also lets runes fall
        // through, although SquareTypeCanHaveRunes does not count it as rune-holding.
        if (pSquare.mType == 0 || pSquare.mType == SquareType.COVERED 
            || pSquare.mType == SquareType.COVERED_TWICE || pSquare.mType == SquareType.DISABLED
            || pSquare.mType == SquareType.INVISIBLE)
        {
            return true;
        }

        return false;
    }

    /// ---------------------------------------------------------------------
    public static int GetMatchedRuneID(RuneMatchResult pMatchData)
	{
		// Stays -1 when the chosen array is empty.
		int val = -1;

		// The vertical run is used when it has at least 3 entries; otherwise the horizontal run is
		// used, whatever its length.
		if (pMatchData.mMatchesVert.Length >= 3)
		{
			// The loop overwrites val and stops right after it reads an ID above 10, so that ID
			// wins; otherwise the last entry's ID is returned. E.g. IDs 3, 12, 4 give 12, and IDs
			// 3, 3, 4 give 4.
			for (int i = 0; (val <= 10) && (i < pMatchData.mMatchesVert.Length); i++)
			{
				val = pMatchData.mMatchesVert[i].mRune.mRuneData.mRuneID;
			}

		}
		else
		{
			for (int j = 0; (val <= 10) && (j < pMatchData.mMatchesHoriz.Length); j++)
			{
				val = pMatchData.mMatchesHoriz[j].mRune.mRuneData.mRuneID;
			}
		}

		return val;

	}

	/// ---------------------------------------------------------------------
	public static bool IsSpawnableNormally(int pRuneId)
	{
		// IDs 3, 4, 1 and 2 are kept out of normal spawning; any other value, negatives included,
		// returns true.
		if (pRuneId == 3 || pRuneId == 4 
            || pRuneId == 1 || pRuneId == 2)
		{
			return false;
		}

		return true;
	}	
}
