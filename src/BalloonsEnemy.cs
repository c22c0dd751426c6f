/*
 * Moves a balloon-carried enemy sideways toward the alive enemy with the largest x, aiming a
 * little below and to the left of it. When there is no such enemy, it aims at a point derived from
 * its own spawn position. Start records the spawn point and then moves the body back along z.
 * FixedUpdate picks a new target whenever the current one is missing, dead or victorious, steers
 * through the rigidbody's velocity, and turns the body to face its direction of travel. A hit on
 * the balloons kills it, and MsgEnemyDie releases the balloons as a free physics body.
 */
using UnityEngine;

public class BalloonsEnemy : EnemyBase {

	public GameObject balloons = null;

	private const float MAX_SPEED = 6;
	private const float MAX_ROT_SPEED = 120;
	private const float ACCELERATION = 0.5f;

	private float direction;	// +1 for entering on left (pushing cannon right), -1 for entering on right (pushing cannon left)
	private EnemyScript trackedEnemy;
	private Vector3 spawnPosition;

	private void Start() {
		base.Start();

		spawnPosition = transform.position;
		transform.position += Vector3.forward * -5;
	}

	private void FixedUpdate () {
		if (PauseControl.instance.gamePaused) { return; }
		if (trackedEnemy == null || !trackedEnemy.alive || trackedEnemy.victory) {
			trackNewEnemy ();
		}

		Transform xf = transform;
		Vector3 to;
		if (trackedEnemy != null) {
			Transform txf = trackedEnemy.transform;
			to = txf.position;
		}
		else {
			to = spawnPosition;
			// With no target the x is scaled twice. For spawn x = 10 this gives 10*0.75 = 7.5,
			// then 7.5*0.85 - 0.75 = 5.625. A tracked enemy at x = 10 gives 7.75.
			to.x *= 0.75f;
		}

		to.x *= 0.85f;
		to.x -= 0.75f;
		to.y -= 1;
		// Setting z to the current z means SmoothDamp never pulls the body back toward the spawn
		// depth.
		to.z = xf.position.z;

		// Mathf.Sign returns 1 for zero, so a goal exactly level with the body counts as right and
		// gives a +90 yaw.
		float sign = Mathf.Sign (to.x - xf.position.x);

		Vector3 vel = rigidbody.velocity;
		// The position SmoothDamp returns is ignored. Only the damped velocity is used, so physics
		// moves the body, with ACCELERATION as smooth time and MAX_SPEED as the cap.
		Vector3.SmoothDamp (xf.position, to,  ref vel, ACCELERATION, MAX_SPEED, Time.fixedDeltaTime);
		rigidbody.velocity = vel;
		
		Quaternion to_rot = Quaternion.Euler (0, 90 * sign, 0);
		rigidbody.MoveRotation (Quaternion.RotateTowards (xf.localRotation, to_rot, MAX_ROT_SPEED * Time.fixedDeltaTime));
	}

	private void trackNewEnemy () {
		trackedEnemy = null;

		GameObject[] enemyObjs = GameObject.FindGameObjectsWithTag("alive_enemy");
		GameObject newEnemy = null;
		// Starting at negative infinity lets the first valid enemy win. On equal x the earlier one
		// in the array is kept.
		float dist = float.NegativeInfinity;

		foreach (GameObject enemyObj in enemyObjs) {
			EnemyScript enemy = enemyObj.GetComponent<EnemyScript>();
			if (enemy == null || !enemy.alive || enemy.victory || enemyObj.transform.position.y > 19) {
				continue;
			}

			if (enemyObj.transform.position.x > dist) {
				newEnemy = enemyObj;
				dist = enemyObj.transform.position.x;
			}
		}

		if (newEnemy != null) {
			trackedEnemy = newEnemy.GetComponent<EnemyScript>();
		}
		else {
			trackedEnemy = null;
		}
	} 

	private void MsgEnemyDie (EnemyBase enemy) {
		// Balloons should let go if any enemy dies.
		balloons.transform.parent = null;
		balloons.rigidbody.isKinematic = false;
	}

	public void OnBalloonsHit () {
		die (true);
	}
}
