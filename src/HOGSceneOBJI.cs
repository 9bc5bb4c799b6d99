/*
 * Base component for clickable scene objects. Per-instance state lives in the serializable
 * SceneObjectData, which GetSaveData and LoadSaveData move to and from JSON. Asset references in
 * SceneObjectDataStatic are not saved. Subclasses override OnClick and Fade. String user data is a
 * keyed list that StoreUserData and GetUserData manage, for example the "ObjectPickedID" link
 * between a clicked object and its picked sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class HOGSceneOBJI : MonoBehaviour {

    [System.Serializable]
    public class SceneObjectDataStatic
    {
        public GameObject[] mObjs;
        public Sprite[] mSprites;
        public PolygonCollider2D[] mColliders;
    }

    [System.Serializable]
    public class ObjDataString
    {
        public string mId = string.Empty;
        public string mValue = string.Empty;

        public ObjDataString(string pId, string pVal)
        {
            mId = pId;
            mValue = pVal;
        }
    }

    [System.Serializable]
    public class ObjDataInt
    {
        public string mId = string.Empty;
        public int mValue = 0;

        public ObjDataInt(string pId, int pVal)
        {
            mId = pId;
            mValue = pVal;
        }
    }

    [System.Serializable]
    public class SceneObjectData
    {
        public string mId = string.Empty;
        public bool mEnabled = true;
        /// <summary>
        /// mState and mStateTimer are used as state-machine fields by subclasses such as
        /// HOGSceneObjPicked.
        /// </summary>
        public int mCurCollider = 0;
        public int mState = 0;
        public float mStateTimer = 0;
        public string mName;
        /// <summary>
        /// Event names to enqueue. HOGSceneOBJPickable uses only the first entry.
        /// </summary>
        public string[] mEvents;
        public List<ObjDataString> mUserDataStr = new List<ObjDataString>();
        public List<ObjDataInt> mUserDataInt = new List<ObjDataInt>();
    }

    public SceneObjectDataStatic mObjDataStatic;
    public SceneObjectData mObjData;

    void Start()
    {
    }

    void Update()
    {
    }

    public virtual string GetSaveData()
    {
        string lStr = JsonUtility.ToJson(mObjData);
        return lStr;
    }

    public virtual void LoadSaveData(string pVars)
    {
        // Replaces the whole mObjData, so user data stored before the load is lost.
        mObjData = JsonUtility.FromJson<SceneObjectData>(pVars);
    }

    public virtual bool OnClick(HOGSceneOBJI pObj, Vector3 pWorldPos)
    {
        if (mObjData.mEnabled == false)
        {
            return false;
        }

        return false;
    }

    public virtual void Fade(bool pFadeIn, float pFadeTimer, float pDelay)
    {
        if (pFadeIn == true)
        {
            LeanTween.alpha(gameObject, 1.0f, pFadeTimer).setDelay(pDelay);
        }
        else
        {
            LeanTween.alpha(gameObject, 0.0f, pFadeTimer).setDelay(pDelay);
        }
    }

    public virtual void ToggleEnable(bool pEnable)
    {
        mObjData.mEnabled = pEnable;
    }

    public virtual void ToggleCollider(bool pEnable)
    {
        // Requires a Collider2D on the same GameObject; the result is used without a null check.
        Collider2D aCol = gameObject.GetComponent<Collider2D>();
        aCol.enabled = pEnable;
    }

    /// <summary>
    /// Linear search for the first entry whose ID matches pVariableName, or -1 if there is none.
    /// </summary>
    int GetIndex(string pVariableName, string pData)
    {
        for (int lIx = 0; lIx < mObjData.mUserDataStr.Count; ++lIx)
        {
            if (mObjData.mUserDataStr[lIx].mId == pVariableName)
            {
                return lIx;
            }
        }

        return -1;
    }

    /// <summary>
    /// Overwrites an existing ID in place and appends otherwise. IDs written only through this
    /// method therefore stay unique.
    /// </summary>
    public virtual void StoreUserData(string pVariableName, string pData)
    {
        int lIndex = GetIndex(pVariableName, pData);
        ObjDataString lUserData = new ObjDataString(pVariableName, pData);
        if (lIndex >= 0)
        {
            mObjData.mUserDataStr[lIndex] = lUserData;
        }
        else
        {
            mObjData.mUserDataStr.Add(lUserData);
        }
    }

    public string GetUserData(string pVariableName)
    {
        for (int lIx = 0; lIx < mObjData.mUserDataStr.Count; ++lIx)
        {
            if (mObjData.mUserDataStr[lIx].mId == pVariableName)
            {
                return mObjData.mUserDataStr[lIx].mValue;
            }
        }

        // A missing key yields an empty string rather than null.
        return string.Empty;
    }
}
