/*
 * Each shot spends one use, tells GameControl once the uses reach zero, and returns the bullet
 * object.
 */
using UnityEngine;

public class PowerupKomodo : PowerupBase {
	
	public GameObject bullet;
	
	public override GameObject doShoot (Vector3 pos, Quaternion dir) {
		usesLeft--;
		if (usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		
		return bullet;
	}
	
}
