// Stand-in for the Lean Pool object-pooling asset (namespace Lean.Pool): IPoolable, LeanGameObjectPool and
// the static LeanPool, with only what the game's scripts call. Spawn reuses a despawned clone or
// instantiates one; Despawn (also delayed, in scaled time) deactivates the clone and returns it to its pool.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    /// <summary>Components of a pooled clone that want to hear when it is spawned or despawned.</summary>
    public interface IPoolable
    {
        void OnSpawn();

        void OnDespawn();
    }

    /// <summary>The pool of one prefab: the clones it spawned that are out, and the despawned ones kept for reuse.</summary>
    public class LeanGameObjectPool : MonoBehaviour
    {
        public GameObject Prefab;

        [System.NonSerialized] List<GameObject> mSpawned = new List<GameObject>();
        [System.NonSerialized] List<GameObject> mDespawned = new List<GameObject>();

        void Awake()
        {
            LeanPool.mPools.Add(this);
        }

        void OnDestroy()
        {
            LeanPool.mPools.Remove(this);
        }

        internal bool HasSpawned(GameObject pClone)
        {
            return mSpawned.Contains(pClone);
        }

        internal bool HasDespawned(GameObject pClone)
        {
            return mDespawned.Contains(pClone);
        }

        internal GameObject Spawn(Vector3 pPosition, Quaternion pRotation, Transform pParent)
        {
            GameObject lClone = null;
            while (lClone == null && mDespawned.Count > 0)
            {
                lClone = mDespawned[mDespawned.Count - 1];
                mDespawned.RemoveAt(mDespawned.Count - 1);
            }
            if (lClone != null)
            {
                lClone.transform.SetParent(pParent, false);
                lClone.transform.position = pPosition;
                lClone.transform.rotation = pRotation;
                lClone.SetActive(true);
            }
            else
            {
                lClone = Instantiate(Prefab, pPosition, pRotation, pParent);
            }
            mSpawned.Add(lClone);
            foreach (IPoolable lPoolable in lClone.GetComponentsInChildren<IPoolable>(true))
            {
                lPoolable.OnSpawn();
            }
            return lClone;
        }

        internal void Despawn(GameObject pClone)
        {
            mSpawned.Remove(pClone);
            foreach (IPoolable lPoolable in pClone.GetComponentsInChildren<IPoolable>(true))
            {
                lPoolable.OnDespawn();
            }
            pClone.SetActive(false);
            pClone.transform.SetParent(transform, false);
            mDespawned.Add(pClone);
        }

        /// <summary>Despawns every clone this pool spawned that is still out.</summary>
        public void DespawnAll()
        {
            foreach (GameObject lClone in mSpawned.ToArray())
            {
                if (lClone != null)
                {
                    LeanPool.DespawnNow(lClone);
                }
            }
            mSpawned.RemoveAll(pClone => pClone == null);
        }
    }

    /// <summary>Spawns and despawns through the pool of each prefab.</summary>
    public static class LeanPool
    {
        internal static List<LeanGameObjectPool> mPools = new List<LeanGameObjectPool>();

        class DelayedDespawn
        {
            public GameObject mClone;
            public float mDelay;
        }

        static List<DelayedDespawn> mDelayed = new List<DelayedDespawn>();

        public static GameObject Spawn(GameObject pPrefab, Vector3 pPosition, Quaternion pRotation, Transform pParent)
        {
            LeanGameObjectPool lPool = mPools.Find(pPool => pPool != null && pPool.Prefab == pPrefab);
            if (lPool == null)
            {
                GameObject lPoolObject = new GameObject("Pool (" + pPrefab.name + ")");
                lPool = lPoolObject.AddComponent<LeanGameObjectPool>();
                lPool.Prefab = pPrefab;
                if (!mPools.Contains(lPool))
                {
                    mPools.Add(lPool);
                }
            }
            return lPool.Spawn(pPosition, pRotation, pParent);
        }

        /// <summary>Despawns the clone after pDelay seconds of scaled time (at once when 0).</summary>
        public static void Despawn(GameObject pClone, float pDelay = 0f)
        {
            if (pClone == null)
            {
                return;
            }
            if (pDelay > 0f)
            {
                mDelayed.Add(new DelayedDespawn { mClone = pClone, mDelay = pDelay });
                return;
            }
            DespawnNow(pClone);
        }

        internal static void DespawnNow(GameObject pClone)
        {
            mDelayed.RemoveAll(pEntry => (object)pEntry.mClone == (object)pClone);
            foreach (LeanGameObjectPool lPool in mPools)
            {
                if (lPool == null)
                {
                    continue;
                }
                if (lPool.HasSpawned(pClone))
                {
                    lPool.Despawn(pClone);
                    return;
                }
                if (lPool.HasDespawned(pClone))
                {
                    return;
                }
            }
            // No pool spawned it.
            Object.Destroy(pClone);
        }

        /// <summary>Runs the delayed despawns that are due; called by the engine once per frame.</summary>
        internal static void UpdateAll()
        {
            float lDeltaTime = Time.deltaTime;
            foreach (DelayedDespawn lEntry in mDelayed.ToArray())
            {
                lEntry.mDelay -= lDeltaTime;
                if (lEntry.mDelay <= 0f && mDelayed.Remove(lEntry) && lEntry.mClone != null)
                {
                    DespawnNow(lEntry.mClone);
                }
            }
        }

        internal static void ResetAll()
        {
            mPools.Clear();
            mDelayed.Clear();
        }
    }
}
