/*
 * Spawns a spear prefab under this object once per second at the world origin, gives it a polygon
 * collider and tweens it to local y -768 over 1.8 seconds.
 */
using UnityEngine;

public class SpearMovementTest : MonoBehaviour {

    public GameObject PrefabSpear;

    private float mTimer = 1.0f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        mTimer -= Time.deltaTime;
        if(mTimer <= 0.0f)
        {
            // Resetting to 1.0 drops any overshoot, so spawns drift slightly later than exact
            // one-second steps.
            mTimer = 1.0f;
            SpawnASpear();
        }
	}

    void SpawnASpear()
    {
        Vector3 _spawnPosition = Vector3.zero;
        GameObject _spear = Instantiate(PrefabSpear, _spawnPosition, Quaternion.identity, transform);
        _spear.AddComponent<PolygonCollider2D>();
        PeffectColorDestroyer _destroyer = _spear.GetComponent<PeffectColorDestroyer>();

        Vector3 _targetPosition = new Vector3(0.0f, -768.0f, 0.0f);

        LeanTween.moveLocal(_spear, _targetPosition, 1.8f);




    }
}
