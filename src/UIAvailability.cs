/*
 * Hides this object at Start if Windows appears in UnAvailableOnPlatforms; other entries leave it
 * shown. For example, {iOS, Windows} hides it and {Android} does not.
 */
using UnityEngine;

public class UIAvailability : MonoBehaviour
{
	public enum Platforms
	{
		iOS,
		Android,
		Windows,
		MacOs
	}
	public UIAvailability.Platforms[] UnAvailableOnPlatforms;
	private void Start()
	{
		bool available = true;
		for (int i = 0; i < this.UnAvailableOnPlatforms.Length; i++)
		{
			UIAvailability.Platforms platform = this.UnAvailableOnPlatforms[i];
			if (platform == UIAvailability.Platforms.Windows)
			{
				available = false;
				break;
			}
		}
		if (!available)
		{
			base.gameObject.SetActive(false);
		}
	}
}
