/*
 * Destroys the objects returned by the TowerGenerator and GameManagerIc instance accessors: the
 * first in Awake, the second in Start, each only when its accessor returns non-null.
 */
using UnityEngine;

public class DestroyDontDestroyOnLoad : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    { 
        TowerGenerator lTowerGen = TowerGenerator.GetInstance();
        if (lTowerGen != null)
        {
            Destroy(lTowerGen.gameObject);
        }
    }
    void Start()
    {
        GameManagerIc lGameMgr = GameManagerIc.GetInstance();
        if (lGameMgr != null)
        {
            Destroy(lGameMgr.gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

}
