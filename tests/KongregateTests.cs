/*
 * Tests of how Kongregate logins sync PlayerPrefs with a Parse "BootCamp" record keyed by userId.
 * Open builds the Kongregate object and runs one frame, so the game issues its initAPI external
 * call. Login answers that call the way the page would, then waits for the Parse continuation and
 * runs frames. Record reads the stored record back directly from Parse.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Parse;
using UnityEngine;
using Xunit;

// The tests play the web page: it reads the game's initAPI call and calls back with the user.
// The Parse store lives for the whole process, so each test has its own user id.
public class KongregateTests : GameTest {
	// The Parse tasks' continuations run on the thread pool, which the test host keeps busy.
	static KongregateTests () {
		// Eight ready workers let the Parse continuations start without waiting for the pool to
		// grow.
		ThreadPool.SetMinThreads (8, 8);
	}

	static void Open () {
		Engine.Build (() => new GameObject ("Kongregate").AddComponent<Kongregate> ());
		Engine.Frame ();
	}

	static void Login (uint id) {
		// The two captured words name the receiving object and method that the game passed to
		// initAPI. The latest such call is used.
		Match m = Regex.Match (Engine.externalCalls.Last (c => c.Contains ("initAPI")), @"initAPI\('(\w+)', '(\w+)'\)");
		// The reply packs the id with the name and token, so 701 becomes "701|player|token".
		Engine.SendMessageFromPage (m.Groups[1].Value, m.Groups[2].Value, id + "|player|token");
		Thread.Sleep (300); // the Parse query's continuation runs on the thread pool
		// The 1.2 s of frames let the game apply the login's results before the test reads them.
		Engine.Run (1.2f);
	}

	static ParseObject Record (uint id) {
		// Result blocks until the first record with this userId is found.
		return ParseObject.GetQuery ("BootCamp").WhereEqualTo ("userId", id).FirstAsync ().Result;
	}

	[Fact]
	public void ReturningUserGetsTheRecordIntoPlayerPrefs () {
		PlayerPrefs.SetInt ("BootCamp", 701); // first played on this device: the record is made
		PlayerPrefs.SetInt ("coinBalance", 1500);
		PlayerPrefs.SetInt ("lastResortPowerupBalance", 2);
		PlayerPrefs.SetInt ("unlockCannon_hotrod", 1);
		PlayerPrefs.SetInt ("achievementCompleted_TheBBGunFiesta", 1);
		PlayerPrefs.SetInt ("gamesCompleted", 4);
		Open ();
		Login (701);

		Engine.Reset (); // another device, no PlayerPrefs
		Open ();
		Login (701);
		Assert.Equal (1500, PlayerPrefs.GetInt ("coinBalance"));
		Assert.Equal (2, PlayerPrefs.GetInt ("lastResortPowerupBalance"));
		Assert.Equal (1, PlayerPrefs.GetInt ("unlockCannon_hotrod"));
		// A key the record never set reads back as 0, not the -1 default, so the login writes
		// absent fields as zero.
		Assert.Equal (0, PlayerPrefs.GetInt ("unlockCannon_circus", -1));
		Assert.Equal (1, PlayerPrefs.GetInt ("achievementCompleted_TheBBGunFiesta"));
		Assert.Equal (4, PlayerPrefs.GetInt ("gamesCompleted"));
	}

	[Fact]
	public void KnownDeviceUserGetsARecordMadeFromPlayerPrefs () {
		PlayerPrefs.SetInt ("BootCamp", 702);
		PlayerPrefs.SetInt ("coinBalance", 900);
		PlayerPrefs.SetInt ("lastResortPowerupBalance", 3);
		PlayerPrefs.SetInt ("unlockLevel_pirates", 1);
		PlayerPrefs.SetInt ("itemAcquiredanvil", 1);
		PlayerPrefs.SetInt ("achievementCompleted_HoneyIShrunkTherunners", 1);
		PlayerPrefs.SetInt ("gamesCompleted", 5);
		Open ();
		Login (702);

		ParseObject r = Record (702);
		// The record's names differ for three values: coinBalance is stored as coins,
		// lastResortPowerupBalance as lastResort and gamesCompleted as gameCompleted. The other
		// keys keep their names.
		Assert.Equal (900, r.Get<int> ("coins"));
		Assert.Equal (3, r.Get<int> ("lastResort"));
		Assert.Equal (1, r.Get<int> ("unlockLevel_pirates"));
		Assert.Equal (1, r.Get<int> ("itemAcquiredanvil"));
		Assert.Equal (1, r.Get<int> ("achievementCompleted_HoneyIShrunkTherunners"));
		Assert.Equal (5, r.Get<int> ("gameCompleted"));
		Assert.Equal (900, PlayerPrefs.GetInt ("coinBalance"));
	}

	[Fact]
	public void NewUserGetsAClearedRecordAndClearedPlayerPrefs () {
		PlayerPrefs.SetInt ("BootCamp", 1); // someone else played on this device
		string[] keys = { "coinBalance", "lastResortPowerupBalance", "unlockCannon_hotrod", "cannonUpgradeLevel_chrome",
			"itemAcquiredchicken", "unlockLevel_pirates", "shownEnemyTip_FatEnemy", "achievementCompleted_WithALittleHelpOfMyTanks",
			"achievementReported_WithALittleHelpOfMyTanks", "gamesCompleted" };
		foreach (string key in keys) PlayerPrefs.SetInt (key, 7);
		Open ();
		Login (703);

		// Each key reads 0 rather than the -1 default, so the keys were written as zeros, not
		// deleted.
		foreach (string key in keys) Assert.Equal (0, PlayerPrefs.GetInt (key, -1));
		Assert.Equal (703, PlayerPrefs.GetInt ("BootCamp"));
		Assert.Equal (3, PlayerPrefs.GetInt ("powerupSlots"));
		ParseObject r = Record (703);
		Assert.Equal (0, r.Get<int> ("coins"));
		Assert.Equal (0, r.Get<int> ("unlockCannon_hotrod"));
		Assert.Equal (0, r.Get<int> ("achievementCompleted_WithALittleHelpOfMyTanks"));
		Assert.Equal (1, r.Get<int> ("itemAcquiredpowerup_slot")); // free from the start
	}

	[Fact]
	public void SalvaDadosWritesPlayerPrefsIntoTheRecord () {
		Open ();
		string log = "";
		Engine.Logged += (type, message) => log += message;
		Kongregate.instance.salvaDados (); // before login: nothing to save
		Engine.Run (2.2f);
		// Before any login, salvaDados only logs a message containing "Sem dados".
		Assert.Contains ("Sem dados", log);

		Login (704);
		PlayerPrefs.SetInt ("coinBalance", 250);
		PlayerPrefs.SetInt ("lastResortPowerupBalance", 1);
		PlayerPrefs.SetInt ("cannonUpgradeLevel_hotrod", 2);
		PlayerPrefs.SetString ("achievementTick_TheBBGunFiesta", "123");
		PlayerPrefs.SetInt ("gamesCompleted", 2);
		Kongregate.instance.salvaDados ();
		Thread.Sleep (300);
		Engine.Run (2.2f);

		ParseObject r = Record (704);
		Assert.Equal (250, r.Get<int> ("coins"));
		Assert.Equal (1, r.Get<int> ("lastResort"));
		Assert.Equal (2, r.Get<int> ("cannonUpgradeLevel_hotrod"));
		// A string pref is stored as a string in the record.
		Assert.Equal ("123", r.Get<string> ("achievementTick_TheBBGunFiesta"));
		Assert.Equal (2, r.Get<int> ("gameCompleted"));
	}

	[Fact]
	public void SubmitStatisticCallsThePageOnlyAfterLogin () {
		Open ();
		Kongregate.instance.SubmitStatistic ("Score", 120);
		// Before login the statistic is dropped, and no submit call reaches the page.
		Assert.DoesNotContain (Engine.externalCalls, c => c.StartsWith ("kongregate.stats.submit"));

		Login (705);
		Kongregate.instance.SubmitStatistic ("Score", 120);
		// The page call is written as kongregate.stats.submit(name,value), with no quotes and no
		// spaces.
		Assert.Contains ("kongregate.stats.submit(Score,120)", Engine.externalCalls);
	}
}
