/*
 * Each frame, destroys this object once its world Y position falls below height.
 */
using UnityEngine;

[System.Serializable]
public partial class DestroyWhenOffscreen : MonoBehaviour {
	public float height;

	public void Update () {
		if(this.transform.position.y < height)
			Destroy(this.gameObject);
	}
}
