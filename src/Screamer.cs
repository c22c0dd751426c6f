/*
 * Plays one scream when a tracked rigidbody exceeds a speed threshold or bullet time is active,
 * then stops after three unpaused seconds. Settings come from SetCustom if it is called before
 * Start, otherwise from the parent EnemyBase. After the timeout, a parent-configured instance
 * waits for its audio to end plus four seconds, then makes the enemy disappear. A custom instance
 * just stops.
 */
using UnityEngine;
using System.Collections;

public class Screamer : MonoBehaviour
{
	AudioSource _audioSource;
	AudioClip _scream;
	Rigidbody _rigidbody;
	float _screamVelocity;
	float _timeOfStart;
	
	bool _screamed;
	bool _running;

	bool _settedAsCustom = false;
	
	// Use this for initialization
	public void SetCustom(AudioSource audioSource, AudioClip scream, Rigidbody rigidBody, float screamVelocity)
	{
		_audioSource = audioSource;
		_scream = scream;
		_rigidbody = rigidBody;
		_screamVelocity = screamVelocity;
		_settedAsCustom = true;
	}

	public void Start ()
	{
		if(!_settedAsCustom)
		{
			EnemyBase baseEnemy = gameObject.transform.parent.GetComponent<EnemyBase>();
			_audioSource = baseEnemy.soundEmitter;
			if(baseEnemy.screamSounds.Length > 0)
			{
				_scream = baseEnemy.screamSounds[UnityEngine.Random.Range(0, baseEnemy.screamSounds.Length)];
			}
			
			_rigidbody = baseEnemy.rootBone.rigidbody;
			_screamVelocity = baseEnemy.screamVelocity;
		}
		
		_timeOfStart = PauseControl.instance.UnpausedTime;
		_screamed = false;
		_running = true;
		transform.localPosition = Vector3.zero;
	}
	
	public void Update ()
	{
		if (!_running)
		{
			return;
		}
		
		if (!_screamed)
		{
			// Squared speeds avoid a square root; e.g. a threshold of 10 fires once sqrMagnitude
			// exceeds 100.
			if (_rigidbody.velocity.sqrMagnitude > _screamVelocity * _screamVelocity || GameControl.instance.GetComponent<BulletTimeControl>().DoingBulletTime) // sqr! - we want to do it only in exceptional cases
			{
				if (GameControl.instance.GetComponent<BulletTimeControl>().DoingBulletTime)
				{
					// In bullet time the scream is pitched down and a reverb filter is added to
					// the audio source's object.
					_audioSource.pitch = 0.6f;
					_audioSource.gameObject.AddComponent<AudioReverbFilter>().reverbPreset = AudioReverbPreset.Drugged;
				}
				
				_audioSource.PlayOneShot(_scream);
				_screamed = true;
			}
		}
		
		// DestroyWhenDone clears _running before its first yield, so this starts the coroutine
		// only once.
		if (PauseControl.instance.UnpausedTime - _timeOfStart > 3)
		{
			// Scream has timed out
			StartCoroutine(DestroyWhenDone());
		}
	}
	
	public IEnumerator DestroyWhenDone()
	{
		_running = false;
		if (_settedAsCustom)
		{
			yield break;
		}
		while(_audioSource.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForSeconds(4.0f);
		// Passes true while this object is still above y = -5.
		gameObject.transform.parent.GetComponent<EnemyBase>().disappear(transform.position.y > -5.0f);
	}
}
