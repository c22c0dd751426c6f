/*
 * Switches the legacy particle emitter on, with zero size growth, when the object reaches
 * targetHeight, and switches it off, with shrinking particles, when it drops back below.
 */
using UnityEngine;

public class EnableEmitterAtHeight : MonoBehaviour
{
	
	public float targetHeight;
	
	private bool above;
	
	private Transform t;
	
	
	void Awake()
	{
		t = transform;
		// Seeding from the emit flag means Update only acts when that flag disagrees with the
		// current height; a height exactly equal to targetHeight counts as above.
		above = gameObject.particleEmitter.emit;
	}
	
	void Update()
	{
		ParticleAnimator anim = GetComponent<ParticleAnimator>();

		if (!above)
		{
			if (t.position.y >= targetHeight)
			{
				above = true;
				
				gameObject.particleEmitter.emit = true;
				anim.sizeGrow = 0;
			}
		} 
		else 
		{
			if (t.position.y < targetHeight)
			{
				above = false;
				gameObject.particleEmitter.emit = false;
				anim.sizeGrow = -.95f;
			}
		}
	}
	
}
