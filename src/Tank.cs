/*
 * Fire starts a coroutine that plays the tank animation and, 0.9 seconds later, its particles and
 * sound. After another 0.1 seconds it spawns a cannonball at BallSpawn that destroys itself after
 * 5 seconds and carries a TankBallScript, then launches it from BallOrigin toward BallSpawn.
 */
using UnityEngine;
using System.Collections;

public class Tank : MonoBehaviour {

	public GameObject CannonballPrefab;
	public GameObject SmokePrefab;
	public Transform BallSpawn;
	public Transform BallOrigin;
	public ParticleSystem ParticleSystem;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Fire()
	{
		StartCoroutine (FiringRoutine ());
	}

	private IEnumerator FiringRoutine()
	{
		// A call while the animation is still playing does nothing, so shots cannot overlap.
		if (animation.isPlaying) {
			yield break;
		}

		animation.Play();

		yield return StartCoroutine( Clk.WaitSeconds(0.9f) );
		ParticleSystem.Play ();
		GetComponent<AudioSource>().Play ();

		yield return StartCoroutine (Clk.WaitSeconds (0.1f));

		GameObject fire = (GameObject)Instantiate (CannonballPrefab);
		DestroyAfterTimeout destAfterTimeout = fire.AddComponent<DestroyAfterTimeout>();
		destAfterTimeout.timeout = 5;
		destAfterTimeout.smokeParticle = SmokePrefab;
		fire.AddComponent<TankBallScript>();
		ParticleSystem particle_sys = fire.GetComponent<ParticleSystem>();
		// The prefab's scale and particle size are reset so the tank's ball always starts the same
		// size.
		fire.transform.localScale = Vector3.one;
		if(particle_sys)
			particle_sys.startSize = 1f;
		fire.rigidbody.velocity = Vector3.zero;
		fire.transform.position = BallSpawn.position;
		fire.transform.rotation = BallSpawn.rotation;
		fire.rigidbody.angularVelocity = Vector3.zero;
		fire.rigidbody.velocity = Vector3.zero;
		// The direction is normalized, so the impulse is always 100 whatever the distance between
		// origin and spawn.
		fire.rigidbody.AddForce((BallSpawn.position - BallOrigin.position).normalized*100, ForceMode.Impulse);
	}
}
