/*
 * Moves a cloud along a sky arc at a random radius and height, facing the main camera.
 */
using UnityEngine;

public class Cloud : MonoBehaviour {
	float start_height;
	float distance;
	float speed;

	float startTime;
	float startingAngle;

	void Start () {
		startingAngle = UnityEngine.Random.Range (0, Mathf.PI);
		start_height = UnityEngine.Random.Range (0.1f, 1.5f);
		distance = UnityEngine.Random.Range (220, 280);
		// Farther clouds drift slower, so at distance 250 the speed is 1000/62500, or 0.016
		// radians per second.
		speed = 1000 / (distance * distance);

		startTime = Time.time;
		
		float s = UnityEngine.Random.Range (0.8f, 2.0f);
		transform.localScale *= s;
	}
	
	void Update () {
		float curAngle = startingAngle + (Time.time - startTime) * speed;
		// Wrapping into 0 to π keeps z non-negative, so a cloud that reaches one end reappears at
		// the other.
		curAngle %= Mathf.PI;

		float x = -Mathf.Cos (curAngle);
		float y = start_height;
		float z = Mathf.Sin (curAngle);
		
		Vector3 dir = new Vector3(x, y, z).normalized * distance;
		
		transform.position = dir;
		
		if (Camera.main != null) {
			transform.LookAt (Camera.main.transform.position);
		}
	}
}
