// The start: does the host's part — the scenes, the time server, the web page — and plays a
// session as a player would, printing what the game shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program {
	static string scene;
	static Component target;
	static Vector3 targetAt;
	static float targetSeen;

	static int Main () {
		Console.WriteLine ("time server on 127.0.0.1:" + TimeServerHost.Start ());
		Scenes.Register ();
		Engine.Logged += (type, message) => {
			if (type == LogType.Exception) Console.WriteLine ("exception: " + message);
		};
		Application.LoadLevel ("FirstScene");
		Wait (() => Application.loadedLevelName == "MainMenu", 10);
		Run (1);

		// The web page that hosts the game answers its call with the logged-in user.
		string call = Engine.externalCalls.LastOrDefault (c => c.Contains ("initAPI"));
		Console.WriteLine ("page: the game asks " + (call == null ? "nothing" : "for the user"));
		Engine.SendMessageFromPage ("Kongregate", "OnKongregateAPILoaded", "1001|player|token");
		Run (2);
		MissionsControl missions = MissionsControl.Instance;
		// The menu asked the time server for the day: give its answer real time to come.
		for (int i = 0; i < 300 && missions.TimeLeft <= TimeSpan.Zero; i++) {
			System.Threading.Thread.Sleep (10);
			Run (1f / 30);
		}
		Console.WriteLine ("menu: coins " + StoreInfo.Get ().coinBalance + ", mission level " + missions.Level + ", daily mission " + (missions.HasDailyMissionAvailable ? "available" : "not available") + ", next day in " + missions.TimeLeft.ToString (@"hh\:mm\:ss"));

		Tap ("but_play.png");
		Console.WriteLine ("menu: level select shows " + StoreInfo.Get ().levelInfo.items.Count + " levels");
		Tap ("but_play.png");
		Wait (() => Application.loadedLevelName == "Loading" && GameObject.FindObjectOfType<GameControl> () != null, 10);
		Console.WriteLine ("loading: the level is in; tap to continue");
		Click (0);
		Wait (() => GameControl.instance != null && GameControl.instance.hud.Visible, 15);
		GameControl game = GameControl.instance;
		Console.WriteLine ("level: " + StoreInfo.Get ().equippedLevel + ", HUD up, lives " + game.lives);

		// Answer what the level shows (the missions screen closes with Escape, any key dismisses
		// the cannon's intro, the store between waves goes on with Play), aim at the nearest
		// runner with the mouse and fire with the left button or Space, now and then fire a
		// power-up with the right button; from the fourth wave on, let the runners through.
		Press (KeyCode.Escape);
		var thrown = new HashSet<EnemyBomb> ();
		for (int step = 0; step < 6000 && !game.gameOverScreen._shown; step++) {
			bool playing = game.wave < 4;
			if (game.hud.MissionsScreen.gameObject.activeInHierarchy) Press (KeyCode.Escape);
			else if (game.NotEnoughCoinsScreen.gameObject.activeInHierarchy) Tap ("close_upgrade.png");
			else if (OfferScreen.AnyOfferActive) {
				Console.WriteLine ("level: the store shows a " + Object.FindObjectOfType<OfferScreen> ().Offer.Category + " offer; closing it");
				Tap ("but_close.png");
			}
			else if (game.IngameStoreScreen.gameObject.activeInHierarchy) Tap ("play.png");
			else if (PauseControl.instance.gamePaused && !TutorialControl.instance.IsInTutorial ()) Press (KeyCode.Return);
			// Divers never come through: they are shot all the same.
			bool onTarget = Aim (game.cannon) && (playing || target is ScubaEnemy);
			if (onTarget) {
				if (step % 2 == 0) Click (0); else Press (KeyCode.Space);
			}
			else if (step % 10 == 0 && playing) Click (0); // the tutorial asks for a shot
			else Run (0.1f);
			if (step % 150 == 75 && game.powerupQueue.Any (p => p != null)) {
				Console.WriteLine ("level: firing a power-up from the queue");
				Click (1);
			}
			foreach (EnemyBomb bomb in Object.FindObjectsOfType<EnemyBomb> ())
				if (bomb.transform.parent != null && thrown.Add (bomb))
					Console.WriteLine ("level: " + bomb.transform.parent.parent.name + " throws a bomb at the cannon");
			if (step == 450) {
				Press (KeyCode.Alpha5);
				Console.WriteLine ("level: number key 5, small enemies " + (game.smallEnemies ? "on" : "off"));
			}
			if (step == 300 && TutorialControl.instance.IsInTutorial ()) {
				Console.WriteLine ("level: skipping the rest of the tutorial");
				Tap ("skip.png");
			}
			if (step % 150 == 0)
				Console.WriteLine ("level: wave " + game.wave + ", score " + ScoreControl.instance.score + ", coins " + StoreInfo.Get ().coinBalance + ", lives " + game.lives + ", power-ups queued " + game.powerupQueue.Count (p => p != null) + (playing ? "" : ", letting the runners through"));
		}
		Engine.SetAxis ("Mouse X", 0);
		Engine.SetAxis ("Mouse Y", 0);
		Run (8);
		Console.WriteLine ("game over: score " + ScoreControl.instance.score + ", wave " + game.wave + ", shots " + game.Shots + ", hits " + game.Hits + ", kills " + game.Kills + ", coins " + StoreInfo.Get ().coinBalance);
		Tap ("but_gameover.png", Localization.Get ("GAME_OVER_MAIN_MENU"));
		Wait (() => Object.FindObjectOfType<MainMenuScript> () != null, 15);
		Console.WriteLine ((Object.FindObjectOfType<MainMenuScript> () != null ? "back at the main menu" : "no main menu") + ", play time " + PlayerPrefs.GetInt ("GamePlayTime") + " s");
		return 0;
	}

	/// Moves the mouse toward the nearest pickup, crate, diver or runner's head, leading it by the ball's
	/// flight; true when the cannon points there.
	static bool Aim (CannonScript cannon) {
		Vector3 from = cannon.transform.position;
		Component runner = Object.FindObjectsOfType<EnemyScript> ().Where (e => e.alive && !e.victory).Cast<Component> ()
			.Concat (Object.FindObjectsOfType<ScubaEnemy> ().Where (e => e.alive))
			.Concat (Object.FindObjectsOfType<PowerupScript> ()).Concat (Object.FindObjectsOfType<Crate> ())
			.OrderBy (e => Vector3.Distance (e.transform.position, from)).FirstOrDefault ();
		if (runner == null) {
			Engine.SetAxis ("Mouse X", 0);
			Engine.SetAxis ("Mouse Y", 0);
			return false;
		}
		Vector3 head = runner.transform.position + (runner is EnemyScript ? Vector3.up * 1.8f : Vector3.zero);
		float t = Vector3.Distance (head, from) / cannon.launch_force;
		// Leads the runner by how far it went since the last look.
		if (runner == target) head += (runner.transform.position - targetAt) / Mathf.Max (Time.time - targetSeen, 0.01f) * t;
		target = runner;
		targetAt = runner.transform.position;
		targetSeen = Time.time;
		Vector3 want = Quaternion.LookRotation (head + Vector3.up * 4.9f * t * t - from).eulerAngles, now = cannon.transform.eulerAngles;
		float yaw = Mathf.Repeat (want.y - now.y + 180, 360) - 180, pitch = Mathf.Repeat (want.x - now.x + 180, 360) - 180;
		Engine.SetAxis ("Mouse X", Mathf.Clamp (yaw * 0.05f, -1, 1));
		Engine.SetAxis ("Mouse Y", -Mathf.Clamp (pitch * 0.05f, -1, 1));
		return Mathf.Abs (yaw) < 2 && Mathf.Abs (pitch) < 2;
	}

	/// Runs frames for the given seconds, printing each scene the game loads.
	static void Run (float seconds) {
		for (float t = 0; t < seconds; t += 1f / 30) {
			Engine.Frame (1f / 30);
			if (Application.loadedLevelName != scene) {
				scene = Application.loadedLevelName;
				Console.WriteLine ("scene: " + scene);
			}
		}
	}

	static void Wait (Func<bool> done, float seconds) {
		for (float t = 0; t < seconds && !done (); t += 0.1f) Run (0.1f);
	}

	static void Press (KeyCode key) {
		Engine.SetKey (key, true);
		Run (0.05f);
		Engine.SetKey (key, false);
		Run (0.05f);
	}

	static void Click (int button) {
		Engine.SetMouseButton (button, true);
		Run (0.05f);
		Engine.SetMouseButton (button, false);
		Run (0.05f);
	}

	/// Taps the visible button showing the image (and the label, where several show it), as the
	/// player sees it: on a part of it that no other button covers.
	static void Tap (string image, string label = null) {
		var all = Object.FindObjectsOfType<UIToolkit> ().SelectMany (t => (List<UITouchableSprite>)Field (t, "_touchables"))
			.Where (b => b.visible && !b.disabled).ToList ();
		UITouchableSprite button = all.LastOrDefault (b => (string)Field (b.uvFrame, "filename") == image
			&& (label == null || b.children.OfType<UIText> ().Any (t => t.text == label)));
		if (button == null) {
			Console.WriteLine ("(no " + image + " on the screen)");
			return;
		}
		Rect r = button.touchFrame;
		Vector2 at = new Vector2 (r.x + r.width / 2, r.y + r.height / 2);
		for (int i = 0; i < 25; i++) {
			var p = new Vector2 (r.x + r.width * (0.1f + 0.2f * (i % 5)), r.y + r.height * (0.1f + 0.2f * (i / 5)));
			if (!all.Any (b => b != button && b.depth <= button.depth && In (b.touchFrame, p))) { at = p; break; }
		}
		Engine.SetMousePosition (new Vector3 (at.x, Screen.height - at.y));
		Engine.SetMouseButton (0, true);
		Run (0.2f);
		Engine.SetMouseButton (0, false);
		Run (1);
	}

	static bool In (Rect r, Vector2 p) {
		return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
	}

	static object Field (object o, string name) {
		return o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue (o);
	}
}
