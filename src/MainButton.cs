using System.Collections;
using UnityEngine;
using UnityEngine.UI.Extensions;

/// <summary>
/// A main menu / tower button that draws the eye: a shine overlay that flashes on request and
/// particle systems that run while the button is on screen.
/// </summary>
public class MainButton : MonoBehaviour
{
    /// <summary>
    /// The shine overlay, invisible between shines.
    /// </summary>
    public CanvasGroup mShine;
    /// <summary>
    /// Objects with a UIParticleSystem or a ParticleSystem.
    /// </summary>
    public GameObject[] mParticleSystems;

    /// <summary>
    /// The shine brightens over the first half of pTime and fades over the second, after pDelay.
    /// </summary>
    public void ShowShine(float pTime, float pDelay = 0f)
    {
        if (mShine == null)
        {
            return;
        }

        LeanTween.cancel(mShine.gameObject);
        mShine.alpha = 0f;
        CanvasGroup lShine = mShine;
        LeanTween.alphaCanvas(lShine, 1f, pTime * 0.5f).setDelay(pDelay).setOnComplete(() => {
            LeanTween.alphaCanvas(lShine, 0f, pTime * 0.5f);
        });
    }

    public void ToggleParticleSystems(bool pTurnOn, float pDelay)
    {
        if (mParticleSystems == null)
        {
            return;
        }

        StartCoroutine(ToggleParticleSystemsDelayed(pTurnOn, pDelay));
    }

    /// <summary>
    /// With no delay the change happens at once; a UI particle system is preferred over a plain
    /// one.
    /// </summary>
    private IEnumerator ToggleParticleSystemsDelayed(bool pTurnOn, float pDelay)
    {
        if (pDelay > Mathf.Epsilon)
        {
            yield return new WaitForSeconds(pDelay);
        }

        foreach (GameObject lObj in mParticleSystems)
        {
            if (lObj == null)
            {
                continue;
            }

            UIParticleSystem lUIPsys = lObj.GetComponent<UIParticleSystem>();
            ParticleSystem lPsys = lObj.GetComponent<ParticleSystem>();
            if (lUIPsys != null)
            {
                if (pTurnOn) { lUIPsys.Play(); } else { lUIPsys.Stop(); }
            }
            else if (lPsys != null)
            {
                if (pTurnOn) { lPsys.Play(); } else { lPsys.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear); }
            }
        }
    }
}
