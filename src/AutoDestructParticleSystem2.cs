/*
 * Waits the particle system's start lifetime, rather than its duration, after Start, then destroys
 * the whole game object.
 */
using UnityEngine;
using System.Collections;

public class AutoDestructParticleSystem2 : MonoBehaviour
{
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(particleSystem.startLifetime);
		Destroy(gameObject);
	}
	
}
