/*
 * Stuns a tough enemy when its life reaches 1: it stops, plays the dizzy clip at half speed with
 * particles and a sound, and after dizzyDuration seconds resets life to 2 and walks again. Each
 * later hit that brings life to 1 can stun it again.
 */
using UnityEngine;

public class ToughEnemy : MonoBehaviour 
{
	public float dizzyDuration = 3.0f;

	public ParticleSystem dizzyParticles;
	public AudioClip DizzySound;

	private EnemyScript enemyScript;
	private new Animation animation; // shadow just Component.animation to avoid typing GetComponent<Animation>()
	
	private float dizzyStartTime;
	
	private bool isDizzy = false;
	
	void Awake()
	{
		animation = GetComponentInChildren<Animation>();
		enemyScript = GetComponent<EnemyScript>();
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		if(PauseControl.instance.gamePaused)
		{
			return;
		}
		if (enemyScript.alive)
		{
			if (!isDizzy && enemyScript.life == 1)
			{
				dizzyStartTime = Time.time;
				isDizzy = true;

				if (dizzyParticles != null)
				{
					dizzyParticles.Play();
				}
				GetComponent<EnemyBase>().soundEmitter.PlayOneShot(DizzySound);

				enemyScript.speedMultiplier = 0;
				animation.CrossFade("dizzy", 1f);
				animation["dizzy"].speed = 0.5f;
			}
			
			if (isDizzy && dizzyStartTime + dizzyDuration < Time.time)
			{
				isDizzy = false;
				enemyScript.life = 2;

				enemyScript.speedMultiplier = 1;				
				animation.CrossFade("walk", 0.5f);
			}
		}
	}

	void OnUnpauseGame()
	{
		// Shifting the start by the pause length keeps paused time out of the dizzy duration.
		dizzyStartTime = dizzyStartTime + PauseControl.instance.pauseDuration;
	}
}
