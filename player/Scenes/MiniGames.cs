/*
 * Builds the "MiniGames" scene around MiniGameManager, which gets the pop-up text effects, the
 * memory and slider board prefabs, the jigsaw board as an inactive scene object, the win and lose
 * dialogs and the level fader. The fader is made before the HUD because MinigameUIHud takes it,
 * and it is moved to the end of the canvas last. MgSprite and MgBox are the shared helpers the
 * boards use for sprite children and box colliders. Most sizes are in world units and line up
 * across pieces: card sprites, colliders and grid cells are all 110x150, and slider blocks are
 * measured in 118-unit cells.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// "MiniGames": MiniGameManager with its three boards (memory and slider prefabs, the jigsaw scene object), the
    /// play stats, the HUD (MinigameUIHud), the help panel (Canvas/"TutorialUIElements"), the win and lose dialogs (as
    /// "Game" builds them), the pop-up texts (VisualEffectsManagerAk) and the level fader.
    /// </summary>
    static void MiniGames()
    {
        Build.MainCamera();
        Persistent();
        Build.Go("MiniGamePlaySfx").AddComponent<MiniGamePlaySfx>();
        Transform lUi = Build.Canvas().transform;
        Build.Go("MiniGamePlaystatsManager").AddComponent<MiniGamePlaystatsManager>();
        MiniGameManager lManager = Build.Go("MiniGameManager").AddComponent<MiniGameManager>();
        lManager.mVisualEffects = MgVisualEffects();
        lManager.mMemoryCardPrefab = MgMemoryBoard();
        lManager.mJigsawPrefab = MgJigsawBoard();
        lManager.mSliderPrefab = MgSliderBoard();
        // Created before MgHud, because the HUD stores this fader.
        PanelFadeToBlack lFader = Fader(lUi, "LevelFader");
        MgHud(lUi, lFader);
        MgHelp(lUi);
        lManager.mWinDialog = GameParts.WinDialog(lUi);
        lManager.mLoseDialog = GameParts.LoseDialog(lUi);
        lManager.mLevelFader = lFader;
        // The fader was added before the help panel and the dialogs, so those would draw over it.
        // As the last sibling it renders above every other child of the canvas.
        lFader.transform.SetAsLastSibling();
    }

    /// <summary>VisualEffectsManagerAk with the four "PopUpText" prefabs (motivation texts by their I2 terms).</summary>
    static VisualEffectsManagerAk MgVisualEffects()
    {
        VisualEffectsManagerAk lEffects = Build.Go("VisualEffects").AddComponent<VisualEffectsManagerAk>();
        string[] lTerms = { "UI_PopUp_Start", "UI_PopUp_Excellent", "UI_PopUp_Amazing", "UI_PopUp_Super" };
        foreach (string lTerm in lTerms)
        {
            // The name uses the list's current count. If the list starts empty, the prefabs are
            // named PopUpText0 to PopUpText3, in the same order as lTerms.
            GameObject lPrefab = Build.Prefab("PopUpText" + lEffects.mPopTxtList.Count, true);
            lPrefab.AddComponent<TextMeshPro>();
            lPrefab.AddComponent<EffectTextMeshText>().TextKey = lTerm;
            lEffects.mPopTxtList.Add(lPrefab);
        }
        return lEffects;
    }

    /// <summary>A child with a sprite; inactive when pActive is false.</summary>
    static SpriteRenderer MgSprite(string pName, Transform pParent, string pSprite, float pW, float pH, float pX = 0f, float pY = 0f, bool pActive = true)
    {
        GameObject lGo = Build.Go(pName, pParent, pX, pY);
        SpriteRenderer lSr = lGo.AddComponent<SpriteRenderer>();
        lSr.sprite = Build.Blank(pSprite, pW, pH);
        // Active state is set after the sprite is assigned, so an inactive child still holds a
        // sprite of size pW x pH.
        lGo.SetActive(pActive);
        return lSr;
    }

    static BoxCollider2D MgBox(GameObject pGo, float pW, float pH)
    {
        BoxCollider2D lBox = pGo.AddComponent<BoxCollider2D>();
        lBox.size = new Vector2(pW, pH);
        return lBox;
    }

    /// <summary>The memory board prefab: MemoryBoardManager, its card grid (laid out by sibling order) and the card prefab.</summary>
    static GameObject MgMemoryBoard()
    {
        GameObject lBoard = Build.Prefab("MemoryBoard");
        MemoryBoardManager lMemory = lBoard.AddComponent<MemoryBoardManager>();
        lMemory.mSelfBackground = Build.SpriteOn(lBoard, "MemoryBoardBackground", 800f);
        GameObject lCards = Build.Ui("Cards", lBoard.transform, 0, 0, 720, 800);
        GridLayoutGroup lGrid = lCards.AddComponent<GridLayoutGroup>();
        // Cells are 110x150 with 10-unit spacing. Six columns need 6 * 110 + 5 * 10 = 710 units,
        // which fits the 720-wide grid, while seven would need 830.
        lGrid.cellSize = new Vector2(110, 150);
        lGrid.spacing = new Vector2(10, 10);
        lGrid.constraintCount = 6;
        lMemory.mSelf = (RectTransform)lCards.transform;
        lMemory.mAllFlipCardPictures = Build.Blanks("MemoryPicture", 15, 100f);
        lMemory.mBackFlipCardPictures = Build.Blanks("MemoryCardBack", 2, 100f);
        // Three board sizes for MemoryBoardManager to choose from.
        lMemory.mBoardSizes = new Vector2[] { new Vector2(760, 840), new Vector2(760, 680), new Vector2(640, 680) };

        GameObject lCard = Build.Prefab("Card", true);
        FlipCards lFlip = lCard.AddComponent<FlipCards>();
        lFlip.mSelf = (RectTransform)lCard.transform;
        // Back and front sizes match the 110x150 grid cell and the card collider.
        lFlip.mBackImgSize = lFlip.mFrontImgSize = new Vector2(110, 150);
        lFlip.mSprtRndrrBackImg = MgSprite("Back", lCard.transform, "MemoryCardBack_0", 110, 150);
        lFlip.mSprtRndrrFrontImg = MgSprite("Front", lCard.transform, "MemoryPicture_0", 110, 150);
        // The front starts fully transparent, so a new card shows only its back.
        lFlip.mSprtRndrrFrontImg.color = new Color(1f, 1f, 1f, 0f);
        // The highlight child starts inactive.
        lFlip.mAdditiveRenderer = MgSprite("Highlight", lCard.transform, "MemoryCardHighlight", 110, 150, 0, 0, false).gameObject;
        lFlip.mCelebrateParticle = Build.Go("Celebrate", lCard.transform).AddComponent<ParticleSystem>();
        lFlip.mCollider = MgBox(lCard, 110, 150);
        lMemory.mCardPrefab = lCard;
        return lBoard;
    }

    /// <summary>
    /// The jigsaw board, an inactive scene object: JigsawBoardManager with one puzzle, a 4x4 picture of 100-unit pieces
    /// (named Piece0..Piece15, row by row from the top left; piece i's place is local (-150 + 100 * (i % 4), 150 - 100 * (i / 4))).
    /// </summary>
    static GameObject MgJigsawBoard()
    {
        // Unlike the other two boards, this is a scene object and not a prefab, and it is
        // deactivated at the end.
        GameObject lBoard = Build.Go("JigsawBoard");
        JigsawBoardManager lJigsaw = lBoard.AddComponent<JigsawBoardManager>();
        lJigsaw.mSelfBackground = Build.SpriteOn(lBoard, "JigsawBoardBackground", 700f);
        GameObject lPuzzleGo = Build.Go("Puzzle0", lBoard.transform);
        PuzzleParent lPuzzle = lPuzzleGo.AddComponent<PuzzleParent>();
        lPuzzle.mPuzzleBackground = MgSprite("PuzzlePicture", lPuzzleGo.transform, "JigsawPicture0", 400, 400);
        lPuzzle.mBackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
        lPuzzle.PrefabShadowObj = Build.Prefab("PieceShadow");
        // The shadow prefab is half-transparent black. The glow prefab starts as white at alpha 0.
        lPuzzle.PrefabShadowObj.AddComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.5f);
        lPuzzle.PrefabGlowObj = Build.Prefab("PieceGlow");
        lPuzzle.PrefabGlowObj.AddComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
        lPuzzle.PrefabGlowObj.AddComponent<ParticleSystem>();
        lPuzzle.Psys = Build.Go("PuzzleParticles", lPuzzleGo.transform).AddComponent<ParticleSystem>();
        lPuzzle.GlowMaterial = new Material((Material)null) { name = "JigsawGlow" };
        PuzzleController lController = Build.Go("PuzzleController", lPuzzleGo.transform).AddComponent<PuzzleController>();
        for (int i = 0; i < 16; i++)
        {
            // Worked positions: i = 5 sits at (-50, 50) and i = 15 at (150, -150). Piece centres
            // run from -150 to 150, so the sixteen 100-unit pieces cover the 400x400 picture.
            // Every piece starts inactive.
            SpriteRenderer lPiece = MgSprite("Piece" + i, lController.transform, "JigsawPiece" + i, 100, 100, -150 + 100 * (i % 4), 150 - 100 * (i / 4), false);
            // Order 10 draws the pieces above sprites left at the default order 0, such as the
            // puzzle picture.
            lPiece.sortingOrder = 10;
            lPiece.gameObject.AddComponent<PuzzlePiece>();
        }
        lPuzzle.mPuzzleController = lController;
        lJigsaw.mAllPuzzles = new PuzzleParent[] { lPuzzle };
        // The puzzle and the board are both inactive when the scene starts.
        lPuzzleGo.SetActive(false);
        lBoard.SetActive(false);
        return lBoard;
    }

    /// <summary>
    /// The slider board prefab: SliderBoardManager with the block prefabs and the game board prefab (SliderController
    /// with its walls, the exit gap in the right wall at row 3, and the win square behind it).
    /// </summary>
    static GameObject MgSliderBoard()
    {
        GameObject lBoard = Build.Prefab("SliderBoard");
        SliderBoardManager lSlider = lBoard.AddComponent<SliderBoardManager>();
        lSlider.mBackground = Build.SpriteOn(lBoard, "SliderBoardBackground", 1000f);
        lSlider.mPsys = Build.Go("SliderParticles", lBoard.transform).AddComponent<ParticleSystem>();
        // A block n cells long measures n * 118 - 4 units: 2 cells give 232, 3 cells give 350, and
        // the 114-unit width is one cell.
        lSlider.mMainHorizontalSlider = MgBlock("SliderMain", 2 * 118 - 4, 114);
        lSlider.m2HSlider = MgBlock("Slider2H", 2 * 118 - 4, 114);
        lSlider.m2VSlider = MgBlock("Slider2V", 114, 2 * 118 - 4);
        lSlider.m3HSlider = MgBlock("Slider3H", 3 * 118 - 4, 114);
        lSlider.m3VSlider = MgBlock("Slider3V", 114, 3 * 118 - 4);

        GameObject lGame = Build.Prefab("SliderGameBoard");
        SliderController lController = lGame.AddComponent<SliderController>();
        lController.mSelfBackground = Build.SpriteOn(lGame, "SliderGrid", 826f);
        lController.mSliderParent = Build.Go("Sliders", lGame.transform).transform;
        lController.mAllSliders = new List<SliderObject>();
        lController.mMoveSpeed = 500f;
        lController.mLeftCollider = MgBox(Build.Go("WallLeft", lGame.transform, -500, 5), 50, 900);
        // The right wall is split in two. The upper part spans y 66 to 420 and the lower part y
        // -410 to -56, which leaves a gap from -56 to 66 centred on y 5.
        lController.mRightCollider1 = MgBox(Build.Go("WallRightUp", lGame.transform, 380, 243), 40, 354);
        lController.mRightCollider2 = MgBox(Build.Go("WallRightDown", lGame.transform, 380, -233), 40, 354);
        lController.mUpCollider = MgBox(Build.Go("WallUp", lGame.transform, -60, 440), 900, 40);
        lController.mDownCollider = MgBox(Build.Go("WallDown", lGame.transform, -60, -430), 900, 40);
        // The win square sits at (500, 5), past the right wall at x 380 and on the gap's centre
        // line. Its 100-unit height fits inside the 122-unit gap.
        GameObject lWin = Build.Go("WinSquare", lGame.transform, 500, 5);
        SliderWinningSquare lSquare = lWin.AddComponent<SliderWinningSquare>();
        lSquare.mCollider = MgBox(lWin, 80, 100);
        lController.mWinningSquare = lSquare;
        lSlider.mSliderGameBoard = lGame;
        return lBoard;
    }

    /// <summary>A block prefab: SliderObject with its sprite, its hover highlight and its collider (tag "Slider").</summary>
    static GameObject MgBlock(string pName, float pW, float pH)
    {
        GameObject lBlock = Build.Prefab(pName);
        // The "Slider" tag must exist in the project's tag list, or setting it throws.
        lBlock.tag = "Slider";
        SliderObject lObject = lBlock.AddComponent<SliderObject>();
        lObject.mSelfRenderer = Build.SpriteOn(lBlock, pName);
        // The sprite set by SpriteOn is replaced with a blank of the block's size, so renderer,
        // highlight and collider all measure pW x pH.
        lObject.mSelfRenderer.sprite = Build.Blank(pName, pW, pH);
        lObject.mAdditiveRenderer = MgSprite("Highlight", lBlock.transform, pName + "Highlight", pW, pH, 0, 0, false).gameObject;
        lObject.mCollider = MgBox(lBlock, pW, pH);
        return lBlock;
    }

    /// <summary>
    /// MinigameUIHud: lose label and value, score, star bar; the menu and skip buttons; the in-game menu (resume, stop,
    /// options) and the options panel. Buttons are named after UIObjIDs and call OnButtonPress with its value; they lie
    /// beside the boards, as a click on a button also reaches the collider under it (OnMouseDown ignores the UI).
    /// </summary>
    static void MgHud(Transform pUi, PanelFadeToBlack pFader)
    {
        GameObject lHudGo = Build.Ui("MinigameUIHud", pUi, 0, 700, 1920, 160);
        MinigameUIHud lHud = lHudGo.AddComponent<MinigameUIHud>();
        // PosStart equals the HUD's build position (y 700). PosEnd is y 460.
        lHud.PosStart = new Vector2(0, 700);
        lHud.PosEnd = new Vector2(0, 460);
        lHud.LevelFader = pFader;
        GameObject lMenu = Build.Ui("PanelInGameMenu", pUi, 0, 0, 1920, 1080);
        lMenu.AddComponent<CanvasGroup>().alpha = 0f;
        GameObject lMenuDialog = Build.Ui("MainDialog", lMenu.transform, 700, 0, 360, 500);
        Build.Image(lMenuDialog, "InGameMenuDialog");
        // The in-game menu's only entry in mUIObjects is its dialog.
        lMenu.AddComponent<UIInGameMenu>().mUIObjects = new GameObject[] { lMenuDialog };
        GameObject lStar = Build.Ui("ImageScoreBG", lHudGo.transform, 600, 0, 300, 40);
        Build.Image(lStar, "StarBar");
        // Each button passes its own index in this array: ButtonMenu 4, Stop 5, Options 6, Resume
        // 7, Skip 10. Index 8 is the menu panel and 9 is the options panel, so inserting an entry
        // shifts every index that follows.
        lHud.UIObjs = new GameObject[]
        {
            Build.Text("TextMovesLeft", lHudGo.transform, "", -800, 20).gameObject,
            Build.Text("TextMovesLeftNo", lHudGo.transform, "", -800, -20).gameObject,
            Build.Text("TextScoreNo", lHudGo.transform, "0", 600, 40).gameObject,
            lStar,
            Build.Button("ButtonMenu", lHudGo.transform, () => lHud.OnButtonPress(4), 860, 0).gameObject,
            Build.Button("ButtonStopPlaying", lMenuDialog.transform, () => lHud.OnButtonPress(5), 0, -100).gameObject,
            Build.Button("ButtonOptions", lMenuDialog.transform, () => lHud.OnButtonPress(6), 0, 0).gameObject,
            Build.Button("ButtonResume", lMenuDialog.transform, () => lHud.OnButtonPress(7), 0, 100).gameObject,
            lMenu,
            Prefabs.OptionsPanel(pUi).gameObject,
            Build.Button("ButtonSkip", lHudGo.transform, () => lHud.OnButtonPress(10), 700, 0).gameObject,
        };
        // The menu is deactivated after its buttons are created inside its dialog.
        lMenu.SetActive(false);
    }

    /// <summary>
    /// Canvas/"TutorialUIElements" with MiniGameHelp: child 0 the help background holding the dialog with the three
    /// games' demo panels and the close button, child 1 the tip panel.
    /// </summary>
    static void MgHelp(Transform pUi)
    {
        GameObject lRoot = Build.Ui("TutorialUIElements", pUi, 0, 0, 1920, 1080);
        MiniGameHelp lHelp = lRoot.AddComponent<MiniGameHelp>();
        lHelp.mTutorialUIElements = lRoot;
        // Local helper: an image named after itself with a CanvasGroup, returned at alpha 0 and
        // inactive.
        CanvasGroup MgGroup(string pName, Transform pParent, float pW, float pH)
        {
            GameObject lGo = Build.Ui(pName, pParent, 0, 0, pW, pH);
            Build.Image(lGo, pName);
            CanvasGroup lGroup = lGo.AddComponent<CanvasGroup>();
            lGroup.alpha = 0f;
            lGo.SetActive(false);
            return lGroup;
        }
        // The creation order matters. HelpBg becomes child 0 and MiniGameTipPanel child 1, the
        // positions MiniGameHelp is described as using, so any child added before them moves both.
        lHelp.mHelpBg = MgGroup("HelpBg", lRoot.transform, 1920, 1080);
        Build.Ui("MiniGameTipPanel", lRoot.transform, 0, 0, 600, 200).SetActive(false);
        // The dialog is nested in the help background, and the three demo panels go inside the
        // dialog.
        lHelp.mHelpDialogBase = MgGroup("HelpDialogBase", lHelp.mHelpBg.transform, 1000, 700);
        Transform lDialog = lHelp.mHelpDialogBase.transform;
        lHelp.mMemoryGameHelp = MgGroup("MemoryGameHelp", lDialog, 900, 500);
        lHelp.mJigsawGameHelp = MgGroup("JigsawGameHelp", lDialog, 900, 500);
        lHelp.mSliderGameHelp = MgGroup("SliderGameHelp", lDialog, 900, 500);
        lHelp.mMemoryGameTitle = Build.Text("MemoryGameTitle", lHelp.mMemoryGameHelp.transform, "UI_MemoryGameHelp", 0, 300);
        lHelp.mJigsawGameTitle = Build.Text("JigsawGameTitle", lHelp.mJigsawGameHelp.transform, "UI_JigsawGameHelp", 0, 300);
        lHelp.mSliderGameTitle = Build.Text("SliderGameTitle", lHelp.mSliderGameHelp.transform, "UI_SliderGameHelp", 0, 300);
        lHelp.mMemoryGameHelpFlips = new GameObject[2];
        lHelp.mMemoryCards = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            // Two demo cards at x -100 and 100. Each shows a back image and holds an inactive
            // picture child.
            lHelp.mMemoryGameHelpFlips[i] = Build.Ui("HelpFlip" + i, lHelp.mMemoryGameHelp.transform, -100 + 200 * i, 0, 110, 150);
            Build.Image(lHelp.mMemoryGameHelpFlips[i], "MemoryCardBack_0");
            lHelp.mMemoryCards[i] = Build.Ui("HelpCard" + i, lHelp.mMemoryGameHelpFlips[i].transform, 0, 0, 110, 150);
            Build.Image(lHelp.mMemoryCards[i], "MemoryPicture_0");
            lHelp.mMemoryCards[i].SetActive(false);
        }
        lHelp.mJigsawPiece = Build.Ui("HelpJigsawPiece", lHelp.mJigsawGameHelp.transform, -200, 0, 100, 100);
        // The demo piece flashes at most twice, each flash 0.2 s, up to full alpha.
        ImageFlash lFlash = lHelp.mJigsawPiece.AddComponent<ImageFlash>();
        lFlash.ImageToFlash = Build.Image(lHelp.mJigsawPiece, "JigsawPiece0");
        lFlash.MaxAlpha = 1f;
        lFlash.FlashTime = 0.2f;
        lFlash.MaxFlashCount = 2;
        // The start position equals where the demo piece was placed (-200, 0). The end position is
        // (100, 0).
        lHelp.mJigsawInitPos = new Vector3(-200, 0, 0);
        lHelp.mJigsawFinalPos = new Vector3(100, 0, 0);
        lHelp.mMainSlider = (RectTransform)Build.Ui("HelpMainSlider", lHelp.mSliderGameHelp.transform, -200, 0, 200, 100).transform;
        Build.Image(lHelp.mMainSlider.gameObject, "SliderMain");
        lHelp.mSliderKey = (RectTransform)Build.Ui("HelpSliderKey", lHelp.mSliderGameHelp.transform, 0, 100, 100, 200).transform;
        Build.Image(lHelp.mSliderKey.gameObject, "Slider2V");
        // The start positions match where HelpMainSlider (-200, 0) and HelpSliderKey (0, 100) were
        // placed. The main block moves right to x 200 and the key moves up to y 300.
        lHelp.mMainInitPos = new Vector3(-200, 0, 0);
        lHelp.mMainFinalPos = new Vector3(200, 0, 0);
        lHelp.mKeyInitPos = new Vector3(0, 100, 0);
        lHelp.mKeyFinalPos = new Vector3(0, 300, 0);
        // The close button is inside the dialog, so it is shown and hidden with it.
        Build.Button("ButtonCloseHelp", lDialog, lHelp.CloseHelp, 700, -400);
    }
}
