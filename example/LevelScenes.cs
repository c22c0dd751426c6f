// The level side of the host's part: the loading scene, the level scene and the prefabs the level
// loads by name or references. The runners walk along -x over the bridge at z = 30 toward the
// target; the cannon stands at the origin and faces +z.
using System.Linq;
using UnityEngine;

/// <summary>
/// Registers the loading scene and three themed level scenes with Engine, and builds the prefab
/// objects those levels reference: effects, pickups, crates, runners, power-up descriptions, thrown
/// bombs and one cannonball per cannon in cannon_info. Register has to run before any level is
/// built, because BuildLevel and the prefab builders read the static fields it fills. BuildLevel
/// wires one level together and hands the shared objects (the HUD, the menu screens, the wave
/// controller, the cannon) to every component that needs them. Runner and Powerup&lt;T&gt; are the
/// factories the arrays are built from, and ArmPowerups then fills in what each power-up fires by
/// fixed index into those arrays.
/// </summary>
public static class LevelScenes {
	/// Layer of the ground the runners walk on (the scripts' mask 8192).
	const int GroundLayer = 13;

	/// <summary>
	/// Read by position elsewhere. runners holds NormalEnemy 0 through Scuba 8, and Wave kinds,
	/// Throws and the SleepyEnemy and TreasureEnemy setup pick from it by index. powerups holds
	/// money 0 through wacky_controls 5, and cratePowerups holds anvil 0 through extra_life 7,
	/// which ArmPowerups and the cheat list depend on.
	/// </summary>
	static GameObject[] runners, powerups, cratePowerups;
	/// <summary>
	/// Filled once by Register and then shared by every builder below. effect in particular serves
	/// as the smoke, hit, trail, boom and pickup particle of most prefabs.
	/// </summary>
	static GameObject effect, sparkles, pickup, crate, anvil, cloud, bomb;

	/// <summary>
	/// Order matters. effect and sparkles come first because Pickup, Crate and the runners read
	/// them, and bomb comes before the runners because Throws hands it to each BombThrower.
	/// ArmPowerups runs last, since it indexes the two power-up arrays.
	/// </summary>
	public static void Register () {
		Engine.RegisterScene ("Loading", BuildLoading);
		// The theme string also names the root object the deck and water are parented to.
		Engine.RegisterScene ("default", () => BuildLevel ("default"));
		Engine.RegisterScene ("pirates", () => BuildLevel ("pirates"));
		// Only the medieval level gets the whelp, and it is built after the rest of the level.
		Engine.RegisterScene ("medieval", () => { BuildLevel ("medieval"); Whelp (); });
		effect = Engine.Asset (() => Effect ("Effect"));
		sparkles = Engine.Asset (() => new GameObject ("Sparkles"));
		// Components are added to the object Engine.Asset returned, so the builder lambda itself
		// only names the object.
		sparkles.AddComponent<ParticleEmitter> ();
		sparkles.AddComponent<FollowAndRotate> ().rotationAxis = new Vector3 (0, 0, 3);
		RegisterCannonballs ();
		anvil = Engine.Asset (() => Body ("Anvil", 1));
		anvil.AddComponent<AudioSource> ();
		anvil.AddComponent<Anvil> ().hitSounds = Scenes.Clips ("anvil", 2);
		anvil.AddComponent<DeactivateWhenCollided> ();
		pickup = Engine.Asset (Pickup);
		crate = Engine.Asset (Crate);
		cloud = Engine.Asset (() => new GameObject ("Cloud"));
		cloud.AddComponent<MeshRenderer> ();
		cloud.AddComponent<Cloud> ();
		bomb = Engine.Asset (Bomb);
		// Index order is fixed here: 0 NormalEnemy, 1 ToughGuy, 2 SleepyGuy, 3 SpyGuy, 4
		// TreasureGuy, 5 parachuter, 6 jetpacker, 7 balloon rider, 8 scuba. The second argument is
		// the runner's life, so ToughGuy takes 2.
		runners = Engine.Asset (() => new[] {
			Runner ("NormalEnemy", 1), Runner ("ToughGuy", 2, typeof (ToughEnemy)),
			Runner ("SleepyGuy", 1, typeof (SleepyEnemy)), Runner ("SpyGuy", 1, typeof (SpyEnemy)),
			Runner ("TreasureGuy", 1, typeof (TreasureEnemy)), Parachuter (), Jetpacker (), BalloonRider (), Scuba () });
		runners[2].GetComponent<SleepyEnemy> ().zzzPrefab = effect;
		// Index 3 is SpyGuy and index 8 is the scuba diver, the two runners that throw bombs.
		Throws (runners[3]);
		Throws (runners[8]);
		runners[4].GetComponent<TreasureEnemy> ().coinObject = Engine.Asset (() => Body ("Coin", 0.3f));
		// The numeric arguments are uses, then duration. Chicken and punch get 1 use each,
		// small_enemies and wacky_controls run 10 s, and money and extra_life take neither.
		powerups = Engine.Asset (() => new[] {
			Powerup<PowerupMoney> ("money"), Powerup<PowerupChicken> ("chicken", 1), Powerup<PowerupBoxingGlove> ("punch", 1),
			Powerup<PowerupExtraLife> ("extra_life"), Powerup<PowerupSmallEnemies> ("small_enemies", 0, 10),
			Powerup<PowerupWackyControls> ("wacky_controls", 0, 10) });
		// The same extra_life kind as in powerups, appearing as a second description at index 7.
		cratePowerups = Engine.Asset (() => new[] {
			Powerup<PowerupAnvilShower> ("anvil", 1), Powerup<PowerupPorcupine> ("porcupine", 1), Powerup<PowerupPiranha> ("piranha", 1),
			Powerup<PowerupKomodo> ("komodo", 1), Powerup<PowerupOneHitFrenzy> ("one_hit_frenzy", 0, 10),
			Powerup<PowerupSmallBalls> ("small_balls", 0, 10), Powerup<PowerupChickenSquad> ("chicken_squad", 1),
			Powerup<PowerupExtraLife> ("extra_life") });
		ArmPowerups ();
	}

	// ---- the loading scene ----

	static void BuildLoading () {
		// The camera is tagged MainCamera only while loading. Both it and the UI root are handed
		// to the loader at the end of this method.
		GameObject cam = Scenes.Obj ("Loading Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera> ();
		GameObject ui = Scenes.Obj ("Loading UI");
		ui.AddComponent<UI> ();
		GameLoader loader = Scenes.Add<GameLoader> ("Loader", ui.transform);
		// The loading screen lives on the loader's own object and is also set as the loader's
		// LoadingScreenInterface below.
		LoadingScreen screen = loader.gameObject.AddComponent<LoadingScreen> ();
		screen.toolkit = Scenes.Toolkit ("Loading", ui.transform);
		screen.DimboToolkit = Scenes.Toolkit ("Loading Dimbo", ui.transform);
		screen.DoneLoadingSound = Scenes.Clip ("done_loading");
		loader.LoadingScreenInterface = screen;
		// Listing the two objects here leaves their removal to the loader. The level scene builds
		// its own camera, also tagged MainCamera.
		loader.GameObjectsToDestroyAfterLoading = new[] { cam, ui };
	}

	// ---- the level scene ----

	/// A level's scene; its scenery (the deck and the water) stands under a root named after its theme.
	static void BuildLevel (string theme) {
		// The UI root collects the level-wide controllers: HUD, pause, game control, score, bullet
		// time and music.
		GameObject ui = Scenes.UIRoot ();
		ui.AddComponent<AudioSource> ();
		ui.AddComponent<PauseControl> ();
		HudScript hud = ui.AddComponent<HudScript> ();
		hud.toolkit = Scenes.Toolkit ("HUD", ui.transform);
		hud.DimboToolkit = Scenes.Toolkit ("HUD Dimbo", ui.transform);
		hud.OverlayToolkit = Scenes.Toolkit ("HUD Overlay", ui.transform);
		hud.LastResortToolkit = Scenes.Toolkit ("Last Resort", ui.transform);
		hud.LastResortDimboToolkit = Scenes.Toolkit ("Last Resort Dimbo", ui.transform);
		hud.CrashingBallToolkit = Scenes.Toolkit ("Crashing Ball", ui.transform);
		// Chained assignments: moving and post-move take 0.5 s each, and rest and fade take 0.3 s
		// each.
		hud.pickupIconMoveDuration = hud.pickupIconPostMoveDuration = 0.5f;
		hud.pickupIconRestDuration = hud.pickupIconFadeDuration = 0.3f;
		hud.pickupTimerFlashDuration = 0.4f;
		hud.ButtonSound = Scenes.Clip ("button");
		// The returned screens are shared across the level. missions goes to both the HUD and the
		// game-over screen, achievementTray to AchievementControl, and store, notEnoughCoins and
		// upgradeCannon to GameControl.
		MenuScenes.Screens screens = MenuScenes.BuildScreens (ui.transform, true);
		hud.MissionsScreen = screens.missions;

		GameOverScreen over = Scenes.Add<GameOverScreen> ("GameOverScreen", ui.transform);
		over.gameObject.AddComponent<AudioSource> ();
		over.toolkit = Scenes.Toolkit ("Game Over", over.transform);
		over.DimboToolkit = Scenes.Toolkit ("Game Over Dimbo", over.transform);
		over.TournamentDimboToolkit = Scenes.Toolkit ("Tournament Dimbo", over.transform);
		over.RewardsNotifierToolkit = Scenes.Toolkit ("Rewards", over.transform);
		over.RewardsNotifierDimboToolkit = Scenes.Toolkit ("Rewards Dimbo", over.transform);
		over.RewardsNotifierCannonsToolkit = Scenes.Toolkit ("Rewards Cannons", over.transform);
		over.RewardsPowerupsToolkit = Scenes.Toolkit ("Rewards Powerups", over.transform);
		over.RewardsThemeToolkit = Scenes.Toolkit ("Rewards Theme", over.transform);
		over.ButtonsToolkit = Scenes.Toolkit ("Game Over Buttons", over.transform);
		over.DimboButtonsToolkit = Scenes.Toolkit ("Game Over Buttons Dimbo", over.transform);
		// All five game-over sounds are the single game_over clip.
		over.GameOverSound = over.PointCountingSound = over.PlayButtonSound = over.MenuButtonSound = over.ButtonSound = Scenes.Clip ("game_over");
		over.MissionsScreen = screens.missions;

		Scenes.Add<AchievementControl> ("AchievementControl").achievementTray = screens.achievementTray;
		Scenes.Add<Kongregate> ("Kongregate");
		Scenes.Add<PowerUpControl> ("PowerUpControl");
		// LevelHacks gets the same anvil prefab as the power-up spawner.
		Scenes.Add<LevelHacks> ("LevelHacks").anvilObject = anvil;

		GameObject camera = Scenes.Obj ("Main Camera");
		camera.tag = "MainCamera";
		Camera cam = camera.AddComponent<Camera> ();
		// The camera sits 10 behind and 6 above the origin, pitched 10 degrees down. That puts it
		// behind the cannon at (0, 4, 0), looking along +z toward the bridge at z = 30.
		camera.transform.position = new Vector3 (0, 6, -10);
		camera.transform.rotation = Quaternion.Euler (10, 0, 0);

		// Parented to the camera so the overlay moves with it. RageOverlay below is attached the
		// same way.
		GameObject sleepy = Scenes.Obj ("SleepyOverlay", camera.transform);
		sleepy.AddComponent<MeshRenderer> ();
		sleepy.AddComponent<SleepyOverlay> ();

		CannonScript cannon = Scenes.Add<CannonScript> ("Cannon");
		cannon.transform.position = new Vector3 (0, 4, 0);
		cannon.gameObject.AddComponent<AudioSource> ();
		cannon.LoopingSoundSource = cannon.gameObject.AddComponent<AudioSource> ();
		cannon.launch_offset = 2;
		cannon.poolSize = 8;
		cannon.launch_force = 60;
		cannon.movementSpeed = 30;
		cannon.hud = hud;
		cannon.YAngleLimit = 45;
		cannon.XAngleLowerLimit = -30;
		cannon.XAngleUpperLimit = 10;
		// The same cannon_info asset RegisterCannonballs reads to register each cannon's ball.
		cannon.cannonInfoTextAsset = (TextAsset)Resources.Load ("cannon_info", typeof (TextAsset));
		// Every cannon type, and the upgraded sound too, plays the single shot clip.
		cannon.Chrome = cannon.Ballista = cannon.Circus = cannon.EightBit = cannon.Gold = cannon.Pink = cannon.Potato = cannon.Skull
			= cannon.SpaceJockey = cannon.Stealth = cannon.SteelFlame = cannon.Tesla = cannon.Triple = cannon.Military
			= cannon.Paintball = cannon.Ice = cannon.UpgradedCannonSound = Scenes.Clip ("shot");

		// The bridge: planks the BridgeCreator builds between its ends, over a deck they rest on.
		BridgeCreator bridge = Scenes.Add<BridgeCreator> ("Bridge");
		// The two ends sit at x = 30 and x = -30 on z = 30, a span of 60 along -x. Both carry
		// kinematic rigidbodies so they stay fixed as anchors.
		bridge.transform.position = new Vector3 (30, 0, 30);
		bridge.gameObject.AddComponent<Rigidbody> ().isKinematic = true;
		bridge.end_point = Scenes.Obj ("BridgeEnd").transform;
		bridge.end_point.position = new Vector3 (-30, 0, 30);
		bridge.end_point.gameObject.AddComponent<Rigidbody> ().isKinematic = true;
		bridge.width = 4;
		bridge.thickness = 0.5f;
		bridge.bridge_mass = 60;
		bridge.num_segments = 12;
		bridge.planksMesh = Engine.Asset (() => new GameObject ("planks"));
		bridge.rope_width = 0.1f;
		bridge.rope_distance = 2;
		Transform scenery = Scenes.Obj (theme).transform;
		GameObject deck = Scenes.Obj ("BridgeDeck", scenery);
		// Layer 13 gives the mask 1 << 13 = 8192 the scripts test against, so the deck counts as
		// ground.
		deck.layer = GroundLayer;
		BoxCollider deckBox = deck.AddComponent<BoxCollider> ();
		// The box spans x from -45 to 45, which reaches past both bridge ends at ±30, past the
		// target trigger at -34 and past the wave spawn at 38. Its 4 depth matches the bridge
		// width, and its top sits at y = -0.25.
		deckBox.center = new Vector3 (0, -0.5f, 30);
		deckBox.size = new Vector3 (90, 0.5f, 4);
		GameObject water = Scenes.Obj ("Water", scenery);
		water.tag = "water";
		// A trigger 200 wide centred on (0, -6, 30), so it covers x from -100 to 100 and z from
		// -70 to 130 just below the bridge. Objects are recognised as water by the tag.
		water.transform.position = new Vector3 (0, -6, 30);
		BoxCollider waterBox = water.AddComponent<BoxCollider> ();
		waterBox.isTrigger = true;
		waterBox.size = new Vector3 (200, 1, 200);

		Transform target = Scenes.Obj ("TargetWaypoint").transform;
		// The waypoint at x = -40 lies past the bridge end at -30. The trigger at x = -34 is 2
		// wide (x -35 to -33), y -2 to 4 and z 25 to 35, so runners walking along -x reach the
		// trigger before the waypoint.
		target.position = new Vector3 (-40, 0, 30);
		GameObject trigger = Scenes.Obj ("Target");
		trigger.tag = "enemy_target";
		trigger.transform.position = new Vector3 (-34, 1, 30);
		BoxCollider triggerBox = trigger.AddComponent<BoxCollider> ();
		triggerBox.isTrigger = true;
		triggerBox.size = new Vector3 (2, 6, 10);

		WaveController waves = Scenes.Add<WaveController> ("WaveController");
		waves.transform.position = new Vector3 (38, 3, 30);
		// Turning -90 degrees about y points the controller's forward (+z) along -x, the runners'
		// walking direction.
		waves.transform.rotation = Quaternion.Euler (0, -90, 0);
		waves.enemyPrefabs = runners;
		// Wave(runners, seconds, kinds) with kinds as indices into runners. For example, Wave(5,
		// 10, 0, 1, 3) spawns 5 runners over 10 s drawn from NormalEnemy, ToughGuy and SpyGuy, and
		// the last wave draws 8 over 14 s from all nine kinds.
		waves.waves = new[] { Wave (3, 6, 0), Wave (5, 10, 0, 1, 3), Wave (6, 12, 0, 1, 2, 8), Wave (8, 14, 0, 1, 2, 3, 4, 5, 6, 7, 8) };
		waves.bridge = bridge;
		waves.targetWaypoint = target;
		waves.numIntroEnemies = 2;
		waves.initialDelay = 1;
		waves.interwaveDelay = 2;
		waves.GoSound = waves.WaveCompleteSound = Scenes.Clip ("go");

		// Parented to the wave controller so it shares its spot at x = 38. Its width of 4 matches
		// the bridge width.
		Scenes.Add<EnemySpawnArea> ("EnemySpawnArea", waves.transform).spawnAreaWidth = 4;
		// The parachute spawn sits 20 above the bridge line. The water spawn at y = -5.5 is just
		// above the water's -6 and, at z = 42, lies beyond the bridge.
		Area ("ParachuteEnemySpawn", new Vector3 (10, 20, 30));
		Area ("WaterEnemySpawn", new Vector3 (12, -5.5f, 42));
		GameObject paths = Scenes.Obj ("JetpackPaths");
		PathContainer container = paths.AddComponent<PathContainer> ();
		// A single path running from x = 38 to -38 along the bridge line, descending from y = 8 to
		// 4.
		container.Paths = new[] { new PathContainer.EnemyPath { Points = new[] {
			Point ("JetpackPoint0", paths.transform, new Vector3 (38, 8, 30)), Point ("JetpackPoint1", paths.transform, new Vector3 (0, 6, 30)),
			Point ("JetpackPoint2", paths.transform, new Vector3 (-38, 4, 30)) } } };
		Scenes.Add<WaypointContainer> ("Waypoints");
		// The armed glove stands on the bridge; pickups and piranhas come up out of the water under it.
		Scenes.Obj ("BoxingGloveSpawn").transform.position = new Vector3 (0, 1.5f, 28);
		Scenes.Obj ("AirstrikeCenter").transform.position = new Vector3 (0, 30, 30);
		PowerupSpawnerScript spawner = Scenes.Add<PowerupSpawnerScript> ("PowerupSpawner");
		// The spawner stands at the water's height of -6 under the bridge. Pickups rise from it
		// toward their target_y of 8, with one spawned every 60 s.
		spawner.transform.position = new Vector3 (0, -6, 30);
		spawner.spawnAreaWidth = 12;
		spawner.spawnInterval = 60;
		spawner.powerupObject = pickup;
		spawner.anvilObject = anvil;
		CrateSpawnerScript crates = Scenes.Add<CrateSpawnerScript> ("CrateSpawner");
		crates.tag = "crateSpawner";
		// Crates drop from 40 up, at z = 24, which is 6 in front of the bridge on the cannon's
		// side, with one every 25 s.
		crates.transform.position = new Vector3 (0, 40, 24);
		crates.spawnAreaWidth = 12;
		crates.spawnInterval = 25;
		crates.crateObject = crate;
		Surroundings (water.transform);
		// The two tanks mirror each other at x = ±20, beyond the bridge. Each trigger must know
		// the other, so both are built before either link is set.
		TankTrigger left = Tank (-20), right = Tank (20);
		left.OtherTankTriggers = new[] { right };
		right.OtherTankTriggers = new[] { left };
		Scenes.Obj ("OneHitPickupSpawn").transform.position = new Vector3 (0, 8, 20);

		GameControl control = ui.AddComponent<GameControl> ();
		control.mainCamera = cam;
		control.cannon = cannon;
		control.gameOverScreen = over;
		control.waveController = waves;
		control.IngameStoreScreen = screens.store;
		control.NotEnoughCoinsScreen = screens.notEnoughCoins;
		control.UpgradeCannonScreen = screens.upgradeCannon;
		control.powerupList = powerups;
		control.cratePowerupList = cratePowerups;
		// Number keys 1 to 9 and 0 give these: the pickups' kinds, then the crates' first.
		control.cheatPowerups = powerups.Concat (cratePowerups).Take (10).ToArray ();
		control.dailyTokenPowerup = Engine.Asset (() => Powerup<PowerupDailyToken> ("dailyToken"));
		control.OneHitFrenzyTrail = control.OneHitPowerupPickup = control.gravityEffects = effect;
		// Find looks up the object created earlier in this method by name. If that object were
		// created later, or under another name, Find would return null here.
		control.OneHitPickupSpawn = GameObject.Find ("OneHitPickupSpawn").transform;
		control.OneHitOverlay = Scenes.Obj ("RageOverlay", camera.transform);
		control.OneHitOverlay.AddComponent<MeshRenderer> ();
		control.OneHitOverlay.AddComponent<RageOverlay> ();
		control.highPerformanceObjects = new GameObject[0];
		// All four sounds are the single powerup clip.
		control.extraLifeSound = control.punchSound = control.piranhaSound = control.lastResortSound = Scenes.Clip ("powerup");
		ScoreControl score = ui.AddComponent<ScoreControl> ();
		score.maximumCombo = 10;
		score.powerupScoreBonus = 200;
		ui.AddComponent<BulletTimeControl> ().dingSound = Scenes.Clip ("ding");
		MusicControl music = ui.AddComponent<MusicControl> ();
		music.GameMusicAudioSource = Scenes.Obj ("Music", ui.transform).AddComponent<AudioSource> ();
		music.IngameStoreMusicAudioSource = Scenes.Obj ("StoreMusic", ui.transform).AddComponent<AudioSource> ();
		music.arcadeMusic = music.survivalMusic = Scenes.Clip ("music");
		music.IngameStoreMusicAudioSource.clip = Scenes.Clip ("store_music");
		// Only the store music is given a clip and set to loop here. The level music is passed as
		// arcadeMusic and survivalMusic, which share one clip.
		music.IngameStoreMusicAudioSource.loop = true;

		Tutorial tutorial = Scenes.Add<Tutorial> ("Tutorial", ui.transform);
		tutorial.toolkit = Scenes.Toolkit ("Tutorial", tutorial.transform);
		tutorial.DimboToolkit = Scenes.Toolkit ("Tutorial Dimbo", tutorial.transform);
		tutorial.waveController = waves;
		tutorial.ButtonSound = hud.ButtonSound;
		Scenes.Add<TutorialControl> ("TutorialControl").tutorialInterface = tutorial;

		CameraCutscene cutscene = Scenes.Add<CameraCutscene> ("CameraCutscene");
		// The cutscene point sits 20 up and 30 back, pitched 30 degrees down, which is higher and
		// further back than the main camera. It passes its own transform as the starting point.
		cutscene.transform.position = new Vector3 (0, 20, -30);
		cutscene.transform.rotation = Quaternion.Euler (30, 0, 0);
		cutscene.animCamera = cam;
		cutscene.animationDuration = 2;
		cutscene.preAnimDelay = cutscene.postAnimDelay = 0.5f;
		cutscene.initialFov = 40;
		cutscene.initialPoint = cutscene.transform;
		cutscene.hud = hud;
	}

	/// The splash systems, the waves on the water, the clouds and the screen flash.
	static void Surroundings (Transform water) {
		// Each splash and wave system gets its particle component on the same object.
		Scenes.Add<SmallSplashSystem> ("SmallSplashSystem").gameObject.AddComponent<ParticleEmitter> ();
		Scenes.Add<LargeSplashSystem> ("LargeSplashSystem").gameObject.AddComponent<ParticleEmitter> ();
		Scenes.Add<WavesSystem> ("WavesSystem").gameObject.AddComponent<ParticleSystem> ();
		GameObject surface = Scenes.Obj ("WaterSurface", water);
		surface.AddComponent<MeshRenderer> ();
		surface.AddComponent<TextureScroller> ().scrollSpeed = new Vector2 (0.05f, 0.02f);
		surface.AddComponent<WavesUpdateShaderTimes> ();
		CloudControl clouds = Scenes.Add<CloudControl> ("CloudControl");
		clouds.CloudPrefabs = new[] { cloud };
		clouds.NumberOfClouds = 6;
		// A fresh default material for the full-screen colour.
		Scenes.Add<FullscreenColor> ("FullscreenColor").material = new Material ();
	}

	/// A tank beyond the bridge with the target that makes it fire at the runners.
	static TankTrigger Tank (float x) {
		Tank tank = Scenes.Add<Tank> ("Tank");
		tank.transform.position = new Vector3 (x, 0, 45);
		tank.gameObject.AddComponent<AudioSource> ();
		Animation anim = tank.gameObject.AddComponent<Animation> ();
		// The clip is created, set as the default clip and also registered under the name fire,
		// 1.5 s long.
		anim.clip = new AnimationClip { name = "fire", length = 1.5f };
		anim.AddClip (anim.clip, "fire");
		tank.gameObject.AddComponent<PauseAnimations> ();
		tank.CannonballPrefab = (GameObject)Resources.Load ("default_set/chrome_cannonball");
		tank.SmokePrefab = effect;
		tank.ParticleSystem = tank.gameObject.AddComponent<ParticleSystem> ();
		tank.BallOrigin = Scenes.Obj ("BallOrigin", tank.transform).transform;
		tank.BallOrigin.position = new Vector3 (x, 2, 46);
		tank.BallSpawn = Scenes.Obj ("BallSpawn", tank.transform).transform;
		tank.BallSpawn.position = new Vector3 (x * 0.9f, 2, 44);
		TankTrigger trigger = Scenes.Add<TankTrigger> ("TankTrigger");
		trigger.transform.position = new Vector3 (x * 0.75f, 8, 40);
		trigger.gameObject.AddComponent<BoxCollider> ().size = new Vector3 (2, 2, 0.5f);
		trigger.Tank = tank;
		trigger.HitSound = Scenes.Clip ("tank_hit");
		return trigger;
	}

	/// <summary>
	/// Each kind index becomes one spawn entry pointing into the wave controller's enemyPrefabs.
	/// maxInHistory 6 and the curve exponent 1.2 are the same for every wave, and an empty kinds
	/// list gives a wave with no entries.
	/// </summary>
	static WaveController.WaveInfo Wave (int runners, float duration, params int[] kinds) {
		var enemies = new WaveController.EnemySpawnInfo[kinds.Length];
		for (int i = 0; i < kinds.Length; i++)
			enemies[i] = new WaveController.EnemySpawnInfo { gameObject = kinds[i], maxInHistory = 6 };
		return new WaveController.WaveInfo { numSpawnedEnemies = runners, waveDuration = duration, curveExponent = 1.2f, enemies = enemies };
	}

	static void Area (string name, Vector3 position) {
		EnemySpawnArea area = Scenes.Add<EnemySpawnArea> (name);
		area.transform.position = position;
		// Side areas are 10 wide, against the 4 of the area on the bridge.
		area.spawnAreaWidth = 10;
	}

	static Transform Point (string name, Transform parent, Vector3 position) {
		// Parented to the path container object, so each waypoint is placed in world space after
		// parenting.
		Transform t = Scenes.Add<Waypoint> (name, parent).transform;
		t.position = position;
		return t;
	}

	// ---- prefabs ----

	/// A short-lived particle effect (smoke, hits, trails).
	static GameObject Effect (string name) {
		var go = new GameObject (name);
		go.AddComponent<ParticleSystem> ().duration = 1;
		go.AddComponent<AutoDestructParticleSystem> ();
		return go;
	}

	/// A physics body with a sphere collider and a renderer.
	static GameObject Body (string name, float radius) {
		var go = new GameObject (name);
		go.AddComponent<MeshRenderer> ();
		go.AddComponent<Rigidbody> ();
		go.AddComponent<SphereCollider> ().radius = radius;
		return go;
	}

	/// A floating power-up pickup; RandomizePowerup draws what it holds, Spin spins it up and the
	/// drag settles it at its height.
	static GameObject Pickup () {
		var go = new GameObject ("Powerup");
		go.AddComponent<MeshRenderer> ();
		go.AddComponent<MeshFilter> ();
		go.AddComponent<MeshCollider> ();
		go.AddComponent<AudioSource> ();
		// Drag 5 slows the rise from the spawner at y = -6 so the pickup settles near target_y 8,
		// about 14 higher.
		go.AddComponent<Rigidbody> ().drag = 5;
		Spin spin = go.AddComponent<Spin> ();
		spin.targetAngularSpeed = 3;
		spin.maxAccel = 1;
		PowerupScript p = go.AddComponent<PowerupScript> ();
		p.target_y = 8;
		p.pickup_effect = p.smokePrefab = effect;
		p.duration = 12;
		p.spinSpeed = 2;
		p.disappearDelay = 1;
		p.pickupSound = p.slotsFullSound = Scenes.Clip ("pickup");
		// The two corner vertices at -1 and +1 make RecalculateBounds give a box 2 on a side
		// around the origin.
		p.DefaultMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
		p.DefaultMesh.RecalculateBounds ();
		PowerupSparkleHelper helper = go.AddComponent<PowerupSparkleHelper> ();
		// Both sparkle slots point to the same sparkles prefab.
		helper.sparklesPrefab = helper.alternativeSparklesPrefab = sparkles;
		go.AddComponent<RandomizePowerup> ();
		return go;
	}

	/// A crate coming down on its parachute (the drag stands for the parachute's pull); one nobody
	/// shoots floats where Buoyancy puts the water's surface, y = 0.
	static GameObject Crate () {
		var go = new GameObject ("Crate");
		// A box 2 on a side. Drag 2 on the rigidbody slows the fall.
		go.AddComponent<BoxCollider> ().size = Vector3.one * 2;
		go.AddComponent<Rigidbody> ().drag = 2;
		go.AddComponent<FixedJoint> ();
		go.AddComponent<AudioSource> ();
		Crate c = go.AddComponent<Crate> ();
		c.pickupEffect = c.smokePrefab = effect;
		c.sparklesPrefab = sparkles;
		c.pickupSound = c.slotsFullSound = Scenes.Clip ("crate");
		c.ropes = Scenes.Obj ("Ropes", go.transform);
		c.parachute = Scenes.Add<Parachute> ("Parachute", go.transform).transform;
		// The parachute hangs 3 above the crate, kinematic. The ropes stretch toward it, and
		// DestroyTogether removes it along with the crate.
		c.parachute.localPosition = Vector3.up * 3;
		c.parachute.gameObject.AddComponent<Rigidbody> ().isKinematic = true;
		c.ropes.AddComponent<StretchToPoint> ().target = c.parachute;
		go.AddComponent<DestroyTogether> ().other = c.parachute.gameObject;
		// The body is the rigidbody added above.
		go.AddComponent<Buoyancy> ().body = go.rigidbody;
		return go;
	}

	// ---- what the queued power-ups fire ----

	static void ArmPowerups () {
		// One chicken prefab serves as the bullet of both the chicken pickup (powerups[1]) and the
		// chicken squad (cratePowerups[6]). The indices match the array order in Register, so
		// reordering those arrays makes GetComponent return null and the assignment fail.
		GameObject chicken = Engine.Asset (Chicken);
		powerups[1].GetComponent<PowerupChicken> ().bullet = chicken;
		cratePowerups[6].GetComponent<PowerupChickenSquad> ().bullet = chicken;
		powerups[2].GetComponent<PowerupBoxingGlove> ().glovePrefab = Engine.Asset (Glove);
		// Both extra_life descriptions, the pickup one at index 3 and the crate one at index 7,
		// get the same sound.
		powerups[3].GetComponent<PowerupExtraLife> ().pickupSound = Scenes.Clip ("extra_life");
		cratePowerups[7].GetComponent<PowerupExtraLife> ().pickupSound = Scenes.Clip ("extra_life");
		powerups[4].GetComponent<PowerupSmallEnemies> ().smokePrefab = effect;
		cratePowerups[0].GetComponent<PowerupAnvilShower> ().spawnerPrefab = Engine.Asset (AnvilShower);
		cratePowerups[1].GetComponent<PowerupPorcupine> ().bullet = Engine.Asset (Porcupine);
		PowerupPiranha piranha = cratePowerups[2].GetComponent<PowerupPiranha> ();
		piranha.bombPrefab = Engine.Asset (Piranha);
		// Piranhas appear within 1 of their spawn point and aim for height 3.
		piranha.targetHeight = 3;
		piranha.spawnRadius = 1;
		cratePowerups[3].GetComponent<PowerupKomodo> ().bullet = Engine.Asset (Komodo);
	}

	/// The homing chicken (no collider: it blows up within explodeDist of its target), with its
	/// crosshair and the feathers it trails.
	static GameObject Chicken () {
		var go = new GameObject ("Chicken");
		go.AddComponent<MeshRenderer> ();
		go.AddComponent<Rigidbody> ().drag = 1;
		go.AddComponent<AudioSource> ();
		ChickenScript c = go.AddComponent<ChickenScript> ();
		// The crosshair is a separate object with a renderer that keeps turning to face the
		// camera.
		c.crosshairPrefab = new GameObject ("Crosshair");
		c.crosshairPrefab.AddComponent<MeshRenderer> ();
		c.crosshairPrefab.AddComponent<FaceCamera> ();
		c.cloudEffect = c.boomEffect = effect;
		c.acceleration = 60;
		c.turningRate = 360;
		c.minimumTurning = 0.2f;
		c.dampening = 0.5f;
		c.engageDelay = 0.6f;
		c.explodeDist = 2;
		c.explosionForce = 20;
		c.upwardsForceMultiplier = 0.5f;
		// All four chicken sounds are the single chicken clip. The regular and squad materials
		// differ only by name.
		c.spawnSound = c.squadSpawnSound = c.hitSound = c.lockOnSound = Scenes.Clip ("chicken");
		c.regularMaterial = new Material { name = "chicken" };
		c.squadMaterial = new Material { name = "chicken_squad" };
		// One with nothing to chase leaves the level upward (a squad's) or falls away below it.
		go.AddComponent<DestroyWhenAbovescreen> ().height = 60;
		go.AddComponent<DestroyWhenOffscreen> ().height = -20;
		GameObject feathers = Scenes.Obj ("Feathers", go.transform);
		feathers.AddComponent<ParticleEmitter> ();
		feathers.AddComponent<ParticleVelocityFromParent> ().dampening = 0.3f;
		return go;
	}

	/// The boxing glove on its arm. Joints keep only their settings here, so the glove does not
	/// shoot out on its spring: armed, it stands 2 ahead of the spawn point, on the bridge.
	static GameObject Glove () {
		BoxingGlove b = new GameObject ("BoxingGlove").AddComponent<BoxingGlove> ();
		b.smoke = effect;
		b.glove = Scenes.Obj ("Glove", b.transform);
		b.glove.AddComponent<MeshRenderer> ();
		b.glove.AddComponent<BoxCollider> ().size = new Vector3 (1.5f, 2, 2);
		b.glove.AddComponent<Rigidbody> ().useGravity = false;
		b.glove.AddComponent<SpringJoint> ();
		b.glove.AddComponent<InstantDeath> ().soundToPlayOnDeath = Scenes.Clip ("punch");
		return b.gameObject;
	}

	static GameObject AnvilShower () {
		// Anvils fall every 0.2 s anywhere within 12 of the shower and are pushed down with force
		// 10.
		AnvilSpawner s = new GameObject ("AnvilShower").AddComponent<AnvilSpawner> ();
		s.smokePrefab = effect;
		s.spawnRadius = 12;
		s.spawnInterval = 0.2f;
		s.despawnDelay = 4;
		s.downwardsForce = 10;
		s.fallingSound = Scenes.Clip ("anvil_falling");
		return s.gameObject;
	}

	static GameObject Porcupine () {
		GameObject go = Body ("Porcupine", 0.5f);
		PorcupineScript p = go.AddComponent<PorcupineScript> ();
		p.spikesEffect = new GameObject ("Spikes");
		p.spikesEffect.AddComponent<ParticleSystem> ().startLifetime = 1;
		p.spikesEffect.AddComponent<AutoDestructParticleSystem2> ();
		p.spikesEffect.AddComponent<SoundOnSpawn> ().clip = Scenes.Clip ("spikes");
		// The porcupine reaches 6 around it and goes off at z = 29, one short of the bridge line
		// at z = 30.
		p.hitRadius = 6;
		p.explosionForce = 20;
		p.upwardsForceMultiplier = 0.5f;
		p.explodeAtZ = 29;
		p.hitSound = Scenes.Clip ("porcupine");
		return go;
	}

	/// The piranha leaps out of the water under the bridge and bites the runners it meets.
	static GameObject Piranha () {
		GameObject go = Body ("Piranha", 1);
		// Mass 5 against the upward bridge impulse of 30. The fish removes itself after 3 s,
		// leaving the shared smoke.
		go.rigidbody.mass = 5;
		PiranhaScript p = go.AddComponent<PiranhaScript> ();
		p.spinForce = new Vector3 (0, 0, 20);
		p.bridgeImpulseForce = Vector3.up * 30;
		go.AddComponent<InstantDeath> ().soundToPlayOnDeath = Scenes.Clip ("chomp");
		Splasher splasher = go.AddComponent<Splasher> ();
		splasher.largeSplash = true;
		splasher.splashingSound = Scenes.Clip ("splash");
		DestroyAfterTimeout timeout = go.AddComponent<DestroyAfterTimeout> ();
		timeout.timeout = 3;
		timeout.smokeParticle = effect;
		return go;
	}

	/// The komodo drops from above the cannon and blows up the runners within its reach.
	static GameObject Komodo () {
		GameObject go = Body ("Komodo", 1);
		KomodoScript k = go.AddComponent<KomodoScript> ();
		k.explosionEffect = new GameObject ("KomodoBlast");
		// The blast plays once, and both its duration and particle lifetime are 1 s.
		ParticleSystem blast = k.explosionEffect.AddComponent<ParticleSystem> ();
		blast.loop = false;
		blast.duration = blast.startLifetime = 1;
		k.explosionEffect.AddComponent<AutoDestructParticleSystem3> ();
		k.explosionEffect.AddComponent<SoundAtCameraOnSpawn> ().clip = Scenes.Clip ("komodo");
		k.smokeEffect = effect;
		// A reach of 20, against the porcupine's 6.
		k.hitRadius = 20;
		k.explosionForce = 20;
		k.upwardsForceMultiplier = 0.5f;
		k.hitSound = Scenes.Clip ("komodo_hit");
		return go;
	}

	/// Registers the cannonball of every cannon in cannon_info, with the special scripts some use,
	/// and the effects that upgraded shots load by path.
	static void RegisterCannonballs () {
		// The same cannon_info asset the cannon reads. Each cannon's ball mesh path becomes the
		// prefab's key.
		var db = new CannonInfoDb ((TextAsset)Resources.Load ("cannon_info", typeof (TextAsset)));
		foreach (CannonInfo info in db.items.Values) {
			// The id is copied into a local so each registered lambda builds its own cannon's
			// ball.
			string id = info.id;
			Engine.RegisterPrefab (info.cannonballMesh, () => Cannonball (info.cannonballMesh, id));
			if (info.upgradedCannonballMesh != null)
				Engine.RegisterPrefab (info.upgradedCannonballMesh, () => Cannonball (info.upgradedCannonballMesh, id))
					.AddComponent<UpgradedPirateCannonball> ();
		}
		foreach (string path in new[] { "volcannon_set/LavaTrail", "pink_set/RainbowTrail", "tesla_set/ShockParticles",
				"ballista_set/FireOnEnemyParticles", "hotrod_set/HotrodUpgradedOnEnemy", "paintball_set/PaintTrail",
				"gold_set/UpgradedGoldParticles", "skull_set/bone_skull", "ice_set/IceBlock" })
			Engine.RegisterPrefab (path, () => Effect (path));
	}

	static GameObject Cannonball (string path, string id) {
		// The path doubles as the object's name. Every ball has radius 0.5 and the cannonball tag.
		GameObject go = Body (path, 0.5f);
		go.tag = "cannonball";
		go.AddComponent<AudioSource> ();
		CannonballScript ball = go.AddComponent<CannonballScript> ();
		ball.collisionSound = Scenes.Clip ("ball_hit");
		ball.smokeParticle = effect;
		// Only the paintball and tesla ids get extra scripts; any other id gives a plain ball.
		if (id == "paintball") {
			ball.trailPrefab = effect;
			go.AddComponent<PaintballCannonballScript> ();
		}
		if (id == "tesla") {
			go.AddComponent<ParticleEmitter> ();
			go.AddComponent<ParticleAnimator> ();
			go.AddComponent<TeslaCannonballScript> ();
		}
		return go;
	}

	/// A runner: a walking body (capsule at its feet) with its ragdoll limbs above it, a pelvis and
	/// a head, each hit through RagdollLimbHitRegister.
	static GameObject Runner (string name, int life, params System.Type[] kinds) {
		var go = new GameObject (name);
		go.tag = "alive_enemy";
		go.AddComponent<Rigidbody> ();
		CapsuleCollider capsule = go.AddComponent<CapsuleCollider> ();
		capsule.radius = 0.4f;
		// Height 0.8 centred at 0.4 puts the capsule between y = 0 and 0.8, at the feet.
		capsule.height = 0.8f;
		capsule.center = new Vector3 (0, 0.4f, 0);
		Animation anim = go.AddComponent<Animation> ();
		go.AddComponent<PauseAnimations> ();
		// The first four clips loop.
		string[] clips = { "walk", "idle", "action", "parachute_air", "victory", "sleep", "dizzy", "throw_action", "parachute_land" };
		for (int i = 0; i < clips.Length; i++)
			anim.AddClip (new AnimationClip { name = clips[i], length = i == 0 ? 1 : 0.5f, wrapMode = i < 4 ? WrapMode.Loop : WrapMode.Once }, clips[i]);
		// Positions are set after parenting and so are world positions. With the runner at the
		// origin, the pelvis sits at 1.2 and its child head at 1.8.
		GameObject pelvis = Limb ("Bip01 Pelvis", go.transform, BodyPartEnum.BODY, new Vector3 (0, 1.2f, 0), new Vector3 (0.8f, 0.6f, 0.5f));
		Limb ("Bip01_head01", pelvis.transform, BodyPartEnum.HEAD, new Vector3 (0, 1.8f, 0), Vector3.one * 0.5f);
		// A kind that is an EnemyBase of its own (jetpack, balloons, scuba) replaces the walker.
		System.Type main = kinds.Length > 0 && kinds[0].IsSubclassOf (typeof (EnemyBase)) ? kinds[0] : typeof (EnemyScript);
		// For ToughGuy, kinds[0] is ToughEnemy. Unless that type derives from EnemyBase, the main
		// script is EnemyScript and ToughEnemy is added as an extra below.
		EnemyBase e = (EnemyBase)go.AddComponent (main);
		EnemyScript walker = e as EnemyScript;
		// Walking settings only apply when the main script is an EnemyScript.
		if (walker != null) {
			walker.speed = 5;
			walker.acceleration = 1;
			walker.anim_speed_factor = 0.3f;
			walker.disappearAfterVictoryTime = 2;
			walker.maxFlyingTime = 3;
		}
		e.life = life;
		e.resilience = 5;
		e.hitTimeoutLength = 0.2f;
		e.scoreValue = 100;
		e.rootBone = pelvis;
		e.sfxParticle = e.hitParticle = e.smokeParticle = effect;
		e.spawnSound = Scenes.Clip ("spawn");
		e.hitSounds = Scenes.Clips ("hit", 2);
		e.victorySounds = Scenes.Clips ("victory", 2);
		e.screamSounds = Scenes.Clips ("scream", 2);
		e.screamVelocity = 15;
		e.soundEmitter = go.AddComponent<AudioSource> ();
		e.PropThemes = new EnemyBase.PropTheme[0];
		// Every kind except the main script is added here, so the main script is never added
		// twice.
		foreach (System.Type kind in kinds)
			if (kind != main) go.AddComponent (kind);
		return go;
	}

	/// A tough runner coming down on its parachute (a constant force holds the fall back) onto the
	/// bridge.
	static GameObject Parachuter () {
		GameObject go = Runner ("ToughParachuteGuy", 2, typeof (ParachuteEnemy), typeof (ToughEnemy));
		// A constant upward force of 8 holds the fall back against gravity.
		go.AddComponent<ConstantForce> ().force = Vector3.up * 8;
		ParachuteEnemy p = go.GetComponent<ParachuteEnemy> ();
		p.parachute = Scenes.Obj ("Parachute", go.transform);
		p.parachute.transform.localPosition = Vector3.up * 4;
		p.parachute.AddComponent<MeshRenderer> ();
		// The runner is joined to the parachute's own gravity-free rigidbody, which hangs 4 above
		// it.
		go.AddComponent<FixedJoint> ().connectedBody = p.parachute.AddComponent<Rigidbody> ();
		p.parachute.rigidbody.useGravity = false;
		p.parachuteRopes = Scenes.Obj ("Ropes", go.transform);
		return go;
	}

	/// A runner flying a jetpack path over the bridge; the jetpack on its back, with its flame and
	/// its explosion, flies loose when it dies.
	static GameObject Jetpacker () {
		GameObject go = Runner ("JetpackEnemy", 1, typeof (JetpackEnemy));
		go.rigidbody.useGravity = false;
		go.AddComponent<Splasher> ().splashingSound = Scenes.Clip ("splash");
		JetpackEnemy j = go.GetComponent<JetpackEnemy> ();
		j.speed = 8;
		j.JetpackOutOfControlSound = Scenes.Clip ("jetpack");
		j.JetpackProp = Scenes.Obj ("Jetpack", go.transform);
		// The jetpack sits 0.9 behind the runner at pelvis height, with its collider disabled and
		// a kinematic rigidbody.
		j.JetpackProp.transform.localPosition = new Vector3 (0, 1.2f, -0.9f);
		j.JetpackProp.AddComponent<MeshRenderer> ();
		j.JetpackProp.AddComponent<BoxCollider> ().size = Vector3.one * 0.6f;
		j.JetpackProp.collider.enabled = false;
		j.JetpackProp.AddComponent<Rigidbody> ().isKinematic = true;
		j.JetpackProp.AddComponent<AudioSource> ();
		j.JetpackParticles = Scenes.Add<ParticleSystem> ("Flame", j.JetpackProp.transform);
		j.ExplosionParticles = Scenes.Add<ParticleSystem> ("Explosion", j.JetpackProp.transform);
		return go;
	}

	/// A tough runner floating beside the bridge on balloons that pull up once they let go.
	static GameObject BalloonRider () {
		GameObject go = Runner ("ToughBalloonsGuy", 2, typeof (BalloonsEnemy));
		go.rigidbody.useGravity = false;
		GameObject balloons = Scenes.Obj ("Balloons", go.transform);
		// The balloons hang 3.5 above the runner, kinematic, carrying a constant upward force of
		// 12.
		balloons.transform.localPosition = Vector3.up * 3.5f;
		balloons.AddComponent<MeshRenderer> ();
		balloons.AddComponent<SphereCollider> ().radius = 0.8f;
		balloons.AddComponent<Rigidbody> ().isKinematic = true;
		balloons.AddComponent<ConstantForce> ().force = Vector3.up * 12;
		balloons.AddComponent<Balloons> ();
		go.GetComponent<BalloonsEnemy> ().balloons = balloons;
		return go;
	}

	/// A diver patrolling the water beyond the bridge in a little ship: a hit on the ship sinks it.
	static GameObject Scuba () {
		GameObject go = Runner ("ScubaGuy", 1, typeof (ScubaEnemy));
		go.rigidbody.useGravity = false;
		GameObject ship = Scenes.Obj ("Ship", go.transform);
		// The ship sits 0.5 below the diver and is 3 by 0.8 by 1.5.
		ship.transform.localPosition = Vector3.down * 0.5f;
		ship.AddComponent<MeshRenderer> ();
		ship.AddComponent<BoxCollider> ().size = new Vector3 (3, 0.8f, 1.5f);
		ship.AddComponent<SinkableShip> ();
		return go;
	}

	/// The young dragon of the medieval level, hovering over the river with a bomb in its claws;
	/// its clips call DisplayTooltip, ThrowFireball and Disappear.
	static void Whelp () {
		WhelpEnemy w = Scenes.Add<WhelpEnemy> ("WhelpMedieval");
		w.transform.position = new Vector3 (10, 14, 40);
		w.MinDistance = 1;
		w.StunDuration = 2;
		w.gameObject.AddComponent<BoxCollider> ().size = Vector3.one * 1.5f;
		w.gameObject.AddComponent<Rigidbody> ().isKinematic = true;
		Animation anim = w.gameObject.AddComponent<Animation> ();
		w.gameObject.AddComponent<PauseAnimations> ();
		foreach (string clip in new[] { "idle", "stun", "attack", "stay" })
			anim.AddClip (new AnimationClip { name = clip, length = clip == "idle" ? 12 : clip == "stay" ? 60 : 1, wrapMode = clip == "idle" ? WrapMode.Loop : WrapMode.Once }, clip);
		// Its hovering clip swoops 9 s in; its stay, on a layer of its own, shows its tip once it is
		// in sight past the level's intro and ends in its leaving.
		anim["idle"].clip.AddEvent (new AnimationEvent { functionName = "ThrowFireball", time = 9 });
		anim["stay"].clip.AddEvent (new AnimationEvent { functionName = "DisplayTooltip", time = 6 });
		anim["stay"].clip.AddEvent (new AnimationEvent { functionName = "Disappear", time = 60 });
		// stay is moved to layer 1 before either Play call. By default Play stops only clips on
		// the same layer, so starting idle on layer 0 afterwards leaves stay running.
		anim["stay"].layer = 1;
		anim.Play ("stay");
		anim.Play ("idle");
		w.StunParticles = Scenes.Add<ParticleSystem> ("Stars", w.transform);
		w.StunParticles.playOnAwake = false;
		w.SmokeParticle = effect;
		w.SoundEmitter = w.gameObject.AddComponent<AudioSource> ();
		w.SpawnSounds = w.HitSounds = w.AttackSounds = w.DeathSounds = Scenes.Clips ("whelp", 2);
		// The whelp's bomb hangs 2.5 below it, in its claws.
		Thrower (w.gameObject, w.SoundEmitter, Vector3.down * 2.5f);
	}

	/// A spy's or a diver's throw_action clip takes a bomb in its hand, then throws it.
	static void Throws (GameObject runner) {
		// The runner's only top-level AudioSource is the soundEmitter Runner added, so throw
		// sounds come from it. The hand is 2.7 up, above the head at 1.8.
		Thrower (runner, runner.GetComponent<AudioSource> (), Vector3.up * 2.7f);
		AnimationClip clip = runner.animation["throw_action"].clip;
		// throw_action is 0.5 s long, so the bomb is taken at 0.1 s and released at 0.35 s, both
		// inside the clip.
		clip.AddEvent (new AnimationEvent { functionName = "actionCreateBomb", time = 0.1f });
		clip.AddEvent (new AnimationEvent { functionName = "actionReleaseBomb", time = 0.35f });
	}

	static BombThrower Thrower (GameObject go, AudioSource emitter, Vector3 hand) {
		BombThrower thrower = go.AddComponent<BombThrower> ();
		thrower.attachPoint = Scenes.Obj ("Hand", go.transform).transform;
		// The hand is a new child at the given local offset.
		thrower.attachPoint.localPosition = hand;
		thrower.SoundEmitter = emitter;
		thrower.ThrowSound = Scenes.Clip ("throw");
		thrower.bombPrefab = bomb;
		return thrower;
	}

	/// The bomb the spies, the divers and the whelp throw. The throw's arc is made for its mass:
	/// it comes down at the cannon.
	static GameObject Bomb () {
		GameObject go = Body ("Bomb", 0.5f);
		// The bomb stays kinematic, carried in the hand, until released.
		go.rigidbody.isKinematic = true;
		go.rigidbody.mass = 0.75f;
		go.AddComponent<AudioSource> ();
		go.AddComponent<EnemyBomb> ().ExplosionSound = Scenes.Clip ("explosion");
		return go;
	}

	static GameObject Limb (string name, Transform parent, BodyPartEnum part, Vector3 position, Vector3 size) {
		var go = new GameObject (name);
		go.tag = "enemy_ragdoll";
		go.transform.parent = parent;
		go.transform.position = position;
		// Each limb is kinematic and tagged enemy_ragdoll, with its BodyPartEnum recorded for
		// hits.
		go.AddComponent<Rigidbody> ().isKinematic = true;
		go.AddComponent<BoxCollider> ().size = size;
		go.AddComponent<RagdollLimbHitRegister> ().bodyPart = part;
		return go;
	}

	/// A power-up's description: queued (uses), timed (duration) or instant. An extra life picked
	/// up is instant (its icon flies to the lives); one bought in the store waits in the queue.
	static GameObject Powerup<T> (string id, int uses = 0, float duration = 0) where T : PowerupBase {
		// The object is named "Powerup " plus the id. For example, small_enemies (0 uses, 10 s) is
		// timed, chicken (1 use) is queued, and money (neither) is instant.
		var go = new GameObject ("Powerup " + id);
		T p = go.AddComponent<T> ();
		p.id = id;
		p.usesLeft = uses;
		p.duration = duration;
		p.DailyTokenTextures = new Texture[0];
		return go;
	}
}
