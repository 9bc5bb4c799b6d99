/*
 * Caches the particle system of the assigned object on Awake and lets the win dialog stop it,
 * clearing live particles at once.
 */
using UnityEngine;



public class UIWinDialogPanelTrophy : MonoBehaviour {


  // Inspectors

  public GameObject

    ObjPanelBase,

    ObjParticleSystem;


  // Reference

  private ParticleSystem

    mPsys;


  // Use this for initialization

  void Awake () {

    mPsys = ObjParticleSystem.GetComponent<ParticleSystem>();

  }



  public void StopParticles()

  {

    mPsys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

  }

}
