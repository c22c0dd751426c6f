/*
 * A projectile that explodes once, on its first collision or when its z position reaches
 * explodeAtZ. It plays a sound, kills up to three living tagged enemies within hitRadius, spawns
 * the spikes effect, throws each victim's root bone with an explosion impulse and destroys itself.
 */
using UnityEngine;

public class PorcupineScript : MonoBehaviour 
{
	public GameObject spikesEffect;
	public float hitRadius;
	public float explosionForce;
	public float upwardsForceMultiplier;
	public float explodeAtZ;
	public AudioClip hitSound;
	
	private bool alreadyExploded = false;
	
	private static int MAX_NUM_TARGETS = 3;
	
	// Update is called once per frame
	void Update() {
		if (PauseControl.instance.gamePaused) {return;}
		// Uses >=, so reaching explodeAtZ exactly is enough to trigger the explosion.
		if (transform.position.z >= explodeAtZ) {
			Explode();
		}
	}
	
	void OnCollisionEnter(Collision col) {
		Explode();
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, hitRadius);
	}
	
	void Explode() {
		// The guard keeps Explode to a single run, even when the Z check and a collision both
		// fire.
		if (alreadyExploded) return;

		// stupid point of no return?
		alreadyExploded = true;

		AudioSource.PlayClipAtPoint(hitSound, transform.position);

		var collectedTargets = new GameObject[MAX_NUM_TARGETS];
		var counter = 0;
		var enemies = GameObject.FindGameObjectsWithTag("alive_enemy");
		foreach (var enemy in enemies) {
			var diff = enemy.transform.position - transform.position;
			var dist = diff.sqrMagnitude;

			// Squared distance against squared radius: with hitRadius 4, the limit is 16.
			if (dist < hitRadius * hitRadius) {
				collectedTargets[counter] = enemy;
				counter++;
				
				// The cap keeps the three-slot array in bounds, and only the first enemies found
				// in range are hit.
				if (counter == MAX_NUM_TARGETS) break;
			}
		}

		Instantiate(spikesEffect, transform.position, Quaternion.identity);

		for(int i = 0; i < counter; i++) {
			var enemy = collectedTargets[i];
			Debug.DrawLine(transform.position, enemy.transform.position, Color.red, 4f);
			
			var dir = enemy.transform.position - transform.position;
			
			var enemyBase = enemy.GetComponent<EnemyBase>();
			enemyBase.die(true);

			var upwardsForce = 0f;
			// Only targets above the centre get upward force added.
			if (dir.y > 0f) {
				upwardsForce = explosionForce * upwardsForceMultiplier;
			}
			enemyBase.rootBone.rigidbody.AddExplosionForce(explosionForce, transform.position, hitRadius, upwardsForce, ForceMode.Impulse);
		}

		Destroy(gameObject);
	}
}
