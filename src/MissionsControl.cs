/*
 * Tracks a fixed chain of three-objective missions, a once-per-server-day daily mission and the
 * sliding banner that announces completions. Game code reports events through the On... methods.
 * Each event turns into Mission.DoProgress on the current mission, which calls
 * OnObjectiveCompleted only when an objective first reaches its requirement. When every objective
 * is done, OnMissionCompleted grants rewards, advances the saved mission index and queues
 * snapshots and reward lists for other screens to dequeue. Update shows queued notifications one
 * at a time. UpdateTimeCrt fetches the server's Unix time to decide which day it is and when the
 * next daily mission unlocks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

public class MissionsControl : MonoBehaviour {
	
	public enum ObjectiveType {
		Score,
		EnemyKnockDown,
		EnemyHit,
		EnemyHitHead,
		Coins,
		Crate,
		Wave,
		PowerupPick,
		PowerupUse,
		UnlockTheme,
		TankTriggerHit,
		ShareHighscore,
		DailyMission,
		Shoot,
		PowerupFinishWave,
		GetLifeFromCrate,
		TentacleHit
	}
	
	public enum LimitationType {
		None,
		SingleMatch,
		SingleWave,
		WithoutDying
	}
	
	/// <summary>
	/// One banner message. Modifier is set only through the four-argument constructor, and Update
	/// reads it only for PowerupUnlock banners, where it names the powerup icon image.
	/// </summary>
	public class Notification {
		public readonly string Title;
		public readonly string Message;
		public readonly IconType IconType;
		public readonly string Modifier;
		
		public Notification(string title, string message, IconType iconType) {
			this.Title = title;
			this.Message = message;
			this.IconType = iconType;
		}
		
		public Notification(string title, string message, IconType iconType, string modifier) {
			this.Title = title;
			this.Message = message;
			this.IconType = iconType;
			this.Modifier = modifier;
		}
	}
	
	/// <summary>
	/// One goal inside a mission. Progress counts up toward Requirement. An empty Modifier accepts
	/// events with any modifier, and LimitationType says which game events wipe unfinished
	/// progress.
	/// </summary>
	public class ObjectiveDefinition {
		public ObjectiveType ObjectiveType;
		public int Requirement;
		public LimitationType LimitationType;
		public string Modifier;
		public int Progress;
		
		public ObjectiveDefinition(ObjectiveType objectiveType, int requirement, LimitationType limitationType, string modifier) {
			this.ObjectiveType = objectiveType;
			this.Requirement = requirement;
			this.LimitationType = limitationType;
			this.Modifier = modifier;
			this.Progress = 0;
		}
		
		public ObjectiveDefinition(ObjectiveType objectiveType, int requirement, LimitationType limitationType)
			: this(objectiveType, requirement, limitationType, string.Empty)
		{
		}
		
		public ObjectiveDefinition(ObjectiveType objectiveType, int requirement, string modifier)
			: this(objectiveType, requirement, LimitationType.None, modifier)
		{
		}
		
		public ObjectiveDefinition(ObjectiveType objectiveType, int requirement)
			: this(objectiveType, requirement, LimitationType.None, string.Empty)
		{
		}
		
		public bool IsComplete { get { return Progress >= Requirement; } }
		
		public string PrefsKey {
			get {
				// Progress is stored in PlayerPrefs under type, modifier and limitation joined
				// together, e.g. "ProgressEnemyKnockDownNORMALENEMYSingleMatch". Objectives in
				// different missions with the same three values share one key.
				return "Progress" + ObjectiveType + Modifier + LimitationType;
			}
		}
		
		public string DescriptiveString {
			get {
				string objectiveStringKey = "MISSIONS_DESCRIPTION_" + ObjectiveType;
				// If the localized template expects a modifier but this objective has none, the
				// "_NOMODIFIER" variant of the string is used instead.
				if (Localization.Get(objectiveStringKey).Contains("{modifier}") && Modifier == string.Empty)
					objectiveStringKey = objectiveStringKey + "_NOMODIFIER";
					
				string localizedModifier = Modifier;
				// The raw modifier is turned into a display name using a per-type string key.
				// Types without a branch here insert the raw modifier text.
				if (localizedModifier != string.Empty) {
					if (ObjectiveType == ObjectiveType.Score)
						localizedModifier = Localization.Get("ITEM_NAME_CANNON_" + Modifier);
					if (ObjectiveType == ObjectiveType.EnemyKnockDown || ObjectiveType == ObjectiveType.EnemyHit)
						localizedModifier = Localization.Get(Modifier + "_NAME");
					if (ObjectiveType == ObjectiveType.Wave)
						localizedModifier = Localization.Get("ITEM_NAME_LEVEL_" + Modifier);
					if (ObjectiveType == ObjectiveType.PowerupPick || ObjectiveType == ObjectiveType.PowerupUse || ObjectiveType == ObjectiveType.PowerupFinishWave)
						localizedModifier = Localization.Get("ITEM_NAME_POWERUP_" + Modifier);
				}
					
				string descriptiveString = Localization.Get(objectiveStringKey);
				descriptiveString = descriptiveString.Replace("{total}", Requirement.ToString(CultureInfo.InvariantCulture));
				descriptiveString = descriptiveString.Replace("{modifier}", localizedModifier);
				// The limitation is shown as a localized suffix in parentheses, or removed
				// entirely when there is none.
				descriptiveString = descriptiveString.Replace("{limitation}", LimitationType == LimitationType.None ? string.Empty : " (" + Localization.Get("MISSIONS_" + LimitationType) + ")");

				// Unfinished multi-step objectives get a remaining-count suffix. For example,
				// Requirement 10 and Progress 7 leave 3, which selects the "PLURAL" string with
				// {left} set to 3. Progress 9 leaves 1 and selects "SINGULAR".
				if (!IsComplete && Requirement > 1)
					descriptiveString = descriptiveString + " " + Localization.Get("MISSIONS_LEFT_" + ((Requirement - Progress > 1) ? "PLURAL" : "SINGULAR")).Replace("{left}", (Requirement - Progress).ToString(CultureInfo.InvariantCulture));
				return descriptiveString;
			}
		}
		
		/// <summary>
		/// Jumps straight to completion and raises the same completion path as normal progress. An
		/// objective that is already complete is left alone, so no second notification or mission
		/// check happens.
		/// </summary>
		public void ForceCompletion() {
			if (IsComplete)
				return;
			
			Progress = Requirement;
			MissionsControl.Instance.OnObjectiveCompleted(this);
		}
	}
	
	/// <summary>
	/// An ordered set of objectives plus the rewards granted when all of them are complete. Its
	/// progress methods work on the shared ObjectiveDefinition instances held in MissionList.
	/// </summary>
	public class Mission {
		public ObjectiveDefinition[] Objectives;
		public MissionReward[] Rewards;
		
		public Mission(ObjectiveDefinition[] objectives, params MissionReward[] rewards) {
			this.Objectives = objectives;
		    this.Rewards = rewards;
		}
		
		/// <summary>
		/// Adds progress to every objective of the given type whose modifier is empty or matches
		/// case-insensitively. The completion callback fires only on the transition from incomplete
		/// to complete, so overshooting the requirement does not notify twice. Events during the
		/// tutorial are ignored.
		/// </summary>
		public void DoProgress(ObjectiveType objectiveType, int progress, string modifier = "") {
			if (TutorialControl.instance != null && TutorialControl.instance.IsInTutorial())
				return;
			
			foreach (var objective in Objectives) {
				if (objective.ObjectiveType == objectiveType) {
					if (objective.Modifier == string.Empty || objective.Modifier.ToLowerInvariant() == modifier.ToLowerInvariant()) {
						bool wasComplete = objective.IsComplete;
						
						objective.Progress += progress;
						
						if (!wasComplete && objective.IsComplete) {
							MissionsControl.Instance.OnObjectiveCompleted(objective);
						
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Clears progress and the saved key for every objective. An UnlockTheme objective is
		/// permanently rewritten as a 10000-point Score objective once all levels are unlocked,
		/// because its event could no longer happen.
		/// </summary>
		public void ResetProgress() {
			foreach (var objective in Objectives) {
				objective.Progress = 0;
				PlayerPrefs.DeleteKey(objective.PrefsKey);
				if (objective.ObjectiveType == ObjectiveType.UnlockTheme && StoreInfo.Get().AllLevelsUnlocked()) {
					objective.ObjectiveType = ObjectiveType.Score;
					objective.Requirement = 10000;
				}
			}
		}
		
		
		/// <summary>
		/// Only unfinished objectives are reset, so a completed objective keeps its completed
		/// state.
		/// </summary>
		public void ResetIncompleteProgress(ObjectiveType objectiveType) {
			foreach (var objective in Objectives.Where(objective => objective.ObjectiveType == objectiveType && !objective.IsComplete)) {
				objective.Progress = 0;
				PlayerPrefs.DeleteKey(objective.PrefsKey);
			}
		}
		
		/// <summary>
		/// Called at match, wave and life boundaries so that limited objectives must be done within
		/// one such span. Completed ones stay complete.
		/// </summary>
		public void ResetIncompleteProgress(LimitationType limitationType) {
			foreach (var objective in Objectives.Where(objective => objective.LimitationType == limitationType && !objective.IsComplete)) {
				objective.Progress = 0;
				PlayerPrefs.DeleteKey(objective.PrefsKey);
			}
		}
		
		/// <summary>
		/// Restores saved progress, defaulting to 0. It applies the same UnlockTheme-to-Score swap
		/// as ResetProgress, so a loaded mission never waits on a theme unlock that cannot happen.
		/// </summary>
		public void LoadProgress() {
			foreach (var objective in Objectives) {
				objective.Progress = PlayerPrefs.GetInt(objective.PrefsKey, 0);
				if (objective.ObjectiveType == ObjectiveType.UnlockTheme && StoreInfo.Get().AllLevelsUnlocked()) {
					objective.ObjectiveType = ObjectiveType.Score;
					objective.Requirement = 10000;
				}
			}
		}
		
		/// <summary>
		/// Writes each objective's progress to PlayerPrefs. This is called on pause and quit rather
		/// than after every event.
		/// </summary>
		public void SaveProgress() {
			foreach (var objective in Objectives)
				PlayerPrefs.SetInt(objective.PrefsKey, objective.Progress);
		}
	}
	
	/// <summary>
	/// A reward definition. Quantity doubles as the coin amount paid instead when an unlock reward
	/// is already owned. Level is filled only on the copies made for reward notification.
	/// </summary>
	public class MissionReward {
		public enum RewardType {
			Coins,
			DoubleCoinPowerup,
			LastResortPowerup,
			RunnersWikiUnlock,
			CannonUnlock,
			ExtraLives,
			PowerupUnlock,
			ThemeUnlock
		}
		
		public RewardType Type;
		public int Quantity;
		public string Modifier;
		public int Level;
		
		public MissionReward(RewardType type, int quantity, string modifier) {
			this.Type = type;
			this.Quantity = quantity;
			this.Modifier = modifier;
		}
		
		public MissionReward(RewardType type, int quantityOrAlternativeCoins) : this(type, quantityOrAlternativeCoins, string.Empty) {}
		/// <summary>
		/// Argument order is swapped relative to the main constructor. For example, (CannonUnlock,
		/// "military", 500) means unlock "military", or pay 500 coins if it is already owned.
		/// </summary>
		public MissionReward(RewardType type, string modifier, int alternativeCoins) : this(type, alternativeCoins, modifier) {}
	}
	
	public enum IconType {
		ObjectiveComplete,
		MissionComplete,
		DailyComplete,
		PowerupUnlock
	}
	
	public enum NotificationStatus {
		Uninitialized,
		MovingUp,
		Waiting,
		MovingDown
	}
	
	public UIToolkit Toolkit;
	public UIToolkit DimboToolkit;
	
	public GameObject FanfarePrefab;
	public AudioClip ObjectiveCompletedSound;
	public AudioClip MissionCompletedSound;

	/// <summary>
	/// Matches the number of entries in MissionList. Level stops rising here.
	/// </summary>
	public const int MaxLevel = 20;
	
	/// <summary>
	/// Twenty missions, each with three objectives and two rewards, played in order. After the last
	/// one completes, play wraps back to the first.
	/// </summary>
	public static readonly Mission[] MissionList = new Mission[] {
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 5),
				new ObjectiveDefinition(ObjectiveType.Score, 1000, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.EnemyKnockDown, 10, LimitationType.SingleMatch, "NORMALENEMY")
			},
			
			new MissionReward(MissionReward.RewardType.Coins, 250),
			new MissionReward(MissionReward.RewardType.RunnersWikiUnlock, 250)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 5, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.Coins, 500),
				new ObjectiveDefinition(ObjectiveType.Crate, 5)
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, 100, "hotrod"),
			new MissionReward(MissionReward.RewardType.Coins, 250)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Score, 5000),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 5, "CHICKEN"),
				new ObjectiveDefinition(ObjectiveType.EnemyKnockDown, 10, "FATENEMY")
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, 250, "circus"),
			new MissionReward(MissionReward.RewardType.ExtraLives, 2)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Score, 10000),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 3, LimitationType.SingleWave),
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 10, LimitationType.SingleMatch)
			},
			
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 2),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "military", 500)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Shoot, 50),
				new ObjectiveDefinition(ObjectiveType.Coins, 1250),
				new ObjectiveDefinition(ObjectiveType.TankTriggerHit, 10)
			},
			
			new MissionReward(MissionReward.RewardType.Coins, 500),
			new MissionReward(MissionReward.RewardType.ThemeUnlock, 1000, "pirates")
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 3, LimitationType.SingleWave, "porcupine"),
				new ObjectiveDefinition(ObjectiveType.PowerupFinishWave, 3, "PUNCH"),
				new ObjectiveDefinition(ObjectiveType.Wave, 20)
			},
			
			new MissionReward(MissionReward.RewardType.ExtraLives, 3),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "pirate", 500)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Score, 25000, "PIRATE"),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 5, "PIRANHA"),
				new ObjectiveDefinition(ObjectiveType.DailyMission, 3)
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, "potato", 500),
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 2)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Score, 40000),
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 20),
				new ObjectiveDefinition(ObjectiveType.PowerupFinishWave, 3)
			},
			
			new MissionReward(MissionReward.RewardType.Coins, 750),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "volcannon", 500)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.GetLifeFromCrate, 3),
				new ObjectiveDefinition(ObjectiveType.Coins, 2500),
				new ObjectiveDefinition(ObjectiveType.Shoot, 150, LimitationType.WithoutDying)
			},
			
			new MissionReward(MissionReward.RewardType.ExtraLives, 4),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "pink", 1000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Wave, 10, LimitationType.WithoutDying),
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 7, LimitationType.SingleWave),
				new ObjectiveDefinition(ObjectiveType.DailyMission, 5)
			},
			
			new MissionReward(MissionReward.RewardType.ThemeUnlock, 1000, "medieval"),
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 4)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.PowerupFinishWave, 5, "PIRANHA"),
				new ObjectiveDefinition(ObjectiveType.Score, 75000, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.Wave, 12, LimitationType.SingleMatch, "DEFAULT")
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, "ballista", 1000),
			new MissionReward(MissionReward.RewardType.Coins, 1000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 3, LimitationType.SingleMatch, "KOMODO"),
				new ObjectiveDefinition(ObjectiveType.EnemyKnockDown, 3, LimitationType.SingleWave, "GIRLPIRATE"),
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 50)
			},
			
			new MissionReward(MissionReward.RewardType.ExtraLives, 5),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "pixel", 1000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 15),
				new ObjectiveDefinition(ObjectiveType.Coins, 1000, LimitationType.WithoutDying),
				new ObjectiveDefinition(ObjectiveType.PowerupFinishWave, 10)
			},
			
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 5),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "paintball", 1250)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.TentacleHit, 15, LimitationType.SingleWave),
				new ObjectiveDefinition(ObjectiveType.Score, 25000, LimitationType.SingleWave),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 5, LimitationType.SingleWave)
			},
			
			new MissionReward(MissionReward.RewardType.ExtraLives, 6),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "skull", 1000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.EnemyKnockDown, 20, "TOUGHBALLOONMEDIEVAL"),
				new ObjectiveDefinition(ObjectiveType.ShareHighscore, 1),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 3, LimitationType.SingleWave, "ANVIL")
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, "steampunk", 800),
			new MissionReward(MissionReward.RewardType.ExtraLives, 6)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Coins, 5000),
				new ObjectiveDefinition(ObjectiveType.DailyMission, 7),
				new ObjectiveDefinition(ObjectiveType.Crate, 20)
			},
			
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 6),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "tesla", 2000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Shoot, 300),
				new ObjectiveDefinition(ObjectiveType.Score, 100000, "TESLA"),
				new ObjectiveDefinition(ObjectiveType.PowerupPick, 25)
			},
			
			new MissionReward(MissionReward.RewardType.Coins, 1750),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "space", 1750)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Score, 200000),
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 20, LimitationType.SingleWave),
				new ObjectiveDefinition(ObjectiveType.Wave, 15, LimitationType.SingleMatch)
			},
			
			new MissionReward(MissionReward.RewardType.ExtraLives, 7),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "ice", 2000)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.EnemyHitHead, 50, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.Score, 250000, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 6, LimitationType.SingleWave)
			},
			
			new MissionReward(MissionReward.RewardType.CannonUnlock, "triple", 3000),
			new MissionReward(MissionReward.RewardType.LastResortPowerup, 7)
		),
		
		new Mission(
			new ObjectiveDefinition[] {
				new ObjectiveDefinition(ObjectiveType.Wave, 20, LimitationType.SingleMatch),
				new ObjectiveDefinition(ObjectiveType.Shoot, 500),
				new ObjectiveDefinition(ObjectiveType.PowerupUse, 5, "CHICKEN_SQUAD")
			},
			
			new MissionReward(MissionReward.RewardType.Coins, 2000),
			new MissionReward(MissionReward.RewardType.CannonUnlock, "stealth", 3000)
		),
	};
	
	/// <summary>
	/// Daily reward ladder indexed by streak length and capped at the last entry. A streak of five
	/// or more days keeps paying the 1000-coin entry.
	/// </summary>
	public static readonly MissionReward[] DailyRewards = {
		new MissionReward(MissionReward.RewardType.Coins, 250),
		new MissionReward(MissionReward.RewardType.LastResortPowerup, 2),
		new MissionReward(MissionReward.RewardType.Coins, 500),
		new MissionReward(MissionReward.RewardType.LastResortPowerup, 3),
		new MissionReward(MissionReward.RewardType.Coins, 1000)
	};
	
	static MissionsControl _instance;
	
	Vector3 _hiddenPosition;
	Vector3 _shownPosition;
	
	UISprite _notificationBackground;
	UIText _notificationTitle;
	UIText _notificationMessage;

	int _currentMissionIndex;	
	bool _updatingTime;
	/// <summary>
	/// Stays at -1 until the server time has been fetched, which keeps HasDailyMissionAvailable
	/// false until then.
	/// </summary>
	int _currentServerDay = -1;
	int _lastDailyMissionDay;
	/// <summary>
	/// The UTC moment, on the device clock, when the next server day begins. It is persisted as a
	/// Unix timestamp so the countdown survives restarts.
	/// </summary>
	DateTime _localTimeForNextDailyMission;
	/// <summary>
	/// Cached Level. It is reset to -1 when a mission completes, so the next read reloads
	/// MissionsCompleted.
	/// </summary>
	int _localLevel = -1;
	GameObject _fanfareLeft;
	GameObject _fanfareRight;
	readonly Dictionary<IconType, UISprite> _notificationIcons = new Dictionary<IconType, UISprite>();

	Notification _currentNotification = null;
	NotificationStatus _currentNotificationStatus;
	float _currentNotificationStatusTime;
	
	readonly Queue<Notification> _pendingNotifications = new Queue<Notification>();
	/// <summary>
	/// Maps a powerup name to the Time.time of its last use. OnWaveEnded reads it to credit
	/// powerups that finished a wave.
	/// </summary>
	readonly Dictionary<string, float> _lastTimePowerupsUsed = new Dictionary<string, float>();
	
	/// <summary>
	/// Reward lists and objective snapshots wait here for other screens to collect them. The
	/// dequeuing properties throw if read while the queue is empty, so check
	/// HasMissionRewardsToNotify first.
	/// </summary>
	readonly Queue<List<MissionReward>> _rewardsPendingNotification = new Queue<List<MissionReward>>();
	readonly Queue<ObjectiveDefinition[]> _objectivesToNotify = new Queue<ObjectiveDefinition[]>();
				
	/// <summary>
	/// Lazily creates the singleton from the "MissionsControlPrefab" resource and keeps it across
	/// scene loads. Awake runs during Instantiate, so the returned component is already
	/// initialized.
	/// </summary>
	public static MissionsControl Instance {
		get {
			if (_instance == null) {
				GameObject newInstanceObject = (GameObject)GameObject.Instantiate(Resources.Load("MissionsControlPrefab", typeof(GameObject)));
				newInstanceObject.name = "MissionsControl";
				DontDestroyOnLoad(newInstanceObject);
				_instance = newInstanceObject.GetComponent<MissionsControl>();
			}
			return _instance;
		}
	}

	public Mission CurrentMission {
		get { return MissionList[_currentMissionIndex]; }
	}
	
	public string TimeUntilNextDailyMission {
		get {
			TimeSpan timeLeft = TimeLeft;
			// Only the Hours component is printed, which is enough because the countdown is under
			// a day. For example, 1 h 5 min 9 s prints "1:05:09".
			return string.Format("{0:D1}:{1:D2}:{2:D2}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
		}
	}

	
	public TimeSpan TimeLeft {
		get {
			TimeSpan timeLeft = _localTimeForNextDailyMission - DateTime.UtcNow;
			// When the countdown has run out, zero is returned and a server refresh is started.
			// The refresh moves the next-day moment forward once it succeeds.
			if (timeLeft.Ticks < 0) { //The timer thinks we're past a day, recheck on the server
				timeLeft = new TimeSpan(0);
				UpdateTime();
			}

			return timeLeft;
		}
	}

	
	public bool HasDailyMissionAvailable {
		// True once the server day is later than the day a daily mission was last finished.
		get { return _currentServerDay > _lastDailyMissionDay; }
	}

	string timeServerErrors = string.Empty;
	
	/// <summary>
	/// Draws any accumulated time-server error text at a fixed screen position.
	/// </summary>
	void OnGUI() {
		GUI.Label(new Rect(100, 100, 100, 100), timeServerErrors);
	}

	/// <summary>
	/// Counts tokens toward today's daily mission. Setting it to 3 or more stores 0 and completes
	/// the daily mission. Writes are ignored while no daily mission is available.
	/// </summary>
	public int DailyTokens {
		get { return PlayerPrefs.GetInt("DailyTokens", 0);}
		set {
			if (!HasDailyMissionAvailable)
				return;

			if (value < 3) {
				PlayerPrefs.SetInt("DailyTokens", value);
			} else {
				PlayerPrefs.SetInt("DailyTokens", 0);
				OnDailyMissionCompleted();
			}
		}
	}

	public int DailyMissionStreak {
		get { return PlayerPrefs.GetInt("DailyMissionStreak", 0); }
		set { PlayerPrefs.SetInt("DailyMissionStreak", value); }
	}

	public int DailyRewardLevel {
		get {
			// The streak only counts if the last daily mission was yesterday or today. Otherwise
			// the ladder restarts at 0. For example, a streak of 7 is capped to index 4.
			return _lastDailyMissionDay >= _currentServerDay - 1 ? Mathf.Min(DailyMissionStreak, DailyRewards.Length - 1) : 0;
		}
	}

	public int Level {
		get {
			if (_localLevel < 0)
				_localLevel = PlayerPrefs.GetInt("MissionsCompleted", 0) + 1;
			return Mathf.Min(_localLevel, MaxLevel);
		}
	}

	public float CurrentLevelProgress {
		get {
			// Fraction of the current mission's objectives that are complete. For example, 2 of 3
			// gives about 0.667. At the max level it reports full.
			return Level >= MaxLevel ? 1 : CurrentMission.Objectives.Count(o => o.IsComplete) / (float)CurrentMission.Objectives.Length;
		}
	}

	public bool HasMissionRewardsToNotify {
		get { return _rewardsPendingNotification.Count > 0; }
	}
	
	public List<MissionReward> MissionRewardToNotify {
		get { return _rewardsPendingNotification.Dequeue(); }
	}
	
	public ObjectiveDefinition[] ObjectivesToNotify {
		get { return _objectivesToNotify.Dequeue(); }
	}
	
	/// <summary>
	/// Queues deep copies of the current objectives, progress included. Later progress on the live
	/// objectives therefore does not change what a results screen shows.
	/// </summary>
	void EnqueueCurrentObjectives() {
		ObjectiveDefinition[] notificationList = new ObjectiveDefinition[CurrentMission.Objectives.Length];
		for (int i = 0; i < CurrentMission.Objectives.Length; i++) {
			notificationList[i] = new ObjectiveDefinition(CurrentMission.Objectives[i].ObjectiveType, CurrentMission.Objectives[i].Requirement, CurrentMission.Objectives[i].LimitationType, CurrentMission.Objectives[i].Modifier);
			notificationList[i].Progress = CurrentMission.Objectives[i].Progress;
		}
		_objectivesToNotify.Enqueue(notificationList);
	}
	
	public void Awake() {
		if (UI.instance == null)
			UI.instance = GetComponent<UI>();
		// A saved index past the end of MissionList falls back to the first mission.
		_currentMissionIndex = PlayerPrefs.GetInt("CurrentMissionIndex", 0);
		if (_currentMissionIndex >= MissionList.Length)
			_currentMissionIndex = 0;
		
		CurrentMission.LoadProgress();
		// Starts the server time fetch. Daily-mission state stays unavailable until it completes.
		UpdateTime();
		_lastDailyMissionDay = PlayerPrefs.GetInt("LastDailyMissionDay", 0);
		// Loads the cached countdown target so TimeLeft has a value before the server answers.
		_localTimeForNextDailyMission = TimestampToDatetime(PlayerPrefs.GetInt("LocalTimeForNextDailyMission", 0));
		
		UIFont orangeFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
		UIFont whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
			
		_notificationBackground = Toolkit.addSprite("notificador_bg.png", 0, 0);
		_notificationBackground.pixelsFromTop(0, 0);
		
		_notificationTitle = orangeFont.addTextInstance(string.Empty, 0, 0);
		_notificationTitle.textScale = 0.8f;
		_notificationTitle.kerningScale = 0.85f;
		_notificationTitle.parent = _notificationBackground;
		_notificationTitle.pixelsFromTopLeft(5, 16);
		
		_notificationMessage = whiteFont.addTextInstance(string.Empty, 0, 0);
		_notificationMessage.textScale = 0.8f;
		_notificationMessage.kerningScale = 0.85f;
		_notificationMessage.parent = _notificationBackground;
		_notificationMessage.pixelsFromLeft(12, 16);
		
		_notificationIcons[IconType.ObjectiveComplete] = Toolkit.addSprite("objective_complete.png", 0, 0);
		_notificationIcons[IconType.MissionComplete] = Toolkit.addSprite("mission_complete.png", 0, 0);
		_notificationIcons[IconType.DailyComplete] = Toolkit.addSprite("daily_stars.png", 0, 0);
		_notificationIcons[IconType.PowerupUnlock] = Toolkit.addSprite("mission_complete.png", 0, 0);
		
		// Every icon is parented to the banner. Daily and powerup icons use a different right-edge
		// offset than the other two.
		foreach (var pair in _notificationIcons) {
			pair.Value.parent = _notificationBackground;
			if (pair.Key == IconType.DailyComplete || pair.Key == IconType.PowerupUnlock)
				pair.Value.pixelsFromRight(10, 16);
			else
				pair.Value.pixelsFromRight(16);
		}
		
		// The shown position is the banner's top-anchored spot. Re-anchoring it by its bottom edge
		// at the top gives the hidden position, and Update slides between the two.
		_shownPosition = _notificationBackground.position;
		_notificationBackground.pixelsFromTop(0, 0, UIyAnchor.Bottom, UIxAnchor.Center);
		_hiddenPosition = _notificationBackground.position;
		
		_fanfareLeft = (GameObject)Instantiate(FanfarePrefab);
		// The left fanfare is turned 180 degrees around Y so it mirrors the right one.
		_fanfareLeft.transform.eulerAngles += Vector3.up * 180;
		_fanfareLeft.transform.parent = this.gameObject.transform;
		_fanfareRight = (GameObject)Instantiate(FanfarePrefab);
		_fanfareRight.transform.parent = this.gameObject.transform;
		
	}
	
	public void OnApplicationPause(bool pause) {
		// Skips the work when no singleton has been assigned.
		if (_instance == null)
			return;
		
		// Progress is saved when the app is paused. On resume the server time is refetched, since
		// the day may have changed.
		if (pause)
			CurrentMission.SaveProgress();
		else
			UpdateTime();
	}
	
	public void OnApplicationQuit() {
		if (_instance == null)
			return;
			
		CurrentMission.SaveProgress();
	}

	public void Update() {
		// Only one notification is shown at a time. The next one is taken from the queue after the
		// current one clears.
		if (_currentNotification == null && _pendingNotifications.Count > 0)
			_currentNotification = _pendingNotifications.Dequeue();
		
		if (_currentNotification == null)
			return;
		
		switch(_currentNotificationStatus) {
			// First frame of a notification: set the text, highlight any bracketed section of the
			// message in yellow, show only the matching icon, and play effects and sound.
			case NotificationStatus.Uninitialized:
				_notificationTitle.text = _currentNotification.Title;
				_notificationTitle.updateText();
				_notificationMessage.text = _currentNotification.Message;
				_notificationMessage.setColorForAllLetters(Color.white);
				_notificationMessage.ColorizeSection(Color.yellow, '[', ']');

				if(_currentNotification.IconType == IconType.PowerupUnlock && _notificationIcons[IconType.PowerupUnlock] != null) {
					_notificationIcons[IconType.PowerupUnlock].setSpriteImage(("powerup_icons/" + _currentNotification.Modifier) + ".png");
				}
				
				
				foreach (var iconType in _notificationIcons.Keys)
					_notificationIcons[iconType].visible = iconType == _currentNotification.IconType;
				
				// Mission, daily and powerup banners play the fanfare particles and the louder
				// sound. Objective banners only play the objective sound.
				if (_currentNotification.IconType == IconType.MissionComplete || _currentNotification.IconType == IconType.DailyComplete || _currentNotification.IconType == IconType.PowerupUnlock) {
					_fanfareLeft.GetComponentInChildren<ParticleSystem>().Play();
					_fanfareRight.GetComponentInChildren<ParticleSystem>().Play();
					GetComponent<AudioSource>().PlayOneShot(MissionCompletedSound);
				} else {
					GetComponent<AudioSource>().PlayOneShot(ObjectiveCompletedSound);
				}

				_currentNotificationStatus = NotificationStatus.MovingUp;
				_currentNotificationStatusTime = Time.time;
			
				// Falls through so the banner starts moving on the same frame it was set up.
				goto case NotificationStatus.MovingUp;
			case NotificationStatus.MovingUp:
				float timeProgressUp = Mathf.Clamp01((Time.time - _currentNotificationStatusTime) / 1f);
				// Over one second, sin(t*pi/2) eases out from hidden to shown. For example, at
				// t=0.5 the banner is about 71% of the way there.
				_notificationBackground.position = Vector3.Lerp(_hiddenPosition, _shownPosition, Mathf.Sin(timeProgressUp * Mathf.PI / 2));
			
				// Each fanfare sits 5 units forward at the midpoint of one side of the banner
				// mesh, using vertices 0 and 1 for the left side and vertices 2 and 3 for the
				// right.
				_fanfareLeft.transform.position = Vector3.forward * 5 + (_notificationBackground.meshVerts[0] + _notificationBackground.meshVerts[1]) / 2;
				_fanfareRight.transform.position = Vector3.forward * 5 + (_notificationBackground.meshVerts[2] + _notificationBackground.meshVerts[3]) / 2;

				if (timeProgressUp >= 1f) {
					_currentNotificationStatus = NotificationStatus.Waiting;
					_currentNotificationStatusTime = Time.time;
				}
			break;
			case NotificationStatus.Waiting:
				// The banner stays on screen for 3 seconds before the particles stop and it slides
				// back.
				if ((Time.time - _currentNotificationStatusTime) >= 3f) {
					_fanfareLeft.GetComponentInChildren<ParticleSystem>().Stop();
					_fanfareRight.GetComponentInChildren<ParticleSystem>().Stop();
					_currentNotificationStatus = NotificationStatus.MovingDown;
					_currentNotificationStatusTime = Time.time;
				}
			break;
			case NotificationStatus.MovingDown:
				float timeProgressDown = Mathf.Clamp01((Time.time - _currentNotificationStatusTime) / 1f);
				// sin((1+t)*pi/2) falls from 1 to 0 as t goes from 0 to 1, so the same lerp runs
				// in reverse back to hidden.
				_notificationBackground.position = Vector3.Lerp(_hiddenPosition, _shownPosition, Mathf.Sin((1+timeProgressDown) * Mathf.PI / 2));

				_fanfareLeft.transform.position = Vector3.forward * 5 + (_notificationBackground.meshVerts[0] + _notificationBackground.meshVerts[1]) / 2;
				_fanfareRight.transform.position = Vector3.forward * 5 + (_notificationBackground.meshVerts[2] + _notificationBackground.meshVerts[3]) / 2;
				
				// Resetting the status lets the next queued notification start from the setup
				// step.
				if (timeProgressDown >= 1f) {
					_currentNotificationStatus = NotificationStatus.Uninitialized;
					_currentNotification = null;
				}
			break;
		}
	}
	
	public void DoNotification(Notification notification) {
		_pendingNotifications.Enqueue(notification);
	}
	
	public void OnGameStarted() {
		// Limited objectives restart with each match. Completed ones are kept.
		CurrentMission.ResetIncompleteProgress(LimitationType.SingleMatch);
		CurrentMission.ResetIncompleteProgress(LimitationType.SingleWave);
		CurrentMission.ResetIncompleteProgress(LimitationType.WithoutDying);
		
		// Leftovers from a previous match are dropped, then a fresh snapshot of the current
		// objectives is queued.
		_rewardsPendingNotification.Clear();
		_objectivesToNotify.Clear();
		EnqueueCurrentObjectives();
	}
	
	public void OnGameEnded() {
	}
	
	public void OnWaveStarted(int waveNumber) {
		CurrentMission.ResetIncompleteProgress(LimitationType.SingleWave);
	}
	
	public void OnWaveEnded(int waveNumber) {
		// Wave objectives are filtered by the equipped level, so a "DEFAULT" modifier only counts
		// waves played on that level.
		CurrentMission.DoProgress(ObjectiveType.Wave, 1, StoreInfo.Get().equippedLevel);
		
		// Any powerup used within the last 8 seconds counts as finishing the wave. For example,
		// one used at Time.time 100 counts if the wave ends before 108.
		foreach (var powerupUsageEntry in _lastTimePowerupsUsed) {
			if (Time.time - powerupUsageEntry.Value < 8) {
				CurrentMission.DoProgress(ObjectiveType.PowerupFinishWave, 1, powerupUsageEntry.Key);
			}
		}
		
	}

	public void OnEnemyHit(EnemyBase enemy, string limbName) {
		string enemyName = enemy.OriginalPrefabName;
		
		CurrentMission.DoProgress(ObjectiveType.EnemyHit, 1, enemyName);
		// A head hit is any limb name containing "_head" followed by two digits, such as
		// "enemy_head01". The enemy is credited with a plain hit either way.
		if (new Regex(".*?_head\\d\\d").Match(limbName).Success) {
			CurrentMission.DoProgress(ObjectiveType.EnemyHitHead, 1, enemyName);
		}
	}
	
	public void OnEnemyDefeated(EnemyBase enemy) {
		string enemyName = enemy.OriginalPrefabName;
		CurrentMission.DoProgress(ObjectiveType.EnemyKnockDown, 1, enemyName);
	}
	
	public void OnScoringPoints(int points) {
		// The equipped cannon is the modifier, so a cannon-specific Score objective only advances
		// while that cannon is equipped.
		CurrentMission.DoProgress(ObjectiveType.Score, points, StoreInfo.Get().equippedCannon);
	}
	
	public void OnCoinsAcquired(int coins) {
		CurrentMission.DoProgress(ObjectiveType.Coins, coins, string.Empty);
	}
	
	public void OnCratePicked() {
		CurrentMission.DoProgress(ObjectiveType.Crate, 1, string.Empty);
	}
	
	public void OnPowerupPicked(string powerup) {
		CurrentMission.DoProgress(ObjectiveType.PowerupPick, 1, powerup);
	}
	
	public void OnPowerupUsed(string powerup) {
		CurrentMission.DoProgress(ObjectiveType.PowerupUse, 1, powerup);
		// The last-use time is recorded for the wave-end check in OnWaveEnded.
		_lastTimePowerupsUsed[powerup] = Time.time;
	}
	
	public void OnThemeUnlocked() {
		CurrentMission.DoProgress(ObjectiveType.UnlockTheme, 1, string.Empty);
	}
	
	public void OnTankTriggerHit() {
		CurrentMission.DoProgress(ObjectiveType.TankTriggerHit, 1, string.Empty);
	}
	
	public void OnSharedHighscore() {
		CurrentMission.DoProgress(ObjectiveType.ShareHighscore, 1, string.Empty);
	}
	
	public void OnCannonFired() {
		CurrentMission.DoProgress(ObjectiveType.Shoot, 1, string.Empty);
	}
	
	public void OnLostLife() {
		// Losing a life wipes unfinished WithoutDying objectives.
		CurrentMission.ResetIncompleteProgress(LimitationType.WithoutDying);
	}
	
	public void OnPickedLifeFromCrate() {
		CurrentMission.DoProgress(ObjectiveType.GetLifeFromCrate, 1, string.Empty);
	}
	
	public void OnTentacleHit() {
		CurrentMission.DoProgress(ObjectiveType.TentacleHit, 1, string.Empty);
	}
	
	/// <summary>
	/// Queues an objective banner. When this completion leaves every objective done, the mission is
	/// closed out.
	/// </summary>
	void OnObjectiveCompleted(ObjectiveDefinition objective) {
		DoNotification(new Notification(Localization.Get("MISSIONS_OBJECTIVE_TITLE"), objective.DescriptiveString, IconType.ObjectiveComplete));
		
		if (CurrentMission.Objectives.All(missionObjective => missionObjective.IsComplete))
			OnMissionCompleted();
	}
	
	void OnMissionCompleted() {
		MissionReward[] rewards = CurrentMission.Rewards;
		var rewardsToNotify = new List<MissionReward>();
		
		StringBuilder rewardTextBuilder = new StringBuilder(Localization.Get("MISSIONS_REWARD_NOTIFIER_YOUR_REWARD"));
		rewardTextBuilder.Append(" ");

		foreach (var reward in rewards) {
			// Notification copies are made before DoReward runs, so they keep the original type
			// even if an owned unlock is converted to coins. Level is MissionsCompleted + 2, the
			// level being reached. For example, 3 completed before this mission gives 5.
			rewardsToNotify.Add(new MissionReward(reward.Type, reward.Quantity, CultureInfo.CurrentCulture.TextInfo.ToTitleCase(reward.Modifier)) { Level = PlayerPrefs.GetInt("MissionsCompleted") + 2 });
			// StringBuilder.Replace substitutes {quantity} across the whole builder built so far,
			// then ", " separates entries.
			rewardTextBuilder.Append(Localization.Get("MISSIONS_REWARD_" + reward.Type + reward.Modifier)).Replace("{quantity}", reward.Quantity.ToString());
			rewardTextBuilder.Append(", ");

			DoReward(reward);
		}

		// Trim removes the final ", " left by the loop.
		DoNotification(new Notification(Localization.Get("MISSIONS_MISSION_TITLE"), rewardTextBuilder.ToString().Trim(new char[]{' ',','}), IconType.MissionComplete));
		
		_rewardsPendingNotification.Enqueue(rewardsToNotify);

		// The finished mission is reset first, so its stored progress is clear if the list wraps
		// back to it. The index then advances and wraps to 0 after the last mission.
		CurrentMission.ResetProgress();
		if (++_currentMissionIndex >= MissionList.Length)
			_currentMissionIndex = 0;
		
		PlayerPrefs.SetInt("CurrentMissionIndex", _currentMissionIndex);
		PlayerPrefs.SetInt("MissionsCompleted", PlayerPrefs.GetInt("MissionsCompleted", 0) + 1);
		// Forces Level to reread the new MissionsCompleted count.
		_localLevel = -1;
		
		// The newly current mission starts from zero, including its saved keys, before its
		// snapshot is queued.
		CurrentMission.ResetProgress();

		EnqueueCurrentObjectives();
	}
	
	void OnDailyMissionCompleted() {
		if (!HasDailyMissionAvailable)
			return;
		
		// The streak continues if the previous daily mission was yesterday. This is computed
		// before the last day is overwritten.
		bool continuesStreak = _lastDailyMissionDay >= _currentServerDay - 1;
		_lastDailyMissionDay = _currentServerDay;
		PlayerPrefs.SetInt("LastDailyMissionDay", _lastDailyMissionDay);
		
		// After the update above, DailyRewardLevel equals min(streak before increment, 4). For
		// example, with streak 1 continuing, index 1 pays 2 LastResort powerups and the streak
		// becomes 2. A broken streak pays index 0, 250 coins, and the streak resets to 1.
		MissionReward reward = DailyRewards[Mathf.Min(continuesStreak ? DailyRewardLevel : 0, DailyRewards.Length - 1)];
		DoReward(reward);
		var key = "MISSIONS_DAILY_REWARD_" + reward.Type.ToString().ToUpperInvariant();
		DoNotification(new Notification(Localization.Get("MISSIONS_DAILY_COMPLETE_TITLE"), Localization.Get(key).Replace("{quantity}", reward.Quantity.ToString()), IconType.DailyComplete));
		
		// Finishing a daily mission also advances any DailyMission objective in the main mission.
		CurrentMission.DoProgress(ObjectiveType.DailyMission, 1);
		
		if (continuesStreak) {
			DailyMissionStreak++;
		} else {
			DailyMissionStreak = 1;
		}
	}
	
	
	/// <summary>
	/// Applies one reward to the store and prefs. An unlock that is already owned is turned into a
	/// coin reward of Quantity, and that change is written into the passed reward object.
	/// </summary>
	void DoReward(MissionReward reward) {
		if (reward.Type == MissionReward.RewardType.RunnersWikiUnlock && PlayerPrefs.GetInt("unlockRunnersWiki", 0) == 1 ||
			reward.Type == MissionReward.RewardType.CannonUnlock && PlayerPrefs.GetInt("unlockCannon_" + reward.Modifier, 0) == 1 ||
			reward.Type == MissionReward.RewardType.ThemeUnlock && PlayerPrefs.GetInt("unlockLevel_" + reward.Modifier, 0) == 1) {
				reward.Type = MissionReward.RewardType.Coins;
				reward.Modifier = string.Empty;
		}
		
		switch (reward.Type) {
			case MissionReward.RewardType.Coins:
				StoreInfo.Get().coinBalance += reward.Quantity;
			break;
			
			case MissionReward.RewardType.DoubleCoinPowerup:
				StoreInfo.Get().doubleCoinsPowerupBalance += reward.Quantity;
			break;
			
			case MissionReward.RewardType.LastResortPowerup:
				StoreInfo.Get().lastResortPowerupBalance += reward.Quantity;
			break;
			
			case MissionReward.RewardType.RunnersWikiUnlock:
				PlayerPrefs.SetInt("unlockRunnersWiki", 1);
			break;
			
			case MissionReward.RewardType.CannonUnlock:
				StoreInfo.Get().AcquireCannonItem(reward.Modifier);
			break;

			case MissionReward.RewardType.PowerupUnlock:
				StoreInfo.Get().AcquirePowerupItem(reward.Modifier);
				StoreInfo.Get().EnqueuePowerUp(reward.Modifier);
			break;
			
			case MissionReward.RewardType.ExtraLives:
				StoreInfo.Get().extraLivesBalance += reward.Quantity;
			break;
			
			case MissionReward.RewardType.ThemeUnlock:
				// The unlock flag is checked again so a theme is marked unlocked and announced
				// only once. OnThemeUnlocked then feeds UnlockTheme objectives.
				if (PlayerPrefs.GetInt("unlockLevel_" + reward.Modifier, 0) == 0) {
					StoreInfo.Get().levelInfo.items[reward.Modifier].status = BuyStatus.UNLOCKED;
					PlayerPrefs.SetInt("unlockLevel_" + reward.Modifier, 1);
					MissionsControl.Instance.OnThemeUnlocked();
					AchievementControl.instance.DoAchievementMessage(Localization.Get("LEVEL_UNLOCK_HEADLINE"), Localization.Get("LEVEL_UNLOCK_" + reward.Modifier.ToUpperInvariant()));
				}
			break;
		}
	}
	
	public void UpdateTime() {
		StartCoroutine(UpdateTimeCrt());
	}
	
	IEnumerator UpdateTimeCrt() {
		// Only one fetch runs at a time. Extra calls while a request is pending return
		// immediately.
		if (_updatingTime)
			yield break;
		
		_updatingTime = true;
		WWW www = new WWW("http://timeserver.example/time.php");
		yield return www;
		
		if (www.error != null) {
			timeServerErrors += www.error;
			_updatingTime = false;
			yield break;
		}
		
		int timestamp;
		// The response must be an integer Unix timestamp. Anything else leaves the current day and
		// countdown unchanged.
		if (!int.TryParse(www.text, out timestamp)) {
			_updatingTime = false;
			yield break;
		}

		DateTime serverTime = TimestampToDatetime(timestamp);
		// Midnight of the next server day. For example, server time 22:30 gives 1.5 hours until
		// the next daily mission.
		DateTime timeForNextDaily = new DateTime(serverTime.Year, serverTime.Month, serverTime.Day).AddDays(1);
		
		// The remaining time is added to the device's UTC clock, so the countdown follows device
		// time until the next refetch.
		_localTimeForNextDailyMission = DateTime.UtcNow + (timeForNextDaily - serverTime);
		PlayerPrefs.SetInt("LocalTimeForNextDailyMission", DatetimeToTimestamp(_localTimeForNextDailyMission));
		
		// Integer division by 86400 gives the day number. For example, 86400*19000 + 3600 is day
		// 19000.
		_currentServerDay = timestamp / (60 * 60 * 24); //Unix timestamp is seconds after UTC 1/1/1970
		_updatingTime = false;
	}
	
	/// <summary>
	/// Treats the timestamp as seconds after the Unix epoch.
	/// </summary>
	DateTime TimestampToDatetime(int timestamp) {
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		return dateTime.AddSeconds(timestamp);
	}
	
	/// <summary>
	/// Inverse of TimestampToDatetime, flooring to whole seconds.
	/// </summary>
	int DatetimeToTimestamp(DateTime dateTime) {
		return  Mathf.FloorToInt((float)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
	}
}
