using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest {
	/// Plays from the loading screen into the level "default" as a player who has had the
	/// tutorial and the tips: taps to continue, waits out the intro sweep and closes the missions
	/// screen. Returns the level's GameControl just before the first wave starts.
	public static GameControl LoadLevel () {
		Scenes.Register ();
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		PlayerPrefs.SetInt ("shownCannonTutorial_chrome", 1);
		foreach (string runner in new[] { "NormalEnemy", "ToughGuy", "SleepyGuy", "SpyGuy", "TreasureGuy" })
			PlayerPrefs.SetInt ("shownEnemyTip_" + runner, 1);
		GameLoader.LoadSceneWithLoadingScreen ("default");
		Engine.Run (0.1f);
		Click ();
		Engine.Run (5);
		Press (KeyCode.Escape);
		return GameControl.instance;
	}

	public static void Press (KeyCode key) {
		Engine.SetKey (key, true);
		Engine.Frame ();
		Engine.SetKey (key, false);
		Engine.Frame ();
	}

	public static void Click (int button = 0) {
		Engine.SetMousePosition (new Vector3 (Screen.width / 2, Screen.height / 2));
		Engine.SetMouseButton (button, true);
		Engine.Frame ();
		Engine.SetMouseButton (button, false);
		Engine.Frame ();
	}

	/// Taps a button of the interface (touch frames are y down, the mouse is y up).
	static void Tap (UITouchableSprite button) {
		Rect r = button.touchFrame;
		Engine.SetMousePosition (new Vector3 (r.x + r.width / 2, Screen.height - r.y - r.height / 2));
		Engine.SetMouseButton (0, true);
		Engine.Frame ();
		Engine.SetMouseButton (0, false);
		Engine.Frame ();
	}

	static void RunUntil (System.Func<bool> done, float seconds = 40) {
		for (float t = 0; t < seconds && !done (); t += 1f / 60) Engine.Frame ();
		Assert.True (done ());
	}

	static EnemyScript[] Runners () {
		return Object.FindObjectsOfType<EnemyScript> ().Where (e => e.alive && !e.victory).ToArray ();
	}

	[Fact]
	public void LoadingScreenWaitsForTheLevelThenTapReachesTheHud () {
		Scenes.Register ();
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		GameLoader.LoadSceneWithLoadingScreen ("default");
		Engine.Frame ();
		Press (KeyCode.Space);
		Assert.True (GameLoader.IsLoading);
		Assert.NotNull (GameObject.Find ("Loading UI"));

		Engine.Run (0.1f);
		Click ();
		Assert.False (GameLoader.IsLoading);
		Assert.Null (GameObject.Find ("Loading UI"));
		Engine.Run (1);
		HudScript hud = GameControl.instance.hud;
		Assert.True (hud.toolkit.enabled && hud.DimboToolkit.enabled && hud.Visible);
		Assert.Equal (3, GameControl.instance.lives);
	}

	[Fact]
	public void AimFollowsTheMouseAndTheArrowKeysWithinTheLimits () {
		Transform cannon = LoadLevel ().cannon.transform;
		Engine.Run (0.1f);
		Engine.SetAxis ("Mouse X", 1);
		Engine.Run (0.1f);
		Assert.InRange (cannon.eulerAngles.y, 5, 20);
		Engine.Run (1);
		Assert.Equal (45, cannon.eulerAngles.y, 1);

		Engine.SetAxis ("Mouse X", 0);
		Engine.SetKey (KeyCode.UpArrow, true);
		Engine.Run (3);
		Assert.Equal (330, cannon.eulerAngles.x, 1);
		Assert.Equal (45, cannon.eulerAngles.y, 1);
	}

	[Fact]
	public void FiringNeedsAmmoAndKeepsTheFireRate () {
		GameControl game = LoadLevel ();
		Engine.Run (0.1f);
		Press (KeyCode.Space);
		Click ();
		Assert.Equal (1, game.Shots);
		for (int i = 0; i < 3; i++) {
			Engine.Run (0.15f);
			Press (KeyCode.Space);
		}
		Assert.Equal (3, game.Shots);
		Engine.Run (1);
		Press (KeyCode.Space);
		Assert.Equal (4, game.Shots);
		GameObject[] balls = GameObject.FindGameObjectsWithTag ("cannonball");
		Assert.Equal (4, balls.Length);
		Assert.All (balls, b => Assert.InRange (b.rigidbody.velocity.z, 50, 61));
	}

	[Fact]
	public void WaveRunnersWalkAlongTheBridgeTowardTheTarget () {
		GameControl game = LoadLevel ();
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		Vector3 start = runner.transform.position;
		Engine.Run (2);
		Vector3 now = runner.transform.position;
		Assert.InRange (start.x - now.x, 6, 11);
		Assert.InRange (now.y, -0.5f, 0.5f);
		Assert.Equal (30, now.z, 0);
		Assert.Equal (1, game.wave);
		Assert.Equal (Runners ().Length, game.AliveEnemies);
	}

	[Fact]
	public void ACannonballOnTheHeadKillsTheRunnerForScore () {
		GameControl game = LoadLevel ();
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		RunUntil (() => runner.transform.position.x < 15);
		Vector3 head = runner.transform.position + Vector3.up * 1.8f;
		float t = Vector3.Distance (head, game.cannon.transform.position) / game.cannon.launch_force;
		game.cannon.transform.LookAt (head + runner.rigidbody.velocity * t + Vector3.up * 4.9f * t * t);
		Press (KeyCode.Space);
		Engine.Run (1);
		Assert.False (runner.alive);
		Assert.Equal ("dead_enemy", runner.tag);
		Assert.Equal (1, game.Kills);
		Assert.True (ScoreControl.instance.score > 0);
		Assert.False (runner.rootBone.rigidbody.isKinematic);
		Assert.Contains (Object.FindObjectsOfType<FloatingScore> (), f => f.amount == Localization.Get ("HEADSHOT"));
	}

	[Fact]
	public void ARunnerReachingTheTargetTakesALife () {
		GameControl game = LoadLevel ();
		RunUntil (() => game.lives < 3);
		Assert.Equal (2, game.lives);
		Assert.Contains (Object.FindObjectsOfType<EnemyScript> (), e => e.victory);
	}

	[Fact]
	public void AtNoLivesALastResortSavesTheGame () {
		GameControl game = LoadLevel ();
		StoreInfo.Get ().lastResortPowerupBalance = 1;
		RunUntil (() => game.lives == 0);
		Engine.Frame ();
		Assert.True (game.hud.LastResortToolkit.enabled && PauseControl.instance.gamePaused);
		Tap (game.hud.LastResortSaveButton);
		Engine.Run (0.3f);
		Assert.Equal (1, game.lives);
		Assert.Equal (0, StoreInfo.Get ().lastResortPowerupBalance);
		Assert.False (PauseControl.instance.gamePaused || game.hud.LastResortToolkit.enabled);
		Assert.Empty (GameObject.FindGameObjectsWithTag ("alive_enemy"));
	}

	[Fact]
	public void AtNoLivesWithoutALastResortTheGameIsOver () {
		GameControl game = LoadLevel ();
		int coins = StoreInfo.Get ().coinBalance;
		RunUntil (() => game.lives == 0);
		Engine.Run (8);
		GameOverScreen over = game.gameOverScreen;
		Assert.True (over._shown && PauseControl.instance.gamePaused);
		Assert.Equal (ScoreControl.instance.GetCurrentCoinBonus (), StoreInfo.Get ().coinBalance - coins);
	}

	[Fact]
	public void PPausesTheGameAndResumesIt () {
		GameControl game = LoadLevel ();
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		Press (KeyCode.P);
		Vector3 at = runner.transform.position;
		Engine.Run (1);
		Assert.True (PauseControl.instance.gamePaused && game.hud.MissionsScreen.gameObject.activeInHierarchy);
		Assert.Equal (at, runner.transform.position);

		Press (KeyCode.P);
		Engine.Run (1);
		Assert.False (PauseControl.instance.gamePaused || game.hud.MissionsScreen.gameObject.activeInHierarchy);
		Assert.NotEqual (at, runner.transform.position);
	}

	[Fact]
	public void ASleeperInAOneRunnerWaveSlowsTheCannonUntilItDies () {
		GameControl game = LoadLevel ();
		WaveController.WaveInfo wave = game.waveController.waves[0];
		wave.numSpawnedEnemies = 1;
		wave.enemies[0].gameObject = 2;
		int logs = 0;
		Engine.Logged += (type, message) => logs++;
		RunUntil (() => game.cannon.isSleepy);
		Engine.Frame ();
		Assert.Equal (1, game.cannon.sensibilidade);
		Assert.InRange (logs, 1, 3);

		EnemyScript sleeper = Runners ().Single ();
		Engine.Run (1);
		Vector3 head = sleeper.transform.position + Vector3.up * 1.8f;
		float t = Vector3.Distance (head, game.cannon.transform.position) / game.cannon.launch_force;
		head += sleeper.rigidbody.velocity * t;
		game.cannon.transform.LookAt (head + Vector3.up * 4.9f * t * t);
		Press (KeyCode.Space);
		Engine.Run (1);
		Assert.False (sleeper.alive);
		Assert.False (game.cannon.isSleepy);
		Assert.Equal (0, game.cannon.NumControlSlowers);
		Assert.Equal (4, game.cannon.sensibilidade);
	}

	[Fact]
	public void ACannonballTooSlowDoesNotHurtTheRunner () {
		GameControl game = LoadLevel ();
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		RunUntil (() => runner.transform.position.x < 20);
		Press (KeyCode.Space);
		GameObject ball = GameObject.FindGameObjectWithTag ("cannonball");
		ball.transform.position = runner.transform.position + runner.rigidbody.velocity * 0.1f + Vector3.up * 2.6f;
		ball.rigidbody.velocity = Vector3.down;
		Engine.Run (0.5f);
		Assert.True (runner.alive);
		Assert.Equal (1, runner.life);
		Assert.True (game.Hits > 0);
	}

	[Fact]
	public void TheEquippedCannonFiresItsOwnCannonballs () {
		PlayerPrefs.SetString ("equippedCannon", "paintball");
		GameControl game = LoadLevel ();
		Engine.Run (0.1f);
		Press (KeyCode.Space);
		GameObject ball = GameObject.FindGameObjectWithTag ("cannonball");
		Assert.StartsWith ("paintball_set/paintball_cannonball", ball.name);
		Assert.NotEqual (Color.clear, ball.GetComponent<PaintballCannonballScript> ().Color);
		Assert.InRange (ball.rigidbody.velocity.magnitude, 100, 121);
	}
}
