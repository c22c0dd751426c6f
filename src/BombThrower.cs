/*
 * Spawns a bomb at an attach point and later throws it at the cannon or drops it.
 * ManuallyCreateBomb parents a new bomb to attachPoint and records it as the enemy's held object.
 * ManuallyReleaseBomb then enables physics, spins the bomb and pushes it toward the cannon with
 * extra lift. ManuallyFall instead lets it drop and destroys it after 3 seconds. Release and fall
 * do nothing when no bomb is held.
 */
using UnityEngine;
using System.Collections;

public class BombThrower : MonoBehaviour {

	public GameObject bombPrefab = null;
	public Transform attachPoint = null;
	public float launchForce = 30;
	public AudioSource SoundEmitter = null;
	public AudioClip ThrowSound;
	
	private EnemyBase enemy;
	private GameObject instancedBomb = null;

	private void Awake () {
		enemy = GetComponent <EnemyBase>();
	}

	private void actionCreateBomb () {
		instancedBomb = (GameObject) Instantiate (bombPrefab);
		Transform xf = instancedBomb.transform;
		xf.parent = attachPoint;
		xf.localPosition = Vector3.zero;
		xf.localScale = Vector3.one;
		xf.localRotation = Quaternion.identity;

		if (enemy != null) {
			enemy.heldObject = instancedBomb;
		}
		SoundEmitter.PlayOneShot(ThrowSound);
	}

	private void actionReleaseBomb () {

		if (instancedBomb == null) { return; }
		// The bomb is reparented to the thrower's parent, not to null, so it stays in the same
		// part of the hierarchy.
		instancedBomb.transform.parent = transform.parent;
		instancedBomb.rigidbody.isKinematic = false;
		instancedBomb.rigidbody.AddTorque (Random.insideUnitSphere * 200);

		if (enemy != null) {
			enemy.heldObject = null;
		}

		GameObject cannon = GameControl.instance.cannon.gameObject;
		Vector3 delta = cannon.transform.position - transform.position;
		// The push grows with distance. For a cannon 10 units left at equal height, delta is (-10,
		// 8, 0), and with launchForce 30 the force is (-300, 240, 0).
		delta.y += 8;
		instancedBomb.rigidbody.AddForce (delta * launchForce);
	}

	public void ManuallyCreateBomb () {
		actionCreateBomb ();
	}

	public void ManuallyReleaseBomb () {
		actionReleaseBomb ();
	}
	
	public void ManuallyFall () {
		
		if (instancedBomb == null) { return; }
		instancedBomb.rigidbody.isKinematic = false;
		StartCoroutine (DestroyCrt ());
	}
	
	private IEnumerator DestroyCrt () {
		// The dropped bomb is destroyed after 3 s, not a newer one created meanwhile.
		GameObject bomb = instancedBomb;
		yield return StartCoroutine (Clk.WaitSeconds (3));
		Destroy (bomb);
		if (instancedBomb == bomb)
			instancedBomb = null;
	}
}
