using UnityEngine;
using System.Collections;

/// <summary>
/// Parachuted crate; the first cannonball hit grants its powerup, detaches the parachute, and
/// removes the crate after disappearDelay.
/// </summary>
public class Crate : MonoBehaviour {
	
	public GameObject pickupEffect = null;
	public GameObject powerupInfo = null;
	public AudioClip pickupSound = null;
	public AudioClip slotsFullSound = null;
	
	public GameObject sparklesPrefab = null;
	public GameObject smokePrefab = null;
	public GameObject ropes = null;
	public Transform parachute = null;
	public float disappearDelay = 5;
	
	private bool hit = false;
	
	private GameObject sparkles;
	
	public void Start() {
		sparkles = Instantiate(sparklesPrefab) as GameObject;
		FollowAndRotate fnr = sparkles.GetComponent<FollowAndRotate>();
		fnr.followTarget = transform;
		// The tutorial always uses the second entry of cratePowerupList so its steps stay
		// predictable.
		powerupInfo = TutorialControl.instance.IsInTutorial() ? GameControl.instance.cratePowerupList[1]: GameControl.instance.GetRandomCratePowerup();
	}
	
	public void Update() {
		// Fix in Tutorial: The crate falls too fast
		if (TutorialControl.instance.IsInTutorial() && rigidbody.useGravity) {
			// Below height 12 in the tutorial the crate stops falling and hovers, slowed only by
			// drag.
			if (transform.position.y < 12) {
				// Make sure rigidbody doesn't go too fast
				rigidbody.useGravity = false;
				rigidbody.drag = 0.5f;
				rigidbody.angularDrag = 0.8f;

				// Removing the Parachute component first stops it from applying its own forces
				// after gravity is turned off.
				Destroy(parachute.GetComponent<Parachute>()); // Removes the effects of the parachute
				parachute.rigidbody.useGravity = false;
				parachute.rigidbody.drag = 0.75f;
				parachute.rigidbody.angularDrag = 0.8f;

				// Fixes velocity
				rigidbody.velocity = Vector3.zero; // Make sure the crate does not go too fast
			}
		}
	}
	
	public void OnDestroy() {
		Destroy(sparkles);
	}
	
	IEnumerator disappear () {
		yield return StartCoroutine (Clk.WaitSeconds (disappearDelay));
		
		// Make smokepuff, destroy
		Instantiate (smokePrefab, transform.position, Quaternion.identity);
		Destroy (gameObject);
	}
	
	public void OnCollisionEnter (Collision col) {
		
		// Only the first cannonball counts; later collisions would grant the powerup twice.
		if (hit) {
			return;
		}
		
		if (!hit && col.gameObject.CompareTag ("cannonball")) {
			hit = true;
			
			// Do achievement tracker
			AchievementControl.instance.OnCrateHit();
			// Make a cool effect
			Instantiate (pickupEffect, transform.position, Quaternion.identity);
			// Collect the powerup
			
			if (GameControl.instance.PowerupCollected (powerupInfo, gameObject)) {
				// PowerupCollected returns false when no slot is free, which picks the sound; the
				// hit still scores.
				GetComponent<AudioSource>().PlayOneShot (pickupSound);
			}
			else {
				GetComponent<AudioSource>().PlayOneShot (slotsFullSound);
			}
			
			// Score this powerup
			ScoreControl.instance.PowerupCollected (transform.position);
			
			// Stop the sparkles, destroy the parachute, start the fadeout
			sparkles.particleEmitter.emit = false;
			Destroy (ropes);
			Destroy (GetComponent<FixedJoint>());
			// Reparenting the parachute keeps it in the scene when the crate is destroyed.
			parachute.parent = transform.parent;
			StartCoroutine (disappear ());
			
			// Tell the cannonball it connected with gold
			col.gameObject.SendMessage ("MsgHitPickup", null, SendMessageOptions.DontRequireReceiver);
			TutorialControl.instance.OnCratePicked();
            MissionsControl.Instance.OnCratePicked();

			// Parachute goes down with no effect
			if (TutorialControl.instance.IsInTutorial()) {
				DestroyAfterTimeout dat = parachute.gameObject.AddComponent<DestroyAfterTimeout>();
                dat.timeout = 1f;
                dat.smokeParticle = smokePrefab;
            }
		}
	}
}
