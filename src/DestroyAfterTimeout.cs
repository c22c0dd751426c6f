/*
 * Runs Clk.WaitSeconds(timeout) as a nested coroutine; when it finishes, spawns the optional smoke
 * prefab at this object's position and rotation, then destroys this object.
 */
using UnityEngine;
using System.Collections;

public class DestroyAfterTimeout : MonoBehaviour
{
	
	public float timeout;
	public GameObject smokeParticle;
	
	IEnumerator Start()
	{
		yield return StartCoroutine(Clk.WaitSeconds(timeout));
		if (smokeParticle != null) {
			Instantiate(smokeParticle, transform.position, transform.rotation);
		}
		Destroy(gameObject);
	}
}
