/// <summary>
/// The game mode of a level, stored as a number in the level files (LevelData.mGamePlayMode).
/// MATCH3_SWIPE2 is the same mode as MATCH3: the editor writes MATCH3 and the board code gives
/// drag-swap input, refill and auto-match to MATCH3_SWIPE2. TUTORIAL is named only by the
/// board-centre check of VisualEffectsManagerAk; nothing in the game sets it.
/// </summary>
public enum GameTypes
{
    MATCH3 = 0,
    MATCH3_SWIPE2 = MATCH3,
    MATCH3_SWIPE = 1,
    MATCH3_SWIPE_ANY = 2,
    MATCH3_SWAPONLY = 3,
    MATCH3_PUZZLE = 4,
    HOG = 5,
    FIND_DIFFERENCES = 6,
    JIGSAW = 7,
    MEMORY = 8,
    SLIDER = 9,
    TUTORIAL = 10
}
