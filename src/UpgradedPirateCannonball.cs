/*
 * When ResetInstance runs, waits 0.15 seconds, then spins the rigidbody at 10 radians per second
 * about the cannonball's local up direction.
 */
using UnityEngine;
using System.Collections;

public class UpgradedPirateCannonball : MonoBehaviour
{
	void ResetInstance()
	{
		StartCoroutine(UpgradedPirateCannonballEffect());
	}
	
	IEnumerator UpgradedPirateCannonballEffect()
	{
		yield return new WaitForSeconds(0.15f);

		// Calculate local "Up" direction
		Vector3 forward = transform.forward;
		Vector3 right = Vector3.Cross(forward, Vector3.up);
		// Rotating forward by 90° about the right axis, taken from forward × world up, gives an
		// axis perpendicular to forward in the same vertical plane.
		Vector3 up = Quaternion.AngleAxis(90, right) * forward;
		
		rigidbody.angularVelocity = up * 10;
	}
}
