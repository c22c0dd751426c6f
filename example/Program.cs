// The start: does the host's part and plays a session, printing what the game does.
using System;
using UnityEngine;

static class Program {
	static int Main () {
		Scenes.Register ();
		Application.LoadLevel ("FirstScene");
		Engine.Run (5);
		Console.WriteLine ("scene: " + Application.loadedLevelName);
		return 0;
	}
}
