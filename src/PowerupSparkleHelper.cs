/*
 * Creates a sparkle effect for a powerup and keeps it at the powerup. If the prefab has
 * FollowAndRotate, it follows this transform; otherwise it is parented to this object's parent and
 * moved each frame to one unit beyond the object, away from the main camera. The effect is
 * destroyed along with this object.
 */
using UnityEngine;

public class PowerupSparkleHelper : MonoBehaviour {

	public GameObject sparklesPrefab;
	public GameObject alternativeSparklesPrefab;
	private GameObject sparkles;
	
	/// <summary>
	/// Must run before Update, which reads sparkles.
	/// </summary>
	public void InitiateParticles(bool alternativeParticles=false) {
		sparkles = (GameObject)Instantiate(alternativeParticles ? alternativeSparklesPrefab : sparklesPrefab);
		
		var sparkleFollow = sparkles.GetComponent<FollowAndRotate>();
		if (sparkleFollow == null) {
			sparkles.transform.parent = transform.parent;
			// Offset is the unit vector from the camera to the object, so the sparkles sit just
			// behind it as seen from the camera.
			sparkles.transform.position = transform.position + (transform.position - Camera.main.transform.position).normalized;
		} else {
			sparkleFollow.followTarget = transform;
		}
	}
	
	public void Update() {
		// no followAndRotate script on prefab for some reason...
		if (sparkles.GetComponent<FollowAndRotate>() == null) {
			sparkles.transform.position = transform.position + (transform.position - Camera.main.transform.position).normalized;
		}
	}
	
	public void OnDestroy() {
		Destroy(sparkles);
	}
	
	public void StopEmitting() {
		// Only turns off a legacy particle emitter; the particles already emitted live on until
		// they expire.
		if (sparkles.particleEmitter != null) {
			sparkles.particleEmitter.emit = false;
		}
	}
}
