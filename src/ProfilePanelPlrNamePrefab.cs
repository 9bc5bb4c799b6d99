/*
 * Holds one profile row's button and label; Highlight marks the row as selected by enabling or
 * disabling the Image on the same GameObject.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class ProfilePanelPlrNamePrefab : MonoBehaviour
{
	public Text ButtonText;
	public Button Button;

	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void Highlight(bool pHighlight) {
		if (pHighlight) {
			gameObject.GetComponent<Image>().enabled = true;
		} else {
			gameObject.GetComponent<Image>().enabled = false;
		}
	}
}
