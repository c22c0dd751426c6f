/*
 * Runs a group of pop-up targets that trigger a tank. Each trigger sinks 5 units below its placed
 * height at start, and only one that finds no other trigger started rises, once the tutorial is
 * over. When an armed trigger is hit, it plays a sound, fires its Tank, adds 10 points, reports to
 * missions and sinks, then raises a random trigger from OtherTankTriggers, so the target moves
 * around the group.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;

public class TankTrigger : MonoBehaviour {

	public Tank Tank;
	public TankTrigger [] OtherTankTriggers;
	public AudioClip HitSound;
	public bool Started
	{
		get { return _started; }
	}
	private bool _started;

	private float _originalY;
	private float _hiddenY;
	private bool _readyToFire;
	// Use this for initialization
	void Start () {
		_started = true;
		_originalY = transform.position.y;
		_hiddenY = _originalY - 5; 
		transform.position = new Vector3 (transform.position.x, _hiddenY, transform.position.z);
		_readyToFire = false;
		// Each trigger marks itself started before checking, so only a trigger that runs Start
		// before the others in its list rises.
		bool othersStarted = OtherTankTriggers.Any (otherTankTrigger => otherTankTrigger.Started);
		if (!othersStarted) {
			ShowUp();
		}
	}

	private void OnCollisionEnter (Collision col)
	{
		if (!_readyToFire) {
			return;
		}

		if (Camera.main != null) 
		{
			AudioSource.PlayClipAtPoint( HitSound, Camera.main.transform.position);
		}
		Tank.Fire();
		ScoreControl.instance.AddScore (10, transform.position + new Vector3 (0, 4, 0));
		MissionsControl.Instance.OnTankTriggerHit ();
		HideDown ();
	}

	private void ShowUp()
	{
		StartCoroutine (ShowUpCoroutine ());
	}

	private void HideDown()
	{
		StartCoroutine (HideDownCoroutine ());
	}
	
	private IEnumerator ShowUpCoroutine()
	{
		while (TutorialControl.instance.IsInTutorial ()) {
			yield return new WaitForEndOfFrame();
		}
		while (true) {
			// Rises at 5 units per second, clamped so it stops exactly at the original height.
			float curY = transform.position.y + Time.deltaTime * 5;

			if (curY > _originalY) {
				curY = _originalY;
			}

			transform.position = new Vector3 (transform.position.x, curY, transform.position.z);
			if (curY >= _originalY) {
				break;
			}
			yield return StartCoroutine(Clk.WaitFrame());
		}
		// Arming only after it is fully raised keeps hits during the rise from firing.
		_readyToFire = true;
	}

	private IEnumerator HideDownCoroutine()
	{
		// Disarmed first, so hits during the descent are ignored.
		_readyToFire = false;
		while (true) {
			float curY = transform.position.y - Time.deltaTime * 5;
			
			if (curY < _hiddenY) {
				curY = _hiddenY;
			}
			
			transform.position = new Vector3 (transform.position.x, curY, transform.position.z);
			if (curY <= _hiddenY) {
				break;
			}
			yield return StartCoroutine(Clk.WaitFrame());
		}
		// The integer Range excludes the upper bound, so any index from 0 to Length-1 can be
		// picked.
		OtherTankTriggers [UnityEngine.Random.Range(0,OtherTankTriggers.Length)].ShowUp ();
	}
}
