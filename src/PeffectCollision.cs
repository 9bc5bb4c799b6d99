/*
 * Pooled particle effect that plays its particle system each time LeanPool spawns it and stops it
 * on despawn.
 */
using UnityEngine;
using Lean.Pool;

public class PeffectCollision : MonoBehaviour, IPoolable
{
    public GameObject ObjParticleSystem;

    private ParticleSystem mPsys;

    ///-------------------------------------------------------
    /// Lean Pooling
    public void OnSpawn () 
    {
        mPsys = ObjParticleSystem.GetComponent<ParticleSystem>();
        mPsys.Play();
    }

    public void OnDespawn () 
    {
        if (mPsys != null)
        {
            mPsys.Stop();
        }
    }
};
