/*
 * A flying enemy that follows a target transform, bobs in time with its idle animation, and is
 * stunned for StunDuration after any collision. ThrowFireball, triggered by an animation event,
 * detaches it from the target, readies a bomb and flies it toward the cannon. It releases the bomb
 * after one second and returns to the target unless it was stunned; a stun mid-flight makes the
 * bomb fall. Disappear plays a death sound and replaces the whelp with smoke.
 */
using UnityEngine;
using System.Collections;

public class WhelpEnemy : MonoBehaviour {
	public float MinDistance;
	public float StunDuration;
	public ParticleSystem StunParticles;
	public GameObject FireballPrefab;
	public GameObject FireballInstance;
	public GameObject SmokeParticle;

	public AudioSource SoundEmitter;
	public AudioClip[] SpawnSounds;
	public AudioClip[] HitSounds;
	public AudioClip[] AttackSounds;
	public AudioClip[] DeathSounds;

	// model animation
	private float _angle;

	private Transform _targetTransform;
	private bool _stunned;
	private float _stunStart;

	[HideInInspector]
	public Transform Target {
		get { return _targetTransform; }
		// Setting a target snaps position and rotation to it at once; after that, Update eases the
		// whelp toward it.
		set {
			_targetTransform = value;
			if (_targetTransform != null) {
				transform.position = _targetTransform.position;
				transform.rotation = _targetTransform.rotation;
			}
		}
	}

	// Use this for initialization
	void Start() {
		StartCoroutine(SpawnCrt());
	}

	IEnumerator SpawnCrt() {
		// The spawn sound plays two seconds after Start.
		yield return StartCoroutine(Clk.WaitSeconds(2f));
		PlayRandomSound(SpawnSounds);
	}

	void PlayRandomSound(AudioClip[] sounds) {
		// Int Random.Range excludes the upper bound, so the index stays inside the array; the
		// array must not be empty.
		SoundEmitter.PlayOneShot( sounds[ Random.Range(0, sounds.Length) ] );
	}

	public void DisplayTooltip() {
		var enemyTipName = "shownEnemyTip_WhelpMedieval";
		// The PlayerPrefs flag lets the bullet-time tooltip show only until the flag is stored.
		if (PlayerPrefs.GetInt(enemyTipName, 0) != 1) {
			GameControl.instance.GetComponent<BulletTimeControl>().DoBulletTime(gameObject, 2, true, "WhelpMedieval", Vector3.zero);
			PlayerPrefs.SetInt(enemyTipName, 1);
		}
	}
	
	// Update is called once per frame
	void Update() {
		if (PauseControl.instance.gamePaused) {return;}
		if (_stunned) {
			// The stun lasts until more than StunDuration seconds have passed; then idle is faded
			// back in if it isn't already enabled.
			_stunned = (Time.time - _stunStart) <= StunDuration;
			if (!_stunned && !animation["idle"].enabled) {
				animation.CrossFade("idle");
			}
		}
		if (_targetTransform != null  && !_stunned) {
			// A Lerp by deltaTime closes a fraction of the gap each frame, so the whelp slows as
			// it nears the target and stops pulling once inside MinDistance.
			if (Vector3.Distance(transform.position, _targetTransform.position) > MinDistance) {
				transform.position = Vector3.Lerp(transform.position, _targetTransform.position, Time.deltaTime);
			}
			// Only the target's yaw and roll are followed; pitch is zeroed.
			Quaternion targetRotation = Quaternion.Euler(0, _targetTransform.rotation.eulerAngles.y, _targetTransform.rotation.eulerAngles.z);
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime);

			if (animation.IsPlaying("idle")) {
				var state = animation["idle"];
				var animDuration = state.length / 2; // less fancy movement :P
				// The phase comes from idle time wrapped at half the clip: with a 2 s clip, time
				// 0.5 gives 0.5 / 1 · 2π = π, so it bobs twice per clip.
				_angle = (Mathf.Repeat(state.time, animDuration) / animDuration) * 2 * Mathf.PI;
				// The bob moves up to 3 units/s vertically and 0.4 units/s along Z.
				transform.position += Mathf.Sin(_angle) * new Vector3(0, 3, 0.4f) * Time.deltaTime;
			}
		}
	}

	void OnCollisionEnter(Collision col) {
		// Hits during a stun don't restart the timer.
		if (!_stunned) {
			_stunned = true;
			StunParticles.Play();
			_stunStart = Time.time;
			animation.CrossFade("stun");
			PlayRandomSound(HitSounds);
		}
	}

	// called from animation
	public void ThrowFireball() {
		if (_stunned) {return;}
		StartCoroutine(ThrowFireballCrt());
	}

	IEnumerator ThrowFireballCrt() {
		// Clearing the target stops Update's follow logic while this coroutine moves the whelp.
		var cachedTarget = _targetTransform;
		_targetTransform = null;

		var cannonTransform = GameControl.instance.cannon.transform;
		var vec = (cannonTransform.position - transform.position);

		var flightDir = vec.normalized;
		float ti = Time.time;
		bool animPlayed = false;
		var thrower = GetComponent<BombThrower>();

		thrower.ManuallyCreateBomb();


		while (Vector3.Distance(cannonTransform.position, transform.position) > 15f) {
			// Each fixed step closes fixedDeltaTime/5 of the gap, which is 0.4% with a 0.02 s
			// step, until the whelp is within 15 units of the cannon.
			transform.position = Vector3.Lerp(transform.position, cannonTransform.position, Time.fixedDeltaTime/5f);
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(flightDir), Time.fixedDeltaTime/2f);

			// One second into the approach, and only once, the attack plays and the bomb is
			// released.
			if (Time.time - ti >= 1f && !animPlayed && !_stunned) {
				PlayRandomSound(AttackSounds);
				animation.CrossFade("attack");
				animPlayed = true;
				thrower.ManuallyReleaseBomb();
			}

			yield return StartCoroutine(Clk.WaitFixedFrame());
			// A stun ends the attack: the bomb is made to fall and the target is not restored.
			if (_stunned) {
				// fall down...
				thrower.ManuallyFall();
				yield break;
			}
		}
		
		// The target is restored only if the whelp reached the cannon unstunned.
		if (!_stunned) {
			_targetTransform = cachedTarget;
		}
		yield return StartCoroutine(Clk.WaitSeconds(2f));
		
		animation.CrossFade("idle");
		yield break;
	}

	// called from animation
	public void Disappear() {
		PlayRandomSound(DeathSounds);
		Instantiate( SmokeParticle, transform.position + 1.8f * transform.up, Quaternion.identity );
		Destroy(gameObject);
	}
}
