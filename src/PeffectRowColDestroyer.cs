/*
 * A pooled row/column effect whose sprite points in one of four directions and whose smoke colour
 * can be tinted. SetTimer starts a lifetime countdown in Update. When the countdown ends, the
 * effect fades its alpha to zero, stops new smoke, and returns to the pool once the fade time has
 * passed. A trigger hit, or a "StopVisualEffectRowCol" event carrying this object's mEffectID,
 * shortens the remaining lifetime so that the next frame ends it. OnSpawn restores alpha and
 * emission, and OnDespawn strips the collider and trail.
 */
using System.Collections.Generic;
using UnityEngine;
using Lean.Pool;

public class PeffectRowColDestroyer : MonoBehaviour, IPoolable
{
    public GameObject ObjSmoke;
    /// <summary>
    /// Zero or less means no countdown is running, because Update only acts while this is positive.
    /// </summary>
    private float mLifetime = 0f;
    private float mFadeOutTime = 0f;
    /// <summary>
    /// Indexed as Up, Down, Left, Right by DirectionSetter, so it needs at least four entries.
    /// </summary>
    public List<Sprite> mArrows = new List<Sprite>();
    public int mEffectID = -1;

    void Start()
    {
        AddEventHandlers();
    }
    void OnDestroy()
    {
        RemoveEventHandlers();
    }

    void Update()
    {
        if(mLifetime > 0f)
        {
            mLifetime -= Time.deltaTime;
            if(mLifetime <= 0f)
            {

                // The despawn is delayed by the fade time so the alpha tween can finish first;
                // with SetTimer(2, 0.5), fading starts after 2 s and pooling happens 0.5 s later.
                LeanPool.Despawn(gameObject, mFadeOutTime);
                LeanTween.alpha(gameObject, 0f, mFadeOutTime);

                ParticleSystem.EmissionModule emission = ObjSmoke.GetComponent<ParticleSystem>().emission;
                // Only new emission stops, so smoke already emitted can play out; OnSpawn sets the
                // rate back to 20.
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }
        }
    }

    public void SetColor(Color pCol)
    {
        ParticleSystem.MainModule psPartSys = ObjSmoke.GetComponent<ParticleSystem>().main;
        ParticleSystem.MinMaxGradient mmGrad = psPartSys.startColor;
        Color newCol = mmGrad.color;
        // Only the RGB channels come from pCol, and the gradient's existing alpha is kept.
        mmGrad.color = new Color(pCol.r, pCol.g, pCol.b, newCol.a);
        psPartSys.startColor = mmGrad;
    }
    /// <summary>
    /// pMoveTime = The time it moves for
    /// pFadeOutDelay = The time it takes to fade out when lifetime is finished
    /// </summary>
    /// <param name="pMoveTime"></param>
    /// <param name="pFadeOutDelay"></param>
    public void SetTimer(float pMoveTime, float pFadeOutDelay)
    {
        mLifetime = pMoveTime;
        mFadeOutTime = pFadeOutDelay;
    }


    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    public void DirectionSetter(Direction pDirection)
    {
        SpriteRenderer effectSprite = gameObject.GetComponent<SpriteRenderer>();
        switch (pDirection)
        {
            case Direction.Up:
                effectSprite.sprite = mArrows[0];
                break;

            case Direction.Down:
                effectSprite.sprite = mArrows[1];
                break;

            case Direction.Left:
                effectSprite.sprite = mArrows[2];
                break;

            case Direction.Right:
                effectSprite.sprite = mArrows[3];
                break;
        }
    }

    ///////////////////////////////
    ///  Event Handling Stuff   ///
    ///////////////////////////////
    void AddEventHandlers()
    {
        GameEventManagerIc.AddHandler("StopVisualEffectRowCol", RuneEffectEventHandler);
    }

    void RemoveEventHandlers()
    {
        GameEventManagerIc.RemoveHandler("StopVisualEffectRowCol", RuneEffectEventHandler);
    }

    private void RuneEffectEventHandler(GameEventIc pEvent)
    {

        switch (pEvent.mEventType)
        {
            case "StopVisualEffectRowCol":
                // The event data must be a boxed int, otherwise this cast throws.
                int targetedID = (int)pEvent.mEventData;

                if(targetedID == mEffectID)
                {
                    // The value is tiny but positive, because Update only counts down while the
                    // lifetime is above zero, so the effect ends on the next frame.
                    mLifetime = 0.001f;
                }
                break;
        }
    }

    /////////////////////
    ///  Pool Methods ///
    /////////////////////

    public void OnSpawn()
    {
        LeanTween.alpha(gameObject, 1f, 0.1f);
        ParticleSystem.EmissionModule emission = ObjSmoke.GetComponent<ParticleSystem>().emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(20f);
    }

    public void OnDespawn()
    {
        // Once destroyed, the collider stays gone after respawning, which is why OnTriggerEnter2D
        // checks it for null.
        Destroy(gameObject.GetComponent<PolygonCollider2D>());
        TrailRenderer trailRender = gameObject.GetComponent<TrailRenderer>();
        trailRender.Clear();
    }

    /////////////////////
    ///  Collisions   ///
    /////////////////////
    private void OnTriggerEnter2D(Collider2D collision)
    { 
        
        // Ends the lifetime on the next frame, which starts the fade and the despawn.
        mLifetime = 0.001f;

        PolygonCollider2D collider = gameObject.GetComponent<PolygonCollider2D>();

        if (collider != null)
        {
            collider.enabled = false;
        }
        LeanTween.cancel(gameObject);
        TrailRenderer trailRender = gameObject.GetComponent<TrailRenderer>();
        trailRender.Clear();
        GameEventManagerIc.EnqueueEvent("ShowVfxSparks", transform.position);
    }
}
