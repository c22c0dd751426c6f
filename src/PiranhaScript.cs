/*
 * Half a second after it spawns, once the body falls faster than yVelocityThreshold, applies a
 * single spin impulse and strikes the first bridge rigidbody found by a 30-unit upward sweep.
 */
using UnityEngine;

public class PiranhaScript : MonoBehaviour {
	
	private Rigidbody rb;
	
	public Vector3 spinForce;
	public Vector3 bridgeImpulseForce;
	
	private bool alreadySpinned = false;
	public float yVelocityThreshold = -0.2f;
	
	private float startTime;
	
	void Awake() {
		rb = rigidbody;
	}
	
	void Start() {
		startTime = Time.time;
	}
	
	void Update() {
		// The check only starts 0.5 s after Start, and alreadySpinned limits the spin and the
		// bridge hit to one time.
		if (Time.time > startTime + 0.5f && !alreadySpinned) {
			if (rb.velocity.y < yVelocityThreshold) {
				rb.AddRelativeTorque(spinForce, ForceMode.Impulse);
				alreadySpinned = true;
				
				var collisions = rb.SweepTestAll(Vector3.up, 30f);
				foreach (var col in collisions) {
					var otherRb = col.rigidbody;
					if (otherRb != null && otherRb.CompareTag("bridge")) {
						otherRb.AddForceAtPosition(bridgeImpulseForce, col.point, ForceMode.Impulse);
						break;
					}
				}
			}
		}
	}
}
