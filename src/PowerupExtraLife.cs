/*
 * Gives an extra life and records the crate-life mission event both on acquire, where it also
 * plays the pickup sound, and on shoot. A shoot also reports the powerup as ran out and returns no
 * projectile.
 */
using UnityEngine;

public class PowerupExtraLife : PowerupBase {
	public AudioClip pickupSound;
	
	public PowerupExtraLife() {
	}
	
	public override void onAcquire() {
		AudioSource.PlayClipAtPoint(pickupSound, Vector3.zero);
		GameControl.instance.ExtraLife();
		MissionsControl.Instance.OnPickedLifeFromCrate();
	}
	
	public override GameObject doShoot(Vector3 pos, Quaternion dir) {
		GameControl.instance.ExtraLife();
		GameControl.instance.PowerupRanOut();
		// no bullet is spawned
		MissionsControl.Instance.OnPickedLifeFromCrate();
		return null;
	}
}
