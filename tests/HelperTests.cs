/*
 * Tests for the small helpers: logging wrappers, the nested-data printer, the nine-piece dialog
 * builder, the draggable panel handle, the full-screen quads, the colour flash and the play-time
 * ticker. Each test builds its objects inside Engine.Build, then advances the engine frame by
 * frame or by seconds and checks positions, meshes, log lines and saved prefs. Log collects
 * everything the engine logs from the moment it is called, Toolkit gives a UIToolkit with a UI
 * object beside it, and Touch drives one finger.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class HelperTests : GameTest {
	/// <summary>
	/// The handler stays subscribed for the rest of the test, and each entry is the LogType name, a
	/// colon and the message, so DebugExt.LogWarning ("{0} left", 3) is recorded as "Warning: 3
	/// left".
	/// </summary>
	static List<string> Log () {
		var log = new List<string> ();
		Engine.Logged += (type, message) => log.Add (type + ": " + message);
		return log;
	}

	static UIToolkit Toolkit () {
		UIToolkit toolkit = null;
		// The UI object is created before the toolkit in the same build, and the toolkit is
		// captured from inside the lambda because Build takes no return value.
		Engine.Build (() => {
			new GameObject ("UI").AddComponent<UI> ();
			toolkit = new GameObject ("toolkit").AddComponent<UIToolkit> ();
		});
		return toolkit;
	}

	[Fact]
	public void DebugExtFormatsItsMessages () {
		var log = Log ();
		DebugExt.Log ("{0} coins in {1}", 5, "level 2");
		DebugExt.LogWarning ("{0} left", 3);
		DebugExt.LogError ("no {0} {{key}}", "save");
		DebugExt.print ("[{0}]", true);
		// The doubled braces come out single and true prints as "True", so the arguments are
		// formatted the way string.Format does it.
		Assert.Equal (new[] { "Log: 5 coins in level 2", "Warning: 3 left", "Error: no save {key}", "Log: [True]" }, log);
	}

	[Fact]
	public void PrettyPrintWritesNestedDataIndented () {
		var log = Log ();
		var inner = new Dictionary<string, object> { { "x", 1 } };
		PrettyPrint.printDictionary (new Dictionary<string, object> {
			{ "name", "cannon" }, { "stats", inner }, { "rows", new List<object> { inner } } });
		PrettyPrint.printList (new List<object> { new Dictionary<string, object> { { "id", 7 }, { "sub", inner } } });
		// These strings fix every space, comma and newline PrettyPrint writes, including the
		// deeper indent of nested entries and the blank line before the closing brace, so any
		// change to its spacing breaks this test.
		Assert.Equal (new[] {
			"Log: {\n    name: cannon,\n    stats: {\n     x: 1\n     },\n    rows: [     {      x: 1\n     },\n     ],\n\n}\n",
			"Log: [\n   {\n    id: 7\n    sub: {     x: 1\n     },\n   },\n ]\n" }, log);
	}

	[Fact]
	public void DialogBuilderTilesNineSpritesOverTheSize () {
		UIToolkit toolkit = Toolkit ();
		var sprites = new List<UISprite> ();
		// Frames are 64 px; 200x150 at (10, 20): top row, one middle row clipped to 23 px, bottom row.
		DialogBuilder.BuildDialog (toolkit, "dlg_", new Vector3 (10, 20, 3), new Vector2 (200, 150), sprites);

		// Sprites are in row order, so sprite i sits in column i % 4 and row i / 4. For example,
		// sprite 6 is expected at (136, 83) and is a "middle" piece.
		Assert.Equal (12, sprites.Count);
		var xs = new[] { 10f, 73, 136, 145 };
		var ys = new[] { 20f, 83, 105 };
		// The clip rectangle is private, so it is read by reflection. Only the middle row (i / 4
		// == 1) is checked for the clipped height.
		FieldInfo clip = typeof (UISprite).GetField ("_clipRect", BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < 12; i++) {
			Assert.Equal (new Vector2 (xs[i % 4], ys[i / 4]), sprites[i].position);
			Assert.Equal (3, sprites[i].depth);
			if (i / 4 == 1) Assert.Equal (23, ((Rect)clip.GetValue (sprites[i])).height);
		}
		Assert.Equal (new[] { "top-left", "top", "top", "top-right", "left", "middle", "middle", "right", "bottom-left", "bottom", "bottom", "bottom-right" },
			sprites.ConvertAll (Name));
	}

	static string Name (UISprite s) {
		// The first and last four characters of the frame's file name are cut off, so a file
		// "dlg_top.png" gives "top".
		string file = (string)typeof (UIUVRect).GetField ("filename", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (s.uvFrame);
		return file.Substring (4, file.Length - 8);
	}

	/// <summary>
	/// The phase is sent for one frame, and then the same finger at the same point turns
	/// Stationary, so each call's phase is seen exactly once before the engine runs on for the
	/// given seconds. The x is fixed at 530.
	/// </summary>
	static void Touch (TouchPhase phase, float y, float seconds = 0) {
		Engine.SetTouches (new Touch { fingerId = 1, position = new Vector2 (530, y), phase = phase });
		Engine.Frame ();
		Engine.SetTouches (new Touch { fingerId = 1, position = new Vector2 (530, y), phase = TouchPhase.Stationary });
		Engine.Run (seconds);
	}

	[Fact]
	public void PanelHandleDragsBetweenMinAndMaxHeightAndSlidesBack () {
		UIToolkit toolkit = Toolkit ();
		// The handle's y is 768 minus its height. The touch keeps a 30 px offset below the top, so
		// height = touch y + 30, clamped to 100..400.
		UIPanelHandle handle = UIPanelHandle.create (toolkit, "handle.png", "handle_on.png", 512, 768 - 100);
		handle.minHeight = 100;
		handle.maxHeight = 400;
		handle.slideAnimSpeed = 2;
		var moved = new List<float> ();
		handle.onHandleMoved += (sender, fraction) => moved.Add (fraction);

		Touch (TouchPhase.Began, 70);             // 30 px below the handle's top, at height 100
		Touch (TouchPhase.Moved, 20);             // below minHeight: held at 100
		Assert.Equal (768 - 100, handle.position.y);
		Touch (TouchPhase.Moved, 470);            // above maxHeight: held at 400
		Assert.Equal (768 - 400, handle.position.y);
		Touch (TouchPhase.Moved, 226);
		Touch (TouchPhase.Moved, 220, 1);         // height 250, then held still
		// Fraction = (height - 100) / 300: 100 gives 0, 400 gives 1, touch 226 gives height 256
		// and (256 - 100) / 300 = 0.52, and touch 220 gives 250 and 0.5.
		Assert.Equal (new[] { 0f, 1f, 0.52f, 0.5f }, moved);

		// Dragged up but released slowly below two thirds of the range: it slides back down.
		Touch (TouchPhase.Ended, 220);
		// With no touches left, one second at slideAnimSpeed 2 lets the slide run out. More than
		// eight moved reports show that it moves step by step rather than jumping.
		Engine.SetTouches ();
		Engine.Run (1);
		Assert.Equal (768 - 100, handle.position.y);
		Assert.Equal (0f, moved[moved.Count - 1]);
		Assert.True (moved.Count > 8);
	}

	[Fact]
	public void BackgroundQuadsCoverTheScreen () {
		Material image = new Material { name = "image" };
		Material[] byRatio = { new Material (), new Material (), new Material () };
		FullscreenQuad cropped = null, byAspect = null;
		DialogQuad dialog = null;
		MeshBackgroundImageView background = null;
		Engine.Build (() => {
			cropped = new GameObject ("cropped").AddComponent<FullscreenQuad> ();
			cropped.material = image;
			cropped.materials = new Material[0];
			cropped.imagePixelRatio = 1;
			dialog = new GameObject ("dialog").AddComponent<DialogQuad> ();
			dialog.material = image;
			dialog.originalImageSize = new Vector2 (200, 100);
			background = new GameObject ("background").AddComponent<MeshBackgroundImageView> ();
			background.materialName = "Backgrounds/sky";
		});
		Engine.Frame ();
		// The 3:2 screen is set only for the second quad's build. The finally block puts 1024x768
		// back even if that build throws.
		Screen.width = 960;
		Screen.height = 640;
		try {
			Engine.Build (() => {
				byAspect = new GameObject ("byAspect").AddComponent<FullscreenQuad> ();
				byAspect.materials = byRatio;
				byAspect.imagePixelRatio = 1;
			});
		}
		finally { Screen.width = 1024; Screen.height = 768; }

		// A square image on a 4:3 screen: full width, the middle three quarters of its rows.
		Assert.Equal (new Vector3 (512, -384, 0), cropped.transform.position);
		Assert.Equal (new[] { new Vector3 (-512, 384, 0), new Vector3 (512, 384, 0), new Vector3 (-512, -384, 0), new Vector3 (512, -384, 0) },
			cropped.GetComponent<MeshFilter> ().mesh.vertices);
		// 768 / 1024 = 0.75 of the square image's rows are shown, so (1 - 0.75) / 2 = 0.125 is cut
		// from the top and from the bottom.
		Assert.Equal (new[] { 0.875f, 0.875f, 0.125f, 0.125f }, System.Array.ConvertAll (cropped.GetComponent<MeshFilter> ().mesh.uv, v => v.y));
		Assert.Same (image, cropped.renderer.sharedMaterial);
		// 3:2 picks the second image, stretched.
		Assert.Same (byRatio[1], byAspect.renderer.sharedMaterial);
		// From the three ratio materials the 3:2 screen takes index 1. A bottom-right uv of (1, 0)
		// means the texture is not cropped.
		Assert.Equal (new Vector2 (1, 0), byAspect.GetComponent<MeshFilter> ().mesh.uv[3]);

		Mesh quad = dialog.GetComponent<MeshFilter> ().mesh;
		// A 200x100 quad centred on (512, -384) has corners 512 ± 100 and -384 ± 50, which gives
		// (412, -334) and (612, -434).
		Assert.Equal (new Vector3 (412, -334, 0), quad.vertices[0]);
		Assert.Equal (new Vector3 (612, -434, 0), quad.vertices[3]);
		Assert.Equal (new[] { 0, 1, 2, 3, 2, 1 }, quad.triangles);
		Assert.Same (image, dialog.renderer.sharedMaterial);

		Assert.Equal (new Vector3 (512, -384, 0), background.transform.position);
		Assert.Equal (new Bounds (Vector3.zero, new Vector3 (1024, 768, 0)), background.GetComponent<MeshFilter> ().mesh.bounds);
		Assert.Equal ("Backgrounds/sky", background.renderer.sharedMaterial.name);
		Assert.False (background.renderer.castShadows);
	}

	[Fact]
	public void FlashColorFadesToClear () {
		FullscreenColor flash = null;
		Engine.Build (() => {
			new GameObject ("pause").AddComponent<PauseControl> ();
			flash = new GameObject ("flash").AddComponent<FullscreenColor> ();
			flash.material = new Material ();
		});
		Engine.Frame ();
		Assert.Same (flash, FullscreenColor.instance);
		Assert.False (flash.renderer.enabled);
		Assert.Equal (new Vector3 (512, -384, 0), flash.transform.position);

		// A white flash over one second: at half time the alpha is near 0.5, and once the time is
		// past it the colour is clear and the renderer is off again.
		flash.FlashColor (Color.white, 1);
		Assert.True (flash.renderer.enabled);
		Engine.Run (0.5f);
		Assert.InRange (flash.renderer.material.color.a, 0.45f, 0.55f);
		Engine.Run (0.6f);
		Assert.Equal (Color.clear, flash.renderer.material.color);
		Assert.False (flash.renderer.enabled);
	}

	[Fact]
	public void GamePlayTimeTickerKeepsThePlayTime () {
		PlayerPrefs.SetInt ("GamePlayTime", 100);
		Engine.Build (() => new GameObject ("ticker").AddComponent<GamePlayTimeTicker> ());
		Engine.Run (2);
		// The totals move in steps of three: 100 until 2 s, 103 saved by 4 s, and 106 cached by 7
		// s.
		Assert.Equal (100, GamePlayTimeTicker.CachedTime);
		Engine.Run (2);
		Assert.Equal (103, PlayerPrefs.GetInt ("GamePlayTime"));
		Engine.Run (3);
		Assert.Equal (106, GamePlayTimeTicker.CachedTime);

		// A new scene's ticker goes on from the saved total: the time since startup is in it already.
		Object.Destroy (GameObject.Find ("ticker"));
		Engine.Build (() => new GameObject ("ticker").AddComponent<GamePlayTimeTicker> ());
		Engine.Run (4);
		Assert.Equal (109, GamePlayTimeTicker.CachedTime);
	}
}
