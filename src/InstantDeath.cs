/*
 * On MsgHitEnemy, plays the optional death clip at the enemy's position and then calls die(true)
 * on that enemy.
 */
using UnityEngine;

public class InstantDeath : MonoBehaviour
{
	
	public AudioClip soundToPlayOnDeath;
	
	void MsgHitEnemy(EnemyBase enemy)
	{
		if (soundToPlayOnDeath != null) {
			AudioSource.PlayClipAtPoint(soundToPlayOnDeath, enemy.transform.position);
		}
		enemy.die(true);
	}
	
}
