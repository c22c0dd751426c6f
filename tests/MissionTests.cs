/*
 * Tests the daily mission, which depends on a time server reached over HTTP, and the regular
 * mission chain with its objectives, rewards, saved progress and skip costs. TimeServerProxy runs
 * once when the module loads, before any test, and Via points its shared proxy at another port for
 * the length of one action, restoring it even if the action throws. AwaitAnswer pumps frames until
 * MissionsControl's private _updatingTime flag clears, so tests call it after anything that starts
 * a time request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// Every WWW of this tests process reaches 127.0.0.1 only: before any test, one time server is
// started for the whole process and http_proxy points at it. HttpClient reads the proxy setting
// once, so it is handed over as a WebProxy whose address a test may point elsewhere on 127.0.0.1
// (a closed port, a server that answers no number) for a moment.
static class TimeServerProxy {
	/// <summary>
	/// The one proxy that every test's requests go through; only Via changes its Address, and it
	/// always puts it back.
	/// </summary>
	public static WebProxy proxy;

	[ModuleInitializer]
	internal static void Start () {
		// The server is started before http_proxy is read to build the WebProxy.
		TimeServerHost.Start ();
		HttpClient.DefaultProxy = proxy = new WebProxy (Environment.GetEnvironmentVariable ("http_proxy"));
	}
}

public class MissionTests : GameTest {
	static T Field<T> (object o, string name) {
		return (T)o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue (o);
	}

	/// <summary>
	/// Whole days since the Unix epoch in UTC, at 86400 seconds a day.
	/// </summary>
	static int Today { get { return (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds () / 86400); } }

	/// <summary>
	/// Time left until the next UTC midnight; the tests compare TimeLeft with it within 5 seconds.
	/// </summary>
	static TimeSpan UntilMidnight { get { return DateTime.UtcNow.Date.AddDays (1) - DateTime.UtcNow; } }

	/// Runs frames until the time request has its answer (or fails).
	internal static void AwaitAnswer (MissionsControl m) {
		// At most 500 rounds of a 10 ms sleep plus one frame, roughly five seconds or more, before
		// the assertion fails.
		for (int i = 0; i < 500 && Field<bool> (m, "_updatingTime"); i++) {
			Thread.Sleep (10);
			Engine.Frame ();
		}
		Assert.False (Field<bool> (m, "_updatingTime"));
	}

	/// Points the proxy at another port of this machine while the action runs.
	static void Via (int port, Action action) {
		Uri was = TimeServerProxy.proxy.Address;
		TimeServerProxy.proxy.Address = new Uri ("http://127.0.0.1:" + port);
		try { action (); }
		finally { TimeServerProxy.proxy.Address = was; }
	}

	/// The main menu scene, with its shared screens and MissionsControl.
	static MissionsControl MainMenu () {
		Scenes.Register ();
		Application.LoadLevel ("MainMenu");
		Engine.Run (0.1f);
		return MissionsControl.Instance;
	}

	static T Screen<T> () where T : Component {
		return GameObject.Find ("UI").GetComponentsInChildren<T> (true).Single ();
	}

	static void Tap (UITouchableSprite button) {
		Rect r = button.touchFrame;
		Engine.SetMousePosition (new Vector3 (r.x + r.width / 2, UnityEngine.Screen.height - r.y - r.height / 2));
		Engine.SetMouseButton (0, true);
		Engine.Run (0.2f);
		Engine.SetMouseButton (0, false);
		Engine.Run (0.5f);
	}

	static void DailyToken () {
		// Acquires a daily token the way a level pickup would, which counts toward the daily
		// mission.
		new GameObject ("dailyToken").AddComponent<PowerupDailyToken> ().onAcquire ();
	}

	// ---- issue 8: the daily mission ----

	[Fact]
	public void TimeServerAnswerSetsTheDayAndTheCountdownAndOpensTheDaily () {
		Scenes.Register ();
		PlayerPrefs.SetInt ("LastDailyMissionDay", Today - 1);
		// Instance is created without loading a scene, and although the last daily was yesterday,
		// no daily is offered before the answer arrives.
		MissionsControl m = MissionsControl.Instance;
		Assert.False (m.HasDailyMissionAvailable); // no daily until the server answers

		AwaitAnswer (m);
		Assert.Equal (Today, Field<int> (m, "_currentServerDay"));
		Assert.True (m.HasDailyMissionAvailable);
		Assert.InRange ((m.TimeLeft - UntilMidnight).TotalSeconds, -5, 5);
	}

	[Fact]
	public void ThirdDailyTokenCompletesTheDailyAndPaysTheStreakDay () {
		PlayerPrefs.SetInt ("LastDailyMissionDay", Today - 1);
		PlayerPrefs.SetInt ("DailyMissionStreak", 2);
		MissionsControl m = MainMenu ();
		AwaitAnswer (m);
		MissionsScreen screen = Screen<MissionsScreen> ();
		screen.StartCoroutine (screen.Show ());
		DailyToken ();
		DailyToken ();
		Engine.Run (1.1f); // the screen refreshes the daily once a second
		Assert.Equal (Localization.Get ("MISSIONS_DAILY_ONGOING").Replace ("{tokens}", "2"), Field<UIText> (screen, "_dailyMissionDescription").text);
		// Two tokens light the first two of the three token sprites.
		Assert.Equal (new[] { true, true, false }, Field<UISprite[]> (screen, "_dailyTokens").Select (t => t.visible));

		int coins = StoreInfo.Get ().coinBalance;
		DailyToken ();
		Assert.Equal (coins + 500, StoreInfo.Get ().coinBalance); // day 3 of the streak: 500 coins
		Assert.Equal (3, m.DailyMissionStreak);
		Assert.Equal (Today, PlayerPrefs.GetInt ("LastDailyMissionDay"));
		// Completing the daily resets the token count and records today as the day it was done.
		Assert.Equal (0, m.DailyTokens);
		Assert.False (m.HasDailyMissionAvailable);
		Engine.Run (1.1f);
		Assert.StartsWith (Localization.Get ("MISSIONS_DAILY_DONE").Replace ("{time}", ""), Field<UIText> (screen, "_dailyMissionDescription").text);
		Assert.True (Field<UISprite[]> (screen, "_dailyTokens").All (t => t.visible));
	}

	[Fact]
	public void NoServerOrANonNumberAnswerKeepsTheDayAndTheCountdown () {
		Scenes.Register ();
		// A next-daily time three hours ahead is stored locally, and it must survive both failed
		// requests below.
		int next = (int)DateTimeOffset.UtcNow.AddHours (3).ToUnixTimeSeconds ();
		PlayerPrefs.SetInt ("LocalTimeForNextDailyMission", next);
		// A port is bound and released again, so requests to it are refused.
		var closed = new TcpListener (IPAddress.Loopback, 0);
		closed.Start ();
		int refused = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop ();
		// A one-shot server that reads the request line, answers with a body that is not a number,
		// and then closes.
		var soon = new TcpListener (IPAddress.Loopback, 0);
		soon.Start ();
		Task<int> served = Task.Run (() => {
			using (TcpClient c = soon.AcceptTcpClient ()) {
				NetworkStream s = c.GetStream ();
				new StreamReader (s).ReadLine ();
				s.Write (Encoding.ASCII.GetBytes ("HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\nsoon"));
			}
			return 1;
		});

		MissionsControl m = null;
		Via (refused, () => { m = MissionsControl.Instance; AwaitAnswer (m); });
		// -1 means no server day; the countdown keeps the stored local time, between 2.9 and 3
		// hours away.
		Assert.Equal (-1, Field<int> (m, "_currentServerDay"));
		Assert.InRange (m.TimeLeft.TotalHours, 2.9, 3);
		Assert.Equal (next, PlayerPrefs.GetInt ("LocalTimeForNextDailyMission"));

		// Resuming the app starts a new time request, and served.Result waits for the one-shot
		// server to finish.
		Via (((IPEndPoint)soon.LocalEndpoint).Port, () => { Engine.SendToAll ("OnApplicationPause", false); AwaitAnswer (m); });
		soon.Stop ();
		Assert.Equal (1, served.Result);
		Assert.Equal (-1, Field<int> (m, "_currentServerDay"));
		Assert.False (m.HasDailyMissionAvailable);
		Assert.InRange (m.TimeLeft.TotalHours, 2.9, 3);
		Assert.Equal (next, PlayerPrefs.GetInt ("LocalTimeForNextDailyMission"));
	}

	[Fact]
	public void DailiesScreenShowsTheCountdown () {
		PlayerPrefs.SetInt ("LastDailyMissionDay", Today); // today's daily is done
		MissionsControl m = MainMenu ();
		AwaitAnswer (m);
		DailiesScreen dailies = Screen<DailiesScreen> ();
		dailies.StartCoroutine (dailies.Show ());
		Engine.Run (1.1f);

		string shown = Field<UIText> (dailies, "_nextDailyMissionIn").text;
		// Cuts the text at the offset of {time} in the template, assuming the text before it is
		// shown unchanged, then parses h:m:s and keeps only two characters of the seconds in case
		// more text follows.
		string[] hms = shown.Substring (Localization.Get ("MISSIONS_DAILY_AVAILABLE_IN").IndexOf ("{time}")).Split (':');
		var left = new TimeSpan (int.Parse (hms[0]), int.Parse (hms[1]), int.Parse (hms[2].Substring (0, 2)));
		Assert.InRange ((left - UntilMidnight).TotalSeconds, -5, 5);
	}

	// ---- issue 10: missions ----

	[Fact]
	public void ObjectivesAdvanceFromGameEventsAndTheMissionCompletesToTheNext () {
		PlayerPrefs.SetInt ("CurrentMissionIndex", 1); // use 5 power-ups in a match, 500 coins, 5 crates
		MissionsControl m = MainMenu ();
		MissionsControl.ObjectiveDefinition[] o = m.CurrentMission.Objectives;
		StoreInfo.Get ().AddCoins (300);
		// Four of each event plus 300 coins leave every objective short of its goal, so none is
		// complete.
		for (int i = 0; i < 4; i++) { m.OnCratePicked (); m.OnPowerupUsed ("chicken"); }
		Assert.Equal (new[] { 4, 300, 4 }, o.Select (x => x.Progress));
		Assert.DoesNotContain (o, x => x.IsComplete);

		m.OnCratePicked ();
		Assert.True (o[2].IsComplete);
		// The frame lets the completed objective raise its notification.
		Engine.Frame ();
		Assert.Equal (Localization.Get ("MISSIONS_OBJECTIVE_TITLE"), Field<UIText> (m, "_notificationTitle").text);

		StoreInfo.Get ().AddCoins (200);
		m.OnPowerupUsed ("chicken");
		// Completing the last objective finishes the mission: index 2 becomes current and is
		// saved, and 250 coins and the hotrod cannon are paid.
		Assert.Same (MissionsControl.MissionList[2], m.CurrentMission);
		Assert.Equal (2, m.Level);
		Assert.Equal (2, PlayerPrefs.GetInt ("CurrentMissionIndex"));
		Assert.Equal (500 + 250, StoreInfo.Get ().coinBalance); // earned, then the reward
		Assert.True (StoreInfo.ItemAcquired (StoreInfo.Get ().cannonInfo.items["hotrod"]));
		Assert.True (m.HasMissionRewardsToNotify);
	}

	[Fact]
	public void CompletedMissionsPayEachRewardKind () {
		MissionsControl m = MainMenu ();
		// Each round forces every objective of the current mission, so five rounds complete five
		// missions in a row, whose rewards the assertions add up.
		for (int i = 0; i < 5; i++)
			foreach (MissionsControl.ObjectiveDefinition o in m.CurrentMission.Objectives) o.ForceCompletion ();

		StoreInfo store = StoreInfo.Get ();
		Assert.Equal (250 + 250 + 500, store.coinBalance);
		Assert.Equal (1, PlayerPrefs.GetInt ("unlockRunnersWiki"));
		Assert.True (new[] { "hotrod", "circus", "military" }.All (c => StoreInfo.ItemAcquired (store.cannonInfo.items[c])));
		Assert.Equal (2, store.extraLivesBalance);
		Assert.Equal (2, store.lastResortPowerupBalance);
		Assert.Equal (BuyStatus.UNLOCKED, store.levelInfo.items["pirates"].status);
		Assert.Equal (6, m.Level);
		Assert.Same (MissionsControl.MissionList[5], m.CurrentMission);

		// A theme already owned is paid as its coins, as owned cannons are.
		PlayerPrefs.SetInt ("unlockLevel_medieval", 1);
		PlayerPrefs.SetInt ("CurrentMissionIndex", 9); // its reward: the medieval theme or 1000 coins
		// Destroying the instance makes Instance build a new one, which reads CurrentMissionIndex
		// 9.
		UnityEngine.Object.DestroyImmediate (m.gameObject);
		int coins = store.coinBalance;
		foreach (MissionsControl.ObjectiveDefinition o in MissionsControl.Instance.CurrentMission.Objectives) o.ForceCompletion ();
		Assert.Equal (coins + 1000, store.coinBalance);
	}

	[Fact]
	public void ProgressSurvivesApplicationPauseAndANewMissionsControl () {
		PlayerPrefs.SetInt ("CurrentMissionIndex", 1);
		MissionsControl m = MainMenu ();
		for (int i = 0; i < 3; i++) m.OnCratePicked ();
		// Pausing saves progress: the three crates picked before it are stored, and the one picked
		// after is not.
		Engine.SendToAll ("OnApplicationPause", true);
		m.OnCratePicked (); // not saved

		UnityEngine.Object.DestroyImmediate (m.gameObject);
		MissionsControl again = MissionsControl.Instance;
		Assert.NotSame (m, again);
		// A new instance loads the saved count of 3 for the crate objective.
		Assert.Equal (3, again.CurrentMission.Objectives[2].Progress);
	}

	[Fact]
	public void SkipPaysForAnObjectiveThenRefusesWithoutEnoughCoins () {
		MissionsControl m = MainMenu ();
		StoreInfo.Get ().coinBalance = 150; // a skip costs 100 at level 1
		MissionsScreen screen = Screen<MissionsScreen> ();
		screen.StartCoroutine (screen.Show ());
		Engine.Frame ();
		MissionsScreen.MissionEntry[] entries = Field<MissionsScreen.MissionEntry[]> (screen, "_missionEntries");

		// 150 minus the 100 skip leaves 50, and the entry shows the objective as complete.
		Tap (entries[0].SkipButton);
		Assert.Equal (50, StoreInfo.Get ().coinBalance);
		Assert.True (m.CurrentMission.Objectives[0].IsComplete);
		Assert.True (entries[0].IndicatorComplete.visible);
		Assert.False (entries[0].SkipButton.visible);

		// The next skip also costs 100, so with 50 coins nothing is paid, the objective stays
		// open, and the dialog reports 50 missing coins.
		Tap (entries[1].SkipButton);
		Assert.Equal (50, StoreInfo.Get ().coinBalance);
		Assert.False (m.CurrentMission.Objectives[1].IsComplete);
		NotEnoughCoinsScreen dialog = screen.NotEnoughCoinsScreen;
		Assert.True (dialog.toolkit.gameObject.activeInHierarchy);
		Assert.Equal (Localization.Get ("NOT_ENOUGH_COINS_TEXT").Replace ("{missingCoins}", "50"), Field<UIText> (dialog, "_coinMessage").text);
	}
}
