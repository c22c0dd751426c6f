using UnityEngine;

/// <summary>
/// Shared data and hooks for powerups; subclasses override only the hooks they need.
/// </summary>
public class PowerupBase : MonoBehaviour {
	public string id;
	
	public float duration;
	
	[System.NonSerialized]
	public float timeLeft; // used if the object wants to employ a "count-down" on its own	
	public int usesLeft;
	
	public Texture coinTexture;
	public Mesh customMesh;
	public Texture[] DailyTokenTextures;
	
	public virtual void onAcquire() {
		// override this to run some code when the powerup is acquired often to show some graphical representation or similar
	}
	
	public virtual void onTimeout() {
		// override this to run some code when the powerup times out
	}
	
	// NOTE: returns null when object is not spawned, e.g. powerup upgrades etc
	public virtual GameObject doShoot(Vector3 pos, Quaternion dir) {
		return null;
	}
}
