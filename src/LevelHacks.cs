/*
 * Exposes the last awakened instance statically, giving other code its anvil object.
 */
using UnityEngine;

public class LevelHacks : MonoBehaviour {
	public static LevelHacks instance;

	public GameObject anvilObject;

	void Awake () {
		instance = this; 	
	}
}
