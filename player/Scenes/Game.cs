/*
 * Game() lays down the camera, canvas and fader first, then calls the GameParts builders one after
 * another and wires what each returns into fields of the play, input, HUD and effects components.
 * That order matters: the board must exist before the rune spawner goes under it, the effects
 * manager before the HUD slots fill it, and the powers before the input handler reads their array.
 * GameParts makes each prefab or scene object with its inspector fields set, and fills arrays that
 * a script indexes by an enum or ID in that order. Each prefab that is cloned in bulk gets a
 * LeanGameObjectPool whose Prefab field points back at it.
 */
using Lean.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// "Game", the match-3 level: the board with its square, rune and border prefabs and pools, the rune spawner under
    /// the board, swap-and-match, effects, input, play and stats handlers, the hint, the visual effects and their
    /// prefabs, the power buttons, the HUD with its in-game menu, the win and lose dialogs, the tutorial's named
    /// objects, the level's background and the main camera.
    /// </summary>
    static void Game()
    {
        Persistent();
        Build.Go("PlayerSfxMusic").AddComponent<PlayerSfxMusic>();
        // The camera looks at the canvas's middle, one world unit a pixel: the board, the power buttons and the canvas
        // share one space, so a tip placed at a rune's or a button's world point stands beside it on screen.
        Camera lCam = Build.MainCamera(960f, 540f);
        // The shake component is handed the same camera it sits on.
        lCam.gameObject.AddComponent<ScreenShakeCamIc>().MainCam = lCam;
        Canvas lCanvas = Build.Canvas();
        // The fader is made once here and shared: PlayHandler gets it below and the HUD gets it
        // through Hud.
        PanelFadeToBlack lFader = Fader(lCanvas.transform, "LevelFader");

        // At (960, 540), the camera's look point, so the background is centred on screen.
        GameObject lBackground = Build.Go("Background", null, 960f, 540f);
        lBackground.AddComponent<SpriteRenderer>();
        lBackground.AddComponent<BackgroundLoader>();
        // Built before the spawner, because the spawner goes under the board's BoardParent and so
        // moves with it whenever the board slides.
        BoardManager lBoard = GameParts.GameBoard();
        Transform lBoardParent = lBoard.BoardParent.transform;
        RuneSpawner lSpawner = Build.Go("RuneSpawner", lBoardParent).AddComponent<RuneSpawner>();
        lSpawner.RunePrefab = GameParts.RunePrefab();
        lSpawner.mSpriteLoader = Build.Go("RuneSprites").AddComponent<SpritesLoaderHelper>();
        // 23 arrays of one sprite each: slots 0 to 20 are "Rune0" to "Rune20" and slots 21 and 22
        // are "RuneShine0" and "RuneShine1". For example, i = 22 gives "RuneShine" + 1, whose only
        // sprite Build.Blanks names "RuneShine1_0".
        lSpawner.mSpriteLoader.mArrays = new SpritesLoaderHelper.SpriteArray[23];
        for (int i = 0; i < 23; i++) { lSpawner.mSpriteLoader.mArrays[i] = GameParts.Sprites(i < 21 ? "Rune" + i : "RuneShine" + (i - 21), 1); }
        // The pool takes the spawner's rune prefab, so pooled runes and spawned runes are clones
        // of one prefab.
        lBoard.mRunePool = GameParts.Pool("RunePool", lSpawner.RunePrefab);

        // Placed under the board parent, so the hint stays aligned with the squares while the
        // board moves.
        GameObject lHint = Build.Go("HintMatch", lBoardParent);
        lHint.AddComponent<SpriteRenderer>();
        HintMatch lHintMatch = lHint.AddComponent<HintMatch>();
        // Four arrow sprites, "HintArrow_0" to "HintArrow_3".
        lHintMatch.HintSprites = Build.Blanks("HintArrow", 4);
        lHintMatch.GameObjGlow = Build.Go("HintGlow", lHint.transform);
        lHintMatch.GameObjGlow.AddComponent<SpriteRenderer>();

        // Swap-and-match, effects, stats, input and play handlers all sit on this one object.
        GameObject lPlay = Build.Go("Play");
        lPlay.AddComponent<RuneSwapAndMatch>();
        lPlay.AddComponent<RuneEffectsHandler>();
        lPlay.AddComponent<PlayStatsManagerIc>();
        InputHandlerIc lInput = lPlay.AddComponent<InputHandlerIc>();
        PlayHandler lPlayHandler = lPlay.AddComponent<PlayHandler>();
        lPlayHandler.LevelFader = lFader;
        // Made before the HUD because two HUD slots are assigned into this manager's fields below.
        VisualEffectsManagerAk lVfx = GameParts.VisualEffects();

        RunePowersDisplay lPowers = GameParts.Powers();
        lPlayHandler.mRunePowers = lPowers;
        // Indices 1 and 2 rely on Powers filling mUIObjects as base, trident, shuffle; swapping
        // that order would hand the input handler the wrong objects.
        lInput.mTridentPower = lPowers.mUIObjects[1].GetComponent<RunePowerTrident>();
        lInput.mShufflePower = lPowers.mUIObjects[2].GetComponent<RunePowerShuffle>();

        // Slot 1 is the "TextMovesLeftNo" text, and slot 3 is the text Hud makes as
        // "TextIronLeftNo" (index 2 + 1). Its RectTransform exists because Build.Text makes its
        // object through Build.Ui.
        GameObject[] lHudObjs = GameParts.Hud(lCanvas.transform, lFader);
        lVfx.mMovesText = lHudObjs[1];
        lVfx.mStarEssenceRemaining = lHudObjs[3].GetComponent<RectTransform>();
        // Both dialogs are built inactive and transparent, under the canvas.
        lPlayHandler.mGameWonDialog = GameParts.WinDialog(lCanvas.transform);
        lPlayHandler.mGameLostDialog = GameParts.LoseDialog(lCanvas.transform);
        // Built last, so its panels are the canvas's final children and draw above the HUD and
        // dialogs.
        GameParts.Tutorial(lCanvas.transform);
    }

    /// <summary>The parts of "Game" (a class of their own, so that their names stay apart from the other scenes').</summary>
    static class GameParts
    {
        /// <summary>
        /// One SpriteArray holding pCount blanks named pName_0, pName_1 and so on.
        /// </summary>
        internal static SpritesLoaderHelper.SpriteArray Sprites(string pName, int pCount)
        {
            return new SpritesLoaderHelper.SpriteArray { mSprites = Build.Blanks(pName, pCount) };
        }

        /// <summary>
        /// A root-level object named pName whose pool clones pPrefab.
        /// </summary>
        internal static LeanGameObjectPool Pool(string pName, GameObject pPrefab)
        {
            LeanGameObjectPool lPool = Build.Go(pName).AddComponent<LeanGameObjectPool>();
            lPool.Prefab = pPrefab;
            return lPool;
        }

        /// <summary>
        /// BoardManager with its sprite sets (0 square base, 1 middle, 2 cover, each by SquareType; 3 borders; 5 square
        /// shine; 6 extras), the square and corner prefabs and their pools, and the board object the squares go under.
        /// </summary>
        internal static BoardManager GameBoard()
        {
            GameObject lGo = Build.Go("BoardManager");
            SpritesLoaderHelper lLoader = lGo.AddComponent<SpritesLoaderHelper>();
            // One slot per SquareType value from 0 through NONE, so the square and cover sprite
            // arrays can be indexed directly by a type's integer value.
            int lTypes = (int)SquareType.NONE + 1;
            // Seven arrays, but slot 4 is never assigned and stays null. Slots 0 to 2 are sized by
            // type, and slot 1 keeps only null entries.
            lLoader.mArrays = new SpritesLoaderHelper.SpriteArray[7];
            for (int i = 0; i < 3; i++) { lLoader.mArrays[i] = new SpritesLoaderHelper.SpriteArray { mSprites = new Sprite[lTypes] }; }
            for (int t = 0; t < lTypes; t++)
            {
                SquareType lType = (SquareType)t;
                // BLOCKED and NONE get no sprite, so their entries in slots 0 and 2 stay null.
                if (lType == SquareType.BLOCKED || lType == SquareType.NONE) { continue; }
                lLoader.mArrays[0].mSprites[t] = Build.Blank("Square" + lType);
                // A cover sprite is made only for the types that HelpersGame.SquareIsUnFlipped
                // accepts; every other type's cover entry stays null.
                if (HelpersGame.SquareIsUnFlipped(lType)) { lLoader.mArrays[2].mSprites[t] = Build.Blank("Cover" + lType); }
            }
            // Fourteen border sprites, four square-shine sprites and one drop indicator.
            lLoader.mArrays[3] = Sprites("Border", 14);
            lLoader.mArrays[5] = Sprites("SquareShine", 4);
            lLoader.mArrays[6] = Sprites("DropIndicator", 1);
            BoardManager lBoard = lGo.AddComponent<BoardManager>();
            lBoard.mSpriteLoader = lLoader;
            // Four empty slots: the array has its length, but no particle objects are assigned.
            lBoard.SquareParticleSystems = new GameObject[4];
            // The board parent is a root object of its own; the square selection, the rune spawner
            // and the hint all go under it.
            lBoard.BoardParent = Build.Go("Board");
            // Left of the middle: columns 1..17 stand at x 56..1080, so a tip opening 96 px right of a rune in the shipped
            // levels' rightmost column (16, x 1016) ends, 800 px on, within the 1920 px screen.
            lBoard.PosBoardStart = new Vector3(600f, -460f, 0f);
            // In the camera's one-unit-a-pixel space the screen spans y 0 to 1080. The start (y
            // -460) is below the bottom edge, the end (y 500) is on screen, and the final position
            // (y 1740) is above the top edge.
            lBoard.PosBoardEnd = new Vector3(600f, 500f, 0f);
            lBoard.PosBoardEndAtEnd = new Vector3(600f, 1740f, 0f);
            // Slide timings in seconds: 0.8 for the move and 0.2 for the delay.
            lBoard.TimeBoardSlideIn = 0.8f;
            lBoard.TimeBoardSlideDelay = 0.2f;
            lBoard.GameObjSquareSelected = Build.Go("SquareSelected", lBoard.BoardParent.transform);
            // The selection marker starts fully transparent (alpha 0) but active.
            Build.SpriteOn(lBoard.GameObjSquareSelected, "SquareSelected").color = new Color(1f, 1f, 1f, 0f);
            // Both prefabs are made before their pools, since each pool is handed its prefab when
            // it is created.
            lBoard.SquareGameObject = SquarePrefab();
            lBoard.BorderCornerGameObject = Build.Prefab("BorderCorner");
            lBoard.BorderCornerGameObject.AddComponent<SpriteRenderer>();
            lBoard.mSquarePool = Pool("SquarePool", lBoard.SquareGameObject);
            lBoard.mBorderCornerPool = Pool("BorderCornerPool", lBoard.BorderCornerGameObject);
            return lBoard;
        }

        /// <summary>A 64x64 square (BoardManager names the clones "Square_y_x") with its rune image, cover, counter, shine and selection.</summary>
        internal static GameObject SquarePrefab()
        {
            GameObject lGo = Build.Prefab("Square");
            Build.SpriteOn(lGo, "Square");
            // The 64 by 64 collider matches the square's default 64-pixel blank sprite. Program's
            // Point passes this Collider2D to Input.SetMouse when the pointer is moved onto a
            // square.
            lGo.AddComponent<BoxCollider2D>().size = new Vector2(64f, 64f);
            Square lSquare = lGo.AddComponent<Square>();
            lSquare.ObjRuneImage = Build.Go("RuneImage", lGo.transform);
            lSquare.ObjRuneImage.AddComponent<SpriteRenderer>();
            lSquare.ObjCover = Build.Go("Cover", lGo.transform);
            lSquare.ObjCover.AddComponent<SpriteRenderer>();
            // The ObjUnlockTest field gets the object named "Counter", which carries a
            // TextMeshPro.
            lSquare.ObjUnlockTest = Build.Go("Counter", lGo.transform);
            lSquare.ObjUnlockTest.AddComponent<TextMeshPro>();
            GameObject lShine = Build.Go("Shine", lGo.transform);
            lShine.AddComponent<SpriteRenderer>();
            lSquare.ShineDisplay = lShine.AddComponent<SpriteAnimSimpleIc>();
            lSquare.SelectedStatusDisplay = Build.Go("Selected", lGo.transform);
            // The highlight is both transparent and deactivated in the prefab.
            Build.SpriteOn(lSquare.SelectedStatusDisplay, "SquareHighlight").color = new Color(1f, 1f, 1f, 0f);
            lSquare.SelectedStatusDisplay.SetActive(false);
            return lGo;
        }

        /// <summary>A rune: its base, shine and small (modifier) sprites, each animated.</summary>
        internal static GameObject RunePrefab()
        {
            GameObject lGo = Build.Prefab("Rune");
            lGo.AddComponent<SpriteRenderer>();
            lGo.AddComponent<SpriteAnimSimpleIc>();
            Rune lRune = lGo.AddComponent<Rune>();
            // Each part is an animated sprite child made by AnimSprite, holding one frame of its
            // own name.
            lRune.ObjBaseSprite = AnimSprite("RuneBase", lGo.transform);
            lRune.ObjShine = AnimSprite("RuneShine", lGo.transform);
            lRune.ObjSmallSprite = AnimSprite("RuneSmall", lGo.transform);
            // The (Material)null cast chooses the copy-from-Material constructor over the Shader
            // one; the two materials differ only by name.
            lRune.RuneSelectedMaterial = new Material((Material)null) { name = "RuneSelected" };
            lRune.RuneUnSelectedMaterial = new Material((Material)null) { name = "RuneUnSelected" };
            return lGo;
        }

        internal static GameObject AnimSprite(string pName, Transform pParent, float pX = 0f, float pY = 0f)
        {
            GameObject lGo = Build.Go(pName, pParent, pX, pY);
            lGo.AddComponent<SpriteRenderer>();
            // A one-frame animation; Build.Blank caches by name, so every object built with the
            // same pName shares one sprite.
            lGo.AddComponent<SpriteAnimSimpleIc>().mSprArray = new Sprite[] { Build.Blank(pName) };
            return lGo;
        }

        /// <summary>VisualEffectsManagerAk at the world origin with the pop-up texts and the effect prefabs the jobs reach.</summary>
        internal static VisualEffectsManagerAk VisualEffects()
        {
            // At the world origin, with no parent.
            VisualEffectsManagerAk lVfx = Build.Go("VisualEffects").AddComponent<VisualEffectsManagerAk>();
            // Five pop-up text prefabs, "PopUpText0" to "PopUpText4", each added to the
            // component's mPopTxtList in that order.
            for (int i = 0; i < 5; i++)
            {
                GameObject lPop = Build.Prefab("PopUpText" + i, true);
                lPop.AddComponent<TextMeshPro>();
                lPop.AddComponent<EffectTextMeshText>();
                lVfx.mPopTxtList.Add(lPop);
            }
            GameObject lToss = Build.Prefab("SquareToss");
            lToss.AddComponent<SpriteRenderer>();
            EffectSquareToss lTossFx = lToss.AddComponent<EffectSquareToss>();
            lTossFx.TopObj = Build.Go("TossTop", lToss.transform);
            lTossFx.TopObj.AddComponent<SpriteRenderer>();
            lVfx.PrefabSquareToss = lToss;
            // The normal and the big explosion are made by the same builder and differ only in
            // name.
            lVfx.PrefabRuneExplodes = RuneExplodes("RuneExplodes");
            lVfx.PrefabRuneExplodesBIG = RuneExplodes("RuneExplodesBig");
            GameObject lRowCol = Build.Prefab("RowColumnDestroyer");
            lRowCol.AddComponent<SpriteRenderer>();
            lRowCol.AddComponent<TrailRenderer>();
            lRowCol.AddComponent<PolygonCollider2D>();
            PeffectRowColDestroyer lArrow = lRowCol.AddComponent<PeffectRowColDestroyer>();
            lArrow.ObjSmoke = Particles("Smoke", lRowCol.transform);
            // Four arrow sprites, "Arrow_0" to "Arrow_3", are added to the destroyer's list.
            lArrow.mArrows.AddRange(Build.Blanks("Arrow", 4));
            lVfx.PrefabRowColumnDestroyer = lRowCol;
            GameObject lColor = Build.Prefab("ColorDestroyer");
            PeffectColorDestroyer lColorFx = lColor.AddComponent<PeffectColorDestroyer>();
            lColorFx.ObjSmoke = Particles("Smoke", lColor.transform);
            lColorFx.ObjRandomRune = Particles("RandomRune", lColor.transform);
            lColorFx.ObjCircularRune = Particles("CircularRune", lColor.transform);
            lColorFx.mTrailRenderer = lColor.AddComponent<TrailRenderer>();
            lVfx.PrefabColorDestroyer = lColor;
            GameObject lCollision = Build.Prefab("CollisionEffect");
            lCollision.AddComponent<PeffectCollision>().ObjParticleSystem = Particles("Sparks", lCollision.transform);
            lVfx.PrefabCollisonEffect = lCollision;
            lVfx.PrefabSparksRecoil = Build.Prefab("SparksRecoil");
            lVfx.PrefabSparksRecoil.AddComponent<ParticleSystem>();
            lVfx.PrefabSpecialRuneSpawn = Build.Prefab("SpecialRuneSpawn");
            lVfx.PrefabSpecialRuneSpawn.AddComponent<ParticleSystem>();
            lVfx.mLightning = Build.Prefab("Lightning");
            Build.SpriteOn(lVfx.mLightning, "Lightning");
            lVfx.mShuffleEffects = Build.Prefab("ShuffleEffects");
            // The effect's ParticleSystems array holds the particle system on the same object.
            lVfx.mShuffleEffects.AddComponent<PEffectShuffle>().ParticleSystems = new ParticleSystem[] { lVfx.mShuffleEffects.AddComponent<ParticleSystem>() };
            lVfx.PrefabMatchMadeLife = Build.Prefab("MatchMadeLife", true);
            lVfx.PrefabMatchMadeLife.AddComponent<TextMeshProUGUI>();
            lVfx.PrefabMatchMadeLife.AddComponent<EffectMatchMadeLife>();
            lVfx.PrefabStarEssence = Build.Prefab("StarEssence");
            lVfx.PrefabStarEssence.AddComponent<ParticleSystem>();
            lVfx.PrefabStarEssence.AddComponent<SpriteRenderer>();
            lVfx.PrefabStarEssence.AddComponent<SpriteAnimSimpleIc>().mSprArray = new Sprite[] { Build.Blank("StarEssence") };
            lVfx.PrefabStarEssence.AddComponent<EffectStarEssence>();
            lVfx.PrefabLavaSquareExplodes = Build.Prefab("LavaSquareExplodes");
            lVfx.PrefabLavaSquareExplodes.AddComponent<ParticleSystem>();
            lVfx.PrefabRunelockFiller = Build.Prefab("RunelockFiller");
            lVfx.PrefabRunelockFiller.AddComponent<ParticleSystem>();
            lVfx.PrefabRunelockFiller.AddComponent<SpriteRenderer>();
            lVfx.PrefabRunelockFiller.AddComponent<SpriteAnimSimpleIc>();
            // The effect is given the event name "RuneLockCounterReduce" as a plain string.
            lVfx.PrefabRunelockFiller.AddComponent<EffectUnlockRune>().EventToFireOnEnd = "RuneLockCounterReduce";
            lVfx.PrefabRunelockUnlocked = Build.Prefab("RunelockUnlocked");
            lVfx.PrefabRunelockUnlocked.AddComponent<ParticleSystem>();
            lVfx.PrefabStarEssenceCoverRemoved = Build.Prefab("StarEssenceCoverRemoved");
            lVfx.PrefabStarEssenceCoverRemoved.AddComponent<ParticleSystem>();
            return lVfx;
        }

        /// <summary>The burst of a removed rune (PEffectMatchMade and its particle systems).</summary>
        internal static GameObject RuneExplodes(string pName)
        {
            GameObject lGo = Build.Prefab(pName);
            PEffectMatchMade lFx = lGo.AddComponent<PEffectMatchMade>();
            lFx.ObjShockWave = Particles("ShockWave", lGo.transform);
            lFx.ObjCircularRune = Particles("CircularRune", lGo.transform);
            lFx.ObjSmoke = Particles("Smoke", lGo.transform);
            lFx.ObjRandomRune1 = Particles("RandomRune", lGo.transform);
            // The true argument includes inactive children; the four particle children each get a
            // ParticleSystemRenderer, and the root has no ParticleSystem to match.
            foreach (ParticleSystem lPs in lGo.GetComponentsInChildren<ParticleSystem>(true)) { lPs.gameObject.AddComponent<ParticleSystemRenderer>(); }
            return lGo;
        }

        /// <summary>
        /// RunePowersDisplay: the base, then the trident and shuffle buttons (world sprites the mouse is tested against), at
        /// the screen's right, so that a power tip opening to a button's left is on screen.
        /// </summary>
        internal static RunePowersDisplay Powers()
        {
            // At (1760, 340), in the screen's right part: the trident ends up at y 440 and the
            // shuffle button at y 240.
            GameObject lGo = Build.Go("RunePowers", null, 1760f, 340f);
            RunePowersDisplay lDisplay = lGo.AddComponent<RunePowersDisplay>();
            GameObject lBase = Build.Go("PowersBase", lGo.transform);
            Build.SpriteOn(lBase, "PowersBase");

            GameObject lTrident = Build.Go("SpritePowerTridentBase", lGo.transform, 0f, 100f);
            // Both power buttons use a 128-pixel sprite, twice the 64-pixel default, and they
            // share the cached "PowerButton" sprite.
            Build.SpriteOn(lTrident, "PowerButton", 128f);
            RunePowerTrident lTri = lTrident.AddComponent<RunePowerTrident>();
            // Six entries for the trident, including a gray sprite that the shuffle's five entries
            // lack.
            lTri.mUIObjects = new GameObject[]
            {
                SpriteChild("TridentBase", lTrident.transform), SpriteChild("TridentMana", lTrident.transform),
                SpriteChild("TridentGray", lTrident.transform), AnimSprite("TridentColored", lTrident.transform),
                SpriteChild("TridentMask", lTrident.transform), Particles("TridentParticles", lTrident.transform),
            };
            // The hover particles are kept in their own field and do not enter the array.
            lTri.mPsysHover = Particles("TridentHover", lTrident.transform).GetComponent<ParticleSystem>();

            GameObject lShuffle = Build.Go("SpritePowerShuffleBase", lGo.transform, 0f, -100f);
            Build.SpriteOn(lShuffle, "PowerButton", 128f);
            RunePowerShuffle lShu = lShuffle.AddComponent<RunePowerShuffle>();
            lShu.mUIObjects = new GameObject[]
            {
                SpriteChild("ShuffleBase", lShuffle.transform), SpriteChild("ShuffleMana", lShuffle.transform),
                AnimSprite("Shuffle", lShuffle.transform), SpriteChild("ShuffleMask", lShuffle.transform),
                Particles("ShuffleParticles", lShuffle.transform),
            };
            lShu.mPsysHover = Particles("ShuffleHover", lShuffle.transform).GetComponent<ParticleSystem>();
            // Base, trident, shuffle: this order is what Game() relies on when it reads slots 1
            // and 2.
            lDisplay.mUIObjects = new GameObject[] { lBase, lTrident, lShuffle };
            // Deactivated after wiring, so the whole powers display starts hidden.
            lGo.SetActive(false);
            return lDisplay;
        }

        /// <summary>
        /// A world child with a sprite named after the child itself.
        /// </summary>
        internal static GameObject SpriteChild(string pName, Transform pParent)
        {
            GameObject lGo = Build.Go(pName, pParent);
            Build.SpriteOn(lGo, pName);
            return lGo;
        }

        internal static GameObject Particles(string pName, Transform pParent)
        {
            GameObject lGo = Build.Go(pName, pParent);
            lGo.AddComponent<ParticleSystem>();
            return lGo;
        }

        /// <summary>UIHud with its objects in UIObjIDs order (given back), the menu buttons wired to OnButtonPress, the in-game menu and the options panel.</summary>
        internal static GameObject[] Hud(Transform pCanvas, PanelFadeToBlack pFader)
        {
            GameObject lGo = Build.Ui("Hud", pCanvas, 0f, 480f, 1920f, 120f);
            UIHud lHud = lGo.AddComponent<UIHud>();
            lHud.LevelFader = pFader;
            // Anchored y 700 is above a 1080 canvas's top edge at 540, and y 480 is the bar's
            // resting place just inside it.
            lHud.PosStart = new Vector2(0f, 700f);
            lHud.PosEnd = new Vector2(0f, 480f);
            lHud.TileSprite = Build.Blank("TileIcon");
            lHud.StarEssenceSprite = Build.Blank("StarEssenceIcon");
            Transform lT = lGo.transform;
            // 33 slots filled out of order. Slot 13 is never assigned and stays null.
            GameObject[] lObjs = new GameObject[33];
            lObjs[0] = Build.Text("TextMovesLeft", lT, "", -700f, 20f).gameObject;
            lObjs[1] = Build.Text("TextMovesLeftNo", lT, "", -700f, -20f).gameObject;
            string[] lRes = { "TextGoldLeftNo", "TextIronLeftNo", "TextWoodLeftNo", "TextStoneLeftNo" };
            for (int i = 0; i < 4; i++)
            {
                // Resource panels sit at x -200, -50, 100 and 250. For example, i = 2 makes
                // "PanelRes3" in slot 21, its wood text in slot 4, its image in slot 17 and its
                // tick in slot 28.
                lObjs[19 + i] = Build.Ui("PanelRes" + (i + 1), lT, -200f + 150f * i, 0f);
                lObjs[19 + i].AddComponent<CanvasGroup>();
                lObjs[2 + i] = Build.Text(lRes[i], lObjs[19 + i].transform, "", 0f, -30f).gameObject;
                lObjs[15 + i] = Build.Ui("ImgResource" + (i + 1), lObjs[19 + i].transform, 0f, 10f, 48f, 48f);
                Build.Image(lObjs[15 + i]);
                lObjs[26 + i] = Build.Ui("ImgTick" + (i + 1), lObjs[19 + i].transform, 30f, 10f, 32f, 32f);
                Build.Image(lObjs[26 + i], "Tick");
                lObjs[26 + i].AddComponent<CanvasGroup>();
            }
            lObjs[6] = Build.Text("TextScoreNo", lT, "0", 600f, 0f).gameObject;
            lObjs[7] = Build.Ui("ImageScoreBG", lT, 600f, -40f, 300f, 20f);
            Build.Image(lObjs[7], "StarBar");
            for (int i = 0; i < 3; i++)
            {
                // Three stars, children of the score bar, at x -100, 0 and 100 along it.
                lObjs[23 + i] = Build.Ui("ImgStar" + (i + 1), lObjs[7].transform, -100f + 100f * i, 0f, 32f, 32f);
                Build.Image(lObjs[23 + i], "Star");
            }
            // Only the first three resource panels (slots 19 to 21) get particles, which go into
            // slots 30 to 32.
            for (int i = 0; i < 3; i++) { lObjs[30 + i] = Particles("Res" + (i + 1) + "Particle", lObjs[19 + i].transform); }
            // The menu button at x 850 passes 8, which is its own slot; the three menu buttons
            // below pass 9 to 11, which are theirs.
            lObjs[8] = Build.Button("ButtonMenu", lT, () => lHud.OnButtonPress(8), 850f, 0f).gameObject;

            // The in-game menu is a sibling of the HUD under the canvas, not a child of it. It
            // starts transparent and, after the buttons are added, inactive.
            GameObject lMenu = Build.Ui("PanelInGameMenu", pCanvas, 0f, 0f, 1920f, 1080f);
            lMenu.AddComponent<CanvasGroup>().alpha = 0f;
            UIInGameMenu lInGame = lMenu.AddComponent<UIInGameMenu>();
            GameObject lDialog = Build.Ui("InGameMenuDialog", lMenu.transform, 0f, 0f, 600f, 500f);
            Build.Image(lDialog, "MenuDialog");
            lInGame.mUIObjects = new GameObject[] { lDialog };
            // The buttons live inside the menu dialog, but their clicks go to the HUD's handler.
            // Resume is at the top (y 150), Options in the middle and Stop Playing at the bottom.
            lObjs[9] = Build.Button("ButtonStopPlaying", lDialog.transform, () => lHud.OnButtonPress(9), 0f, -150f).gameObject;
            lObjs[10] = Build.Button("ButtonOptions", lDialog.transform, () => lHud.OnButtonPress(10), 0f, 0f).gameObject;
            lObjs[11] = Build.Button("ButtonResume", lDialog.transform, () => lHud.OnButtonPress(11), 0f, 150f).gameObject;
            lObjs[12] = lMenu;
            lMenu.SetActive(false);
            // The options panel is made under the canvas and takes slot 14.
            lObjs[14] = Prefabs.OptionsPanel(pCanvas).gameObject;
            lHud.UIObjs = lObjs;
            return lObjs;
        }

        /// <summary>UIWinDialog with its objects in UIIDs order, the trophy and door panels; a click on it goes to OnClick.</summary>
        internal static GameObject WinDialog(Transform pCanvas)
        {
            GameObject lGo = Build.Ui("WinDialog", pCanvas, 0f, 0f, 1920f, 1080f);
            lGo.AddComponent<CanvasGroup>().alpha = 0f;
            UIWinDialog lWin = lGo.AddComponent<UIWinDialog>();
            GameObject lMain = Build.Ui("WinMainDialog", lGo.transform, 0f, 0f, 900f, 700f);
            Build.Image(lMain, "WinDialog");
            Transform lT = lMain.transform;
            // 22 slots, all filled: slot 0 is the main dialog and slot 21 is the OK button.
            GameObject[] lObjs = new GameObject[22];
            // Entry 0 is null and unused because the loop starts at 1. For example, i = 1 puts
            // "WinScore" at x -120 and i = 5 puts "GoldNum" at x 200. The resource order here
            // (wood, iron, stone, gold) differs from the HUD's (gold, iron, wood, stone).
            string[] lTexts = { null, "WinScore", "WoodNum", "IronNum", "StoneNum", "GoldNum" };
            for (int i = 1; i <= 5; i++) { lObjs[i] = Build.Text(lTexts[i], lT, "0", -200f + 80f * i, -100f).gameObject; }
            lObjs[0] = lMain;
            lObjs[6] = Build.Ui("StarBase", lT, 0f, 200f);
            string[] lImgs = { "WoodImg", "IronImg", "StoneImg", "GoldImg" };
            // Resource images at x -120, -40, 40 and 120, 50 px below the dialog's centre.
            for (int i = 0; i < 4; i++) { lObjs[7 + i] = Build.Ui(lImgs[i], lT, -120f + 80f * i, -50f, 48f, 48f); Build.Image(lObjs[7 + i], lImgs[i]); }
            lObjs[11] = Build.Text("TextScore", lT, "", 0f, -150f).gameObject;
            lObjs[12] = Build.Text("TextTitle", lT, "", 0f, 300f).gameObject;
            // Two glow images share (0, 200) with the stars. The first is made before the stars
            // and the second after them, so in sibling order one sits behind the stars and one
            // above.
            lObjs[13] = Build.Ui("ImgBgStar1", lT, 0f, 200f);
            Build.Image(lObjs[13], "StarGlow");
            for (int i = 0; i < 3; i++)
            {
                lObjs[14 + i] = Build.Ui("WinStar" + (i + 1), lT, -150f + 150f * i, 200f, 96f, 96f);
                Build.Image(lObjs[14 + i], "Star");
                // Each star starts invisible through its own CanvasGroup.
                lObjs[14 + i].AddComponent<CanvasGroup>().alpha = 0f;
            }
            lObjs[17] = Build.Ui("ImgBgStar2", lT, 0f, 200f);
            Build.Image(lObjs[17], "StarGlow");
            lObjs[18] = Particles("PsysTrophyStars", lT);
            lObjs[19] = TrophyPanel(lT);
            lObjs[20] = DoorPanel(lT);
            // This button passes 0, not its slot number 21.
            lObjs[21] = Build.Button("WinButtonOK", lT, () => lWin.OnClick(0), 0f, -280f).gameObject;
            lWin.mUIObjects = lObjs;
            // The win dialog starts transparent and inactive, like the lose dialog.
            lGo.SetActive(false);
            return lGo;
        }

        internal static GameObject TrophyPanel(Transform pParent)
        {
            // The trophy panel keeps its CanvasGroup's default alpha and stays active. The door
            // panel below starts at alpha 0 and inactive.
            GameObject lGo = Build.Ui("TrophyPanel", pParent, 0f, 0f, 600f, 400f);
            lGo.AddComponent<CanvasGroup>();
            UIWinDialogPanelTrophy lTrophy = lGo.AddComponent<UIWinDialogPanelTrophy>();
            lTrophy.ObjPanelBase = lGo;
            lTrophy.ObjParticleSystem = Particles("TrophyParticles", lGo.transform);
            // The fade component's only UI object is the panel itself.
            lGo.AddComponent<FadeCanvasGroupPanel>().mUIObjects = new GameObject[] { lGo };
            return lGo;
        }

        internal static GameObject DoorPanel(Transform pParent)
        {
            GameObject lGo = Build.Ui("DoorPanel", pParent, 0f, 0f, 600f, 400f);
            lGo.AddComponent<CanvasGroup>().alpha = 0f;
            UIWindialogPanelDoor lDoor = lGo.AddComponent<UIWindialogPanelDoor>();
            lDoor.ObjPanelBase = lGo;
            Transform lT = lGo.transform;
            lDoor.ObjLock = ImageChild("DoorLock", lT);
            lDoor.ObjLockUnlocked = ImageChild("DoorLockUnlocked", lT);
            lDoor.ObjLockGlow = ImageChild("DoorLockGlow", lT);
            lDoor.ObjFiller = ImageChild("DoorFill", lT);
            lDoor.ObjFillerHiLight = ImageChild("DoorFillHighlight", lT);
            lDoor.ObjFillerCollide = ImageChild("DoorFillCollide", lT);
            lDoor.ObjAnimStart = ImageChild("StarEssenceStart", lT);
            // The collision prefab has only a RectTransform and no other component.
            lDoor.PrefabStarEssenceCollision = Build.Prefab("StarEssenceCollision", true);
            lGo.AddComponent<FadeCanvasGroupPanel>().mUIObjects = new GameObject[] { lGo };
            lGo.SetActive(false);
            return lGo;
        }

        internal static GameObject ImageChild(string pName, Transform pParent)
        {
            // A 64 by 64 image at its parent's centre, showing the cached blank sprite of its own
            // name.
            GameObject lGo = Build.Ui(pName, pParent, 0f, 0f, 64f, 64f);
            Build.Image(lGo, pName);
            return lGo;
        }

        /// <summary>UILoseDialog: background image, text background, title.</summary>
        internal static GameObject LoseDialog(Transform pCanvas)
        {
            GameObject lGo = Build.Ui("LoseDialog", pCanvas, 0f, 0f, 1920f, 1080f);
            lGo.AddComponent<CanvasGroup>().alpha = 0f;
            UILoseDialog lLose = lGo.AddComponent<UILoseDialog>();
            // The background comes from ImageChild, so it is only 64 by 64 even though the dialog
            // root is full screen.
            GameObject lBg = ImageChild("LoseBG", lGo.transform);
            GameObject lTextBg = Build.Ui("LoseTextBG", lGo.transform, 0f, 0f, 800f, 200f);
            GameObject lTitle = Build.Ui("LoseTitle", lTextBg.transform, 0f, 0f, 800f, 100f);
            // A UGUI TextMeshPro component, a child of the text background.
            lTitle.AddComponent<TextMeshProUGUI>();
            lLose.mUIObjects = new GameObject[] { lBg, lTextBg, lTitle };
            lGo.SetActive(false);
            return lGo;
        }

        /// <summary>
        /// The objects TutorialScript looks up when "Game" starts: the winning-condition panel and "TutorialUIElements", whose
        /// start help (hidden until a level shows it) has the done button that ends it; each tip's SkipHelp toggle skips all help.
        /// </summary>
        internal static void Tutorial(Transform pCanvas)
        {
            // This panel goes straight under the canvas; every other tutorial object goes under
            // "TutorialUIElements".
            TutorialPanel("WinningCondHelpPanel", pCanvas);
            GameObject lElements = Build.Ui("TutorialUIElements", pCanvas, 0f, 0f, 1920f, 1080f);
            Transform lT = lElements.transform;
            TutorialPanel("MakeMatchPanels", lT);
            // The indicator and its glow are plain-Transform world objects with sprites, placed
            // under a UI parent.
            GameObject lIndicator = Build.Go("Indicator", lT);
            lIndicator.AddComponent<SpriteRenderer>();
            Build.Go("IndicatorGlow", lIndicator.transform).AddComponent<SpriteRenderer>();
            TutorialPanel("TutorialPanels", lT);
            TutorialPanel("PowTutPanels", lT);
            GameObject lHelpBg = ImageChild("Panel_HelpBG", lT);
            lHelpBg.AddComponent<CanvasGroup>();
            // The done button calls the static TutorialScript.FinishStartHelp directly; no
            // instance is needed.
            Build.Button("HelpDoneButton", lHelpBg.transform, TutorialScript.FinishStartHelp, 0f, -400f);
            // The help background is deactivated after its button exists, so it starts hidden.
            lHelpBg.SetActive(false);
        }

        internal static void TutorialPanel(string pName, Transform pParent)
        {
            // Every tutorial panel is 800 by 200 at y -300, transparent at first, and has its own
            // title, description and skip toggle.
            GameObject lGo = Build.Ui(pName, pParent, 0f, -300f, 800f, 200f);
            lGo.AddComponent<CanvasGroup>().alpha = 0f;
            TutorialInGamePanel lPanel = lGo.AddComponent<TutorialInGamePanel>();
            lPanel.TextTitle = Build.Text("Title", lGo.transform, "", 0f, 60f);
            lPanel.TextDescription = Build.Text("Description", lGo.transform, "", 0f, 0f);
            // A 40 by 40 toggle in no group.
            lPanel.SkipHelpToggle = Build.Ui("SkipHelp", lGo.transform, 0f, -70f, 40f, 40f).AddComponent<Toggle>();
            // The bool is ignored, so switching the toggle on or off calls SkipAllHelpToggle
            // either way.
            lPanel.SkipHelpToggle.onValueChanged.AddListener(pOn => lPanel.SkipAllHelpToggle());
        }
    }
}
