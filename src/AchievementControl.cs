/*
 * Watches gameplay events to decide when achievements are earned, keeps completion in PlayerPrefs
 * and reports unlocks to Unity's Social platform. Gameplay code calls the On... methods on the
 * shared instance; these set per-game, per-wave or per-event flags and call DoAchievement when a
 * condition holds. DoAchievement writes the achievementCompleted_, achievementTick_ and
 * achievementReported_ keys, queues an unlock message for the tray (read back through
 * HasAchievementMessage and GetNextAchievementMessage), and reports to the platform until a report
 * succeeds. Start authenticates, and on success the platform's completed achievements are copied
 * into the same PlayerPrefs keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementControl : MonoBehaviour
{
    public enum Achievement
    {
        WhatTheHeckWasThat,

        AmateurCannoneer,
        JuniorCannoneer,
        TrainedCannoneer,

        DoubleOrNothing,
        HeadKnocker,
        ItsRainingCrates,
        HoneyIShrunkTherunners,
        LeftysRevenge,
        TheBBGunFiesta,
        HatTrick,
        UseWhatYouGet,
        HomeRun,
        DuckHunting,
        CannonCollector,

        IBelieveYouCantFly,
        WithALittleHelpOfMyTanks,
        IWasBored,
        FightFireWithFire,
        AtomSplitParty,
        DesperateMeasures,
        JustLikePinball,
    }

    public class AchievementData
    {
        /// <summary>
        /// Looked up on every read from LanguageId, so LanguageId "HAT_TRICK" gives the keys
        /// ACHIEVEMENT_HAT_TRICK_TITLE and ACHIEVEMENT_HAT_TRICK_DESCRIPTION.
        /// </summary>
        public string Name { get { return Localization.Get("ACHIEVEMENT_" + LanguageId + "_TITLE"); } }
        public string Description { get { return Localization.Get("ACHIEVEMENT_" + LanguageId + "_DESCRIPTION"); } }

        public string LanguageId;
        public string SpriteName;

        public AchievementData(string languageId, string spriteName)
        {
            LanguageId = languageId;
            SpriteName = spriteName;
        }
    }

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one that other scripts, such as
    /// AreaBounds, call into.
    /// </summary>
    public static AchievementControl instance = null;

    public AchievementTray achievementTray;

    /// <summary>
    /// Headline and message pairs, first in first out; filled by DoAchievementMessage and drained
    /// by GetNextAchievementMessage.
    /// </summary>
    private Queue<KeyValuePair <string, string>> achievementMessagesToDisplay = new Queue<KeyValuePair <string,string>>();

    public static Dictionary<Achievement, AchievementData> Achievements;

    /// <summary>
    /// Runs once before any static member is first used, so Achievements is filled before
    /// DoAchievement indexes it; every value of the Achievement enum has an entry here, so that
    /// lookup finds one.
    /// </summary>
    static AchievementControl()
    {
        Achievements = new Dictionary<Achievement, AchievementData>
        {
            {Achievement.WhatTheHeckWasThat, new AchievementData("WHAT_THE_HECK_WAS_THAT", "what_the_heck")},
                    
            //Regular gameplay
            {Achievement.AmateurCannoneer, new AchievementData("AMATEUR_CANNONEER", "amateur")},                
		    {Achievement.JuniorCannoneer, new AchievementData("JUNIOR_CANNONEER", "junior")},
		    {Achievement.TrainedCannoneer, new AchievementData("TRAINED_CANNONEER", "trained")},
        
            {Achievement.DoubleOrNothing, new AchievementData("DOUBLE_OR_NOTHING", "double_or_nothing")},
            {Achievement.HeadKnocker, new AchievementData("HEAD_KNOCKER", "head_knocker")},
            {Achievement.ItsRainingCrates, new AchievementData("ITS_RAINING_CRATES", "raining_crates")},
            {Achievement.HoneyIShrunkTherunners, new AchievementData("HONEY_I_SHRUNK_THE_RUNNERS", "honey_i_shrunk")},
            {Achievement.LeftysRevenge, new AchievementData("LEFTYS_REVENGE", "leftys_revenge")},
            {Achievement.TheBBGunFiesta, new AchievementData("THE_BB_GUN_FIESTA", "bbgun_fiesta")},
            {Achievement.HatTrick, new AchievementData("HAT_TRICK", "hat_trick")},
            {Achievement.UseWhatYouGet, new AchievementData("USE_WHAT_YOU_GET", "use_what_u_get")},
            {Achievement.HomeRun, new AchievementData("HOME_RUN", "home_run")},
            {Achievement.DuckHunting, new AchievementData("DUCK_HUNTING", "duck_hunting")},
            {Achievement.CannonCollector, new AchievementData("CANNON_COLLECTOR", "cannon_collector")},
        
            //Amnesty
            {Achievement.IBelieveYouCantFly, new AchievementData("I_BELIEVE_YOU_CANT_FLY", "i_believe_you_cant_fly")},                
                    
            {Achievement.WithALittleHelpOfMyTanks, new AchievementData("WITH_A_LITTLE_HELP_OF_MY_TANKS", "tank")},                
		    {Achievement.IWasBored, new AchievementData("I_WAS_BORED", "i_was_bored")},                
		    {Achievement.FightFireWithFire, new AchievementData("FIGHT_FIRE_WITH_FIRE", "fight_fire")},                
            {Achievement.AtomSplitParty, new AchievementData("ATOM_SPLIT_PARTY", "atom_split_party")},                
            {Achievement.DesperateMeasures, new AchievementData("DESPERATE_MEASURES", "desperate")},                
            {Achievement.JustLikePinball, new AchievementData("JUST_LIKE_PINBALL", "pinball")},                
        };        
    }

    /// <summary>
    /// Per-game flags, cleared in OnGameStarted and read in OnGameEnded.
    /// </summary>
    private bool _cannonFired;
    private bool _cannonballHitEnemy;
    /// <summary>
    /// Distinct powerup ids used this game; the set ignores repeats, so using one powerup twice
    /// counts once toward UseWhatYouGet.
    /// </summary>
    private HashSet<string> _powerupsUsed = new HashSet<string>();
    /// <summary>
    /// Per-wave hit flags, cleared in OnWaveStarted, set in OnEnemyHit and read in OnWaveFinished.
    /// </summary>
    private bool _oneHeadshotThisWave;
    private bool _oneNonHeadshotThisWave;
    private int _cratesHit;
    /// <summary>
    /// Shared by the three timed events: each ...Started method clears both, OnCannonFired and
    /// OnCannonballMissed set them, and each ...Ended method checks them.
    /// </summary>
    private bool _eventCannonFired;
    private bool _eventCannonMissed;

    void Awake()
	{
		instance = this;
		// Creates the games counter at 0 on first run; OnGameEnded reads and increments it.
		if (!PlayerPrefs.HasKey("gamesCompleted"))
			PlayerPrefs.SetInt("gamesCompleted", 0);
	}

	void Start()
	{
		Authenticate();
	}

    void OnPauseGame()
    {

    }

    void OnUnpauseGame()
    {

    }

    public static void Authenticate()
    {
        Debug.Log("ACHIEVEMENTS: trying to authenticate with social platform");
        // Asynchronous: the platform calls ProcessAuthentication with the outcome, and only a
        // success goes on to load achievements; a failure is just logged.
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    public static void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("ACHIEVEMENTS: Authenticated, loading achievements from social platform");
            Social.LoadAchievements(ProcessLoadedAchievements);
        }
        else
        {
            Debug.Log("ACHIEVEMENTS: Failed to authenticate with social platform");
        }
    }

    public static void ProcessLoadedAchievements(IAchievement[] achievements)
    {
        // An empty array is only logged; PlayerPrefs and the achievements screen are left
        // untouched.
        if (achievements.Length == 0)
        {
		    Debug.Log ("ACHIEVEMENTS: No achievements received from social platform");
        }
        else
        {
            Debug.Log("ACHIEVEMENTS: Received " + achievements.Length + " achievements from social platform");

			foreach (IAchievement achievement in achievements)
			{
				// Only completed achievements are copied, so platform data never clears a local
				// completion.
				if (achievement.completed)
				{
					// Only the text after the last dot is kept, so an id like a.b.HatTrick writes
					// achievementCompleted_HatTrick, matching the keys DoAchievement and
					// IsAchievementCompleted build from the enum name.
					string[] idParts = achievement.id.Split(new char[]{ '.' });
					string unqualifiedName = idParts[idParts.Length - 1];

					PlayerPrefs.SetInt("achievementCompleted_" + unqualifiedName, 1);
					// Note that we do not set this on incomplete achievements, because this might be a
					//	situation where we've already completed the achievement locally and have yet
					//	to report it.
					PlayerPrefs.SetInt("achievementReported_" + unqualifiedName, 1);
				}
			}
			PlayerPrefs.Save ();
			
			if (AchievementsScreen.instance != null)
				AchievementsScreen.instance.UpdateAchievements ();
        }
    }

    public static void ReportAchievement(string achievementId)
    {
        // Returns without setting achievementReported_, so a later DoAchievement call for the same
        // achievement tries again.
        if (!Social.localUser.authenticated)
            return;

        var achievement = Social.CreateAchievement();

        // The platform id comes from NamespaceInfo.Wrap, while the PlayerPrefs keys keep the bare
        // achievementId.
        achievement.id = NamespaceInfo.Wrap(NamespaceInfo.AchievementNamespace, achievementId);
        // Always 100 percent, so each report is a full unlock rather than partial progress.
        achievement.percentCompleted = 100.0f;

        achievement.ReportProgress(result =>
        {
            if (result)
            {
            	Debug.Log("ACHIEVEMENTS: Successfully reported achievement " + achievementId);
            	// The reported flag is set only here, inside the success callback; after a failure
            	// it stays unset and the next DoAchievement reports again.
            	PlayerPrefs.SetInt("achievementReported_" + achievementId, 1);
				PlayerPrefs.Save ();
            }
            else
			{
				Debug.Log("ACHIEVEMENTS: Failed to report achievement " + achievementId);
			}
        });
    }

    public static bool IsAchievementCompleted(Achievement achievement)
    {
        // HasKey covers an absent key; a stored value other than 1 also counts as not completed.
        return PlayerPrefs.HasKey("achievementCompleted_" + achievement.ToString()) &&
               PlayerPrefs.GetInt("achievementCompleted_" + achievement.ToString()) == 1;
    }

    public static string GetFormattedStringdate(Achievement achievement)
    {
        // Unlock time is stored as a string of DateTime ticks; a missing key defaults to "0",
        // which yields an empty string.
        long date = System.Convert.ToInt64(PlayerPrefs.GetString("achievementTick_" + achievement.ToString(), "0"));
        if (date == 0)
            return string.Empty;

        // "d" gives the short date pattern of Localization's current culture.
        return new System.DateTime(date).ToString("d", Localization.Instance.CurrentCultureInfo);
    }

    public void DoAchievement(Achievement achievement)
    {
        // During the tutorial nothing is shown, recorded or reported.
        if (TutorialControl.instance != null && TutorialControl.instance.IsInTutorial())
            return;

        //If it's completed, we check localstorage to see if we recorded this as completed. If we did, we don't display notification or try to submit again                
        if (!PlayerPrefs.HasKey("achievementCompleted_" + achievement.ToString()) ||
		    PlayerPrefs.GetInt("achievementCompleted_" + achievement.ToString()) != 1)
	    {
		    // Reached only the first time, so the unlock message appears once per achievement,
		    // using its localized title.
		    DoAchievementMessage(Achievements[achievement].Name);

		    PlayerPrefs.SetInt("achievementCompleted_" + achievement.ToString(), 1);
		    // Ticks are saved as a string and read back by GetFormattedStringdate.
		    PlayerPrefs.SetString("achievementTick_" + achievement.ToString(), System.DateTime.Now.Ticks.ToString());
		    PlayerPrefs.Save();
	    }

        // Checked even when completion was already stored, so an unlock made while unauthenticated
        // or after a failed report is retried on each trigger until achievementReported_ is 1.
        if (!PlayerPrefs.HasKey("achievementReported_" + achievement.ToString()) ||
            PlayerPrefs.GetInt("achievementReported_" + achievement.ToString()) != 1)
	    {
		    ReportAchievement(achievement.ToString());
	    }

        if(AchievementsScreen.instance != null)
            AchievementsScreen.instance.UpdateAchievements ();
    }

    public void DoAchievementMessage(string message)
    {
        DoAchievementMessage(Localization.Get("ACHIEVEMENT_UNLOCKED"), message);
    }

    public void DoAchievementMessage(string headline, string message)
    {
        achievementMessagesToDisplay.Enqueue(new KeyValuePair<string, string>(headline, message));
        // Enqueued before the tray is told to display, so the message is already waiting when
        // DisplayAchievements runs.
        achievementTray.DisplayAchievements();
    }

    public bool HasAchievementMessage()
    {
        return achievementMessagesToDisplay.Count > 0;
    }

    public KeyValuePair<string, string> GetNextAchievementMessage()
    {
        // Queue.Dequeue throws InvalidOperationException on an empty queue, so callers check
        // HasAchievementMessage first.
        return achievementMessagesToDisplay.Dequeue();
    }

	/// <summary>
	/// Wave flags and event flags are not touched here; their own Started methods reset them.
	/// </summary>
	public void OnGameStarted()
	{
		_cannonFired = false;
		_cannonballHitEnemy = false;
		_cratesHit = 0;
		_powerupsUsed.Clear();
	}

    public void OnGameEnded()
	{
		// Earned when at least one shot was fired this game and none hit an enemy.
		if (_cannonFired && !_cannonballHitEnemy)
			DoAchievement(Achievement.WhatTheHeckWasThat);

		int gamesCompleted = PlayerPrefs.GetInt("gamesCompleted");
        gamesCompleted = gamesCompleted + 1;
        PlayerPrefs.SetInt("gamesCompleted", gamesCompleted);
		PlayerPrefs.Save();

        // Exact equality makes each tier fire on the one game that reaches it, e.g. the 50th
        // completed game gives JuniorCannoneer only.
        if (gamesCompleted == 25)
            DoAchievement(Achievement.AmateurCannoneer);
	    
		if (gamesCompleted == 50)
			DoAchievement(Achievement.JuniorCannoneer);
	    
        if (gamesCompleted == 100)
			DoAchievement(Achievement.TrainedCannoneer);

		// Needs the distinct recorded powerups to reach the store's powerup item count minus two,
		// e.g. 7 distinct ids with 9 items; OnPowerupUsed never records powerup_slot or
		// extra_life.
		if (_powerupsUsed.Count >= StoreInfo.Get().powerupInfo.items.Count - 2)			// Excluding "free"
			DoAchievement(Achievement.UseWhatYouGet);
	}

	public void OnCannonFired()
	{
		_cannonFired = true;
		// Also sets the event flag, so a shot during a timed event counts toward its Ended check.
		_eventCannonFired = true;
	}

	public void OnCannonballHitEnemy()
	{
		_cannonballHitEnemy = true;
	}

	public void OnCannonballKilledSecondEnemy(EnemyBase first, EnemyBase second)
	{
		DoAchievement(Achievement.DoubleOrNothing);
		// After DoubleOrNothing, either enemy carrying a ParachuteEnemy component also earns
		// JustLikePinball.
		if (second.GetComponent<ParachuteEnemy>() != null || first.GetComponent<ParachuteEnemy>() != null)
		    DoAchievement (Achievement.JustLikePinball);
	}

	public void OnCannonballKilledThirdEnemy()
	{
		DoAchievement(Achievement.HatTrick);
	}

	public void OnWaveStarted()
	{
		_oneHeadshotThisWave = false;
		_oneNonHeadshotThisWave = false;
	}

	public void OnWaveFinished()
	{
		// Needs at least one headshot and no other hit in the wave; a wave with no hits earns
		// nothing.
		if (_oneHeadshotThisWave && !_oneNonHeadshotThisWave)
			DoAchievement(Achievement.HeadKnocker);
	}

	public void OnEnemyHit(string limbName)
	{
		// Match is unanchored and the lazy prefix allows any text before, so a name containing
		// _head plus two digits, e.g. Enemy_head01 or Enemy_head01_x, is a headshot; Enemy_head1
		// is not.
		if (new Regex(@".*?_head\d\d").Match(limbName).Success)
		{
			_oneHeadshotThisWave = true;
		}
		else
		{
            _oneNonHeadshotThisWave = true;
		}
	}
	
	public void OnCrateHit()
	{
		// Pre-increment makes the tenth crate hit of a game the trigger; the count keeps rising
		// past 10 and cannot equal 10 again until OnGameStarted resets it.
		if (++_cratesHit == 10)
		DoAchievement(Achievement.ItsRainingCrates);
	}

	public void OnCannonballMissed()
	{
		_eventCannonMissed = true;
	}

    public void OnSmallEnemiesStarted()
    {
        _eventCannonFired = false;
        _eventCannonMissed = false;
    }

    public void OnSmallEnemiesEnded()
    {
       	// Needs at least one shot fired and no miss since OnSmallEnemiesStarted.
       	if (_eventCannonFired && !_eventCannonMissed)
		    DoAchievement(Achievement.HoneyIShrunkTherunners);
    }

    public void OnWhackyControlsStarted()
    {
        _eventCannonFired = false;
        _eventCannonMissed = false;
    }

    public void OnWhackyControlsEnded()
    {
        // Same rule as OnSmallEnemiesEnded, counted since OnWhackyControlsStarted.
        if (_eventCannonFired && !_eventCannonMissed)
		    DoAchievement(Achievement.LeftysRevenge);
    }

    public void OnSmallBallsStarted()
    {
        _eventCannonFired = false;
        _eventCannonMissed = false;        
    }

    public void OnSmallBallsEnded()
    {
        // Same rule, counted since OnSmallBallsStarted.
        if (_eventCannonFired && !_eventCannonMissed)
		    DoAchievement(Achievement.TheBBGunFiesta);
    }

	public void OnPowerupUsed(string powerupId)
	{
		// These two ids never enter _powerupsUsed.
		if (powerupId == "powerup_slot" || powerupId == "extra_life")
			return;

		_powerupsUsed.Add(powerupId);
	}

    public void OnCannonballHitEnemyBomb()
    {
        DoAchievement(Achievement.HomeRun);
    }

    public void OnHitFlyingEnemy()
    {
        DoAchievement(Achievement.DuckHunting);
    }

	public void OnCannonUnlocked()
	{
		// Returns at the first cannon still LOCKED, so CannonCollector comes only when no store
		// cannon is locked, which also holds for an empty collection.
		foreach (ItemInfo cannon in StoreInfo.Get().cannonInfo.items.Values)
		{
			if (cannon.status == BuyStatus.LOCKED)
				return;
		}

		DoAchievement(Achievement.CannonCollector);
	}
}
