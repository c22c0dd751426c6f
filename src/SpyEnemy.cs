using UnityEngine;
using System.Collections;

public class SpyEnemy : MonoBehaviour 
{
	public float throwPositionRange = 5.0f;
	public float throwPositionOffset = 2.0f;
	
	private EnemyScript enemyScript;
	private new Animation animation; // shadow just Component.animation to avoid typing GetComponent<Animation>()
	
	private bool alreadyThrewBomb = false;
	private float throwPosition;
	
	void Awake()
	{
		animation = GetComponentInChildren<Animation>();
		enemyScript = GetComponent<EnemyScript>();
		
		// Pick one value for the position at which this spy enemy will go throw a Bomb
		throwPosition = Random.Range(-throwPositionRange, +throwPositionRange) + throwPositionOffset;
	}
	
	void Update()
	{
		if(PauseControl.instance.gamePaused)
		{
			return;
		}
		if (enemyScript.alive)
		{
			if (!alreadyThrewBomb)
			{
				// Check if the enemy is already crossing this line.
				if (transform.position.x < throwPosition)
				{
					StartCoroutine(throwBomb());
				}
			}
		}
	}
	
	IEnumerator throwBomb()
	{
		// Set before the first yield so Update cannot start a second throw.
		alreadyThrewBomb = true;

		enemyScript.speedMultiplier = 0;
		animation.CrossFade("throw_action", 0.15f);
		animation["throw_action"].speed = 0.5f;
		
		do
		{
			yield return StartCoroutine(Clk.WaitFrame());
		} while (animation.IsPlaying("throw_action"));
		
		// Walks at 1.2x speed after throwing the bomb.
		enemyScript.speedMultiplier = 1.2f;
		animation.CrossFade("walk", 1f);
	}
}
