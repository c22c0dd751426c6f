/*
 * Each frame, rotates the object so its forward axis points at GameControl's main camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	
	Transform target;
	
	public void Start()
	{
		target = GameControl.instance.mainCamera.transform;
	}
	
	public void Update()
	{
		transform.rotation = Quaternion.LookRotation(target.position - transform.position);
	}
	
}
