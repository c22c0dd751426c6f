using UnityEngine;

public class Balloons : MonoBehaviour {
	public void OnCollisionEnter (Collision collision) {
		// We don't know which level the cannonball's hit was detected on, so check each level
		Transform t = transform;
		BalloonsEnemy enemy = null;
		while (t != null) {
			enemy = t.gameObject.GetComponent<BalloonsEnemy>();
			if (enemy != null) { break; }
			else { t = t.parent; }
		}
		if (enemy != null) {
			enemy.OnBalloonsHit();
		}
	}
}
