/*
 * Chooses which scene objects must be found for the setup picked by index, enables them and
 * disables every other object listed in ObjectsAll. The chosen objects and their HOGSceneOBJI
 * scripts are kept in two lists that shrink when a HOGObjectPicked event arrives. Those live lists
 * are handed to other classes.
 */
using System.Collections.Generic;
using UnityEngine;

public class HOGHandler : MonoBehaviour
{
    public GameObject[] ObjectsAll;
    public HOGData[] mHOGData;
    public string mLevelName = string.Empty;

    List<GameObject> mObjectsInUse = new List<GameObject>();
    List<HOGSceneOBJI> mObjScripts = new List<HOGSceneOBJI>();

    void Start() {
        AddEventHandlers();
    }
    void OnDestroy() { RemoveEventHandlers(); }

    /// <summary>
    /// pLoadIx must be below GetNumHogData. Each object in ObjectsAll must appear only once, since
    /// Dictionary.Add throws on a duplicate.
    /// </summary>
    public void Init(int pLoadIx) {
        Dictionary<GameObject, int> objsInUse = new Dictionary<GameObject, int>();
        for (int i=0; i<ObjectsAll.Length; ++i) {
            objsInUse.Add(ObjectsAll[i], i);
        }

        HOGData aHOGData = mHOGData[pLoadIx];
        mObjectsInUse.Clear();
        mObjScripts.Clear();

        // begin by choosing some random objects
        List<GameObject> randomObjChosen = new List<GameObject>();
        randomObjChosen.AddRange(aHOGData.ObjectsRandomized);

        // Fixed objects fill the first slots in order, and the rest are drawn from the random pool
        // without repeats. For example, 2 fixed objects and NumObjectsToFind 5 give both fixed
        // objects plus 3 distinct random ones.
        for (int i = 0; i < aHOGData.NumObjectsToFind; ++i) {
            if (i < aHOGData.ObjectsFixed.Length) {     // put the fixed ones first
                mObjectsInUse.Add(aHOGData.ObjectsFixed[i]);
            }
            else {      // after it is exhanted then start getting random ones
                int rndIx = UnityEngine.Random.Range(0, randomObjChosen.Count);
                mObjectsInUse.Add(randomObjChosen[rndIx]);
                randomObjChosen.RemoveAt(rndIx);
            }
        }

        // activate the objects
        for (int i=0; i<mObjectsInUse.Count; ++i) {
            // Whatever is left in the dictionary afterwards gets disabled below; a chosen object
            // missing from ObjectsAll is still enabled.
            if (objsInUse.ContainsKey(mObjectsInUse[i])) objsInUse.Remove(mObjectsInUse[i]);

            HOGSceneOBJI aScript = mObjectsInUse[i].GetComponent<HOGSceneOBJI>();
            mObjScripts.Add(aScript);

            aScript.ToggleEnable(true);
            aScript.ToggleCollider(true);
        }

        // deactivates all the remaining objects
        foreach (KeyValuePair<GameObject, int> aPair in objsInUse) {
            aPair.Key.GetComponent<HOGSceneOBJI>().ToggleEnable(false);
            aPair.Key.GetComponent<HOGSceneOBJI>().ToggleCollider(false);
        }
    }
    /// <summary>
    /// Returns the live list, so callers see the removals made by GameEventHandler.
    /// </summary>
    public List<GameObject> GetObjsInUse() { return mObjectsInUse; }
    public List<HOGSceneOBJI> GetObjScriptsInUse() { return mObjScripts; }
    public int GetNumHogData() { if (mHOGData != null) return mHOGData.Length; return 0; }

    void AddEventHandlers() { GameEventManagerIc.AddHandler("HOGObjectPicked", GameEventHandler); }
    void RemoveEventHandlers() { GameEventManagerIc.RemoveHandler("HOGObjectPicked", GameEventHandler); }
    void GameEventHandler(GameEventIc pEvent) {
        if (pEvent.mEventType == "HOGObjectPicked") {
            GameObject aObj = (GameObject)pEvent.mEventData;
            HOGSceneOBJI aScript = aObj.GetComponent<HOGSceneOBJI>();
            mObjectsInUse.Remove(aObj);
            mObjScripts.Remove(aScript);
        }
    }
}
