using UnityEngine;

public class PowerupPorcupine : PowerupBase {

	public GameObject bullet;
	
	public override GameObject doShoot (Vector3 pos, Quaternion dir) {
		usesLeft--;
		if (usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		// Spends one use per shot, tells GameControl once the uses reach zero, and returns the
		// bullet object.
		return bullet;
	}
	
}
