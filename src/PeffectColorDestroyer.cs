/*
 * Pooled trail effect that flies along a list of points and then despawns itself. After LeanPool
 * spawns it, callers set its colour, call SetTimer to fix when it dies and MoveOnPath2 to start
 * the flight. Update then tweens to one path point per step and, once the lifetime runs out, stops
 * emission and despawns after the fade-out delay. The particle systems are cached once and their
 * emission rates restored on every spawn, since the end of life sets them to zero.
 */
using UnityEngine;

using Lean.Pool;

public class PeffectColorDestroyer : MonoBehaviour, IPoolable
{
    public GameObject ObjSmoke;
    public GameObject ObjRandomRune;
    public GameObject ObjCircularRune;
    public TrailRenderer mTrailRenderer;

    private float mLifetime = 0f;
    private float mFadeOutTime = 0f;
    private int mPathIx = 0;
    private float mTimer = 0f;
    private float mPathTimer = 0f;
    private Vector3[] mPath;
    private bool mStartArc = false;
    private ParticleSystem mPsys1;
    private ParticleSystem mPsys2;
    private ParticleSystem mPsys3;
    private ParticleSystem.MinMaxCurve mRate1;
    private ParticleSystem.MinMaxCurve mRate2;

    private void Init()
    {
        mLifetime = 0f;
        mFadeOutTime = 0f;
        mPathIx = 0;
        mTimer = 0f;
        mPathTimer = 0f;
        mStartArc = false;
        
        // The original emission rates are captured only when the systems are first cached, before
        // Update has zeroed them, and are written back below on every spawn so a reused object
        // emits again.
        if(mPsys1 == null)
        {
            mPsys1 = ObjSmoke.GetComponent<ParticleSystem>();
            if (mPsys1 != null) { mRate1 = mPsys1.emission.rateOverTime; }
        }
        if(mPsys2 == null)
        {
            mPsys2 = ObjRandomRune.GetComponent<ParticleSystem>();
            if (mPsys2 != null) { mRate2 = mPsys2.emission.rateOverTime; }
        }
        if (mPsys1 != null)
        {
            ParticleSystem.EmissionModule em1 = mPsys1.emission;
            em1.rateOverTime = mRate1;
        }
        if (mPsys2 != null)
        {
            ParticleSystem.EmissionModule em2 = mPsys2.emission;
            em2.rateOverTime = mRate2;
        }
        if(mPsys3 == null)
        { mPsys3 = ObjCircularRune.GetComponent<ParticleSystem>(); }
    }

    private void Update()
    {
        if(mLifetime > 0f)
        {
            mLifetime -= Time.deltaTime;
            if(mLifetime <= 0f)
            {
                // The despawn is delayed by mFadeOutTime, while emission drops to zero at once, so
                // the existing smoke and rune particles fade out and no new ones appear.
                LeanPool.Despawn(gameObject, mFadeOutTime);

                if (mPsys1 != null)
                {
                    ParticleSystem.EmissionModule em = mPsys1.emission;
                    em.rateOverTime = new ParticleSystem.MinMaxCurve(0);
                    
                    em = mPsys2.emission;
                    em.rateOverTime = new ParticleSystem.MinMaxCurve(0);
                }
            }
        }

        if(mStartArc)
        {
            mTimer -= Time.deltaTime;
            // A step advances only once its time has passed and the previous move tween has
            // finished, so a slow tween delays the next point rather than being cut off.
            if(mTimer <= 0f && !LeanTween.isTweening(gameObject))
            {
                if(mPathIx < (mPath.Length - 1))
                {
                    mPathIx++;
                    Vector3 t = mPath[mPathIx];
                    // A point with a NaN coordinate is skipped without moving, but its step time
                    // is still waited out.
                    if(!(float.IsNaN(t.x) || float.IsNaN(t.y) || float.IsNaN(t.z)))
                    { LeanTween.moveLocal(gameObject, t, mPathTimer); }
                    mTimer = mPathTimer;
                }
                else
                {
                    mTimer = 0f;
                    mStartArc = false;
                }
            }
        }

    }

    public void SetColor(Color pCol)
    {
        if (mPsys1 != null)
        {
            ParticleSystem.MainModule m = mPsys1.main;
            ParticleSystem.MinMaxGradient og = m.startColor;
            // Only RGB comes from pCol; each system keeps its own starting alpha.
            og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
            m.startColor = og;
        }

        if (mPsys2 != null)
        {
            ParticleSystem.MainModule m = mPsys2.main;
            ParticleSystem.MinMaxGradient og = m.startColor;
            og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
            m.startColor = og;
        }

        if (mPsys3 != null)
        {
            ParticleSystem.MainModule m = mPsys3.main;
            ParticleSystem.MinMaxGradient og = m.startColor;
            og.color = new Color(pCol.r, pCol.g, pCol.b, og.color.a);
            m.startColor = og;
        }

        if (mTrailRenderer != null)
        {
            mTrailRenderer.startColor = pCol;
            mTrailRenderer.endColor = pCol;
        }
    }

    public void SetTimer(float pMoveTime, float pMoveDelay, float pFadeOutDelay)
    {
        // Lifetime counts from this call; e.g. a 1 s move with a 0.5 s delay despawns after 1.5 s
        // plus the fade-out delay.
        mLifetime = pMoveTime + pMoveDelay;
        mFadeOutTime = pFadeOutDelay;
    }

    public void MoveOnPath2(Vector3[] pPath, float pTimer, float pDelay)
    {
        mPath = pPath;
        // Step time divides by the point count, while moves start at index 1: e.g. 2 s over 5
        // points gives 0.4 s steps, and the four moves take 1.6 s. pPath needs at least two
        // points.
        mPathTimer = pTimer / pPath.Length;
        mPathIx = 1;
        Vector3 t = pPath[mPathIx];
        if(!(float.IsNaN(t.x) || float.IsNaN(t.y) || float.IsNaN(t.z)))
        {
            if (pDelay <= 0.0001f)
            {
                LeanTween.moveLocal(gameObject, pPath[mPathIx], mPathTimer);
            }
            else
            {
                LeanTween.moveLocal(gameObject, pPath[mPathIx], mPathTimer).setDelay(pDelay);
            }
        }
        
        
        // Update's first step waits for this first move, including its delay.
        mTimer = mPathTimer + pDelay;
        mStartArc = true;
    }

    public void OnSpawn()
    {
        Init();
        
        if (mPsys1 != null)
        {
            mPsys1.Play();
        }

        if (mPsys2 != null)
        {
            mPsys2.Play();
        }

        if (mPsys3 != null)
        {
            mPsys3.Play();
        }

        if (mTrailRenderer != null)
        {
            mTrailRenderer.Clear();
        }
    }

    public void OnDespawn()
    {   
        if (mPsys1 != null)
        {
            mPsys1.Stop();
        }

        if (mPsys2 != null)
        {
            mPsys2.Stop();
        }

        if (mPsys3 != null)
        {
            mPsys3.Stop();
        }
    }
};
