/*
 * Flies a detached jetpack erratically and then blows it up. Each FixedUpdate pushes it along its
 * local up axis at a random point and adds a random torque, until Explode runs. Explode runs
 * either three seconds after Start or on any collision after the first half second. A hit by a
 * rigidbody carrying CannonballScript also grants an achievement.
 */
using UnityEngine;
using System.Collections;

public class JetpackLoose : MonoBehaviour
{
	private Vector3 _forcePoint;
	private Vector3 _torque;
	public ParticleSystem ExplosionParticles;
	private float _timeOfStart;
	private bool _exploded;

	// Use this for initialization
	void Start ()
	{
		_forcePoint = new Vector3(Random.Range (-7.0f, 7.0f), Random.Range(-7.0f, 7.0f), Random.Range (-2.0f, 2.0f));
		_torque = new Vector3(Random.Range(-250f, 250f), Random.Range(-50f, 50f), Random.Range(-250f, 250f));
		GetComponentInChildren<ParticleSystem>().enableEmission = true;
		_timeOfStart = Time.time;
		_exploded = false;
	}
	
	void FixedUpdate ()
	{
		if (_exploded)
		{
			return;
		}
		Vector3 force = transform.TransformDirection(0, 70, 0);
		// VelocityChange adds 70 units per second on every physics step regardless of mass.
		rigidbody.AddForceAtPosition(force, _forcePoint, ForceMode.VelocityChange);
		rigidbody.AddRelativeTorque(_torque);
		if (Time.time - _timeOfStart > 3)
		{
			// Timeout to prevent an endlessly flying skybag plushie
			this.Explode();
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (Time.time - _timeOfStart > 0.5)
		{
			// Necessary to prevent the loose skybag from exploding immediatly, thus rendering the achievement impossible
			this.Explode();
		}
		
		// AchievementControl: I believe you can't fly
		if (collision.rigidbody != null && collision.rigidbody.gameObject.GetComponent<CannonballScript>() != null)
		{
			AchievementControl.instance.DoAchievement(AchievementControl.Achievement.IBelieveYouCantFly);
		}
	}

	/// <summary>
	/// _exploded makes Explode run once and also halts the thrust in FixedUpdate.
	/// </summary>
	void Explode()
	{
		if (_exploded)
		{
			return;
		}
		_exploded = true;
		StartCoroutine(ExplosionCoroutine());
	}

	IEnumerator ExplosionCoroutine()
	{
		// The mesh is removed and 1000 particles are emitted at once; the prop and the particle
		// object are destroyed together after 2.1 seconds.
		ExplosionParticles.transform.parent = null;
		ExplosionParticles.Emit(1000);
		Destroy(gameObject.GetComponent<MeshRenderer>());
		GetComponentInChildren<ParticleSystem>().enableEmission = false;
		yield return new WaitForSeconds(2.1f);
		Destroy(ExplosionParticles.gameObject);
		Destroy(gameObject);
	}
}
