using UnityEngine;
using System.Collections;

public class BulletTimeControl : MonoBehaviour {
	/// <summary>
	/// Vector3 object that will serve as the offset to the camera.
	/// </summary>
	private Vector3 _additionalcameraOffset = Vector3.zero;

	// Variables
	/// <summary>
	/// Wether the class is currently in the DoBulletTime coroutine.
	/// </summary>
	[System.NonSerialized]
	public bool DoingBulletTime;
	
	/// <summary>
	/// Enemy game object to perform Bullet Time on.
	/// </summary>
	private GameObject _enemy;
	
	/// <summary>
	/// Original position of the enemy (used in case enemy is gone)
	/// </summary>
	private Vector3 _originalPosition;
	
	/// <summary>
	/// How many seconds to wait before starting the Bullet Time effect.
	/// </summary>
	private float _initialDelay;
	
	/// <summary>
	/// If true, game will be paused while the text is being shown, instead of being in slow motion.
	/// </summary>
	private bool _pauseInsteadOfSlow;
	
	/// <summary>
	/// Localization key for this enemy
	/// </summary>
	private string _enemyKey;
	
	/// <summary>
	/// UIText objects containing the enemy name and description
	/// </summary>
	private UIText _enemyName;
	private UIText _enemyLatinName;
	private UIText _enemyDescription;
	
	private UIButton _cameraButton;
	
	public AudioClip dingSound;
	
	private GameOptions options = GameOptions.Get();

	/// <summary>
	/// Do the actual bullet time effect
	/// </summary>
	public void DoBulletTime (GameObject enemy, float initialDelay = 0, bool pauseInsteadOfSlow = false, string enemyKey = null, Vector3 additionalCameraOffset = new Vector3()) {
		// A second call while one is running is dropped before it overwrites the fields the running
		// one reads.
		if (DoingBulletTime)
			return;
		_enemy = enemy;
		_originalPosition = enemy.transform.position + Vector3.up;
		_initialDelay = initialDelay;
		_pauseInsteadOfSlow = pauseInsteadOfSlow;
		_enemyKey = enemyKey;
        _additionalcameraOffset= additionalCameraOffset;
		StartCoroutine (BulletTime ());
	}
	
	/// <summary>
	/// Do the actual bullet time effect
	/// </summary>
    public IEnumerator BulletTime () {
        if (DoingBulletTime) {
            yield break;
        }
        DoingBulletTime = true;
		
		// Clk.WaitSeconds stops counting while the game is paused, so the delay only elapses in
		// unpaused game time.
		yield return StartCoroutine (Clk.WaitSeconds(_initialDelay));

		// Saved before slowing so the physics step can be restored afterwards; restored only on
		// the slow-motion path.
		float previousFixedDeltaTime = Time.fixedDeltaTime;

		GameControl.instance.HideHud();

		if (_pauseInsteadOfSlow) {
			PauseControl.instance.PauseGame();
		} else {
			// Set bullet time
			Time.timeScale = 0.2f;
			// Scaling the physics step with the time scale keeps physics smooth in slow motion: at
			// 0.2 a 0.02 step becomes 0.004.
			Time.fixedDeltaTime = previousFixedDeltaTime * Time.timeScale;
		}
		
		Camera previousCamera = Camera.main;
		// Create a separate camera for the animation
		GameObject bulletTimeCameraObject = new GameObject ("BulletTimeCamera");
		// Tagging it MainCamera makes Camera.main resolve to this camera while the close-up runs,
		// so code looking up the main camera follows it.
		bulletTimeCameraObject.tag = "MainCamera";
		Camera bulletTimeCamera = bulletTimeCameraObject.AddComponent <Camera> ();
		bulletTimeCameraObject.AddComponent ("FlareLayer");
		Camera.SetupCurrent (bulletTimeCamera);
		previousCamera.enabled = false;
		// Reset the camera position to the actual one
		bulletTimeCamera.transform.position = previousCamera.transform.position;
		bulletTimeCamera.transform.rotation = previousCamera.transform.rotation;
		bulletTimeCamera.fieldOfView = previousCamera.fieldOfView;

		// Setup camera animation values
		float distanceX = Random.Range (-1.0f, 1.0f);
		float distanceY = Random.Range (0.8f, 1.8f);
		// Random.Range returns a value between the two bounds whichever is larger, so the camera
		// ends 3 to 4 units in front of the enemy on the negative Z side.
		float distanceZ = Random.Range (-3.0f, -4.0f);
		if (_pauseInsteadOfSlow) {
			distanceX = -1;
			distanceY = 0;
			distanceZ = -4;
		}
		// Widening by 1.75 turns a 60 degree view into 105 degrees.
		float targetFov = previousCamera.fieldOfView * 1.75f;
		
		// Do initial part of the animation
		float startingTime = Time.time;
		// Time.time advances with the time scale, so at 0.2 this phase takes about 3 real seconds;
		// when paused it may not advance at all, so the loop would run until time moves.
		while (Time.time < startingTime + 0.6f)
		{
            // Falls back to the position stored at the start if the enemy is destroyed
            // mid-animation.
            Vector3 enemyPosition = _enemy != null ? _enemy.transform.position + Vector3.up : _originalPosition;
            Vector3 targetPosition = enemyPosition + new Vector3 (distanceX, distanceY, distanceZ) + _additionalcameraOffset;
			Quaternion targetRotation = Quaternion.LookRotation (enemyPosition + (new Vector3(0,1,0)) - targetPosition);
			// The height is clamped after the look rotation is computed, so the camera may aim
			// from a lower point than it ends up at.
			if(targetPosition.y < 1f)
				targetPosition.y = 1f;

			// Lerping by deltaTime times 5 eases toward the target each frame rather than reaching
			// it at a fixed time.
			bulletTimeCamera.transform.position = Vector3.Lerp (bulletTimeCamera.transform.position, targetPosition, Time.deltaTime * 5.0f);
			bulletTimeCamera.transform.rotation = Quaternion.Lerp (bulletTimeCamera.transform.rotation, targetRotation, Time.deltaTime * 5.0f);
			bulletTimeCamera.fieldOfView = Mathf.Lerp (bulletTimeCamera.fieldOfView, targetFov, Time.deltaTime * 5.0f);
			yield return new WaitForEndOfFrame ();
		}
		
		// Set values to the game's previous camera values
		Vector3 returnPosition = previousCamera.transform.position;
		Quaternion returnRotation = previousCamera.transform.rotation;
		targetFov = previousCamera.fieldOfView;
		
		if (_pauseInsteadOfSlow) {
			// The text objects are built once, on the first paused close-up, and reused
			// afterwards.
			if (_enemyName == null) {
				UIToolkit toolkit = GameControl.instance.hud.DimboToolkit;
				UIFont orangeFont = new UIFont(toolkit, "dimbo_orange", "dimbo_orange.png");
				UIFont redFont = new UIFont(toolkit, "dimbo_red", "dimbo_red.png");

				_enemyName = orangeFont.addTextInstance(string.Empty, 0, 0);
				_enemyName.textScale = 0.7f;
				_enemyName.kerningScale = 0.9f;
				_enemyName.pixelsFromCenter(-14, 40, UIyAnchor.Top, UIxAnchor.Left);
				
				_enemyLatinName = orangeFont.addTextInstance(string.Empty, 0, 0);
				_enemyLatinName.textScale = 0.5f;
				_enemyLatinName.kerningScale = 0.8f;
				_enemyLatinName.parent = _enemyName;
				_enemyLatinName.pixelsFromBottomLeft(-14, 0);
				_enemyLatinName.color = Color.green;

				_enemyDescription = redFont.addTextInstance(string.Empty, 0, 0);
				_enemyDescription.wrapMode = UIText.LineWrapMode.Word;
				_enemyDescription.lineWrapWidth = 260;
				_enemyDescription.textScale = 0.5f;
				_enemyDescription.kerningScale = 0.75f;
				_enemyDescription.parent = _enemyName;
				_enemyDescription.pixelsFromBottomLeft (-26, 0);
			}
			// With no key the lookups become "_NAME" and so on, and the fallback texts are shown.
			_enemyName.text = Localization.Get (_enemyKey + "_NAME", "Missing Name");
			_enemyName.updateText();
			_enemyLatinName.text = "(" +Localization.Get (_enemyKey + "_LATINNAME", "Nominus Faltandus") + ")";
			_enemyLatinName.updateText();
			_enemyDescription.text = Localization.Get (_enemyKey + "_DESCRIPTION", "This enemy still has a missing description. This enemy still has a missing description.");
			_enemyDescription.updateText();
			
			_enemyName.visible = true;
			_enemyLatinName.visible = false;
			_enemyDescription.visible = false;

			AudioSource.PlayClipAtPoint(dingSound, bulletTimeCamera.transform.position);
			
			// WaitForSeconds uses scaled time, so these reveals depend on the paused state letting
			// time run.
			yield return new WaitForSeconds(1.0f);
			_enemyLatinName.visible  = true;
			AudioSource.PlayClipAtPoint(dingSound, bulletTimeCamera.transform.position);
			
			yield return new WaitForSeconds(1.0f);
			_enemyDescription.visible  = true;
			AudioSource.PlayClipAtPoint(dingSound, bulletTimeCamera.transform.position);
			
			// Waits until any key is pressed before hiding the texts and returning.
			while(!Input.anyKeyDown) {
				yield return null;
			}
			
			_enemyName.visible = _enemyLatinName.visible = _enemyDescription.visible = false;
		}

		// Smooth back to the original camera
		startingTime = Time.time;
		while (Time.time < startingTime + 0.4f)
		{
			// Returning uses a faster factor of 16 so the camera snaps back within the 0.4 second
			// window.
			bulletTimeCamera.transform.position = Vector3.Lerp (bulletTimeCamera.transform.position, returnPosition, Time.deltaTime * 16.0f);
			bulletTimeCamera.transform.rotation = Quaternion.Lerp (bulletTimeCamera.transform.rotation, returnRotation, Time.deltaTime * 16.0f);
			bulletTimeCamera.fieldOfView = Mathf.Lerp (bulletTimeCamera.fieldOfView, targetFov, Time.deltaTime * 16.0f);
			yield return new WaitForEndOfFrame ();
		}
		
		// Get rid of the extra camera
		Time.timeScale = 1.0f;
		previousCamera.enabled = true;
		Camera.SetupCurrent (previousCamera);
		Object.Destroy (bulletTimeCameraObject);

		if (!_pauseInsteadOfSlow) {
			Time.fixedDeltaTime = previousFixedDeltaTime;
		}
		GameControl.instance.ShowHud();
		// Called even on the slow-motion path, where the game was never paused here.
		PauseControl.instance.UnpauseGame();
		DoingBulletTime = false;
		// Every close-up, paused or slowed, ends by setting StartGame.
		options.StartGame=true;
	}
}
