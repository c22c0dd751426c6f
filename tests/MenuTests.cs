/*
 * Drives the menu scenes end to end through simulated mouse and touch input. Most tests call Boot,
 * which registers the scenes, loads FirstScene and runs five seconds so the chain reaches
 * MainMenu, then returns the bundle group whose EnabledTag names the screen on show. From there
 * the tests tap through options, credits, the tutorial message, the runners wiki, level select
 * with its missions and dailies, the store and the options over a paused level. The helpers turn
 * UI positions into screen coordinates, tap or swipe over simulated time, read private fields by
 * reflection and find the single component of a type under the UI object.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The menu as the example's scenes join it, driven by touches and the mouse through the engine's
// Input. Positions are UI pixels (y down from the top) of the screens' own layouts on the
// stand-in's 1024x768 screen.
public class MenuTests : GameTest {
	/// <summary>
	/// PlayButton.y is also the resting height that the main menu's slide-in must reach.
	/// </summary>
	static readonly Vector2 OptionsButton = new Vector2 (364, 728), StoreButton = new Vector2 (594, 728),
		WikiButton = new Vector2 (660, 728), PlayButton = new Vector2 (512, 668);
	// Options, credits and wiki put their back button 10% in from the top-left corner.
	static readonly Vector2 Back = new Vector2 (102, 77), CreditsButton = new Vector2 (512, 691),
		TutorialButton = new Vector2 (666, 538), MessageClose = new Vector2 (400, 304);
	static readonly Vector2 LevelsBack = new Vector2 (55, 43), LevelsMissions = new Vector2 (54, 730),
		LevelsDailies = new Vector2 (512, 730), DialogClose = new Vector2 (702, 254), LevelsPlay = new Vector2 (970, 730);

	/// Presses and releases the mouse at a UI position, long enough for a button's jiggle.
	static void Tap (Vector2 at) {
		Engine.SetMousePosition (new Vector3 (at.x, Screen.height - at.y));
		Engine.SetMouseButton (0, true);
		Engine.Run (0.2f);
		Engine.SetMouseButton (0, false);
		Engine.Run (0.5f);
	}

	/// <summary>
	/// Taps the centre of the button's touch frame, which is already in UI pixels.
	/// </summary>
	static void Tap (UITouchableSprite button) {
		Rect r = button.touchFrame;
		Tap (new Vector2 (r.x + r.width / 2, r.y + r.height / 2));
	}

	static void Touch (Vector2 at, TouchPhase phase) {
		// The touch is set for one frame and then cleared, so its phase is reported once; the 0.3
		// s run afterwards gives the button time to react.
		Engine.SetTouches (new Touch { position = new Vector2 (at.x, Screen.height - at.y), phase = phase });
		Engine.Frame ();
		Engine.SetTouches ();
		Engine.Run (0.3f);
	}

	/// Drags the level scroll by most of a page: to the next level (-1) or back (1).
	static void Swipe (int page) {
		Engine.SetMouseButton (0, true);
		// Five frames move the pointer 0, 12, 24, 36 and 48 pixels from the centre; page -1 ends
		// 48 pixels to the left at x 464.
		for (int step = 0; step <= 4; step++) {
			Engine.SetMousePosition (new Vector3 (512 + page * 12 * step, 384));
			Engine.Frame ();
		}
		Engine.SetMouseButton (0, false);
		Engine.Run (0.5f);
	}

	static T Field<T> (object o, string name) {
		// Reads a field of any visibility by name; a wrong name makes GetField return null, and
		// the call then throws.
		return (T)o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue (o);
	}

	static T Find<T> () where T : Component {
		// Inactive children are searched too, so hidden screens can be found; Single throws if
		// there is no match or more than one.
		return GameObject.Find ("UI").GetComponentsInChildren<T> (true).Single ();
	}

	static bool Shown (Component screen) {
		return screen.gameObject.activeInHierarchy;
	}

	static void WaitFor (Func<bool> condition) {
		// Gives up after 1000 frames without failing, leaving the assertion that follows to report
		// it.
		for (int frame = 0; frame < 1000 && !condition (); frame++) Engine.Frame ();
	}

	static UIBundleGroup Boot () {
		Scenes.Register ();
		Application.LoadLevel ("FirstScene");
		Engine.Run (5);
		return Find<UIBundleGroup> ();
	}

	[Fact]
	public void JiggleButtonActivatesOnceWhenReleasedOverItsUnblockedToolkit () {
		UIToolkit toolkit = null;
		Engine.Build (() => { Scenes.UIRoot (); toolkit = Scenes.Toolkit ("Buttons", null); });
		JiggleButton button = JiggleButton.create (toolkit, "button.png", 100, 100);
		int activated = 0;
		button.onActivate += sender => activated++;
		Vector2 on = new Vector2 (100, 100), off = new Vector2 (300, 300);

		Touch (on, TouchPhase.Began);
		Touch (on, TouchPhase.Ended);
		Assert.Equal (1, activated);

		// A touch released off the button, then a full tap while touches are blocked: neither
		// activates it, so the count stays at 1.
		Touch (on, TouchPhase.Began);
		Touch (off, TouchPhase.Ended);
		UIToolkit.BlockTouches ();
		Touch (on, TouchPhase.Began);
		Touch (on, TouchPhase.Ended);
		UIToolkit.ReleaseTouches ();
		Assert.Equal (1, activated);
	}

	[Fact]
	public void BundleGroupShowsOneBundleAndHidesTheOthers () {
		UIBundleGroup group = Boot ();
		// After boot only the first bundle is active; switching to Achievements leaves the third
		// as the only active one.
		Assert.Equal (new[] { true, false, false, false, false, false }, group.Bundles.Select (b => b.Objects[0].activeSelf));

		group.SwitchTo ("Achievements");
		Assert.Equal (new[] { false, false, true, false, false, false }, group.Bundles.Select (b => b.Objects[0].activeSelf));
	}

	[Fact]
	public void BootChainReachesTheMainMenuWithItsButtons () {
		UIBundleGroup group = Boot ();
		Assert.Equal ("MainMenu", Application.loadedLevelName);
		Assert.Equal ("MainMenu", group.EnabledTag);
		Assert.True (GameObject.Find ("Music").GetComponent<AudioSource> ().isPlaying);

		Tap (PlayButton);
		Assert.Equal ("LevelSelect", group.EnabledTag);

		// The level's Play goes through the loading screen; a tap there reaches the level's HUD.
		Tap (LevelsPlay);
		// GameControl exists while Loading is still the current level, and the tap at the screen
		// centre then leads on to the HUD.
		WaitFor (() => Object.FindObjectOfType<GameControl> () != null);
		Assert.Equal ("Loading", Application.loadedLevelName);
		Tap (new Vector2 (512, 384));
		WaitFor (() => GameControl.instance.hud.Visible);
		Assert.False (GameLoader.IsLoading);
		Assert.True (GameControl.instance.hud.Visible);
	}

	[Fact]
	public void OptionsSetTheAimSensitivityMusicAndSound () {
		UIBundleGroup group = Boot ();
		Tap (OptionsButton);
		Assert.Equal ("Options", group.EnabledTag);
		OptionsScreen options = Find<OptionsScreen> ();

		// Choosing high sensitivity sets its key to 1 and the other two to 0.
		Tap (Field<JiggleButton> (options, "but_shigh"));
		Assert.Equal (new[] { 0, 0, 1 }, new[] { "SensibilityLow", "SensibilityMedium", "SensibilityHigh" }.Select (k => PlayerPrefs.GetInt (k)));
		Tap (Field<JiggleButton> (options, "but_music"));
		Assert.Equal (0, PlayerPrefs.GetInt ("enableMusic"));
		Assert.False (GameObject.Find ("Music").GetComponent<AudioSource> ().isPlaying);
		// The sound button toggles: the first tap mutes the listener and the second restores
		// volume 1.
		Tap (Field<JiggleButton> (options, "but_soundfx"));
		Assert.Equal (0, PlayerPrefs.GetInt ("enableSfx"));
		Assert.Equal (0f, AudioListener.volume);
		Tap (Field<JiggleButton> (options, "but_soundfx"));
		Assert.Equal (1f, AudioListener.volume);

		Tap (Back);
		Assert.Equal ("MainMenu", group.EnabledTag);
	}

	[Fact]
	public void ReplayingTheTutorialShowsAMessageThatHoldsTheTouchesUntilClosed () {
		UIBundleGroup group = Boot ();
		// The tutorial starts out disabled, to show that the tutorial button sets the flag back to
		// 0.
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		Tap (OptionsButton);
		Tap (TutorialButton);
		Assert.Equal (0, PlayerPrefs.GetInt ("tutorialDisabled"));
		MessageScreen message = Find<MessageScreen> ();
		Assert.True (Shown (message));
		Assert.Equal (Localization.Get ("TUTORIAL_PLAY_AGAIN"), Field<UIText> (message, "_descriptionText").text);

		// While the message is open, the Back tap does not take effect and Options stays; Back
		// reaches the main menu only after the message is closed.
		Tap (Back);
		Assert.Equal ("Options", group.EnabledTag);
		Tap (MessageClose);
		Assert.False (Shown (message));
		Assert.False (message.DimboToolkit.gameObject.activeSelf); // the text toolkit goes with the dialog
		Tap (Back);
		Assert.Equal ("MainMenu", group.EnabledTag);
	}

	[Fact]
	public void CreditsRollInPlaceOfTheOptionsAndGoBackToThem () {
		Boot ();
		Tap (OptionsButton);
		Tap (CreditsButton);
		OptionsScreen options = Find<OptionsScreen> ();
		CreditsScreen credits = Find<CreditsScreen> ();
		// The credits replace the options screen rather than opening over it, and their lines are
		// UIText children of the scroll layout.
		Assert.False (Shown (options));
		Assert.True (Shown (credits));
		Assert.Contains (Field<UIScrollableVerticalLayout> (credits, "_creditsScroll").children, c => ((UIText)c).text == "Alan Reed");

		Tap (Back);
		Assert.True (Shown (options));
		Assert.False (Shown (credits));
		Assert.False (credits.DimboToolkit.gameObject.activeSelf); // the lines go with the credits
	}

	[Fact]
	public void RunnersWikiShowsTheRunnersSeenAndLocksTheOthers () {
		UIBundleGroup group = Boot ();
		Tap (WikiButton);
		// With the wiki still locked, the tap leaves the main menu on show.
		Assert.Equal ("MainMenu", group.EnabledTag);

		// The wiki is unlocked and FatEnemy marked as seen, then MainMenu is reloaded, which makes
		// a new UI, so the group is looked up again.
		PlayerPrefs.SetInt ("unlockRunnersWiki", 1);
		PlayerPrefs.SetInt ("shownEnemyTip_FatEnemy", 1);
		Application.LoadLevel ("MainMenu");
		Engine.Run (5);
		group = Find<UIBundleGroup> ();
		Tap (WikiButton);
		Assert.Equal ("RunnersWiki", group.EnabledTag);
		RunnerWikiScreen wiki = Find<RunnerWikiScreen> ();
		Func<string, string, string> text = (dictionary, runner) => Field<System.Collections.Generic.Dictionary<string, UIText>> (wiki, dictionary)[runner].text;
		// Only stars with a positive x scale are counted.
		Func<string, string, int> stars = (dictionary, runner) => Field<System.Collections.Generic.Dictionary<string, UISprite[]>> (wiki, dictionary)[runner].Count (s => s.scale.x > 0);

		Assert.Equal (Localization.Get ("FatEnemy_NAME"), text ("_runnerNames", "FatEnemy"));
		Assert.Equal (Localization.Get ("FatEnemy_LATINNAME"), text ("_runnerLatinNames", "FatEnemy"));
		Assert.Equal (Localization.Get ("FatEnemy_DESCRIPTION"), text ("_runnerDescriptions", "FatEnemy"));
		Assert.Equal (new[] { 1, 2 }, new[] { stars ("_runnerSpeedStars", "FatEnemy"), stars ("_runnerToughnessStars", "FatEnemy") });
		// NormalEnemy was never seen, so it shows the locked name and no stars.
		Assert.Equal (Localization.Get ("WIKI_LOCKED_NAME"), text ("_runnerNames", "NormalEnemy"));
		Assert.Equal (0, stars ("_runnerSpeedStars", "NormalEnemy"));

		Tap (Back);
		Assert.Equal ("MainMenu", group.EnabledTag);
	}

	[Fact]
	public void LevelSelectListsEveryLevelAndOpensTheMissionsAndDailies () {
		UIBundleGroup group = Boot ();
		Tap (PlayButton);
		LevelSelectScreen levels = Find<LevelSelectScreen> ();
		Array entries = Field<Array> (levels, "levelEntries");
		Assert.Equal (StoreInfo.Get ().levelInfo.items.Count, entries.Length);
		// Each entry shows the locked description for a locked level and the normal description
		// otherwise.
		foreach (object entry in entries) {
			ItemInfo item = Field<ItemInfo> (entry, "item");
			Assert.Equal (item.status == BuyStatus.LOCKED ? item.lockedDescription : item.description, Field<UIText> (entry, "description_text").text);
		}

		Tap (LevelsMissions);
		Assert.True (Shown (Find<MissionsScreen> ()));
		Tap (DialogClose);
		Assert.False (Shown (Find<MissionsScreen> ()));
		Tap (LevelsDailies);
		Assert.True (Shown (Find<DailiesScreen> ()));
		Tap (DialogClose);
		Assert.False (Shown (Find<DailiesScreen> ()));
		// Closing the dailies dialog also deactivates its DimboToolkit.
		Assert.False (Find<DailiesScreen> ().DimboToolkit.gameObject.activeSelf);

		Tap (LevelsBack);
		Assert.Equal ("MainMenu", group.EnabledTag);
	}

	[Fact]
	public void PlayLoadsTheLevelOnTheChosenPageWhichPlayAgainReloadsButNotALockedOne () {
		// Pirates is unlocked and the tutorial and tips are skipped, so medieval is the only
		// locked level this test tries.
		PlayerPrefs.SetInt ("unlockLevel_pirates", 1);
		LevelTests.SkipTutorialAndTips ();
		Boot ();
		Tap (PlayButton);
		// Two swipes left reach the third page, where Play leaves MainMenu loaded after one
		// second.
		Swipe (-1);
		Swipe (-1);
		Tap (LevelsPlay); // medieval, locked
		Engine.Run (1);
		Assert.Equal ("MainMenu", Application.loadedLevelName);

		// One swipe back lands on the pirates page.
		Swipe (1);
		Tap (LevelsPlay);
		WaitFor (() => GameObject.Find ("pirates") != null);
		Assert.Equal ("Loading", Application.loadedLevelName);
		Tap (new Vector2 (512, 384));
		Engine.Run (5);
		LevelTests.Press (KeyCode.Escape); // the missions screen the level opens with
		GameControl game = GameControl.instance;
		LevelTests.RunUntil (() => game.gameOverScreen._shown, 60);
		// The third game-over button reloads the level: the old GameControl goes away, pirates
		// comes back through Loading, and the default level never appears.
		LevelTests.Tap (LevelTests.Buttons (game.gameOverScreen, "but_gameover.png")[2]);
		WaitFor (() => game == null && GameObject.Find ("pirates") != null);
		Assert.Equal ("Loading", Application.loadedLevelName);
		Assert.Null (GameObject.Find ("default"));
	}

	[Fact]
	public void StoreOpensFromTheMenuAndGoesBack () {
		UIBundleGroup group = Boot ();
		Tap (StoreButton);
		CloseOffers ();
		Assert.Equal ("IngameStore", group.EnabledTag);
		Assert.True (Shown (Find<IngameStoreScreen> ()));

		// The store's back button sits near the top-left corner.
		Tap (new Vector2 (37, 37));
		Assert.Equal ("MainMenu", group.EnabledTag);
		Assert.False (Shown (Find<IngameStoreScreen> ()));
	}

	[Fact]
	public void OptionsOpenOverThePausedGameAndCloseBackToIt () {
		// The tutorial is disabled, so the level starts with only its missions screen to dismiss.
		PlayerPrefs.SetInt ("tutorialDisabled", 1);
		Scenes.Register ();
		Application.LoadLevel ("default");
		Engine.Frame ();
		MissionsScreen missions = Find<MissionsScreen> ();
		WaitFor (() => Shown (missions));
		Tap (DialogClose); // the missions screen the level opens with
		UI ui = GameObject.Find ("UI").GetComponent<UI> ();
		HudScript hud = ui.GetComponent<HudScript> ();
		WaitFor (() => hud.pauseEnabled);
		hud.pauseCallback (null); // what the pause button's touch calls
		Engine.Run (0.5f);

		// The third pause-menu button opens options over the level and disables the missions
		// toolkit; Back destroys the options, turns the toolkit back on and keeps the same UI
		// instance.
		Tap (Field<JiggleButton[]> (missions, "_pauseMenuButtons")[2]);
		Assert.NotNull (Object.FindObjectOfType<OptionsScreen> ());
		Assert.False (missions.toolkit.enabled);
		Tap (Back);
		Assert.Null (Object.FindObjectOfType<OptionsScreen> ());
		Assert.True (missions.toolkit.enabled);
		Assert.Same (ui, UI.instance);
	}

	[Fact]
	public void MainMenuSlidesItsButtonsInAndKeepsOneMusicUntilStopped () {
		Scenes.Register ();
		Application.LoadLevel ("MainMenu");
		Engine.Run (0.5f);
		UIObject play = Field<UISprite> (Find<MainMenuScript> (), "_playButtonGlow").parent;
		// Half a second in, the play button is still below the bottom edge; three more seconds
		// bring it to rest.
		Assert.True (play.position.y > Screen.height);
		Engine.Run (3);
		Assert.Equal (PlayButton.y, play.position.y);

		// Reloading MainMenu must not leave a second MenuMusicControl, and StopMusic removes the
		// one there is after a frame.
		Application.LoadLevel ("MainMenu");
		Engine.Run (3);
		Assert.Single (Object.FindObjectsOfType<MenuMusicControl> ());
		MenuMusicControl.StopMusic (); // what level select's Play does before the level loads
		Engine.Frame ();
		Assert.Empty (Object.FindObjectsOfType<MenuMusicControl> ());
	}
}
