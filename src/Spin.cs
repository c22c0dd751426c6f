/*
 * Drives the rigidbody's spin about world y toward targetAngularSpeed with an angular acceleration
 * of at most maxAccel, and stops adjusting once within 0.1 of the target.
 */
using UnityEngine;

[RequireComponent (typeof (Rigidbody))]
public class Spin : MonoBehaviour {
	
	public float targetAngularSpeed;
	public float maxAccel;
	
	void FixedUpdate() {
		float angularSpeed = rigidbody.angularVelocity.y;
		float diff = targetAngularSpeed - angularSpeed;
		if ( Mathf.Abs(diff) > 0.1f ) {
			float newspeed = Mathf.MoveTowards(angularSpeed, targetAngularSpeed, maxAccel);
			float accel = newspeed - angularSpeed;
			
			rigidbody.AddTorque(Vector3.up * accel, ForceMode.Acceleration);
		}
	}
}
