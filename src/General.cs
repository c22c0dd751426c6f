/*
 * Plays an orders animation and the next orders sound whenever the wave controller's current wave
 * changes, and a hit animation and the next hit sound on every collision. Cannonball hits since
 * the last wave change are counted, and reaching twenty awards IWasBored.
 */
using UnityEngine;

public class General : MonoBehaviour {

	private int _lastWave;
	private int _hitCount;
	public Animation AnimatedObject;
	public AudioClip[] OrdersSounds;
	private int _ordersSoundsIndex;
	public AudioClip[] HitSounds;
	private int _hitSoundsIndex;

   	public static readonly byte HIT_COUNT_ACHIEVEMENT = 20;

	// Use this for initialization
	void Start () {
		// Starting at -1 makes the first Update see a change unless currentWave is also -1, so the
		// orders sequence plays at startup.
		_lastWave = -1;
		_hitCount = 0;
	}
	
	// Update is called once per frame
	void Update () {

		if (_lastWave != GameControl.instance.waveController.currentWave)
		{
			_lastWave = GameControl.instance.waveController.currentWave;
			AnimatedObject.CrossFade ("orders", 0.5f);
			AnimatedObject.CrossFadeQueued ("idle", 0.5f);
			_hitCount = 0;
			if (Camera.main != null) 
			{
				AudioSource.PlayClipAtPoint( OrdersSounds[_ordersSoundsIndex++], Camera.main.transform.position);
			}
			// Wrapping after the post-increment keeps the index in range: with 3 clips, index 2
			// plays, becomes 3, then wraps to 0.
			_ordersSoundsIndex %= OrdersSounds.Length;
		}	
	}

	void OnCollisionEnter (Collision co)
	{
		AnimatedObject.CrossFade ("hit", 0.5f);
		AnimatedObject.CrossFadeQueued ("idle", 0.5f);

		if (Camera.main != null) 
		{
			AudioSource.PlayClipAtPoint( HitSounds[_hitSoundsIndex++], Camera.main.transform.position);
		}
		_hitSoundsIndex %= HitSounds.Length;

		if (co.rigidbody != null && co.rigidbody.gameObject.GetComponent<CannonballScript> () != null) {

			// Equality means the achievement fires only on the twentieth hit, at most once per
			// wave.
			if (++_hitCount == HIT_COUNT_ACHIEVEMENT) {
				AchievementControl.instance.DoAchievement(AchievementControl.Achievement.IWasBored);
			}
		}
	}
	
}
