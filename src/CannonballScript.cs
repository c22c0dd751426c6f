/*
 * Runs one pooled cannonball through a flight. ResetInstance clears its per-shot state and
 * rebuilds or restarts its particle trail, SetUpgraded swaps in the trail and child visuals for
 * upgraded shots, and GrowthRoutine scales the ball in after launch. Enemy and pickup messages
 * clear the missed flag and report multi-kills to achievements. The ball ends by deactivating
 * itself after a fall, after a time limit or, if configured, on any collision, leaving smoke
 * behind.
 */
using UnityEngine;
using System.Collections;

public class CannonballScript : MonoBehaviour {
	
	public AudioClip collisionSound;
	public GameObject trailPrefab;
	public GameObject smokeParticle;

	/// <summary>
	/// When set, any collision ends the ball at once.
	/// </summary>
	public bool DeactivateOnCollision = false;
	
	/// <summary>
	/// Unpaused time at the last ResetInstance, used for checkPosition's 3-second limit.
	/// </summary>
	private float startTime;
	
	/// <summary>
	/// Starts true on each reset and is cleared by any enemy or pickup hit.
	/// </summary>
	[System.NonSerialized]
	public bool missed;
	
	[System.NonSerialized]
	private EnemyBase firstEnemyKilled;
	
	[System.NonSerialized]
	private EnemyBase secondEnemyKilled;
	
	[System.NonSerialized]
	public bool flaming;
	
	private GameObject trail;
	
	public bool LookForward = false;
	public bool RandomOrientation = false;

	/// <summary>
	/// Set only through SetUpgraded.
	/// </summary>
	public bool Upgraded { get; private set; }
	public string UpgradedCannonId { get; private set; }
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void ResetInstance() {
		startTime = PauseControl.instance.UnpausedTime;
		missed = true;
		firstEnemyKilled = null;
		secondEnemyKilled = null;
		
		GameObject newTrailPrefab;
		// During OneHitFrenzy the frenzy trail replaces the ball's own; a change of mode destroys
		// the old trail so a matching one is built below.
		bool newFlaming = GameControl.instance.OneHitFrenzy;
		if (newFlaming) {
			newTrailPrefab = GameControl.instance.OneHitFrenzyTrail;
		} else {
			newTrailPrefab = trailPrefab;
		}
		
		if (newFlaming != flaming) {
			Destroy(trail);
			trail = null;
		}
		
		// Otherwise the existing trail is kept across reuses.
		if (trail == null && newTrailPrefab != null) {
			trail = (GameObject) Instantiate(newTrailPrefab, transform.position, transform.rotation);
			trail.transform.parent = transform;

			PaintballCannonballScript paintball = GetComponent<PaintballCannonballScript>();
			if (paintball != null) {
				trail.GetComponent<ParticleSystem>().startColor = paintball.Color;
			}
		}
		
		if (trail != null) {
			ParticleSystem ps = trail.GetComponent<ParticleSystem>();
			if (ps != null) {
				// Emission is turned off and old particles are cleared; activateParticles turns
				// emission back on one frame later.
				ps.enableEmission = false;
				ps.Clear();
				ps.Play(true);
				StartCoroutine(activateParticles());
			}
		}
		flaming = newFlaming;
		
		// Removes behaviours that may have been added for a previous shot, such as the homing that
		// Fire adds.
		Destroy(GetComponent<TankBallScript>());
		Destroy(GetComponent<HomingCannonball>());

		StartCoroutine(checkPosition());
	}

	public void DoGrowthEffect() {
		StartCoroutine(GrowthRoutine());
	}
	
	private IEnumerator GrowthRoutine() {
		// The scale at the start of the routine is the target, so callers set the scale first.
		// Example: a scale of 1 shrinks to 0.6, holds for 0.15 s, then grows back over 0.35
		// unpaused seconds; an upgraded potato grows to 3 instead.
		Vector3 growthEndSize = transform.localScale;
		Vector3 growthStartSize = growthEndSize*0.6f;

		if (Upgraded && UpgradedCannonId == "potato") {
			growthEndSize *= 3;
		}

		transform.localScale = growthStartSize;
		yield return new WaitForSeconds(.15f);

		float growthStartTime = PauseControl.instance.UnpausedTime;
		while (true) {
			if (PauseControl.instance.UnpausedTime - growthStartTime >= .35f) {
				transform.localScale = growthEndSize;
				break;
			}

			float pointInTime = (PauseControl.instance.UnpausedTime - growthStartTime) / .35f;
			transform.localScale = Vector3.Lerp(growthStartSize, growthEndSize, pointInTime);

			yield return new WaitForEndOfFrame();
		}
		// Runs about 0.5 s after launch, which also ends homing for upgraded stealth shots.
		Destroy(GetComponent<HomingCannonball>());
	}
	
	private IEnumerator activateParticles() {
		yield return null;
		if (trail && trail.GetComponent<ParticleSystem>() != null) {
			trail.GetComponent<ParticleSystem>().enableEmission = true;
		}
	}
	
	public void MsgEnemyKilled(EnemyBase enemy) {
		// The first kill is stored, the second reports both enemies, and each kill after that
		// reports a third-kill event.
		if (firstEnemyKilled == null) {
			firstEnemyKilled = enemy;
		} else if (secondEnemyKilled == null) {
			secondEnemyKilled = enemy;
			AchievementControl.instance.OnCannonballKilledSecondEnemy(firstEnemyKilled, secondEnemyKilled);
		} else {
			AchievementControl.instance.OnCannonballKilledThirdEnemy();
		}
	}
	
	public void MsgHitEnemy(EnemyBase enemy) {
		AchievementControl.instance.OnCannonballHitEnemy();
		missed = false;
		
		if (trail && trail.GetComponent<ParticleSystem>() != null) {
			trail.GetComponent<ParticleSystem>().enableEmission = false;
		}

		Destroy(GetComponent<HomingCannonball>());
	}
	
	public void MsgHitPickup() {
		missed = false;
	}
	
	/// <summary>
	/// Checks once per second and ends the ball once it falls below y -4 or once more than 3
	/// unpaused seconds have passed since the reset.
	/// </summary>
	private IEnumerator checkPosition () {
		while (true)
		{
			yield return new WaitForSeconds(1.0f);
			if (transform.position.y < -4.0f 
				|| PauseControl.instance.UnpausedTime > startTime+3) {
				Deactivate();
				break;
			}
		}
		
	}
	
	public void OnCollisionEnter (Collision col) {
		int layer = col.gameObject.layer;
		// Volume scales with impact speed; for example, a relative speed of 12.5 plays at 0.5.
		if (layer == 11 || layer == 13) {
			GetComponent<AudioSource>().PlayOneShot(collisionSound, col.relativeVelocity.magnitude/25.0f);
		}
		
		if (DeactivateOnCollision) {
			Deactivate();
		}
	}
	
	public void Deactivate(bool smoke = true) {
		if (smoke && smokeParticle != null) {
			GameObject newSmoke = (GameObject) Instantiate(smokeParticle, transform.position, Quaternion.identity);
			PaintballCannonballScript paintball = GetComponent<PaintballCannonballScript>();
			if (paintball != null) {
				newSmoke.GetComponent<ParticleSystem>().startColor = paintball.Color;
			}
			newSmoke.AddComponent<DestroyAfterTimeout>().timeout = 1.5f;
		}
		// The trail is a child, so it goes inactive with the ball, and its emission is left off
		// for the next reset.
		gameObject.SetActive(false);
		
		if (trail && trail.GetComponent<ParticleSystem>() != null) {
			trail.SetActive(true);
			trail.GetComponent<ParticleSystem>().enableEmission = false;
		}
	}
	
	/// <summary>
	/// Example: a quantity of 4 makes four copies at half scale, each thrown up at 20 units per
	/// second with a slight sideways spread and destroyed after 5 seconds; the original ends
	/// without smoke.
	/// </summary>
	public void Split(int quantity) {
		for (int i = 0; i < quantity; i++) {
			GameObject newball = (GameObject) Instantiate(gameObject);
			Vector3 force = new Vector3(Random.Range(-.5f, .5f), 20f, 0);
			newball.rigidbody.AddForce(force, ForceMode.VelocityChange);
			newball.transform.localScale = Vector3.one * 2f/quantity;
			newball.AddComponent<DestroyAfterTimeout>().timeout = 5.0f;
		}
		Deactivate(false);
	}
	
	public void Update() {
		if (LookForward) {
			gameObject.transform.LookAt(gameObject.transform.position + gameObject.rigidbody.velocity);
		}
	}

	public void SetUpgraded(bool upgradedShot, string cannonId) {
		Upgraded = upgradedShot;
		UpgradedCannonId = cannonId;

		// The upgraded trail comes from the info of the cannon that GameControl holds, and it
		// replaces the current trail.
		CannonInfo info = GameControl.instance.cannon.getCurrentCannonInfo();
		if (Upgraded && info.upgradedTrail != null) {
			Destroy(trail);
			trail = (GameObject) Instantiate(Resources.Load(info.upgradedTrail, typeof(GameObject)) as GameObject, transform.position, transform.rotation);

			PaintballCannonballScript paintball = GetComponent<PaintballCannonballScript>();
			if (paintball != null) {
				trail.GetComponent<ParticleSystem>().startColor = paintball.Color;
			}

			trail.transform.parent = transform;
			
			ParticleSystem ps = trail.GetComponent<ParticleSystem>();
			if (ps != null) {
				ps.enableEmission = false;
				ps.Clear();
				ps.Play(true);
				StartCoroutine(activateParticles());
			}
		}

		// Children whose names start with "upgraded:" are shown only on upgraded shots.
		for (int i = 0; i < gameObject.transform.childCount; i++) {
			Transform child = gameObject.transform.GetChild(i);
			if (child.name.StartsWith("upgraded:")) {
				child.gameObject.SetActive(upgradedShot);
			}
		}

		// Lets other components on the ball react, with no error if none do.
		SendMessage("OnUpgradeStatusChanged", null, SendMessageOptions.DontRequireReceiver);
	}
}
