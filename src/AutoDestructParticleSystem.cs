/*
 * Waits one particle system duration after Start, then destroys the whole game object, so emission
 * does not outlive its object.
 */
using UnityEngine;
using System.Collections;

public class AutoDestructParticleSystem : MonoBehaviour
{
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(particleSystem.duration);
		Destroy(gameObject);
	}
	
}
