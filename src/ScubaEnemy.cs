/*
 * Patrols a water enemy left and right inside the WaterEnemySpawn area while a coroutine plays a
 * bomb-throwing animation at intervals. Start places it at a random point with the area's rotation
 * and picks a random direction. FixedUpdate flips direction once x passes MinX or MaxX. It pushes
 * sideways only while speed that way is below 1, so speed hovers near that cap. SinkableShip kills
 * its parent ScubaEnemy on any collision.
 */
using UnityEngine;
using System.Collections;

public class ScubaEnemy : EnemyBase
{
	private const float MAX_SPEED = 1.0f;
	private const float ACCELERATION = 10.0f;
	
	private EnemySpawnArea spawner;
	public float bombInterval = 7.5f;
	
	float direction;

	void Start()
	{
		base.Start();
		
		spawner = GameObject.Find("WaterEnemySpawn").GetComponent<EnemySpawnArea>();
		transform.position = spawner.GetRandomPoint();
		transform.localRotation = spawner.transform.localRotation;
		
		direction = (UnityEngine.Random.value >= 0.5f) ? +1.0f : -1.0f;
		
		StartCoroutine(throwBombsCoroutine());
	}
	
	void FixedUpdate()
	{
		float x = transform.position.x;
		
		// Reverse direction if past the limits of this spawn area.
		if (direction < 0.0f && x < spawner.MinX())
			direction = +1.0f;
		if (direction > 0.0f && x > spawner.MaxX())
			direction = -1.0f;
		
		// Accelerate according to boundaries and maximum speed.
		if (direction < 0.0f)
		{
			if (rigidbody.velocity.x > -MAX_SPEED)
				rigidbody.AddForce(Vector3.right * -ACCELERATION);
		}
		if (direction > 0.0f)
		{
			if (rigidbody.velocity.x < +MAX_SPEED)
				rigidbody.AddForce(Vector3.right * +ACCELERATION);
		}
	}
	
	IEnumerator throwBombsCoroutine()
	{
		// Wait for initial bomb delay.
		yield return StartCoroutine( Clk.WaitSeconds(bombInterval) );
		
		// Throw bombs intermittently while still alive.
		while (alive)
		{
			animation.CrossFade( "throw_action" );
			animation.CrossFadeQueued( "idle" );
			yield return StartCoroutine( Clk.WaitSeconds(bombInterval) );
		}
	}
}

public class SinkableShip : MonoBehaviour
{
    public void OnCollisionEnter(Collision collision)
    {
        if (transform.parent == null) { return; }

        ScubaEnemy enemy = transform.parent.GetComponent<ScubaEnemy>();
        if (enemy != null) {
            enemy.die(true);
        }
    }
}
