/*
 * Plays an intro camera move once loading ends, using the camera's scene-set position, rotation
 * and field of view as the end state and easing toward them from this object's transform and
 * initialFov. The game stays paused meanwhile, and after the post delay it unpauses and destroys
 * this object.
 */
using UnityEngine;

public class CameraCutscene : MonoBehaviour {
	public Camera animCamera;
	public float animationDuration;
	public float preAnimDelay;
	public float postAnimDelay;
	
	public float initialFov;
	public Transform initialPoint;

	float startTime;

	float finalFov;
	
	public HudScript hud;

	Vector3 finalPosition;
	Quaternion finalRotation;
	bool _needsInit = true;

	void Start () {
		finalFov = animCamera.fieldOfView;
		finalPosition = animCamera.transform.position;
		finalRotation = animCamera.transform.rotation;

		animCamera.fieldOfView = initialFov;

		PauseControl.instance.PauseGame ();

		hud.DisablePausing ();
	}

	void Update () {
		if (GameLoader.IsLoading) {
			return;
		}
		
		if (_needsInit) {
			startTime = Time.time;
			hud.Enable ();
			_needsInit = false;
			MusicControl.instance.StartGameMusic ();
		}

		// While the tutorial holds the cutscene back, the start time keeps moving forward, so the
		// move waits without advancing.
		if (!TutorialControl.instance.CanRunCutsceneCamera ()) {
			startTime = Time.time;
		}

		// With preAnimDelay 1 and duration 2, the fraction is 0 until second 1, 0.5 at second 2
		// and 1 from second 3.
		float elapsed = Time.time - startTime - preAnimDelay;
		float fraction = Mathf.Clamp01 (elapsed / animationDuration);

		if (fraction < 1) {
			fraction = Mathf.Clamp01 (fraction);
			float smoothFraction = Mathf.SmoothStep(0, 1, fraction);
			animCamera.fieldOfView = Mathf.SmoothStep(initialFov, finalFov, fraction);
			animCamera.transform.position = Vector3.Lerp (transform.position, finalPosition, smoothFraction);
			animCamera.transform.rotation = Quaternion.Slerp (transform.rotation, finalRotation, smoothFraction);
		}
		else {
			animCamera.transform.position = finalPosition;
			animCamera.transform.rotation = finalRotation;
			animCamera.fieldOfView = finalFov;

			if (elapsed > animationDuration + postAnimDelay) {
				PauseControl.instance.UnpauseGame();
				Destroy (this.gameObject);
			}
		}
	}
}
