/*
 * Shows a splash image through four states: fade in, hold for stayTime, fade out, then load the
 * next scene in build order. With no image it loads that scene at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour 
{
	public Image splashTexture;
	private float stateTime;
	private int state;
	private Color color;

	public float animationTime = 1f;
	public float stayTime = 2f;
	// Use this for initialization
	void Start () 
	{
		Time.timeScale = 1.0f;
		if(!splashTexture)
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
		}
		else
		{
			color = new Color(splashTexture.color.r,splashTexture.color.g,splashTexture.color.b,0);
			stateTime = Time.time + animationTime;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Time.time > stateTime)
		{
			switch(state)
			{
				case 0:
					state=1;
					stateTime = Time.time + stayTime;
					break;

				case 1:
					state=2;
					stateTime = Time.time + animationTime;
					break;

				case 2:
					state=3;
					break;

				case 3:
					SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
					break;
			}
		}
		else
		{
			// Alpha changes by one per second: up in state 0, still in state 1, down in state 2.
			// With the default animationTime of 1 s, each fade runs from 0 to 1.
			color.a += (Time.deltaTime*(1-state));
			splashTexture.color = color;
		}
	}
}
