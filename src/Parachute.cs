/*
 * On each physics step, adds a random sway torque within ±swayAmount about two horizontal axes,
 * plus a constant spin about the vertical axis as a velocity change.
 */
using UnityEngine;

public class Parachute : MonoBehaviour {
	
	public float spinSpeed;
	public float swayAmount;
	
	public void FixedUpdate() {
		rigidbody.AddTorque( Vector3.forward * Random.Range(-swayAmount, swayAmount) );
		rigidbody.AddTorque( Vector3.left * Random.Range(-swayAmount, swayAmount) );
		rigidbody.AddTorque( Vector3.up * spinSpeed, ForceMode.VelocityChange);
	}
}
