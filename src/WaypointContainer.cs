using UnityEngine;

[ExecuteInEditMode]
public class WaypointContainer : MonoBehaviour {
	
	// send message to parent
	void OnDrawGizmosSelected() {
		// Forwards the gizmo draw one level up, so a selection bubbles from waypoint to the root
		// of the path.
		transform.parent.SendMessage("OnDrawGizmosSelected");
	}
}
