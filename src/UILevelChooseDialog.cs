using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tower's replay chooser: one button per completed level under mButtonParent, made from
/// mLevelButtonPrefab (a Button with a Text child) and named "LevelButton&lt;index&gt;". Choosing a
/// level enqueues "StartPlayingLevel" with the level index; TowerSceneManager then plays it. The
/// panel itself is faded in by TowerSceneManager and out here through its FadeCanvasGroupPanel.
/// </summary>
public class UILevelChooseDialog : MonoBehaviour
{
    public GameObject mLevelButtonPrefab;
    public Transform mButtonParent;

    /// <summary>
    /// pLevelsCompleted is the save's mCountLevelsCompleted, which holds the index of the highest
    /// level won (PlayStatsManagerIc), or the level count for test profiles; levels 0 to it are
    /// offered, as far as the level set goes.
    /// </summary>
    public void Init(int pLevelsCompleted)
    {
        // Destroy is deferred to the end of the frame, so the child count stays fixed here.
        for (int i = 0; i < mButtonParent.childCount; i++)
        {
            Destroy(mButtonParent.GetChild(i).gameObject);
        }

        int lLastLevel = pLevelsCompleted;
        int lNumLevels = LevelDataMananger.GetLevelSetNumLevels(GameManagerIc.GetLevelFilePath());
        if (lLastLevel > lNumLevels - 1)
        {
            lLastLevel = lNumLevels - 1;
        }

        for (int i = 0; i <= lLastLevel; i++)
        {
            GameObject lButtonObj = Instantiate(mLevelButtonPrefab, mButtonParent, false);
            lButtonObj.name = "LevelButton" + i;
            lButtonObj.SetActive(true);
            lButtonObj.GetComponentInChildren<Text>().text = (i + 1).ToString();

            // Copied per iteration so each listener keeps its own level.
            int lLevelIx = i;
            lButtonObj.GetComponent<Button>().onClick.AddListener(() => OnLevelChosen(lLevelIx));
        }
    }

    public void OnLevelChosen(int pLevelIx)
    {
        AudioManager.PlaySfx("ui_button_click_big");
        // The buttons go dead at once, so a second click cannot start another level.
        foreach (Button lButton in mButtonParent.GetComponentsInChildren<Button>())
        {
            lButton.interactable = false;
        }
        gameObject.GetComponent<FadeCanvasGroupPanel>().Fade(false, 0.2f, 0f);
        GameEventManagerIc.EnqueueEvent("StartPlayingLevel", pLevelIx);
    }

    /// <summary>
    /// For a close button: leaves without choosing.
    /// </summary>
    public void OnButtonClose()
    {
        AudioManager.PlaySfx("ui_button_click_small");
        gameObject.GetComponent<FadeCanvasGroupPanel>().Fade(false, 0.2f, 0f);
    }
}
