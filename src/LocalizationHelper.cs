/*
 * Fills a Text or TextMeshProUGUI on this object with the I2 translation of TextID, formatted with
 * optional Args, once at Start and again whenever DoLocalize is called.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;
using TMPro;

public class LocalizationHelper : MonoBehaviour {

	Text mTxt;
	TextMeshProUGUI mTxtMeshGUI;


	public string[] Args;
	public string TextID = string.Empty;

	void Awake(){

		mTxt = gameObject.GetComponent<Text> ();

		if (mTxt == null) {
			// TextMeshProUGUI is looked up only when no legacy Text exists, so Text wins if both
			// are present.
			mTxtMeshGUI = gameObject.GetComponent<TextMeshProUGUI> ();
		}
	}

	// Use this for initialization
	void Start () {

		DoLocalize ();
	}

	public void DoLocalize(){
		if ((mTxt == null && mTxtMeshGUI == null) ||  string.IsNullOrEmpty(TextID) )
		{
			return;
		}

		//---------------------------------------------------
        string tOriginalStr = LocalizationManager.GetTranslation(TextID);

        // Turns literal backslash-n sequences in the translation into real line breaks.
        tOriginalStr = tOriginalStr.Replace(@"\n", "\n");

		if (Args == null || Args.Length == 0) {
            tOriginalStr = tOriginalStr;
		} else if (Args.Length == 1) {
            // A single argument fills {0}. Two or more go in as the params array, so Args
            // {"A","B"} fill {0} and {1}.
            tOriginalStr = string.Format(tOriginalStr, Args[0]);
		} else if (Args.Length >= 2) {
			tOriginalStr = string.Format(tOriginalStr , Args);
		}

		// set the text
		if (mTxt != null) {
            mTxt.text = tOriginalStr;
		} else if (mTxtMeshGUI != null) {
            mTxtMeshGUI.text = tOriginalStr;
		} else {
			// do nothing
		}
	}
}
