/*
 * Plays a story cutscene when the scene starts. It picks the next unseen cutscene from the save
 * data if the current level matches that cutscene's trigger level or the game-ending flag is set.
 * Each line is handed to the DialogTextDisplay singleton. A left mouse release either finishes the
 * line being typed or moves on to the next one.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cutscenes : MonoBehaviour
{
    public class UIIDs
    {
        public const int PanelDlg = 0;
        public const int ImgSpeaker = 1;
        public const int TextSpeakerName = 2;
        public const int TextConversation = 3;
        public const int TextPressToContinue = 4;
        public const int TextBig = 5;
        public const int PanelStory = 6;
    }
	public Sprite TransparentSprite;
	public GameObject[] mUIObjects;
	public CutsceneDataAk[] mCutsceneData;
	public GameObject LevelInfoDialog;
	private int mCurrentLevel;
	/// <summary>
	/// Index of the next line to show. RunCutScene increments it after each line it displays, and
	/// Update passes it back in on each click.
	/// </summary>
	private int mDialogIndex;
	private object[] mUIObjComponents;
	private string mAction;
	/// <summary>
	/// Set by a "startgameonend" action. The click after that line then ends the cutscene instead
	/// of advancing.
	/// </summary>
	private bool mSceneEnd;
	private bool mCutsceneRunning;
	private void Start()
	{
		if (this.mUIObjects != null)
		{
			// Slot i holds the Text or Image found on mUIObjects[i], with Text checked first. An
			// object with neither leaves its slot null.
			this.mUIObjComponents = new object[this.mUIObjects.Length];
			int slot = 0;
			for (int i = 0; i < this.mUIObjects.Length; i++)
			{
				GameObject uiObject = this.mUIObjects[i];
				if (uiObject.GetComponent<Text>() != null)
				{
					this.mUIObjComponents[slot] = uiObject.GetComponent<Text>();
				}
				else if (uiObject.GetComponent<Image>() != null)
				{
					this.mUIObjComponents[slot] = uiObject.GetComponent<Image>();
				}
				slot++;
			}
		}
		PlayStatsIc playStats = GameManagerIc.GetPlayStats();
		int currentLevel = GameManagerIc.GetCurrentLevel();
		if (playStats.mPlrSaveData.mCutsceneIx < this.mCutsceneData.Length)
		{
			CutsceneDataAk cutsceneDataAk = this.mCutsceneData[playStats.mPlrSaveData.mCutsceneIx];
			if (currentLevel == cutsceneDataAk.mTriggerLevel || playStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene)
			{
				// Index 6 is UIIDs.PanelStory.
				this.mUIObjects[6].SetActive(true);
				VillageStoryPanel.FadeDialog(true, 0.3f, 0.1f);
				this.InitiateCutScene(playStats.mPlrSaveData.mCutsceneIx);
				// The index is advanced and saved before any line is read, so a later scene start
				// offers the following cutscene.
				playStats.mPlrSaveData.mCutsceneIx++;
				playStats.mPlrSaveData.mPlayerStats.mShowGameEndingCutscene = false;
				SaveGameManager.SetSaveData(playStats.mPlrSaveData);
				SaveGameManager.Save();
			}
		}
	}
	private void Update()
	{
		if (this.mCutsceneRunning && Input.GetMouseButtonUp(0))
		{
			// A click while text is still typing only sets the end flag, which makes the typing
			// coroutine show the whole line. The next click advances.
			if (DialogTextDisplay.GetDialogueEnd())
			{
				if (this.mSceneEnd)
				{
					this.EndCutScene();
				}
				else
				{
					this.RunCutScene(this.mDialogIndex);
				}
			}
			else
			{
				DialogTextDisplay.SetDialogueEnd(true);
			}
		}
	}
	public void InitiateCutScene(int pCurrentLevel)
	{
		this.mCurrentLevel = pCurrentLevel;
		this.RunCutScene(0);
		this.mCutsceneRunning = true;
		AudioManager.PlayMusic("conversation", false, 0f);
		AudioManager.Fade("conversation", 0.5f, false, 0f);
	}
	/// <summary>
	/// Shows line pDialogueIndex of the current cutscene and runs its action. An index past the
	/// last line, or a cutscene index out of range, ends the cutscene instead.
	/// </summary>
	public void RunCutScene(int pDialogueIndex)
	{
		if (pDialogueIndex > 0)
		{
			DialogTextDisplay.FadeText(false, 0.1f, 0f);
		}
		if (this.mCurrentLevel < this.mCutsceneData.Length && pDialogueIndex < this.mCutsceneData[this.mCurrentLevel].mDialogs.Length)
		{
			AudioManager.PlaySfx("ui_dialog_advance");
			DlgDataAk pDlgData = this.mCutsceneData[this.mCurrentLevel].mDialogs[pDialogueIndex];
			DialogTextDisplay.DisplayText(pDlgData, 0.4f, 0.12f);
			this.mAction = pDlgData.mAction;
			this.ExecuteAction();
			this.mDialogIndex++;
			return;
		}
		this.EndCutScene();
	}
	private void ExecuteAction()
	{
		if (this.mAction == "startgameonend")
		{
			this.mSceneEnd = true;
			return;
		}
		if (this.mAction == "shakescreen")
		{
			AudioManager.PlaySfx("sfx_village_earthquake");
			base.GetComponent<ScreenShakerUI>().StartShake();
		}
	}
	private void EndCutScene()
	{
		if (this.mAction == "startgameonend")
		{
			VillageStoryPanel.FadeDialog(false, 0.2f, 0f);
			this.LevelInfoDialog.SetActive(true);
		}
		this.mCutsceneRunning = false;
		VillageScreen.AllowShowingRepairPanel(true);
		AudioManager.Fade("conversation", 2f, true, 0f);
	}
	public bool CutsceneRunning()
	{
		return this.mCutsceneRunning;
	}
}
