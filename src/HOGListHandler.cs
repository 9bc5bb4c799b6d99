/*
 * Shows the list of objects to find as text entries under mObjGrid and tracks them by object id.
 * Other classes query or remove an entry through the GetHOGListObjByID and RemoveHOGListObjByID
 * events. A query is answered with a TakeHOGListObjText event, and removing the last entry
 * enqueues HOGObjectsAllFound. A static count of the entries left is available once the instance
 * has woken.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using I2.Loc;

public class HOGListHandler : MonoBehaviour {
    static HOGListHandler _mInstance = null;
    public GameObject mObjGrid;
    
    public GameObject PrefaHOGText;
    
    Dictionary<string, TextObjToFind> mObjsToFind = new Dictionary<string, TextObjToFind>();

    void Awake() {
        _mInstance = this;
    }

    void Start () {
        AddEventHandlers();
    }
    void OnDestroy () { RemoveEventHandlers(); }

    void Update () {
        
    }

    public void LoadHogListText(List<HOGSceneOBJI> pHOGSceneOBJs) {
        // An empty or null list leaves the current entries untouched.
        if (pHOGSceneOBJs == null || pHOGSceneOBJs.Count <= 0) return;

        // destroy all existing gameObjects
        int childCount = mObjGrid.transform.childCount;
        // This loop does not clear mObjsToFind, and an id already in it makes Add throw.
        for (int i=0; i<childCount; ++i) {
            // Unity's Destroy takes effect at the end of the frame, so indexing children by i
            // still works while the loop runs.
            Destroy(mObjGrid.transform.GetChild(i).gameObject);
        }

        // create new ones
        for (int i = 0; i < pHOGSceneOBJs.Count; ++i) {
            GameObject objText = Instantiate(PrefaHOGText, mObjGrid.transform);
            TextObjToFind textTmp = objText.GetComponent<TextObjToFind>();
            // The tween serves only as a 0.4 s timer, after which the text's pivot is centred.
            LeanTween.value(objText, 0.0f, 1.0f, 0.4f).setOnComplete(() => textTmp.SetPivotAtTextCentre());
            textTmp.text = LocalizationManager.GetTranslation(pHOGSceneOBJs[i].mObjData.mName);
            mObjsToFind.Add(pHOGSceneOBJs[i].mObjData.mId, textTmp);
        }
    }

    public TextObjToFind GetHOGListText(string pId) {
        TextObjToFind hogObj = null;
        if (!string.IsNullOrEmpty(pId)) mObjsToFind.TryGetValue(pId, out hogObj);
        return hogObj;
    }

    public TextObjToFind RemoveHOGListText(string pID) {
        TextObjToFind hogObj = null;
        if (!string.IsNullOrEmpty(pID)) {
            if (mObjsToFind.TryGetValue(pID, out hogObj)) mObjsToFind.Remove(pID);
        }
        return hogObj;
    }

    void AddEventHandlers() {
        GameEventManagerIc.AddHandler("GetHOGListObjByID", GameEventHandler);
        GameEventManagerIc.AddHandler("RemoveHOGListObjByID", GameEventHandler);
    }
    void RemoveEventHandlers() {
        GameEventManagerIc.RemoveHandler("GetHOGListObjByID", GameEventHandler);
        GameEventManagerIc.RemoveHandler("RemoveHOGListObjByID", GameEventHandler);
    }
    void GameEventHandler(GameEventIc pEvent) {
        if (pEvent.mEventType == "GetHOGListObjByID") {
            object[] aData = (object[])pEvent.mEventData;
            string aId = (string)aData[0];

            TextObjToFind aObj = GetHOGListText(aId);
            // The reply carries the id along with the text, which is null when no entry matches.
            GameEventManagerIc.EnqueueEvent("TakeHOGListObjText", new object[] { aId, aObj });
        }
        else if (pEvent.mEventType == "RemoveHOGListObjByID") {
            object[] aData = (object[])pEvent.mEventData;
            string aId = (string)aData[0];

            TextObjToFind aObj = RemoveHOGListText(aId);
            aObj.Fade(false, 0.3f);
            // Reaching zero entries signals that all objects are found.
            if (mObjsToFind.Count == 0) { GameEventManagerIc.EnqueueEvent("HOGObjectsAllFound", 1.2f); }
        }
    }

    public static int GetNumObjectsLeftToFind() {
        if (_mInstance != null) return _mInstance.mObjsToFind.Count;
        // -1 means no instance exists yet.
        return -1;
    }
}
