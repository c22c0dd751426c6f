/*
 * Singleton spawner. Once any tutorial has ended, it waits one interval, then keeps instantiating
 * powerupObject at a random X within ±spawnAreaWidth of itself. At Start the configured interval
 * is split into CoinsBetweenPowerups + 1 parts.
 */
using UnityEngine;
using System.Collections;

public class PowerupSpawnerScript : MonoBehaviour {
	public const int CoinsBetweenPowerups = 5;
	public float spawnAreaWidth;

	public GameObject powerupObject;
	public float spawnInterval;
	
	public GameObject anvilObject;

	public static PowerupSpawnerScript instance = null;

	/// <summary>
	/// instance refers to this spawner only while it is enabled and is null otherwise.
	/// </summary>
	void OnEnable() {
		instance = this;
	}

	void OnDisable() {
		instance = null;
	}

	public void Start() {
		// With spawnInterval 30 and 5 coins between powerups, the loop waits 30 / 6 = 5 seconds
		// between spawns.
		spawnInterval /= CoinsBetweenPowerups + 1f;
		StartCoroutine(spawnPowerupLoop());
	}

	public void OnDrawGizmosSelected() {
		var p = transform.position;
		var q = p;
		p.x -= spawnAreaWidth;
		q.x += spawnAreaWidth;
		
		Gizmos.color = Color.green;
		Gizmos.DrawLine(p, q);
	}
	
	IEnumerator spawnPowerupLoop() {
		// Skip spawning powerups while in tutorial mode:
		while(TutorialControl.instance.IsInTutorial()) {
			yield return new WaitForSeconds(1f);
		}

		yield return StartCoroutine(Clk.WaitSeconds(spawnInterval));
		while(true) {
			var pos = transform.position;
			pos.x += Random.Range(-spawnAreaWidth, spawnAreaWidth);
			Instantiate(powerupObject, pos, transform.rotation);

			yield return StartCoroutine(Clk.WaitSeconds(spawnInterval));
		}
	}
	
	/// <summary>
	/// Tutorial spawns happen at the exact centre, with no wait.
	/// </summary>
	public GameObject spawnTutorialPowerup() {
		var pos = transform.position;
		return (GameObject)Instantiate(powerupObject, pos, transform.rotation);
	}
}
