/*
 * Spawns info, yes/no and text-entry dialogs from prefabs onto a scene canvas, through static
 * methods that forward to one persistent instance. Awake keeps the first instance and destroys
 * later copies. Start registers a handler for "SpawnDialog" events and OnDestroy removes it. Each
 * spawn call instantiates a new dialog under the canvas, then sets its text, optional button
 * labels and callback on the dialog's component, and starts its fade.
 */
using UnityEngine;


public class DialogSpawner : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and read by the static Spawn methods. Those methods dereference it
    /// without a null check, so they need a live instance.
    /// </summary>
    static DialogSpawner _mInstance = null;

    // Use this for initialization
    void Awake()
    {
        if (_mInstance != null) // there is already an instance of dialog spawner
        {
            // Destroys the whole duplicate GameObject, not only this component, and returns before
            // the duplicate can replace the instance.
            Destroy(gameObject);
            return;
        }

        _mInstance = this;
        // Keeps the spawner alive across scene loads, so the static methods keep working after a
        // scene change.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        AddEventHandlers();
    }

    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("SpawnDialog", DialogEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("SpawnDialog", DialogEventHandler);
    }

	public GameObject PrefabDialogInfo;
	public GameObject PrefabDialogYesNo;
	public GameObject PrefabDialogEntry;
	Canvas mCanvas;

    void DialogEventHandler(GameEventIc pEvent)
    {
        if (pEvent.mEventType == "SpawnDialog")
        {
        }
    }
	

    // Update is called once per frame
    void Update()
    {
    }

    void FindCanvas()
    {
        // The canvas is looked up again on every spawn, so a dialog goes under whichever Canvas
        // FindObjectOfType returns in the current scene. With no canvas, the later mCanvas access
        // fails.
        mCanvas = FindObjectOfType<Canvas>();
    }

	enum DialogTypes
	{
		Info, 
		YesNo,
		TextEntry 
	}

	struct DialogData{
		public string mTag;
		public GameObject mObj;
	}


	GameObject GetDialog(DialogTypes pDialogType){

        FindCanvas();

		GameObject tPrefab = null;

		// Each enum value maps to one inspector prefab. That prefab must carry the dialog
		// component that the matching spawn method fetches with GetComponent.
		if (pDialogType == DialogTypes.Info) {
			tPrefab = PrefabDialogInfo;
		} else if (pDialogType == DialogTypes.TextEntry) {
			tPrefab = PrefabDialogEntry;
		} else if (pDialogType == DialogTypes.YesNo) {
			tPrefab = PrefabDialogYesNo;
		}

        GameObject tDialogObj = Instantiate(tPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, mCanvas.gameObject.transform);
        tDialogObj.transform.SetParent(mCanvas.gameObject.transform, true);

        RectTransform tRect = tDialogObj.GetComponent<RectTransform>();

        // Zero offsets make the RectTransform's edges match its anchors, so a prefab with stretch
        // anchors fills the canvas.
        tRect.offsetMax = Vector2.zero;
        tRect.offsetMin = Vector2.zero;

		return tDialogObj;
	}

    public void _SpawnDialogInfo(string pInfoText, string pOkButtonText)
    {
		GameObject tDialog = GetDialog (DialogTypes.Info);
		DialogInfo tInfoScr = tDialog.GetComponent<DialogInfo> ();

		tInfoScr.SetInstructionText (pInfoText);

		// A null or empty label leaves the prefab's own button text in place.
		if (string.IsNullOrEmpty (pOkButtonText) == false) {
			tInfoScr.SetButtonText (pOkButtonText);
		}

		tInfoScr.Fade (true, 0.3f, 0.2f);
		tInfoScr.ToogleDieOnFadeout (true);
    }

    public void _SpawnDialogYesNo(string pInfoText, string pOkButtonText, string pCancelButtonText, DialogYesNo.DialogResponse pDelegate)
    {
        GameObject tDialog = GetDialog(DialogTypes.YesNo);
        DialogYesNo tDialogScr = tDialog.GetComponent<DialogYesNo>();

        tDialogScr.SetInstructionText(pInfoText);

		tDialogScr.SetButtonText (pOkButtonText, pCancelButtonText);

        // The callback is attached only when one is given. Button labels are passed on even when
        // null or empty.
        if(pDelegate != null)
        {
            tDialogScr.AddDelegate(pDelegate);
        }

        tDialogScr.Fade(true, 0.3f, 0.2f);
        tDialogScr.ToogleDieOnFadeout(true);
    }

    public void _SpawnDialogEntry(string pInfoText, string pOkButtonText, string pCancelButtonText, DialogTextEntry.GetEnteredText pDelegate)
    {
        GameObject tDialog = GetDialog(DialogTypes.TextEntry);

        DialogTextEntry tDialogScr = tDialog.GetComponent<DialogTextEntry>();
        tDialogScr.SetInstructionText(pInfoText);

		tDialogScr.SetButtonText (pOkButtonText, pCancelButtonText);

        if(pDelegate != null)
        {
            tDialogScr.AddDelegate(pDelegate);
        }

        tDialogScr.Fade(true, 0.3f, 0.2f);
        tDialogScr.ToogleDieOnFadeout(true);
    }

    /// <summary>
    /// Each call creates a new dialog and nothing reuses an old one, so repeated calls stack
    /// dialogs on the canvas.
    /// </summary>
    public static void SpawnDialogInfo(string pInfoText, string pOkButtonText)
    {
        _mInstance._SpawnDialogInfo(pInfoText, pOkButtonText);
    }

    public static void SpawnDialogYesNo(string pInfoText, string pOkButtonText, string pCancelButtonText, DialogYesNo.DialogResponse pDelegate)
    {
        _mInstance._SpawnDialogYesNo(pInfoText, pOkButtonText, pCancelButtonText, pDelegate);
    }

	public static void SpawnDialogEntry(string pInfoText, string pOkButtonText, string pCancelButtonText, DialogTextEntry.GetEnteredText pDelegate)
    {
        _mInstance._SpawnDialogEntry(pInfoText, pOkButtonText, pCancelButtonText, pDelegate);
    }
}
