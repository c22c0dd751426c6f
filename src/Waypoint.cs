using UnityEngine;

[ExecuteInEditMode]
public class Waypoint : MonoBehaviour {
	
	// send message to parent
	void OnDrawGizmosSelected() {
		// Lets selecting a child waypoint draw its parent's gizmos; needs a parent, or this
		// throws.
		transform.parent.SendMessage("OnDrawGizmosSelected");
	}
}
