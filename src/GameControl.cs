using System;
using System.Collections;

using UnityEngine;


public class GameControl : MonoBehaviour {
	
	//	exposed publics	
	public static int MAX_POWERUP_SLOTS = 5;
	
	public int statsCoinsSpent = 0;		//used for the description of the Hull achievements 

	public static GameControl instance = null;
	
	public  int Shots { get; set; }
	public int Hits   { get; set; }
	public int Kills  { get; set; }
	public  int Coins  { get; set; }
	
	public int lives {
		get { return _lives; }
	}
	
	private int _lives;

	
	public int initialLives = 3;
	
	public int wave = 0;
	
	//event 
	public event Action<WaveController.WaveInfo> OnWaveStart {
		add    { waveController.OnWaveStart += value;  }
		remove { waveController.OnWaveStart -= value; }
	}
	
	public event Action<WaveController.WaveInfo> OnWaveFinished {
		add    { waveController.OnWaveFinished += value;  }
		remove { waveController.OnWaveFinished -= value; }
	}
	
	
	[NonSerialized]
	public PowerupBase[]  powerupQueue;
	
	
	private PowerupBase currentTimedPowerup = null;
	
	private int cannonAmmo; //How much ammo we have left
	
	
	//used for having a cannon with ammo that regenerates automatically 
	public int maxCannonAmmo = 3; //How much ammo the cannon can have
	public float ammoRechargeDelay = 1.0f;
	
	public float maxFireRate = 0.1f;  //How quick the player can fire (seconds inbetween shots)
	
	private float lastShotFiredTime;
	
	
	public int tutorial = 0;
	
	public Camera mainCamera;
	
	public CannonScript cannon;
	
	[NonSerialized]
	public HudScript hud;
	
	public GameOverScreen gameOverScreen;
	
	public WaveController waveController;
	
	public IngameStoreScreen IngameStoreScreen;
	public NotEnoughCoinsScreen NotEnoughCoinsScreen;
    public UpgradeCannonScreen UpgradeCannonScreen;
	
	private GameOptions options = GameOptions.Get();
	
	//new draw algorithm
	public int moneyPowerups = 0; //how many we've given out
	public GameObject[] powerupList;
	public GameObject[] cratePowerupList;
	
	public GameObject[] cheatPowerups;
	private static KeyCode[]  cheatPowerupKeys = {KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0};
	
	public GameObject dailyTokenPowerup;
	
	// oh noes variables
	[NonSerialized]
	public bool OneHitFrenzy = false;
	public GameObject OneHitFrenzyTrail;
	public GameObject OneHitPowerupPickup;
	public Transform OneHitPickupSpawn;
	public GameObject OneHitOverlay;
	
	[NonSerialized]
	public bool smallEnemies = false;
	
	
	[NonSerialized]
	public int AliveEnemies = 0;
	
	[NonSerialized]
	public bool doubleCoinsPowerup = false;
	
	//small stuff
	
	//if a cow gets past, you lose a life!
	public void EnemyCrossed(){
		DeductLife();
		
	}
	
	//this coroutine recharges the player's cannon ammo
	IEnumerator ammoRecharger() {
		while(true) {
			if(cannonAmmo < maxCannonAmmo) {
				yield return new WaitForSeconds(Mathf.Max(1f - (waveController.currentWave / 50f), 0f));
				
				cannonAmmo += 1;
				
				// The second round for paintball is added only while still under the maximum, so
				// ammo never goes past maxCannonAmmo.
				if(cannonAmmo < maxCannonAmmo) {
					
					if(StoreInfo.Get().equippedCannon == "paintball"){
						//2 bullets at a time for paintball
						cannonAmmo += 1;
					}
				}
	        } else {
	        	// At full ammo it waits one frame instead of spinning without yielding.
	        	yield return StartCoroutine(Clk.WaitFrame());
	        }
		}
	}
	
	public void Awake () {
		// Restores the saved queue before Start runs; a null id from StoreInfo leaves the slot
		// empty.
		powerupQueue = new PowerupBase[MAX_POWERUP_SLOTS];
		
		for (int i = 0; i < powerupQueue.Length; i++) {
			string pup = StoreInfo.Get().GetPowerupQueue(i);
			
			if (pup == null) {
				powerupQueue[i] = null;
			} else {
				powerupQueue[i] = ((GameObject) Instantiate(GetPowerupById(pup))).GetComponent<PowerupBase>();
			}
		}
		
		hud = GetComponent<HudScript>();
	}
		
	public void Start () {
		tutorial = 0;
		Shots = 0;
		Hits = 0;
		Kills = 0;
		Coins = 0;
		
		statsCoinsSpent = 0;
		
		
		AchievementControl.instance.OnGameStarted();
		MissionsControl.Instance.OnGameStarted();
		
		cannonAmmo = maxCannonAmmo;
		
		ResetLives();
		// The second-chance price starts at 1 for every game.
		_lastResortCost = 1;
		
		StartCoroutine(ammoRecharger());
	}
	
	
	public void ResetLives() {
		_lives = initialLives;
		hud.UpdateLives(lives);
	}
	
	//when a cow crosses the finish line
	public void DeductLife () {
		// Guarding on lives above zero keeps several enemies crossing in one frame from starting
		// the end sequence more than once.
		if (lives > 0) {
			_lives--;
			MissionsControl.Instance.OnLostLife();
			hud.UpdateLives(lives);
			if (lives == 0) {
				//if the cursor was locked, free it up
				Screen.lockCursor = false;
				StartCoroutine(EndGameWithLastResort());
			}
		}
	}

    /// <summary>
    /// Price of the next second chance, reset to 1 by Start and doubled after each use, so the
    /// offers in one game cost 1, 2, 4 and so on.
    /// </summary>
    private int _lastResortCost;

	/// <summary>
	/// Before game over, offers a paid extra life for three seconds if the stored balance covers
	/// the cost; otherwise ends the game at once.
	/// </summary>
	public IEnumerator EndGameWithLastResort()
	{
		if(StoreInfo.Get().lastResortPowerupBalance < _lastResortCost)
		{
			EndGame();
			yield break;
		}
			
		// Touches go only to the offer toolkits while it is shown and are released on both exits.
		UIToolkit.BlockTouches(new UIToolkit[] { hud.LastResortToolkit, hud.LastResortDimboToolkit });
		PauseControl.instance.PauseGame();
		
		bool running = true;
		bool saveRequested = false;
		
		hud.LastResortCounter.text = StoreInfo.Get().lastResortPowerupBalance.ToString();
		hud.LastResortCounter.updateText();
		
		// The old handlers are cleared first so that a repeated offer does not stack closures from
		// an earlier game or offer.
		hud.LastResortCloseButton.onActivateClear();
		hud.LastResortCloseButton.onActivate += (JiggleButton button) => 
		{
			running = false;
		};
		
		hud.LastResortSaveButton.onActivateClear();
		hud.LastResortSaveButton.onActivate += (JiggleButton button) => 
		{
			saveRequested = true;
		};
		
		
		hud.LastResortCost.text = _lastResortCost.ToString();
		hud.LastResortCost.updateText();
		
		hud.LastResortToolkit.renderer.enabled = hud.LastResortToolkit.enabled = hud.LastResortDimboToolkit.renderer.enabled = hud.LastResortDimboToolkit.enabled = true;
		
		
		
		// Real time is used because the game is paused during the offer and scaled time would not
		// advance.
		float startTime = Time.realtimeSinceStartup;
		
		while(running && Time.realtimeSinceStartup - startTime < 3.0f)
		{
			if(saveRequested)
			{
				hud.LastResortToolkit.renderer.enabled = hud.LastResortToolkit.enabled = hud.LastResortDimboToolkit.renderer.enabled = hud.LastResortDimboToolkit.enabled = false;
				PauseControl.instance.UnpauseGame();
				UIToolkit.ReleaseTouches();
				StoreInfo.Get().lastResortPowerupBalance -= _lastResortCost;
				
				_lives++;
				hud.UpdateLives(lives);
				
				// Doubling happens after the charge, so this use paid the old price.
				_lastResortCost *= 2;
				
				// Destroy nearby enemies, so they don't mess with our next wave
				var aliveEnemies = GameObject.FindGameObjectsWithTag("alive_enemy");
				
				foreach(var enemy in aliveEnemies)
				{
					var enemyScript = enemy.GetComponent<EnemyBase>();
					
					if(enemyScript != null)
					{
						enemyScript.die(false);
					}
				}
				
				GetComponent<AudioSource>().PlayOneShot(lastResortSound);
				
				yield break;
			}
			else
			{
				// Fraction of the three seconds left; 1.5 s in gives 0.5, so the bar is clipped to
				// half its width.
				float width = 1.0f - (Time.realtimeSinceStartup - startTime) / 3.0f;
				hud.LastResortProgressBar.clipToRect(new Rect(hud.LastResortProgressBar.globalPosition.x, hud.LastResortProgressBar.globalPosition.y, hud.LastResortProgressBar.width * width, hud.LastResortProgressBar.height), true);
				
				yield return null;	
			}
		}
		
		hud.LastResortToolkit.renderer.enabled = hud.LastResortToolkit.enabled = hud.LastResortDimboToolkit.renderer.enabled = hud.LastResortDimboToolkit.enabled = false;
		PauseControl.instance.UnpauseGame();
		UIToolkit.ReleaseTouches();
		
		EndGame();
	}
	//gameover
	public void EndGame() {
		
		// Stops spawning and clears StartGame so Update ignores firing input from here on.
		blockSpawn = true;
		options.StartGame = false;
		
		AchievementControl.instance.OnGameEnded();
		MissionsControl.Instance.OnGameEnded();
		
		StartCoroutine(gameOver());
	}
	
	public void ExtraLife() {
		if (lives < maximumLives) {
			_lives++;
			hud.UpdateLives(lives);
		}
	}
	public int maximumLives = 99;
	
	/// <summary>
	/// The three seconds pass while unpaused, then the game is paused before the bonuses and the
	/// game over screen.
	/// </summary>
	private IEnumerator gameOver() {
		hud.Visible = false;
		yield return new WaitForSeconds(3);
		PauseControl.instance.PauseGame();
		ScoreControl.instance.AwardRoundEndBonuses();
		gameOverScreen.Show();
	}
	
	public void HideHud () {
		hud.Visible = false;
	}
	
	public void ShowHud () {
		hud.Visible = true;
		if (tutorial == 1) {
			hud.crosshair.visible = false;
			tutorial = 0;
		}
	}

	public bool blockSpawn = false;
	
	[NonSerialized]
	public bool AllCurrentWaveEnemiesSpawned = false;
	
	public void Shoot() {
		
		if(PauseControl.instance.gamePaused)
			return;
		
		//this is done here because if it's done on the cannon itself the launch might be
		//missed due to there being no ammo
		if (cannonAmmo > 0 && lastShotFiredTime + maxFireRate < Time.time) {
			AchievementControl.instance.OnCannonFired();
			cannon.Fire();
			cannonAmmo--;
			lastShotFiredTime = Time.time;
		}
	}
	
	//Called when the player wants to use the powerup slot that is in the rightmost position
	public void ShootPowerup() {
		
		if(PauseControl.instance.gamePaused)
			return;
		
		// Slot 0 is always the powerup fired next; an empty slot does nothing.
		if (powerupQueue[0] != null) {
			PowerUpControl.instance.NotifyPowerupUsage(powerupQueue[0]);
			
			if(powerupQueue[0].id == "extra_life"){
				GetComponent<AudioSource>().PlayOneShot(extraLifeSound);
			}
			
			if(powerupQueue[0].id == "punch"){
				GetComponent<AudioSource>().PlayOneShot(punchSound);
			}
			
			if(powerupQueue[0].id == "piranha"){
				GetComponent<AudioSource>().PlayOneShot(piranhaSound);
			}
			
			TutorialControl.instance.OnPowerUpShot();
			
			// Lets always notify the interested stuff that we used a powerup
			MissionsControl.Instance.OnPowerupUsed(powerupQueue[0].id);
			AchievementControl.instance.OnPowerupUsed(powerupQueue[0].id);
			
			Vector3    launchPos = cannon.GetLaunchPos();
			Quaternion launchAngle = cannon.transform.rotation;

			// doShoot may return a template to launch; a copy is launched and a chicken copy keeps
			// the template's Squad.
			GameObject self = powerupQueue[0].doShoot(launchPos, launchAngle);
			
			if(self != null) {
		        GameObject childToLaunch = Instantiate(self) as GameObject;
		        if(self.GetComponent<ChickenScript>() != null){
		        	childToLaunch.GetComponent<ChickenScript>().Squad = self.GetComponent<ChickenScript>().Squad;
		        }
				cannon.LaunchObject(childToLaunch);
			}
		}
	}
	
	//random powerup it'll draw
	public GameObject GetRandomPowerup() {
		
		// The sixth call and every sixth after it gives a special draw, which resets the counter;
		// every other call gives powerupList[0].
		if(++moneyPowerups > 5){
			moneyPowerups = 0;
			
			if(MissionsControl.Instance.HasDailyMissionAvailable && UnityEngine.Random.value < 0.5f)
			{
				return dailyTokenPowerup;
			}
			
			//Here's what actually determines the pseudo random powerup.... We can change it to someting simple
			//just to push out other powerups
			return powerupList[UnityEngine.Random.Range(1, 4)];
		}else{
			return powerupList[0];
		}
	}
	
	//crate powerups
	public GameObject GetRandomCratePowerup() 
	{
		// The eight weights add up to 1 and must line up with cratePowerupList by index.
		float[] odds = { 0.2f, 0.1f, 0.15f, 0.1f, 0.2f, 0.2f, 0.025f, 0.025f };
		
		int chosenPowerupIndex = RandFuncs.Sample(odds);
		
		return cratePowerupList[chosenPowerupIndex];
	}
	
	/// <summary>
	/// powerupList is searched before cratePowerupList, so an id found in both comes from the
	/// first. Returns null for an unknown id.
	/// </summary>
	public GameObject GetPowerupById(string id) {
		foreach(GameObject p in powerupList) {
			PowerupBase pb = p.GetComponent<PowerupBase>();
			if (pb.id == id) {
				return p;
			}
		}
		
		foreach(GameObject p in cratePowerupList) {
			PowerupBase pb = p.GetComponent<PowerupBase>();
			if (pb.id == id) {
				return p;
			}
		}
		
		return null;
	}
	
	//used when the powerup timer runs out
	public void PowerupRanOut() {
		//make the current powerup go away, and then
		//shift ALL the powerups down a spot, then add a nullpointer in at queue 5
		Destroy(powerupQueue[0].gameObject);
		// Moves every slot one place toward the front and empties the last, so the order is kept.
		for (int i = 1; i < powerupQueue.Length; i++) {
			powerupQueue[i-1] = powerupQueue[i];
		}
		
		powerupQueue[powerupQueue.Length-1] = null;
		hud.UpdatePowerups(powerupQueue);
		PersistPowerups();
	}
	
	public int UsedPowerupSlots() {
		// Counts up to the last filled slot, so gaps before it count as used.
		for (int i = powerupQueue.Length-1; i >= 0; i--) {
			if (powerupQueue[i] != null) {
				return i+1;
			}
		}
		return 0;
	}
	
	private Vector2 determineTargetPickupIconPosition(PowerupBase powerup ) {
		var devDensity = UIRelative.pixelDensityMultiplier();
		
		if (powerup.id == "money") {
			return new Vector2(57, 32) * devDensity;
		} else if (powerup.id == "extra_life") {
			return new Vector2(57, 70) * devDensity;
		} else if (powerup.usesLeft > 0) {
			//it's a queued powerup
			return new Vector2(Screen.width - 118 * devDensity, 32 * devDensity);
		} else if (powerup.duration > 0){
			//it's a timed powerup
			return new Vector2(Screen.width / 2, Screen.height - (45 * devDensity ));
		} else {
			//it's an instantly collected powerup
			return new Vector2(Screen.width / 2, Screen.height / 2);
		}
	}

	//returns false if the powerup could not be queued because the queue was full
	public bool PowerupCollected ( GameObject powerupInfo, GameObject pickupObject) {
		PowerupBase powerup = powerupInfo.GetComponent<PowerupBase>();
		bool powerupQueueFull = true;
		
		// The queue counts as full unless an empty slot turns up within the first
		// availablePowerupSlots entries.
		if (powerup.usesLeft > 0) {
			//count the number of queue slots currently being used
			int i = 1;
			foreach (PowerupBase pup in powerupQueue) {
				if (pup == null) {
					powerupQueueFull = false;
					break;
				} else {
					if (i >= StoreInfo.Get().availablePowerupSlots)
						break;
					i++;
				}
			}
		}

		Vector3 powerupPos = mainCamera.WorldToScreenPoint(pickupObject.transform.position);
		Vector2 startPos = powerupPos;
		//modifier to make the icon come from higher up, because it goes too low otherwise.
		startPos.y *= 0.8f;
		
		var targetPos = determineTargetPickupIconPosition(powerup);
		
		// No flying icon is shown for a timed powerup, because its own pickup display is started
		// below.
		if (powerup.duration <= 0 || powerupQueueFull == false) {
			StartCoroutine(hud.DisplayPickupIconCo(powerup.id, startPos, targetPos, true));
		}

		if (powerup.usesLeft > 0) {
			int index = 0;
			// Index stops at the first empty slot, capped by availablePowerupSlots - 1 and by the
			// last array slot.
			for (; index < powerupQueue.Length - 1; index++) {
				//find the first empty slot
				if (powerupQueue[index] == null)
					break;

				//wop it up there
				if (index >= StoreInfo.Get().availablePowerupSlots - 1)
					break;
			}

			//create a copy
			if (!powerupQueueFull) {
				GameObject powerupCopy = ((GameObject) Instantiate(powerupInfo));
				powerupQueue[index] = powerupCopy.GetComponent<PowerupBase>();
				powerupQueue[index].onAcquire();
			}

			hud.UpdatePowerups(powerupQueue);

		} else if (powerup.duration > 0) {
			//timed powerup.  Cancel any currently existing timed powerup

			//if there is a powerup active, run its timeout event first
			if (currentTimedPowerup != null) {
				powerupTimedOut();
			}
			GameObject powerupCopy = ((GameObject) Instantiate(powerupInfo));
			PowerupBase puInfo = powerupCopy.GetComponent<PowerupBase>();
			puInfo.onAcquire();
			
			StartCoroutine(timedPowerupCoroutine(puInfo) );
			StartCoroutine(hud.DisplayTimedPickupCo(powerup.id, startPos, targetPos, puInfo));
		} else {
			powerup.onAcquire();
		}
		
		PersistPowerups();
		
		// False only for a queued powerup that found no free slot; timed and instant powerups
		// always return true.
		return (!powerupQueueFull || powerup.usesLeft <= 0);
	}
	
	//powerup used when this is run
	private void powerupTimedOut() {
		currentTimedPowerup.onTimeout();
		Destroy(currentTimedPowerup.gameObject);
		currentTimedPowerup = null;
	}
	
	//timed powerup running
	private IEnumerator timedPowerupCoroutine(PowerupBase powerup) {
		currentTimedPowerup = powerup;
		powerup.timeLeft = powerup.duration;
		
		// The loop also ends once another powerup has replaced this one, and in that case it does
		// not time out again.
		while (currentTimedPowerup == powerup && powerup.timeLeft > 0) {
			yield return StartCoroutine(Clk.WaitFrame());
			powerup.timeLeft -= Time.deltaTime;
		}
		
		if (currentTimedPowerup == powerup) {
			powerupTimedOut();
		}
	}
	
	
	
	private void OnUnpauseGame(){
		// Moves the last shot forward by the pause length so the pause does not count toward the
		// fire rate delay.
		lastShotFiredTime += PauseControl.instance.pauseDuration;
	}
	
	public void PersistPowerups(){
		//Here's where we save the current queue
		for (int i = 0; i < powerupQueue.Length; i++)
		{
			StoreInfo.Get().SetPowerupQueue(i, (powerupQueue[i] == null) ? null : powerupQueue[i].id);
		}
	}
	
	public GameObject gravityEffects;
	
	
	public GameObject[] highPerformanceObjects;
	
	public AudioClip extraLifeSound;
	public AudioClip punchSound;
	public AudioClip piranhaSound;
	public AudioClip lastResortSound;
	
	
	//unity method
	void Update () {
		
		//unity event, just listening for pauses and user input for shooting powerups
		if(options.StartGame){
			if (Input.GetMouseButtonDown(0)) {
				Shoot();
			}
			
			if (Input.GetMouseButtonDown(1)) {
				ShootPowerup();
			}

            if (Input.GetKeyDown(KeyCode.Space)) {
				Shoot();
			}
			
			if (Input.GetKeyDown(KeyCode.Return)) {
				ShootPowerup();
			}
			
			
			// When pausing is disabled, return skips the rest of Update, including the number-key
			// powerups.
			// The pause screen closes itself on P or Escape, so only an unpaused game opens it here.
			if ((Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape)) && !PauseControl.instance.gamePaused) {
				if(hud.pauseEnabled == false) {
					return;
				}
				
				PauseControl.instance.TogglePause();
				hud.StartCoroutine(hud.MissionsScreen.Show(true));
				
				
				Screen.lockCursor = false;
				
			}
		}
		
		// Number keys 1 to 9 and 0 give the cheat powerup at the same index; entries past ten have
		// no key.
		for (int i = 0; i < cheatPowerups.Length; i += 1) {
			if (cheatPowerups[i] != null) {
				if (Input.GetKeyDown(cheatPowerupKeys[i])) {
					PowerupCollected(cheatPowerups[i], cannon.gameObject);
				}
			}
		}
	}
	
	void OnEnable(){
		instance = this;
	}
	
	void OnDisable(){
		instance = null;
	}
}
