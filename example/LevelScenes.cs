// The level side of the host's part: the loading scene, the level scene and the prefabs the level
// loads by name or references. The runners walk along -x over the bridge at z = 30 toward the
// target; the cannon stands at the origin and faces +z.
using UnityEngine;

public static class LevelScenes {
	/// Layer of the ground the runners walk on (the scripts' mask 8192).
	const int GroundLayer = 13;

	static GameObject[] runners, powerups, cratePowerups;
	static GameObject effect, sparkles, pickup, crate, anvil;

	public static void Register () {
		Engine.RegisterScene ("Loading", BuildLoading);
		Engine.RegisterScene ("default", BuildLevel);
		Engine.RegisterScene ("pirates", BuildLevel);
		Engine.RegisterScene ("medieval", BuildLevel);
		effect = Engine.Asset (() => Effect ("Effect"));
		sparkles = Engine.Asset (() => Effect ("Sparkles"));
		sparkles.AddComponent<ParticleEmitter> ();
		sparkles.AddComponent<FollowAndRotate> ();
		RegisterCannonballs ();
		anvil = Engine.Asset (() => Body ("Anvil", 0.5f));
		anvil.AddComponent<AudioSource> ();
		anvil.AddComponent<Anvil> ().hitSounds = Scenes.Clips ("anvil", 2);
		pickup = Engine.Asset (Pickup);
		crate = Engine.Asset (Crate);
		runners = Engine.Asset (() => new[] {
			Runner ("NormalEnemy", 1), Runner ("ToughGuy", 2, typeof (ToughEnemy)),
			Runner ("SleepyGuy", 1, typeof (SleepyEnemy)), Runner ("SpyGuy", 1, typeof (SpyEnemy)),
			Runner ("TreasureGuy", 1, typeof (TreasureEnemy)) });
		runners[2].GetComponent<SleepyEnemy> ().zzzPrefab = effect;
		runners[4].GetComponent<TreasureEnemy> ().coinObject = Engine.Asset (() => Body ("Coin", 0.3f));
		powerups = Engine.Asset (() => new[] {
			Powerup<PowerupMoney> ("money"), Powerup<PowerupChicken> ("chicken", 1), Powerup<PowerupBoxingGlove> ("punch", 1),
			Powerup<PowerupExtraLife> ("extra_life", 1), Powerup<PowerupSmallEnemies> ("small_enemies", 0, 10),
			Powerup<PowerupWackyControls> ("wacky_controls", 0, 10) });
		cratePowerups = Engine.Asset (() => new[] {
			Powerup<PowerupAnvilShower> ("anvil", 1), Powerup<PowerupPorcupine> ("porcupine", 1), Powerup<PowerupPiranha> ("piranha", 1),
			Powerup<PowerupKomodo> ("komodo", 1), Powerup<PowerupOneHitFrenzy> ("one_hit_frenzy", 0, 10),
			Powerup<PowerupSmallBalls> ("small_balls", 0, 10), Powerup<PowerupChickenSquad> ("chicken_squad", 1),
			Powerup<PowerupExtraLife> ("extra_life", 1) });
	}

	// ---- the loading scene ----

	static void BuildLoading () {
		GameObject cam = Scenes.Obj ("Loading Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera> ();
		GameObject ui = Scenes.Obj ("Loading UI");
		ui.AddComponent<UI> ();
		GameLoader loader = Scenes.Add<GameLoader> ("Loader", ui.transform);
		LoadingScreen screen = loader.gameObject.AddComponent<LoadingScreen> ();
		screen.toolkit = Scenes.Toolkit ("Loading", ui.transform);
		screen.DimboToolkit = Scenes.Toolkit ("Loading Dimbo", ui.transform);
		screen.DoneLoadingSound = Scenes.Clip ("done_loading");
		loader.LoadingScreenInterface = screen;
		loader.GameObjectsToDestroyAfterLoading = new[] { cam, ui };
	}

	// ---- the level scene ----

	static void BuildLevel () {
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
		hud.pickupIconMoveDuration = hud.pickupIconPostMoveDuration = 0.5f;
		hud.pickupIconRestDuration = hud.pickupIconFadeDuration = 0.3f;
		hud.pickupTimerFlashDuration = 0.4f;
		hud.ButtonSound = Scenes.Clip ("button");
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
		over.GameOverSound = over.PointCountingSound = over.PlayButtonSound = over.MenuButtonSound = over.ButtonSound = Scenes.Clip ("game_over");
		over.MissionsScreen = screens.missions;

		Scenes.Add<AchievementControl> ("AchievementControl").achievementTray = screens.achievementTray;
		Scenes.Add<Kongregate> ("Kongregate");
		Scenes.Add<PowerUpControl> ("PowerUpControl");
		Scenes.Add<LevelHacks> ("LevelHacks").anvilObject = anvil;

		GameObject camera = Scenes.Obj ("Main Camera");
		camera.tag = "MainCamera";
		Camera cam = camera.AddComponent<Camera> ();
		camera.transform.position = new Vector3 (0, 6, -10);
		camera.transform.rotation = Quaternion.Euler (10, 0, 0);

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
		cannon.cannonInfoTextAsset = (TextAsset)Resources.Load ("cannon_info", typeof (TextAsset));
		cannon.Chrome = cannon.Ballista = cannon.Circus = cannon.EightBit = cannon.Gold = cannon.Pink = cannon.Potato = cannon.Skull
			= cannon.SpaceJockey = cannon.Stealth = cannon.SteelFlame = cannon.Tesla = cannon.Triple = cannon.Military
			= cannon.Paintball = cannon.Ice = cannon.UpgradedCannonSound = Scenes.Clip ("shot");

		// The bridge: planks the BridgeCreator builds between its ends, over a deck they rest on.
		BridgeCreator bridge = Scenes.Add<BridgeCreator> ("Bridge");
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
		GameObject deck = Scenes.Obj ("BridgeDeck");
		deck.layer = GroundLayer;
		BoxCollider deckBox = deck.AddComponent<BoxCollider> ();
		deckBox.center = new Vector3 (0, -0.5f, 30);
		deckBox.size = new Vector3 (90, 0.5f, 4);
		GameObject water = Scenes.Obj ("Water");
		water.tag = "water";
		water.transform.position = new Vector3 (0, -6, 30);
		BoxCollider waterBox = water.AddComponent<BoxCollider> ();
		waterBox.isTrigger = true;
		waterBox.size = new Vector3 (200, 1, 200);

		Transform target = Scenes.Obj ("TargetWaypoint").transform;
		target.position = new Vector3 (-40, 0, 30);
		GameObject trigger = Scenes.Obj ("Target");
		trigger.tag = "enemy_target";
		trigger.transform.position = new Vector3 (-34, 1, 30);
		BoxCollider triggerBox = trigger.AddComponent<BoxCollider> ();
		triggerBox.isTrigger = true;
		triggerBox.size = new Vector3 (2, 6, 10);

		WaveController waves = Scenes.Add<WaveController> ("WaveController");
		waves.transform.position = new Vector3 (38, 3, 30);
		waves.transform.rotation = Quaternion.Euler (0, -90, 0);
		waves.enemyPrefabs = runners;
		waves.waves = new[] { Wave (3, 6, 0), Wave (5, 10, 0, 1), Wave (6, 12, 0, 1, 2), Wave (8, 14, 0, 1, 2, 3, 4) };
		waves.bridge = bridge;
		waves.targetWaypoint = target;
		waves.numIntroEnemies = 2;
		waves.initialDelay = 1;
		waves.interwaveDelay = 2;
		waves.GoSound = waves.WaveCompleteSound = Scenes.Clip ("go");

		Scenes.Add<EnemySpawnArea> ("EnemySpawnArea", waves.transform).spawnAreaWidth = 4;
		Area ("ParachuteEnemySpawn", new Vector3 (10, 20, 30));
		Area ("WaterEnemySpawn", new Vector3 (38, -6, 30));
		GameObject paths = Scenes.Obj ("JetpackPaths");
		PathContainer container = paths.AddComponent<PathContainer> ();
		container.Paths = new[] { new PathContainer.EnemyPath { Points = new[] {
			Point ("JetpackPoint0", paths.transform, new Vector3 (38, 8, 30)), Point ("JetpackPoint1", paths.transform, new Vector3 (0, 6, 30)),
			Point ("JetpackPoint2", paths.transform, new Vector3 (-38, 4, 30)) } } };
		Scenes.Add<WaypointContainer> ("Waypoints");
		Scenes.Obj ("BoxingGloveSpawn").transform.position = new Vector3 (0, 2, 30);
		Scenes.Obj ("AirstrikeCenter").transform.position = new Vector3 (0, 30, 30);
		PowerupSpawnerScript spawner = Scenes.Add<PowerupSpawnerScript> ("PowerupSpawner");
		spawner.transform.position = new Vector3 (0, 0, 20);
		spawner.spawnAreaWidth = 12;
		spawner.spawnInterval = 60;
		spawner.powerupObject = pickup;
		spawner.anvilObject = anvil;
		CrateSpawnerScript crates = Scenes.Add<CrateSpawnerScript> ("CrateSpawner");
		crates.tag = "crateSpawner";
		crates.transform.position = new Vector3 (0, 40, 24);
		crates.spawnAreaWidth = 12;
		crates.spawnInterval = 25;
		crates.crateObject = crate;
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
		control.cheatPowerups = new GameObject[0];
		control.dailyTokenPowerup = Engine.Asset (() => Powerup<PowerupDailyToken> ("dailyToken"));
		control.OneHitFrenzyTrail = control.OneHitPowerupPickup = control.gravityEffects = effect;
		control.OneHitPickupSpawn = GameObject.Find ("OneHitPickupSpawn").transform;
		control.OneHitOverlay = Scenes.Obj ("RageOverlay", camera.transform);
		control.highPerformanceObjects = new GameObject[0];
		control.extraLifeSound = control.punchSound = control.piranhaSound = control.lastResortSound = Scenes.Clip ("powerup");
		ScoreControl score = ui.AddComponent<ScoreControl> ();
		score.maximumCombo = 10;
		score.powerupScoreBonus = 200;
		ui.AddComponent<BulletTimeControl> ().dingSound = Scenes.Clip ("ding");
		MusicControl music = ui.AddComponent<MusicControl> ();
		music.GameMusicAudioSource = Scenes.Obj ("Music", ui.transform).AddComponent<AudioSource> ();
		music.IngameStoreMusicAudioSource = Scenes.Obj ("StoreMusic", ui.transform).AddComponent<AudioSource> ();
		music.arcadeMusic = music.survivalMusic = Scenes.Clip ("music");

		Tutorial tutorial = Scenes.Add<Tutorial> ("Tutorial", ui.transform);
		tutorial.toolkit = Scenes.Toolkit ("Tutorial", tutorial.transform);
		tutorial.DimboToolkit = Scenes.Toolkit ("Tutorial Dimbo", tutorial.transform);
		tutorial.waveController = waves;
		tutorial.ButtonSound = hud.ButtonSound;
		Scenes.Add<TutorialControl> ("TutorialControl").tutorialInterface = tutorial;

		CameraCutscene cutscene = Scenes.Add<CameraCutscene> ("CameraCutscene");
		cutscene.transform.position = new Vector3 (0, 20, -30);
		cutscene.transform.rotation = Quaternion.Euler (30, 0, 0);
		cutscene.animCamera = cam;
		cutscene.animationDuration = 2;
		cutscene.preAnimDelay = cutscene.postAnimDelay = 0.5f;
		cutscene.initialFov = 40;
		cutscene.initialPoint = cutscene.transform;
		cutscene.hud = hud;
	}

	/// A tank beyond the bridge with the target that makes it fire at the runners.
	static TankTrigger Tank (float x) {
		Tank tank = Scenes.Add<Tank> ("Tank");
		tank.transform.position = new Vector3 (x, 0, 45);
		tank.gameObject.AddComponent<AudioSource> ();
		tank.gameObject.AddComponent<Animation> ();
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

	static WaveController.WaveInfo Wave (int runners, float duration, params int[] kinds) {
		var enemies = new WaveController.EnemySpawnInfo[kinds.Length];
		for (int i = 0; i < kinds.Length; i++)
			enemies[i] = new WaveController.EnemySpawnInfo { gameObject = kinds[i], maxInHistory = 6 };
		return new WaveController.WaveInfo { numSpawnedEnemies = runners, waveDuration = duration, curveExponent = 1.2f, enemies = enemies };
	}

	static void Area (string name, Vector3 position) {
		EnemySpawnArea area = Scenes.Add<EnemySpawnArea> (name);
		area.transform.position = position;
		area.spawnAreaWidth = 10;
	}

	static Transform Point (string name, Transform parent, Vector3 position) {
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

	/// A floating power-up pickup; RandomizePowerup draws what it holds.
	static GameObject Pickup () {
		var go = new GameObject ("Powerup");
		go.AddComponent<MeshRenderer> ();
		go.AddComponent<MeshFilter> ();
		go.AddComponent<MeshCollider> ();
		go.AddComponent<AudioSource> ();
		go.AddComponent<Rigidbody> ().useGravity = false;
		PowerupScript p = go.AddComponent<PowerupScript> ();
		p.target_y = 8;
		p.pickup_effect = p.smokePrefab = effect;
		p.duration = 12;
		p.spinSpeed = 2;
		p.disappearDelay = 1;
		p.pickupSound = p.slotsFullSound = Scenes.Clip ("pickup");
		p.DefaultMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
		p.DefaultMesh.RecalculateBounds ();
		PowerupSparkleHelper helper = go.AddComponent<PowerupSparkleHelper> ();
		helper.sparklesPrefab = helper.alternativeSparklesPrefab = sparkles;
		go.AddComponent<RandomizePowerup> ();
		return go;
	}

	/// A crate coming down on its parachute (the drag stands for the parachute's pull).
	static GameObject Crate () {
		var go = new GameObject ("Crate");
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
		c.parachute.localPosition = Vector3.up * 3;
		c.parachute.gameObject.AddComponent<Rigidbody> ().isKinematic = true;
		return go;
	}

	/// Registers the cannonball of every cannon in cannon_info, with the special scripts some use,
	/// and the effects that upgraded shots load by path.
	static void RegisterCannonballs () {
		var db = new CannonInfoDb ((TextAsset)Resources.Load ("cannon_info", typeof (TextAsset)));
		foreach (CannonInfo info in db.items.Values) {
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
		GameObject go = Body (path, 0.5f);
		go.tag = "cannonball";
		go.AddComponent<AudioSource> ();
		CannonballScript ball = go.AddComponent<CannonballScript> ();
		ball.collisionSound = Scenes.Clip ("ball_hit");
		ball.smokeParticle = effect;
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
		capsule.height = 0.8f;
		capsule.center = new Vector3 (0, 0.4f, 0);
		Animation anim = go.AddComponent<Animation> ();
		foreach (string clip in new[] { "walk", "victory", "sleep", "dizzy", "throw_action" })
			anim.AddClip (new AnimationClip { name = clip, length = clip == "walk" ? 1 : 0.5f, wrapMode = clip == "walk" ? WrapMode.Loop : WrapMode.Once }, clip);
		GameObject pelvis = Limb ("Bip01 Pelvis", go.transform, BodyPartEnum.BODY, new Vector3 (0, 1.2f, 0), new Vector3 (0.8f, 0.6f, 0.5f));
		Limb ("Bip01_head01", pelvis.transform, BodyPartEnum.HEAD, new Vector3 (0, 1.8f, 0), Vector3.one * 0.5f);
		EnemyScript e = go.AddComponent<EnemyScript> ();
		e.speed = 5;
		e.acceleration = 1;
		e.anim_speed_factor = 0.3f;
		e.disappearAfterVictoryTime = 2;
		e.maxFlyingTime = 3;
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
		foreach (System.Type kind in kinds) go.AddComponent (kind);
		return go;
	}

	static GameObject Limb (string name, Transform parent, BodyPartEnum part, Vector3 position, Vector3 size) {
		var go = new GameObject (name);
		go.tag = "enemy_ragdoll";
		go.transform.parent = parent;
		go.transform.position = position;
		go.AddComponent<Rigidbody> ().isKinematic = true;
		go.AddComponent<BoxCollider> ().size = size;
		go.AddComponent<RagdollLimbHitRegister> ().bodyPart = part;
		return go;
	}

	/// A power-up's description: queued (uses), timed (duration) or instant.
	static GameObject Powerup<T> (string id, int uses = 0, float duration = 0) where T : PowerupBase {
		var go = new GameObject ("Powerup " + id);
		T p = go.AddComponent<T> ();
		p.id = id;
		p.usesLeft = uses;
		p.duration = duration;
		p.DailyTokenTextures = new Texture[0];
		return go;
	}
}
