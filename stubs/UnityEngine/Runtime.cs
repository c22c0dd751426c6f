// Plain stand-in for the Unity engine: time, input, screen, application, resources,
// player preferences, the log and the web request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class Time {
		static float _time, _deltaTime, _realtime, _timeScale = 1;
		internal static bool inFixed;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; private set; }

		public static float time { get { return _time; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : _deltaTime; } }
		/// <summary>
		/// Advances only by the frame steps passed to BeginFrame, unlike Unity, where it follows
		/// the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return _realtime; } }

		public static float timeScale {
			get { return _timeScale; }
			set { _timeScale = value; }
		}

		internal static void BeginFrame (float dt) {
			frameCount++;
			_realtime += dt;
			_deltaTime = dt * _timeScale;
			_time += _deltaTime;
		}

		internal static void Reset () {
			_time = _deltaTime = _realtime = 0;
			_timeScale = 1;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}

	public enum KeyCode {
		None, Return, Escape, Space, P, A, D, S, W,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		UpArrow, DownArrow, RightArrow, LeftArrow
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input {
		static HashSet<KeyCode> held = new HashSet<KeyCode> (), was = new HashSet<KeyCode> (), next = new HashSet<KeyCode> ();
		static bool[] buttons = new bool[3], buttonsWere = new bool[3], buttonsNext = new bool[3];
		internal static Dictionary<string, float> axes = new Dictionary<string, float> ();
		internal static Vector3 mousePositionRaw;
		internal static Touch[] touchesRaw = new Touch[0];
		static Touch[] frameTouches = new Touch[0];

		internal static void SetKey (KeyCode key, bool down) { if (down) next.Add (key); else next.Remove (key); }
		internal static void SetMouseButton (int b, bool down) { buttonsNext[b] = down; }

		internal static void BeginFrame () {
			was = held;
			held = new HashSet<KeyCode> (next);
			buttonsWere = buttons;
			buttons = (bool[])buttonsNext.Clone ();
			frameTouches = touchesRaw;
			mousePosition = mousePositionRaw;
		}

		internal static void Reset () {
			held.Clear (); was.Clear (); next.Clear ();
			buttons = new bool[3]; buttonsWere = new bool[3]; buttonsNext = new bool[3];
			axes.Clear ();
			mousePositionRaw = mousePosition = Vector3.zero;
			touchesRaw = frameTouches = new Touch[0];
		}

		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey (KeyCode key) { return held.Contains (key); }
		public static bool GetKeyDown (KeyCode key) { return held.Contains (key) && !was.Contains (key); }
		public static bool GetMouseButton (int b) { return buttons[b]; }
		public static bool GetMouseButtonDown (int b) { return buttons[b] && !buttonsWere[b]; }
		public static bool GetMouseButtonUp (int b) { return !buttons[b] && buttonsWere[b]; }

		public static bool anyKeyDown {
			get { return held.Any (k => !was.Contains (k)) || Enumerable.Range (0, 3).Any (GetMouseButtonDown); }
		}

		public static float GetAxis (string name) {
			float v;
			return axes.TryGetValue (name, out v) ? v : 0;
		}

		public static int touchCount { get { return frameTouches.Length; } }
		public static Touch GetTouch (int i) { return frameTouches[i]; }
	}

	/// <summary>
	/// Fixed 1024 by 768 writable fields here; Unity reports the real screen size, and its width
	/// and height cannot be set.
	/// </summary>
	public static class Screen {
		public static int width = 1024;
		public static int height = 768;
		public static bool lockCursor;
		public static bool fullScreen;
	}

	public static class Application {
		public static int targetFrameRate = -1;
		public static string loadedLevelName { get; internal set; }

		public static void LoadLevel (string name) { Engine.LoadLevel (name, false, null); }
		public static void LoadLevelAdditive (string name) { Engine.LoadLevel (name, true, null); }

		public static AsyncOperation LoadLevelAdditiveAsync (string name) {
			var op = new AsyncOperation ();
			Engine.LoadLevel (name, true, op);
			return op;
		}

		public static AsyncOperation LoadLevelAdditiveAsync (int index) { return LoadLevelAdditiveAsync (Engine.SceneName (index)); }

		public static void ExternalCall (string functionName, params object[] args) {
			Engine.externalCalls.Add (functionName + "(" + string.Join (",", args.Select (a => a == null ? "null" : a.ToString ())) + ")");
		}

		public static void ExternalEval (string script) { Engine.externalCalls.Add (script); }
	}

	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug {
		public static bool isDebugBuild = true;
		public static void Log (object message) { Engine.Log (LogType.Log, message); }
		public static void LogWarning (object message) { Engine.Log (LogType.Warning, message); }
		public static void LogError (object message) { Engine.Log (LogType.Error, message); }
		/// <summary>
		/// Both do nothing here, while Unity draws the line in the Scene view and pauses the
		/// editor.
		/// </summary>
		public static void DrawLine (Vector3 start, Vector3 end, Color color, float duration) {}
		public static void Break () {}
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	public static class Resources {
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object> ();

		public static Object Load (string path) { return Load (path, typeof (Object)); }

		// A text asset from Resources/<path>.txt; a prefab the host registered; else a blank placeholder.
		public static Object Load (string path, Type type) {
			Object o;
			if (Engine.prefabs.TryGetValue (path, out o) && type.IsInstanceOfType (o)) return o;
			string file = Path.Combine (AppContext.BaseDirectory, "Resources", path + ".txt");
			if ((type == typeof (Object) || type == typeof (TextAsset)) && File.Exists (file))
				return new TextAsset { name = Path.GetFileNameWithoutExtension (file), text = File.ReadAllText (file) };
			if (type == typeof (TextAsset)) return null;
			string key = type.Name + ":" + path;
			// An asset that is not found gives a named placeholder here, cached per type and path
			// and remade once destroyed, where Unity returns null.
			if (!placeholders.TryGetValue (key, out o) || !o) {
				Type made = type == typeof (Object) ? typeof (GameObject) : type;
				o = made == typeof (GameObject) ? Engine.Asset (() => new GameObject (path)) : (Object)Activator.CreateInstance (made);
				o.name = path;
				placeholders[key] = o;
			}
			return o;
		}

		/// <summary>
		/// Finishes at once here; in Unity the unload runs over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets () { return new AsyncOperation { isDone = true }; }
	}

	public static class PlayerPrefs {
		static readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public static int GetInt (string key) { return GetInt (key, 0); }
		public static int GetInt (string key, int defaultValue) { object v; return values.TryGetValue (key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString (string key) { return GetString (key, ""); }
		public static string GetString (string key, string defaultValue) { object v; return values.TryGetValue (key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt (string key, int value) { values[key] = value; }
		public static void SetString (string key, string value) { values[key] = value; }
		public static bool HasKey (string key) { return values.ContainsKey (key); }
		public static void DeleteKey (string key) { values.Remove (key); }
		public static void DeleteAll () { values.Clear (); }
		/// <summary>
		/// Values live only in memory and Save does nothing, where Unity writes them to disk.
		/// </summary>
		public static void Save () {}
	}

	// A real HTTP GET; HttpClient honours the http_proxy setting.
	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds (10) };
		readonly Task<string> task;

		public WWW (string url) {
			task = client.GetStringAsync (url);
		}

		public bool isDone { get { return task.IsCompleted; } }
		public string text { get { return task.IsCompletedSuccessfully ? task.Result : null; } }

		public string error {
			get { return task.IsFaulted ? task.Exception.GetBaseException ().Message : (task.IsCanceled ? "timed out" : null); }
		}
	}
}
