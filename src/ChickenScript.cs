/*
 * Flies a homing bird at an enemy and explodes it on arrival. A never-ending coroutine started in
 * Start runs the targeting. When the target is invalid it waits, picks the best-ranked alive
 * enemy, moves a crosshair onto it and plays a lock-on sound. While the target stays valid, it
 * marks the target as claimed and checks every half second whether the bird is within explodeDist.
 * FixedUpdate faces the target and applies forward thrust plus sideways damping. On arrival the
 * enemy dies and takes an explosion impulse, and the bird destroys itself. OnDestroy drops the
 * claim and the crosshair.
 */
using UnityEngine;
using System.Collections;

public class ChickenScript : MonoBehaviour {
	
	private GameObject target = null;
	private GameObject crosshair = null;
	public GameObject crosshairPrefab = null;
	public GameObject cloudEffect = null;
	public GameObject boomEffect = null;
	public float acceleration;
	public float turningRate;
	public float minimumTurning;
	public float dampening;
	public float engageDelay;
	public float explodeDist;
	public float explosionForce;
	public float upwardsForceMultiplier;
	public AudioClip spawnSound = null;
	public AudioClip squadSpawnSound = null;
	public AudioClip hitSound = null;
	public AudioClip lockOnSound = null;
	
	private bool snapRotation;
	
	public Material regularMaterial;
	public Material squadMaterial;

	private bool _squad;
	public bool Squad {
		get { return _squad; }
		set {
			_squad = value;
			// The material changes at once. Start reads Squad, so it must be set before Start runs
			// for the squad cloud and sound to play.
			gameObject.renderer.material = _squad ? squadMaterial : regularMaterial;
		}
	}
	
	public void Start () {
		StartCoroutine (AcquireTarget ());
		if (Squad) {
			Instantiate (cloudEffect, transform.position, Quaternion.identity);
			GetComponent<AudioSource>().PlayOneShot (squadSpawnSound);
		} else {
			GetComponent<AudioSource>().PlayOneShot (spawnSound);
		}
	}
	
	private void FixedUpdate () {
		if (PauseControl.instance.gamePaused) {
			return;
		}
		if (target != null) {

			Vector3 target_norm = (target.transform.position - transform.position).normalized;
			float dot = Vector3.Dot (transform.forward, target_norm);

			// Because snapRotation is set true right before the test, the bird faces the target
			// directly every step.
			snapRotation = true;
			
			Quaternion target_angle = Quaternion.LookRotation( target_norm );
			if (snapRotation)
				transform.rotation = target_angle;
			else { 
				float turn = Mathf.Max (1 - Mathf.Clamp01 (dot), minimumTurning);
				Quaternion angle = Quaternion.RotateTowards (transform.rotation, target_angle, Time.deltaTime * turningRate * turn);
				transform.rotation = angle;
			}
			
			// Thrust ramps from nothing at dot 0.8 to full at dot 0.85. For example, dot 0.825
			// gives (0.025*20) = 0.5, half acceleration.
			float fwd_force = Mathf.Clamp01 ((dot - 0.8f) * 20);

			
			// This is the negated part of the velocity that is perpendicular to the target
			// direction. As a velocity change, dampening 0.5 cancels half of the sideways drift
			// each step.
			Vector3 sideways = Vector3.Project (rigidbody.velocity, target_norm) - rigidbody.velocity;
			
			rigidbody.AddRelativeForce (Vector3.forward * acceleration * fwd_force, ForceMode.Acceleration);
			rigidbody.AddForce (sideways * dampening, ForceMode.VelocityChange);
		}
	}

	/// <summary>
	/// Rejects null, dead and victorious enemies and those another bird has claimed; the bird's own
	/// claimed target stays valid.
	/// </summary>
	private bool checkValidTarget(EnemyBase enemy_script) {
		if (enemy_script == null || !enemy_script.alive || (enemy_script.trackedByChicken == true && enemy_script.gameObject != target)) {
			return false;
		}

		EnemyScript knocked_enemy = enemy_script as EnemyScript;
		if (knocked_enemy != null && knocked_enemy.victory) {
			return false;
		}
		return true;
	}

	private IEnumerator AcquireTarget () {
		while (true) { 
		
			EnemyBase enemy_script = null;
			if (target != null) {
				enemy_script = target.GetComponent <EnemyBase>();
			}
			if (! checkValidTarget(enemy_script)) {
				// Every new search waits engageDelay minus half a second. A held target is
				// rechecked every half second instead.
				yield return StartCoroutine (Clk.WaitSeconds (engageDelay - 0.5f));

				GameObject target_loc = null;
			
				GameObject[] enemies = GameObject.FindGameObjectsWithTag ("alive_enemy");
				float min_dist = Mathf.Infinity;

				foreach (GameObject enemy in enemies) {
					// Type penalties rank candidates as plain enemies first, then parachute, then
					// scuba, then balloons. Within a group, smaller x comes first. A parachute
					// enemy at x = -5 scores 995 and loses to a plain one at x = 20.
					float dist = enemy.transform.position.x;
					if (enemy.GetComponent<ParachuteEnemy>() != null) {
						dist += 1000;
					}
					if (enemy.GetComponent<ScubaEnemy>() != null) {
						dist += 2000;
					}
					if (enemy.GetComponent<BalloonsEnemy>() != null) {
						dist += 3000;
					}
					enemy_script = enemy.GetComponent <EnemyBase>();
					if (dist < min_dist && checkValidTarget(enemy_script)) {
						target_loc = enemy;
						min_dist = dist;
					}
				}
				
				if (target_loc != null) {
					if (crosshair == null) {
						crosshair = Instantiate (crosshairPrefab) as GameObject;
					}
					
					crosshair.transform.parent = target_loc.transform;
					crosshair.transform.localPosition = Vector3.zero;

					AudioSource.PlayClipAtPoint (lockOnSound, transform.position);
					
					target = target_loc;
					snapRotation = false;
				}
				else {
					// Unity's null check treats the destroyed crosshair as null, so the next lock
					// creates a fresh one. The previous target reference is kept.
					Destroy (crosshair);
				}
			}
			else {
				// The claim is set again on every pass, so other birds' checkValidTarget keeps
				// rejecting this enemy.
				enemy_script.trackedByChicken = true;
				
				Vector3 delta = transform.position - target.transform.position;
				float sqrDist = delta.sqrMagnitude;
				// Comparing squared lengths avoids a square root. With explodeDist 2, the bird
				// fires within a squared distance of 4.
				if (sqrDist < explodeDist*explodeDist) {
					MsgHitEnemy (enemy_script);
				}
				yield return StartCoroutine (Clk.WaitSeconds (0.5f));
			}
		}
	}

	private void Explode() {
		AudioSource.PlayClipAtPoint (hitSound, transform.position);
		Instantiate (boomEffect, transform.position, Quaternion.identity);
		Debug.DrawLine (transform.position, target.transform.position, Color.red, 4);
		
		Vector3 delta = target.transform.position - transform.position;
		EnemyBase enemy = target.GetComponent <EnemyBase>();
		enemy.die (true);

		float upwards = 0;
		// The upward modifier applies only when the enemy is above the bird. The impulse hits the
		// enemy's root bone within radius explodeDist.
		if (delta.y > 0) { upwards = explosionForce * upwardsForceMultiplier; }
		enemy.rootBone.rigidbody.AddExplosionForce (explosionForce, transform.position, explodeDist, upwards, ForceMode.Impulse);
	}
	
	private void MsgHitEnemy (EnemyBase enemy) {
		// Explode reads target, so the enemy must be stored there first.
		target = enemy.gameObject;
		Explode ();
		
		// Detach the children from the chicken to preserve them
		transform.DetachChildren ();
		
		// Blow up this chicken
		Destroy (gameObject);
	}
	
	private void OnDestroy () {
		// A claim left by a bird that never exploded on its target is given back.
		if (target != null) {
			// This also runs after an explosion and clears the claim on the enemy that was just
			// killed.
			target.GetComponent<EnemyBase>().trackedByChicken = false;
		}
		Destroy (crosshair);
		crosshair = null;
	}
}
