/*
 * Hides its game object once a trigger collider tagged water enters it.
 */
using UnityEngine;

[System.Serializable]
public class DeactivateWhenCollided : MonoBehaviour {
	public virtual void OnTriggerEnter(Collider col) {
        if (col.CompareTag("water")) this.gameObject.SetActive(false);
    }
}
