/*
 * On a HintButtonActivated event, moves a particle effect onto one randomly chosen object still
 * left to find and plays it. The remaining objects are read from HOGHandler's live list.
 */
using Lean.Pool;
using System.Collections.Generic;
using UnityEngine;

public class HOGHintDisplay : MonoBehaviour
{
    public GameObject HintParticleSystem;
    public HOGHandler mScriptHogHandler;

    ParticleSystem mPsysHint;

    void Start () {
        AddEventHandlers();

        mPsysHint = HintParticleSystem.GetComponent<ParticleSystem>();
    }
    void OnDestroy() { RemoveEventHandlers(); }

    public void DisplayHint() {
        // Fetched again here in case DisplayHint runs before Start has cached it.
        if (mPsysHint == null) {
            mPsysHint = HintParticleSystem.GetComponent<ParticleSystem>();
        }

        List<GameObject> remainingObjs = mScriptHogHandler.GetObjsInUse();
        // Nothing is shown once every object has been found.
        if (remainingObjs == null || remainingObjs.Count <= 0) return;

        // select a random object and let it glow bright
        int randomIx = UnityEngine.Random.Range(0, remainingObjs.Count);
        HintParticleSystem.transform.position = remainingObjs[randomIx].transform.position;
        mPsysHint.Play();
    }

    void AddEventHandlers() { GameEventManagerIc.AddHandler("HintButtonActivated", GameEventHandler); }
    void RemoveEventHandlers() { GameEventManagerIc.RemoveHandler("HintButtonActivated", GameEventHandler); }
    void GameEventHandler(GameEventIc pEvent) {
        if (pEvent.mEventType == "HintButtonActivated") DisplayHint();
    }
}
