/*
 * A level editor screen that keeps one level-and-difficulty slot on screen at a time and moves
 * data between the editor widgets and the LevelData in mCurLevelData. Navigation, difficulty
 * changes and level adding all follow the same order: FetchDataFromEditorUI reads the widgets into
 * mCurLevelData, AddUpdateLevelData stores it under mCurLevelNumber and mCurDifficulty, the
 * indexes change, GetLevelData fetches the new slot, and PushLevelDataToEditorUI rewrites the
 * widgets. Per-rune spawn percent and max count live in two static dictionaries that the push step
 * rebuilds and that the static UpdateRuneSpawnInfo and GetRuneSpawnInfo change and read. Saving,
 * loading and play-testing go through GameEditorLevelDataHandler and PlayerPrefs keys.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{

  [Header("Dropdowns")]
  public Dropdown GameModeDropdown;
  public Dropdown WinningConditionsDropdown;
  public Dropdown LosingConditionsDropdown;

  [Header("Winning Runes Data")]
  public InputField[] WinningRunesNum;

  public Toggle[] TogglesDifficulty;

  public Text CurrentDataFileText;
  public Text CurrentLevel;
  public InputField LevelDataFileName;
  public InputField CampaignName;

  public GameObject SquareGridPanel;

  public LevelDataSpawner LevelDataSpawnerObj;

  [Header("Generic Variables")]
  public InputField LoseValueTextMoves;
  public InputField LoseValueTextTime;
  public InputField ModifiersPercentText;
  public InputField ModifiersMaxCountText;

  [Header("Background and borders")]
  public Dropdown LevelBGDropdown;
  public Dropdown BorderDropdown;


  /// <summary>
  /// Set in Awake. The static rune spawn accessors return early while it is null, so they do
  /// nothing before an instance has awakened.
  /// </summary>
  static LevelLoader _mInstance = null;

  TextAsset mLevelDataTextAsset = null;

  /// <summary>
  /// Working copy of the slot on screen. Widget edits reach it only when FetchDataFromEditorUI
  /// runs.
  /// </summary>
  LevelData mCurLevelData = new LevelData();
  /// <summary>
  /// Clipboard for copy and paste. Because it starts as a blank LevelData, pasting before any copy
  /// shows an empty level.
  /// </summary>
  LevelData mLevelToBeCopied = new LevelData();
  /// <summary>
  /// Index of the level on screen. -1 means no level is loaded, which Update shows as "No Data".
  /// </summary>
  int mCurLevelNumber = -1;
  /// <summary>
  /// Index into TogglesDifficulty of the difficulty on screen. It starts at -1 and is set to 0 by
  /// create, load, add and remove.
  /// </summary>
  int mCurDifficulty = -1;
  string mCurFileName = "LevelData";

  /// <summary>
  /// Spawn percent per rune id for the allowed runes. -1 means no value was stored with the level.
  /// Because the field is static, it is shared by every LevelLoader.
  /// </summary>
  public static Dictionary<int, float> mAllowedRunePercent = new Dictionary<int, float>();
  public static Dictionary<int, int> mAllowedRuneMaxCount = new Dictionary<int, int>();

  private void Awake()
  {
    _mInstance = this;
  }

  // Use this for initialization
  void Start()
  {
    // Restores the name that UpdateCurFileName last stored. It is empty on the first run.
    mCurFileName = PlayerPrefs.GetString("LevelEditorLastFileName", string.Empty);
    LevelDataFileName.text = mCurFileName;

    PlayStatsIc playStats = GameManagerIc.GetPlayStats();

    if (playStats != null)
    {
      AudioManager.Fade(playStats.mPlrSaveData.mPlayerStats.mLastGameMusicStr, 0.5f, true);
    }

    AudioManager.Fade("menu", 0.5f, true);
    AudioManager.Fade("map", 0.5f, true);
    AudioManager.Fade("VictoryMusic", 0.5f, true);

  }

  // Update is called once per frame
  void Update()
  {
    // Refreshed every frame, so the label follows any change to mCurLevelNumber without each
    // handler setting it.
    if (mCurLevelNumber >= 0)
      CurrentLevel.text = "Level " + mCurLevelNumber;
    else
      CurrentLevel.text = "No Data";
  }

  /// <summary>
  /// Saves first, then switches to a dedicated EditorPlayTest profile and creates it if missing. It
  /// then writes file, level, mode, difficulty and conditions to EditorPlay/Editor PlayerPrefs keys
  /// and loads the Logo scene. Enums are stored as their int values. A save that only shows a
  /// dialog (empty name, no levels) does not stop the scene load.
  /// </summary>
  public void OnClickButtonPlay()
  {
    // Save the current data first
    OnClickSaveLevelButton();

    // Setup a new profile
    if (PlrProfileManager.ExistsProfile("EditorPlayTest") == false)
    {
      PlrProfileManager.AddPlrProfile("EditorPlayTest");
    }

    PlrProfileManager.SetCurrentProfile("EditorPlayTest");
    PlrProfileManager.SavePlrProfiles();

    PlayerPrefs.SetString("EditorPlayFile", mCurFileName);
    PlayerPrefs.SetInt("EditorPlayLevel", mCurLevelNumber);
    PlayerPrefs.SetInt("EditorPlayGameMode", (int)mCurLevelData.mGamePlayMode);
    PlayerPrefs.SetInt("EditorPlayDifficulty", mCurDifficulty);
    PlayerPrefs.SetInt("EditorWinningCond", (int)mCurLevelData.mWinningCond);
    PlayerPrefs.SetInt("EditorLosingCond", (int)mCurLevelData.mLoseCond);

    SceneManager.LoadScene("Logo");
  }

  /// <summary>
  /// Keeps the name in step in three places: this field, the handler's static field, and the
  /// preference that Start reads back.
  /// </summary>
  void UpdateCurFileName(string pStr)
  {
    mCurFileName = pStr;
    GameEditorLevelDataHandler.mCurFileName = pStr;
    PlayerPrefs.SetString("LevelEditorLastFileName", mCurFileName);
  }

  public void OnClickCreateNewData()
  {
    DialogSpawner.SpawnDialogInfo("Old level data cleared. Created New Data!", "Cool");
    GameEditorLevelDataHandler.ClearLevelData();

    // The filename is emptied, so saving is refused until a new name is typed.
    UpdateCurFileName(string.Empty);
    CurrentDataFileText.text = "NO FILENAME";
    LevelDataFileName.text = mCurFileName;
    CampaignName.text = string.Empty;

    mCurLevelNumber = -1;
    mCurDifficulty = 0;
    // mCurDifficulty is set before the toggle changes, so OnDifficultyToggleSelect sees no change
    // if it fires here and does not store the old slot.
    TogglesDifficulty[mCurDifficulty].isOn = true;

    mCurLevelData = new LevelData();
    PushLevelDataToEditorUI(mCurLevelData);

  }

  public void OnClickLoadLevelButton()
  {
    // A non-empty return value is an error message. The filename and UI change only after a load
    // with no message.
    string outputStr = GameEditorLevelDataHandler.LoadLevelData(LevelDataFileName.text);

    if (string.IsNullOrEmpty(outputStr) == false)
    {
      DialogSpawner.SpawnDialogInfo(outputStr, "Dammit");
      return;
    }

    GameEditorLevelDataHandler.LevelDataList levelDataList = GameEditorLevelDataHandler.GetLevelDataList();

    UpdateCurFileName(LevelDataFileName.text);

    outputStr = string.Format("{0}: OnClickLoadLevelButton(): Opened File: {1}", GetType().FullName, mCurFileName);

    CurrentDataFileText.text = mCurFileName;
    CampaignName.text = levelDataList.mLevelSetName;

    // Load the first level data and show it on the UI
    mCurDifficulty = 0;
    TogglesDifficulty[mCurDifficulty].isOn = true;

    // The loaded view is always difficulty 0 of level 0, taken from mLevels0. A file with no
    // levels shows a blank LevelData with number -1.
    if (levelDataList.mLevels0.Count <= 0)
    {
      mCurLevelNumber = -1;
      mCurLevelData = new LevelData();
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      mCurLevelNumber = 0;
      mCurLevelData = levelDataList.mLevels0[mCurLevelNumber];

      PushLevelDataToEditorUI(mCurLevelData);
    }

  }

  public void OnClickSaveLevelButton()
  {
    // The text in the input field wins over the loaded name, so typing a new name and saving
    // writes under that name.
    UpdateCurFileName(LevelDataFileName.text);

    string outputStr = string.Empty;

    if (string.IsNullOrEmpty(mCurFileName))
    {
      outputStr = "Filename is empty!";
      DialogSpawner.SpawnDialogInfo(outputStr, "Dammit");
      return;
    }

    // Saving needs at least one level in the handler. The screen is fetched and stored first so
    // that unsaved widget edits reach the file.
    if (GameEditorLevelDataHandler.GetNumLevels() > 0)
    {
      FetchDataFromEditorUI();

      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);

      // An empty campaign field keeps the stored set name instead of clearing it.
      if (string.IsNullOrEmpty(CampaignName.text) == false)
      {
        GameEditorLevelDataHandler.UpdateLevelsetName(CampaignName.text);
      }

      GameEditorLevelDataHandler.SaveLevelData();
    }
    else
    {
      outputStr = "No data to save!";
      DialogSpawner.SpawnDialogInfo(outputStr, "Rats");
    }
  }

  /// <summary>
  /// Appends a blank level at index aNumLevels on difficulty 0. With 3 levels the new one gets
  /// index 3, and the view stays on the current level. The view moves only when the added level is
  /// the first (aNumLevels 0).
  /// </summary>
  public void AddNewLevel()
  {
    int aNumLevels = GameEditorLevelDataHandler.GetNumLevels();

    if (aNumLevels >= 0)
    {
      LevelData aNewData = new LevelData();

      // When another difficulty is on screen, its edits are stored and the view moves to
      // difficulty 0 of the same level before appending.
      if (mCurDifficulty != 0 && mCurLevelNumber >= 0)
      {
        FetchDataFromEditorUI();
        GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
        mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, 0);
        PushLevelDataToEditorUI(mCurLevelData);
      }

      mCurDifficulty = 0;
      TogglesDifficulty[mCurDifficulty].isOn = true;

      GameEditorLevelDataHandler.AddUpdateLevelData(aNumLevels, mCurDifficulty, aNewData);

      if (aNumLevels == 0)
      {
        PushLevelDataToEditorUI(aNewData);
        mCurLevelNumber = 0;
      }
    }
    else
    {
      // A negative count from the handler ends up here.
      string aStr = string.Format("Error: aNumLevels = {0}", aNumLevels);
      DialogSpawner.SpawnDialogInfo(aStr, "Oh no!");
    }

  }

  /// <summary>
  /// Removes the current level, clamps the index to the last remaining level and shows its
  /// difficulty 0. With 5 levels, removing index 4 moves to index 3. Removing the only level leaves
  /// -1, which becomes 0 with a blank LevelData shown.
  /// </summary>
  public void RemoveLevel()
  {
    string aStrPass = "No data to remove!";
    if (GameEditorLevelDataHandler.GetNumLevels() > 0)
    {
      // Rejects an index past the end before RemoveAt is called with it.
      if (mCurLevelNumber >= GameEditorLevelDataHandler.GetNumLevels())
      {
        aStrPass = string.Format("RemoveLevel(): Error: mCurLevelNumber {0} is greater than " +
          " GameEditorLevelDataHandler.GetNumLevels() {1}!", mCurLevelNumber, GameEditorLevelDataHandler.GetNumLevels());
        DialogSpawner.SpawnDialogInfo(aStrPass, "Oh no!");
        return;
      }

      GameEditorLevelDataHandler.RemoveAt(mCurLevelNumber);
      int aNumLevels = GameEditorLevelDataHandler.GetNumLevels();

      if (mCurLevelNumber > aNumLevels - 1)
        mCurLevelNumber = aNumLevels - 1;

      mCurDifficulty = 0;
      TogglesDifficulty[mCurDifficulty].isOn = true;

      if (mCurLevelNumber >= 0)
      {
        mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);

        PushLevelDataToEditorUI(mCurLevelData);
      }
      else
      {
        mCurLevelNumber = 0;
        mCurLevelData = new LevelData();

        PushLevelDataToEditorUI(mCurLevelData);
      }
    }
    else
    {
      DialogSpawner.SpawnDialogInfo(aStrPass, "Whoopsey!");
    }

  }

  /// <summary>
  /// Stores the slot on screen, then moves one level forward on the same difficulty.
  /// </summary>
  public void GoToNextLevel()
  {
    if (mCurLevelNumber < GameEditorLevelDataHandler.GetNumLevels() - 1)
    {
      FetchDataFromEditorUI();
      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
      mCurLevelNumber++;

      mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("This is the last level!", "Oh!");
    }

  }

  /// <summary>
  /// Moves by pJump and wraps around the ends by adding or subtracting the count once. With 5
  /// levels, 3 + 3 = 6 becomes 6 - 5 = 1, and 1 - 3 = -2 becomes 5 - 2 = 3. As in GoToNextLevel,
  /// the move is refused while the current level is the last one.
  /// </summary>
  public void LoadNextLevel(int pJump)
  {
    int aNumLevels = GameEditorLevelDataHandler.GetNumLevels();

    if (mCurLevelNumber < aNumLevels - 1)
    {
      int aNextLevel = mCurLevelNumber + pJump;

      if (aNextLevel > aNumLevels - 1)
      {
        aNextLevel = aNextLevel - aNumLevels;
      }
      else if (aNextLevel < 0)
      {
        aNextLevel = aNumLevels + aNextLevel;
      }

      FetchDataFromEditorUI();
      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);

      mCurLevelNumber = aNextLevel;

      mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("This is the last level!", "Oh!");
    }

  }

  /// <summary>
  /// The guard accepts any index below the count. On the last level, the slot is stored and then
  /// reloaded in place.
  /// </summary>
  public void GoToLastLevel()  // Go to the end of the levels!
  {
    int aNumLevels = GameEditorLevelDataHandler.GetNumLevels();

    if (mCurLevelNumber < aNumLevels)
    {
      FetchDataFromEditorUI();
      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
      mCurLevelNumber = aNumLevels - 1;

      mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("This is the last level!", "Oh!");
    }
  }

  public void GoToPreviousLevel()
  {
    // Stores the current slot before stepping back, keeping the same difficulty.
    if (mCurLevelNumber > 0)
    {
      FetchDataFromEditorUI();
      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
      mCurLevelNumber--;

      mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("This is the first level.", "Oh!");
    }
  }

  public void GoToFirstLevel()  // Go to the beginning of the levels!
  {
    if (mCurLevelNumber > 0)
    {
      FetchDataFromEditorUI();
      GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
      mCurLevelNumber = 0;

      mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("This is the first level.", "Oh!");
    }
  }

  /// <summary>
  /// Fetches first so the clipboard holds what the widgets show. Clone gives the clipboard its own
  /// LevelData object.
  /// </summary>
  public void CopyTheCurrentLevel()
  {
    if (mCurLevelData != null)
    {
      FetchDataFromEditorUI();
      mLevelToBeCopied = mCurLevelData.Clone();
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("No data to copy.", "Oh!");
    }
  }

  /// <summary>
  /// Only the working level and the widgets change. The stored slot takes the pasted data at the
  /// next fetch-and-store from navigation, a difficulty change or a save.
  /// </summary>
  public void PasteTheCurrentLevel()
  {
    if (mLevelToBeCopied != null)
    {
      mCurLevelData = mLevelToBeCopied.Clone();
      PushLevelDataToEditorUI(mCurLevelData);
    }
    else
    {
      DialogSpawner.SpawnDialogInfo("No data to paste.", "Oh!");
    }
  }

  /// <summary>
  /// Like paste, this leaves the stored slot as it was until the next fetch-and-store.
  /// </summary>
  public void ClearTheLevel()
  {
    mCurLevelData = null;
    mCurLevelData = new LevelData();
    PushLevelDataToEditorUI(mCurLevelData);
  }

  /// <summary>
  /// Dropdowns are read first because GetWinningRunesData branches on the mWinningCond they set.
  /// Convert throws FormatException on an empty or non-numeric field, which stops the fetch
  /// partway, before the border is read.
  /// </summary>
  void FetchDataFromEditorUI()
  {
    GetDropdownsData();
    GetAllowedRunesData();

    LevelDataSpawner.GetSquareGridData(mCurLevelData);

    // Winning Runes Data
    GetWinningRunesData();

    // Generic Variables
    mCurLevelData.mLoseVals[0] = System.Convert.ToSingle(LoseValueTextMoves.text);
    mCurLevelData.mLoseVals[1] = System.Convert.ToSingle(LoseValueTextTime.text);
    mCurLevelData.mPercentChanceOfSpawningModifedRunes = System.Convert.ToSingle(ModifiersPercentText.text);
    mCurLevelData.mMaxModifiedRunesInPlay = System.Convert.ToInt32(ModifiersMaxCountText.text);

    // Background and border
    mCurLevelData.mBorderImgSet = BorderDropdown.options[BorderDropdown.value].text;

  }

  /// <summary>
  /// The winning runes are the runes picked in the palette, in palette order, each with the count
  /// typed in the field of the same position; a rune whose field is empty is no goal. A score goal
  /// keeps only the target typed in the first field.
  /// </summary>
  void GetWinningRunesData()
  {

    List<int> aWinningRunes = new List<int>();
    List<int> aWinningRunesNumber = new List<int>();

    // Clear condition doesn't need runes!
    if (mCurLevelData.mWinningCond == GameWinningCondition.CLEAR_ALL_TILES ||
      mCurLevelData.mWinningCond == GameWinningCondition.REACH_SCORE)
    {
      mCurLevelData.mWinningRunes = null;
      mCurLevelData.mWinningRuneNumber = null;

      if (mCurLevelData.mWinningCond == GameWinningCondition.REACH_SCORE && string.IsNullOrEmpty(WinningRunesNum[0].text) == false)
        mCurLevelData.mWinningRuneNumber = new int[] { System.Convert.ToInt32(WinningRunesNum[0].text) };
      return;
    }

    int[] aSelectedRunes = GameEditorUIHandler.GetRunesSelectedIx();
    for (int i = 0; i < aSelectedRunes.Length && i < WinningRunesNum.Length; i++)
    {
      if (string.IsNullOrEmpty(WinningRunesNum[i].text) == false)
      {
        aWinningRunes.Add(aSelectedRunes[i]);
        aWinningRunesNumber.Add(System.Convert.ToInt32(WinningRunesNum[i].text));
      }
    }

    mCurLevelData.mWinningRunes = aWinningRunes.ToArray();
    mCurLevelData.mWinningRuneNumber = aWinningRunesNumber.ToArray();
  }

  /// <summary>
  /// Builds three parallel arrays in the order GetRunesSelectedIx returns. Each selected rune id is
  /// paired with its percent and max count from the static dictionaries. A selected rune missing
  /// from either dictionary makes the indexer throw KeyNotFoundException.
  /// </summary>
  void GetAllowedRunesData()
  {
    List<int> aSelectedRunes0 = new List<int>();
    List<float> aSelectedRunePercent = new List<float>();
    List<int> aSelectedRuneMaxCount = new List<int>();

    foreach (int aIx in GameEditorUIHandler.GetRunesSelectedIx())
    {
      aSelectedRunes0.Add(aIx);
      aSelectedRunePercent.Add(mAllowedRunePercent[aIx]);
      aSelectedRuneMaxCount.Add(mAllowedRuneMaxCount[aIx]);
    }

    mCurLevelData.mAllowedNormalRunes = new int[aSelectedRunes0.Count];
    mCurLevelData.mAllowedNormalRunePercentages = new float[aSelectedRunePercent.Count];
    mCurLevelData.mAllowedNormalMaxCount = new int[aSelectedRuneMaxCount.Count];

    for (int i = 0; i < aSelectedRunes0.Count; i++)
    {
      mCurLevelData.mAllowedNormalRunes[i] = aSelectedRunes0[i];
    }

    for (int i = 0; i < aSelectedRunePercent.Count; i++)
    {
      mCurLevelData.mAllowedNormalRunePercentages[i] = aSelectedRunePercent[i];
    }

    for (int i = 0; i < aSelectedRuneMaxCount.Count; i++)
    {
      mCurLevelData.mAllowedNormalMaxCount[i] = aSelectedRuneMaxCount[i];
    }

    // Always a one-element array holding 0.
    mCurLevelData.mAllowedSpecialRunes = new int[1];

    // Get modifiers selected!
    int[] arModifiersIx = GameEditorUIHandler.GetRuneModifiersSelected();
    mCurLevelData.mAllowedRuneModifiers = new uint[arModifiersIx.Length];
    for (int i = 0; i < arModifiersIx.Length; i++)
    {
      // Modifiers are stored as bit flags, so index 3 becomes 2^3 = 8. PushLevelDataToRunes turns
      // them back with a base-2 log.
      uint aModifierValue = (uint)Mathf.Pow(2, arModifiersIx[i]);

      mCurLevelData.mAllowedRuneModifiers[i] = aModifierValue;
    }
  }

  /// <summary>
  /// Maps dropdown positions to enums. A position not listed leaves the field as it was. These
  /// tables must stay the reverse of those in PushLevelDataToEditorUI.
  /// </summary>
  void GetDropdownsData()
  {
    switch (GameModeDropdown.value)
    {
      case 0:
        mCurLevelData.mGamePlayMode = GameTypes.MATCH3;
        break;

      case 1:
        mCurLevelData.mGamePlayMode = GameTypes.HOG;
        break;

      case 2:
        mCurLevelData.mGamePlayMode = GameTypes.JIGSAW;
        break;

      case 3:
        mCurLevelData.mGamePlayMode = GameTypes.SLIDER;
        break;

      case 4:
        mCurLevelData.mGamePlayMode = GameTypes.MEMORY;
        break;

      default:
        break;

    }

    switch (WinningConditionsDropdown.value)
    {
      case 0:
        mCurLevelData.mWinningCond = GameWinningCondition.CLEAR_ALL_TILES;
        break;

      case 1:
        mCurLevelData.mWinningCond = GameWinningCondition.MATCH_RUNES;
        break;

      case 2:
        mCurLevelData.mWinningCond = GameWinningCondition.REACH_SCORE;
        break;

      case 3:
        mCurLevelData.mWinningCond = GameWinningCondition.MAKE_RUNE_FALL;
        break;

      case 4:
        mCurLevelData.mWinningCond = GameWinningCondition.NONE;
        break;

      default:
        break;
    }


    // The push side sets this dropdown by casting mLoseCond to int. A round trip therefore needs
    // MOVES, TIMED and NONE to have the numeric values 0, 1 and 2 used here.
    switch (LosingConditionsDropdown.value)
    {
      case 0:
        mCurLevelData.mLoseCond = GameLoseCondition.MOVES;
        break;

      case 1:
        mCurLevelData.mLoseCond = GameLoseCondition.TIMED;
        break;

      case 2:
        mCurLevelData.mLoseCond = GameLoseCondition.NONE;
        break;

      default:
        break;

    }
  }

  /// <summary>
  /// Resets the rune buttons and replaces the static dictionaries before refilling them, so no
  /// spawn data from the previous slot remains. Runes are pushed before winning runes because the
  /// latter reads the palette selection.
  /// </summary>
  public void PushLevelDataToEditorUI(LevelData pLevelData)
  {
    GameEditorUIHandler.ResetButtonRunes();
    GameEditorUIHandler.ResetButtonRuneModifiers();

    mAllowedRunePercent = new Dictionary<int, float>();
    mAllowedRuneMaxCount = new Dictionary<int, int>();
    GameEditorUIHandler.SetRuneSpawnData(-1.0f, -1, 0);

    PushLevelDataToRunes(pLevelData);
    PushLevelDataToWinningRunes(pLevelData);

    // Set up the dropdowns
    //    0 = Match3
    //		1 = Hog   
    int aGameModeDropdownValue = 0;

    // Any mode not checked below falls back to position 0.
    if (pLevelData.mGamePlayMode == GameTypes.HOG)
    {
      aGameModeDropdownValue = 1;
    }
    else if (pLevelData.mGamePlayMode == GameTypes.JIGSAW)
    {
      aGameModeDropdownValue = 2;
    }
    else if (pLevelData.mGamePlayMode == GameTypes.SLIDER)
    {
      aGameModeDropdownValue = 3;
    }
    else if (pLevelData.mGamePlayMode == GameTypes.MEMORY)
    {
      aGameModeDropdownValue = 4;
    }

    GameModeDropdown.value = aGameModeDropdownValue;

    switch (pLevelData.mWinningCond)
    {
      case GameWinningCondition.CLEAR_ALL_TILES:
        WinningConditionsDropdown.value = 0;
        break;

      case GameWinningCondition.MATCH_RUNES:
        WinningConditionsDropdown.value = 1;
        break;

      case GameWinningCondition.REACH_SCORE:
        WinningConditionsDropdown.value = 2;
        break;

      case GameWinningCondition.MAKE_RUNE_FALL:
        WinningConditionsDropdown.value = 3;
        break;

      case GameWinningCondition.NONE:
        WinningConditionsDropdown.value = 4;
        break;

      default:
        break;
    }

    // This relies on the enum values matching the dropdown positions, as GetDropdownsData maps
    // them.
    LosingConditionsDropdown.value = (int)pLevelData.mLoseCond;

    LoseValueTextMoves.text = pLevelData.mLoseVals[0].ToString();
    LoseValueTextTime.text = pLevelData.mLoseVals[1].ToString();

    ModifiersPercentText.text = pLevelData.mPercentChanceOfSpawningModifedRunes.ToString();
    ModifiersMaxCountText.text = pLevelData.mMaxModifiedRunesInPlay.ToString();

    LevelDataSpawner.SetBackground(pLevelData);
    LevelDataSpawner.ResetOnLevelLoad();
    LevelDataSpawner.LoadSquareGrid(pLevelData);
  }

  /// <summary>
  /// Fills the fields as GetWinningRunesData reads them, so it runs after the palette is set: a
  /// score goal's target in the first field, else each picked rune's count in the field of its
  /// palette position, empty where the rune is no goal.
  /// </summary>
  void PushLevelDataToWinningRunes(LevelData pLevelData)
  {
    int[] aSelectedRunes = GameEditorUIHandler.GetRunesSelectedIx();

    for (int i = 0; i < WinningRunesNum.Length; i++)
    {
      int aIx = -1;

      if (pLevelData.mWinningCond == GameWinningCondition.REACH_SCORE)
      {
        aIx = i == 0 ? 0 : -1;
      }
      else if (pLevelData.mWinningRunes != null && i < aSelectedRunes.Length)
      {
        aIx = System.Array.IndexOf(pLevelData.mWinningRunes, aSelectedRunes[i]);
      }

      bool aHasGoal = aIx >= 0 && pLevelData.mWinningRuneNumber != null && aIx < pLevelData.mWinningRuneNumber.Length;
      WinningRunesNum[i].text = aHasGoal ? pLevelData.mWinningRuneNumber[aIx].ToString() : string.Empty;
    }
  }

  /// <summary>
  /// For each allowed rune, stores the percent and max count at the same index of their parallel
  /// arrays and selects the rune's button. When the level has no percentages, both values are -1.
  /// Dictionary.Add throws ArgumentException on a duplicate rune id, so the dictionaries must be
  /// empty on entry, as PushLevelDataToEditorUI makes them.
  /// </summary>
  void PushLevelDataToRunes(LevelData pLevelData)
  {
    if (pLevelData == null)
    {
      GenLog.LogError("PushLevelDataToRunes(): pLevelData is null! {0}", StackTraceUtility.ExtractStackTrace());
    }

    // Pushing allowed runes data to the UI
    if (pLevelData.mAllowedNormalRunes != null && pLevelData.mAllowedNormalRunes.Length > 0)
    {
      for (int i = 0; i < pLevelData.mAllowedNormalRunes.Length; i++)
      {
        int zRuneId = pLevelData.mAllowedNormalRunes[i];

        if (pLevelData.mAllowedNormalRunePercentages != null &&
          pLevelData.mAllowedNormalRunePercentages.Length > 0)
        {
          mAllowedRunePercent.Add(zRuneId, pLevelData.mAllowedNormalRunePercentages[i]);
          mAllowedRuneMaxCount.Add(zRuneId, pLevelData.mAllowedNormalMaxCount[i]);
        }
        else
        {
          mAllowedRunePercent.Add(zRuneId, -1.0f);
          mAllowedRuneMaxCount.Add(zRuneId, -1);
        }

        GameEditorUIHandler.SetRuneSelected(true, zRuneId);
      }
    }

    if (pLevelData.mAllowedRuneModifiers != null && pLevelData.mAllowedRuneModifiers.Length > 0)
    {

      for (int i = 0; i < pLevelData.mAllowedRuneModifiers.Length; i++)
      {
        // Reverses the bit flag: Log(8, 2) is 3. The int cast truncates any fraction.
        float aLog = (float)Mathf.Log(pLevelData.mAllowedRuneModifiers[i], 2);
        GameEditorUIHandler.SetRuneModifierBtnSelected(true, (int)aLog);
      }
    }

  }

  /// <summary>
  /// pEnabled is not read; the first toggle that is on decides. The method returns when no toggle
  /// is on or when that toggle is already the current difficulty. Only a change of index stores the
  /// old slot and loads the same level at the new difficulty.
  /// </summary>
  public void OnDifficultyToggleSelect(bool pEnabled)
  {
    int aDiffIx = -1;

    for (int i = 0; i < TogglesDifficulty.Length; i++)
    {
      if (TogglesDifficulty[i].isOn == true)
      {
        aDiffIx = i;
        break;
      }
    }

    if (aDiffIx == -1)
      return;

    if (aDiffIx == mCurDifficulty)
      return;

    FetchDataFromEditorUI();
    GameEditorLevelDataHandler.AddUpdateLevelData(mCurLevelNumber, mCurDifficulty, mCurLevelData);
    mCurDifficulty = aDiffIx;

    mCurLevelData = GameEditorLevelDataHandler.GetLevelData(mCurLevelNumber, mCurDifficulty);
    PushLevelDataToEditorUI(mCurLevelData);

  }

  /// <summary>
  /// Removing drops the rune from both dictionaries. Adding inserts the rune or overwrites its
  /// values. Nothing happens before an instance has awakened.
  /// </summary>
  public static void UpdateRuneSpawnInfo(bool pAdd, int pRuneId, float pPercent, int pMax)
  {
    if (_mInstance == null)
      return;

    if (pAdd == false)
    {
      if (mAllowedRunePercent.ContainsKey(pRuneId))
      {
        mAllowedRunePercent.Remove(pRuneId);
      }

      if (mAllowedRuneMaxCount.ContainsKey(pRuneId))
      {
        mAllowedRuneMaxCount.Remove(pRuneId);
      }
    }
    else
    {
      if (mAllowedRunePercent.ContainsKey(pRuneId) == false)
      {
        mAllowedRunePercent.Add(pRuneId, pPercent);
      }
      else
      {
        mAllowedRunePercent[pRuneId] = pPercent;
      }

      if (mAllowedRuneMaxCount.ContainsKey(pRuneId) == false)
      {
        mAllowedRuneMaxCount.Add(pRuneId, pMax);
      }
      else
      {
        mAllowedRuneMaxCount[pRuneId] = pMax;
      }
    }

  }

  /// <summary>
  /// Returns -1 for both outputs when the rune is absent from a dictionary or no instance exists
  /// yet.
  /// </summary>
  public static void GetRuneSpawnInfo(int pRuneID, out float pPercent, out int pMax)
  {
    pPercent = -1.0f;
    pMax = -1;

    if (_mInstance == null)
      return;

    float aPercent = -1.0f;

    if (mAllowedRunePercent.TryGetValue(pRuneID, out aPercent))
    {
      pPercent = aPercent;
    }

    int aMaxCount = -1;

    if (mAllowedRuneMaxCount.TryGetValue(pRuneID, out aMaxCount))
    {
      pMax = aMaxCount;
    }
  }


}
