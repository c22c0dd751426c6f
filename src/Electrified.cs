/*
 * Shocks a rigidbody for 1.5 seconds. It turns off gravity and rotation, spawns a particle system
 * centered on the body, and each physics step sets a random velocity of length up to 10.
 * Afterwards emission stops, gravity and rotation return, and the component removes itself.
 */
using UnityEngine;

public class Electrified : MonoBehaviour {
	
	Vector3 _originalPosition;
	Quaternion _originalRotation;
	
	private float _startTime;
	
	private GameObject _particleSystem;
	
	// Use this for initialization
	public void Start () {
		rigidbody.useGravity = false;
		rigidbody.freezeRotation = true;
		_startTime = Time.time;
		
		// Create particle System
		_particleSystem = Instantiate(Resources.Load("tesla_set/ShockParticles", typeof(GameObject))) as GameObject;
		_particleSystem.transform.parent = transform;
		
		if(collider != null)
		{
			// The collider's bounds center keeps the sparks on the visible body even when the
			// pivot is off-center.
			_particleSystem.transform.position = collider.bounds.center;
		}
		else
		{
			// Centering the particle system on the patron
			_particleSystem.transform.localPosition = Vector3.zero;
		}
	}
	
	public void FixedUpdate () {
		
		if (PauseControl.instance.gamePaused) {
			return;
		}
		
		if (Time.time - _startTime > 1.5f)
		{
			_particleSystem.particleSystem.enableEmission = false;
			rigidbody.useGravity = true;
			rigidbody.freezeRotation = false;
			// Only this component is removed. The particle object stays a child with emission off.
			Destroy (this);
		}
		else
		{
			rigidbody.velocity = Random.insideUnitSphere * 10;
		}
	}
}
