/*
 * Tests power-ups on a freshly loaded level. Each test steps the game frame by frame through
 * Engine and feeds keys and clicks through LevelTests. It then looks up scene objects by type to
 * check their state. Runners gives the enemies still in play, and RunUntil waits a bounded time
 * for a condition and fails the test if it never holds. Collect hands the level a power-up
 * description as if the cannon had picked it up, and Aim turns the cannon to lead a moving target.
 * Tests that need a mission index or a stored queue write it before LoadLevel.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Power-ups as the level joins them: pickups and crates shot with the cannon, descriptions
// collected through GameControl.PowerupCollected and queued ones fired with Return or the right
// mouse button, on the example's level "default" and its prefabs.
public class PowerupTests : GameTest {
	/// <summary>
	/// Recomputed on every call, so runners that died or reached their goal since the last call
	/// drop out of the result.
	/// </summary>
	static EnemyScript[] Runners () {
		return Object.FindObjectsOfType<EnemyScript> ().Where (e => e.alive && !e.victory).ToArray ();
	}

	/// <summary>
	/// The condition is checked before each 1/60 s frame, so a condition that already holds costs
	/// no frames. With seconds = 4 at most 240 frames run before the final assert fails the test.
	/// </summary>
	static void RunUntil (System.Func<bool> done, float seconds = 30) {
		for (float t = 0; t < seconds && !done (); t += 1f / 60) Engine.Frame ();
		Assert.True (done ());
	}

	/// <summary>
	/// Fails the test when PowerupCollected returns false. The description is looked up by id and
	/// credited to the cannon's game object.
	/// </summary>
	static void Collect (GameControl game, string id) {
		Assert.True (game.PowerupCollected (game.GetPowerupById (id), game.cannon.gameObject));
	}

	/// Aims the cannon so that a cannonball meets a point moving at the velocity.
	static void Aim (GameControl game, Vector3 at, Vector3 velocity) {
		// Flight time is estimated as distance over launch_force, taken as the ball's speed. The
		// target is moved on by velocity × t and raised by 4.9·t², half of g·t², to make up for
		// the drop. Example: at distance 20 and launch_force 40, t = 0.5, so the aim point moves
		// by half the velocity and rises 1.225.
		float t = Vector3.Distance (at, game.cannon.transform.position) / game.cannon.launch_force;
		game.cannon.transform.LookAt (at + velocity * t + Vector3.up * 4.9f * t * t);
	}

	/// <summary>
	/// Waits up to 30 s for a runner left of x, then returns the first one found there.
	/// </summary>
	static EnemyScript RunnerAt (float x) {
		RunUntil (() => Runners ().Any (r => r.transform.position.x < x));
		return Runners ().First (r => r.transform.position.x < x);
	}

	// ---- pickups and crates ----

	[Fact]
	public void AFloatingPickupShotDownGivesItsPowerup () {
		GameControl game = LevelTests.LoadLevel ();
		PowerupScript pickup = null;
		// The assignment inside the lambda keeps the found pickup for the rest of the test. The
		// wait lasts until it has floated above height 7.
		RunUntil (() => (pickup = Object.FindObjectOfType<PowerupScript> ()) != null && pickup.transform.position.y > 7);
		// The balance is read before the shot so the +50 can be checked as a difference.
		int coins = StoreInfo.Get ().coinBalance;
		Aim (game, pickup.transform.position, pickup.rigidbody.velocity);
		LevelTests.Press (KeyCode.Space);
		Engine.Run (1);
		Assert.Equal ("money", pickup.powerupInfo.GetComponent<PowerupBase> ().id);
		Assert.Equal (coins + 50, StoreInfo.Get ().coinBalance);
		Assert.True (ScoreControl.instance.score > 0);
		Engine.Run (1);
		// Unity's overloaded == treats a destroyed object as null, which is why this test uses ==
		// rather than Assert.Null.
		Assert.True (pickup == null);
	}

	[Fact]
	public void ACrateShotDownGivesTheDrawnPowerupAndCountsForTheMission () {
		PlayerPrefs.SetInt ("CurrentMissionIndex", 1);
		GameControl game = LevelTests.LoadLevel ();
		// Spawns a crate at once instead of waiting for the spawner's own timing.
		Crate crate = Object.FindObjectOfType<CrateSpawnerScript> ().SpawnCrate ().GetComponent<Crate> ();
		RunUntil (() => crate.transform.position.y < 20);
		Aim (game, crate.transform.position, crate.rigidbody.velocity);
		LevelTests.Press (KeyCode.Space);
		Engine.Run (1);
		PowerupBase drawn = crate.powerupInfo.GetComponent<PowerupBase> ();
		Assert.Contains (game.cratePowerupList, p => p == crate.powerupInfo);
		// The check depends on what the crate drew. A power-up with uses must now head the queue,
		// and a timed one must have started frenzy or small balls. Any other one must have added a
		// life, bringing the count to 4.
		if (drawn.usesLeft > 0) Assert.Equal (drawn.id, game.powerupQueue[0].id);
		else if (drawn.duration > 0) Assert.True (game.OneHitFrenzy || game.cannon.SmallBalls);
		else Assert.Equal (4, game.lives);
		Assert.True (ScoreControl.instance.score > 0);
		// In mission 1, the third objective counts crates shot down.
		Assert.Equal (1, MissionsControl.Instance.CurrentMission.Objectives[2].Progress);
		// Shooting the crate detaches its parachute from it.
		Assert.Null (crate.parachute.parent);
		Engine.Run (5);
		Assert.True (crate == null && crate.parachute == null);
	}

	// ---- queued power-ups, fired ----

	[Fact]
	public void AChickenChasesTheFirstRunnerAndBlowsItUp () {
		PlayerPrefs.SetInt ("CurrentMissionIndex", 1);
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "chicken");
		Engine.Run (4);
		// The runner with the smallest x is the one the chicken is expected to chase.
		EnemyScript first = Runners ().OrderBy (r => r.transform.position.x).First ();
		Assert.True (Runners ().Length > 1);
		// A right-mouse click fires the head of the queue, which leaves slot 0 empty.
		LevelTests.Click (1);
		Assert.Null (game.powerupQueue[0]);
		Assert.Equal (1, MissionsControl.Instance.CurrentMission.Objectives[0].Progress);
		RunUntil (() => !first.alive, 4);
		// Exactly one kill shows the chicken hit only its target.
		Assert.Equal (1, game.Kills);
		Assert.Null (Object.FindObjectOfType<ChickenScript> ());
	}

	[Fact]
	public void AChickenThatFallsAwayGivesItsRunnerBackToTheNextChicken () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "chicken");
		EnemyScript runner = RunnerAt (30);
		LevelTests.Press (KeyCode.Return);
		ChickenScript chicken = Object.FindObjectOfType<ChickenScript> ();
		// trackedByChicken marks a runner already taken by a chicken.
		RunUntil (() => runner.trackedByChicken, 2);
		// Dropping the chicken 40 units makes it remove itself on the next frame. It must also
		// clear its runner's flag so the second chicken can take the same runner.
		chicken.transform.position += Vector3.down * 40;
		Engine.Frame ();
		Assert.True (chicken == null);
		Assert.False (runner.trackedByChicken);
		Collect (game, "chicken");
		LevelTests.Press (KeyCode.Return);
		RunUntil (() => !runner.alive, 4);
	}

	[Fact]
	public void AChickenSquadSendsThreeChickens () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "chicken_squad");
		// Waiting for three runners gives each of the three chickens a target. Each kill counts,
		// so Kills reaches 3.
		RunUntil (() => Runners ().Length == 3);
		LevelTests.Press (KeyCode.Return);
		Assert.Equal (3, Object.FindObjectsOfType<ChickenScript> ().Length);
		RunUntil (() => game.Kills == 3, 6);
	}

	[Fact]
	public void ABoxingGloveOnTheBridgeKnocksOutTheRunnerWalkingIntoIt () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "punch");
		EnemyScript runner = RunnerAt (3);
		LevelTests.Press (KeyCode.Return);
		Engine.Run (1);
		Assert.False (runner.alive);
		Engine.Run (1);
		Assert.Null (Object.FindObjectOfType<BoxingGlove> ());
	}

	[Fact]
	public void AnAnvilShowerCrushesTheRunnersOnTheBridge () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "anvil");
		EnemyScript runner = RunnerAt (20);
		LevelTests.Press (KeyCode.Return);
		Engine.Run (4);
		Assert.False (runner.alive);
		// Two of the seven are pushed short of the bridge and go out in the water.
		Assert.Equal (5, Object.FindObjectsOfType<Anvil> ().Length);
		Engine.Run (3);
		Assert.Empty (Object.FindObjectsOfType<Anvil> ());
		Assert.Null (Object.FindObjectOfType<AnvilSpawner> ());
	}

	[Fact]
	public void AKomodoBlowsUpTheRunnersWithinItsReach () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "komodo");
		RunnerAt (12);
		// The runners within reach are recorded before firing. All of them must be dead once the
		// komodo has removed itself.
		EnemyScript[] near = Runners ().Where (r => r.transform.position.x < 16).ToArray ();
		LevelTests.Press (KeyCode.Return);
		RunUntil (() => Object.FindObjectOfType<KomodoScript> () == null, 3);
		Assert.All (near, r => Assert.False (r.alive));
	}

	[Fact]
	public void APorcupineShotAtARunnerBurstsOnIt () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "porcupine");
		EnemyScript runner = RunnerAt (15);
		// Aims one unit above the runner, leading it by its velocity. The porcupine is then fired
		// from the queue with Return.
		Aim (game, runner.transform.position + Vector3.up, runner.rigidbody.velocity);
		LevelTests.Press (KeyCode.Return);
		Engine.Run (1);
		Assert.False (runner.alive);
		Assert.Null (Object.FindObjectOfType<PorcupineScript> ());
	}

	[Fact]
	public void APiranhaLeapsOutOfTheWaterAndBitesTheRunnerAbove () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "piranha");
		EnemyScript runner = RunnerAt (3);
		LevelTests.Press (KeyCode.Return);
		Engine.Run (1.5f);
		Assert.False (runner.alive);
		Engine.Run (2);
		Assert.Null (Object.FindObjectOfType<PiranhaScript> ());
	}

	[Fact]
	public void AnExtraLifeGivesOneLifeWhenPickedUpOrFiredFromTheQueue () {
		// Stored in queue slot 0 before loading, so the level starts with an extra life queued.
		// Firing it raises lives to 4.
		StoreInfo.Get ().SetPowerupQueue (0, "extra_life");
		GameControl game = LevelTests.LoadLevel ();
		LevelTests.Press (KeyCode.Return);
		Assert.Equal (4, game.lives);
		// Collecting an extra life adds the life at once instead of queueing it. The queue stays
		// empty, so the next Return leaves lives at 5.
		Collect (game, "extra_life");
		Engine.Frame ();
		Assert.Equal (5, game.lives);
		Assert.Null (game.powerupQueue[0]);
		LevelTests.Press (KeyCode.Return);
		Assert.Equal (5, game.lives);
	}

	// ---- timed and instant power-ups ----

	[Fact]
	public void OneHitFrenzySetsTheBallsAflameUnderTheRageOverlayForItsDuration () {
		GameControl game = LevelTests.LoadLevel ();
		game.waveController.waves[0].enemies[0].gameObject = 1; // tough runners, two hits each
		Collect (game, "one_hit_frenzy");
		Engine.Run (2.5f);
		// Checked 2.5 s after collection: the frenzy flag and the overlay's renderer must both be
		// on.
		Assert.True (game.OneHitFrenzy && game.OneHitOverlay.renderer.enabled);
		EnemyScript runner = RunnerAt (20);
		Aim (game, runner.transform.position + Vector3.up, runner.rigidbody.velocity);
		LevelTests.Press (KeyCode.Space);
		// The ball just fired carries the flaming flag while the frenzy lasts.
		Assert.True (GameObject.FindGameObjectWithTag ("cannonball").GetComponent<CannonballScript> ().flaming);
		Engine.Run (1);
		Assert.False (runner.alive); // at one hit
		Engine.Run (7);
		Assert.False (game.OneHitFrenzy);
		Engine.Run (4);
		// The overlay stays on for a while after the frenzy flag clears, then turns off within
		// four more seconds.
		Assert.False (game.OneHitOverlay.renderer.enabled);
	}

	[Fact]
	public void SmallBallsShrinkTheCannonballsForTheirDuration () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "small_balls");
		LevelTests.Press (KeyCode.Space);
		Engine.Run (0.5f);
		// During small balls a fired cannonball is scaled to 0.4. Once they end, the comparison
		// allows three decimal places.
		Assert.Equal (0.4f, GameObject.FindGameObjectWithTag ("cannonball").transform.localScale.x);
		Engine.Run (10);
		Assert.False (game.cannon.SmallBalls);
		LevelTests.Press (KeyCode.Space);
		Engine.Run (1);
		Assert.All (GameObject.FindGameObjectsWithTag ("cannonball"), b => Assert.Equal (1, b.transform.localScale.x, 3));
	}

	[Fact]
	public void NumberKeyFiveGivesSmallEnemiesThatShrinkTheRunnersForTheirDuration () {
		GameControl game = LevelTests.LoadLevel ();
		Engine.Run (1.5f);
		// Single fails unless exactly one runner exists 1.5 s in. Number key 5 shrinks that runner
		// at once to 0.65.
		EnemyScript first = Runners ().Single ();
		LevelTests.Press (KeyCode.Alpha5);
		Assert.Equal (0.65f, first.transform.localScale.x, 3);
		RunUntil (() => Runners ().Length == 2);
		// Runners spawned while the effect lasts are shrunk as well. After it ends, all are back
		// to scale 1.
		Assert.All (Runners (), r => Assert.Equal (0.65f, r.transform.localScale.x, 3));
		Engine.Run (9);
		Assert.All (Runners (), r => Assert.Equal (1, r.transform.localScale.x));
	}

	[Fact]
	public void NumberKeySixGivesWackyControlsThatTurnTheAimTheOtherWayForTheirDuration () {
		GameControl game = LevelTests.LoadLevel ();
		LevelTests.Press (KeyCode.Alpha6);
		Engine.SetAxis ("Mouse X", 1);
		Engine.Run (0.2f);
		// eulerAngles.y is in [0, 360), so a small turn to the left shows as just under 360. A
		// positive Mouse X under wacky controls must land between 300 and 355.
		Assert.InRange (game.cannon.transform.eulerAngles.y, 300, 355);
		Engine.SetAxis ("Mouse X", 0);
		Engine.Run (10);
		Assert.False (game.cannon.WackyControls);
	}

	[Fact]
	public void ADailyTokenCountsTowardTheDailyMission () {
		GameControl game = LevelTests.LoadLevel ();
		// Waits for the missions' answer before crediting the token. This token is passed as an
		// object, not by id.
		MissionTests.AwaitAnswer (MissionsControl.Instance);
		Assert.True (game.PowerupCollected (game.dailyTokenPowerup, game.cannon.gameObject));
		Assert.Equal (1, MissionsControl.Instance.DailyTokens);
	}

	// ---- the queue ----

	[Fact]
	public void TheQueueIsSavedAndComesBackInTheNextLevel () {
		GameControl game = LevelTests.LoadLevel ();
		Collect (game, "chicken");
		Collect (game, "komodo");
		// Return fires the chicken at the head of the queue. The komodo moves up to slot 0 and is
		// saved in StoreInfo at once, leaving slot 1 empty.
		LevelTests.Press (KeyCode.Return);
		Assert.Equal ("komodo", StoreInfo.Get ().GetPowerupQueue (0));
		Assert.Null (StoreInfo.Get ().GetPowerupQueue (1));

		// The reloaded level rebuilds its queue from what StoreInfo saved.
		game = LevelTests.LoadLevel ();
		Assert.Equal ("komodo", game.powerupQueue[0].id);
		Assert.Null (game.powerupQueue[1]);
	}

	// ---- the level's effect components ----

	[Fact]
	public void MovingPartsFollowTurnAndFloat () {
		GameControl game = LevelTests.LoadLevel ();
		Crate crate = Object.FindObjectOfType<CrateSpawnerScript> ().SpawnCrate ().GetComponent<Crate> ();
		Collect (game, "chicken");
		Engine.Run (1);
		LevelTests.Press (KeyCode.Return);
		Engine.Run (0.5f);
		// The chicken's crosshair on its runner faces the camera; its feathers fly with it.
		Transform crosshair = Object.FindObjectOfType<FaceCamera> ().transform;
		Vector3 toCamera = (game.mainCamera.transform.position - crosshair.position).normalized;
		// A dot product of 1, to three places, means the crosshair's forward axis points straight
		// at the camera.
		Assert.Equal (1, Vector3.Dot (crosshair.forward, toCamera), 3);
		ChickenScript chicken = Object.FindObjectOfType<ChickenScript> ();
		// The feathers' particles are given 0.3 of the chicken's velocity.
		Assert.Equal (chicken.rigidbody.velocity * 0.3f, chicken.GetComponentInChildren<ParticleEmitter> ().worldVelocity);
		// The sparkles ride with the crate, its ropes reach up to its parachute.
		Assert.Contains (Object.FindObjectsOfType<FollowAndRotate> (), f => f.transform.position == crate.transform.position);
		Assert.Equal (3, crate.ropes.transform.localScale.z, 3);
		// Clouds go round far off, the waves scroll.
		Cloud[] clouds = Object.FindObjectsOfType<Cloud> ();
		Assert.Equal (6, clouds.Length);
		// Distances are measured from the world origin.
		Assert.All (clouds, c => Assert.InRange (c.transform.position.magnitude, 219, 281));
		Assert.NotEqual (Vector2.zero, GameObject.Find ("WaterSurface").renderer.material.mainTextureOffset);
		// A pickup is spun up; the crate nobody shot floats where it comes down.
		RunUntil (() => crate.transform.position.y < 1);
		Engine.Run (3);
		// After coming down with no one shooting it, the crate must sit between -0.5 and 1 in
		// height. Its pickup spins at close to 3 about the vertical axis.
		Assert.InRange (crate.transform.position.y, -0.5f, 1);
		PowerupScript pickup = Object.FindObjectOfType<PowerupScript> ();
		Assert.InRange (pickup.rigidbody.angularVelocity.y, 2.9f, 3);
		// One high above its height, falling, is held to its descent speed rather than sped up.
		pickup.transform.position += Vector3.up * 20;
		pickup.rigidbody.velocity = Vector3.down * 10;
		Engine.Run (0.5f);
		// Twenty units above where it floats and falling at 10, after 0.5 s the pickup must still
		// fall no faster than 12.
		Assert.InRange (pickup.rigidbody.velocity.y, -12, 0);
	}

	[Fact]
	public void LeftoversRemoveThemselves () {
		GameControl game = LevelTests.LoadLevel ();
		// blockSpawn stops runners from spawning, so the chickens have nothing to chase.
		game.blockSpawn = true;
		Collect (game, "chicken_squad");
		Collect (game, "chicken");
		LevelTests.Press (KeyCode.Return);
		LevelTests.Press (KeyCode.Return);
		// Three squad chickens plus the single chicken make four.
		Assert.Equal (4, Object.FindObjectsOfType<ChickenScript> ().Length);
		Assert.NotEmpty (Object.FindObjectsOfType<AutoDestructParticleSystem> ());
		// With no runner to chase, two squad chickens leave upward and the others fall away below.
		Engine.Run (4);
		Assert.Single (Object.FindObjectsOfType<ChickenScript> ());
		Assert.Empty (Object.FindObjectsOfType<AutoDestructParticleSystem> ());
		Engine.Run (8);
		Assert.Empty (Object.FindObjectsOfType<ChickenScript> ());
		// Another cannon's cannonballs replace the old ones in the pool, the upgraded ones too.
		ObjectPool pool = (ObjectPool)typeof (CannonScript).GetField ("cannonballPool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (game.cannon);
		// The array is cloned so the old references can still be checked after ReinitCannon
		// refills the pool.
		GameObject[] upgraded = (GameObject[])pool.upgradedPool.Clone ();
		StoreInfo.Get ().EquipCannon ("paintball");
		game.cannon.ReinitCannon ();
		Engine.Frame ();
		// One frame after the cannon changes, each old upgraded ball compares equal to null under
		// Unity's ==, meaning it was destroyed.
		Assert.All (upgraded, ball => Assert.True (ball == null));
	}

	[Fact]
	public void BlastsSplashesAndFlashesComeAndGo () {
		GameControl game = LevelTests.LoadLevel ();
		game.blockSpawn = true;
		Collect (game, "komodo");
		Collect (game, "porcupine");
		Collect (game, "piranha");
		LevelTests.Press (KeyCode.Return);
		// The first Return fires the komodo, the head of the queue. One more frame passes before
		// its blast is inspected.
		RunUntil (() => Object.FindObjectOfType<AutoDestructParticleSystem3> () != null, 3);
		Engine.Frame ();
		GameObject blast = Object.FindObjectOfType<AutoDestructParticleSystem3> ().gameObject;
		Assert.Null (blast.GetComponent<SoundAtCameraOnSpawn> ());
		Assert.True (FullscreenColor.instance.renderer.enabled);

		LevelTests.Press (KeyCode.Return);
		RunUntil (() => Object.FindObjectOfType<AutoDestructParticleSystem2> () != null, 2);
		Engine.Frame ();
		GameObject spikes = Object.FindObjectOfType<AutoDestructParticleSystem2> ().gameObject;
		Assert.Null (spikes.GetComponent<SoundOnSpawn> ());

		// The piranha, starting in the water, splashes on touching the surface and on leaving it:
		// large splashes at the surface, five waves each.
		LevelTests.Press (KeyCode.Return);
		Engine.Run (0.5f);
		// Height -6 is where the large splash is placed, at the surface. Ten wave particles are
		// five for each of the piranha's two splashes.
		Assert.Equal (-6, LargeSplashSystem.instance.transform.position.y);
		Assert.Equal (10, WavesSystem.instance.particleSystem.particleCount);
		// The komodo's blast is still there 0.5 s after the piranha is fired. Within four more
		// seconds the blast, the spikes and the fullscreen flash have all gone.
		Assert.True (blast != null);
		Engine.Run (4);
		Assert.False (FullscreenColor.instance.renderer.enabled);
		Assert.True (blast == null && spikes == null);
	}
}
