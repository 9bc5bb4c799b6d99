using UnityEngine;
using Lean.Pool;

/// <summary>
/// Pooled effect that plays its particle systems for ShowTime seconds after each spawn.
/// </summary>
public class PEffectShuffle : MonoBehaviour, IPoolable
{

    public ParticleSystem[] ParticleSystems;
    private float mTimer = 0f;
    public float ShowTime = 1f;

    void Update()
    {
        if (mTimer > 0f)
        {
            mTimer -= Time.deltaTime;
            if (mTimer <= 0f)
            {
                // With no systems assigned, the timer still counts down but nothing is stopped.
                if (ParticleSystems == null || ParticleSystems.Length <= 0)
                    return;

                for (int i = 0; i < ParticleSystems.Length; ++i)
                {
                    ParticleSystems[i].Stop();
                }
            }
        }
    }

    /// <summary>
    /// OnSpawn is called when the object is used from the pool
    /// </summary>
    public void OnSpawn()
    {
        if (ParticleSystems == null || ParticleSystems.Length <= 0)
            return;

        mTimer = ShowTime;
        for (int i = 0; i < ParticleSystems.Length; ++i)
        {
            ParticleSystems[i].Play();
        }
    }

    /// <summary>
    /// OnDespawn is called before object is being backed in the pool
    /// </summary>
    public void OnDespawn()
    {
        if (ParticleSystems == null || ParticleSystems.Length <= 0)
            return;

        for (int i = 0; i < ParticleSystems.Length; ++i)
        {
            // Clearing here keeps particles from one use from showing when the object is next
            // spawned.
            ParticleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
