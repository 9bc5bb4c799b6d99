using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button of the tower screen as TowerSceneManager animates it; mMainButton is set only on
/// buttons that shine (Play).
/// </summary>
[Serializable]
public class TowerButtons
{
    public RectTransform mRectTransform;
    public CanvasGroup mCanvasGroup;
    public Button mButton;
    public MainButton mMainButton;
}
