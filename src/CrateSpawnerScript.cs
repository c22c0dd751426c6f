/*
 * Spawns crates at a random x within spawnAreaWidth on either side of this object, every
 * spawnInterval seconds, except during the tutorial. It draws that span as a red gizmo. SpawnCrate
 * can be called directly and spawns 24 units lower during the tutorial.
 */
using UnityEngine;
using System.Collections;

public class CrateSpawnerScript : MonoBehaviour {
	
	public float spawnAreaWidth;
	public GameObject crateObject = null;
	public float spawnInterval;
	
	public void Start () {
		StartCoroutine (spawnPowerupLoop ());
	}
	
	public void OnDrawGizmos () {
		
		Vector3 left = transform.position;
		Vector3 right = transform.position;
		
		left.x -= spawnAreaWidth;
		right.x += spawnAreaWidth;
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine (left, right);
	}
	
	private IEnumerator spawnPowerupLoop () {
		while (true) {
			yield return StartCoroutine (Clk.WaitSeconds (spawnInterval));
			// In the tutorial the interval still passes, so spawning resumes on the first tick
			// after the tutorial ends.
			if (TutorialControl.instance.IsInTutorial()) {
				continue;
			}
			SpawnCrate ();
		}
	}
	
	public GameObject SpawnCrate () {
		Vector3 position = transform.position;
		position.x += Random.Range (-spawnAreaWidth, spawnAreaWidth);
		if (TutorialControl.instance.IsInTutorial()) {
			position.y -= 24;
		}
		return (GameObject) Instantiate (crateObject, position, transform.rotation);
	}
}
