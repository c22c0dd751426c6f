/*
 * On each collision, stops new emission and gives every live particle a velocity pointing away
 * from the center, scaled by its distance and velocityBoost.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ExplodeParticles : MonoBehaviour {
	
	public bool localSpace;
	public float velocityBoost = 1;
	
	private ParticleSystem psys;
	
	void Awake() {
		psys = GetComponent<ParticleSystem>();
	}
	
	void OnCollisionEnter(Collision info) {
		psys.enableEmission = false;
	
		
		// Reset velocities
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[psys.particleCount];
		// In local space, particle positions are relative to the system, so the origin is the
		// center; otherwise the transform's world position is.
		Vector3 center = localSpace ? Vector3.zero : transform.position;
		int count = psys.GetParticles(particles);
		for (int i=0; i<count; i++) {
			// A particle 2 units out with boost 1.5 moves outward at 3 units per second.
			particles[i].velocity = (particles[i].position - center) * velocityBoost;
		}
		psys.SetParticles(particles, count);
	}
	

}
