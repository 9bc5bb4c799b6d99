/*
 * Makes a scene object clickable once. The first valid click announces the pick, sends the
 * object's first configured event with { this, click position, first static object }, fades the
 * object out, disables its collider and marks it as state 1.
 */
using UnityEngine;

public class HOGSceneOBJPickable : HOGSceneOBJI
{
    void Start()
    {
    }
    void Update()
    {
    }

    public override bool OnClick(HOGSceneOBJI pObj, Vector3 pWorldPos)
    {
        if (mObjData.mEnabled == false)
        {
            return false;
        }

        // State 1 means already picked, so any later click is ignored and returns false.
        if (mObjData.mState == 1)
        {
            return false;
        }

        // Sends "HOGObjectPicked" before the configured event. Stats and sound react to it even
        // when mEvents is empty.
        GameEventManagerIc.EnqueueEvent("HOGObjectPicked", gameObject);

        GameObject aObj = mObjDataStatic.mObjs[0];
        
        object[] lEventData = new object[] { this, pWorldPos, aObj };
        if ((mObjData.mEvents != null) && (mObjData.mEvents.Length > 0))
        {
            GameEventManagerIc.EnqueueEvent(mObjData.mEvents[0], lEventData);
        }


        Fade(false, 0.1f, 0.0f);
        ToggleCollider(false);
        mObjData.mState = 1;

        return true;
    }
}
