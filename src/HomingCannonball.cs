using UnityEngine;

public class HomingCannonball : MonoBehaviour
{
	const float MinimumTurning = 0.4f;			// Minimum turning speed when the angle to the target is farthest-away.
	const float TurningRate = 500.0f;
	const float Acceleration = 60.0f;
	const float Dampening = 0.05f;
	
	EnemyBase _currentTarget;
	
	/// <summary>
	/// Once set, snapping stays on for every later target.
	/// </summary>
	bool _snapRotation = false;

	void Start()
	{
	}	
	
	void Update()
	{
		// Drops a target that has died, been destroyed or won, then searches again.
		if (!CheckTargetValidity(_currentTarget))
		{
			_currentTarget = null;
		}
			
		if (_currentTarget == null)
		{
			GameObject[] enemyObjects = GameObject.FindGameObjectsWithTag("alive_enemy");
			for (int n = 0; n < enemyObjects.Length; n++)
			{
				EnemyBase enemy = enemyObjects[n].GetComponent<EnemyBase>();
				
				if (!CheckTargetValidity(enemy))
				{
					continue;
				}

				// Always pick the enemy that is closest to the left side of the screen.
				if (_currentTarget != null && !(_currentTarget.transform.position.x > enemyObjects[n].transform.position.x))
				{
					continue;
				}
				
				_currentTarget = enemy;
			}
		}
		
	}
	
	bool CheckTargetValidity(EnemyBase target)
	{
		// Destroyed Unity objects compare equal to null, so removed enemies fail here too.
		if (target == null || !target.alive)
		{
			return false;
		}
		
		EnemyScript script = target.GetComponent<EnemyScript>();
		if (script != null)
		{
			if (script.victory)
			{
				return false;
			}
		}
		
		return true;
	}
	
	void FixedUpdate()
	{
		// While paused, steering and forces are skipped entirely.
		if (PauseControl.instance.gamePaused)
		{
			return;
		}
		
		if (_currentTarget != null)
		{
			// Aims 2 units above and 1 unit left of the target's position.
			Vector3 vectorToTarget = (_currentTarget.transform.position + Vector3.up * 2 + Vector3.left - transform.position).normalized;
			float thrust = Vector3.Dot(transform.forward, vectorToTarget);
			
			// Snap the rotation if we are close enough.
			if (thrust >= 0.99)
			{
				// A dot of 0.99 is within about 8 degrees of the target direction.
				_snapRotation = true;
			}
			
			Quaternion targetRotation = Quaternion.LookRotation(vectorToTarget);
			
			if (_snapRotation)
			{
				transform.rotation = targetRotation;
			}
			else
			{
				// Rotate towards the target. The farther away we are from aiming at the target,
				// the faster we will turn towards it.
				float turningRate = Mathf.Max(1.0f - Mathf.Clamp01(thrust), MinimumTurning);
				Quaternion newRotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * TurningRate * turningRate);
				transform.rotation = newRotation;
			}
			
			// Apply thrust after so that homing shots begin accelerating without hitting a dead-stop first.
			float thrustMultiplier = Mathf.Clamp01((thrust - 0.8f) * 20);
			

			// Project the velocity onto the vector to target, and the negation of the projection to apply a damping factor.
			Vector3 dampenVector = Vector3.Project(rigidbody.velocity, vectorToTarget) - rigidbody.velocity;
			
			// Forward push ramps from zero at a dot of 0.8 to full at 0.85 and above.
			rigidbody.AddRelativeForce(Vector3.forward * Acceleration * thrustMultiplier, ForceMode.Acceleration);
			// Removes 5% of the velocity that points away from the target each physics step.
			rigidbody.AddForce(dampenVector * Dampening, ForceMode.VelocityChange);
		}
	}
}
