/*
 * Drives a cannonball's legacy particle trail. On impact, emission stops and a coroutine
 * deactivates the object once every particle has died; ResetInstance clears the trail and restarts
 * it for reuse. The colour animation switches between two five-colour palettes according to the
 * ball's Upgraded flag.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleEmitter))]
[RequireComponent(typeof(CannonballScript))]
public class TeslaCannonballScript : MonoBehaviour {
	private ParticleEmitter emitter;

	/// <summary>
	/// Index 0 holds the normal palette and index 1 the upgraded one.
	/// </summary>
	private static readonly Color[][] Colors = new Color[2][];
	static TeslaCannonballScript() {
		Colors[0] = new Color[5];
		Colors[1] = new Color[5];

		Colors[0][0] = new Color32(11, 0, 255, 10);
		Colors[0][1] = new Color32(0, 193, 255, 180);
		Colors[0][2] = new Color32(255, 255, 255, 255);
		Colors[0][3] = new Color32(62, 176, 255, 180);
		Colors[0][4] = new Color32(102, 80, 255, 10);
		
		Colors[1][0] = new Color32(255, 0, 11, 10);
		Colors[1][1] = new Color32(255, 193, 0, 180);
		Colors[1][2] = new Color32(255, 255, 255, 255);
		Colors[1][3] = new Color32(255, 176, 62, 180);
		Colors[1][4] = new Color32(255, 80, 102, 10);
	}
	
	void Awake() {
		emitter = GetComponent<ParticleEmitter>();
	}

	public void ResetInstance() {
		emitter.ClearParticles();
		emitter.emit = true;
	}
	
	public void OnCollisionEnter(Collision col) {
		emitter.emit = false;
		
		StartCoroutine(checkParticleCount());
	}
	
	private IEnumerator checkParticleCount() {
		// Polls once per frame, so the ball stays active until its trail has faded.
		while(emitter.particleCount > 0) {
			yield return null;
		}
		
		// Deactivating instead of destroying lets ResetInstance reuse the object.
		gameObject.SetActive(false);		
	}
	
	/// <summary>
	/// Has to be called whenever Upgraded changes, because nothing here watches the flag.
	/// </summary>
	public void OnUpgradeStatusChanged() {
		// change particle color array
		GetComponent<ParticleAnimator>().colorAnimation = Colors[GetComponent<CannonballScript>().Upgraded ? 1 : 0];
	}
}
