using UnityEngine;
using System;


/// <summary>
/// Shakes the camera by tweening it to random offsets around its rest position every ShakeInterval,
/// with the offset shrinking to zero over ShakeTime and the roll flipping sign each step.
/// </summary>
public class ScreenShakeCamIc : MonoBehaviour {

    /// <summary>
    /// For accessing from static methods
    /// </summary>
    private static ScreenShakeCamIc _mInstance = null;

    public Camera MainCam;

    /// <summary>
    /// This is the shake amplitude when the shake starts
    /// </summary>
	public float StartAmplitude = 4.0f;

	/// <summary>
	/// This is the amplitude of rotation. It comes in effect towards the end of a shake.
	/// </summary>
	public float RotationAmplitude = 0.5235988f;

	/// <summary>
	/// This determines how long shake lasts 
	/// </summary>
	public float ShakeTime = 1.0f;

	/// <summary>
	/// This determines how often do we do a step in our shaking. The finer the step the closer to a smooth shake.
	/// </summary>
	public float ShakeInterval = 0.1f;
    
	/// <summary>
	/// Captured once in Awake, so the shake always centres on where the camera stood at load;
	/// moving the camera later gets undone by the next shake.
	/// </summary>
	private Vector3 mOldCameraPos;

    private bool mShakeIsOn = false;

    private float mShakeIntervalTimer = 0;

    private float mShakeTimeElapsed = 0;

	private int mRotDirection = 0;



    void Awake()
    {
		// Only the last ScreenShakeCamIc to wake is reachable from the static helpers.
		_mInstance = this;

        // Initial pos of camera, the one when a shake is not active.
		mOldCameraPos = MainCam.gameObject.transform.position;
    }


    // Use this for initialization
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        if (mShakeIsOn == true)
        {
            // Elapsed time is checked only when the interval timer runs out, so the shake can run
            // up to one interval past ShakeTime.
            mShakeTimeElapsed += Time.deltaTime;

            mShakeIntervalTimer -= Time.deltaTime;

            if (mShakeIntervalTimer <= 0)
            {
                // The end is checked before a step, so the last step always has a positive
                // amplitude and EndShake then tweens back to rest.
                if (mShakeTimeElapsed >= ShakeTime)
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
        } // end mShakeIsOn == true
    }

    

    private void Init()
    {
        
    }

    /// <summary>
    /// Sets shake params and then starts a shake.
    /// </summary>
    public void StartShake(float pStartAmplitude, float pShakeTime, float pShakeInterval, float pRotAmplitude = 0)
    {
        StartAmplitude = pStartAmplitude;
        ShakeTime = pShakeTime;
        ShakeInterval = pShakeInterval;

        // Zero or a negative value keeps the current RotationAmplitude, so a call without the last
        // argument leaves rotation as it was.
        if (pRotAmplitude > 0)
            RotationAmplitude = pRotAmplitude;

        StartShake();
    }

    /// <summary>
    /// Calling this while a shake is running restarts it at full amplitude from wherever the camera
    /// is.
    /// </summary>
    public void StartShake()
    {
        mShakeIsOn = true;

        mShakeIntervalTimer = ShakeInterval;
        mShakeTimeElapsed = 0;

        // Do a step as soon as the shake starts
        ExecuteShakeStep();
    }

    public void ExecuteShakeStep()
    {
        // Precondition: ShakeTime must be above zero, otherwise the ratio is NaN or infinite.
        float shakeRatio = mShakeTimeElapsed / ShakeTime;

        // Square-root falloff drops fast at first and slowly near the end: with ShakeTime 1, at
        // 0.25s the amplitude is 1 - 0.5 = 50% of StartAmplitude.
        shakeRatio = 1 - Mathf.Sqrt(shakeRatio);

		float amplitude = shakeRatio * StartAmplitude;

        //values to use for x and y offset from the camera's current position.
        Vector2 r2 = new Vector2(UnityEngine.Random.Range(-amplitude, amplitude), UnityEngine.Random.Range(-amplitude, amplitude));


        // Rotate the camera.

		float rotAmplitude = shakeRatio * RotationAmplitude;
		float camRotDest = 0;

		// The first step picks a direction from the sign of the amplitude; after that the sign
		// alternates, so the camera rolls back and forth.
		if (mRotDirection == 0)
		{
			camRotDest = rotAmplitude;
			if (camRotDest < 0)
				mRotDirection = -1;
			else
				mRotDirection = 1;
		}
		else if (mRotDirection == 1)
		{
			camRotDest = -rotAmplitude;
			mRotDirection = -1;
		}
		else if (mRotDirection == -1)
		{
			camRotDest = rotAmplitude;
			mRotDirection = 1;
		}

        // Move the camera to its new position. It will arrive there in the next shake interval.

        float moveTime = ShakeInterval / 1.15f;

        // for screen shake, using easeInOutQuad as moving type
        Vector3 camDest = mOldCameraPos + new Vector3( r2.x, r2.y, 0);
		// The tween takes ShakeInterval / 1.15 (0.087s for 0.1), so it finishes before the next
		// step starts the next tween.
		LeanTween.move(MainCam.gameObject, camDest, moveTime).setEase(LeanTweenType.easeInOutQuad);

        // do rotation over the same period
		LeanTween.rotate(MainCam.gameObject,new Vector3(0,0,camRotDest), moveTime).setEase(LeanTweenType.easeInOutQuad);

    }

    public void EndShake()
    {
        // After the shake the camera eases back to its rest position with no roll, taking a little
        // less than one interval.
        float moveTime = ShakeInterval / 1.1f;

        // bring camera to its original spot and set rotation to 0
        LeanTween.move(MainCam.gameObject, mOldCameraPos, moveTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.rotate(MainCam.gameObject, new Vector3(0,0,0), moveTime).setEase(LeanTweenType.easeInOutQuad);

    }

    /// <summary>
    /// Return 0 if shake is over
    /// </summary>
    /// <returns></returns>
    public float GetShakeTimeLeft()
    {
        if (mShakeIsOn == false)
            return 0;

        // An interval is added because the return tween in EndShake still runs after the elapsed
        // time reaches ShakeTime.
        return (ShakeTime - mShakeTimeElapsed + ShakeInterval);
    }


    #region STATICS_GETTERS_SETTERS

    public static void StartShakeS(float pStartAmplitude, float pShakeTime, float pShakeInterval, float pRotAmplitude = 0)
    {
        // Throws if no ScreenShakeCamIc has woken in the scene.
        _mInstance.StartShake(pStartAmplitude, pShakeTime, pShakeInterval, pRotAmplitude);
    }

    public static float GetShakeTimeLeftS()
    {
        return _mInstance.GetShakeTimeLeft();
    }

    #endregion
}
