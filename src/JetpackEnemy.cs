/*
 * Flies a jetpack enemy along one randomly chosen path from the JetpackPaths object instead of
 * walking the bridge. Update aims the velocity straight at the next path point and advances the
 * index within 1.5 units of it. When the last point is current, it calls crossed() and disappears
 * three seconds later. On death, MsgEnemyDie turns the jetpack prop into a free physics body
 * driven by JetpackLoose.
 */
using UnityEngine;
using System;

public class JetpackEnemy : EnemyScript
{
	private PathContainer.EnemyPath _path;
	private int _pathIndex;
	public ParticleSystem JetpackParticles;
	public GameObject JetpackProp;
	public ParticleSystem ExplosionParticles;
	public AudioClip JetpackOutOfControlSound;
	public PathContainer PathCtn;
	private float _victoryTime;

	void Start ()
	{
		base.Start();
		anim.Play("idle");

		GameObject pathGo = GameObject.Find("JetpackPaths");
		PathCtn = pathGo.GetComponent<PathContainer>();
		_path = PathCtn.Paths[UnityEngine.Random.Range(0, PathCtn.Paths.Length)];
		_pathIndex = 0;
		transform.position = _path.Get(_pathIndex);
		
		Instantiate(smokeParticle, transform.position + transform.up * 1.8f, Quaternion.identity);
	}

	void MsgEnemyDie()
	{
		JetpackParticles.enableEmission = false;
		// The prop moves to layer 18 and to the enemy's parent, so it leaves the enemy's
		// hierarchy.
		JetpackProp.layer = 18;
		JetpackProp.AddComponent<Splasher>().splashingSound = this.GetComponentInChildren<Splasher>().splashingSound;
		JetpackProp.transform.parent = transform.parent;
		JetpackProp.collider.enabled = true;
		JetpackProp.rigidbody.isKinematic = false;

		// The prop inherits the body's velocity scaled by a random 0.5 to 1.5.
		JetpackProp.rigidbody.velocity = rigidbody.velocity * (UnityEngine.Random.value + 0.5f);
		JetpackLoose looseRocket = JetpackProp.AddComponent<JetpackLoose>();
		looseRocket.ExplosionParticles = ExplosionParticles;
		JetpackProp.audio.PlayOneShot(JetpackOutOfControlSound);
	}
	
	void Update ()
	{
		if(PauseControl.instance.gamePaused)
		{
			return;
		}
		if (this.alive) {
			if (this.victory) {
				this.FaceScreen();
				// Wait for death
				if(Time.time - _victoryTime > 3)
				{
					disappear(true);
				}		
				return;
			}
			// This triggers once the last point is current; e.g. with 5 points, at index 4.
			if (_pathIndex + 1 >= _path.Points.Length)
			{
				// Enemy success -> Die
				this.crossed();
				_victoryTime = Time.time;
				return;
			}
			Vector3 target = _path.Get(_pathIndex + 1);
			rigidbody.velocity = (target - transform.position).normalized * speed * speedMultiplier;
			
			// With 5 points, the action clip starts on reaching index 1 and idle on reaching index
			// 3, the last but one.
			if((rigidbody.transform.position - target).magnitude < 1.5)
			{
				_pathIndex++;
				if(_pathIndex == 1)
				{
					anim.CrossFade("action", 0.5f);		
				}
				if(_pathIndex == _path.Points.Length-2)
				{
					anim.CrossFade("idle", 0.2f);		
				}
			}
			// Rotation eases toward the direction of travel by a factor of deltaTime each frame.
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(rigidbody.velocity), Time.deltaTime);
		}
	}
}
