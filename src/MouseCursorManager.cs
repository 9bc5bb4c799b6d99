/*
 * Keeps one persistent instance that swaps the mouse cursor. The static SetMouseCursor forwards to
 * that instance, which uses the enum value as an index into the texture and hotspot arrays, or
 * restores the system cursor for None.
 */
using UnityEngine;

public class MouseCursorManager : MonoBehaviour
{
	private static MouseCursorManager _mInstance = null;

	public enum MouseCursorId
	{
		None,
		Pointer,
		Hand,
		Trident,
		Shuffle
	}

	public Texture2D[] MouseTextures;
	public Vector2[] Hotspots;

	private void Awake()
	{
		if (_mInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		_mInstance = this;
		DontDestroyOnLoad(this);
	}

	private void Start() { }

	private void Update()
	{
	}

	private void _SetMouseCursor(MouseCursorId pCursorID)
	{
		int i = (int)pCursorID;
		// Ids past the end of either array are ignored, which leaves the current cursor unchanged.
		if (i > MouseTextures.Length -1 ||
			i > Hotspots.Length -1)
		{
			return;
		}

		if ((int)pCursorID > (int)MouseCursorId.None)
		{
			Cursor.SetCursor(MouseTextures[i], Hotspots[i], CursorMode.ForceSoftware);
		}
		else
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}

	public static void SetMouseCursor(MouseCursorId pCursorID)
	{
		_mInstance._SetMouseCursor(pCursorID);
	}
}
