// The menu side of the host's part: the scenes "IntroLogo", "MainMenu" and "Options" (added over a
// level from its pause menu), the screens the menu and the level share, and the menu's prefabs.
// A screen sits on its own toolkit object; its other toolkits are children of it (so hiding the
// screen's toolkit hides them all), and its sounds are placeholder clips named after the fields.
using System.Reflection;
using UnityEngine;

public static class MenuScenes {
	/// The shared screens put into a scene's "UI".
	public class Screens {
		public IngameStoreScreen store;
		public NotEnoughCoinsScreen notEnoughCoins;
		public UpgradeCannonScreen upgradeCannon;
		public MissionsScreen missions;
		public MessageScreen message;
		public DailiesScreen dailies;
		public AchievementTray achievementTray;
	}

	public static void Register () {
		Engine.RegisterScene ("IntroLogo", () => Scenes.Add<ApplyQualitySettings> ("ApplyQualitySettings"));
		Engine.RegisterScene ("MainMenu", MainMenu);
		Engine.RegisterScene ("Options", Options);
		Engine.RegisterPrefab ("MissionsControlPrefab", () => {
			MissionsControl missions = Screen<MissionsControl> ("MissionsControlPrefab", null);
			missions.gameObject.AddComponent<AudioSource> ();
			missions.FanfarePrefab = Scenes.Obj ("Fanfare");
			Scenes.Add<ParticleSystem> ("Particles", missions.FanfarePrefab.transform);
			return missions.gameObject;
		});
		Engine.RegisterPrefab ("UIToolkit (Offer)", () => Screen<OfferScreen> ("UIToolkit (Offer)", null).gameObject);
	}

	/// Puts the screens the menu and the level share into the scene's "UI". A level's UI is the one
	/// that the "Options" scene, opened over it, hides and gives back (tag PreviousUI).
	public static Screens BuildScreens (Transform ui, bool ingame) {
		if (ingame) ui.tag = "PreviousUI";
		var s = new Screens {
			notEnoughCoins = Screen<NotEnoughCoinsScreen> ("NotEnoughCoinsScreen", ui),
			message = Screen<MessageScreen> ("MessageScreen", ui),
			dailies = Screen<DailiesScreen> ("DailiesScreen", ui),
			missions = Screen<MissionsScreen> ("MissionsScreen", ui),
			upgradeCannon = Screen<UpgradeCannonScreen> ("UpgradeCannonScreen", ui),
			store = Screen<IngameStoreScreen> ("IngameStoreScreen", ui),
			achievementTray = Screen<AchievementTray> ("AchievementTray", ui),
		};
		s.missions.NotEnoughCoinsScreen = s.store.NotEnoughCoinsScreen = s.notEnoughCoins;
		s.upgradeCannon.ToolkitToDisable = s.store.toolkit;
		s.store.UpgradeCannonScreen = s.upgradeCannon;
		s.store.MissionsScreen = s.missions;
		s.store.messageScreen = s.message;
		s.store.Ingame = ingame;
		s.store.gameObject.AddComponent<AudioSource> ();
		// The dialogs are hidden until shown (the upgrade dialog's first Show counts on being up).
		foreach (Component dialog in new Component[] { s.notEnoughCoins, s.message, s.dailies, s.missions })
			dialog.gameObject.SetActive (false);
		return s;
	}

	static void MainMenu () {
		GameObject camera = Scenes.Obj ("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera> ();
		camera.AddComponent<AudioListener> ();
		GameObject music = Scenes.Obj ("Music");
		AudioSource musicSource = music.AddComponent<AudioSource> ();
		musicSource.clip = Scenes.Clip ("menu_music");
		musicSource.loop = true;
		music.AddComponent<MenuMusicControl> ();
		Scenes.Add<Kongregate> ("Kongregate");

		Transform ui = Scenes.UIRoot ().transform;
		Screens s = BuildScreens (ui, false);
		Scenes.Add<AchievementControl> ("AchievementControl").achievementTray = s.achievementTray; // the store's cannon purchase reports to it
		MainMenuScript menu = Screen<MainMenuScript> ("MainMenu", ui);
		menu.buttonImages = new[] { "but_options_menu.png", "but_achievements.png", "but_store.png", "but_wiki.png" };
		menu.shakeDuration = 0.1f;
		menu.shakeDegrees = 5;
		menu.StoreScreen = s.store;
		OptionsScreen options = BuildOptions (ui, s.message);
		menu.AchievementsScreen = Screen<AchievementsScreen> ("AchievementsScreen", ui);
		menu.RunnerWikiScreen = Screen<RunnerWikiScreen> ("RunnerWikiScreen", ui);
		LevelSelectScreen levels = Screen<LevelSelectScreen> ("LevelSelectScreen", ui);
		levels.NotEnoughCoinsScreen = s.notEnoughCoins;
		levels.IngameStoreScreen = s.store;
		levels.MissionsScreen = s.missions;
		levels.DailiesScreen = s.dailies;

		UIBundleGroup group = ui.gameObject.AddComponent<UIBundleGroup> ();
		group.Bundles = new[] {
			Bundle ("MainMenu", menu), Bundle ("Options", options), Bundle ("Achievements", menu.AchievementsScreen),
			Bundle ("IngameStore", s.store), Bundle ("RunnersWiki", menu.RunnerWikiScreen), Bundle ("LevelSelect", levels),
		};
	}

	static void Options () {
		GameObject ui = Scenes.UIRoot ();
		ui.tag = "OptionsScreen";
		BuildOptions (ui.transform, Screen<MessageScreen> ("MessageScreen", ui.transform));
	}

	static OptionsScreen BuildOptions (Transform ui, MessageScreen message) {
		OptionsScreen options = Screen<OptionsScreen> ("OptionsScreen", ui);
		CreditsScreen credits = Screen<CreditsScreen> ("CreditsScreen", ui);
		options.MessageScreen = message;
		options.creditsScreen = credits.gameObject;
		credits.optionsScreen = options.gameObject;
		credits.gameObject.SetActive (false);
		return options;
	}

	static UIBundle Bundle (string tag, Component screen) {
		return new UIBundle { Tag = tag, Objects = new[] { screen.gameObject }, ObjectsToDisable = new GameObject[0] };
	}

	/// A screen on its own toolkit: its field "toolkit" (or "Toolkit") is that toolkit, its other
	/// toolkits are new children of it (those it only disables are left to the caller), and its
	/// sounds are placeholders.
	static T Screen<T> (string name, Transform parent) where T : MonoBehaviour {
		UIToolkit toolkit = Scenes.Toolkit (name, parent);
		T screen = toolkit.gameObject.AddComponent<T> ();
		foreach (FieldInfo f in typeof (T).GetFields ()) {
			if (f.FieldType == typeof (AudioClip))
				f.SetValue (screen, Scenes.Clip (f.Name));
			else if (f.FieldType == typeof (UIToolkit) && !f.Name.Contains ("ToDisable"))
				f.SetValue (screen, f.Name.ToLower () == "toolkit" ? toolkit : Scenes.Toolkit (f.Name, toolkit.transform));
		}
		return screen;
	}
}
