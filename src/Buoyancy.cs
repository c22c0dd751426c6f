/*
 * Floats a rigidbody: whenever its position is more than 0.25 units below y = 0, it damps vertical
 * speeds above 1, cancels 80% of gravity and pushes upward in proportion to depth.
 */
using UnityEngine;

public class Buoyancy : MonoBehaviour {
	
	public Rigidbody body;
	
	public float forceScale = 240.0f;
	
	void FixedUpdate () {
		if (body == null || body.isKinematic) return;
		
		float waterLevel = transform.position.y - 0.25f;
		if (waterLevel < 0) {
			// Brake vertically.
			Vector3 velocity = body.velocity;
			if (Mathf.Abs(velocity.y) > 1.0f) {
				velocity.y *= 0.95f;
				body.velocity = velocity;
			}
			
			// Negate the gravity.
			body.AddForce(-Physics.gravity * 0.8f, ForceMode.Acceleration);
			// Push above water level proportional to depth.
			Vector3 force = Vector3.up * (-waterLevel * forceScale);
			// With the default scale, a position of y = -0.75 gives waterLevel -1 and an upward
			// force of 240, applied at the transform's position.
			body.AddForceAtPosition(force, transform.position);
		}
	}
	
}
