/*
 * Opens the Windows store URL on click when that field is set. A null or empty value makes the
 * click do nothing.
 */
using UnityEngine;

public class UIAppstoreButton : MonoBehaviour
{
	public string MacAppstoreURL;
	public string iOSAppstoreURL;
	public string AndroidAppstoreURL;
	public string WindowsAppstoreURL;
	public string AmazonAppstoreURL;
	public bool mIsActive;
	public bool mIsAmazon;
	public void OnClick()
	{
		if (!string.IsNullOrEmpty(this.WindowsAppstoreURL))
		{
			Application.OpenURL(this.WindowsAppstoreURL);
		}
	}
}
