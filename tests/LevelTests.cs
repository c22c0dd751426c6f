/*
 * Gameplay tests that play whole levels through simulated keys, mouse and taps, then check
 * cannons, runners, lives, score, screens and music. LoadLevel brings a level to the first wave
 * with the tutorial and tips skipped. Press, Click and Tap give one input for one frame. RunUntil
 * steps 60 frames per simulated second until a condition holds. FirstWave rewrites the first
 * wave's runner kind, count and duration before it spawns, ShootAt aims and fires, and Field and
 * Buttons read private state by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest {
	/// Plays from the loading screen into the level "default" as a player who has had the
	/// tutorial and the tips: taps to continue, waits out the intro sweep and closes the missions
	/// screen. Returns the level's GameControl just before the first wave starts.
	public static GameControl LoadLevel (string level = "default") {
		// The scenes must be registered before any load. After 0.1 s on the loading screen a click
		// starts the level, five seconds cover the intro sweep, and Escape closes the missions
		// screen.
		Scenes.Register ();
		SkipTutorialAndTips ();
		GameLoader.LoadSceneWithLoadingScreen (level);
		Engine.Run (0.1f);
		Click ();
		Engine.Run (5);
		Press (KeyCode.Escape);
		return GameControl.instance;
	}

	/// <summary>
	/// Setting each runner's tip as shown keeps the bullet-time tips from pausing the wave. A test
	/// that wants a tip deletes its key after loading.
	/// </summary>
	internal static void SkipTutorialAndTips () {
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		PlayerPrefs.SetInt ("shownCannonTutorial_chrome", 1);
		foreach (string runner in new[] { "NormalEnemy", "ToughGuy", "SleepyGuy", "SpyGuy", "TreasureGuy", "ToughParachuteGuy",
				"JetpackEnemy", "ToughBalloonsGuy", "ScubaGuy" })
			PlayerPrefs.SetInt ("shownEnemyTip_" + runner, 1);
	}

	public static void Press (KeyCode key) {
		// The key is held for one frame and released for one frame, so the game sees one key-down,
		// not a held key.
		Engine.SetKey (key, true);
		Engine.Frame ();
		Engine.SetKey (key, false);
		Engine.Frame ();
	}

	public static void Click (int button = 0) {
		// The click lands at the screen centre, (512, 384) on the default screen.
		Engine.SetMousePosition (new Vector3 (Screen.width / 2, Screen.height / 2));
		Engine.SetMouseButton (button, true);
		Engine.Frame ();
		Engine.SetMouseButton (button, false);
		Engine.Frame ();
	}

	/// Taps a button of the interface nearest its centre where no other lies over it (the
	/// placeholder art, all of one size, makes some overlap), long enough for a button's jiggle.
	/// Touch frames are y down, the mouse is y up.
	internal static void Tap (UITouchableSprite button) {
		// findTouchable is private and static, so it is called by reflection to get the topmost
		// touchable at a point.
		MethodInfo topmost = typeof (UIToolkit).GetMethod ("findTouchable", BindingFlags.NonPublic | BindingFlags.Static);
		Rect r = button.touchFrame;
		// The 81 cell centres of a 9x9 grid over the button are tried nearest first. Cell 40
		// (column 4, row 4) is the centre, and cell 41, one column right, has squared distance 1.
		// First throws if no cell has this button on top.
		Vector2 at = Enumerable.Range (0, 81).OrderBy (i => (i % 9 - 4) * (i % 9 - 4) + (i / 9 - 4) * (i / 9 - 4))
			.Select (i => new Vector2 (r.x + r.width * (i % 9 + 0.5f) / 9, r.y + r.height * (i / 9 + 0.5f) / 9))
			.First (p => topmost.Invoke (null, new object[] { p }) == button);
		// The touch frame's y counts down from the top, so it is flipped for the mouse: a frame y
		// of 100 becomes 668 on a 768 px screen.
		Engine.SetMousePosition (new Vector3 (at.x, Screen.height - at.y));
		Engine.SetMouseButton (0, true);
		Engine.Frame ();
		Engine.SetMouseButton (0, false);
		Engine.Run (0.3f);
	}

	internal static void RunUntil (System.Func<bool> done, float seconds = 40) {
		// The time counted here is simulated, 1/60 s per frame, so the default of 40 s allows up
		// to about 2400 frames. The last check fails the test if the condition never held.
		for (float t = 0; t < seconds && !done (); t += 1f / 60) Engine.Frame ();
		Assert.True (done ());
	}

	/// Aims the cannon at a point, leading a target moving at the given velocity, and fires.
	static void ShootAt (GameControl game, Vector3 at, Vector3 velocity = default (Vector3)) {
		// Flight time is taken as distance divided by launch_force, used as a speed. The aim point
		// moves by the target's velocity over that time and is raised by 4.9·t², half of 9.8·t²,
		// to offset the drop. For example, 30 units at 60 gives t = 0.5 and a rise of 1.225.
		float t = Vector3.Distance (at, game.cannon.transform.position) / game.cannon.launch_force;
		game.cannon.transform.LookAt (at + velocity * t + Vector3.up * 4.9f * t * t);
		Press (KeyCode.Space);
	}

	/// The first wave: the given number of runners of one kind (an index of the level's runners).
	static WaveController.WaveInfo FirstWave (GameControl game, int kind, int runners, float duration = 6) {
		WaveController.WaveInfo wave = game.waveController.waves[0];
		// Only the first spawn entry's kind is changed. Any other entries of the wave stay as they
		// were.
		wave.enemies[0].gameObject = kind;
		wave.numSpawnedEnemies = runners;
		wave.waveDuration = duration;
		return wave;
	}

	static T Field<T> (object o, string name) {
		// Public and private instance fields are read by name. A wrong name makes GetField return
		// null, and the call then throws.
		return (T)o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue (o);
	}

	/// A screen's visible buttons showing the image, in the order it made them.
	internal static UITouchableSprite[] Buttons (Component screen, string image) {
		// Toolkits on inactive children are included, but only visible buttons with this exact
		// frame file are kept, sorted by their creation order.
		return screen.GetComponentsInChildren<UIToolkit> (true).SelectMany (t => Field<List<UITouchableSprite>> (t, "_touchables"))
			.Where (b => b.visible && Field<string> (b.uvFrame, "filename") == image).OrderBy (b => Field<int> (b, "_order")).ToArray ();
	}

	static EnemyScript[] Runners () {
		// Dead runners and runners that have reached the target are left out.
		return Object.FindObjectsOfType<EnemyScript> ().Where (e => e.alive && !e.victory).ToArray ();
	}

	[Fact]
	public void LoadingScreenWaitsForTheLevelThenTapStartsTheSweepThatBringsUpTheHud () {
		Scenes.Register ();
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		GameLoader.LoadSceneWithLoadingScreen ("default");
		Engine.Frame ();
		// Space does not end the loading screen. Only the click after 0.1 s does.
		Press (KeyCode.Space);
		Assert.True (GameLoader.IsLoading);
		Assert.NotNull (GameObject.Find ("Loading UI"));

		Engine.Run (0.1f);
		Click ();
		Assert.False (GameLoader.IsLoading);
		Assert.Null (GameObject.Find ("Loading UI"));
		GameControl game = GameControl.instance;
		Transform camera = game.mainCamera.transform;
		Assert.True (game.hud.toolkit.enabled && game.hud.DimboToolkit.enabled && game.hud.Visible);
		Assert.True (game.GetComponent<MusicControl> ().GameMusicAudioSource.isPlaying);
		Assert.True (PauseControl.instance.gamePaused);
		// The game stays paused while the camera sweeps from (0, 20, -30) down to (0, 6, -10),
		// which takes about three seconds.
		Assert.Equal (new Vector3 (0, 20, -30), camera.position);
		Engine.Run (1.5f);
		Assert.InRange (camera.position.y, 7, 19);
		Engine.Run (1.5f);
		Assert.Equal (new Vector3 (0, 6, -10), camera.position);
		Assert.False (PauseControl.instance.gamePaused);
		Assert.Null (Object.FindObjectOfType<CameraCutscene> ());
		Assert.Equal (3, game.lives);
	}

	[Fact]
	public void AimFollowsTheMouseAndTheArrowKeysWithinTheLimits () {
		Transform cannon = LoadLevel ().cannon.transform;
		Engine.Run (0.1f);
		Engine.SetAxis ("Mouse X", 1);
		Engine.Run (0.1f);
		Assert.InRange (cannon.eulerAngles.y, 5, 20);
		Engine.Run (1);
		// Yaw is expected to stop at 45° under a constant Mouse X of 1, and the up arrow is
		// expected to stop pitch at 330°, which is -30°.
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
		// A click right after the shot adds none, so the mouse button does not fire here.
		Assert.Equal (1, game.Shots);
		for (int i = 0; i < 3; i++) {
			Engine.Run (0.15f);
			Press (KeyCode.Space);
		}
		// Three presses 0.15 s apart add only two shots, so one press comes too soon after the
		// last shot. After a one-second gap a press fires again.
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
		// Runners walk toward negative x, here 6 to 11 units in two seconds, at ground height on
		// the z = 30 lane.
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
		// The point 1.8 above the runner's position is its head. The test waits until x < 15 so
		// the shot is short.
		ShootAt (game, runner.transform.position + Vector3.up * 1.8f, runner.rigidbody.velocity);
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
		// One last resort is put in the store's balance before the lives run out.
		StoreInfo.Get ().lastResortPowerupBalance = 1;
		RunUntil (() => game.lives == 0);
		Engine.Frame ();
		Assert.True (game.hud.LastResortToolkit.enabled && PauseControl.instance.gamePaused);
		Tap (game.hud.LastResortSaveButton);
		Engine.Run (0.3f);
		Assert.Equal (1, game.lives);
		Assert.Equal (0, StoreInfo.Get ().lastResortPowerupBalance);
		Assert.False (PauseControl.instance.gamePaused || game.hud.LastResortToolkit.enabled);
		// The save also clears every runner still alive.
		Assert.Empty (GameObject.FindGameObjectsWithTag ("alive_enemy"));
	}

	[Theory]
	[InlineData (0, typeof (MainMenuScript))]
	[InlineData (2, typeof (GameControl))]
	public void AtNoLivesWithoutALastResortTheGameIsOverShowingTheMissionsOrLeadingOn (int button, System.Type next) {
		GameControl game = LoadLevel ();
		int coins = StoreInfo.Get ().coinBalance;
		RunUntil (() => game.lives == 0);
		Engine.Run (8);
		GameOverScreen over = game.gameOverScreen;
		Assert.True (over._shown && PauseControl.instance.gamePaused);
		// The coin balance grows by exactly the current coin bonus when the game ends.
		Assert.Equal (ScoreControl.instance.GetCurrentCoinBonus (), StoreInfo.Get ().coinBalance - coins);
		Assert.True (game.GetComponent<MusicControl> ().IngameStoreMusicAudioSource.isPlaying);

		// Main Menu, Missions and Play Again, as the screen made them.
		UITouchableSprite[] buttons = Buttons (over, "but_gameover.png");
		Tap (buttons[1]);
		Engine.Run (0.5f);
		Assert.True (over.MissionsScreen.gameObject.activeInHierarchy);
		Press (KeyCode.Escape);
		Assert.False (over.MissionsScreen.gameObject.activeInHierarchy);
		Tap (buttons[button]);
		// For a destroyed object, Unity's overloaded == makes game equal null, which shows that
		// the level was unloaded.
		RunUntil (() => game == null && Object.FindObjectOfType (next) != null, 10);
	}

	[Fact]
	public void ClosingTheGameOversMissionRewardsHidesTheirIconsToo () {
		PlayerPrefs.SetInt ("CurrentMissionIndex", 4); // pays coins and the pirates theme
		GameControl game = LoadLevel ();
		// Forcing every objective means the game-over screen has rewards to show, with the close
		// button that hides them.
		foreach (MissionsControl.ObjectiveDefinition o in MissionsControl.Instance.CurrentMission.Objectives) o.ForceCompletion ();
		RunUntil (() => game.lives == 0);
		GameOverScreen over = game.gameOverScreen;
		RunUntil (() => Buttons (over, "but_close.png").Length == 1, 10);
		Tap (Buttons (over, "but_close.png").Single ());
		Assert.True (over._shown);
		Assert.False (over.RewardsThemeToolkit.enabled || over.RewardsThemeToolkit.renderer.enabled);
		Assert.False (over.RewardsPowerupsToolkit.enabled || over.RewardsPowerupsToolkit.renderer.enabled);
	}

	[Fact]
	public void PPausesTheGameItsMusicAndTheClipsAndResumesThem () {
		GameControl game = LoadLevel ();
		// Kind 5 is the runner whose clip is "parachute_air".
		FirstWave (game, 5, 1);
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		AnimationState walk = runner.animation["parachute_air"];
		float speed = walk.speed;
		Press (KeyCode.P);
		Vector3 at = runner.transform.position;
		float clip = walk.time;
		Engine.Run (1);
		Assert.True (PauseControl.instance.gamePaused && game.hud.MissionsScreen.gameObject.activeInHierarchy);
		Assert.Equal (at, runner.transform.position);
		// While paused, both the runner's position and its clip time stay fixed.
		Assert.Equal (clip, walk.time);
		AudioSource music = game.GetComponent<MusicControl> ().GameMusicAudioSource;
		Assert.False (music.isPlaying);

		Press (KeyCode.P);
		Engine.Run (1);
		Assert.False (PauseControl.instance.gamePaused || game.hud.MissionsScreen.gameObject.activeInHierarchy);
		Assert.NotEqual (at, runner.transform.position);
		Assert.True (walk.speed > 0 && walk.time > clip);
		Assert.True (music.isPlaying);
	}

	[Fact]
	public void ASleeperInAOneRunnerWaveSlowsTheCannonUntilItDies () {
		GameControl game = LoadLevel ();
		WaveController.WaveInfo wave = game.waveController.waves[0];
		wave.numSpawnedEnemies = 1;
		// Kind 2 is the sleeper. The handler counts every log line, and becoming sleepy is
		// expected to log one to three.
		wave.enemies[0].gameObject = 2;
		int logs = 0;
		Engine.Logged += (type, message) => logs++;
		RunUntil (() => game.cannon.isSleepy);
		Engine.Frame ();
		Assert.Equal (1, game.cannon.sensibilidade);
		Assert.InRange (logs, 1, 3);

		EnemyScript sleeper = Runners ().Single ();
		Vector3 at = sleeper.transform.position;
		Engine.Run (1);
		Assert.InRange (at.x - sleeper.transform.position.x, 0, 2);
		Assert.Equal (0, sleeper.rigidbody.velocity.magnitude, 2);
		ShootAt (game, sleeper.transform.position + Vector3.up * 1.8f, sleeper.rigidbody.velocity);
		Engine.Run (1);
		Assert.False (sleeper.alive);
		Assert.False (game.cannon.isSleepy);
		Assert.Equal (0, game.cannon.NumControlSlowers);
		// Sensitivity drops to 1 while a sleeper slows the cannon and is back at 4 once it dies.
		Assert.Equal (4, game.cannon.sensibilidade);
		Engine.Run (10); // past its wake time (the kill's close-up slows time a while): a dead sleeper does not wake
		Assert.Equal (0, game.cannon.NumControlSlowers);
	}

	[Fact]
	public void ACannonballTooSlowDoesNotHurtTheRunner () {
		GameControl game = LoadLevel ();
		Engine.Run (1.5f);
		EnemyScript runner = Runners ().Single ();
		RunUntil (() => runner.transform.position.x < 20);
		Press (KeyCode.Space);
		GameObject ball = GameObject.FindGameObjectWithTag ("cannonball");
		// The ball is put 2.6 above the runner's position 0.1 s ahead and falls at 1 unit/s. That
		// counts as a hit but is too slow to take a life.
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
		// The paintball cannon's balls fly at 100 to 121, about twice the default 50 to 61.
		Assert.InRange (ball.rigidbody.velocity.magnitude, 100, 121);
	}

	[Fact]
	public void AParachuterHitInTheAirFallsAndOneThatLandsLetsGoOfItsChute () {
		GameControl game = LoadLevel ();
		// Two parachuters in a four-second wave. The first is shot while still 15 to 20 units up.
		FirstWave (game, 5, 2, 4);
		RunUntil (() => Runners ().Length == 1);
		EnemyScript first = Runners ()[0];
		Engine.Run (0.5f);
		Assert.InRange (first.transform.position.y, 15, 20);
		ShootAt (game, first.transform.position + Vector3.up * 1.2f, first.rigidbody.velocity);
		Engine.Run (1);
		Assert.False (first.alive); // tough, but one hit in the air is enough

		RunUntil (() => Runners ().Length == 1);
		EnemyScript second = Runners ()[0];
		GameObject chute = second.GetComponent<ParachuteEnemy> ().parachute;
		RunUntil (() => chute.transform.parent == null);
		// A parachuter that lands moves at 0.1 of its speed until it recovers.
		Assert.Equal (0.1f, second.speedMultiplier);
		Assert.NotNull (chute.GetComponent<Parachute> ());
		// A hit while it lands takes one life of two and does not land it again.
		Press (KeyCode.Space);
		GameObject ball = GameObject.FindGameObjectWithTag ("cannonball");
		ball.transform.position = second.transform.position + Vector3.up * 2.6f;
		ball.rigidbody.velocity = Vector3.down * 20;
		Engine.Run (0.3f);
		Assert.True (second.alive);
		Assert.Equal (1, second.life);
		Assert.Single (chute.GetComponents<Parachute> ());
		Engine.Run (4); // dizzy for three seconds, then on its way
		Assert.Equal (1, second.speedMultiplier);
		// Once recovered, it walks at full speed just below y = 0 at 4 to 5.1 units/s.
		Assert.Equal (-0.25f, second.transform.position.y, 2);
		Assert.InRange (second.rigidbody.velocity.x, -5.1f, -4);
	}

	[Fact]
	public void AJetpackerShotDownLosesItsJetpackAndOneFlyingThePathOutTakesALife () {
		GameControl game = LoadLevel ();
		// Kind 6 is the jetpacker, which flies at 6 to 7 units up.
		FirstWave (game, 6, 2, 4);
		RunUntil (() => Runners ().Length == 1);
		EnemyScript first = Runners ()[0];
		RunUntil (() => first.transform.position.x < 15);
		Assert.InRange (first.transform.position.y, 6, 7);
		ShootAt (game, first.transform.position + Vector3.up * 1.2f, first.rigidbody.velocity);
		Engine.Run (1);
		Assert.False (first.alive);
		GameObject jetpack = first.GetComponent<JetpackEnemy> ().JetpackProp;
		Assert.Null (jetpack.transform.parent);
		Assert.NotNull (jetpack.GetComponent<JetpackLoose> ());
		Engine.Run (5);
		// Unity's == reports the loose jetpack as null once it has been destroyed.
		Assert.True (jetpack == null);

		EnemyScript second = Runners ().Single ();
		RunUntil (() => second.victory);
		Assert.Equal (2, game.lives);
		// The second jetpacker is expected to take the life far along the path, near x = -37 and 4
		// units up.
		Assert.InRange (second.transform.position.x, -38, -36);
		Assert.InRange (second.transform.position.y, 3.5f, 4.5f);
	}

	[Fact]
	public void ABalloonRiderFollowsTheFrontRunnerUntilAShotPopsItsBalloons () {
		GameControl game = LoadLevel ();
		WaveController.WaveInfo wave = FirstWave (game, 0, 2, 1);
		// A kind 7 entry is added as a balloon rider. With the first entry's frequency at 0 and
		// one intro runner, the rider has exactly one runner to follow.
		wave.enemies = new[] { wave.enemies[0], new WaveController.EnemySpawnInfo { gameObject = 7 } };
		wave.enemies[0].frequency = 0;
		game.waveController.numIntroEnemies = 1;
		RunUntil (() => Object.FindObjectOfType<BalloonsEnemy> () != null);
		BalloonsEnemy rider = Object.FindObjectOfType<BalloonsEnemy> ();
		EnemyScript runner = Runners ().Single ();
		Engine.Run (7);
		// Runners walk toward negative x, so a rider 0 to 3 units higher in x is just behind the
		// runner, on the z = 25 lane.
		Assert.InRange (rider.transform.position.x - runner.transform.position.x, 0, 3);
		Assert.Equal (25, rider.transform.position.z, 1);
		Assert.InRange (rider.rigidbody.velocity.x, -5, -3);

		ShootAt (game, rider.balloons.transform.position, rider.rigidbody.velocity);
		Engine.Run (1);
		Assert.False (rider.alive);
		Assert.Null (rider.balloons.transform.parent);
		float y = rider.balloons.transform.position.y;
		Engine.Run (1);
		// Once released, the balloons rise more than one unit in a second.
		Assert.True (rider.balloons.transform.position.y > y + 1);
	}

	[Fact]
	public void ADiverPatrolsBeyondTheBridgeThrowingUntilAShotSinksItsShip () {
		GameControl game = LoadLevel ();
		FirstWave (game, 8, 1);
		RunUntil (() => Object.FindObjectOfType<ScubaEnemy> () != null);
		ScubaEnemy diver = Object.FindObjectOfType<ScubaEnemy> ();
		EnemySpawnArea area = GameObject.Find ("WaterEnemySpawn").GetComponent<EnemySpawnArea> ();
		bool threw = false;
		float min = 99, max = -99;
		// Over 16 simulated seconds the loop records whether the throw clip played and the diver's
		// lowest and highest x.
		for (float t = 0; t < 16; t += 1f / 60) {
			Engine.Frame ();
			threw |= diver.animation.IsPlaying ("throw_action");
			min = Mathf.Min (min, diver.transform.position.x);
			max = Mathf.Max (max, diver.transform.position.x);
		}
		Assert.True (threw);
		Assert.Equal (2, Object.FindObjectsOfType<EnemyBomb> ().Length);
		Assert.True (diver.animation.IsPlaying ("idle"));
		// The patrol stays within half a unit of the water spawn area and covers more than four
		// units.
		Assert.True (min > area.MinX () - 0.5f && max < area.MaxX () + 0.5f && max - min > 4);
		Assert.Equal (-5.5f, diver.transform.position.y);

		ShootAt (game, diver.GetComponentInChildren<SinkableShip> ().transform.position, diver.rigidbody.velocity);
		Engine.Run (1.5f);
		Assert.False (diver.alive);
	}

	[Fact]
	public void AWhelpsClipsShowItsTipOnceSwoopItWithABombAtTheCannonAgainEachLoopAndTakeItAway () {
		GameControl game = LoadLevel ("medieval");
		// The long 90-second wave keeps the whelp's loops going.
		FirstWave (game, 7, 1, 90); // a balloon rider, with no runner to follow, takes no life
		WhelpEnemy whelp = Object.FindObjectOfType<WhelpEnemy> ();
		BulletTimeControl tips = game.GetComponent<BulletTimeControl> ();
		// The tip counts as shown once the description text exists and is visible. Return
		// dismisses it.
		RunUntil (() => tips.DoingBulletTime && Field<UIText> (tips, "_enemyDescription") != null && Field<UIText> (tips, "_enemyDescription").visible, 15);
		Assert.True (PauseControl.instance.gamePaused);
		Assert.Equal ("Dragon Whelp", Field<UIText> (tips, "_enemyName").text);
		Press (KeyCode.Return);

		RunUntil (() => Object.FindObjectOfType<EnemyBomb> () != null && !Object.FindObjectOfType<EnemyBomb> ().rigidbody.isKinematic);
		EnemyBomb bomb = Object.FindObjectOfType<EnemyBomb> ();
		RunUntil (() => FullscreenColor.instance.renderer.enabled, 3);
		// The bomb has landed within three units of the cannon when the flash turns on.
		Assert.InRange (Vector3.Distance (bomb.transform.position, game.cannon.transform.position), 0, 3);
		Assert.Single (Object.FindObjectsOfType<EnemyBomb> ());
		ShootAt (game, whelp.transform.position);
		Engine.Run (1);
		Assert.True (whelp.animation.IsPlaying ("stun") && whelp.StunParticles.isPlaying);
		Engine.Run (2);
		Assert.True (whelp.animation.IsPlaying ("idle"));

		RunUntil (() => Object.FindObjectsOfType<EnemyBomb> ().Any (b => b != bomb), 20);
		// A second bomb shows the swoop repeats. The whelp is then expected to be destroyed, and
		// bullet time to be over.
		RunUntil (() => whelp == null, 60);
		Assert.False (tips.DoingBulletTime);
	}

	[Fact]
	public void ASpyCrossingItsThrowLineStopsToThrowABombAtTheCannon () {
		GameControl game = LoadLevel ();
		// Kind 3 is the spy.
		FirstWave (game, 3, 1);
		RunUntil (() => Object.FindObjectOfType<EnemyBomb> () != null);
		SpyEnemy spy = Object.FindObjectOfType<SpyEnemy> ();
		Assert.True (spy.animation.IsPlaying ("throw_action"));
		RunUntil (() => FullscreenColor.instance.renderer.enabled, 4);
		Assert.InRange (Vector3.Distance (Object.FindObjectOfType<EnemyBomb> ().transform.position, game.cannon.transform.position), 0, 3);
		Assert.Single (Object.FindObjectsOfType<EnemyBomb> ());
	}

	[Fact]
	public void TheFirstSightOfAKindShowsItsTipInBulletTimeUntilAKey () {
		GameControl game = LoadLevel ();
		// The key is deleted only after loading, so the first runner of the wave shows its tip.
		PlayerPrefs.DeleteKey ("shownEnemyTip_NormalEnemy");
		BulletTimeControl tips = game.GetComponent<BulletTimeControl> ();
		RunUntil (() => tips.DoingBulletTime);
		EnemyScript runner = Runners ().Single ();
		Engine.Run (4);
		Assert.True (PauseControl.instance.gamePaused && !game.hud.Visible);
		Assert.Equal ("BulletTimeCamera", Camera.main.name);
		Assert.InRange (Vector3.Distance (Camera.main.transform.position, runner.transform.position), 3, 7);
		Assert.Equal ("Runner", Field<UIText> (tips, "_enemyName").text);
		Assert.True (Field<UIText> (tips, "_enemyDescription").visible);
		Assert.Equal (1, PlayerPrefs.GetInt ("shownEnemyTip_NormalEnemy"));

		Press (KeyCode.Space);
		Engine.Run (1);
		Assert.False (PauseControl.instance.gamePaused || tips.DoingBulletTime);
		Assert.Equal ("Main Camera", Camera.main.name);
		Assert.True (game.hud.Visible);
		// The key that dismisses the tip fires no shot.
		Assert.Equal (0, game.Shots);
	}

	[Fact]
	public void ATipAskedForDuringTheLastKillsSlowMotionLeavesItToRestoreThePhysicsStep () {
		GameControl game = LoadLevel ();
		BulletTimeControl tips = game.GetComponent<BulletTimeControl> ();
		// The physics step is recorded before the two overlapping bullet-time calls, and it must
		// be back to this value once both have ended.
		float step = Time.fixedDeltaTime;
		RunUntil (() => Runners ().Length == 1);
		GameObject runner = Runners ()[0].gameObject;
		tips.DoBulletTime (runner); // the last kill's slow motion
		Engine.Frame ();
		tips.DoBulletTime (runner, 0, true, "NORMALENEMY"); // a tip, paused
		Engine.Run (15); // long enough even for a tip's texts, which slow motion stretches fivefold
		Press (KeyCode.Space);
		RunUntil (() => !tips.DoingBulletTime, 5);
		Assert.Equal (step, Time.fixedDeltaTime);
	}

	[Fact]
	public void AfterAWaveTheNextIsAnnouncedAndEveryThirdTheStoreOpensToItsOwnMusic () {
		GameControl game = LoadLevel ();
		// Ten uses of the cannon make the store offer its upgrade (else it may offer a cannon).
		PlayerPrefs.SetInt ("cannonUsageCounter", 10);
		MusicControl music = game.GetComponent<MusicControl> ();
		// Each of the first three waves gets one runner and the same spawn entries as the first
		// wave.
		foreach (WaveController.WaveInfo wave in game.waveController.waves.Take (3)) {
			wave.numSpawnedEnemies = 1;
			wave.enemies = game.waveController.waves[0].enemies;
		}
		for (int i = 1; i <= 3; i++) {
			RunUntil (() => Runners ().Length == 1);
			EnemyScript runner = Runners ()[0];
			RunUntil (() => runner.transform.position.x < 25);
			ShootAt (game, runner.transform.position + Vector3.up * 1.8f, runner.rigidbody.velocity);
			RunUntil (() => !runner.alive, 2);
			if (i < 3) {
				// After waves 1 and 2 the next wave starts without the store.
				RunUntil (() => game.wave == i + 1, 10);
				Assert.False (PauseControl.instance.gamePaused || game.IngameStoreScreen.gameObject.activeSelf);
			}
		}
		RunUntil (() => music.IngameStoreMusicAudioSource.isPlaying, 15);
		Assert.True (PauseControl.instance.gamePaused && game.IngameStoreScreen.gameObject.activeSelf);
		Assert.False (music.GameMusicAudioSource.isPlaying);
		// The store title names the wave that comes next.
		Assert.Equal ("Get ready for wave 4!", Field<UIText> (game.IngameStoreScreen, "text_wave_title").text);

		Engine.Run (0.5f);
		// A close is tapped on the offer that the store shows first.
		Tap (Buttons (Object.FindObjectOfType<OfferScreen> (), "but_close.png").Single ());
		// Music switched off while the store's plays: leaving the store silences it; on again, the
		// game's comes back.
		GameOptions.Get ().MusicEnabled = false;
		Tap (Buttons (game.IngameStoreScreen, "play.png").Single ());
		Assert.False (music.IngameStoreMusicAudioSource.isPlaying);
		GameOptions.Get ().MusicEnabled = true;
		RunUntil (() => !PauseControl.instance.gamePaused, 5);
		Assert.True (music.GameMusicAudioSource.isPlaying && !music.IngameStoreMusicAudioSource.isPlaying);
		RunUntil (() => game.wave == 4, 5);
	}

	[Fact]
	public void APickupsIconFliesToItsSlotAndATimedOnesBlinksUntilItRunsOut () {
		GameControl game = LoadLevel ();
		UISprite icon = Field<UISprite> (game.hud, "pickupIcon"), timed = Field<UISprite> (game.hud, "timedPowerupIcon");
		UISprite slot = Field<UISprite[]> (game.hud, "powerupSlots")[0];
		game.PowerupCollected (game.GetPowerupById ("chicken"), game.cannon.gameObject);
		Engine.Run (0.6f);
		// The pickup icon first flies to (512, 40), then moves on to the slot at (906, 32) and
		// hides, leaving the slot showing the chicken icon.
		Assert.Equal (new Vector2 (512, 40), icon.position);
		Engine.Run (0.8f);
		Assert.True (icon.hidden);
		Assert.Equal (new Vector2 (906, 32), icon.position);
		Assert.False (slot.hidden);
		Assert.Equal ("slot_icons/chicken.png", Field<string> (slot.uvFrame, "filename"));

		game.PowerupCollected (game.GetPowerupById ("small_enemies"), game.cannon.gameObject);
		Engine.Run (2);
		Assert.False (timed.hidden);
		Assert.Equal (new Vector2 (512, 723), timed.position);
		Assert.Equal ("pickup_icons/small_enemies.png", Field<string> (timed.uvFrame, "filename"));
		Assert.Equal (1, timed.color.a);
		float least = 1;
		// Over six seconds the timed icon's alpha is expected to drop below 0.1 at least once,
		// which is its blink. It is hidden five seconds later.
		for (float t = 0; t < 6; t += 1f / 60) {
			Engine.Frame ();
			least = Mathf.Min (least, timed.color.a);
		}
		Assert.True (least < 0.1f);
		Engine.Run (5);
		Assert.True (timed.hidden);
	}

	[Fact]
	public void HittingTheRisenTankTargetFiresItsTankAcrossTheBridgeAndRaisesTheOther () {
		GameControl game = LoadLevel ();
		TankTrigger[] triggers = Object.FindObjectsOfType<TankTrigger> ().OrderByDescending (t => t.transform.position.y).ToArray ();
		// The triggers are sorted highest first: the risen one at y 8, the lowered one at 3.
		Assert.Equal (new[] { 8f, 3f }, triggers.Select (t => t.transform.position.y));
		int score = ScoreControl.instance.score;
		ShootAt (game, triggers[0].transform.position);
		RunUntil (() => ScoreControl.instance.score > score, 2);
		Assert.Equal (score + 10, ScoreControl.instance.score);
		Engine.Run (1.1f);
		TankBallScript ball = Object.FindObjectOfType<TankBallScript> ();
		Vector3 v = ball.rigidbody.velocity;
		// x and z of about ±70.7 are 100·cos 45°, a speed of about 100 at 45° across the bridge.
		Assert.InRange (v.x, 70.6f, 70.8f);
		Assert.InRange (v.z, -70.8f, -70.6f);
		Engine.Run (1.5f);
		// After the shot, the two triggers have swapped heights.
		Assert.Equal (new[] { 3f, 8f }, triggers.Select (t => t.transform.position.y));
	}

	[Fact]
	public void ANewPlayerIsTaughtToShootTheRunnersAndMaySkipTheRest () {
		// No tips or tutorial flag are set here, so the tutorial runs from the start.
		Scenes.Register ();
		GameLoader.LoadSceneWithLoadingScreen ("default");
		Engine.Run (0.1f);
		Click ();
		GameControl game = GameControl.instance;
		Transform camera = game.mainCamera.transform;
		Tutorial tutorial = Object.FindObjectOfType<Tutorial> ();
		RunUntil (() => tutorial.CurrentStep == Tutorial.TutorialStep.DontLetAnyoneCrossIt, 10);
		Assert.False (game.hud.Visible);
		Assert.Equal (new Vector3 (0, 20, -30), camera.position);
		RunUntil (() => tutorial.CurrentStep == Tutorial.TutorialStep.ClickHereToShoot, 20);
		Assert.True (game.hud.Visible);
		Assert.Equal (new Vector3 (0, 6, -10), camera.position);

		Press (KeyCode.Space);
		RunUntil (() => tutorial.CurrentStep == Tutorial.TutorialStep.ShootTheRunners, 5);
		// The tutorial's runner has 0.25 difficulty and comes before wave 1.
		Assert.Equal (0.25f, Runners ().Single ().difficultyMultiplier);
		Assert.Equal (0, game.wave);
		Tap (Field<UIButton> (tutorial, "_skipButton"));
		RunUntil (() => game.hud.MissionsScreen.gameObject.activeInHierarchy, 5);
		Assert.False (TutorialControl.instance.IsInTutorial ());
		// Skipping also saves the tutorial as done.
		Assert.Equal (1, PlayerPrefs.GetInt ("tutorialDisabled"));
	}
}
