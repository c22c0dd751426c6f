/*
 * Each LateUpdate, copies the follow target's position if one is set, then rotates by rotationAxis
 * as Euler degrees per frame.
 */
using UnityEngine;

public class FollowAndRotate : MonoBehaviour
{
	
	public Transform followTarget;
	public Vector3 rotationAxis;
	
	private Transform t;

	void Start()
	{
		t = transform;
	}
	
	void LateUpdate()
	{
		if (followTarget) {
			t.position = followTarget.position;
		}
		t.Rotate(rotationAxis);
	}
}
