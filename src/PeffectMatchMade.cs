/*
 * Pooled burst shown when a match is made: three particle systems play on spawn, and the object
 * schedules its own despawn after Lifetime seconds. SetMaterial and SetColor fetch components
 * directly, so they work whether or not the object has been spawned yet.
 */
using UnityEngine;
using Lean.Pool;

public class PEffectMatchMade : MonoBehaviour, IPoolable 
{
	public GameObject ObjShockWave;
    public GameObject ObjCircularRune;
    public GameObject ObjSmoke;
    public GameObject ObjRandomRune1;

    private ParticleSystem mPsysCircularRune;
    private ParticleSystem mPsysSmoke;
    private ParticleSystem mPsysRandomRune;

	public float Lifetime = 1.0f;
	
    ///-------------------------------------------------------
    private void Init()
    {
		mPsysCircularRune = ObjCircularRune.GetComponent<ParticleSystem>();
		mPsysSmoke = ObjSmoke.GetComponent<ParticleSystem>();
		mPsysRandomRune = ObjRandomRune1.GetComponent<ParticleSystem>();
    }
	
    ///-------------------------------------------------------
	public void SetMaterial(Material pMatCircularRune, Material pMatSmoke, Material pMatRandomRune1)
	{
		ParticleSystemRenderer psr = ObjCircularRune.GetComponent<ParticleSystemRenderer>();
		psr.material = pMatCircularRune;

		psr = ObjSmoke.GetComponent<ParticleSystemRenderer>();
		psr.material = pMatSmoke;

		psr = ObjRandomRune1.GetComponent<ParticleSystemRenderer>();
		psr.material = pMatRandomRune1;
	}
	
    ///-------------------------------------------------------
	public void SetColor(Color pCol)
	{
		ParticleSystem ps = ObjCircularRune.GetComponent<ParticleSystem>();
		ParticleSystem.MainModule m = ps.main;
		ParticleSystem.MinMaxGradient og = m.startColor;
		// Only RGB changes; each system keeps its start alpha.
		og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
		m.startColor = og;
		
		ps = ObjSmoke.GetComponent<ParticleSystem>();
		m = ps.main;
		og = m.startColor;
		og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
		m.startColor = og;
		
		ps = ObjRandomRune1.GetComponent<ParticleSystem>();
		m = ps.main;
		og = m.startColor;
		og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
		m.startColor = og;
		
		if(ObjShockWave != null)
		{ 
		}
	}
	
    ///-------------------------------------------------------
    /// Lean Pooling
    public void OnSpawn () 
    {
		// The despawn is scheduled before playback, so every spawn returns to the pool after
		// Lifetime seconds without any outside call.
		LeanPool.Despawn(gameObject, Lifetime);
		// Components are looked up on the first spawn only; later spawns reuse them.
		if (mPsysCircularRune == null)
		{
			Init();
		}
		mPsysCircularRune.Play();
		mPsysSmoke.Play();
		mPsysRandomRune.Play();
		
    }

    public void OnDespawn () 
    {
		// Assumes OnSpawn has already run Init to fill these fields.
		mPsysCircularRune.Stop();
		mPsysSmoke.Stop();
		mPsysRandomRune.Stop();
    }
};
