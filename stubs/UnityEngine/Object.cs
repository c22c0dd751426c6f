// Plain stand-in for the Unity engine: the base of every engine object, its lifetime
// (destroyed objects compare equal to null), Instantiate and the Find functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		internal bool dontDestroyOnLoad;
		string _name;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The runtime's identity hash code can repeat for two live objects, unlike Unity's
		/// instance IDs, which are unique while the objects exist; Physics keys its collider pairs
		/// on this value.
		/// </summary>
		public int GetInstanceID () { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode (this); }

		public override string ToString () { return name + " (" + GetType ().Name + ")"; }

		public static implicit operator bool (Object o) { return !IsNull (o); }

		static bool IsNull (Object o) { return ReferenceEquals (o, null) || o.destroyed; }

		public static bool operator == (Object a, Object b) {
			bool an = IsNull (a), bn = IsNull (b);
			if (an || bn) return an && bn;
			return ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b) { return !(a == b); }

		public override bool Equals (object o) { return o is Object && this == (Object)o || (o == null && IsNull (this)); }

		public override int GetHashCode () { return GetInstanceID (); }

		// Deferred to the end of the frame, as the engine does.
		public static void Destroy (Object o) {
			if (!IsNull (o)) Engine.destroyQueue.Add (o);
		}

		public static void Destroy (Object o, float t) {
			if (IsNull (o)) return;
			if (t <= 0) { Destroy (o); return; }
			Engine.timedDestroys.Add (new KeyValuePair<float, Object> (Time.time + t, o));
		}

		public static void DestroyImmediate (Object o) { Engine.DestroyNow (o); }

		public static void DontDestroyOnLoad (Object o) {
			GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType (typeof (T)); }

		public static Object FindObjectOfType (Type type) {
			Object[] all = FindObjectsOfType (type);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType (Type type) {
			var found = new List<Object> ();
			foreach (GameObject go in Engine.objects.ToArray ()) {
				if (!go || !go.activeInHierarchy) continue;
				if (type.IsAssignableFrom (typeof (GameObject))) found.Add (go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType (c)) found.Add (c);
			}
			Array typed = Array.CreateInstance (type, found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue (found[i], i);
			return (Object[])typed;
		}

		public static T[] FindObjectsOfType<T> () where T : Object { return (T[])FindObjectsOfType (typeof (T)); }

		public static Object Instantiate (Object original) {
			if (original is GameObject) return Clone ((GameObject)original);
			if (original is Component) return Clone (((Component)original).gameObject).GetComponent (original.GetType ());
			if (original == null) throw new ArgumentException ("The Object you want to instantiate is null.");
			Object copy = (Object)Activator.CreateInstance (original.GetType ());
			CopyFields (original, copy, null, true);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			if (original == null) throw new ArgumentException ("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject go = Clone (source, position, rotation);
			return original is GameObject ? go : (Object)go.GetComponent (original.GetType ());
		}

		static GameObject Clone (GameObject source) { return Clone (source, source.transform.position, source.transform.rotation); }

		// Copies the hierarchy with every component; references inside it point to the copy.
		static GameObject Clone (GameObject source, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<Object, Object> ();
			var order = new List<KeyValuePair<GameObject, GameObject>> ();
			GameObject copy = CloneObjects (source, null, map, order);
			foreach (var pair in order)
				for (int i = 0; i < pair.Key.components.Count; i++)
					if (!(pair.Key.components[i] is Transform)) CopyFields (pair.Key.components[i], pair.Value.components[i], map, false);
			copy.name = source.name + "(Clone)";
			copy.transform.SetWorld (position, rotation);
			Engine.Awaken (order.Select (p => p.Value));
			return copy;
		}

		static GameObject CloneObjects (GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<GameObject, GameObject>> order) {
			var go = new GameObject (source.name, true);
			go.tag = source.tag;
			go.layer = source.layer;
			go.active = source.activeSelf;
			map[source] = go;
			order.Add (new KeyValuePair<GameObject, GameObject> (source, go));
			foreach (Component c in source.components) {
				Component n = c is Transform ? go.transform : go.AddComponentRaw (c.GetType ());
				map[c] = n;
			}
			Transform t = go.transform;
			t.localPositionRaw = source.transform.localPosition;
			t.localRotationRaw = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			if (parent != null) { t.parentRaw = parent; parent.children.Add (t); }
			foreach (Transform child in source.transform.children.ToArray ())
				CloneObjects (child.gameObject, t, map, order);
			return go;
		}

		static void CopyFields (object from, object to, Dictionary<Object, Object> map, bool all) {
			for (Type type = from.GetType (); type != null && type != typeof (Object); type = type.BaseType) {
				bool engine = type.Assembly == typeof (Object).Assembly;
				foreach (FieldInfo f in type.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsDefined (typeof (NonCopiedAttribute), false)) continue;
					// Non-engine fields are taken by reference when public or marked
					// SerializeField, whatever their type, so a Dictionary or a plain class
					// instance ends up shared between original and copy here, whereas Unity copies
					// only the types it serializes, by value, and leaves the rest at their
					// defaults.
					bool serialized = (f.IsPublic && !f.IsNotSerialized && !f.IsInitOnly) || f.IsDefined (typeof (SerializeField), false);
					if (!all && !engine && !serialized) continue;
					f.SetValue (to, Remap (f.GetValue (from), map));
				}
			}
		}

		static object Remap (object value, Dictionary<Object, Object> map) {
			if (map == null || value == null) return value;
			Object o = value as Object;
			if (!ReferenceEquals (o, null)) { Object m; return map.TryGetValue (o, out m) ? m : value; }
			Array array = value as Array;
			if (array != null) {
				Array a = (Array)array.Clone ();
				for (int i = 0; i < a.Length; i++) a.SetValue (Remap (a.GetValue (i), map), i);
				return a;
			}
			IList list = value as IList;
			if (list != null && value.GetType ().IsGenericType) {
				IList l = (IList)Activator.CreateInstance (value.GetType ());
				foreach (object e in list) l.Add (Remap (e, map));
				return l;
			}
			return value;
		}
	}

	// Engine bookkeeping fields that a copy gets fresh rather than copied.
	[AttributeUsage (AttributeTargets.Field)]
	class NonCopiedAttribute : Attribute {}

	[AttributeUsage (AttributeTargets.Field)]
	public class SerializeField : Attribute {}

	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
	public class HideInInspector : Attribute {}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute {
		public Type type;
		public RequireComponent (Type type) { this.type = type; }
	}

	public class UnityException : Exception {
		public UnityException (string message) : base (message) {}
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute {}
}
