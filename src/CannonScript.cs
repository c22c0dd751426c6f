/*
 * Sets up and drives the player's cannon. ReinitCannon loads the equipped cannon's mesh, looping
 * sound, cannonball prefabs and materials into a shared object pool. Update turns mouse or key
 * input into a clamped aim and adds the eased recoil and shake offsets that DoRecoil and DoShaking
 * start. Fire decides whether a shot is upgraded, plays the model's kick and sound, then takes one
 * or three balls from the pool and hands each to LaunchObject. Awake loads the static cannon
 * database before ReinitCannon first reads it, so both ReinitCannon and Fire depend on Awake
 * having run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CannonScript : MonoBehaviour {

	/// <summary>
	/// Distance along the cannon's forward axis from its pivot to where balls appear; see
	/// GetLaunchPos.
	/// </summary>
	public float launch_offset;
	private GameObject cannonball;
	/// <summary>
	/// Number of balls given to the pool by its first Initialize; later ReinitCannon calls only
	/// Reset the pool.
	/// </summary>
	public int poolSize;
	/// <summary>
	/// Applied as a VelocityChange, so it is the launch speed added to each ball regardless of its
	/// mass.
	/// </summary>
	public float launch_force = 720f;
	public float movementSpeed;
	private ObjectPool cannonballPool;
	public HudScript hud;
	
	/// <summary>
	/// Aim sensitivity multiplier, reassigned in Update from the options as 4, 6 or 8.
	/// </summary>
	public int sensibilidade;
	
	private GameOptions options = GameOptions.Get();
	
	/// <summary>
	/// Recoil easing progress from 0 to 1; at 1 no recoil is applied, and DoRecoil resets it to 0.
	/// </summary>
	private float recoilTime = 1.0f;
	private Vector2 recoilRot;
	
	public float recoilIntensity = 5.0f;
	public float randomRecoilIntensity = 1.0f;
	
	private float shakeIntensity;
	/// <summary>
	/// Same scheme as recoilTime, for the offset set by DoShaking.
	/// </summary>
	private float shakeTime = 1.0f;
	private Vector2 shakeDir;

	/// <summary>
	/// Yaw is kept within plus or minus this many degrees, after Update converts it to a signed
	/// angle.
	/// </summary>
	public float YAngleLimit;
	/// <summary>
	/// Pitch bounds in signed degrees from -180 to 180, matching the conversion in Update.
	/// </summary>
	public float XAngleLowerLimit;
	public float XAngleUpperLimit;
	
	public bool isSleepy;

	// Cannon sounds
	public AudioClip Ballista;
	public AudioClip Chrome;
	public AudioClip Circus;
	public AudioClip EightBit;
	public AudioClip Gold;
	public AudioClip Pink;
	public AudioClip Potato;
	public AudioClip Skull;
	public AudioClip SpaceJockey;
	public AudioClip Stealth;
	public AudioClip SteelFlame;
	public AudioClip Tesla;
	public AudioClip Triple;
	public AudioClip Military;
	public AudioClip Paintball;
	public AudioClip Ice;
	
	public AudioSource LoopingSoundSource;
	public AudioClip LoopLava;
	public AudioClip LoopSteampunk;
	public AudioClip LoopSteelFlame;
	
	public AudioClip UpgradedCannonSound;
	
	private GameObject cannon_mesh;
	
	[System.NonSerialized]
	public bool WackyControls;
	
	[System.NonSerialized]
	public bool SmallBalls;
	
	[System.NonSerialized]
	public int NumControlSlowers = 0;
	
	[System.NonSerialized]
	public GameObject SleepyOverlay;
	
	public TextAsset cannonInfoTextAsset;
	
	/// <summary>
	/// Shared by all instances and parsed from cannonInfoTextAsset only by the first Awake.
	/// </summary>
	public static CannonInfoDb cannonInfoDb = null;
	
	/// <summary>
	/// The cannon id and upgrade level last applied; ReinitCannon compares against these to skip
	/// reloading.
	/// </summary>
	private string cannon_id;
	private int cannonUpgradeLevel;
	
	public void Awake() {
		if (cannonInfoDb == null) {
			cannonInfoDb = new CannonInfoDb(cannonInfoTextAsset);
		}
		
		ReinitCannon();
		
		SleepyOverlay = GameObject.Find("SleepyOverlay");
	}

	public void ReinitCannon() {
		// The cannon and its level come from the store state, so calling this again after an equip
		// or upgrade swaps the model in place.
		string cannon_type = StoreInfo.Get().equippedCannon;
		int upgradeLevel = StoreInfo.Get().GetCannonUpgradeLevel(cannon_type);
		
		// With the same cannon at the same level nothing changes, which avoids destroying and
		// rebuilding the mesh and pool.
		if (cannon_id == cannon_type && upgradeLevel == cannonUpgradeLevel) {
			return;
		}
		
		cannon_id = cannon_type;
		cannonUpgradeLevel = upgradeLevel;
		
		// Start the loop noise for this cannon, if present
		switch (cannon_id) {
		case "hotrod":
			LoopingSoundSource.clip = LoopSteelFlame;
			break;
		case "steampunk":
			LoopingSoundSource.clip = LoopSteampunk;
			break;
		case "volcannon":
			LoopingSoundSource.clip = LoopLava;
			break;
		// Cannons without a loop clear and stop the source so the previous cannon's loop stops
		// playing.
		default:
			LoopingSoundSource.clip = null;
			LoopingSoundSource.Stop();
			break;
		}
		
		if (LoopingSoundSource.clip != null) {
			LoopingSoundSource.Play();
		}
		
		CannonInfo curr_cannon_info = cannonInfoDb.items[cannon_id];
		
		// The old model is destroyed before the new one is created, so only one mesh sits under
		// the cannon.
		if (cannon_mesh != null) {
			GameObject.Destroy(cannon_mesh);
		}
			
		cannon_mesh = Instantiate(Resources.Load(curr_cannon_info.cannonMesh)) as GameObject;
		
		// Apply the cannon material
		if (curr_cannon_info.cannonMaterial != null) {
			Material cannonMaterial = Resources.Load(curr_cannon_info.cannonMaterial) as Material;
		    cannon_mesh.renderer.sharedMaterial = cannonMaterial;
		}
		
		Transform ncm = cannon_mesh.transform;
		ncm.parent = transform;
		// Local z 3.3 is the rest position that RecoilCoroutine pulls back to 2.8 and then returns
		// to.
		ncm.localPosition = new Vector3(0.0f,0.0f,3.3f);
		ncm.localEulerAngles = new Vector3(0.0f,180,0.0f);
		
		cannonball = Resources.Load(curr_cannon_info.cannonballMesh) as GameObject;
		
		// Load the upgraded cannonball, if one exists.
		GameObject upgradedCannonball = null;
		if (curr_cannon_info.upgradedCannonballMesh != null) {
			upgradedCannonball = Resources.Load(curr_cannon_info.upgradedCannonballMesh) as GameObject;
		}
		
		// The pool is built once with poolSize entries; later calls keep it and only swap in the
		// new prefabs.
		if (cannonballPool == null) {
			cannonballPool = new ObjectPool();
			cannonballPool.Initialize(poolSize, cannonball, upgradedCannonball);
		} else {
			cannonballPool.Reset(cannonball, upgradedCannonball);
		}
		
		// Apply the material to the pooled Cannonballs
		if (curr_cannon_info.cannonballMaterial != null) {
			Material cannonballMaterial = Resources.Load(curr_cannon_info.cannonballMaterial) as Material;
			
			// Loop through our object pool and apply the material correctly
			foreach (GameObject m in cannonballPool.pool)
			{
				// GetComponentsInChildren without includeInactive finds nothing on an inactive
				// object, so each pooled ball is briefly activated to reach its child renderers
				// and then deactivated again.
				m.SetActive(true);
				
				if(m.renderer != null)
				{
					m.renderer.sharedMaterial = cannonballMaterial;
				}
				
				Renderer[] renderers = m.GetComponentsInChildren<Renderer>();
				foreach(Renderer r in renderers)
				{
					r.sharedMaterial = cannonballMaterial;
				}
				
				m.SetActive(false);
			}
		
			// Loop through our upgraded object pool and apply the material correctly
			foreach (GameObject m in cannonballPool.upgradedPool)
			{
				m.SetActive(true);
					
				if(m.renderer != null)
				{
					m.renderer.sharedMaterial = cannonballMaterial;
				}
					
				Renderer[] renderers = m.GetComponentsInChildren<Renderer>();
				foreach(Renderer r in renderers)
				{
					r.sharedMaterial = cannonballMaterial;
				}
					
				m.SetActive(false);
			}
		}
		
		// Runs after the base material, so on upgraded balls it replaces only the root renderer's
		// material while child renderers keep the base one.
		if (curr_cannon_info.upgradedCannonballMaterial != null) {
			Material upgradedCannonballMaterial = Resources.Load(curr_cannon_info.upgradedCannonballMaterial) as Material;
			
			// Loop through the upgraded pool and set the appropriate materials.
			foreach (GameObject m in cannonballPool.upgradedPool)
			{
				m.renderer.sharedMaterial = upgradedCannonballMaterial;
			}
		}
	}
	
	/// <summary>
	/// Looks up the entry for cannon_id, the cannon last applied by ReinitCannon.
	/// </summary>
	public CannonInfo getCurrentCannonInfo()
	{
		return cannonInfoDb.items[cannon_id];	
	}
	
	public void OnDestroy()
	{
		
	}
	
	public void Update () {
		// Maps the options to a sensitivity of 4, 6 or 8; being sleepy lowers it by 3, so medium
		// becomes 3.
		if(options.SensibilityLow)
		{
			sensibilidade = 4;
		}
		else if(options.SensibilityMedium)
		{
			sensibilidade = 6;
		}
		else if(options.SensibilityHigh)
		{
			sensibilidade = 8;
		}

		if (isSleepy) sensibilidade -= 3;
		
		// While paused, aim, recoil and shake all freeze, because their timers only advance below.
		if (PauseControl.instance.gamePaused)
			return;
		
		//	get player mouse movement
		float xAxis;
		float yAxis = 0.0f;
		
		xAxis = 0.0f;
			
		// Input is read only once the game has started; otherwise the cursor is released and both
		// axes stay 0, so the cannon does not turn.
		if (options.StartGame)
		{
			Screen.lockCursor = true;
			xAxis = Input.GetAxis("Mouse X");
			yAxis =  -Input.GetAxis("Mouse Y");
			
			// A held key replaces the mouse value on that axis with a fixed step of 0.2.
			if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
			{
				xAxis = -.2f;
			}
			else if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
			{
				xAxis = .2f;
			}
			
			if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
			{
				yAxis = -.2f;
			}
			else if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
			{
				yAxis = .2f;
			}
		}
		else
		{
			Screen.lockCursor = false;
		}
		
		if (WackyControls) {
			xAxis = -xAxis;
			yAxis = -yAxis;
		}
			
		// Example: sensitivity 6, movementSpeed 10 and a held key (0.2) give 12 degrees per
		// second, which is then scaled by deltaTime.
		xAxis *= sensibilidade*movementSpeed;
		yAxis *= sensibilidade*movementSpeed;
		
		transform.Rotate(Vector3.right, yAxis*Time.deltaTime);
		transform.Rotate(Vector3.up, xAxis*Time.deltaTime);
		
		// eulerAngles come back in the 0 to 360 range, so 350 is turned into -10 below; otherwise
		// a small leftward yaw would be clamped to +YAngleLimit.
		Vector3 euler = transform.rotation.eulerAngles;
				
		// we've got our desired angle, now adjust it via any additional transforms
		
		//	adjust to get correct value for clamping
		if (euler.y > 180)
			euler.y -= 360;
		
		if (euler.x > 180)
			euler.x -= 360;
		
		//	clamp y between yaw limits
		float eulerY = Mathf.Clamp(euler.y, -YAngleLimit, YAngleLimit);
		
		// Both clamps come before recoil and shake are added, so those offsets can push past the
		// limits for a frame until the next frame clamps again.
		float eulerX  = Mathf.Clamp(euler.x, XAngleLowerLimit, XAngleUpperLimit);
		
		// apply recoil
		if (recoilTime < 1.0f) {
			// Each frame adds the change in 1 - 2^(-10t) over the elapsed slice, so over the full
			// second the offsets sum to about 0.999 of recoilRot; with a 0.1 s frame, the first
			// step is 1 - 0.5, half of it. The offset is written into the rotation and read back
			// the next frame, so the increments accumulate.
			float amt = Mathf.Min(Time.deltaTime, 1.0f-recoilTime);
			float iv = Mathf.Pow(2, -10f * recoilTime) - Mathf.Pow(2, -10f * (recoilTime+amt));
			recoilTime += amt;
			
			eulerX += recoilRot.x * iv;
			eulerY += recoilRot.y * iv;
		}
		
		// apply screenshake
		if (shakeTime < 1.0f) {
			float amt = Mathf.Min(Time.deltaTime, 1.0f-shakeTime);
			float iv = Mathf.Pow(2, -10f * shakeTime) - Mathf.Pow(2, -10f * (shakeTime+amt));
			shakeTime += amt;
			
			eulerX += shakeDir.x * iv;
			eulerY += shakeDir.y * iv;
		}
		
		// Roll is forced to 0 so combining the pitch and yaw rotations never leaves the cannon
		// tilted.
		transform.eulerAngles = new Vector3(eulerX, eulerY, 0);
	}
	
	/// <summary>
	/// Kicks the mesh back 0.5 along local z over 0.1 s, easing in, then eases it forward to 3.3
	/// over 0.3 s. Example: halfway through the first phase, 1 - sin(0.75π) ≈ 0.29, which puts the
	/// mesh at about 3.15.
	/// </summary>
	private IEnumerator RecoilCoroutine() {
		
		float startingTime = Time.time;
		while(true) {
			float spotInTransition = (Time.time - startingTime) / .1f;
			if(spotInTransition >= 1)
				break;
			
			spotInTransition = 1 - Mathf.Sin((1 + spotInTransition) * Mathf.PI/2);
			cannon_mesh.transform.localPosition = new Vector3(0, 0, 3.3f - .5f * spotInTransition);
			
			if(spotInTransition >= 1)
				break;
			
			yield return new WaitForEndOfFrame();
		}
		
		startingTime = Time.time;
		while(true) {
			float spotInTransition = (Time.time - startingTime) / .3f;
			if(spotInTransition >= 1)
				break;
			
			spotInTransition = Mathf.Sin(spotInTransition * Mathf.PI/2);
			if(spotInTransition > 1)
				spotInTransition = 1;
			
			cannon_mesh.transform.localPosition = new Vector3(0, 0, 2.8f + .5f * spotInTransition);
			yield return new WaitForEndOfFrame();
		}
		
		// Both loops exit before reaching their end value, so the rest position is set explicitly
		// here.
		cannon_mesh.transform.localPosition = new Vector3(0, 0, 3.3f);
	}
	
	public void Fire () {
		TutorialControl.instance.OnCannonFired();
		
		// Inform the missions control of the cannon fire
		MissionsControl.Instance.OnCannonFired();
		
		// Calculate the chance that we will send an upgraded cannonball flying toward the target
		float chanceUpgradedShot;
		// Base cannons have a flat 2.5% chance of an upgraded shot; upgraded cannons read a
		// percentage per level. For example, level 2 uses specialChanceByLevel[1], and a value of
		// 10 there becomes 0.1.
		if (cannonUpgradeLevel == 0) {
			chanceUpgradedShot = 0.025f;
		}
		else {
			chanceUpgradedShot = getCurrentCannonInfo().specialChanceByLevel[cannonUpgradeLevel-1];
			chanceUpgradedShot = chanceUpgradedShot / 100.0f;	// Have to convert from percentage to value that Random.Range can use.
		}
		
		// Roll the dice to see if we will make an upgraded shot.
		bool upgradedShot = (Random.Range(0.0f, 1.0f) < chanceUpgradedShot);
		// Upgraded shots are never allowed during the tutorial.
		upgradedShot &= !TutorialControl.instance.IsInTutorial();
		
		// do some recoil on the cannon model
		if (cannon_id != "stealth") {
			StopCoroutine("RecoilCoroutine");
			StartCoroutine("RecoilCoroutine");
		}
		
		// play a sound, appropriate to the cannon model
		AudioClip clip;
		switch (cannon_id) {
		case "chrome":
			clip = Chrome;
			break;
		case "hotrod":
			clip = SteelFlame;
			break;
		case "stealth":
			clip = Stealth;
			break;
		case "gold":
			clip = Gold;
			break;
		case "skull":
			clip = Skull;
			break;
		case "pink":
			clip = Pink;
			break;
		case "tesla":
			clip = Tesla;
			break;
		case "ballista":
			clip = Ballista;
			break;
		case "circus":
			clip = Circus;
			break;
		case "pixel":
			clip = EightBit;
			break;
		case "space":
			clip = SpaceJockey;
			break;
		case "potato":
			clip = Potato;
			break;
		case "triple":
			clip = Triple;
			break;
		case "military":
			clip = Military;
			break;
		case "paintball":
			clip = Paintball;
			break;
		case "ice":
			clip = Ice;
			break;
		// Unknown ids fall back to the chrome sound.
		default:
			clip = Chrome;
			break;
		}
		
		GetComponent<AudioSource>().PlayOneShot(clip);
		
		if (Camera.main != null && upgradedShot) {
			AudioSource.PlayClipAtPoint(UpgradedCannonSound, Camera.main.transform.position);
		}
		
		// acquire a free object from the ObjectPool and set it going
		int shots = (upgradedShot && cannon_id == "triple") ? 3 : 1;
		for (int i = 0; i < shots; i++)
		{
			GameObject instance = cannonballPool.GetInstanceFromPool(upgradedShot);
			
			ParticleSystem ps = instance.GetComponent<ParticleSystem>();
			
			// Scale is set before DoGrowthEffect, which reads the current scale as its end size,
			// so small balls grow to 0.4 rather than 1.
			if (SmallBalls) {
				instance.transform.localScale = Vector3.one * 0.4f;
				if (ps) {
					ps.startSize = 0.6f;
				}
			} else {
				instance.transform.localScale = Vector3.one;
				if (ps) {
					ps.startSize = 1.0f;
				}
			}
			
			instance.GetComponent<CannonballScript>().SetUpgraded(upgradedShot, cannon_id);

			instance.GetComponent<CannonballScript>().DoGrowthEffect();

			// CannonballScript removes this homing component on an enemy hit, when the growth
			// effect ends, or on the next reset.
			if (upgradedShot && cannon_id == "stealth") {
				instance.AddComponent<HomingCannonball>();
			}
			
			LaunchObject(instance);
			
			if (i == 1) {
				instance.transform.position += Vector3.left + Vector3.down;
				instance.rigidbody.AddRelativeForce(-5, 0, 0, ForceMode.VelocityChange);
			}
			
			if (i == 2) {
				instance.transform.position += Vector3.right + Vector3.down;
				instance.rigidbody.AddRelativeForce(5, 0, 0, ForceMode.VelocityChange);
			}
		}
		
		GameControl.instance.Shots++;
	}
	
	public GameObject LaunchObject(GameObject instance) {
		// The instance is positioned and pushed in one of three ways, depending on whether it
		// carries a squad ChickenScript, a KomodoScript or neither.
		ChickenScript cs = instance.GetComponent<ChickenScript>();

		// Special Powerups:
		if (cs != null && cs.Squad)
		{
			// Reset the Instance
			instance.rigidbody.velocity = Vector3.zero;
			
			// Squad chickens start 15 units up and 40 ahead along the world axes, unrotated, and
			// are pushed up and back at 50 units per second on each axis.
			instance.transform.position = GetLaunchPos() + new Vector3(0, 15, 40);
			instance.transform.rotation = Quaternion.Euler(0, 0, 0);
			instance.rigidbody.angularVelocity = Vector3.zero;
			
			instance.rigidbody.AddRelativeForce(new Vector3(0, 1, -1) * 50, ForceMode.VelocityChange);

			// Create Sibling Chickens
			GameObject leftChicken = (GameObject)Object.Instantiate(instance);
			leftChicken.GetComponent<ChickenScript>().Squad = true;
			leftChicken.transform.position += new Vector3(-10, 0, 0);
			leftChicken.rigidbody.AddRelativeForce(new Vector3(0, 1, -1) * 50, ForceMode.VelocityChange);

			GameObject rightChicken = (GameObject)Object.Instantiate(instance);
			rightChicken.GetComponent<ChickenScript>().Squad = true;
			rightChicken.transform.position += new Vector3(10, 0, 0);
			rightChicken.rigidbody.AddRelativeForce(new Vector3(0, 1, -1) * 50, ForceMode.VelocityChange);
		} else if (instance.GetComponent<KomodoScript>() != null) {
			// Reset the Instance, then Spawn Komodo in a nice position!
			instance.rigidbody.velocity = Vector3.zero;			
			// A Komodo is placed at a fixed world point with its velocity zeroed and no launch
			// force.
			instance.transform.position = new Vector3(0, 20, 17);
		} else {
			// Velocity and spin are cleared so a reused pooled ball does not carry motion from its
			// last flight.
			instance.rigidbody.velocity = Vector3.zero;
			
			instance.transform.position = GetLaunchPos();
			instance.transform.rotation = transform.rotation;
			instance.rigidbody.angularVelocity = Vector3.zero;
			
			instance.rigidbody.AddRelativeForce(Vector3.forward*launch_force, ForceMode.VelocityChange);
			
			// random orientation?
			CannonballScript cbs = instance.GetComponent<CannonballScript>();
			// RandomOrientation balls get a random rotation and a small random torque after the
			// launch force is added.
			if (cbs && cbs.RandomOrientation) {
				instance.transform.rotation = Random.rotation;
				instance.rigidbody.AddTorque(Random.insideUnitSphere);
			}
		
            // Paintball reads the store's equipped cannon and adds a second push of launch_force
            // along a slightly downward direction, on top of the forward one.
            if (StoreInfo.Get().equippedCannon == "paintball") {
                instance.rigidbody.AddRelativeForce(new Vector3(0, -0.25f, 1).normalized * launch_force * 1.0f, ForceMode.VelocityChange);
            }
			
			// Shoot cannon mesh animation!
			cannon_mesh.SendMessage("DoShootAnim", null, SendMessageOptions.DontRequireReceiver);
			
			if (instance.GetComponent<CannonballScript>() != null &&
			    instance.GetComponent<CannonballScript>().Upgraded) {
				cannon_mesh.SendMessage("DoUpgradedShootAnim", null, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		return instance;
	}
	
	public void DoRecoil(float intensity) {
		recoilTime = 0f;
		// insideUnitCircle returns a random direction with length up to 1, so the offset's length
		// is at most intensity degrees; setting recoilTime to 0 starts the easing in Update.
		recoilRot = Random.insideUnitCircle * intensity;
	}
	
	public void DoShaking(float intensity) {
		shakeTime = 0f;
		shakeDir = Random.insideUnitCircle * intensity;
	}
		
	/// <summary>
	/// Example: a launch_offset of 5 puts balls 5 units ahead of the pivot along the current aim.
	/// </summary>
	public Vector3 GetLaunchPos() {
		return transform.position + transform.forward * launch_offset;
	}
}
