/*
 * Turns this object about rotationAxis by rotationSpeed degrees per call: left adds, right
 * subtracts. Start must run first.
 */
using UnityEngine;

public class Rotation : MonoBehaviour 
{
	Transform cTransform;
	public float rotationSpeed = 10f;
	public Vector3 rotationAxis = Vector3.forward;
	
	void Start () 
	{
		cTransform = transform;
	}
	
	public void RotateLeft()
	{
		cTransform.Rotate(rotationAxis * rotationSpeed);	
	}
	
	public void RotateRight()
	{
		cTransform.Rotate(rotationAxis * (-rotationSpeed));	
	}
}
