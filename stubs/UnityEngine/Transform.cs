// Plain stand-in for the Unity engine: the Transform hierarchy, computed for real.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		internal Vector3 localPositionRaw;
		internal Quaternion localRotationRaw = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		internal Transform parentRaw;
		internal List<Transform> children = new List<Transform> ();

		public Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; } }
		public Quaternion localRotation { get { return localRotationRaw; } set { localRotationRaw = value; } }

		public Vector3 localEulerAngles {
			get { return localRotationRaw.eulerAngles; }
			set { localRotationRaw = Quaternion.Euler (value); }
		}

		public Transform parent {
			get { return parentRaw; }
			set { SetParent (value); }
		}

		// Setting the parent keeps the world pose.
		void SetParent (Transform p) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentRaw != null) parentRaw.children.Remove (this);
			parentRaw = p;
			if (p != null) p.children.Add (this);
			SetWorld (pos, rot);
			Vector3 ps = p == null ? Vector3.one : p.lossyScale;
			localScale = new Vector3 (Div (scale.x, ps.x), Div (scale.y, ps.y), Div (scale.z, ps.z));
		}

		static float Div (float a, float b) { return b == 0 ? a : a / b; }

		internal void SetWorld (Vector3 pos, Quaternion rot) {
			position = pos;
			rotation = rot;
		}

		public Transform root { get { return parentRaw == null ? this : parentRaw.root; } }

		public Vector3 lossyScale {
			get { return parentRaw == null ? localScale : Vector3.Scale (parentRaw.lossyScale, localScale); }
		}

		public Vector3 position {
			get { return parentRaw == null ? localPositionRaw : parentRaw.TransformPoint (localPositionRaw); }
			set { localPositionRaw = parentRaw == null ? value : parentRaw.InverseTransformPoint (value); }
		}

		public Quaternion rotation {
			get { return parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw; }
			set { localRotationRaw = parentRaw == null ? value : Quaternion.Inverse (parentRaw.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler (value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation (value); } }
		/// <summary>
		/// Only a getter here; Unity's Transform.up can also be set.
		/// </summary>
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// <summary>
		/// Scales by the combined per-axis scale and then rotates, so under a rotated parent with
		/// non-uniform scale no shear appears, where Unity applies the full local-to-world matrix.
		/// </summary>
		public Vector3 TransformPoint (Vector3 p) { return position + rotation * Vector3.Scale (lossyScale, p); }

		public Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 local = Quaternion.Inverse (rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3 (Div (local.x, s.x), Div (local.y, s.y), Div (local.z, s.z));
		}

		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection (float x, float y, float z) { return rotation * new Vector3 (x, y, z); }

		public void Rotate (Vector3 euler) { Rotate (euler, Space.Self); }

		public void Rotate (Vector3 euler, Space space) {
			Quaternion q = Quaternion.Euler (euler);
			if (space == Space.Self) localRotationRaw = localRotationRaw * q;
			else rotation = q * rotation;
		}

		public void Rotate (Vector3 axis, float angle) { Rotate (axis, angle, Space.Self); }

		public void Rotate (Vector3 axis, float angle, Space space) {
			if (space == Space.Self) localRotationRaw = localRotationRaw * Quaternion.AngleAxis (angle, axis);
			else rotation = Quaternion.AngleAxis (angle, axis) * rotation;
		}

		public void LookAt (Vector3 point) { LookAt (point, Vector3.up); }

		public void LookAt (Vector3 point, Vector3 up) {
			Vector3 dir = point - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation (dir, up);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild (int index) { return children[index]; }

		public Transform Find (string name) {
			Transform t = this;
			foreach (string part in name.Split ('/')) {
				t = t.children.FirstOrDefault (c => c && c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void DetachChildren () {
			foreach (Transform c in children.ToArray ()) c.parent = null;
		}

		public IEnumerator GetEnumerator () { return children.ToArray ().GetEnumerator (); }
	}
}
