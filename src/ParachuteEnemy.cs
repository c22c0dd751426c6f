/*
 * Drops an enemy by parachute from a random point of the ParachuteEnemySpawn area and handles its
 * touchdown. MsgEnemyLanded, sent by EnemyScript on first ground contact, frees the body from its
 * joint and constant force and turns the parachute into a separate swaying object. It also slows
 * the enemy to a tenth of its speed until the landing clip ends. A hit before landing sets life to
 * 0 and runs the same sequence.
 */
using UnityEngine;
using System.Collections;

public class ParachuteEnemy : MonoBehaviour
{
	public GameObject parachute;
	public GameObject parachuteRopes;
	
	bool landed = false;
	
	void Start()
	{
		EnemySpawnArea area = GameObject.Find("ParachuteEnemySpawn").GetComponent<EnemySpawnArea>();
		transform.position = area.GetRandomPoint();
		animation.Play("parachute_air");
	}
	
	IEnumerator MsgEnemyLanded(EnemyScript enemy)	
	{
		var anim = animation;
		// Set as soon as the landing starts, so a hit during the landing clip is a normal hit and
		// does not start the landing again.
		landed = true;
		
		Destroy(GetComponent<FixedJoint>());
		Destroy(GetComponent<ConstantForce>());
		parachute.transform.parent = null;
		parachute.rigidbody.drag = 5;
		parachute.rigidbody.mass = 1f;
		parachute.rigidbody.angularDrag = 2;
		parachute.rigidbody.centerOfMass = new Vector3(0, 4, 0);
		parachute.AddComponent<Parachute>();
		parachute.GetComponent<Parachute>().spinSpeed = 0.01f;
		parachute.GetComponent<Parachute>().swayAmount = 5;
		
		if (parachuteRopes != null)
			Destroy(parachuteRopes);

		anim.CrossFade("parachute_land", 0.1f);
		anim.CrossFadeQueued("walk", 1.5f);
		enemy.speedMultiplier = 0.1f;

		// Checks once per frame until the landing clip stops, then restores full speed.
		do yield return StartCoroutine( Clk.WaitFrame() );
		while (anim.IsPlaying("parachute_land"));
		enemy.speedMultiplier = 1f;
	}
	
	void MsgEnemyHurt(EnemyScript enemy)
	{
		if (!landed)
		{
			enemy.life = 0;
			StartCoroutine(MsgEnemyLanded(enemy));
		}
	}
}
