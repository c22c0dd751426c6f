/*
 * Checks right away whether the particle system is still alive, then rechecks every two seconds,
 * and destroys the game object once it is not, so removal can trail the last particle by up to two
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class AutoDestructParticleSystem3 : MonoBehaviour
{
	ParticleSystem system;

	void Awake()
	{
		system = GetComponent<ParticleSystem>();
	}
	
	IEnumerator Start()
	{
		while (system.IsAlive())
		{
			yield return new WaitForSeconds(2f);
		}
		Destroy(gameObject);
	}
	
}
