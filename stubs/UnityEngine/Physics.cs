// Plain stand-in for the Unity engine's physics: bodies move by their velocity, gravity and
// constant forces, rest on static colliders below them, and overlapping bounds send collision and
// trigger messages. No bounce or friction; joints only keep their settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum RigidbodyConstraints { None = 0 }
	public enum RigidbodyInterpolation { None }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity, centerOfMass;
		public float mass = 1, drag, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic, freezeRotation;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce (Vector3 force) { AddForce (force, ForceMode.Force); }

		public void AddForce (Vector3 force, ForceMode mode) {
			switch (mode) {
			case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
			case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
			case ForceMode.Impulse: velocity += force / mass; break;
			default: velocity += force; break;
			}
		}

		public void AddForce (float x, float y, float z, ForceMode mode) { AddForce (new Vector3 (x, y, z), mode); }
		public void AddRelativeForce (Vector3 force, ForceMode mode) { AddForce (transform.TransformDirection (force), mode); }
		public void AddRelativeForce (float x, float y, float z, ForceMode mode) { AddRelativeForce (new Vector3 (x, y, z), mode); }

		public void AddTorque (Vector3 torque) { AddTorque (torque, ForceMode.Force); }

		public void AddTorque (Vector3 torque, ForceMode mode) {
			angularVelocity += mode == ForceMode.VelocityChange ? torque : mode == ForceMode.Impulse ? torque / mass
				: mode == ForceMode.Acceleration ? torque * Time.fixedDeltaTime : torque * Time.fixedDeltaTime / mass;
		}

		public void AddRelativeTorque (Vector3 torque) { AddTorque (transform.TransformDirection (torque)); }
		public void AddRelativeTorque (Vector3 torque, ForceMode mode) { AddTorque (transform.TransformDirection (torque), mode); }

		/// <summary>
		/// The position is ignored, so an off-centre force adds no torque here, unlike Unity.
		/// </summary>
		public void AddForceAtPosition (Vector3 force, Vector3 position) { AddForce (force); }
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode) { AddForce (force, mode); }

		// Falls off linearly with the distance to the centre; nothing beyond the radius.
		public void AddExplosionForce (float force, Vector3 center, float radius, float upwards, ForceMode mode) {
			Vector3 dir = position - (center - Vector3.up * upwards);
			float d = Vector3.Distance (position, center);
			if (radius > 0 && d > radius) return;
			float scale = radius > 0 ? 1 - d / radius : 1;
			AddForce (dir.normalized * force * scale, mode);
		}

		public void WakeUp () {}
		public void MoveRotation (Quaternion r) { rotation = r; }

		public RaycastHit[] SweepTestAll (Vector3 direction, float distance) {
			Collider own = GetComponent<Collider> ();
			if (own == null) return new RaycastHit[0];
			Bounds b = own.bounds;
			// The sweep uses the collider's world bounds box, unlike Unity, which sweeps the
			// collider's actual shape.
			return Physics.Cast (b.center, b.extents, direction, distance, -1).Where (h => h.collider.attachedRigidbody != this).ToArray ();
		}
	}

	public class ConstantForce : Behaviour {
		public Vector3 force;
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public struct ContactPoint {
		public Vector3 point, normal;
	}

	public class Collision {
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public class Collider : Component {
		bool _enabled = true;
		public bool isTrigger;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody r = t.GetComponent<Rigidbody> ();
					if (r != null) return r;
				}
				return null;
			}
		}

		internal virtual Vector3 localCenter { get { return Vector3.zero; } }
		internal virtual Vector3 localSize { get { return Vector3.one; } }

		// The world box around the collider's local box.
		public Bounds bounds {
			get {
				Vector3 c = localCenter, h = localSize * 0.5f;
				var b = new Bounds (transform.TransformPoint (c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate (transform.TransformPoint (c + new Vector3 ((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
				return b;
			}
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return size; } }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		internal override Vector3 localCenter { get { return center; } }
		/// <summary>
		/// Contacts and casts treat the sphere as this box, and non-uniform scale stretches it,
		/// unlike Unity, where a sphere collider stays a sphere scaled by its largest axis.
		/// </summary>
		internal override Vector3 localSize { get { return Vector3.one * radius * 2; } }
	}

	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		public int direction = 1;
		internal override Vector3 localCenter { get { return center; } }

		internal override Vector3 localSize {
			get {
				Vector3 s = Vector3.one * radius * 2;
				s[direction] = Mathf.Max (height, radius * 2);
				return s;
			}
		}
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		internal override Vector3 localCenter { get { return sharedMesh == null ? Vector3.zero : sharedMesh.bounds.center; } }
		internal override Vector3 localSize { get { return sharedMesh == null ? Vector3.one : sharedMesh.bounds.size; } }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3 (0, -9.81f, 0);
		const float Friction = 0.6f;
		static readonly HashSet<long> touching = new HashSet<long> ();

		static IEnumerable<Collider> Colliders () {
			return Object.FindObjectsOfType<Collider> ().Where (c => c.enabled);
		}

		static bool InMask (Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

		internal static void Step (float dt) {
			Collider[] all = Colliders ().ToArray ();
			Collider[] solid = all.Where (c => !c.isTrigger && c.attachedRigidbody == null).ToArray ();
			Bounds[] grounds = solid.Select (c => c.bounds).ToArray ();
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody> ()) {
				if (body.isKinematic) continue;
				if (body.useGravity) body.velocity += gravity * dt;
				ConstantForce push = body.GetComponent<ConstantForce> ();
				if (push != null && push.enabled) body.velocity += push.force / body.mass * dt;
				if (body.drag > 0) body.velocity *= Mathf.Clamp01 (1 - body.drag * dt);
				body.position += body.velocity * dt;
				// Step never applies angularDrag, so spin keeps its speed, unlike Unity, which
				// damps angularVelocity by it.
				if (!body.freezeRotation && body.angularVelocity != Vector3.zero)
					body.rotation = Quaternion.AngleAxis (body.angularVelocity.magnitude * dt * Mathf.Rad2Deg, body.angularVelocity) * body.rotation;
				Collider own = body.GetComponent<Collider> ();
				if (own == null || own.isTrigger || body.velocity.y > 0) continue;
				Bounds b = own.bounds;
				foreach (Bounds g in grounds) {
					if (!b.Intersects (g) || b.center.y < g.max.y) continue;
					// Sliding friction (Unity's default 0.6) under the body's weight slows it along the ground.
					Vector3 slide = new Vector3 (body.velocity.x, 0, body.velocity.z);
					float slowed = body.useGravity ? Mathf.Max (0, slide.magnitude - Friction * -gravity.y * dt) : slide.magnitude;
					body.velocity = slide.normalized * slowed;
					body.position += Vector3.up * (g.max.y - b.min.y);
					break;
				}
			}
			var now = new HashSet<long> ();
			// Pairs are looked for along x only where the boxes' x spans meet.
			all = all.OrderBy (c => c.bounds.min.x).ToArray ();
			Rigidbody[] bodies = all.Select (c => c.attachedRigidbody).ToArray ();
			Bounds[] boxes = all.Select (c => c.bounds).ToArray ();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length && boxes[j].min.x <= boxes[i].max.x; j++) {
					Collider a = all[i], c = all[j];
					Rigidbody ra = bodies[i], rc = bodies[j];
					// Kinematic bodies count here, so two kinematic bodies, or a kinematic body
					// and a static collider, still get OnCollisionEnter, which Unity sends only
					// when one of the pair is a non-kinematic body.
					if ((ReferenceEquals (ra, null) && ReferenceEquals (rc, null)) || ra == rc || !boxes[i].Intersects (boxes[j]) || !a || !c) continue;
					long key = Key (a, c);
					now.Add (key);
					if (touching.Contains (key)) continue;
					bool trigger = a.isTrigger || c.isTrigger;
					if (trigger) {
						Send (a, "OnTriggerEnter", c);
						Send (c, "OnTriggerEnter", a);
					}
					else {
						Vector3 rel = (ra == null ? Vector3.zero : ra.velocity) - (rc == null ? Vector3.zero : rc.velocity);
						Send (a, "OnCollisionEnter", Contact (c, a, -rel));
						Send (c, "OnCollisionEnter", Contact (a, c, rel));
					}
				}
			// Only trigger pairs get exit messages; OnCollisionExit and the Stay messages are
			// never sent here, unlike Unity.
			foreach (long key in touching.Where (k => !now.Contains (k)).ToArray ()) {
				Collider a = Find (key >> 32), c = Find (key & 0xffffffff);
				if (a && c && (a.isTrigger || c.isTrigger)) {
					Send (a, "OnTriggerExit", c);
					Send (c, "OnTriggerExit", a);
				}
			}
			touching.Clear ();
			touching.UnionWith (now);
		}

		static readonly Dictionary<long, Collider> ids = new Dictionary<long, Collider> ();

		static long Key (Collider a, Collider c) {
			long ia = (uint)a.GetInstanceID (), ic = (uint)c.GetInstanceID ();
			ids[ia] = a;
			ids[ic] = c;
			return ia < ic ? ia << 32 | ic : ic << 32 | ia;
		}

		static Collider Find (long id) { Collider c; return ids.TryGetValue (id, out c) ? c : null; }

		static Collision Contact (Collider other, Collider self, Vector3 relativeVelocity) {
			Bounds o = other.bounds, s = self.bounds;
			Vector3 point = o.ClosestPoint (s.center);
			var contact = new ContactPoint { point = point, normal = (s.center - point).normalized };
			return new Collision { collider = other, relativeVelocity = relativeVelocity, contacts = new[] { contact } };
		}

		static void Send (Collider to, string message, object arg) {
			if (!to) return;
			to.gameObject.SendMessage (message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = to.attachedRigidbody;
			if (r != null && r.gameObject != to.gameObject) r.gameObject.SendMessage (message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// Hits of a box of the given half size moved along a direction, nearest first.
		internal static IEnumerable<RaycastHit> Cast (Vector3 origin, Vector3 halfSize, Vector3 direction, float distance, int mask) {
			direction = direction.normalized;
			var hits = new List<RaycastHit> ();
			foreach (Collider c in Colliders ()) {
				if (!InMask (c, mask)) continue;
				Bounds b = c.bounds;
				b.Expand (halfSize * 2);
				float d;
				if (!b.IntersectRay (new Ray (origin, direction), out d) || d > distance) continue;
				Vector3 p = origin + direction * d;
				// The normal points back along the cast and the point lies on the cast's centre
				// line, unlike Unity, which reports the surface normal and the contact point.
				hits.Add (new RaycastHit { collider = c, distance = d, point = p, normal = -direction });
			}
			return hits.OrderBy (h => h.distance);
		}

		/// <summary>
		/// The default mask of -1 also takes the Ignore Raycast layer, which Unity's default of
		/// Physics.DefaultRaycastLayers leaves out.
		/// </summary>
		public static bool SphereCast (Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = -1) {
			hit = Cast (origin, Vector3.one * radius, direction, distance, layerMask).FirstOrDefault ();
			return hit.collider != null;
		}
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray (Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	// Joints keep their settings only.
	public class Joint : Component {
		public Rigidbody connectedBody;
		public Vector3 anchor, axis = Vector3.right;
	}

	public struct JointLimits { public float min, max; }
	public struct SoftJointLimit { public float limit, damper; }
	public enum ConfigurableJointMotion { Locked, Limited, Free }

	public class HingeJoint : Joint {
		public JointLimits limits;
		public bool useLimits, useSpring;
	}

	public class FixedJoint : Joint {}

	public class SpringJoint : Joint {
		public float spring, damper;
	}

	public class CharacterJoint : Joint {}

	public class ConfigurableJoint : Joint {
		public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
		public SoftJointLimit linearLimit;
		public Vector3 secondaryAxis = Vector3.up;
	}
}
