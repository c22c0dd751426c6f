/*
 * Each use lowers usesLeft and tells GameControl when it reaches zero, then instantiates
 * spawnerPrefab rather than returning a projectile.
 */
using UnityEngine;

public class PowerupAnvilShower : PowerupBase {
	public GameObject spawnerPrefab;

	public PowerupAnvilShower() {
	}

	public override GameObject doShoot(Vector3 pos, Quaternion dir) {
		--usesLeft;
		if(usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		Instantiate(spawnerPrefab);

		// no bullet is spawned
		return null;
	}
}
