// Plain stand-in for the Unity engine: GameObject, Component, Behaviour and the messages
// the engine sends to scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object {
		internal List<Component> components = new List<Component> ();
		internal bool active = true;
		internal bool isAsset;
		/// <summary>
		/// In this stub the layer is a plain field that keeps any int; in Unity it is a property
		/// that logs an error and refuses values outside 0 to 31.
		/// </summary>
		public int layer;
		string _tag = "Untagged";

		public GameObject () : this ("New Game Object") {}

		public GameObject (string name) : this (name, false) {}

		internal GameObject (string name, bool bare) {
			this.name = name;
			isAsset = Engine.buildingAsset;
			if (!isAsset) Engine.objects.Add (this);
			components.Add (new Transform { gameObjectRaw = this });
		}

		/// <summary>
		/// The setter keeps any string, even a tag that is not defined; Unity throws when a tag
		/// that is not defined is assigned.
		/// </summary>
		public string tag {
			get { return _tag; }
			set { _tag = value; }
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody> (); } }
		public Collider collider { get { return GetComponent<Collider> (); } }
		public Renderer renderer { get { return GetComponent<Renderer> (); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter> (); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem> (); } }
		public Animation animation { get { return GetComponent<Animation> (); } }
		public AudioSource audio { get { return GetComponent<AudioSource> (); } }
		public HingeJoint hingeJoint { get { return GetComponent<HingeJoint> (); } }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public bool CompareTag (string t) { return _tag == t; }

		public void SetActive (bool value) {
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (isAsset) return;
			if (was && !activeInHierarchy) Engine.Deactivated (this);
			if (!was && activeInHierarchy) Engine.Awaken (Engine.Hierarchy (this), true);
		}

		public T AddComponent<T> () where T : Component { return (T)AddComponent (typeof (T)); }

		public Component AddComponent (string className) {
			Type t = Engine.FindType (className);
			return t == null ? null : AddComponent (t);
		}

		public Component AddComponent (Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes (typeof (RequireComponent), true))
				if (GetComponent (r.type) == null) AddComponent (r.type);
			Component c = AddComponentRaw (type);
			Engine.Awaken (new[] { this });
			return c;
		}

		internal Component AddComponentRaw (Type type) {
			var c = (Component)Activator.CreateInstance (type);
			c.gameObjectRaw = this;
			if (type.Assembly != typeof (Component).Assembly) Serialized (c);
			components.Add (c);
			if (c is MonoBehaviour && !isAsset) Engine.behaviours.Add ((MonoBehaviour)c);
			return c;
		}

		// As the engine's serializer does: serialized arrays, lists and strings are never null, and
		// serializable class fields hold an instance.
		static void Serialized (object o) {
			for (Type t = o.GetType (); t != typeof (MonoBehaviour) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					Type ft = f.FieldType;
					if (!(f.IsPublic && !f.IsNotSerialized && !f.IsInitOnly) && !f.IsDefined (typeof (SerializeField), false) || f.GetValue (o) != null) continue;
					if (ft.IsArray) f.SetValue (o, Array.CreateInstance (ft.GetElementType (), 0));
					else if (ft == typeof (string)) f.SetValue (o, "");
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition () == typeof (List<>)) f.SetValue (o, Activator.CreateInstance (ft));
					else if (ft.IsClass && ft.IsSerializable && !typeof (Object).IsAssignableFrom (ft) && ft.GetConstructor (Type.EmptyTypes) != null) f.SetValue (o, Activator.CreateInstance (ft));
				}
		}

		public T GetComponent<T> () { return (T)(object)GetComponent (typeof (T)); }

		public Component GetComponent (Type type) {
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType (c)) return c;
			return null;
		}

		public Component GetComponent (string type) {
			foreach (Component c in components)
				if (!c.destroyed && c.GetType ().Name == type) return c;
			return null;
		}

		public T[] GetComponents<T> () { return components.Where (c => !c.destroyed && c is T).Cast<T> ().ToArray (); }

		public T GetComponentInChildren<T> () {
			foreach (GameObject go in Engine.Hierarchy (this))
				if (go.activeInHierarchy) { T c = go.GetComponent<T> (); if (c != null) return c; }
			return default (T);
		}

		public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T> (false); }

		public T[] GetComponentsInChildren<T> (bool includeInactive) {
			return Engine.Hierarchy (this).Where (go => includeInactive || go.activeInHierarchy).SelectMany (go => go.GetComponents<T> ()).ToArray ();
		}

		public void SendMessage (string method) { SendMessage (method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, object value) { SendMessage (method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, SendMessageOptions options) { SendMessage (method, null, options); }

		public void SendMessage (string method, object value, SendMessageOptions options) {
			bool received = false;
			foreach (Component c in components.ToArray ())
				if (c is MonoBehaviour && !c.destroyed) received |= ((MonoBehaviour)c).Receive (method, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError ("SendMessage " + method + " has no receiver!");
		}

		public static GameObject Find (string name) {
			if (name.Contains ("/")) {
				string[] parts = name.Trim ('/').Split ('/');
				GameObject root = Find (parts[0]);
				Transform t = root == null ? null : root.transform.Find (string.Join ("/", parts.Skip (1)));
				return parts.Length == 1 ? root : (t == null ? null : t.gameObject);
			}
			return Engine.objects.FirstOrDefault (go => go && go.name == name && go.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag (string tag) {
			return FindGameObjectsWithTag (tag).FirstOrDefault ();
		}

		/// <summary>
		/// In this stub a tag that is not defined just matches no object and gives an empty array;
		/// Unity throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return Engine.objects.Where (go => go && go.CompareTag (tag) && go.activeInHierarchy).ToArray ();
		}
	}

	public class Component : Object {
		[NonCopied] internal GameObject gameObjectRaw;

		public GameObject gameObject { get { return gameObjectRaw; } }
		public Transform transform { get { return gameObjectRaw.transform; } }
		public string tag { get { return gameObjectRaw.tag; } set { gameObjectRaw.tag = value; } }
		public override string name { get { return gameObjectRaw.name; } set { gameObjectRaw.name = value; } }
		public Rigidbody rigidbody { get { return gameObjectRaw.rigidbody; } }
		public Collider collider { get { return gameObjectRaw.collider; } }
		public Renderer renderer { get { return gameObjectRaw.renderer; } }
		public ParticleEmitter particleEmitter { get { return gameObjectRaw.particleEmitter; } }
		public ParticleSystem particleSystem { get { return gameObjectRaw.particleSystem; } }
		public Animation animation { get { return gameObjectRaw.animation; } }
		public AudioSource audio { get { return gameObjectRaw.audio; } }

		public bool CompareTag (string t) { return gameObjectRaw.CompareTag (t); }
		public T GetComponent<T> () { return gameObjectRaw.GetComponent<T> (); }
		public Component GetComponent (string type) { return gameObjectRaw.GetComponent (type); }
		public T GetComponentInChildren<T> () { return gameObjectRaw.GetComponentInChildren<T> (); }
		public T[] GetComponentsInChildren<T> () { return gameObjectRaw.GetComponentsInChildren<T> (); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return gameObjectRaw.GetComponentsInChildren<T> (includeInactive); }
		public void SendMessage (string method) { gameObjectRaw.SendMessage (method); }
		public void SendMessage (string method, object value, SendMessageOptions options) { gameObjectRaw.SendMessage (method, value, options); }
	}

	public class Behaviour : Component {
		bool _enabled = true;

		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				var mb = this as MonoBehaviour;
				if (mb != null && mb.awoken && gameObject.activeInHierarchy) mb.Call (value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
