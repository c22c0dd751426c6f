using UnityEngine;

//This script controls the camera (a unity scene element called 'Main Camera') when its followEnabled flag is set to true.  

[System.Serializable]
public partial class CameraFollower : MonoBehaviour {
    public Transform target;
    public bool followEnabled;
    public Transform homePoint;

    // Update is called once per frame
    public virtual void Update () {
        //check to see our target still exists
        if (this.target == null) {
            target = null;
            followEnabled = false;
        }

        if (followEnabled) {
            // Time runs at half speed only while following; the else branch restores it to 1.
            Time.timeScale = 0.5f;
			// The velocity is normalized, so the camera sits 5 units behind the target's direction
			// of travel, whatever its speed.
			Vector3 targetRigidbodyVelocity_normalized = target.rigidbody.velocity.normalized;
			Vector3 target_position = targetRigidbodyVelocity_normalized * -5 + target.rigidbody.position;
			this.transform.parent = null;
		    // Lerp and Slerp by deltaTime * 4 ease the camera toward the goal each frame instead
		    // of snapping.
		    this.transform.position = Vector3.Lerp(this.transform.position, target_position, Time.deltaTime * 4);
		    this.transform.rotation = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation(targetRigidbodyVelocity_normalized), Time.deltaTime * 4);
		    } else {
			Time.timeScale = 1;
			// Reparenting to homePoint and zeroing local position and rotation snaps the camera
			// back to the home point.
			this.transform.parent = homePoint;
			this.transform.localPosition = Vector3.zero;
			this.transform.localRotation = Quaternion.identity;
		}
	}
}
