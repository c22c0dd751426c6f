/*
 * Ties two lifetimes: when this object is destroyed, the assigned other object is destroyed as
 * well.
 */
using UnityEngine;

public class DestroyTogether : MonoBehaviour {
	
	public GameObject other;
	
	public void OnDestroy() {
		if (other != null) {
			Destroy(other);
		}
	}
}
