/*
 * An editor grid square. Moving onto it with the left button held paints the tile type picked in
 * LevelDataSpawner, either as a sprite or as modifier text. A click reports the square back to
 * LevelDataSpawner.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplaceRune : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
  private Sprite _mOverrideSpr = null;

	public SquareProps mProps;
	private string _mSqPropsStr = string.Empty;
  public int mTileID = 4;
	public int mX = -1;
	public int mY = -1;

	// Use this for initialization
	void Start()
	{
	}

  /// <summary>
  /// The setter writes to the Image on the first child, so the icon must stay child 0.
  /// </summary>
  public Sprite mOverrideSprite 
  {
    get
    {
      return _mOverrideSpr;
    }
    set
    {
      _mOverrideSpr = value;
      
      // Set the icon!
      transform.GetChild(0).GetComponent<Image>().overrideSprite = value;
    }
  }

	public string mSqPropsStr
	{
		get
		{
			return _mSqPropsStr;
		}

		set
		{
			_mSqPropsStr = value;
			// The text child must stay at index 1.
			transform.GetChild(1).GetComponent<Text>().text = value;
		}
	}

  public void OnPointerEnter(PointerEventData eventData)
	{
		Sprite aSelectedSprite = LevelDataSpawner.GetSquareSelectedSprite();
		string aModifierString = LevelDataSpawner.GetSquareSelectedModifier();

    if (Input.GetMouseButton(0) == true && aSelectedSprite != null)
    {
      mTileID = LevelDataSpawner.GetSquareSelectedType();

			// Without a modifier, the sprite is painted and the text cleared. With one, only the
			// text changes and the old sprite remains.
			if (string.IsNullOrEmpty(aModifierString))
			{
				mOverrideSprite = aSelectedSprite;
				mSqPropsStr = string.Empty;

			}
			else
			{
				mSqPropsStr = aModifierString;

			}
    }
  }

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		LevelDataSpawner.OnSquareSelected(this);
	}
}
