// Plain stand-in for the Unity engine: what the scripts only set — rendering, particles,
// sound — is stored and does nothing else. Cameras project for real; animations and
// sounds last their clip's length.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Texture : Object {
	}

	public class Cubemap : Texture {}

	public class Material : Object {
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
		readonly Dictionary<string, object> properties = new Dictionary<string, object> ();

		public Material () {}

		public void SetTexture (string property, Texture t) { properties[property] = t; }
		/// <summary>
		/// Named properties are kept apart from color and mainTexture, so SetColor("_Color") or
		/// SetTexture("_MainTex") leave those fields as they were, unlike Unity, where color and
		/// mainTexture read those named properties.
		/// </summary>
		public void SetColor (string property, Color c) { properties[property] = c; }
		public void SetFloat (string property, float f) { properties[property] = f; }
		public void SetVector (string property, Vector4 v) { properties[property] = v; }
		public float GetFloat (string property) { object v; return properties.TryGetValue (property, out v) && v is float ? (float)v : 0; }
		/// <summary>
		/// The property name is ignored and the main texture's offset is set, unlike Unity, which
		/// sets the offset of the named texture.
		/// </summary>
		public void SetTextureOffset (string property, Vector2 offset) { mainTextureOffset = offset; }
	}

	public class Mesh : Object {
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		public void Clear () { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }

		public void RecalculateBounds () {
			if (vertices.Length == 0) { bounds = new Bounds (); return; }
			var b = new Bounds (vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate (v);
			bounds = b;
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh = new Mesh ();
	}

	public class Renderer : Component {
		public bool enabled = true, castShadows, receiveShadows;
		Material[] _materials = { new Material () };

		/// <summary>
		/// material returns the first entry of the same array as sharedMaterial, so both give one
		/// object, whereas Unity's renderer.material makes the renderer a copy of its own on first
		/// access.
		/// </summary>
		public Material material { get { return _materials[0]; } set { _materials = new[] { value }; } }
		public Material sharedMaterial { get { return _materials[0]; } set { _materials = new[] { value }; } }
		public Material[] materials { get { return _materials; } set { _materials = value; } }
		[NonCopied] internal bool visible;
	}

	public class MeshRenderer : Renderer {}
	public class SkinnedMeshRenderer : Renderer {}

	public class LineRenderer : Renderer {
		public bool useWorldSpace = true;
		public void SetVertexCount (int count) {}
		public void SetPosition (int index, Vector3 position) {}
		public void SetWidth (float start, float end) {}
		public void SetColors (Color start, Color end) {}
	}

	public class TrailRenderer : Renderer {
	}

	public class ParticleSystem : Component {
		public float startLifetime = 5, duration = 5, startSize = 1, emissionRate = 10;
		public bool enableEmission = true, loop = true, playOnAwake = true;
		public Color startColor = Color.white;
		// A copy plays from when it is made if it plays on awake, until Play or Stop says otherwise.
		[NonCopied] bool? playing;
		[NonCopied] float playedAt = Time.time;
		Particle[] particles = new Particle[0];

		public struct Particle {
			public Vector3 position, velocity;
			public float lifetime, size;
			public Color32 color;
		}

		public bool isPlaying { get { return playing ?? playOnAwake; } }
		public int particleCount { get { return particles.Length; } }

		// Alive while it loops, or until its last particle's lifetime after the duration.
		public bool IsAlive () { return isPlaying && (loop || Time.time < playedAt + duration + startLifetime); }

		public void Play () { playing = true; playedAt = Time.time; }
		public void Play (bool withChildren) { Play (); }
		public void Stop () { playing = false; }
		public void Clear () { particles = new Particle[0]; }

		public void Emit (int count) {
			var emitted = new Particle[count];
			for (int i = 0; i < count; i++) emitted[i] = new Particle { position = transform.position, lifetime = startLifetime, size = startSize, color = startColor };
			// Particles are never moved, aged or removed, so particleCount only grows until Clear
			// or SetParticles, unlike Unity's simulation.
			particles = particles.Concat (emitted).ToArray ();
		}

		public int GetParticles (Particle[] into) {
			int n = Mathf.Min (into.Length, particles.Length);
			Array.Copy (particles, into, n);
			return n;
		}

		public void SetParticles (Particle[] from, int count) { particles = from.Take (count).ToArray (); }
	}

	public class ParticleEmitter : Component {
		public bool emit = true;
		public Vector3 worldVelocity;
		public int particleCount { get { return 0; } }
		public void Emit () {}
		public void ClearParticles () {}
	}

	public class ParticleAnimator : Component {
		public float sizeGrow;
		public Color[] colorAnimation;
	}

	public class AudioClip : Object {
		public float length;
	}

	public enum AudioRolloffMode { Logarithmic, Linear }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool loop, ignoreListenerVolume;
		public AudioRolloffMode rolloffMode;
		float startedAt = float.NegativeInfinity;

		// A looping source plays until stopped; otherwise it lasts its clip.
		public bool isPlaying { get { return !float.IsNegativeInfinity (startedAt) && (loop || Time.realtimeSinceStartup < startedAt + (clip == null ? 0 : clip.length)); } }

		public void Play () { startedAt = Time.realtimeSinceStartup; }
		public void Stop () { startedAt = float.NegativeInfinity; }
		public void Pause () { startedAt = float.NegativeInfinity; }
		public void PlayOneShot (AudioClip clip) {}
		public void PlayOneShot (AudioClip clip, float volumeScale) {}

		public static void PlayClipAtPoint (AudioClip clip, Vector3 position) {}
	}

	public enum AudioReverbPreset { Off, Drugged }

	public class AudioReverbFilter : Behaviour {
		public AudioReverbPreset reverbPreset;
	}

	public class AudioListener : Behaviour {
		public static float volume = 1;
	}

	public enum WrapMode { Default, Once, Loop, PingPong }
	public enum QueueMode { CompleteOthers, PlayNow }

	public class AnimationEvent {
		public string functionName;
		public float time;
	}

	public class AnimationClip : Object {
		public float length;
		public WrapMode wrapMode;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent> ();

		public void AddEvent (AnimationEvent e) { events.Add (e); }
	}

	public class AnimationState {
		public string name;
		public AnimationClip clip;
		public WrapMode wrapMode;
		public bool enabled;
		public int layer;
		public float length { get { return clip.length; } }
		internal float startedAt = float.NegativeInfinity;
		// The play position up to which the clip's events were sent.
		internal float sentTo;
		float setTime, setAt, setSpeed = 1;

		// The play position moves on at the state's speed once the state is enabled and started.
		public float time {
			get { return enabled ? setTime + Mathf.Max (0, Time.time - Mathf.Max (setAt, startedAt)) * setSpeed : setTime; }
			set { setTime = value; setAt = Time.time; }
		}

		// A new speed counts on from the position reached.
		public float speed {
			get { return setSpeed; }
			set { time = time; setSpeed = value; }
		}

		public float normalizedTime {
			get { return length > 0 ? time / length : 0; }
			set { time = value * length; }
		}

		internal void Start (float at) {
			enabled = true;
			startedAt = at;
			time = 0;
			sentTo = float.NegativeInfinity;
		}
	}

	// Clips last their length (0 for placeholder clips, so they end at once). Playing a state
	// stops the others of its layer.
	public class Animation : Behaviour, IEnumerable {
		public AnimationClip clip;
		public WrapMode wrapMode;
		readonly List<AnimationState> clips = new List<AnimationState> ();
		[NonCopied] List<AnimationState> own;

		// Each copy of the object plays states of its own for the same clips.
		List<AnimationState> states {
			get { return own ?? (own = clips.Select (c => new AnimationState { name = c.name, clip = c.clip, wrapMode = c.wrapMode }).ToList ()); }
		}

		public AnimationState this[string name] { get { return states.FirstOrDefault (s => s.name == name); } }

		public void AddClip (AnimationClip clip, string name) {
			clips.RemoveAll (s => s.name == name);
			clips.Add (new AnimationState { name = name, clip = clip, wrapMode = clip.wrapMode });
			own = null;
		}

		bool Loops (AnimationState s) {
			return (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || wrapMode == WrapMode.Loop) && s.clip.length > 0;
		}

		bool Playing (AnimationState s) {
			return s.enabled && Time.time >= s.startedAt && (Loops (s) || (s.speed < 0 ? s.time > 0 : s.time < s.clip.length));
		}

		static float End (AnimationState s) {
			return Mathf.Max (Time.time, s.startedAt) + (s.speed < 0 ? s.time : s.clip.length - s.time) / Mathf.Max (Mathf.Abs (s.speed), 0.0001f);
		}

		public bool isPlaying { get { return states.Any (Playing); } }
		public bool IsPlaying (string name) { AnimationState s = this[name]; return s != null && Playing (s); }

		public bool Play () { return clip != null && Play (clip.name); }

		public bool Play (string name) {
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in states) if (o.layer == s.layer) o.enabled = false;
			s.Start (Time.time);
			return true;
		}

		/// <summary>
		/// No fade is done: the state starts at once and the others of its layer stop, unlike
		/// Unity, which blends their weights over fadeLength.
		/// </summary>
		public void CrossFade (string name) { Play (name); }
		public void CrossFade (string name, float fadeLength) { Play (name); }
		public AnimationState CrossFadeQueued (string name) { return CrossFadeQueued (name, 0.3f, QueueMode.CompleteOthers); }
		public AnimationState CrossFadeQueued (string name, float fadeLength) { return CrossFadeQueued (name, fadeLength, QueueMode.CompleteOthers); }

		// Starts once the other states playing now have ended (never, behind a looping one).
		public AnimationState CrossFadeQueued (string name, float fadeLength, QueueMode queue) {
			AnimationState s = this[name];
			if (s == null || queue == QueueMode.PlayNow) { Play (name); return s; }
			// The queued state is the named one itself, unlike Unity, which queues a fresh copy of
			// the state and returns that copy.
			s.Start (states.Where (o => o != s && Playing (o)).Select (o => Loops (o) ? float.PositiveInfinity : End (o)).DefaultIfEmpty (Time.time).Max ());
			return s;
		}
		/// <summary>
		/// weight and fadeLength are ignored; Unity blends the state in towards that weight.
		/// </summary>
		public void Blend (string name, float weight, float fadeLength) { AnimationState s = this[name]; if (s != null && !s.enabled) s.Start (Time.time); }
		public void Stop () { foreach (AnimationState s in states) s.enabled = false; }
		public void Rewind () { foreach (AnimationState s in states) if (s.enabled) s.Start (Mathf.Max (Time.time, s.startedAt)); }

		// Sends, as SendMessage does, the events of each started state's clip that its play
		// position passed since the last frame, in order; a looping clip's again on each loop.
		internal void SendEvents () {
			foreach (AnimationState s in states.ToArray ()) {
				if (!s.enabled || Time.time < s.startedAt || s.clip.events.Count == 0) continue;
				bool loops = Loops (s);
				float length = s.clip.length, from = s.sentTo, to = loops ? s.time : Mathf.Clamp (s.time, 0, length);
				s.sentTo = to;
				var due = new List<KeyValuePair<float, string>> ();
				for (float loop = loops ? (float)Math.Floor (Mathf.Max (from, 0) / length) * length : 0; loop <= to; loop += loops ? length : float.PositiveInfinity)
					foreach (AnimationEvent e in s.clip.events)
						if (from < loop + e.time && loop + e.time <= to) due.Add (new KeyValuePair<float, string> (loop + e.time, e.functionName));
				foreach (var e in due.OrderBy (d => d.Key)) {
					if (!this) return;
					gameObject.SendMessage (e.Value);
				}
			}
		}

		public IEnumerator GetEnumerator () { return states.GetEnumerator (); }
	}

	// Projects through a perspective camera of its field of view onto the Screen's size.
	public class Camera : Behaviour {
		public float fieldOfView = 60;

		public static Camera main {
			get { return Object.FindObjectsOfType<Camera> ().FirstOrDefault (c => c.enabled && c.CompareTag ("MainCamera")); }
		}

		// The camera that renders is not simulated.
		public static void SetupCurrent (Camera c) {}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		float Tan { get { return Mathf.Tan (fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToScreenPoint (Vector3 p) {
			Vector3 v = Quaternion.Inverse (transform.rotation) * (p - transform.position);
			float hy = v.z * Tan;
			float hx = hy * aspect;
			return new Vector3 ((v.x / hx + 1) * 0.5f * Screen.width, (v.y / hy + 1) * 0.5f * Screen.height, v.z);
		}
	}

	public static class Gizmos {
		public static Color color;
		public static void DrawLine (Vector3 from, Vector3 to) {}
		public static void DrawWireSphere (Vector3 center, float radius) {}
	}

	// The GUI event OnGUI runs for: the engine calls OnGUI once a frame, for the repaint.
	public enum EventType { Repaint }

	public class Event {
		public static Event current { get; internal set; }
		public EventType type;
	}

	public static class GUI {
		public static float VerticalScrollbar (Rect position, float value, float size, float top, float bottom) { return value; }
		public static float HorizontalScrollbar (Rect position, float value, float size, float left, float right) { return value; }
		public static void Label (Rect position, string text) {}
	}

	public static class QualitySettings {
		static int level;
		public static void SetQualityLevel (int index, bool applyExpensiveChanges) { level = index; }
	}
}
