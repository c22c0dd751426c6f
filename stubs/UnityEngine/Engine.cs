// Plain stand-in for the Unity engine: the host's side. The host (the example, or a test)
// registers what its scenes and prefabs hold, feeds input and advances frames; the engine
// runs the scripts' messages, coroutines, physics step, destroys and level loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject> ();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		internal static List<Object> destroyQueue = new List<Object> ();
		internal static List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>> ();
		internal static bool buildingAsset;
		static int loading;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		static readonly List<string> sceneOrder = new List<string> ();
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object> ();
		static readonly List<Action> pendingLoads = new List<Action> ();
		static float fixedAccumulator;

		/// Messages written by Debug.Log and its kin.
		public static event Action<LogType, string> Logged;

		/// Calls the web page made with Application.ExternalCall and ExternalEval, for the host to read.
		public static readonly List<string> externalCalls = new List<string> ();

		internal static void Log (LogType type, object message) {
			if (Logged != null) Logged (type, message == null ? "Null" : message.ToString ());
		}

		/// Registers what a scene holds: the builder creates its objects and sets their fields.
		public static void RegisterScene (string name, Action build) {
			if (!scenes.ContainsKey (name)) sceneOrder.Add (name);
			scenes[name] = build;
		}

		/// Builds a prefab (an asset that lives outside the scene) and makes it loadable by path.
		public static GameObject RegisterPrefab (string path, Func<GameObject> build) {
			GameObject go = Asset (build);
			prefabs[path] = go;
			return go;
		}

		/// Builds an asset that scenes may reference: it is not in the scene and never awakes.
		public static T Asset<T> (Func<T> build) {
			bool was = buildingAsset;
			buildingAsset = true;
			try { return build (); }
			finally { buildingAsset = was; }
		}

		/// Builds objects the way a scene loads: the scripts awake once every field is set.
		public static void Build (Action build) {
			loading++;
			int from = objects.Count;
			try { build (); }
			finally { loading--; }
			if (loading == 0) Awaken (objects.Skip (from).ToList ());
		}

		/// Destroys everything and forgets all state; for a fresh start.
		public static void Reset () {
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear ();
			behaviours.Clear ();
			destroyQueue.Clear ();
			timedDestroys.Clear ();
			pendingLoads.Clear ();
			externalCalls.Clear ();
			scenes.Clear ();
			sceneOrder.Clear ();
			prefabs.Clear ();
			PlayerPrefs.DeleteAll ();
			Social.Reset ();
			Time.Reset ();
			Screen.width = 1024;
			Screen.height = 768;
			Input.Reset ();
			Application.loadedLevelName = null;
			fixedAccumulator = 0;
			Logged = null;
		}

		// ---- input for the next frame ----

		public static void SetKey (KeyCode key, bool down) { Input.SetKey (key, down); }
		public static void SetMouseButton (int button, bool down) { Input.SetMouseButton (button, down); }
		public static void SetMousePosition (Vector3 position) { Input.mousePositionRaw = position; }
		public static void SetAxis (string axis, float value) { Input.axes[axis] = value; }
		public static void SetTouches (params Touch[] touches) { Input.touchesRaw = touches; }

		/// Sends a message from the web page that hosts the game to a named object.
		public static void SendMessageFromPage (string objectName, string method, string value) {
			GameObject go = GameObject.Find (objectName);
			if (go != null) go.SendMessage (method, value);
		}

		// ---- the frame ----

		public static void Frame () { Frame (1f / 60); }

		public static void Frame (float dt) {
			Time.BeginFrame (dt);
			Input.BeginFrame ();
			RunStarts ();
			fixedAccumulator += dt * Time.timeScale;
			while (fixedAccumulator >= Time.fixedDeltaTime) {
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixed = true;
				ForEach (b => b.Call ("FixedUpdate"));
				Physics.Step (Time.fixedDeltaTime);
				Time.inFixed = false;
				ResumeCoroutines (typeof (WaitForFixedUpdate));
			}
			ForEach (b => b.Call ("Update"));
			ResumeCoroutines (null);
			foreach (Animation a in Object.FindObjectsOfType<Animation> ()) if (a.enabled) a.SendEvents ();
			ForEach (b => b.Call ("LateUpdate"));
			Event.current = new Event { type = EventType.Repaint };
			ForEach (b => b.Call ("OnGUI"));
			Render ();
			ResumeCoroutines (typeof (WaitForEndOfFrame));
			EndFrame ();
		}

		/// Advances frames for the given seconds of unscaled time.
		public static void Run (float seconds, float dt = 1f / 60) {
			for (float t = 0; t < seconds; t += dt) Frame (dt);
		}

		static void RunStarts () {
			foreach (MonoBehaviour b in behaviours.ToArray ())
				if (!b.started && b.awoken && Live (b) && b.enabled) {
					b.started = true;
					b.Call ("Start");
				}
		}

		static bool Live (MonoBehaviour b) { return b && b.gameObject.activeInHierarchy; }

		static void ForEach (Action<MonoBehaviour> call) {
			foreach (MonoBehaviour b in behaviours.ToArray ())
				if (b.started && b.enabled && Live (b)) call (b);
		}

		static void ResumeCoroutines (Type kind) {
			foreach (MonoBehaviour b in behaviours.ToArray ()) {
				if (!Live (b)) continue;
				foreach (Coroutine co in b.coroutines.ToArray ())
					if (kind == null ? co.Ready () : co.WaitsFor (kind)) co.Step ();
			}
		}

		// A renderer is seen while it is enabled on an active object and a camera is on; its
		// object's scripts hear when that starts and stops.
		static void Render () {
			bool camera = Object.FindObjectsOfType<Camera> ().Any (c => c.enabled);
			foreach (Renderer r in Object.FindObjectsOfType<Renderer> ()) {
				bool seen = camera && r.enabled;
				if (seen == r.visible) continue;
				r.visible = seen;
				r.gameObject.SendMessage (seen ? "OnBecameVisible" : "OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
			}
		}

		static void EndFrame () {
			foreach (var t in timedDestroys.Where (t => t.Key <= Time.time).ToArray ()) {
				timedDestroys.Remove (t);
				destroyQueue.Add (t.Value);
			}
			while (destroyQueue.Count > 0) {
				Object[] queue = destroyQueue.ToArray ();
				destroyQueue.Clear ();
				foreach (Object o in queue) DestroyNow (o);
			}
			while (pendingLoads.Count > 0) {
				Action load = pendingLoads[0];
				pendingLoads.RemoveAt (0);
				load ();
			}
		}

		// ---- lifetime ----

		internal static IEnumerable<GameObject> Hierarchy (GameObject go) {
			yield return go;
			foreach (Transform c in go.transform.children.ToArray ())
				foreach (GameObject g in Hierarchy (c.gameObject)) yield return g;
		}

		// Runs Awake and OnEnable on the scripts of active objects that have not yet awoken.
		internal static void Awaken (IEnumerable<GameObject> gos, bool reactivated = false) {
			if (loading > 0) return;
			var list = gos.Where (g => !g.isAsset && g.activeInHierarchy).ToList ();
			foreach (GameObject go in list)
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour> ().ToArray ()) {
					if (!b || !go.activeInHierarchy) continue;
					if (!b.awoken) {
						b.awoken = true;
						b.Call ("Awake");
						if (b.enabled && b && go.activeInHierarchy) b.Call ("OnEnable");
					}
					else if (reactivated && b.enabled) b.Call ("OnEnable");
				}
		}

		internal static void Deactivated (GameObject go) {
			foreach (GameObject g in Hierarchy (go))
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour> ().ToArray ()) {
					b.StopAllCoroutines ();
					if (b.awoken && b.enabled) b.Call ("OnDisable");
				}
		}

		internal static void DestroyNow (Object o) {
			if (ReferenceEquals (o, null) || o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null) {
				foreach (Transform c in go.transform.children.ToArray ()) DestroyNow (c.gameObject);
				foreach (Component c in go.components.ToArray ()) DestroyNow (c);
				go.destroyed = true;
				if (go.transform.parentRaw != null) go.transform.parentRaw.children.Remove (go.transform);
				objects.Remove (go);
				return;
			}
			var b = o as MonoBehaviour;
			if (b != null) {
				if (b.awoken && b.enabled && b.gameObject.activeInHierarchy) b.Call ("OnDisable");
				if (b.awoken) b.Call ("OnDestroy");
				b.StopAllCoroutines ();
				behaviours.Remove (b);
			}
			o.destroyed = true;
			var comp = o as Component;
			if (comp != null && !(o is Transform) && comp.gameObject != null) comp.gameObject.components.Remove (comp);
		}

		// ---- levels ----

		internal static string SceneName (int index) { return sceneOrder[index]; }

		internal static void LoadLevel (string name, bool additive, AsyncOperation op) {
			pendingLoads.Add (() => {
				if (!additive) {
					foreach (GameObject go in objects.ToArray ())
						if (go && go.transform.parentRaw == null && !go.dontDestroyOnLoad) DestroyNow (go);
					Application.loadedLevelName = name;
				}
				if (!scenes.ContainsKey (name)) {
					Debug.LogError ("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
					return;
				}
				Build (scenes[name]);
				if (op != null) op.isDone = true;
				if (!additive)
					foreach (MonoBehaviour b in behaviours.ToArray ())
						if (Live (b)) b.Call ("OnLevelWasLoaded", sceneOrder.IndexOf (name));
			});
		}

		internal static Type FindType (string name) {
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies ()) {
				Type t = a.GetType (name) ?? a.GetType ("UnityEngine." + name);
				if (t != null) return t;
			}
			return null;
		}

		/// Sends OnApplicationPause or OnApplicationQuit to every script, as the player does.
		public static void SendToAll (string message, object value = null) {
			foreach (MonoBehaviour b in behaviours.ToArray ())
				if (Live (b)) b.Call (message, value);
		}
	}
}
