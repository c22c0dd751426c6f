/*
 * Runs the wave-based enemy spawning. Start builds the cannon tutorial texts and launches
 * waveSpawnEnemyLoop. That loop waits out the tutorial, shows the missions screen and a GO
 * message, and grants stored extra lives. Then, for each wave, AdvanceWave copies the wave's spawn
 * table into weight and cap arrays and clears the history. Enemies are spawned along a power curve
 * in time, with types drawn by weighted random choice limited by a sliding window of recent
 * spawns. After each wave the loop waits until no enemy is alive and bullet time is over, then
 * shows a get-ready message or opens the in-game store before the next wave. After the last wave
 * it ends the game. SpawnEnemy is a separate entry point that the tutorial uses.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Linq;

public class WaveController : MonoBehaviour {

	public int historySize = 5;
	public GameObject[] enemyPrefabs;
	public EnemySpawnInfo[] enemies;
	float[] enemiesFrequency;
	int[] enemiesMaxInHistory;

	public WaveInfo[] waves;
	public WaveInfo currentWaveInfo;
	/// <summary>
	/// Starts at -1 so that the first AdvanceWave makes it 0. The loop runs while currentWave &lt;
	/// waves.Length - 1, so every entry in waves is played once.
	/// </summary>
	public int currentWave = -1;

	public BridgeCreator bridge;
	public Transform targetWaypoint;

	public int numIntroEnemies;
	public float initialDelay;
	public float interwaveDelay;

	public float speedRampUpTime;
	float timeElapsed;

	float enemiesFrequencyTotal;
	/// <summary>
	/// Holds the type indices of the last historySize spawns, oldest first. After Reset, -1 marks
	/// slots that are still empty.
	/// </summary>
	int[] enemyHistory;

	UIText _cannonTutorialText;
	UIText _cannonTutorialTitleText;

	public AudioClip GoSound;
	public AudioClip WaveCompleteSound;

	GameOptions options = GameOptions.Get();

	public static WaveController instance = null;
	/// <summary>
	/// instance points at this component only while it is enabled and is null otherwise.
	/// </summary>
	void OnEnable()
	{
		instance = this;
	}
	void OnDisable()
	{
		instance = null;
	}

	public event Action<WaveInfo> OnWaveStart;
	public event Action<WaveInfo> OnWaveFinished;

	public void Start()
	{
		options.StartGame = false;
		// Must be allocated before the spawn loop starts, because Reset and the type choice read
		// it.
		enemyHistory = new int[historySize];
		
		StartCoroutine(waveSpawnEnemyLoop());

		_cannonTutorialText = new UIFont(GameControl.instance.hud.DimboToolkit, "dimbo_red", "dimbo_red.png").addTextInstance(string.Empty, 0, 0);
		_cannonTutorialText.wrapMode = UIText.LineWrapMode.WordWrap;
		_cannonTutorialText.textScale = 0.5f;
		_cannonTutorialText.kerningScale = 0.85f;
		_cannonTutorialText.lineWrapWidth = 250;
		_cannonTutorialText.alignMode = UIText.AlignMode.Left;
		_cannonTutorialText.pixelsFromBottom(10, 16, UIyAnchor.Bottom, UIxAnchor.Right);
		
		_cannonTutorialTitleText = new UIFont(GameControl.instance.hud.DimboToolkit, "dimbo_orange", "dimbo_orange.png").addTextInstance(string.Empty, 0, 0);
		_cannonTutorialTitleText.textScale = 0.65f;
		_cannonTutorialTitleText.kerningScale = 0.85f;
		_cannonTutorialTitleText.parent = _cannonTutorialText;
		_cannonTutorialTitleText.pixelsFromTopLeft(-10, 0, UIyAnchor.Bottom, UIxAnchor.Left);
		
		// Only the body text is hidden here; the title is parented to it and starts with empty
		// text.
		_cannonTutorialText.visible = false;
	}
	
	public void Update()
	{
		// Time accumulates only while the game is unpaused, and Reset zeroes it at each wave
		// start.
		if(PauseControl.instance.gamePaused)
		{	
			return;
			
		}
		timeElapsed += Time.deltaTime;
	}

	public void Reset()
	{
		// Reset data
		enemiesFrequencyTotal = RandFuncs.Sum(enemiesFrequency);
		// No real type index equals -1, so the previous wave's spawns do not count against the new
		// wave's caps.
		for(int i = 0; i < enemyHistory.Length; i++)
		{
			enemyHistory[i] = -1;
		}

		// Check data
		if(RandFuncs.Sum(enemiesMaxInHistory) < historySize)
		{
			Debug.LogError("Invalid enemy maximiums!");
		}

		timeElapsed = 0;
	}

	public void AdvanceWave()
	{
		currentWave++;
		GameControl.instance.wave++;
		options.StartGame = true;
		// The wave's own table replaces enemies; from here on a type index selects the prefab
		// through enemies[type].gameObject.
		currentWaveInfo = waves[currentWave];
		enemies = currentWaveInfo.enemies;
		
		enemiesFrequency = new float[enemies.Length];
		for(int i = 0; i < enemiesFrequency.Length; i++)
		{
			enemiesFrequency[i] = enemies[i].frequency;
		}

		enemiesMaxInHistory = new int[enemies.Length];
		int sum = 0;
		for(int i = 0; i < enemiesMaxInHistory.Length; i++)
		{
			enemiesMaxInHistory[i] = enemies[i].maxInHistory;
			sum += enemiesMaxInHistory[i];
		}
		// The type choice can only finish when some type's count in the window is below its cap. A
		// full window holds historySize entries, so the caps must sum to more than historySize.
		// For example, history 5 with caps 3 and 2 sums to 5 and is rejected; Debug.Break pauses
		// the editor.
		if(sum <= historySize)
		{
			UnityEngine.Debug.LogError("Sum of enemies 'max. in history' is smaller than history size!");
			UnityEngine.Debug.Break();
		}
		
		// Reset
		Reset();

		UnityEngine.Debug.Log("Starting wave " + currentWave + "!");
	}

	private IEnumerator waveSpawnEnemyLoop()
	{
		// Polls once per second until the tutorial has ended.
		while(TutorialControl.instance.IsInTutorial())
		{
			yield return new WaitForSeconds(1f);
		}
		GameControl.instance.ResetLives();
		yield return StartCoroutine(Clk.WaitSeconds(initialDelay));

		StartCoroutine(GameControl.instance.hud.MissionsScreen.Show(false));
		// The loop waits until the missions screen deactivates itself.
		while(GameControl.instance.hud.MissionsScreen.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		StartCoroutine(GoCoroutine());
		
		yield return new WaitForSeconds(1f);
		// The stored extra-lives balance becomes that many ExtraLife calls and is then zeroed, so
		// it is spent only once.
		int pendingExtraLives = StoreInfo.Get().extraLivesBalance;
		while(pendingExtraLives > 0)
		{
			GameControl.instance.ExtraLife();
			pendingExtraLives--;
		}
		StoreInfo.Get().extraLivesBalance = 0;
		GameControl.instance.hud.DisplayPreGamePowerups();
		GameControl.instance.hud.EnablePausing();
		
		while(currentWave < waves.Length - 1)
		{
			GameControl.instance.AllCurrentWaveEnemiesSpawned = false;

			// Shown once per equipped cannon, before a wave: the game pauses, the title appears,
			// then the body 1 s later. The loop then waits for any key press and stores the flag.
			string cannonTutorialPrefKey = "shownCannonTutorial_" + StoreInfo.Get().equippedCannon;
            if (PlayerPrefs.GetInt(cannonTutorialPrefKey, 0) != 1)
            {
                PauseControl.instance.PauseGame();
                options.StartGame = false;
                _cannonTutorialTitleText.text = Localization.Get("ITEM_NAME_CANNON_" + StoreInfo.Get().equippedCannon);
                _cannonTutorialTitleText.updateText();
                _cannonTutorialText.text = Localization.Get("ITEM_TUTORIAL_CANNON_" + StoreInfo.Get().equippedCannon);
                _cannonTutorialText.updateText();
                _cannonTutorialTitleText.visible = true;
                AudioSource.PlayClipAtPoint(GameControl.instance.GetComponent<BulletTimeControl>().dingSound, Camera.main.transform.position);

                yield return new WaitForSeconds(1f);

                _cannonTutorialText.visible = true;

                AudioSource.PlayClipAtPoint(GameControl.instance.GetComponent<BulletTimeControl>().dingSound, Camera.main.transform.position);
                while (!Input.anyKeyDown)
                {
                    yield return null;
                }

                _cannonTutorialTitleText.visible = false;
                _cannonTutorialText.visible = false;
                PlayerPrefs.SetInt(cannonTutorialPrefKey, 1);

                options.StartGame = true;
                PauseControl.instance.UnpauseGame();
            }
            
            AdvanceWave();
			if(OnWaveStart != null)
			{	
				OnWaveStart(currentWaveInfo);
				
			}
			// A persistent counter that goes up by one for every wave started.
			PlayerPrefs.SetInt("cannonUsageCounter", PlayerPrefs.GetInt("cannonUsageCounter", 0) + 1);

			AchievementControl.instance.OnWaveStarted();
			MissionsControl.Instance.OnWaveStarted(currentWave + 1);
			
			float current_wave_time = 0;
			
			int numSpawnedEnemies = 0;

			while(numSpawnedEnemies < currentWaveInfo.numSpawnedEnemies)
			{
				// Spawn time is (n / max(N-1, 1))^exponent * waveDuration. With N=5, a duration of
				// 20 and an exponent of 2, spawns come at 0, 1.25, 5, 11.25 and 20 s, so exponents
				// above 1 bunch spawns toward the end. The max keeps N=1 from dividing by zero.
				float percent_wave = (float) numSpawnedEnemies / Mathf.Max(currentWaveInfo.numSpawnedEnemies - 1, 1);
				float next_spawn_time = Mathf.Pow(percent_wave, currentWaveInfo.curveExponent) * currentWaveInfo.waveDuration;

				// Waiting only the gap since the previous spawn keeps the last spawn at
				// waveDuration.
				float delay = next_spawn_time - current_wave_time;
				yield return StartCoroutine(Clk.WaitSeconds(delay));
				current_wave_time = next_spawn_time;
				int type;
				// In the first wave, the first numIntroEnemies spawns are always type 0.
				if(currentWave <= 0 && numSpawnedEnemies < numIntroEnemies)
				{
					type = 0;
				}
				else
				{
					// Draws weighted types, redrawing any already found at their cap, and accepts
					// the first type whose count in the window is below its cap. A rejected type
					// is marked so it is not drawn again for this spawn.
					bool [] tried_types = new bool[enemies.Length];
					while(true)
					{
						do
						{
							type = RandFuncs.Sample(enemiesFrequency, enemiesFrequencyTotal);
						}
						while(tried_types[type]);
					
						int count = 0;
						for(int i = 0; i < enemyHistory.Length; i++)
						{
							if(enemyHistory[i] == type)
							{
								count++;
							}
						}

						if(count < enemiesMaxInHistory[type])
						{
							break;
						}

						tried_types[type] = true;
					}
				}
				// Shifts the window left, dropping the oldest entry, and appends the new type.
				// This happens even when spawning is blocked.
				for(int i = 1; i < enemyHistory.Length; i++)
				{
					enemyHistory[i-1] = enemyHistory[i];
				}
				enemyHistory[enemyHistory.Length - 1] = type;

				if(!GameControl.instance.blockSpawn)
				{
					GameObject prefab = enemyPrefabs[enemies[type].gameObject];
					GameObject go = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
					EnemyBase script = go.GetComponent<EnemyBase>();
					script.OriginalPrefabName = prefab.name;

					if(GameControl.instance.smallEnemies)
					{
						go.transform.localScale = Vector3.one * 0.65f;
					}

					string prefKey = "shownEnemyTip_" + prefab.name;

					// The first time each prefab name appears, spawning clears StartGame and runs
					// a bullet-time introduction for that enemy. Names containing "Parachute" pass
					// 6 instead of 1.
					if(PlayerPrefs.GetInt(prefKey, 0) != 1)
					{
						options.StartGame = false;
						go.GetComponent<EnemyBase>().DisableAllProps();
						GameControl.instance.GetComponent<BulletTimeControl>().DoBulletTime(go, prefab.name.Contains("Parachute") ? 6 : 1, true, prefab.name.ToUpper());
						PlayerPrefs.SetInt(prefKey, 1);
					}

					// Flags the final spawn of the wave on the enemy itself.
					if(numSpawnedEnemies + 1 >= currentWaveInfo.numSpawnedEnemies)
					{
						go.GetComponent<EnemyBase>().lastEnemySpawned = true;
					}

					script.bridge = bridge;
					script.targetWaypoint = targetWaypoint;
					// The speed multiplier follows wave progress; with min 1 and max 2, an enemy
					// spawned halfway gets 1.5.
					script.difficultyMultiplier = Mathf.Lerp(currentWaveInfo.speedMultiplierMin, currentWaveInfo.speedMultiplierMax, percent_wave);

					// Progress is (n+1)/(N+1), so it never reaches 1 during a wave; with N=4 the
					// last spawn shows 0.8.
					GameControl.instance.hud.SetProgress((float)(numSpawnedEnemies + 1) / (currentWaveInfo.numSpawnedEnemies + 1));
				}
				
				
				numSpawnedEnemies++;
			}

			GameControl.instance.AllCurrentWaveEnemiesSpawned = true;

			// With spawning blocked, the coroutine stops here without the end-of-wave steps or
			// EndGame.
			if(GameControl.instance.blockSpawn)
			{	
				yield break;
			}

			UnityEngine.Debug.Log("Wave finished!");

			if(OnWaveFinished != null)
			{
				OnWaveFinished(currentWaveInfo);
			}

			// Skips one frame, then checks once per second for live enemies or running bullet
			// time.
			yield return null;
			while(GameControl.instance.AliveEnemies > 0 || GameControl.instance.GetComponent<BulletTimeControl>().DoingBulletTime)
			{
				yield return new WaitForSeconds(1);
			}

			AchievementControl.instance.OnWaveFinished();
			MissionsControl.Instance.OnWaveEnded(currentWave + 1);
			// With lives left, a 1-based wave number that is not a multiple of 3 shows "get ready"
			// for the next wave (currentWave + 2) and waits 4 s. Otherwise, for example when
			// currentWave is 2, the loop saves data, splits interwaveDelay around the
			// wave-complete effects and the store, and resets the progress bar.
			if((currentWave + 1) % 3 != 0 && GameControl.instance.lives > 0)
			{
				options.StartGame = true;
                StartCoroutine(ShowMessage(Localization.Get("INGAME_STORE_GET_READY").Replace("{wave}", (currentWave + 2).ToString()), 1f));
                yield return StartCoroutine(Clk.WaitSeconds(4f));
			}
			else
			{
				Kongregate.instance.salvaDados();

				options.StartGame = false;
				yield return StartCoroutine(Clk.WaitSeconds(interwaveDelay / 2));
				GameControl.instance.GetComponent<MusicControl>().OnPauseGame();
				AudioSource.PlayClipAtPoint(WaveCompleteSound, Camera.main.transform.position);

				foreach(ParticleSystem ps in GameControl.instance.cannon.gameObject.GetComponentsInChildren<ParticleSystem>())
				{
					ps.Play();
				}
				yield return StartCoroutine(GameControl.instance.IngameStoreScreen.ShowCrt());
				GameControl.instance.hud.SetProgress(0);
				yield return StartCoroutine(Clk.WaitSeconds(interwaveDelay / 2));
            }
		}

		options.StartGame = false;
		GameControl.instance.EndGame();
	}
	
	private IEnumerator GoCoroutine()
	{
		// The message coroutine is started but not awaited, so the wave loop goes on at once.
		options.StartGame = true;
		GameControl.instance.GetComponent<AudioSource>().PlayOneShot(GoSound);
		StartCoroutine(ShowMessage(Localization.Get("GO")));
		yield break;
	}

	/// <summary>
	/// Zooms the message in from 8x while it fades in, then zooms a separate GO text out to 6x
	/// while it fades away. It waits timeToStay, destroys GO, fades the message over 0.8 s and
	/// destroys it. When called from GoCoroutine both texts read GO.
	/// </summary>
	private IEnumerator ShowMessage(string message, float timeToStay = 0)
	{
		UIFont orangeFont = new UIFont(GameControl.instance.hud.DimboToolkit, "dimbo_orange", "dimbo_orange.png");

		UIAnchorInfo anchor_info = new UIAnchorInfo();
		anchor_info.OriginUIxAnchor = UIxAnchor.Center;
		anchor_info.OriginUIyAnchor = UIyAnchor.Center;
		
		UIText messageText = orangeFont.addTextInstance(message, 0, 0);

		messageText.updateText();

		messageText.anchorInfo = anchor_info;
		messageText.pixelsFromCenter(0, 0);
		UIAnimation scale_anim = messageText.scaleFromTo(0.5f, Vector3.one * 8f, Vector3.one, Easing.Exponential.easeIn);
		UIAnimation color_anim = messageText.colorFromTo(0.5f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Exponential.easeIn);

		yield return scale_anim.chain();
		yield return color_anim.chain();


		UIText goText = orangeFont.addTextInstance(Localization.Get("GO"), 0, 0);
		
		goText.updateText();

		goText.anchorInfo = anchor_info;
		goText.pixelsFromCenter(0, 0);
		
		scale_anim = goText.scaleFromTo(0.6f, Vector3.one, Vector3.one * 6f, Easing.Exponential.easeOut);
		color_anim = goText.colorFromTo(0.6f, new Color(1f, 1f, 1f, 1f), new Color(0f, 0f, 0f, 0f), Easing.Exponential.easeOut);
		
		yield return scale_anim.chain();
		yield return color_anim.chain();

		yield return StartCoroutine(Clk.WaitSeconds(timeToStay));

		goText.text = string.Empty;
		goText.updateText();
		goText.destroy();

		color_anim = messageText.colorFromTo(0.8f, new Color(1f, 1f, 1f, 1f), new Color(0f, 0f, 0f, 0f), Easing.Exponential.easeIn);

		yield return color_anim.chain();
		
		messageText.text = string.Empty;
		messageText.updateText();
		messageText.destroy();
	}

	/// <summary>
	/// Maps ShootTheRunners and UsePowerUp to prefab 0 and SomeAreTougher to prefab 1; any other
	/// step spawns nothing and returns null. Unlike the wave loop, it leaves the history and tips
	/// alone and uses a fixed multiplier of 0.25.
	/// </summary>
	public GameObject SpawnEnemy(Tutorial.TutorialStep step)
	{
		int enemy_prefab_number;
		switch(step)
		{
			case Tutorial.TutorialStep.ShootTheRunners:
			case Tutorial.TutorialStep.UsePowerUp:
			enemy_prefab_number = 0;
			break;
			
			case Tutorial.TutorialStep.SomeAreTougher:
			enemy_prefab_number = 1;
			break;
			
			default:
			return null;
		}
		
		GameObject prefab = enemyPrefabs[enemy_prefab_number];
		
		GameObject go = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
		
		EnemyBase script = go.GetComponent<EnemyBase>();

		if(GameControl.instance.smallEnemies)
		{
			go.transform.localScale = Vector3.one * 0.65f;
		}

		script.bridge = bridge;
		script.targetWaypoint = targetWaypoint;
		script.difficultyMultiplier = 0.25f;
		
		return go;
	}

	[System.Serializable]
	public class EnemySpawnInfo
	{
		/// <summary>
		/// An index into enemyPrefabs, not a scene object.
		/// </summary>
		public int gameObject;
		/// <summary>
		/// A relative weight for RandFuncs.Sample; maxInHistory caps how often this type may appear
		/// in the history window.
		/// </summary>
		public float frequency = 1;
		public int maxInHistory = 3;
	}

	[System.Serializable]
	public class WaveInfo
	{
		/// <summary>
		/// Number of enemies spawned over waveDuration seconds; curveExponent shapes the spawn
		/// timing.
		/// </summary>
		public int numSpawnedEnemies;
		public float waveDuration;
		public float curveExponent;
		public EnemySpawnInfo [] enemies;

		public float speedMultiplierMin = 1;
		public float speedMultiplierMax = 1;
	}
}
