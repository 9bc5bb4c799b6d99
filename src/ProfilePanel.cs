/*
 * Runs the player profile screen. It lists the names from PlrProfileManager as button rows,
 * highlights the current profile, and lets the user select, add or remove profiles. Fade(true)
 * opens the panel with a tween and rebuilds the list. The Add and Remove buttons open child
 * dialogs that are built on first use and then reused. Their callbacks, OnPlayerNameEntered and
 * OnPlayerConfirmRemove, change the profiles, rebuild the list and save. Update polls the player
 * list every frame to turn off the Add button at six profiles, and it deactivates the panel after
 * a fade-out timer. Done closes the panel and saves.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;

public class ProfilePanel : MonoBehaviour
{
    /// <summary>
    /// Order must match mUIObjects and the button IDs passed to OnButtonPressed from the Inspector.
    /// </summary>
    private enum UIIDs
    {
		AddPlayer,
		RemovePlayer,
		Done,
		PlrList,
		MainDialog
	};

	public GameObject[] mUIObjects;

	public GameObject PlayerDataPrefab = null;

	public GameObject PrefabTextEntry;
	public GameObject PrefabDlgInfo;
	public GameObject PrefabDlgYesNo;

	void Start()
	{
		GameObject go = mUIObjects[(int)UIIDs.AddPlayer];
		mAddPlrButton = go.GetComponent<Button>();
	}

	string [] mPlrNames;
	/// <summary>
	/// Row index of the highlighted entry in both mPlrNames and mPlayerObjs; LoadPlrProfiles sets
	/// it when a name matches the current profile.
	/// </summary>
	int   mSelectedPlayer;
	string aCurrentPlayerName = string.Empty;
	List<GameObject> mPlayerObjs = new List<GameObject>();
	GameObject mDlgPlayerName;
	GameObject mDlgInfo;
	GameObject mDlgConfirm;
	bool mIsFadingOut;
	float mFadeTimer;
	Button mAddPlrButton;
	/// <summary>
	/// Set once a name is accepted and cleared each time the entry dialog opens, so only the first
	/// submission per opening adds a profile.
	/// </summary>
	bool       mAvoidDoubleClickFlag;

	// Update is called once per frame
	void Update()
	{
		if (mIsFadingOut)
		{
			mFadeTimer -= Time.deltaTime;
			if (mFadeTimer <= 0.0f)
			{
				mIsFadingOut = false;
				gameObject.SetActive(false);
			}
		}

		// Because the list is read every frame, the Add button reacts to profile changes without
		// an explicit refresh.
		mPlrNames = PlrProfileManager.GetPlayers();
		if (mPlrNames.Length >= 6) {
			// Checking interactable first means the dimming runs only when the state changes, not
			// on every frame.
			if (mAddPlrButton.interactable) {
				mAddPlrButton.interactable = false;

				Image aImgu = mAddPlrButton.gameObject.GetComponent<Image>();
				Color aClr = aImgu.color;
				// The Add button is dimmed to 40% alpha as a visual cue that it is disabled.
				aClr.a = 0.4f;
				aImgu.color = aClr;
			}
		} else if (!mAddPlrButton.interactable) {
			mAddPlrButton.interactable = true;

			Image aImgu = mAddPlrButton.gameObject.GetComponent<Image>();
			Color aClr = aImgu.color;
			aClr.a = 1.0f;
			aImgu.color = aClr;
		}
	}

	private void LoadPlrProfiles() {
		// Destroy all previously loaded PlrName list items
		GameObject oList = mUIObjects[(int)UIIDs.PlrList];
		// Destroy is deferred to the end of the frame, so childCount and the child indices stay
		// stable during this loop.
		for (int i=0; i < oList.transform.childCount; i++)
		{
			Destroy(oList.transform.GetChild(i).gameObject);
		}
		mPlayerObjs.Clear();

		mPlrNames = PlrProfileManager.GetPlayers();
		string aPlrProfileName = PlrProfileManager.GetCurrentProfile();

		for (int i=0; i < mPlrNames.Length; i++) {
			GameObject anInst = Instantiate(PlayerDataPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, oList.transform);
            // Passing worldPositionStays false keeps the prefab's local layout under the list.
            anInst.transform.SetParent(oList.transform, false);
            mPlayerObjs.Add(anInst);

            ProfilePanelPlrNamePrefab aPlrNamePrefab = anInst.GetComponent<ProfilePanelPlrNamePrefab>();

            // A for-loop variable is shared across iterations, so this per-iteration copy gives
            // each listener its own row index instead of the final value of i.
            int aIndex = i;
            aPlrNamePrefab.Button.onClick.AddListener(()=>OnPlayerSelected(aIndex)); 
			aPlrNamePrefab.ButtonText.text = mPlrNames[i];

            // If no name matches the current profile, mSelectedPlayer keeps its previous value.
            if (aPlrProfileName == mPlrNames[i])
            {
				aPlrNamePrefab.Highlight(true);
				mSelectedPlayer = i;
			}
		}
	}

	public void Fade(bool pFadeIn, float pTimer, float pDelay)
	{
		if (pFadeIn) {
			AudioManager.PlaySfx("sfx_dialog_appears_whoosh");
			gameObject.SetActive(true);
			LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1.0f, pTimer).setDelay(pDelay);

            RectTransform rect = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            rect.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            LeanTween.scale(rect, new Vector3(1.0f, 1.0f, 1.0f), pTimer).setDelay(pDelay).setEase(LeanTweenType.easeOutBack);
			// The list is rebuilt on every open so that profile changes show up.
			LoadPlrProfiles();
		} else {
			AudioManager.PlaySfx("sfx_dialog_disappears_whoosh");
			LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0.0f, pTimer).setDelay(pDelay);

            RectTransform rect = mUIObjects[(int)UIIDs.MainDialog].GetComponent<RectTransform>();
            LeanTween.scale(rect, new Vector3(0.5f, 0.5f, 1.0f), pTimer).setDelay(pDelay);

			mIsFadingOut = true;
			mFadeTimer = pTimer + pDelay;
		}
	}

	/// <summary>
	/// Button functionality, called by a button press
	/// </summary>
	public void OnButtonPressed(int pButtonID)
	{
		AudioManager.PlaySfx("ui_button_click_small");

		UIIDs aUiItem = (UIIDs)pButtonID;
		switch (aUiItem)
		{
		case UIIDs.AddPlayer:
			{
				bool aNewFlag = false;
				// The dialog is built once and reused; later presses only reconfigure it and show
				// it again.
				if (mDlgPlayerName == null) {
                    mDlgPlayerName = Instantiate(PrefabTextEntry, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, transform);
                    mDlgPlayerName.transform.SetParent(transform, false);

					// Zap any left-over position values
					RectTransform gRectTform = mDlgPlayerName.GetComponent<RectTransform>();
					// Zeroing anchored position and size delta makes the dialog's rect match its
					// anchors exactly.
					gRectTform.anchoredPosition = Vector2.zero;
					gRectTform.sizeDelta        = Vector2.zero;

					aNewFlag = true;
				}

				DialogTextEntry aDlg = mDlgPlayerName.GetComponent<DialogTextEntry>();
				aDlg.ToggleCancelButton(true);
				aDlg.SetInstructionText(LocalizationManager.GetTranslation("UI_EnterPlayerName"));
				aDlg.SetMaxCharsInInput(20);
				string aStrYes = LocalizationManager.GetTranslation("UI_DONE");
				string aStrNo = LocalizationManager.GetTranslation("UI_CANCEL");
				aDlg.SetButtonText(aStrYes, aStrNo);

				aDlg.Fade(true, 0.3f, 0.2f);

				// Cleared so the name confirmed in this opening is accepted.
				mAvoidDoubleClickFlag = false;
				// The callback is registered only when the dialog is created, so reopening does
				// not add it again.
				if (aNewFlag) {
					aDlg.AddDelegate(OnPlayerNameEntered);
				}
			}
			break;

		case UIIDs.RemovePlayer:
			{
				bool aNewFlag = false;
				if (mDlgConfirm == null) {
					mDlgConfirm = Instantiate(PrefabDlgYesNo, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, transform);
					mDlgConfirm.transform.SetParent(transform, false);

					// Zap any left-over position values
					RectTransform gRectTform = mDlgConfirm.GetComponent<RectTransform>();
					gRectTform.anchoredPosition = Vector2.zero;
					gRectTform.sizeDelta        = Vector2.zero;

					aNewFlag = true;
				}

				DialogYesNo aDlg = mDlgConfirm.GetComponent<DialogYesNo>();
				aDlg.SetInstructionText(LocalizationManager.GetTranslation("UI_ConfirmRemovePlayer"));
				string aStrYes = LocalizationManager.GetTranslation("UI_DONE");
				string aStrNo = LocalizationManager.GetTranslation("UI_CANCEL");
				aDlg.SetButtonText(aStrYes, aStrNo);

				aDlg.Fade(true, 0.3f, 0.2f);

				if (aNewFlag) {
					aDlg.AddDelegate(OnPlayerConfirmRemove);
				}
			}
			break;

		case UIIDs.Done:
			{
				Fade(false, 0.2f, 0.1f);
				// Saving here keeps selection changes made in the list.
				PlrProfileManager.SavePlrProfiles();
			}
			break;
		}
	}

	void RemovePlayer() {
		string aMsg = LocalizationManager.GetTranslation("UI_Player_Removed");
		string aPlrName = PlrProfileManager.GetCurrentProfile();
		string aStr = string.Format(aMsg, aPlrName);
		// The last remaining profile is kept, and the message says why.
		if (mPlrNames.Length > 1) {
			if (PlrProfileManager.RemovePlrProfile(aPlrName)) {
				// Example with names [A, B, C]: removing C at index 2 moves the selection to index
				// 1 (B); removing A at index 0 moves it to index 1 (B); removing B at index 1
				// moves it to index 2 (C).
				if (mSelectedPlayer == mPlrNames.Length - 1) {
					mSelectedPlayer--;
				} else {
					mSelectedPlayer++;
				}
				string aNewName = mPlrNames[mSelectedPlayer];
				PlrProfileManager.SetCurrentProfile(aNewName);
				LoadPlrProfiles();
				PlrProfileManager.SavePlrProfiles();
			} else {
				aStr = string.Format(LocalizationManager.GetTranslation("UI_Player_Remove_Failed"), aPlrName);
			}
		} else {
			aStr = string.Format(LocalizationManager.GetTranslation("UI_PlayerIsLast"), aPlrName);
		}

		// The info dialog is built lazily and reused; it shows whichever message the branches
		// above chose.
		if (mDlgInfo == null) {
			mDlgInfo = Instantiate(PrefabDlgInfo, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, transform);
			mDlgInfo.transform.SetParent(transform, false);

			// Zap any left-over position values
			RectTransform gRectTform = mDlgInfo.GetComponent<RectTransform>();
			gRectTform.anchoredPosition = Vector2.zero;
			gRectTform.sizeDelta        = Vector2.zero;
		}

		DialogInfo aDlg = mDlgInfo.GetComponent<DialogInfo>();
		aDlg.SetInstructionText(aStr);
		aDlg.SetButtonText("Ok");
		aDlg.Fade(true, 0.3f, 0.2f);
	}

	public void OnPlayerSelected(int pButtonIx) {
		// Clicking the row that is already highlighted does nothing.
		if (pButtonIx == mSelectedPlayer) {
			return;
		}
		mPlayerObjs[mSelectedPlayer].GetComponent<ProfilePanelPlrNamePrefab>().Highlight(false);
		mPlayerObjs[pButtonIx].GetComponent<ProfilePanelPlrNamePrefab>().Highlight(true);
		mSelectedPlayer = pButtonIx;

		aCurrentPlayerName = mPlrNames[mSelectedPlayer];
		PlrProfileManager.SetCurrentProfile(aCurrentPlayerName);
	}

	public void OnPlayerNameEntered(string pPlayerName) {
		// Null or empty input is ignored, and so are repeat submissions after the first accepted
		// one.
		if (mAvoidDoubleClickFlag || string.IsNullOrEmpty(pPlayerName)) {
			return; // Don't allow empty input, just return
		}
		mAvoidDoubleClickFlag = true;
		aCurrentPlayerName = pPlayerName;
		PlrProfileManager.AddPlrProfile(pPlayerName);
		PlrProfileManager.SetCurrentProfile(pPlayerName);
		LoadPlrProfiles();
		PlrProfileManager.SavePlrProfiles();
	}

	/// <summary>
	/// Callback from the yes/no dialog; answering no leaves the profiles unchanged.
	/// </summary>
	public void OnPlayerConfirmRemove(bool pYes) {
		if (pYes) {
			RemovePlayer();
		}
	}
}
