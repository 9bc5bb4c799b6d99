/*
 * Applies the level's background sprite once the play state first reaches GamePlay, then eases it
 * from 110% to normal size. SetColorMag tints it through the instance stored in Awake.
 */
using UnityEngine;

public class BackgroundLoader : MonoBehaviour {

    private static BackgroundLoader _mInstance = null;
    private bool mIsInitialized;
   
    void Awake(){
        _mInstance = this;
    }

    void Update(){
        if (PlayHandler.GetPlayState() == PlayHandler.PlayState.GamePlay && !mIsInitialized){
            
            InitBG();
            mIsInitialized = true;
        }
    }

    private void InitBG(){
        LevelData lLevelData = PlayHandler.GetLevelData();
        Sprite lBGSprite = ResourceManagerIc.GetSprite(lLevelData.mBackGroundImg, "Backgrounds");
        gameObject.GetComponentInParent<SpriteRenderer>().sprite = lBGSprite;
        gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.5f).setDelay(0.3f);
    }

    /// <summary>
    /// Equal RGB channels give a grey tint, tweened over 0.5 s; 1 gives white.
    /// </summary>
    public static void SetColorMag(float pColorMag){
      LeanTween.color(_mInstance.gameObject, new Color(pColorMag, pColorMag, pColorMag), .5f);
    }
}
