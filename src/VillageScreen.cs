/*
 * Runs the village hub screen. On start it fades up from black and copies the saved resource
 * totals. It sets each building's sprite from its saved repair level, then either plays the next
 * story cut-scene or slides in the top menu panel and allows repairs. Hover events from buildings
 * arrive through GameEventManagerIc, highlight the building and open TowerRepairPanel with its
 * price; a repair click spends the resources, raises the level, saves and redraws the buildings.
 * Each frame, Update keeps the village music going and moves the four resource counters toward the
 * saved totals, with a looped tick while they move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VillageScreen : MonoBehaviour
{
    /// <summary>
    /// Indexes into mUIElements; each constant must match the slot order of that array as set on
    /// the component.
    /// </summary>
    public class UIIDs
    {
        public const int MainMenuBtn         = 0;
        public const int AchievementsBtn     = 1;
        public const int MapBtn              = 2;
        public const int RepairPanel         = 3;
        public const int VillageMenuPanel    = 4;
        public const int FadeToBlackPanel    = 5;
        public const int AchievementsPanel   = 6;
        public const int GoldCountText       = 7;
        public const int IronCountText       = 8;
        public const int WoodCountText       = 9;
        public const int StoneCountText      = 10;
        public const int PlayBtn             = 11;
        public const int PanelStory          = 12;
        public const int PanelVillageBase    = 13;
        public const int LevelInfoPanel      = 14;
        public const int StartBtn            = 15;
        public const int ParticleSystemRepair= 16;
        public const int ParticleOverlay     = 17;
    }

    public GameObject[] mUIElements;
    /// <summary>
    /// Building objects in the same order as the saved repair levels, the tower repair data and
    /// both repair-level sprite arrays; a building's position in this array is the building ID used
    /// throughout.
    /// </summary>
    public GameObject[] mVillageBuildings;
    /// <summary>
    /// One sprite per building for repair level 0 and one for level 1; from level 2 up,
    /// SpriteTransparent is used instead.
    /// </summary>
    public Sprite[] RepairLevelZeroImages;
    public Sprite[] RepairLevelOneImages;
    public Sprite SpriteTransparent;

    /// <summary>
    /// Only the y values are used: entering slides the menu panel to mPosEnd.y, and leaving slides
    /// this object to mPosStart.y.
    /// </summary>
    public Vector2 mPosStart;
    public Vector2 mPosEnd;

    /// <summary>
    /// Each building's button object, filled by UpdateBuildings and tinted by the hover handler. It
    /// is sized from RepairLevelOneImages.Length, so that array needs at least one entry per
    /// building.
    /// </summary>
    private GameObject[] aCurrentImages;
    /// <summary>
    /// Reloaded from TowerRepairManager in UpdateBuildings and DisplayRepairPanel;
    /// OnClickRepairButton searches it by mBuildingID.
    /// </summary>
    private List<TowerRepairManager.TowerRepairData> aTowerRepairData;
    /// <summary>
    /// Gold, iron, wood and stone, in that order. Start overwrites these with the first four saved
    /// counts.
    /// </summary>
    private int[] mPlrResourcesCount = { 10, 20, 15, 25 };
    /// <summary>
    /// Seconds the menu panel has been active since VillageMenuPanelEntry reset this; counters
    /// start animating once it reaches mWaitLimit (1 s).
    /// </summary>
    private float mWaitTime     = 0;
    private float mWaitLimit    = 1f;
    /// <summary>
    /// Last saved total seen for each resource. Because these start at 0, the first UpdateResources
    /// call counts every non-zero total up from 0.
    /// </summary>
    private int mGoldCurCount   = 0;
    private int mIronCurCount   = 0;
    private int mWoodCurCount   = 0;
    private int mStoneCurCount  = 0;
    /// <summary>
    /// Per-second step for each counter. It is set to the whole gap between the shown and saved
    /// value whenever the save changes, so a counter closes the gap in about one second.
    /// </summary>
    private int mGoldDiffCount  = 0;
    private int mIronDiffCount  = 0;
    private int mWoodDiffCount  = 0;
    private int mStoneDiffCount = 0;

    /// <summary>
    /// Value drawn on screen for each resource, kept as a float so it can move by fractions each
    /// frame, and truncated to int when displayed.
    /// </summary>
    private float mGoldShownCount  = 0;
    private float mIronShownCount  = 0;
    private float mWoodShownCount  = 0;
    private float mStoneShownCount = 0;

    // Timer for playing audio
    private float mPlayingCounter  = 0;
    /// <summary>
    /// Handle of the looped tick sound; non-null means the loop is playing, so it is started once
    /// and stopped once.
    /// </summary>
    private AudioSource mCounterUpdateSfx;

    /// <summary>
    /// Counts mouse-enter events; the first one received is ignored by the handler.
    /// </summary>
    private int mMouseOverCount  = 0;
    /// <summary>
    /// Building whose highlight is currently raised; -1 until the first handled hover.
    /// </summary>
    private int aPrevBuildingIx  = -1;
    /// <summary>
    /// Set in Awake so the static AllowShowingRepairPanel can reach the screen; the last
    /// VillageScreen to wake wins.
    /// </summary>
    private static VillageScreen _mInstance = null;

    /// <summary>
    /// Hover and click both stay inert until AllowShowingRepairPanel(true) is called: at Start when
    /// no story plays, otherwise when the story ends.
    /// </summary>
    private bool mAllowDisplayRepairPanel = false;

    // Cut-scenes
    private Cutscenes mCutsceneScript = null;

    // -------------------------------------------------------------------------

    private void Awake()
    {
        _mInstance = this;
    }

    // -------------------------------------------------------------------------

    // Use this for initialization
    void Start ()
    {
        // Subscribed first so building hover events are caught from the start; OnDestroy
        // unsubscribes.
        AddEventHandlers();

        aCurrentImages = new GameObject[RepairLevelOneImages.Length];

        // Fade to Black Panel Toggle
        float fadeTimer = 0.5f;
        // The black panel is switched on and faded out over 0.5 s. fadeTimer also drives the later
        // delays: the menu panel waits 0.6 s and the base animation 0.25 s.
        mUIElements[UIIDs.FadeToBlackPanel].SetActive(true);
        mUIElements[UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(
            false,      // Fade out 
            fadeTimer,  // Fade Timer
            0.001f      // Fade Delay
        );

        // Load player resources
        PlayStatsIc playerStats = GameManagerIc.GetPlayStats();
        // Copies as many saved totals as this array holds (four), so the save needs at least four
        // entries.
        for (int i = 0; i < mPlrResourcesCount.Length; ++i)
        {
            mPlrResourcesCount[i] = playerStats.mPlrSaveData.mResources[i];
        }

        // Must run after aCurrentImages is allocated, since it fills that array.
        UpdateBuildings();

        // Handle showing the cut scenes.
        mCutsceneScript = mUIElements[UIIDs.PanelStory].GetComponent<Cutscenes>();
        // A cut-scene plays when the current level equals ten times the saved cut-scene index
        // (index 2 at level 20), or when the game-ending flag is set.
        int level = GameManagerIc.GetCurrentLevel();
        bool runVillageScreenSlideIn = false;
        if (level == playerStats.mPlrSaveData.mCutsceneIx * 10 || playerStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene)
        {
            mUIElements[UIIDs.PanelStory].SetActive(true);
            VillageStoryPanel.FadeDialog(
                true,       // Fade to In
                0.3f,       // Fade Timer
                0.1f        // Fade Delay
            );
            // The index is advanced and the ending flag cleared straight away and saved, so the
            // same scene is not shown again on the next visit.
            mCutsceneScript.InitiateCutScene(playerStats.mPlrSaveData.mCutsceneIx);
            playerStats.mPlrSaveData.mCutsceneIx++;
            playerStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene = false;

            // Save the game
            SaveGameManager.SetSaveData(playerStats.mPlrSaveData);
            SaveGameManager.Save();

            runVillageScreenSlideIn = true;
        }
        else
        {
            // The menu slides in 0.1 s after the black fade finishes.
            VillageMenuPanelEntry( // Slide in the menu panel at the top
                true,               // Fade in
                0.3f,               // Fade Timer
                (fadeTimer + 0.1f)  // Fade Delay
            );
            // No story to play, so the buildings can be repaired at once.
            AllowShowingRepairPanel(true);
        }
        
        // Show the village screen normally if
        // 1. There's no cut scene
        // 2. or one that doesn't require the screen to slide in
        if (level > 0 || !runVillageScreenSlideIn)
        {
            // Fade In Village Buildings
            for (int i = 0; i < mVillageBuildings.Length; ++i)
            {
                // Buildings fade in one after another, with a delay of 0.25 s plus 0.1 s per
                // index, so the fourth building (i = 3) starts at 0.55 s. This block is skipped
                // only when a cut-scene plays at level 0 or below.
                VillageBuilding building = mVillageBuildings[i].GetComponentInChildren<VillageBuilding>();
                building.FadeInfoPanel(
                    true,           // Fade in
                    0.3f,           // Fade Timer
                    (fadeTimer / 2.0f) + (0.1f * i) // Fade Delay
                );
            }

            // Animate the Main Base
            mUIElements[UIIDs.PanelVillageBase].GetComponent<Transform>().localScale = new Vector3(1.1f, 1.1f, 1f);
            // The base starts at 110% and shrinks back to normal size over 0.5 s, after a 0.25 s
            // delay.
            RectTransform villageBaseRect = mUIElements[UIIDs.PanelVillageBase].GetComponent<RectTransform>();
            LeanTween.scale(villageBaseRect, new Vector3(1, 1, 1), 0.5f).setDelay(fadeTimer / 2.0f);

            // Activate Particle Overlay System
            UnityEngine.UI.Extensions.UIParticleSystem overlayParts = mUIElements[UIIDs.ParticleOverlay].GetComponent<UnityEngine.UI.Extensions.UIParticleSystem>();
            overlayParts.Play();
        }

        // Calls Fade with the flag set to true on the last game track and on the menu, map and
        // victory tracks, over 0.5 s; Update passes false when it brings in the village track.
        AudioManager.Fade(playerStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true, 0f);
        AudioManager.Fade("menu", 0.5f, true, 0f);
        AudioManager.Fade("map", 0.5f, true, 0f);
        AudioManager.Fade("VictoryMusic", 0.5f, true, 0f);
    }

    // -------------------------------------------------------------------------

    private void OnDestroy()
    {
        // Unsubscribes the hover handlers and stops the looped counter tick, so neither outlives
        // the screen.
        RemoveEventHandlers();
        AudioManager.StopMusicSfx("sfx_score_scroll");
    }

    // -------------------------------------------------------------------------

    // Update is called once per frame
    void Update()
    {
        // Village Screen Music
        if (!mCutsceneScript.CutsceneRunning() && !AudioManager.IsPlaying("village"))
        {
            // Start Playing Village Music on repeat
            mPlayingCounter -= Time.deltaTime;
            // mPlayingCounter only runs down while the village track is silent and no cut-scene
            // runs. It starts at 0, so music begins on the first such frame; after each stop, 20 s
            // of silence pass before it is started again.
            if (mPlayingCounter <= 0f)
            {
                AudioManager.PlayMusic("village");
                AudioManager.Fade("village", 0.5f, false, 0f);
                mPlayingCounter = 20f;
            }
        }

        // Update Resource values
        if (mUIElements[UIIDs.VillageMenuPanel].activeSelf)
        {
            // Counters wait mWaitLimit seconds after the menu panel appears, then update every
            // frame while it stays active.
            if (mWaitTime < mWaitLimit)
            {
                mWaitTime += Time.deltaTime;
            }
            else
            {
                UpdateResources(); 
            }
        }

        if (Input.GetKeyDown(KeyCode.F1))
        {
            // F1 saves a screenshot at any time on this screen.
            GenMiscHelpers.TakeScreenshot("AngkorRunefall");
        }
    }
    
    // -------------------------------------------------------------------------

    public void OnButtonPress(int pButtonID)
    {
        // Every button plays the click; an ID that matches no branch does nothing more.
        AudioManager.PlaySfx("ui_button_click_big");
        if (pButtonID == UIIDs.MainMenuBtn)
        {
            // Fade to black then go back to the main menu.
            mUIElements[UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(
                true,   // Fade in
                0.3f,   // Fade Timmer
                0.2f    // Fade Delay
            );
            // The black fade takes a 0.2 s delay plus 0.3 s, so the scene switch queued after 0.5
            // s happens once the screen is fully dark.
            StartCoroutine( EnqueueSceneSwitchDelayed("MainMenu", 0.5f) );
        }
        else if (pButtonID == UIIDs.AchievementsBtn)
        {
            mUIElements[UIIDs.AchievementsPanel].GetComponent<PanelAchievements>().Fade(
                true,   // Fade in
                0.3f,   // Fade Timmer
                0.2f    // Fade Delay
            );
        }
        else if (pButtonID == UIIDs.MapBtn)
        {
            // Fade to black then go to the level map.
            mUIElements[UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(
                true,   // Fade in
                0.3f,   // Fade Timmer
                0.2f    // Fade Delay
            );
            StartCoroutine( EnqueueSceneSwitchDelayed("LevelMap", 0.5f) );
        }
        else if (pButtonID == UIIDs.PlayBtn)
        {
            mUIElements[UIIDs.LevelInfoPanel].SetActive(true);
        }
        else if (pButtonID == UIIDs.StartBtn)
        {
            // Fade to black then go to the game.
            mUIElements[UIIDs.FadeToBlackPanel].GetComponent<PanelFadeToBlack>().Fade(
                true,   // Fade in
                0.3f,   // Fade Timmer
                0.2f    // Fade Delay
            );
            StartCoroutine( EnqueueSceneSwitchDelayed("Game", 0.5f) );

            // The level info panel fades out at once while the screen darkens.
            mUIElements[UIIDs.LevelInfoPanel].GetComponent<LevelInfoPanel>().Fade(
                false,   // Fade out
                0.2f,   // Fade Timmer
                0f      // Fade Delay
            );
        }
    }

    // Cut-scenes
    public void ActivateLevelStatsPanel()
    {
        // Same action as the Play button branch of OnButtonPress.
        mUIElements[UIIDs.LevelInfoPanel].SetActive(true);
    }

    // -------------------------------------------------------------------------

    public void OnClickTowerBuilding(int pBuildingID, string pBuildingName)
    {
        AudioManager.PlaySfx("ui_button_click_big");
        // Goes through the same gate as hovering, so clicks do nothing until repairs are allowed.
        DisplayRepairPanel(pBuildingID, pBuildingName);
    }

    // -------------------------------------------------------------------------

    public void OnClickRepairButton(int pBuildingID, long[] pResourcesCount)
    {
        // The repair level is bumped at the matching entry's list position. Costs are deducted
        // from the save and mirrored into mPlrResourcesCount so the next panel sees the new
        // totals. Only the resources in pResourcesCount are spent.
        PlayStatsIc playerStats = GameManagerIc.GetPlayStats();
        // Only the first entry whose mBuildingID matches is repaired, and its list position
        // selects the repair level to increment. If none matches, nothing is spent, but the panel
        // is still hidden, the save written and the buildings redrawn.
        for (int towerIx = 0; towerIx < aTowerRepairData.Count; ++towerIx)
        {
            if (aTowerRepairData[towerIx].mBuildingID == pBuildingID)
            {
                playerStats.mPlrSaveData.mBuildingsRepairLevel[towerIx]++;
                // Costs arrive as long and are cast to int before subtracting; pResourcesCount
                // must be no longer than the saved resource list or mPlrResourcesCount.
                for (int i = 0; i < pResourcesCount.Length; ++i)
                {
                    playerStats.mPlrSaveData.mResources[i] -= (int)pResourcesCount[i];
                    mPlrResourcesCount[i] = playerStats.mPlrSaveData.mResources[i];
                }

                AudioManager.PlaySfx("sfx_MagicBuildingRepair");
                AudioManager.PlaySfx("ui_button_click_big");
                break;
            }
        }

        // Hide Repair Panel
        mUIElements[UIIDs.RepairPanel].GetComponent<TowerRepairPanel>().Fade(
            false,  // Fade in
            0.3f,   // Fade Timmer
            0.2f    // Fade Delay
        );

        // Display Repair Particles
        mVillageBuildings[pBuildingID].GetComponentInChildren<VillageBuilding>().ShowRepairParticles();

        // Save the game
        SaveGameManager.SetSaveData(playerStats.mPlrSaveData);
        // Saving before UpdateBuildings means the sprites are drawn from the new repair level. The
        // lower totals reach the counters on the next UpdateResources, which counts them down.
        SaveGameManager.Save();

        // Update Buildings
        UpdateBuildings();
    }

    // -------------------------------------------------------------------------

    private IEnumerator EnqueueSceneSwitchDelayed(string pSceneToSwitchTo, float pDelay)
    {
        yield return new WaitForSeconds(pDelay);
        // The game scene is entered through a BeginGame event (with 0.2); every other scene goes
        // through EnqueueSceneSwitch, with the name wrapped in an object array.
        if (pSceneToSwitchTo == "Game")
        {
            GameEventManagerIc.EnqueueEvent("BeginGame", 0.2f);
        }
        else
        {
            GameEventManagerIc.EnqueueEvent("EnqueueSceneSwitch", new object[] { pSceneToSwitchTo });
        }
    }

    // -------------------------------------------------------------------------

    private void DisplayRepairPanel(int pBuildingID, string pBuildingName)
    {
        if (!mAllowDisplayRepairPanel)
        {
            return;
        }

        // Reloaded so the prices and names shown come from the manager's latest data.
        aTowerRepairData = TowerRepairManager.GetTowerRepairData();

        PlayStatsIc playerStats = GameManagerIc.GetPlayStats();
        // The building ID indexes the saved repair levels, the building objects and the tower data
        // alike.
        int repairLevel = playerStats.mPlrSaveData.mBuildingsRepairLevel[pBuildingID];

        RectTransform repairPanelRect = mUIElements[UIIDs.RepairPanel].GetComponent<RectTransform>();
        RectTransform villageBuildingRect = mVillageBuildings[pBuildingID].GetComponent<RectTransform>();

        // Recenter to the building.
        repairPanelRect.anchoredPosition = villageBuildingRect.anchoredPosition;

        // Fade in the repair panel.
        TowerRepairPanel panel = mUIElements[UIIDs.RepairPanel].GetComponent<TowerRepairPanel>();
        panel.Fade(
                true,   // Fade in
                0.2f,   // Fade timer
                0.1f    // Fade Delay
            );

        // Set the repair price
        long[] aResourcesNeeded = {99999, 99999, 99999, 99999};
        // Prices exist only for levels 0 and 1; at level 2 or above, each of the four entries
        // keeps its initial value. The order is gold, iron, wood, stone, matching
        // mPlrResourcesCount.
        if ( repairLevel < 2 )
        {
            aResourcesNeeded[0] = aTowerRepairData[pBuildingID].mGoldRequired[repairLevel];
            aResourcesNeeded[1] = aTowerRepairData[pBuildingID].mIronRequired[repairLevel];
            aResourcesNeeded[2] = aTowerRepairData[pBuildingID].mWoodRequired[repairLevel];
            aResourcesNeeded[3] = aTowerRepairData[pBuildingID].mStoneRequired[repairLevel];
        }

        // Retrieve
        string lBuildingNameTranslated = I2.Loc.LocalizationManager.GetTranslation(aTowerRepairData[pBuildingID].mBuildingName);
        // Gets the translated name, level, price and current totals; its result decides whether a
        // click handler is attached below.
        bool isAbleToRepairIfClicked = panel.LoadRepairData(
            lBuildingNameTranslated, 
            repairLevel, 
            aResourcesNeeded,
            mPlrResourcesCount);

        if (isAbleToRepairIfClicked)
        {
            // Attach on click event
            panel.RepairButton.onClick.RemoveAllListeners();
            // Old listeners are cleared first so repeated hovers don't stack handlers. The lambda
            // captures this building ID and this price array, which OnClickRepairButton then
            // deducts.
            panel.RepairButton.onClick.AddListener(() => 
            { 
                OnClickRepairButton(pBuildingID, aResourcesNeeded);
            });
        }
    }
    
    // -------------------------------------------------------------------------

    private void UpdateBuildings()
    {
        // Data is reloaded here because the loop below may write building names back into it.
        aTowerRepairData = TowerRepairManager.GetTowerRepairData();

        PlayStatsIc playerStats = GameManagerIc.GetPlayStats();

        bool saveDataChanged = false;
        // A save without repair levels gets an empty list, and the loop below pads it with level 0
        // until there is one per building; the save is written only if either of these happened.
        if (playerStats.mPlrSaveData.mBuildingsRepairLevel == null)
        {
            playerStats.mPlrSaveData.mBuildingsRepairLevel = new List<int>();
            saveDataChanged = true;
        }

        // Kludge patch for new building data.
        for (int i = playerStats.mPlrSaveData.mBuildingsRepairLevel.Count; i < mVillageBuildings.Length; ++i)
        {
            playerStats.mPlrSaveData.mBuildingsRepairLevel.Add(0);
            saveDataChanged = true;
        }

        if (saveDataChanged)
        {
            SaveGameManager.SetSaveData(playerStats.mPlrSaveData);
            SaveGameManager.Save();
        }

        int index = 0;
        // index walks the buildings in array order, so the saved levels, both sprite arrays,
        // aCurrentImages and aTowerRepairData all need at least as many entries as
        // mVillageBuildings.
        foreach(GameObject lGameObjBuilding in mVillageBuildings)
        {
            VillageBuilding script   = lGameObjBuilding.GetComponentInChildren<VillageBuilding>();
            Image buildingImageComponent  = lGameObjBuilding.GetComponent<Image>();

            int buildingRepairLevel = playerStats.mPlrSaveData.mBuildingsRepairLevel[index];
            
            // Update the variables and images.
            script.RepairLevel = buildingRepairLevel;
            // Levels 0 and 1 use that building's own sprite, and level 2 and above the transparent
            // one; a negative level leaves the current sprite in place.
            if (buildingRepairLevel == 0)
            {
                buildingImageComponent.sprite = RepairLevelZeroImages[index];
            }
            else if (buildingRepairLevel == 1)
            {
                buildingImageComponent.sprite = RepairLevelOneImages[index];
            }
            else if (buildingRepairLevel >= 2)
            {
                buildingImageComponent.sprite = SpriteTransparent;
            }
            // The button copies the building's size and sprite, so it covers the same area with
            // the same image.
            script.BuildingButton.GetComponent<RectTransform>().sizeDelta = lGameObjBuilding.GetComponent<RectTransform>().sizeDelta;
            script.BuildingButton.image.overrideSprite = buildingImageComponent.sprite;

            aCurrentImages[index]   = script.BuildingButton.gameObject;

            string buildingName     = lGameObjBuilding.name;

            // Initialize building names
            if (aTowerRepairData[index].mBuildingName == string.Empty)
            {
                // An empty name falls back to the GameObject name, which DisplayRepairPanel then
                // passes to the localizer as the key.
                aTowerRepairData[index].mBuildingName = buildingName;
            }

            ++index;
        }
    }

    // -------------------------------------------------------------------------

    private void UpdateResources()
    {
        // Runs every frame while the menu panel is active and its wait has passed. For each
        // resource it first notices a change in the save, then steps the shown value toward it;
        // the same pattern repeats for gold, iron, wood and stone.
        PlayStatsIc playerStats = GameManagerIc.GetPlayStats();
        Text goldCount  = mUIElements[UIIDs.GoldCountText].transform.GetComponentInChildren<Text>();
        Text ironCount  = mUIElements[UIIDs.IronCountText].transform.GetComponentInChildren<Text>();
        Text woodCount  = mUIElements[UIIDs.WoodCountText].transform.GetComponentInChildren<Text>();
        Text stoneCount = mUIElements[UIIDs.StoneCountText].transform.GetComponentInChildren<Text>();

        // Fixed at 1, so a Diff value is the whole gap, and the counter travels it in about one
        // second.
        float deltaTime = 1.0f; // Delta Time scale 

        bool resourceChanged = false;
        if (playerStats.mPlrSaveData.mResources[0] != mGoldCurCount)
        {
            mGoldCurCount   = playerStats.mPlrSaveData.mResources[0];
            mGoldDiffCount  = (int)((mGoldCurCount - mGoldShownCount) / deltaTime);

            // The counter text pops to 120% over 0.1 s and back 0.15 s later whenever a new total
            // arrives.
            LeanTween.scale(goldCount.rectTransform, new Vector3(1.2f, 1.2f, 1f), 0.1f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(goldCount.rectTransform, new Vector3(1f, 1f, 1f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
            resourceChanged = true;
        }
        if (mGoldShownCount != mGoldCurCount)
        {
            // Snaps to the target when the step is too small or has overshot. Example: shown 0 and
            // saved 100 give a step of 100 per second; once shown passes 100 (say 100.4), shown
            // exceeds the target with a step above 1, so it snaps to 100. Counting down from 100
            // to 40 (step -60) snaps once shown drops below 40. An upward gap under 2 snaps at
            // once.
            if ((mGoldShownCount < mGoldCurCount && mGoldDiffCount < 2) || 
                (mGoldShownCount > mGoldCurCount && mGoldDiffCount > 1))
            {
                mGoldShownCount = mGoldCurCount;
            }
            else
            {
                // The step is per second, scaled by this frame's time, so the speed does not
                // depend on frame rate.
                mGoldShownCount  += mGoldDiffCount * Time.deltaTime;
                resourceChanged = true;
            }
            // The text is only rewritten while the shown value differs from the target.
            goldCount.text   = ((int)mGoldShownCount).ToString();
        }

        // Same steps as gold, for iron in save slot 1.
        if (playerStats.mPlrSaveData.mResources[1] != mIronCurCount)
        {
            mIronCurCount   = playerStats.mPlrSaveData.mResources[1];
            mIronDiffCount  = (int)((mIronCurCount - mIronShownCount) / deltaTime);

            LeanTween.scale(ironCount.rectTransform, new Vector3(1.2f, 1.2f, 1f), 0.1f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(ironCount.rectTransform, new Vector3(1f, 1f, 1f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
            resourceChanged = true;
        }
        if (mIronShownCount != mIronCurCount)
        {
            if ((mIronShownCount < mIronCurCount && mIronDiffCount < 2) || 
                (mIronShownCount > mIronCurCount && mIronDiffCount > 1))
            {
                mIronShownCount = mIronCurCount;
            }
            else
            {
                mIronShownCount  += mIronDiffCount * Time.deltaTime;
                resourceChanged = true;
            }
            ironCount.text   = ((int)mIronShownCount).ToString();
        }

        // Same steps as gold, for wood in save slot 2.
        if (playerStats.mPlrSaveData.mResources[2] != mWoodCurCount)
        {
            mWoodCurCount   = playerStats.mPlrSaveData.mResources[2];
            mWoodDiffCount   = (int)((mWoodCurCount - mWoodShownCount) / deltaTime);

            LeanTween.scale(woodCount.rectTransform, new Vector3(1.2f, 1.2f, 1f), 0.1f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(woodCount.rectTransform, new Vector3(1f, 1f, 1f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
            resourceChanged = true;
        }
        if (mWoodShownCount != mWoodCurCount)
        {
            if ((mWoodShownCount < mWoodCurCount && mWoodDiffCount < 2) || 
                (mWoodShownCount > mWoodCurCount && mWoodDiffCount > 1))
            {
                mWoodShownCount = mWoodCurCount;
            }
            else
            {
                mWoodShownCount  += mWoodDiffCount * Time.deltaTime;
                resourceChanged = true;
            }
            woodCount.text   = ((int)mWoodShownCount).ToString();
        }

        // Same steps as gold, for stone in save slot 3.
        if (playerStats.mPlrSaveData.mResources[3] != mStoneCurCount)
        {
            mStoneCurCount   = playerStats.mPlrSaveData.mResources[3];
            mStoneDiffCount  = (int)((mStoneCurCount - mStoneShownCount) / deltaTime);

            LeanTween.scale(stoneCount.rectTransform, new Vector3(1.2f, 1.2f, 1f), 0.1f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(stoneCount.rectTransform, new Vector3(1f, 1f, 1f), 0.1f).setEase(LeanTweenType.easeInQuad).setDelay(0.15f);
            resourceChanged = true;
        }
        if (mStoneShownCount != mStoneCurCount)
        {
            if ((mStoneShownCount < mStoneCurCount && mStoneDiffCount < 2) || 
                (mStoneShownCount > mStoneCurCount && mStoneDiffCount > 1))
            {
                mStoneShownCount = mStoneCurCount;
            }
            else
            {
                mStoneShownCount += mStoneDiffCount * Time.deltaTime;
                resourceChanged = true;
            }
            stoneCount.text  = ((int)mStoneShownCount).ToString();
        }
        
        // Music Playing
        if (resourceChanged)
        {
            // The loop starts on the first frame with any change and stops on the first frame with
            // none, so it plays while any counter is moving.
            if (mCounterUpdateSfx == null)
            {
                mCounterUpdateSfx = AudioManager.PlaySfxLooped("sfx_score_scroll");
            }
        }
        else
        {
            if (mCounterUpdateSfx != null)
            {
                AudioManager.StopMusicSfx("sfx_score_scroll");
                mCounterUpdateSfx = null;
            }
        }
    }

    // -------------------------------------------------------------------------
    // Slide In / Out the Menu Panel
    // -------------------------------------------------------------------------
    public void VillageMenuPanelEntry(bool pFadeIn, float pTimer, float pDelay)
    {
        // The panel is switched on in both directions. On the way in, this object is also
        // activated, and the panel moves from its current x to mPosEnd.y over pTimer after pDelay.
        mUIElements[UIIDs.VillageMenuPanel].SetActive(true);

        // Back Panel
        if (pFadeIn)
        {
            gameObject.SetActive(true);
            RectTransform lRectTransform = mUIElements[UIIDs.VillageMenuPanel].GetComponent<RectTransform>();
            Vector2 lCurPos = lRectTransform.anchoredPosition;
            LeanTween.move(lRectTransform, new Vector3(lCurPos.x, mPosEnd.y, 0f), pTimer).setEase(LeanTweenType.easeOutQuad).setDelay(pDelay);
            AudioManager.PlaySfx("sfx_menu_bar_slides_in");
        }
        else
        {
            // The slide-out branch moves this object's own RectTransform, not the menu panel's, to
            // mPosStart.y.
            RectTransform lRectTransform = gameObject.GetComponent<RectTransform>();
            Vector2 lCurPos = lRectTransform.anchoredPosition;
            LeanTween.move(lRectTransform, new Vector3(lCurPos.x, mPosStart.y, 0f), pTimer).setEase(LeanTweenType.easeInQuad).setDelay(pDelay);
            AudioManager.PlaySfx("sfx_menu_bar_slides_in");
        }

        // Resets the counter wait, so resource counts start animating mWaitLimit seconds after
        // each call.
        mWaitTime = 0;
    }

    // -------------------------------------------------------------------------

    private void AddEventHandlers()
    {
        // Both events go to one handler that checks the event type. Each call wraps the same
        // method in a new delegate, and RemoveEventHandlers does the same to unsubscribe.
        GameEventManagerIc.AddHandler("VillageBuildingMouseEnter", new GameEventHandler(GameManagerEventHandler));
        GameEventManagerIc.AddHandler("VillageBuildingMouseLeave", new GameEventHandler(GameManagerEventHandler));
    }
    
    // -------------------------------------------------------------------------

    private void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("VillageBuildingMouseEnter", new GameEventHandler(GameManagerEventHandler));
        GameEventManagerIc.RemoveHandler("VillageBuildingMouseLeave", new GameEventHandler(GameManagerEventHandler));
    }
    
    // -------------------------------------------------------------------------

    private void GameManagerEventHandler(GameEventIc pEvent)
    {
        // Stays -1 unless an enter event is handled.
        int lCurrentIx  = -1;

        if (pEvent.mEventType == "VillageBuildingMouseEnter")
        {
            mMouseOverCount++;

            // The first enter event since the screen started only raises the count and is
            // otherwise dropped; every later one is handled.
            if (mMouseOverCount == 1)
            {
                return;
            }

            // Event data must be an object array holding the building ID (int) followed by its
            // name (string).
            object[] lEventDataArr  = (object[])pEvent.mEventData;
            int lBuildingID         = (int)lEventDataArr[0];
            string lBuildingName    = (string)lEventDataArr[1];

            // Reset the previous one to original color
            if (aPrevBuildingIx != -1)
            {
                // Disable the building
                Color lCurrentColor = aCurrentImages[aPrevBuildingIx].GetComponent<Image>().color;
                // The previous highlight drops to alpha 0.05 and the new one rises to 0.2; the
                // colour channels are kept.
                aCurrentImages[aPrevBuildingIx].GetComponent<Image>().color = new Color(lCurrentColor.r, lCurrentColor.g, lCurrentColor.b, 0.05f);
            }

            lCurrentIx = lBuildingID;

            // Highlight the building
            Color lCurColor = aCurrentImages[lCurrentIx].GetComponent<Image>().color;
            aCurrentImages[lCurrentIx].GetComponent<Image>().color = new Color(lCurColor.r, lCurColor.g, lCurColor.b, 0.2f);

            aPrevBuildingIx = lCurrentIx;

            // Hovering opens the repair panel, subject to the same gate as a click.
            DisplayRepairPanel(lBuildingID, lBuildingName);
        }

        if (pEvent.mEventType == "VillageBuildingMouseLeave")
        {
            // Leaving any building fades the panel out within 0.1 s; highlights are left as they
            // are.
            TowerRepairPanel panel = mUIElements[UIIDs.RepairPanel].GetComponent<TowerRepairPanel>();
            panel.Fade(
                false,  // Fade out
                0.1f,   // Fade timer
                 0f    // Fade Delay
            );
        }
    }
    
    // -------------------------------------------------------------------------

    public static void AllowShowingRepairPanel(bool pAllow)
    {
        // Needs a VillageScreen to have run Awake; the flag gates both hover and click in
        // DisplayRepairPanel.
        _mInstance.mAllowDisplayRepairPanel = pAllow;
    }
}
