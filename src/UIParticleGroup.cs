/*
 * Plays or stops every UIParticleSystem in mUIParticles together, in array order, and calls Play
 * from Start when PlayOnStart is set. A null or empty array makes both Play and Stop return
 * without doing anything.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class UIParticleGroup : MonoBehaviour
{
	public UIParticleSystem[] mUIParticles;
	public bool PlayOnStart;
	private void Start()
	{
		if (this.PlayOnStart)
		{
			this.Play();
		}
	}
	private void Update()
	{
	}
	public void Play()
	{
		if (this.mUIParticles == null || this.mUIParticles.Length == 0)
		{
			return;
		}
		UIParticleSystem[] uIParticles = this.mUIParticles;
		for (int i = 0; i < uIParticles.Length; i++)
		{
			UIParticleSystem uIParticleSystem = uIParticles[i];
			uIParticleSystem.Play();
		}
	}
	public void Stop()
	{
		if (this.mUIParticles == null || this.mUIParticles.Length == 0)
		{
			return;
		}
		UIParticleSystem[] uIParticles = this.mUIParticles;
		for (int i = 0; i < uIParticles.Length; i++)
		{
			UIParticleSystem uIParticleSystem = uIParticles[i];
			uIParticleSystem.Stop();
		}
	}
}
