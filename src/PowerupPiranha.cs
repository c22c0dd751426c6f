/*
 * Each shot spends a use and launches a bomb from a random x offset around the PowerupSpawner
 * object, with an upward impulse sized to reach targetHeight above the bridge.
 */
using UnityEngine;

public class PowerupPiranha : PowerupBase {

	public GameObject bombPrefab;
	public float targetHeight;
	public float spawnRadius;
	
	Transform spawnCenter;
	
	public void Start () {
		spawnCenter = GameObject.Find("PowerupSpawner").transform;
	}

	public override GameObject doShoot (Vector3 pos, Quaternion dir) {
		usesLeft--;
		if (usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		
		// Calculate initial velocity to hit target height.
		// Modified to only take into account total height difference.
		float dy = (BridgeCreator.bridgeHeight + targetHeight) - spawnCenter.transform.position.y;
		
		float randomX = Random.Range(-spawnRadius, spawnRadius); 
		Vector3 p = spawnCenter.transform.position;
		p.x += randomX;
		
		// Faces the bomb back along x toward the spawner's center.
		Quaternion initialRotation = Quaternion.LookRotation(new Vector3(-randomX, 0, 0));
		GameObject bomb = Instantiate(bombPrefab, p, initialRotation) as GameObject;
		
		// From v² = 2·g·h: with gravity -9.81 and dy = 5, vy ≈ 9.9; multiplying by mass makes an
		// impulse that gives exactly that speed.
		float vy = Mathf.Sqrt(2*-Physics.gravity.y*dy);
		float forceMagnitude = bomb.rigidbody.mass * vy;
		// The sideways impulse, five times the offset, pulls the bomb back toward the spawner's x.
		bomb.rigidbody.AddForce(new Vector3(-randomX*5, forceMagnitude, 0), ForceMode.Impulse);
		return null;
	}
	
}
