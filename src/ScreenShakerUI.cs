/*
 * Shakes a set of UI objects for a limited time. StartShake caches their rest positions if that
 * has not happened yet, resets the timers and runs one step at once. Update then runs another step
 * every ShakeInterval seconds until ShakeTime has passed, and EndShake tweens everything back.
 * Each step moves each object to a random vertical offset and tilts it with an alternating
 * rotation, and both shrink as time passes. Awake stores the instance in a static field.
 */
using UnityEngine;

public class ScreenShakerUI : MonoBehaviour 
{
    private static ScreenShakerUI _mInstance = null;

    public GameObject[] mUIObjs;

    private RectTransform[] mUIObjRectTransforms;
    private Vector2[]       mUIObjPos;

    public float StartAmplitude = 4.0f;
    /// <summary>
    /// 30 * PI / 180, about 0.524.
    /// </summary>
    public float RotationAmplitude = 30 * Mathf.PI / 180;
    public float ShakeTime = 1.0f;
    public float ShakeInterval = 0.1f; // Alter position every ShakeInterval seconds

    // Private members
    private bool mShakeIsOn = false;

    private float mShakeIntervalTimer = 0.0f;
    private float mShakeTimeElapsed = 0.0f;

    /// <summary>
    /// After the first step the value flips between 1 and -1 on every step.
    /// </summary>
    private int mRotDirection = 0; // 0: Positive rot | 1: Cw | -1: ccw

    void Awake()
    {
        _mInstance = this;
    }

	// Use this for initialization
	void Start () 
    {
        Init();
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (mShakeIsOn)
        {
            mShakeTimeElapsed += Time.deltaTime;
            mShakeIntervalTimer -= Time.deltaTime;

            if (mShakeIntervalTimer <= 0.0f)
            {
                // Elapsed time is only checked when an interval runs out, so a shake can last up
                // to one interval past ShakeTime.
                if(mShakeTimeElapsed >= ShakeTime)
                {
                    mShakeIsOn = false;
                    EndShake();
                }
                else
                {
                    mShakeIntervalTimer = ShakeInterval;
                    ExecuteShakeStep();
                }
            }
        }
	}

    /// <summary>
    /// Caches each RectTransform and its anchored position as the rest position. It runs in Start,
    /// or from StartShake if a shake is requested first.
    /// </summary>
    private void Init()
    {
        mUIObjPos = new Vector2[mUIObjs.Length];
        mUIObjRectTransforms = new RectTransform[mUIObjs.Length];

        for (int i = 0; i < mUIObjs.Length; i++)
        {
            mUIObjRectTransforms[i] = mUIObjs[i].GetComponent<RectTransform>();
            mUIObjPos[i] = mUIObjRectTransforms[i].anchoredPosition;
        }
    }

    public void StartShake(float pStartAmplitude, float pShakeTime, float pShakeInterval)
    {
        if (mUIObjs == null || mUIObjs.Length == 0)
        {
            return;
        }

        // The values are stored in the public fields, so a later parameterless StartShake reuses
        // them.
        StartAmplitude = pStartAmplitude;
        ShakeTime = pShakeTime;
        ShakeInterval = pShakeInterval;

        StartShake();
    }

    public void StartShake()
    {
        if (mUIObjs == null || mUIObjs.Length == 0)
        {
            return;
        }

        mShakeIsOn = true;

        mShakeIntervalTimer = ShakeInterval;
        mShakeTimeElapsed = 0.0f;

        if (mUIObjPos == null || mUIObjPos.Length == 0)
        {
            Init();
        }

        ExecuteShakeStep();
    }

    public void ExecuteShakeStep()
    {
        float tAmplitudeMul = (mShakeTimeElapsed / ShakeTime);
        // The scale is 1 - sqrt(t / ShakeTime). At 0.25 s of a 1 s shake it is 1 - 0.5 = 0.5, so
        // an amplitude of 4 gives offsets within ±2. It drops quickly at first and then more
        // slowly.
        tAmplitudeMul = 1.0f - Mathf.Sqrt(tAmplitudeMul);

        float tAmplitude = StartAmplitude * tAmplitudeMul;

        // Get Random position
        Vector2 tPos = new Vector2(Random.Range(-tAmplitude, tAmplitude), Random.Range(-tAmplitude, tAmplitude));

        // Get Random rot
        float tRotAmplitude = RotationAmplitude * tAmplitudeMul;

        float rotZ = 0.0f;
        // On the first step a non-negative amplitude sets the direction to 1; after that the sign
        // alternates each step.
        if (mRotDirection == 0)
        {
            rotZ = tRotAmplitude;
            if (rotZ < 0)
            {
                mRotDirection = -1;
            }
            else
            {
                mRotDirection = 1;
            }
        }
        else if (mRotDirection == 1)
        {
            rotZ = -tRotAmplitude;
            mRotDirection = -1;
        }
        else if (mRotDirection == -1)
        {
            rotZ = tRotAmplitude;
            mRotDirection = 1;
        }

        // The tween is shorter than the interval (0.1 s gives about 0.087 s), so each move ends
        // before the next step starts.
        float tEaseTimer = ShakeInterval / 1.15f;

        // Interpolate properties of all objects to be shaken.
        for (int i = 0; i < mUIObjs.Length; i++)
        {
            Vector2 tTargetPos = mUIObjPos[i] + tPos;

            // The rest x is kept, so the objects only move vertically.
            LeanTween.move(mUIObjRectTransforms[i], new Vector3(mUIObjPos[i].x, tTargetPos.y, 0), tEaseTimer).setEase(LeanTweenType.easeInOutQuad);
            LeanTween.rotate(mUIObjs[i], new Vector3(0, 0, rotZ), tEaseTimer).setEase(LeanTweenType.easeInOutQuad);
        }
    }

    public void EndShake()
    {
        float tEaseTimer = ShakeInterval / 1.1f;

        for (int i = 0; i < mUIObjs.Length; i++)
        {
            Vector2 tTargetPos = mUIObjPos[i];

            // Running step tweens on both the GameObject and its RectTransform are cancelled, so
            // they cannot pull against the return tween.
            LeanTween.cancel(mUIObjs[i]);
            LeanTween.cancel(mUIObjRectTransforms[i]);

            LeanTween.move(mUIObjRectTransforms[i], new Vector3(tTargetPos.x, tTargetPos.y, 0), tEaseTimer).setEase(LeanTweenType.easeInOutQuad);
            LeanTween.rotate(mUIObjs[i], new Vector3(0, 0, 0.1f), tEaseTimer).setEase(LeanTweenType.easeInOutQuad);
        }
    }

    public float GetShakeTimeLeft()
    {
        if(mShakeIsOn == false)
        {
            return 0.0f;
        }
        else
        {
            // For example, ShakeTime 1, 0.4 s elapsed and interval 0.1 gives 0.7 s.
            return ShakeTime - mShakeTimeElapsed + ShakeInterval; // Adding interval to make sure that it does not
                                                                  // end right at the next highest interval
        }
    }
}
