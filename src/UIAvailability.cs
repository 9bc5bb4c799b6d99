using UnityEngine;

/// <summary>
/// Deactivates this object at start when Windows is in the unavailable list.
/// </summary>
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
		// Stays true unless Windows is listed; other platforms in the list have no effect.
		bool flag = true;
		UIAvailability.Platforms[] unAvailableOnPlatforms = this.UnAvailableOnPlatforms;
		for (int i = 0; i < unAvailableOnPlatforms.Length; i++)
		{
			UIAvailability.Platforms platforms = unAvailableOnPlatforms[i];
			if (platforms == UIAvailability.Platforms.Windows)
			{
				flag = false;
				break;
			}
		}
		if (!flag)
		{
			base.gameObject.SetActive(false);
		}
	}
}
