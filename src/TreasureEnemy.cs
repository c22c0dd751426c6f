using UnityEngine;

public class TreasureEnemy : MonoBehaviour
{
	public GameObject coinObject;
	public float coinForceMin, coinForceMax;
	public float coinSpinMin, coinSpinMax;
	public float coinOutwardsForce;
	public int coinsAwarded = 2;
	
	/// <summary>
	/// r.materials already returns per-renderer copies; _Blend changes below affect only this
	/// enemy.
	/// </summary>
	void Start() {
		// Replace all materials by local copies.
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			for (int i = 0; i < r.materials.Length; i++) {
				r.materials[i] = (Material) Instantiate( r.materials[i] );
			}
		}
	}
	
	void Update()
	{
		// Blend pulses between 1 and 0, reaching zero about every 2.1 seconds.
		float blend = 1.0f - Mathf.Abs(Mathf.Sin( Time.time * 1.5f ));
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			foreach (Material m in r.materials) {
				m.SetFloat("_Blend", blend);
			}
		}
	}
	
	void MsgEnemyHurt(EnemyBase enemy) {
		// Allow enemy to be hit as usual.
		MsgEnemyDie(enemy);
		enemy.AwardPoints();
		// Each hit pays out coins but leaves life unchanged, so the treasure can keep being hit.
		enemy.life++;	// Increase life, so that MsgEnemyDie() will be "received" again.
	}
	
	void MsgEnemyDie(EnemyBase enemy)
	{
		// Add as many coins as this treasure carried.
		ScoreControl.instance.CoinCollected(coinsAwarded);
		
		// Bounce off a number of coins out of this treasure.
		for (int i = 0; i < coinsAwarded; i++)
		{
			GameObject coin = (GameObject) Instantiate( coinObject,
				transform.position,
				Quaternion.AngleAxis( Random.value * 360f, Vector3.up )
			);
			Rigidbody coinRigidbody = coin.rigidbody;
			
			// Push coin outwards.
			Vector2 outwardsForce = Random.insideUnitCircle * coinOutwardsForce;
			coinRigidbody.AddForce(
				new Vector3( outwardsForce.x, Random.Range(coinForceMin, coinForceMax), outwardsForce.y ),
				ForceMode.Impulse
			);
			
			// Spin rigidbody along vertical axis.
			coinRigidbody.AddTorque(
				Vector3.up * Random.Range(coinSpinMin, coinSpinMax),
				ForceMode.Impulse
			);
		}

		// Every payout raises the next one by 10: with the default 2, the pays run 2, 12, 22 and
		// so on.
		coinsAwarded += 10;
		
		// Restore normal materials.
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			foreach (Material m in r.materials) {
				m.SetFloat("_Blend", 0);
			}
		}
	}
}
