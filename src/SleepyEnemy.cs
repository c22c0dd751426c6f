using UnityEngine;
using System.Collections;

/// <summary>
/// Makes an enemy sleep once for sleepDuration seconds, when it first moves left of a random x
/// within ±sleepPositionRange picked in Awake. While asleep it stops walking, sets the cannon's
/// isSleepy, raises NumControlSlowers, shows the sleepy overlay, spawns a zzz effect and may swap
/// the face material. Waking restores the face, clears isSleepy, lowers the counter and plays the
/// sleep clip backwards, then walks again. Dying while asleep undoes the cannon state.
/// </summary>
public class SleepyEnemy : MonoBehaviour 
{
	public float sleepPositionRange = 10.0f;
	
	public float sleepDuration = 5.0f;
	
	public GameObject zzzPrefab;
	private GameObject zzzInstance;
	
	private EnemyScript enemyScript;
	private new Animation animation; // shadow just Component.animation to avoid typing GetComponent<Animation>()
    public AudioClip SleepingSound;
	
	private bool alreadySlept=false;
	private bool sleeping=false;
	
	private float sleepPosition;
	private float wakeTime;
	
	private Material _previousFaceMaterial;
	public Material SleepyFaceMaterial;

	private CannonScript cannon;

	void Awake()
	{
		cannon = (CannonScript) FindObjectOfType(typeof(CannonScript));

		animation = GetComponentInChildren<Animation>();
		enemyScript = GetComponent<EnemyScript>();
		
		// Pick one value for the position at which this sleepy enemy will go to sleep.
		sleepPosition = Random.Range(-sleepPositionRange, +sleepPositionRange);
	}
	
	void Update()
	{
		if(PauseControl.instance.gamePaused)
		{
			return;
		}
		// alreadySlept makes sleeping a one-time event for this enemy.
		if (!alreadySlept && enemyScript.alive)
		{
			// Check if the enemy is already crossing this line.
			if (transform.position.x < sleepPosition)
			{
				alreadySlept = true;

				// To avoid the cannon shooting at this guy, we'll need to let it know we are sleeping.
				cannon.isSleepy = true;
				print(cannon.isSleepy);
				
				enemyScript.speedMultiplier = 0.0f;
				animation.CrossFade("sleep", 0.15f);
				sleeping = true;
				GetComponent<EnemyBase>().soundEmitter.PlayOneShot(SleepingSound);
				
				wakeTime = Time.time + sleepDuration;

                GameControl.instance.cannon.NumControlSlowers++;
                GameControl.instance.cannon.SleepyOverlay.SetActive(true);

				zzzInstance = (GameObject) Instantiate(zzzPrefab);
				Transform comp = zzzInstance.transform;
				comp.parent = transform;
				comp.localPosition = new Vector3(0, 1.5f, 1.75f);

				if(SleepyFaceMaterial != null && GetComponent<EnemyScript>().FaceMesh != null)
				{
					_previousFaceMaterial = GetComponent<EnemyScript>().FaceMesh.material;
					GetComponent<EnemyScript>().FaceMesh.material = SleepyFaceMaterial;
				}
			}
		}
		
		// wakeup clears sleeping before its first yield, so it starts only once.
		if (sleeping && Time.time >= wakeTime)
		{
			if(SleepyFaceMaterial != null && GetComponent<EnemyScript>().FaceMesh != null)
			{
				GetComponent<EnemyScript>().FaceMesh.material = _previousFaceMaterial;
			}
			StartCoroutine(wakeup());
		}
	}
	
	IEnumerator wakeup()
	{
		cannon.isSleepy = false;
		print(cannon.isSleepy);

		sleeping = false;

		GameControl.instance.cannon.NumControlSlowers--;

		// normalizedTime 1 with speed -1 plays the sleep clip in reverse from its end.
		this.animation["sleep"].normalizedTime = 1;
		this.animation["sleep"].speed = -1;
		
		detachZzz();

		// Walking resumes once the reversed clip is back below 40% of its length.
		do
		{
			yield return StartCoroutine(Clk.WaitFrame());
		} while (this.animation["sleep"].normalizedTime > 0.4f);

		enemyScript.speedMultiplier = 1;
		animation.CrossFade("walk", 0.5f);
	}
	
	void detachZzz()
	{
		// Returns early once detached, since both wakeup and MsgEnemyDie call it.
		if (zzzInstance == null)
			return;
		
		zzzInstance.GetComponent<ParticleSystem>().enableEmission = false;
		zzzInstance.AddComponent<AutoDestructParticleSystem2>();
		zzzInstance.transform.parent = null;
		zzzInstance = null;
	}
	
	void MsgEnemyDie(EnemyBase enemy)
	{
		detachZzz();
		// Only a sleeping enemy holds the cannon state, so only then is NumControlSlowers
		// decremented, keeping it balanced.
		if (sleeping)
		{
			sleeping = false;
			cannon.isSleepy = false;
			GameControl.instance.cannon.NumControlSlowers--;
		}
	}

	void OnUnpauseGame()
	{
		// Moving wakeTime by the pause length keeps paused time out of the sleep.
		this.wakeTime += PauseControl.instance.pauseDuration;
	}
}
