/*
 * A thrown projectile that puffs smoke when created and explodes once, either on its first
 * collision or when it drops below height 4.5. The explosion flashes the screen white, plays a
 * sound, kills up to three living tagged enemies within hitRadius and throws their root bones with
 * an impulse, spawns a tilted explosion effect and then destroys itself.
 */
using UnityEngine;

public class KomodoScript : MonoBehaviour 
{
	public GameObject explosionEffect;
	public float hitRadius;
	public float explosionForce;
	public float upwardsForceMultiplier;

	public GameObject smokeEffect;
	public AudioClip hitSound;
	
	private bool alreadyExploded = false;
	
	private static int MAX_NUM_TARGETS = 3;
	
	void Start() {
		Instantiate (smokeEffect, transform.position, Quaternion.identity);
	}

	// Update is called once per frame
	void Update() {
		// Skips the height check while the game is paused.
		if (PauseControl.instance.gamePaused) {return;}
		if (transform.position.y < 4.5f) {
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
		// The flag stops a second explosion when several collisions arrive or a collision and the
		// height check happen in the same frame.
		if (alreadyExploded) return;

		// stupid point of no return?
		alreadyExploded = true;

		FullscreenColor.instance.FlashColor(Color.white, 3);
		AudioSource.PlayClipAtPoint(hitSound, transform.position);

		var collectedTargets = new GameObject[MAX_NUM_TARGETS];
		var counter = 0;
		var enemies = GameObject.FindGameObjectsWithTag("alive_enemy");
		foreach (var enemy in enemies) {
			var diff = enemy.transform.position - transform.position;
			var dist = diff.sqrMagnitude;

			// Compares squared distances, so no square root is needed: with hitRadius 5, an enemy
			// counts when its squared distance is under 25.
			if (dist < hitRadius * hitRadius) {
				collectedTargets[counter] = enemy;
				counter++;
				
				// Stopping at MAX_NUM_TARGETS keeps the fixed array from being overrun, and any
				// further enemies in range are left alone.
				if (counter == MAX_NUM_TARGETS) break;
			}
		}
		
		var expl = (GameObject)Instantiate(explosionEffect, transform.position, Quaternion.identity);
		expl.transform.eulerAngles = new Vector3(-20, 0, 0);
		
		for(int i = 0; i < counter; i++) {
			var enemy = collectedTargets[i];
			Debug.DrawLine(transform.position, enemy.transform.position, Color.red, 4f);
			
			var dir = enemy.transform.position - transform.position;
			
			var enemyBase = enemy.GetComponent<EnemyBase>();
			enemyBase.die(true);

			var upwardsForce = 0f;
			// Only enemies above the blast centre get the extra upward lift; the others get a
			// plain outward push.
			if (dir.y > 0f) {
				upwardsForce = explosionForce * upwardsForceMultiplier;
			}
			enemyBase.rootBone.rigidbody.AddExplosionForce(explosionForce, transform.position, hitRadius, upwardsForce, ForceMode.Impulse);
		}
		
		Destroy(gameObject);
	}
}
