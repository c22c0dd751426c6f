/*
 * A floating pickup crate that spins and hovers toward target_y, measured from the bridge height.
 * After duration seconds it drops, unless a tutorial is running. On the first cannonball hit it
 * hands powerupInfo to GameControl, plays a pickup or slots-full sound and adds score. It then
 * stops the sparkles and notifies the ball, the tutorial and the missions, and after
 * disappearDelay it is replaced by smoke.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class PowerupScript: MonoBehaviour {
	public float target_y;
	public GameObject pickup_effect;
	
	public float duration;
	
	public GameObject powerupInfo;
	
	public float spinSpeed;
	public float disappearDelay;
	
	public AudioClip pickupSound;
	public AudioClip slotsFullSound;
	
	public GameObject smokePrefab;
	
	public Mesh DefaultMesh;
	
	private bool hit = false;
	
	private bool alive = true;

	public void Start() {
		rigidbody.AddTorque( Vector3.up * spinSpeed, ForceMode.VelocityChange);
		
		// target_y is set relative to the bridge, so it is converted to world height once, here.
		target_y += BridgeCreator.bridgeHeight;
		
		Clk.Invoke(this, dropDown, duration);
	}
	
	public void FixedUpdate() {
		if (!alive) return;
	
		var diff = target_y - transform.position.y;
		
		// Within 1 unit the lift is proportional to the gap: 0.5 below the target gives
		// 0.5·2000·deltaTime upward. Farther away, the force drives vertical speed toward +10 or
		// -10.
		if (Mathf.Abs(diff) <= 1f) {
			var dy = diff * 2000f;
			rigidbody.AddForce(Vector3.up * Time.deltaTime * dy, ForceMode.Acceleration);
		} else {
			var dv = 10f - rigidbody.velocity.y;
			if (diff < 0f) dv = -10f - rigidbody.velocity.y;
			
			rigidbody.AddForce(Vector3.up * Time.deltaTime * dv * 300f, ForceMode.Acceleration);
		}
	}
	
	private void dropDown() {
		// In a tutorial the crate never drops and keeps hovering.
		if(TutorialControl.instance.IsInTutorial()) {return;}
		alive = false;
		rigidbody.constraints = RigidbodyConstraints.None;
	}
	
	private IEnumerator disappear() {
		yield return StartCoroutine(Clk.WaitSeconds(disappearDelay));
		Instantiate(smokePrefab, transform.position, Quaternion.identity);
		Destroy(gameObject);
	}

	public void OnCollisionEnter(Collision col) {
		// hit makes only the first cannonball contact count as a pickup.
		if (!hit && col.gameObject.CompareTag("cannonball")) {
			alive = false;
			hit = true;
			
			Instantiate(pickup_effect, transform.position, Quaternion.identity);
			
			if (GameControl.instance.PowerupCollected(powerupInfo, gameObject)) {
				GetComponent<AudioSource>().PlayOneShot(pickupSound);
			}
			else {
				GetComponent<AudioSource>().PlayOneShot(slotsFullSound);
			}
			
			ScoreControl.instance.PowerupCollected(transform.position);

			rigidbody.constraints = RigidbodyConstraints.None;
			var sparkles = GetComponent<PowerupSparkleHelper>();
			if (sparkles != null) {
				sparkles.StopEmitting();
			}
			StartCoroutine(disappear());
			
			col.gameObject.SendMessage("MsgHitPickup", null, SendMessageOptions.DontRequireReceiver);
			
			TutorialControl.instance.OnPowerUpPicked();


			
			// Money pickups are left out of the mission event.
			if(powerupInfo.GetComponent<PowerupBase>().id != "money")
			{
				MissionsControl.Instance.OnPowerupPicked(powerupInfo.GetComponent<PowerupBase>().id);
			}
		}
	}
}
