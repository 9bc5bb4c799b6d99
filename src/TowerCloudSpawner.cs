/*
 * Spawns pooled clouds from random prefabs at a fixed interval, each with a random x offset, scale
 * and facing, lifted so the scaled sprite sits under a fixed height line.
 */
using Lean.Pool;
using UnityEngine;

public class TowerCloudSpawner : MonoBehaviour {
    public GameObject[] PrefabCloudSpawners;
    public float CloudSpawnTime = 1.0f;
    public GameObject CloudParent; 
    public int PreSpawn;

    float mSpawnTimer;

    void Start() {
        // Each pre-spawn adds one interval, so PreSpawn 3 with CloudSpawnTime 1 delays the first
        // timed spawn by 3 s.
        for (int i=0; i<PreSpawn; ++i) { mSpawnTimer += CloudSpawnTime; SpawnACloud(); }
    }
    void Update() {
        mSpawnTimer -= Time.deltaTime;

        if (mSpawnTimer <= 0.0f) {
            mSpawnTimer = CloudSpawnTime;
            SpawnACloud();
        }
    }

    void SpawnACloud() {
        int rndIx = UnityEngine.Random.Range(0, PrefabCloudSpawners.Length);
        GameObject aCloud = LeanPool.Spawn(PrefabCloudSpawners[rndIx], Vector3.zero, Quaternion.identity, CloudParent.transform);
        aCloud.SetActive(true);

        float rndPosX = UnityEngine.Random.Range(-640.0f, 640.0f);
        aCloud.transform.position = transform.position + new Vector3(rndPosX, 0, 0);
        
        // random scale
        float rndScale = UnityEngine.Random.Range(0.2f, 1.0f);
        aCloud.transform.localScale *= rndScale;

        // calculate sprite height based on rndScale, then shift up to regularise the spawn height point
        SpriteRenderer aScript = aCloud.GetComponent<SpriteRenderer>();
        Bounds bounds = aScript.sprite.bounds;
        const float SPAWN_Y_POS = 368.0f + 16.0f;
        // Adding this sets y to 384 minus the scaled half-height, whatever the spawner's height.
        // For example, extents.y 50 and rndScale 0.5 give y 359.
        float worldSpriteHeight = SPAWN_Y_POS - (((bounds.extents.y) * rndScale) + aCloud.transform.position.y);
        aCloud.transform.position += new Vector3(0, worldSpriteHeight, 0);

        // randomly flip
        int rndDir = UnityEngine.Random.Range(0, 2);
        // The integer Range excludes its upper bound, so there is an even chance of a 180-degree
        // turn about Y.
        if (rndDir == 1) aCloud.transform.Rotate(new Vector3(0, 1, 0), 180.0f);
    }
}
