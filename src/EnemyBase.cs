/*
 * Runs one enemy from spawn to removal. Awake picks a prop theme, Start lowers ground-bound
 * enemies onto the ground, and bodyPartHit turns cannonball contacts into lost life while storing
 * death-effect flags chosen by the cannon's upgrade. When life runs out, die and dieInternal count
 * the kill, award points and call enableRagdoll, which reads those flags to ragdoll, shatter or
 * remove the body. A static two-slot list holds the latest dead bodies, removing the oldest when a
 * third dies, and Update removes a body 5 unpaused seconds after it settles. OnEnable, OnDisable
 * and die keep GameControl's AliveEnemies count, with Idied preventing a double decrement.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class EnemyBase : MonoBehaviour
{
	private const float disappearAfterDeathTime = 5f;

	private const int MAX_DEAD_ENEMIES = 2;

	/// <summary>
	/// Minimum relative collision speed for a cannonball contact to count as a hit; bodyPartHit
	/// also uses it for the flying-enemy achievement check.
	/// </summary>
	public float resilience;

	/// <summary>
	/// Hits remaining: a normal hit takes one, flaming balls and most upgraded balls drop it to 0,
	/// and die sets it to 0.
	/// </summary>
	public int life;

	/// <summary>
	/// Length, in unpaused seconds, of the window after a counted hit during which bodyPartHit
	/// ignores further hits.
	/// </summary>
	public float hitTimeoutLength;

	/// <summary>
	/// Multiplies scoreValue in AwardPoints; a killing hit on a limb whose name matches the head
	/// pattern raises it from 1 to 1.25.
	/// </summary>
	private float _personalScoreMultiplier = 1f;

	public bool deductsLife = true;

	[NonSerialized]
	public float difficultyMultiplier;

	/// <summary>
	/// Cleared by dieInternal; once false, Update runs the dead-body timer and bodyPartHit stops
	/// counting hits.
	/// </summary>
	[NonSerialized]
	public bool alive = true;

	[NonSerialized]
	public BridgeCreator bridge;

	[NonSerialized]
	public Transform targetWaypoint;

	[NonSerialized]
	public bool trackedByChicken;

	/// <summary>
	/// Top of the ragdoll hierarchy; its rigidbody drives the death timer and scream in Update, and
	/// enableRagdoll makes it the parent of this object.
	/// </summary>
	public GameObject rootBone;

	public int scoreValue;

	public GameObject sfxParticle;

	public GameObject hitParticle;

	public GameObject smokeParticle;

	public AudioClip spawnSound;

	public AudioClip[] hitSounds;

	public AudioClip[] victorySounds;

	public AudioClip[] screamSounds;

	/// <summary>
	/// Speed threshold for the one-time death scream in Update, which raises it to 999999 after
	/// firing; head pieces made by enableRagdoll receive it too.
	/// </summary>
	public float screamVelocity;

	public AudioSource soundEmitter;

	public GameObject heldObject;

	public string OriginalPrefabName;

	/// <summary>
	/// When set, this enemy crossing x &lt; 0 in Update fills the HUD progress bar.
	/// </summary>
	public bool lastEnemySpawned;

	/// <summary>
	/// Theme 0 is the fallback; the Chance of each later theme is its slice of a single 0 to 1 roll
	/// in Awake.
	/// </summary>
	public PropTheme[] PropThemes;

	private PropTheme _activePropTheme;

	/// <summary>
	/// Stopped by enableRagdoll so animation no longer drives the bones.
	/// </summary>
	protected Animation anim;

	/// <summary>
	/// Unpaused time of death, pushed forward by Update while the body still moves, so the 5-second
	/// removal delay counts from when it settles.
	/// </summary>
	protected float deathTime;

	/// <summary>
	/// Unpaused time until which hits are ignored; set by bodyPartHit after each counted hit.
	/// </summary>
	private float hitTimeout;

	/// <summary>
	/// Radius of the CapsuleCollider read in Start; sizes the downward sphere casts in Start and
	/// bodyPartHit.
	/// </summary>
	protected float collRadius;

	/// <summary>
	/// Set on the first enableRagdoll call so later calls return at once.
	/// </summary>
	[NonSerialized]
	public bool isRagdoll;

	/// <summary>
	/// Ball that made the killing hit; its later hits on the dead body do not count toward the
	/// flying-enemy achievement.
	/// </summary>
	private CannonballScript _cannonballThatKilledThisEnemy;

	public SkinnedMeshRenderer FaceMesh;

	public Material FaceMaterialOnRagdoll;

	/// <summary>
	/// These death-effect flags and assets are set by bodyPartHit from the upgraded cannon id and
	/// read by enableRagdoll when the enemy dies.
	/// </summary>
	private bool _disappearInsteadOfTurningIntoRagdoll;

	private bool _freezeUponDeath;

	private bool _spaceEffect;

	private Material _specialRagdollMaterial;

	private GameObject _transformIntoObjects;

	private bool _useTextureFromEnemyOnTransformedObjects;

	private bool _pinkEffect;

	private bool _steampunkEffect;

	private bool _addFireParticlesToRunner;

	private bool _addGreaseParticlesToRunner;

	private bool _addPaintParticlesToRunner;

	private Color _paintColor;

	private bool _goldEffectOnDeath;

	private bool _electrifyOnDeath;

	private GameObject _attachObject;

	/// <summary>
	/// Shared by all enemies: the two most recent dead bodies, oldest in slot 0, maintained by
	/// addDeadEnemy.
	/// </summary>
	private static EnemyBase[] deadEnemies = new EnemyBase[2];

	private GameOptions options = GameOptions.Get();

	/// <summary>
	/// Copied from the transform each frame while dead.
	/// </summary>
	public Vector3 position;

	/// <summary>
	/// Set by die so the kill is counted once and OnDisable does not decrement AliveEnemies a
	/// second time.
	/// </summary>
	private bool Idied;

	public void Awake()
	{
		anim = GetComponentInChildren<Animation>();
		_activePropTheme = null;
		// True only when the roll picks a theme after the first; then every slot of that theme
		// shows a prop, otherwise only a random subset of slots does.
		bool themeRolled = false;
		if (PropThemes.Length > 0)
		{
			_activePropTheme = PropThemes[0];
			// Example with later themes at Chance 0.3 and 0.2: a roll of 0.4 exceeds 0.3, drops to
			// 0.1 and selects the third theme; a roll of 0.6 passes both and leaves theme 0
			// active.
			float roll = UnityEngine.Random.Range(0f, 1f);
			for (int i = 1; i < PropThemes.Length; i++)
			{
				if (roll <= PropThemes[i].Chance)
				{
					_activePropTheme = PropThemes[i];
					themeRolled = true;
					break;
				}
				roll -= PropThemes[i].Chance;
			}
		}
		foreach (PropTheme propTheme in PropThemes)
		{
			bool isActiveTheme = propTheme == _activePropTheme;
			List<PropList> keptSlots = new List<PropList>(propTheme.Slots);
			if (!themeRolled)
			{
				// Random.Range with int arguments excludes the upper bound, so this keeps between
				// none and all slots; the while loop then drops random slots until that many
				// remain.
				int keptSlotCount = UnityEngine.Random.Range(0, propTheme.Slots.Length + 1);
				if (keptSlotCount < propTheme.Slots.Length)
				{
					while (keptSlots.Count > keptSlotCount)
					{
						keptSlots.RemoveAt(UnityEngine.Random.Range(0, keptSlots.Count));
					}
				}
			}
			foreach (PropList propList in propTheme.Slots)
			{
				int shownPropIndex = UnityEngine.Random.Range(0, propList.Props.Length);
				for (int k = 0; k < propList.Props.Length; k++)
				{
					GameObject prop = propList.Props[k];
					// At most one random prop per slot is shown, and only for the active theme;
					// all props of inactive themes stay hidden.
					prop.SetActive(isActiveTheme && shownPropIndex == k && (themeRolled || keptSlots.Contains(propList)));
					// Props ride along as non-physical decoration until enableRagdoll frees them.
					prop.collider.enabled = false;
					prop.rigidbody.isKinematic = true;
				}
			}
		}
	}

	/// <summary>
	/// Hides every prop of every theme without destroying them.
	/// </summary>
	public void DisableAllProps()
	{
		foreach (PropTheme propTheme in PropThemes)
		{
			foreach (PropList propList in propTheme.Slots)
			{
				foreach (GameObject prop in propList.Props)
				{
					prop.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Destroys the prop objects of every theme, shown or not.
	/// </summary>
	public void DestroyAllProps()
	{
		foreach (PropTheme propTheme in PropThemes)
		{
			foreach (PropList propList in propTheme.Slots)
			{
				foreach (GameObject prop in propList.Props)
				{
					UnityEngine.Object.Destroy(prop);
				}
			}
		}
	}

	public void Start()
	{
		CapsuleCollider capsule = GetComponent<CapsuleCollider>();
		collRadius = capsule.radius;
		soundEmitter.PlayOneShot(spawnSound);
		// Enemies with any of these four components skip the ground snap below.
		if (GetComponent<ScubaEnemy>() == null && GetComponent<BalloonsEnemy>() == null && GetComponent<ParachuteEnemy>() == null && GetComponent<JetpackEnemy>() == null)
		{
			RaycastHit hitInfo;
			Vector3 stepDown = new Vector3(0f, -0.5f, 0f);
			// Sphere-casts down over 2 × collRadius from a point 2 × collRadius above the enemy
			// against layer mask 8192, moving the enemy down 0.5 units after each cast that hits
			// nothing.
			while (!Physics.SphereCast(base.transform.position + Vector3.up * 2f * collRadius, collRadius, Vector3.down, out hitInfo, 2f * collRadius, 8192))
			{
				base.transform.position += stepDown;
			}
			UnityEngine.Object.Instantiate(smokeParticle, base.transform.position + base.transform.up * 1.8f, Quaternion.identity);
		}
	}

	/// <summary>
	/// Each enabled enemy counts as alive; skipped when there is no GameControl instance.
	/// </summary>
	public void OnEnable()
	{
		if (!(GameControl.instance == null))
		{
			GameControl.instance.AliveEnemies++;
		}
	}

	/// <summary>
	/// Skipped after die, which already made the decrement.
	/// </summary>
	public void OnDisable()
	{
		if (!(GameControl.instance == null) && !Idied)
		{
			GameControl.instance.AliveEnemies--;
		}
	}

	/// <summary>
	/// Turns the dead enemy into physics debris according to the flags set by bodyPartHit. The
	/// transform-into-objects and gold branches remove the enemy and return early, skipping the
	/// later effects, collider re-layering and reparenting.
	/// </summary>
	private void enableRagdoll()
	{
		if (isRagdoll)
		{
			return;
		}
		isRagdoll = true;
		if (anim != null)
		{
			anim.Stop();
		}
		if (heldObject != null)
		{
			heldObject.transform.parent = base.transform.parent;
			heldObject.rigidbody.isKinematic = false;
			// The held object flies off at 0.5 to 1.5 times the body's current velocity with a
			// random spin.
			heldObject.rigidbody.velocity = base.rigidbody.velocity * (UnityEngine.Random.value + 0.5f);
			heldObject.rigidbody.AddRelativeTorque(UnityEngine.Random.insideUnitSphere * 20f, ForceMode.VelocityChange);
		}
		// Frozen enemies keep their props attached; otherwise each shown prop of the active theme
		// becomes a loose, collidable body on layer 18 that is removed after 5 seconds.
		if (_activePropTheme != null && !_freezeUponDeath)
		{
			foreach (PropList propList in _activePropTheme.Slots)
			{
				foreach (GameObject prop in propList.Props)
				{
					if (prop == null || !prop.activeSelf)
					{
						continue;
					}
					prop.layer = 18;
					// The splash sound is copied from the first Splasher found in this enemy's
					// hierarchy.
					prop.AddComponent<Splasher>().splashingSound = GetComponentInChildren<Splasher>().splashingSound;
					DestroyAfterTimeout destroyAfterTimeout = prop.AddComponent<DestroyAfterTimeout>();
					destroyAfterTimeout.timeout = 5f;
					destroyAfterTimeout.smokeParticle = smokeParticle;
					prop.transform.parent = base.transform.parent;
					prop.collider.enabled = true;
					prop.rigidbody.isKinematic = false;
					prop.rigidbody.velocity = base.rigidbody.velocity * (UnityEngine.Random.value + 0.5f);
					prop.rigidbody.AddRelativeTorque(UnityEngine.Random.insideUnitSphere * 20f, ForceMode.VelocityChange);
					if (_spaceEffect)
					{
						prop.rigidbody.useGravity = false;
						prop.rigidbody.drag = 0.75f;
						prop.rigidbody.angularDrag = 0.9f;
					}
				}
			}
		}
		Rigidbody[] ragdollBodies = base.gameObject.GetComponentsInChildren<Rigidbody>();
		// A special material replaces every material on every skinned renderer and the face;
		// without one, only the face swaps to FaceMaterialOnRagdoll, and only if both are set.
		if (_specialRagdollMaterial != null)
		{
			SkinnedMeshRenderer[] skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedRenderers)
			{
				Material[] materials = skinnedMeshRenderer.materials;
				for (int j = 0; j < materials.Length; j++)
				{
					materials[j] = _specialRagdollMaterial;
				}
				skinnedMeshRenderer.materials = materials;
			}
			if (FaceMesh != null)
			{
				FaceMesh.material = _specialRagdollMaterial;
			}
		}
		else if (FaceMesh != null && FaceMaterialOnRagdoll != null)
		{
			FaceMesh.material = FaceMaterialOnRagdoll;
		}
		if (_transformIntoObjects != null)
		{
			// The template is built once with its components, cloned per limb and destroyed
			// afterwards.
			GameObject pieceTemplate = (GameObject)UnityEngine.Object.Instantiate(_transformIntoObjects);
			pieceTemplate.layer = 18;
			pieceTemplate.AddComponent<Splasher>().splashingSound = GetComponentInChildren<Splasher>().splashingSound;
			DestroyAfterTimeout pieceTimeout = pieceTemplate.AddComponent<DestroyAfterTimeout>();
			pieceTimeout.timeout = 5f;
			pieceTimeout.smokeParticle = smokeParticle;
			BoxCollider boxCollider = pieceTemplate.AddComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			boxCollider.size = Vector3.one / 2f;
			pieceTemplate.AddComponent<Rigidbody>();
			foreach (Rigidbody body in ragdollBodies)
			{
				// Each limb with a rigidbody and collider, except the root, loses its joint and
				// rigidbody and is replaced by a piece at its collider bounds' centre, rotated
				// like the limb and scaled by the bounds' extents.
				if (body != rootBone.rigidbody && !(body.collider == null))
				{
					UnityEngine.Object.Destroy(body.GetComponent<CharacterJoint>());
					UnityEngine.Object.Destroy(body);
					GameObject piece = (GameObject)UnityEngine.Object.Instantiate(pieceTemplate);
					piece.transform.parent = base.transform.parent;
					piece.transform.position = body.collider.bounds.center;
					piece.transform.rotation = body.collider.transform.rotation;
					piece.transform.localScale = body.collider.bounds.extents;
					piece.rigidbody.velocity = base.rigidbody.velocity;
					piece.rigidbody.AddRelativeTorque(UnityEngine.Random.insideUnitSphere * 120f, ForceMode.VelocityChange);
					// Each piece gets the body's velocity, a random spin and an upward impulse of
					// 2 to 3 with small sideways components.
					piece.rigidbody.AddForce(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(2f, 3f), UnityEngine.Random.Range(-0.5f, 0.5f), ForceMode.Impulse);
					// Pieces from limbs whose name contains "head" scream, using a random clip
					// from screamSounds.
					if (body.name.Contains("head"))
					{
						GameObject headScreamerObject = new GameObject("screamer");
						headScreamerObject.transform.parent = piece.transform;
						Screamer screamer = headScreamerObject.AddComponent<Screamer>();
						AudioSource audioSource = piece.AddComponent<AudioSource>();
						audioSource.rolloffMode = AudioRolloffMode.Linear;
						screamer.SetCustom(audioSource, screamSounds[UnityEngine.Random.Range(0, screamSounds.Length)], piece.rigidbody, screamVelocity);
					}
					if (!_useTextureFromEnemyOnTransformedObjects)
					{
						continue;
					}
					// Pieces take the material of the first skinned renderer found; head pieces
					// use the ragdoll face material instead when it is set.
					SkinnedMeshRenderer[] enemyRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
					foreach (SkinnedMeshRenderer enemyRenderer in enemyRenderers)
					{
						piece.renderer.material = enemyRenderer.material;
						break;
					}
					if (body.name.Contains("head") && FaceMaterialOnRagdoll != null)
					{
						piece.renderer.material = FaceMaterialOnRagdoll;
					}
				}
			}
			UnityEngine.Object.Destroy(pieceTemplate);
			// The enemy itself is removed without smoke; the pieces are parented elsewhere and
			// survive it.
			disappear(false);
			return;
		}
		// Freezing keeps only the root rigidbody dynamic and destroys the joints and rigidbodies
		// of all other limbs, so the body tumbles as one rigid shape.
		if (_freezeUponDeath)
		{
			if (rootBone.GetComponent<Splasher>() != null)
			{
				rootBone.GetComponent<Splasher>().SplashOnlyOnce = true;
			}
			rootBone.rigidbody.isKinematic = false;
			rootBone.rigidbody.velocity = base.rigidbody.velocity;
			foreach (Rigidbody body in ragdollBodies)
			{
				if (body != rootBone.rigidbody)
				{
					UnityEngine.Object.Destroy(body.GetComponent<FixedJoint>());
					UnityEngine.Object.Destroy(body.GetComponent<CharacterJoint>());
					UnityEngine.Object.Destroy(body);
				}
			}
		}
		else
		{
			foreach (Rigidbody body in ragdollBodies)
			{
				body.isKinematic = false;
				// Instances of these three prefabs, recognised by their clone names, do not take
				// over the enemy's velocity.
				if (!base.gameObject.name.Equals("FatEnemy(Clone)") && !base.gameObject.name.Equals("FatMedieval(Clone)") && !base.gameObject.name.Equals("FatPirate(Clone)"))
				{
					body.velocity = base.rigidbody.velocity;
				}
				// With the space effect gravity is off; the root is heavily damped while limbs
				// have no drag.
				if (_spaceEffect)
				{
					body.useGravity = false;
					if (body == rootBone.rigidbody)
					{
						body.drag = 0.8f;
						body.angularDrag = 0.95f;
					}
					else
					{
						body.drag = 0f;
						body.angularDrag = 0f;
					}
				}
			}
		}
		if (_pinkEffect)
		{
			GameObject rainbowTrail = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("pink_set/RainbowTrail", typeof(GameObject)));
			rainbowTrail.transform.parent = base.gameObject.transform;
			rainbowTrail.transform.localPosition = Vector3.up;
			rootBone.rigidbody.AddForce(Vector3.up * 250f, ForceMode.Impulse);
		}
		if (_steampunkEffect)
		{
			rootBone.gameObject.AddComponent<SteampunkEffect>();
		}
		if (_addFireParticlesToRunner)
		{
			GameObject fireParticles = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("ballista_set/FireOnEnemyParticles", typeof(GameObject)));
			fireParticles.transform.parent = base.gameObject.transform;
			fireParticles.transform.localPosition = Vector3.up;
		}
		if (_addGreaseParticlesToRunner)
		{
			GameObject greaseParticles = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("hotrod_set/HotrodUpgradedOnEnemy", typeof(GameObject)));
			greaseParticles.transform.parent = base.gameObject.transform;
			greaseParticles.transform.localPosition = Vector3.up;
		}
		if (_addPaintParticlesToRunner)
		{
			GameObject paintTrail = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("paintball_set/PaintTrail", typeof(GameObject)));
			paintTrail.transform.parent = base.gameObject.transform;
			paintTrail.transform.localPosition = Vector3.up;
			paintTrail.GetComponent<ParticleSystem>().startColor = _paintColor;
		}
		// Gold particles are parented beside the enemy so they outlive it for 6 seconds; the enemy
		// then vanishes and 10 coins are added.
		if (_goldEffectOnDeath)
		{
			GameObject goldParticles = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("gold_set/UpgradedGoldParticles", typeof(GameObject)));
			goldParticles.transform.parent = base.gameObject.transform.parent;
			goldParticles.transform.position = base.gameObject.transform.position;
			UnityEngine.Object.Destroy(goldParticles, 6f);
			disappear(false);
			StoreInfo.Get().AddCoins(10, true);
			GameControl.instance.hud.UpdateCoins();
			return;
		}
		if (_attachObject != null)
		{
			GameObject attachedObject = (GameObject)UnityEngine.Object.Instantiate(_attachObject);
			attachedObject.transform.parent = base.gameObject.transform;
			// The attached object is centred half the collider height up and scaled to the
			// collider bounds' size.
			attachedObject.transform.localPosition = Vector3.up * base.gameObject.collider.bounds.size.y / 2f;
			attachedObject.transform.localScale = new Vector3(base.gameObject.collider.bounds.size.x, base.gameObject.collider.bounds.size.y, base.gameObject.collider.bounds.size.z);
		}
		if (_electrifyOnDeath)
		{
			rootBone.AddComponent<Electrified>();
		}
		Collider[] colliders = base.gameObject.GetComponentsInChildren<Collider>();
		foreach (Collider childCollider in colliders)
		{
			childCollider.gameObject.layer = 18;
		}
		// Swapping parents makes the enemy object a child of the ragdoll root, so its transform
		// follows the falling body.
		rootBone.transform.parent = base.transform.parent;
		base.transform.parent = rootBone.transform;
		rootBone.rigidbody.AddRelativeTorque(UnityEngine.Random.insideUnitSphere * 120f, ForceMode.VelocityChange);
		base.gameObject.SetActive(true);
		GameObject screamerObject = new GameObject("screamer");
		screamerObject.transform.parent = base.gameObject.transform;
		screamerObject.AddComponent<Screamer>();
	}

	public void Update()
	{
		if (PauseControl.instance.gamePaused)
		{
			return;
		}
		if (!alive)
		{
			position = base.gameObject.transform.position;
			// While the root moves faster than 0.1 units per second (squared speed 0.01),
			// deathTime is refreshed, so removal comes 5 unpaused seconds after the body settles.
			if (rootBone.rigidbody.velocity.sqrMagnitude > 0.010000000000000002)
			{
				deathTime = PauseControl.instance.UnpausedTime;
			}
			// Example: with screamVelocity 10 the scream plays once the root exceeds 10 units per
			// second (squared 100); the 999999 threshold afterwards stops repeats.
			if (rootBone.rigidbody.velocity.sqrMagnitude > screamVelocity * screamVelocity)
			{
				int screamIndex = UnityEngine.Random.Range(0, screamSounds.Length);
				soundEmitter.PlayOneShot(screamSounds[screamIndex]);
				screamVelocity = 999999f;
			}
			if (PauseControl.instance.UnpausedTime - deathTime >= 5f)
			{
				disappear();
			}
		}
		// Runs for living and dead enemies on every unpaused frame the enemy is left of x = 0.
		if (base.transform.position.x < 0f)
		{
			TutorialControl.instance.OnEnemyPastHalf();
			if (lastEnemySpawned)
			{
				GameControl.instance.hud.SetProgress(1f, true);
			}
		}
	}

	/// <summary>
	/// Counts the kill once: clears life, decrements AliveEnemies, sends MsgEnemyDie to this
	/// object's components and bumps Kills. dieInternal runs only if life is still 0 after that
	/// message has been handled.
	/// </summary>
	public void die(bool bulletTime = true)
	{
		if (!Idied)
		{
			life = 0;
			Idied = true;
			GameControl.instance.AliveEnemies--;
			SendMessage("MsgEnemyDie", this, SendMessageOptions.DontRequireReceiver);
			GameControl.instance.Kills++;
			if (life == 0)
			{
				dieInternal(bulletTime);
			}
		}
	}

	/// <summary>
	/// Marks the enemy dead, restores unit scale with a smoke puff if it was scaled, ragdolls it,
	/// awards points and registers the body. Object.Destroy is deferred to frame end, so these
	/// steps still run when enableRagdoll has already removed the enemy. Bullet time starts only
	/// for the last alive enemy of a fully spawned wave.
	/// </summary>
	protected void dieInternal(bool bulletTime)
	{
		deathTime = PauseControl.instance.UnpausedTime;
		alive = false;
		base.gameObject.tag = "dead_enemy";
		if (base.transform.localScale != Vector3.one)
		{
			base.transform.localScale = Vector3.one;
			UnityEngine.Object.Instantiate(smokeParticle, base.transform.position, Quaternion.identity);
		}
		enableRagdoll();
		AwardPoints();
		addDeadEnemy(this);
		if (bulletTime && GameControl.instance.AliveEnemies == 0 && GameControl.instance.AllCurrentWaveEnemiesSpawned)
		{
			options.StartGame = false;
			GameControl.instance.GetComponent<BulletTimeControl>().DoBulletTime(base.gameObject, 0f, false, null, default(Vector3));
			GameControl.instance.hud.SetProgress(1f, true);
		}
		if (_disappearInsteadOfTurningIntoRagdoll)
		{
			disappear(false);
		}
		MissionsControl.Instance.OnEnemyDefeated(this);
	}

	/// <summary>
	/// Score is scoreValue times the personal multiplier, truncated: 200 × 1.25 gives 250. The
	/// popup sits 1 unit up and 0.5 forward of the enemy.
	/// </summary>
	public void AwardPoints()
	{
		Vector3 worldPos = base.transform.position + base.transform.up * 1f + base.transform.forward * 0.5f;
		ScoreControl.instance.EnemyKilled((int)(scoreValue * _personalScoreMultiplier), worldPos);
	}

	/// <summary>
	/// Moves non-null entries to the front in order and nulls the rest, so [null, A] becomes [A,
	/// null]. Unity's == null is also true for destroyed objects, so bodies already removed drop
	/// out.
	/// </summary>
	private static void compactArray(EnemyBase[] arr)
	{
		int readIndex = 0;
		int writeIndex = 0;
		while (readIndex < arr.Length)
		{
			if (arr[readIndex] != null)
			{
				arr[writeIndex++] = arr[readIndex];
			}
			readIndex++;
		}
		while (writeIndex < arr.Length)
		{
			arr[writeIndex++] = null;
		}
	}

	/// <summary>
	/// After compaction, if both slots are full the oldest body in slot 0 disappears and slot 1
	/// shifts down; the new body always goes in slot 1. Example: [A, B] plus C removes A and leaves
	/// [B, C]; [A, null] plus C gives [A, C].
	/// </summary>
	private static void addDeadEnemy(EnemyBase self)
	{
		compactArray(deadEnemies);
		if (deadEnemies[1] != null)
		{
			deadEnemies[0].disappear();
			for (int i = 1; i < 2; i++)
			{
				deadEnemies[i - 1] = deadEnemies[i];
			}
		}
		deadEnemies[1] = self;
	}

	/// <summary>
	/// Handles a collision on one limb. A fast hit by a different cannonball on a dead enemy with
	/// no ground within 3 × collRadius below counts as a flying-enemy hit. Living enemies outside
	/// the hit window take a counted hit only from cannonball-tagged objects faster than
	/// resilience. MsgHitEnemy, the headshot popup and Hits++ follow for any collision that passed
	/// the window and alive checks.
	/// </summary>
	public void bodyPartHit(Collision col, BodyPartEnum bodyPart, Transform limb)
	{
		CannonballScript cannonball = col.gameObject.GetComponent<CannonballScript>();
		if (!alive && cannonball != null && cannonball != _cannonballThatKilledThisEnemy)
		{
			RaycastHit hitInfo;
			if (col.relativeVelocity.magnitude > resilience && !Physics.SphereCast(base.transform.position + Vector3.up * 2f * collRadius, collRadius, Vector3.down, out hitInfo, 3f * collRadius, 8192))
			{
				AchievementControl.instance.OnHitFlyingEnemy();
			}
		}
		if (hitTimeout >= PauseControl.instance.UnpausedTime || !alive)
		{
			return;
		}
		if (col.gameObject.CompareTag("cannonball") && col.relativeVelocity.magnitude > resilience)
		{
			int hitSoundIndex = UnityEngine.Random.Range(0, hitSounds.Length);
			soundEmitter.PlayOneShot(hitSounds[hitSoundIndex]);
			foreach (ContactPoint contactPoint in col.contacts)
			{
				UnityEngine.Object.Instantiate(hitParticle, contactPoint.point, Quaternion.identity);
			}
			AchievementControl.instance.OnEnemyHit(limb.name);
			MissionsControl.Instance.OnEnemyHit(this, limb.name);
			// Opens the ignore window of hitTimeoutLength unpaused seconds.
			hitTimeout = PauseControl.instance.UnpausedTime + hitTimeoutLength;
			if (cannonball != null)
			{
				if (cannonball.flaming)
				{
					life = 0;
				}
				// Upgraded balls against non-treasure enemies: only the triple and military ids
				// cost a single life; every other id kills outright.
				if (cannonball.Upgraded && GetComponent<TreasureEnemy>() == null)
				{
					// The upgrade's on-hit particle resource, if any, plays 1.5 units above the
					// enemy and is destroyed after 10 seconds.
					string upgradedOnHitParticle = CannonScript.cannonInfoDb.items[cannonball.UpgradedCannonId].upgradedOnHitParticle;
					if (upgradedOnHitParticle != null)
					{
						ParticleSystem hitParticles = (UnityEngine.Object.Instantiate(Resources.Load(upgradedOnHitParticle)) as GameObject).GetComponent<ParticleSystem>();
						hitParticles.transform.position = base.gameObject.transform.position + Vector3.up * 1.5f;
						hitParticles.Play();
						UnityEngine.Object.Destroy(hitParticles.gameObject, 10f);
					}
					if (cannonball.UpgradedCannonId != "triple" && cannonball.UpgradedCannonId != "military")
					{
						life = 0;
					}
					else
					{
						life--;
					}
					// Each case only records flags or assets; enableRagdoll applies them once this
					// hit or a later one kills the enemy.
					switch (cannonball.UpgradedCannonId)
					{
					case "circus":
						_disappearInsteadOfTurningIntoRagdoll = true;
						cannonball.Deactivate(false);
						break;
					case "chrome":
						_freezeUponDeath = true;
						_specialRagdollMaterial = Resources.Load("default_set/Materials/ballMain", typeof(Material)) as Material;
						break;
					case "pixel":
						_transformIntoObjects = (GameObject)Resources.Load("pixel_set/pixel_cannonball", typeof(GameObject));
						_useTextureFromEnemyOnTransformedObjects = true;
						break;
					case "skull":
						_transformIntoObjects = (GameObject)Resources.Load("skull_set/bone_skull", typeof(GameObject));
						break;
					case "pink":
						_pinkEffect = true;
						break;
					case "ballista":
						_addFireParticlesToRunner = true;
						break;
					case "gold":
						// Gold gives a 20% chance of the coin-burst death; otherwise the body
						// freezes with the gold material.
						_goldEffectOnDeath = UnityEngine.Random.Range(0f, 1f) < 0.2f;
						_freezeUponDeath = true;
						_specialRagdollMaterial = Resources.Load("gold_set/GoldBallMat", typeof(Material)) as Material;
						break;
					case "space":
						_spaceEffect = true;
						break;
					case "tesla":
						_electrifyOnDeath = true;
						break;
					case "steampunk":
						_steampunkEffect = true;
						cannonball.Deactivate(false);
						break;
					case "stealth":
						cannonball.Deactivate(false);
						break;
					case "hotrod":
						_addGreaseParticlesToRunner = true;
						_specialRagdollMaterial = Resources.Load("hotrod_set/GreaseCovering", typeof(Material)) as Material;
						cannonball.Deactivate(false);
						break;
					case "ice":
						_freezeUponDeath = true;
						_attachObject = (GameObject)Resources.Load("ice_set/IceBlock", typeof(GameObject));
						break;
					case "paintball":
						_paintColor = cannonball.GetComponent<PaintballCannonballScript>().Color;
						_specialRagdollMaterial = Resources.Load("paintball_set/PaintCovering", typeof(Material)) as Material;
						// The paint material is cloned so colouring it leaves the loaded asset
						// unchanged.
						_specialRagdollMaterial = (Material)UnityEngine.Object.Instantiate(_specialRagdollMaterial);
						_specialRagdollMaterial.SetColor("_Color", _paintColor);
						_addPaintParticlesToRunner = true;
						break;
					case "military":
						cannonball.Split(5);
						break;
					case "halloween":
						_disappearInsteadOfTurningIntoRagdoll = true;
						cannonball.Deactivate(false);
						break;
					}
				}
				else
				{
					life--;
				}
			}
			else
			{
				life--;
			}
			SendMessage("MsgEnemyHurt", this, SendMessageOptions.DontRequireReceiver);
			// A flaming ball sets life to 0 before the plain decrement takes it below, so any life of
			// 0 or less kills.
			if (life <= 0)
			{
				// Recorded so this ball's later hits on the body are excluded from the
				// flying-enemy achievement.
				_cannonballThatKilledThisEnemy = cannonball;
				TutorialControl.instance.OnEnemyKilled();
				col.gameObject.SendMessage("MsgEnemyKilled", this, SendMessageOptions.DontRequireReceiver);
				// The kill effect spawns unless this is the last alive enemy of a fully spawned
				// wave, the case in which dieInternal starts bullet time.
				if (GameControl.instance.AliveEnemies > 1 || !GameControl.instance.AllCurrentWaveEnemiesSpawned)
				{
					UnityEngine.Object.Instantiate(sfxParticle, base.transform.position + Vector3.up * 3f, Quaternion.identity);
				}
				// A limb name containing "_head" followed by two digits raises the multiplier
				// before die awards points.
				if (new Regex(".*?_head\\d\\d").Match(limb.name).Success)
				{
					_personalScoreMultiplier += 0.25f;
				}
				die();
				// After death the hit limb is pushed at each contact point along the contact
				// normal by the impact speed.
				foreach (ContactPoint contactPoint in col.contacts)
				{
					limb.rigidbody.AddForceAtPosition(contactPoint.normal * col.relativeVelocity.magnitude, contactPoint.point, ForceMode.VelocityChange);
				}
			}
			else
			{
				// A non-lethal hit refreshes the score multiplier timer.
				ScoreControl.instance.RefreshMultiplierTimer();
			}
		}
		col.gameObject.SendMessage("MsgHitEnemy", this, SendMessageOptions.DontRequireReceiver);
		if (bodyPart == BodyPartEnum.HEAD)
		{
			GameControl.instance.hud.DisplayFloatingMessage(Localization.Get("HEADSHOT"), base.transform.position + base.transform.up * 1.8f, Color.green);
		}
		GameControl.instance.Hits++;
	}

	/// <summary>
	/// Removes the enemy, optionally with a smoke puff 1.8 units up. rootBone is destroyed too
	/// because after enableRagdoll it is the enemy's parent rather than its child.
	/// </summary>
	public void disappear(bool smoke = true)
	{
		if (smoke)
		{
			UnityEngine.Object.Instantiate(smokeParticle, base.transform.position + base.transform.up * 1.8f, Quaternion.identity);
		}
		UnityEngine.Object.Destroy(rootBone);
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// A set of prop slots shown together; Chance is its share of the Awake roll and is ignored for
	/// the first theme.
	/// </summary>
	[Serializable]
	public class PropTheme
	{
		public float Chance;

		public PropList[] Slots;
	}

	/// <summary>
	/// One slot, of which Awake shows at most one prop.
	/// </summary>
	[Serializable]
	public class PropList
	{
		public GameObject[] Props;
	}
}
