/*
 * Drive the built scenes through Engine with simulated time and input, and check achievements in
 * three places: the PlayerPrefs keys, the on-screen tray and screen, and the reports kept by the
 * Social stub. Each test seeds PlayerPrefs or the platform before a scene loads, so the game finds
 * that state when it starts. Private UI fields are read by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;
using Achievement = AchievementControl.Achievement;

// Achievements as the scenes hold them: AchievementControl in the menu and in the level, with the
// shared AchievementTray; the achievements screen as the main menu opens it.
public class AchievementTests : GameTest {
	/// <summary>
	/// Looks the field up on the object's own runtime type only, so a private field declared on a
	/// base class is not found; a missing name leaves GetField null and GetValue then throws.
	/// </summary>
	static T Field<T> (object o, string name) {
		return (T)o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (o);
	}

	/// The level "default" with three extra lives saved in the power-up slots; in the tutorial it
	/// waits until the tutorial lets the player shoot.
	static GameControl Level (bool tutorial) {
		for (int i = 0; i < 3; i++) PlayerPrefs.SetString ("powerupQueue" + i, "extra_life");
		if (!tutorial) return LevelTests.LoadLevel ();
		Scenes.Register ();
		GameLoader.LoadSceneWithLoadingScreen ("default");
		Engine.Run (0.1f);
		LevelTests.Click ();
		// Waits up to 3000 frames for the tutorial to allow shooting; if it never does, the loop
		// ends without failing and the level is returned anyway.
		for (int i = 0; i < 3000 && !GameOptions.Get ().StartGame; i++) Engine.Frame ();
		return GameControl.instance;
	}

	/// Three power-ups 0.3 s apart: the second and the third each complete Desperate Measures.
	static void UsePowerups () {
		for (int i = 0; i < 3; i++) {
			LevelTests.Press (KeyCode.Return);
			Engine.Run (0.3f);
		}
	}

	static void Tap (Vector2 at) {
		// Tap coordinates count down from the top while mouse positions count up from the bottom:
		// on the 768-high screen a tap at y 728 becomes 40.
		Engine.SetMousePosition (new Vector3 (at.x, Screen.height - at.y));
		Engine.SetMouseButton (0, true);
		// Press and release fall in separate frames, so the button-down and button-up edges each
		// show up once.
		Engine.Run (0.2f);
		Engine.SetMouseButton (0, false);
		Engine.Run (0.5f);
	}

	static IAchievement[] Platform () {
		IAchievement[] loaded = null;
		// The stub calls back before returning, so loaded is already set.
		Social.LoadAchievements (a => loaded = a);
		return loaded;
	}

	[Fact]
	public void PowerupsTwoSecondsApartCompleteDesperateMeasuresOnce () {
		GameControl game = Level (false);
		int reports = 0;
		// Counts each successful report written to the log.
		Engine.Logged += (t, m) => reports += m.StartsWith ("ACHIEVEMENTS: Successfully reported") ? 1 : 0;
		UsePowerups ();

		Assert.Equal (6, game.lives);
		Assert.True (AchievementControl.IsAchievementCompleted (Achievement.DesperateMeasures));
		Assert.Equal (DateTime.Now.ToString ("d", Localization.Instance.CurrentCultureInfo),
			AchievementControl.GetFormattedStringdate (Achievement.DesperateMeasures));
		AchievementTray tray = AchievementControl.instance.achievementTray;
		Assert.True (tray.toolkit.gameObject.activeSelf);
		Assert.Equal ("Achievement unlocked!", Field<UIText> (tray, "achievementHeadline").text);
		Assert.Equal ("Desperate Measures", Field<UIText> (tray, "achievementMessageText").text);
		// Only one report, although two power-ups complete the achievement.
		Assert.Equal (1, reports);
		IAchievement reported = Assert.Single (Platform ());
		Assert.EndsWith (".achievement.DesperateMeasures", reported.id);
		Assert.True (reported.completed);

		// After four more seconds the tray is hidden and no message is left queued.
		Engine.Run (4);
		Assert.False (tray.toolkit.gameObject.activeSelf || AchievementControl.instance.HasAchievementMessage ());
	}

	[Fact]
	public void NothingCountsDuringTheTutorial () {
		GameControl game = Level (true);
		Assert.True (TutorialControl.instance.IsInTutorial ());
		UsePowerups ();

		Assert.Equal (6, game.lives);
		Assert.False (AchievementControl.IsAchievementCompleted (Achievement.DesperateMeasures));
		Assert.False (AchievementControl.instance.achievementTray.toolkit.gameObject.activeSelf);
		Assert.Empty (Platform ());
	}

	[Fact]
	public void TheScreenShowsCompletedAndLockedAchievementsWithTheirDates () {
		DateTime day = new DateTime (2024, 3, 5);
		var done = new[] { Achievement.HoneyIShrunkTherunners, Achievement.TheBBGunFiesta, Achievement.WithALittleHelpOfMyTanks, Achievement.HatTrick };
		foreach (Achievement a in done) {
			PlayerPrefs.SetInt ("achievementCompleted_" + a, 1);
			// Completion dates are stored as tick counts in text form.
			PlayerPrefs.SetString ("achievementTick_" + a, day.Ticks.ToString ());
		}
		Scenes.Register ();
		Application.LoadLevel ("MainMenu");
		Engine.Run (3);
		Tap (new Vector2 (430, 728)); // the achievements button

		AchievementsScreen screen = AchievementsScreen.instance;
		Assert.True (screen.gameObject.activeInHierarchy);
		var locks = Field<Dictionary<Achievement, UISprite>> (screen, "_lockIcons");
		var dates = Field<Dictionary<Achievement, UIText>> (screen, "_dates");
		UIObject[] rows = Field<UIScrollableVerticalLayout> (screen, "_achievementsScroll").children.OfType<UIDummy> ().ToArray ();
		// The loop below pairs row i with the i-th key of AchievementControl.Achievements, so the
		// rows must follow that order.
		Assert.Equal (22, rows.Length);
		int row = 0;
		foreach (Achievement a in AchievementControl.Achievements.Keys) {
			bool completed = done.Contains (a);
			// A lock scaled to 0 is hidden: only locked achievements show it.
			Assert.Equal (completed ? 0 : 1, locks[a].scale.x);
			Assert.Equal (completed ? day.ToString ("d", Localization.Instance.CurrentCultureInfo) : "", dates[a].text);
			Assert.Equal (completed, rows[row++].children.OfType<JiggleButton> ().Any ()); // the share button
		}
		// Row 7 must hold one of the four completed achievements, or Single throws.
		Rect share = rows[7].children.OfType<JiggleButton> ().Single ().touchFrame;
		Tap (new Vector2 (share.x + share.width / 2, share.y + share.height / 2));
		Tap (new Vector2 (102, 77)); // back, as the share left the touches free
		Assert.Equal ("MainMenu", GameObject.Find ("UI").GetComponent<UIBundleGroup> ().EnabledTag);
	}

	[Fact]
	public void AchievementsLoadedFromThePlatformAreCompletedLocally () {
		foreach (var a in new[] { (Achievement.HatTrick, 100), (Achievement.HomeRun, 50) }) {
			IAchievement report = Social.CreateAchievement ();
			// Wrapped the same way as the ids the game reports, which end in .achievement.<name>.
			report.id = NamespaceInfo.Wrap (NamespaceInfo.AchievementNamespace, a.Item1.ToString ());
			report.percentCompleted = a.Item2;
			report.ReportProgress (ok => { });
		}
		Scenes.Register ();
		Application.LoadLevel ("MainMenu");
		Engine.Run (0.1f);

		Assert.True (AchievementControl.IsAchievementCompleted (Achievement.HatTrick));
		// The platform's completed HatTrick is also marked as reported locally, while HomeRun at
		// 50 percent stays open.
		Assert.Equal (1, PlayerPrefs.GetInt ("achievementReported_HatTrick"));
		Assert.False (AchievementControl.IsAchievementCompleted (Achievement.HomeRun));
	}
}
