/*
 * Sets the emission rate from the parent rigidbody's speed, mapping minVelocity..maxVelocity
 * linearly onto minEmission..maxEmission and clamping speeds outside that range.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleEmissionFromVelocity : MonoBehaviour
{
	
	public float maxEmission = 100;
	public float minEmission;
	public float minVelocity = 5;
	public float maxVelocity = 25;
	
	
	ParticleSystem ps;
	float velocityScale, velocityOffset;
	float emissionSpan;
	
	void Awake()
	{
		ps = GetComponent<ParticleSystem>();
		// These turn (v - min)/(max - min) into v * scale + offset; the defaults give 0.05 and
		// -0.25, so a speed of 15 maps to 0.5 and an emission rate of 50.
		velocityScale = 1 / (maxVelocity - minVelocity);
		velocityOffset = -minVelocity / (maxVelocity - minVelocity);
		emissionSpan = maxEmission - minEmission;
	}
	
	void Update()
	{
		// Without a parent, the rate keeps its last value.
		if (transform.parent != null)
		{
			Rigidbody owner = transform.parent.rigidbody;
			float velo = owner.velocity.magnitude;
			float tnorm = Mathf.Clamp01(velo * velocityScale + velocityOffset);
			ps.emissionRate = tnorm * emissionSpan + minEmission;
		}
	}
}
