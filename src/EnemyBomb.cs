/*
 * Reacts to the cannon coming within blastRadius: the first time, the screen flashes white and the
 * explosion sound plays, and while the cannon stays in range it is shaken at most once per 0.02
 * seconds of frame time. Paused frames are skipped. Cannonball collisions report an achievement.
 */
using UnityEngine;

public class EnemyBomb : MonoBehaviour
{
	public float blastRadius = 3f;

	public AudioClip ExplosionSound;

	private float coolDown;

	private bool flashed;

	private GameObject cannon;

	private void Start()
	{
		cannon = GameControl.instance.cannon.gameObject;
	}

	private void Update()
	{
		if (PauseControl.instance.gamePaused)
		{
			return;
		}
		coolDown -= Time.deltaTime;
		if (!flashed || coolDown <= 0f)
		{
			if (!((cannon.transform.position - base.transform.position).sqrMagnitude <= blastRadius * blastRadius))
			{
				return;
			}
			if (!flashed)
			{
				FullscreenColor.instance.FlashColor(Color.white, 3f);
				GetComponent<AudioSource>().PlayOneShot(ExplosionSound);
				flashed = true;
			}
			if (coolDown <= 0f)
			{
				cannon.GetComponent<CannonScript>().DoShaking(20f);
				coolDown = 0.02f;
			}
		}
	}

	public void OnCollisionEnter(Collision col)
	{
		if (col.gameObject.GetComponent<CannonballScript>() != null)
		{
			AchievementControl.instance.OnCannonballHitEnemyBomb();
		}
	}
}
