// Plain stand-in for the Unity engine: the math value types (Vector2, Vector3, Vector4, Quaternion,
// Color, Color32, Rect, Bounds, Mathf, Random). Only the members the game's scripts call, plus
// what the engine stand-in's own Transform, physics and camera math calls; each one computes
// what Unity computes.

namespace UnityEngine {

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2 (0f, 0f); } }
		public static Vector2 one { get { return new Vector2 (1f, 1f); } }
		public static Vector2 up { get { return new Vector2 (0f, 1f); } }

		public static Vector2 operator + (Vector2 a, Vector2 b) { return new Vector2 (a.x + b.x, a.y + b.y); }
		public static Vector2 operator - (Vector2 a, Vector2 b) { return new Vector2 (a.x - b.x, a.y - b.y); }
		public static Vector2 operator * (Vector2 a, float d) { return new Vector2 (a.x * d, a.y * d); }
		public static Vector2 operator * (float d, Vector2 a) { return new Vector2 (a.x * d, a.y * d); }

		public static implicit operator Vector2 (Vector3 v) { return new Vector2 (v.x, v.y); }
		public static implicit operator Vector3 (Vector2 v) { return new Vector3 (v.x, v.y, 0f); }
	}

	public struct Vector3 {
		const float kEpsilon = 0.00001f;
		const float kEpsilonNormalSqrt = 1e-15f;

		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3 (float x, float y) { this.x = x; this.y = y; this.z = 0f; }

		public float this [int index] {
			get {
				switch (index) {
				case 0: return x;
				case 1: return y;
				case 2: return z;
				default: throw new System.IndexOutOfRangeException ("Invalid Vector3 index!");
				}
			}
			set {
				switch (index) {
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new System.IndexOutOfRangeException ("Invalid Vector3 index!");
				}
			}
		}

		public static Vector3 zero { get { return new Vector3 (0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3 (1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3 (0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3 (0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3 (-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3 (1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3 (0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)System.Math.Sqrt (x * x + y * y + z * z); } }

		public Vector3 normalized { get { return Normalize (this); } }

		public void Normalize () {
			this = Normalize (this);
		}

		public static Vector3 Normalize (Vector3 value) {
			float mag = value.magnitude;
			return mag > kEpsilon ? value / mag : zero;
		}

		public static float Dot (Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static Vector3 Cross (Vector3 a, Vector3 b) {
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z); }

		public static float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }

		// Angle in degrees, 0..180.
		public static float Angle (Vector3 from, Vector3 to) {
			float denominator = (float)System.Math.Sqrt (from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < kEpsilonNormalSqrt)
				return 0f;
			float dot = Mathf.Clamp (Dot (from, to) / denominator, -1f, 1f);
			return (float)System.Math.Acos (dot) * Mathf.Rad2Deg;
		}

		public static Vector3 Project (Vector3 vector, Vector3 onNormal) {
			float sqrMag = Dot (onNormal, onNormal);
			if (sqrMag < float.Epsilon)
				return zero;
			return onNormal * (Dot (vector, onNormal) / sqrMag);
		}

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01 (t);
			return new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 ClampMagnitude (Vector3 vector, float maxLength) {
			float sqrMag = vector.sqrMagnitude;
			if (sqrMag > maxLength * maxLength)
				return vector / (float)System.Math.Sqrt (sqrMag) * maxLength;
			return vector;
		}

		// A critically damped spring towards target (the Game Programming Gems 4 approximation
		// that Unity uses); the speed is capped at maxSpeed and the target is never overshot.
		public static Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
			smoothTime = Mathf.Max (0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);

			Vector3 change = current - target;
			Vector3 originalTo = target;
			change = ClampMagnitude (change, maxSpeed * smoothTime);
			target = current - change;

			Vector3 temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			Vector3 output = target + (change + temp) * exp;

			if (Dot (originalTo - current, output - originalTo) > 0f) {
				output = originalTo;
				currentVelocity = deltaTime > 0f ? (output - originalTo) / deltaTime : zero;
			}
			return output;
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator / (Vector3 a, float d) { return new Vector3 (a.x / d, a.y / d, a.z / d); }

		// Approximate, as in Unity: equal when the difference is shorter than 1e-5.
		public static bool operator == (Vector3 a, Vector3 b) {
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}
		public static bool operator != (Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals (object other) {
			if (!(other is Vector3)) return false;
			Vector3 v = (Vector3)other;
			return x.Equals (v.x) && y.Equals (v.y) && z.Equals (v.z);
		}
		public override int GetHashCode () { return x.GetHashCode () ^ (y.GetHashCode () << 2) ^ (z.GetHashCode () >> 2); }
	}

	public struct Vector4 {
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4 (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static implicit operator Vector4 (Vector3 v) { return new Vector4 (v.x, v.y, v.z, 0f); }
	}

	public struct Quaternion {
		const float Deg2Rad = Mathf.Deg2Rad;
		const float Rad2Deg = Mathf.Rad2Deg;
		const float kEpsilon = 0.000001f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion (0f, 0f, 0f, 1f); } }

		// Rotation angle in degrees about axis.
		public static Quaternion AngleAxis (float angle, Vector3 axis) {
			float mag = axis.magnitude;
			if (mag < 0.00001f)
				return identity;
			axis = axis / mag;
			double half = angle * Deg2Rad * 0.5;
			float s = (float)System.Math.Sin (half);
			return new Quaternion (axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos (half));
		}

		// Degrees; Unity applies z first, then x, then y (all about the parent's axes).
		public static Quaternion Euler (float x, float y, float z) {
			return AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);
		}

		public static Quaternion Euler (Vector3 euler) { return Euler (euler.x, euler.y, euler.z); }

		// The angles that Euler turns back into this rotation, each in 0..360.
		public Vector3 eulerAngles {
			get {
				float m00, m01, m02, m10, m11, m12, m20, m21, m22;
				Matrix (out m00, out m01, out m02, out m10, out m11, out m12, out m20, out m21, out m22);
				double ex, ey, ez;
				if (m12 < -0.99999f) {
					// Looking straight down: only y - z is defined; z is taken as 0.
					ex = System.Math.PI * 0.5;
					ey = System.Math.Atan2 (m01, m00);
					ez = 0.0;
				} else if (m12 > 0.99999f) {
					// Looking straight up: only y + z is defined; z is taken as 0.
					ex = -System.Math.PI * 0.5;
					ey = System.Math.Atan2 (-m01, m00);
					ez = 0.0;
				} else {
					ex = System.Math.Asin (-m12);
					ey = System.Math.Atan2 (m02, m22);
					ez = System.Math.Atan2 (m10, m11);
				}
				return new Vector3 (MakePositive ((float)(ex * Rad2Deg)), MakePositive ((float)(ey * Rad2Deg)), MakePositive ((float)(ez * Rad2Deg)));
			}
		}

		static float MakePositive (float degrees) {
			const float negativeFlip = -0.0001f * Rad2Deg;
			const float positiveFlip = 360f + negativeFlip;
			if (degrees < negativeFlip)
				return degrees + 360f;
			if (degrees > positiveFlip)
				return degrees - 360f;
			return degrees;
		}

		// Rotation matrix entries (row, column) of this (unit) quaternion.
		void Matrix (out float m00, out float m01, out float m02, out float m10, out float m11, out float m12, out float m20, out float m21, out float m22) {
			float xx = x * x, yy = y * y, zz = z * z;
			float xy = x * y, xz = x * z, yz = y * z;
			float wx = w * x, wy = w * y, wz = w * z;
			m00 = 1f - 2f * (yy + zz); m01 = 2f * (xy - wz); m02 = 2f * (xz + wy);
			m10 = 2f * (xy + wz); m11 = 1f - 2f * (xx + zz); m12 = 2f * (yz - wx);
			m20 = 2f * (xz - wy); m21 = 2f * (yz + wx); m22 = 1f - 2f * (xx + yy);
		}

		public static Quaternion LookRotation (Vector3 forward) { return LookRotation (forward, Vector3.up); }

		// The rotation whose z axis is forward and whose y axis lies in the plane of forward and
		// upwards. When forward is parallel to upwards, the shortest rotation from z to forward;
		// when forward is zero, identity.
		public static Quaternion LookRotation (Vector3 forward, Vector3 upwards) {
			float fMag = forward.magnitude;
			// A zero forward gives identity silently in this stub, while Unity also returns
			// identity but logs a message that the look rotation viewing vector is zero.
			if (fMag < 0.00001f)
				return identity;
			Vector3 f = forward / fMag;
			Vector3 r = Vector3.Cross (upwards, f);
			float rMag = r.magnitude;
			if (rMag < 0.00001f)
				return FromToRotationZ (f);
			r = r / rMag;
			Vector3 u = Vector3.Cross (f, r);
			return FromMatrix (r.x, u.x, f.x, r.y, u.y, f.y, r.z, u.z, f.z);
		}

		static Quaternion FromToRotationZ (Vector3 to) {
			Vector3 from = Vector3.forward;
			float dot = Mathf.Clamp (Vector3.Dot (from, to), -1f, 1f);
			Vector3 axis = Vector3.Cross (from, to);
			if (axis.magnitude < 0.00001f)
				return dot > 0f ? identity : new Quaternion (1f, 0f, 0f, 0f);
			return AngleAxis ((float)System.Math.Acos (dot) * Rad2Deg, axis);
		}

		// Quaternion of an orthonormal rotation matrix given by rows.
		static Quaternion FromMatrix (float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22) {
			Quaternion q;
			float trace = m00 + m11 + m22;
			if (trace > 0f) {
				float root = (float)System.Math.Sqrt (trace + 1f);
				q.w = 0.5f * root;
				root = 0.5f / root;
				q.x = (m21 - m12) * root;
				q.y = (m02 - m20) * root;
				q.z = (m10 - m01) * root;
			} else if (m00 >= m11 && m00 >= m22) {
				float root = (float)System.Math.Sqrt (m00 - m11 - m22 + 1f);
				q.x = 0.5f * root;
				root = 0.5f / root;
				q.w = (m21 - m12) * root;
				q.y = (m10 + m01) * root;
				q.z = (m20 + m02) * root;
			} else if (m11 >= m22) {
				float root = (float)System.Math.Sqrt (m11 - m22 - m00 + 1f);
				q.y = 0.5f * root;
				root = 0.5f / root;
				q.w = (m02 - m20) * root;
				q.z = (m21 + m12) * root;
				q.x = (m01 + m10) * root;
			} else {
				float root = (float)System.Math.Sqrt (m22 - m00 - m11 + 1f);
				q.z = 0.5f * root;
				root = 0.5f / root;
				q.w = (m10 - m01) * root;
				q.x = (m02 + m20) * root;
				q.y = (m12 + m21) * root;
			}
			return Normalize (q);
		}

		static Quaternion Normalize (Quaternion q) {
			float mag = (float)System.Math.Sqrt (Dot (q, q));
			if (mag < float.Epsilon)
				return identity;
			return new Quaternion (q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		static float Dot (Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Inverse (Quaternion rotation) {
			return new Quaternion (-rotation.x, -rotation.y, -rotation.z, rotation.w);
		}

		// Angle in degrees between two rotations.
		public static float Angle (Quaternion a, Quaternion b) {
			float dot = System.Math.Min (System.Math.Abs (Dot (a, b)), 1f);
			return dot > 1f - kEpsilon ? 0f : (float)System.Math.Acos (dot) * 2f * Rad2Deg;
		}

		// Normalized linear interpolation along the shorter way; t is clamped to 0..1.
		public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01 (t);
			if (Dot (a, b) < 0f)
				b = new Quaternion (-b.x, -b.y, -b.z, -b.w);
			return Normalize (new Quaternion (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		// Spherical interpolation along the shorter way; t is clamped to 0..1.
		public static Quaternion Slerp (Quaternion a, Quaternion b, float t) {
			return SlerpUnclamped (a, b, Mathf.Clamp01 (t));
		}

		static Quaternion SlerpUnclamped (Quaternion a, Quaternion b, float t) {
			float dot = Dot (a, b);
			if (dot < 0f) {
				dot = -dot;
				b = new Quaternion (-b.x, -b.y, -b.z, -b.w);
			}
			if (dot > 0.95f) {
				return Normalize (new Quaternion (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
			}
			double angle = System.Math.Acos (dot);
			double sin = System.Math.Sin (angle);
			float wa = (float)(System.Math.Sin ((1.0 - t) * angle) / sin);
			float wb = (float)(System.Math.Sin (t * angle) / sin);
			return Normalize (new Quaternion (a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		// Turns from towards to by at most maxDegreesDelta degrees.
		public static Quaternion RotateTowards (Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = Angle (from, to);
			if (angle == 0f)
				return to;
			return SlerpUnclamped (from, to, System.Math.Min (1f, maxDegreesDelta / angle));
		}

		// lhs * rhs rotates by rhs first, then by lhs.
		public static Quaternion operator * (Quaternion lhs, Quaternion rhs) {
			return new Quaternion (
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator * (Quaternion rotation, Vector3 point) {
			float m00, m01, m02, m10, m11, m12, m20, m21, m22;
			rotation.Matrix (out m00, out m01, out m02, out m10, out m11, out m12, out m20, out m21, out m22);
			return new Vector3 (
				m00 * point.x + m01 * point.y + m02 * point.z,
				m10 * point.x + m11 * point.y + m12 * point.z,
				m20 * point.x + m21 * point.y + m22 * point.z);
		}
	}

	public struct Color {
		const float kEpsilon = 0.00001f;

		public float r;
		public float g;
		public float b;
		public float a;

		public Color (float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color (float r, float g, float b) { this.r = r; this.g = g; this.b = b; this.a = 1f; }

		public static Color white { get { return new Color (1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color (0f, 0f, 0f, 1f); } }
		public static Color clear { get { return new Color (0f, 0f, 0f, 0f); } }
		public static Color gray { get { return new Color (0.5f, 0.5f, 0.5f, 1f); } }
		public static Color red { get { return new Color (1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color (0f, 1f, 0f, 1f); } }
		public static Color yellow { get { return new Color (1f, 0.921568632f, 0.0156862754f, 1f); } }

		public float this [int index] {
			get {
				switch (index) {
				case 0: return r;
				case 1: return g;
				case 2: return b;
				case 3: return a;
				default: throw new System.IndexOutOfRangeException ("Invalid Color index(" + index + ")!");
				}
			}
			set {
				switch (index) {
				case 0: r = value; break;
				case 1: g = value; break;
				case 2: b = value; break;
				case 3: a = value; break;
				default: throw new System.IndexOutOfRangeException ("Invalid Color index(" + index + ")!");
				}
			}
		}

		// t is clamped to 0..1.
		public static Color Lerp (Color a, Color b, float t) {
			t = Mathf.Clamp01 (t);
			return new Color (a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color operator - (Color a, Color b) { return new Color (a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator * (Color a, float d) { return new Color (a.r * d, a.g * d, a.b * d, a.a * d); }

		// Approximate, as in Unity: equal when the difference, as a 4-vector, is shorter than 1e-5.
		public static bool operator == (Color lhs, Color rhs) {
			float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
			return dr * dr + dg * dg + db * db + da * da < kEpsilon * kEpsilon;
		}
		public static bool operator != (Color lhs, Color rhs) { return !(lhs == rhs); }

		public override bool Equals (object other) {
			if (!(other is Color)) return false;
			Color c = (Color)other;
			return r.Equals (c.r) && g.Equals (c.g) && b.Equals (c.b) && a.Equals (c.a);
		}
		public override int GetHashCode () { return r.GetHashCode () ^ (g.GetHashCode () << 2) ^ (b.GetHashCode () >> 2) ^ (a.GetHashCode () >> 1); }
	}

	public struct Color32 {
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32 (byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static implicit operator Color (Color32 c) { return new Color (c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public static implicit operator Color32 (Color c) {
			return new Color32 (ToByte (c.r), ToByte (c.g), ToByte (c.b), ToByte (c.a));
		}

		static byte ToByte (float f) { return (byte)Mathf.Round (Mathf.Clamp01 (f) * 255f); }
	}

	public struct Rect {
		float _x, _y, _width, _height;

		public Rect (float x, float y, float width, float height) {
			_x = x; _y = y; _width = width; _height = height;
		}

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }
		public float yMax { get { return _y + _height; } }
	}

	// An axis-aligned box. Besides what the scripts read (center, size, extents), the engine's
	// colliders and meshes build and test their bounds with it.
	public struct Bounds {
		Vector3 _center;
		Vector3 _extents;

		public Bounds (Vector3 center, Vector3 size) {
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 center { get { return _center; } }
		public Vector3 size { get { return _extents * 2f; } }
		public Vector3 extents { get { return _extents; } }
		public Vector3 min { get { return _center - _extents; } }
		public Vector3 max { get { return _center + _extents; } }

		void SetMinMax (Vector3 min, Vector3 max) {
			_extents = (max - min) * 0.5f;
			_center = min + _extents;
		}

		// Grows the box to include point.
		public void Encapsulate (Vector3 point) {
			Vector3 lo = min, hi = max;
			SetMinMax (new Vector3 (System.Math.Min (lo.x, point.x), System.Math.Min (lo.y, point.y), System.Math.Min (lo.z, point.z)),
				new Vector3 (System.Math.Max (hi.x, point.x), System.Math.Max (hi.y, point.y), System.Math.Max (hi.z, point.z)));
		}

		// Grows the size by amount, axis by axis.
		public void Expand (Vector3 amount) {
			_extents = _extents + amount * 0.5f;
		}

		// True when the boxes overlap or touch.
		public bool Intersects (Bounds bounds) {
			Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
			return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
		}

		// The point of the box nearest to point (point itself when inside).
		public Vector3 ClosestPoint (Vector3 point) {
			Vector3 lo = min, hi = max;
			return new Vector3 (Mathf.Clamp (point.x, lo.x, hi.x), Mathf.Clamp (point.y, lo.y, hi.y), Mathf.Clamp (point.z, lo.z, hi.z));
		}

		// Whether the ray hits the box; distance is along the ray to where it enters (negative
		// when the ray starts inside).
		public bool IntersectRay (Ray ray, out float distance) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 lo = min, hi = max;
			for (int i = 0; i < 3; i++) {
				float o = ray.origin[i], d = ray.direction[i];
				if (System.Math.Abs (d) < 1e-12f) {
					if (o < lo[i] || o > hi[i]) {
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
			}
			if (tmin > tmax || tmax < 0f) {
				distance = 0f;
				return false;
			}
			distance = tmin;
			return true;
		}
	}

	public static class Mathf {
		public const float PI = (float)System.Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = (float)(System.Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / System.Math.PI);

		public static float Sin (float f) { return (float)System.Math.Sin (f); }
		public static float Cos (float f) { return (float)System.Math.Cos (f); }
		public static float Tan (float f) { return (float)System.Math.Tan (f); }
		public static float Sqrt (float f) { return (float)System.Math.Sqrt (f); }
		public static float Pow (float f, float p) { return (float)System.Math.Pow (f, p); }
		public static float Abs (float f) { return System.Math.Abs (f); }
		public static float Sign (float f) { return f >= 0f ? 1f : -1f; }

		public static float Min (float a, float b) { return a < b ? a : b; }
		public static int Min (int a, int b) { return a < b ? a : b; }
		public static float Max (float a, float b) { return a > b ? a : b; }
		public static int Max (int a, int b) { return a > b ? a : b; }

		// Half-way values round to the even number, as in Unity.
		public static float Round (float f) { return (float)System.Math.Round (f); }
		public static int RoundToInt (float f) { return (int)System.Math.Round (f); }
		public static int FloorToInt (float f) { return (int)System.Math.Floor (f); }

		public static float Clamp (float value, float min, float max) {
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}

		public static int Clamp (int value, int min, int max) {
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}

		public static float Clamp01 (float value) {
			if (value < 0f) return 0f;
			if (value > 1f) return 1f;
			return value;
		}

		// t is clamped to 0..1.
		public static float Lerp (float a, float b, float t) { return a + (b - a) * Clamp01 (t); }

		// Where value lies between a and b, clamped to 0..1; 0 when a equals b.
		public static float InverseLerp (float a, float b, float value) {
			return a != b ? Clamp01 ((value - a) / (b - a)) : 0f;
		}

		// Eases in and out between from and to; t is clamped to 0..1.
		public static float SmoothStep (float from, float to, float t) {
			t = Clamp01 (t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		public static float MoveTowards (float current, float target, float maxDelta) {
			if (System.Math.Abs (target - current) <= maxDelta)
				return target;
			return current + Sign (target - current) * maxDelta;
		}

		// Wraps t into 0..length.
		public static float Repeat (float t, float length) {
			return Clamp (t - (float)System.Math.Floor (t / length) * length, 0f, length);
		}
	}

	public static class Random {
		/// <summary>
		/// Every draw comes from the process-wide System.Random.Shared, which cannot be seeded.
		/// This stub has no InitState or state member either, so a sequence of values cannot be
		/// replayed, unlike Unity, where Random.InitState fixes the sequence.
		/// </summary>
		static float Next01 () { return (float)System.Random.Shared.NextDouble (); }

		// 0..1.
		public static float value { get { return Next01 (); } }

		// Between min and max (either may be the larger one).
		public static float Range (float min, float max) {
			float t = Next01 ();
			return min + (max - min) * t;
		}

		// min included, max excluded; when max is below min, max excluded and min included.
		public static int Range (int min, int max) {
			if (min < max)
				return System.Random.Shared.Next (min, max);
			if (min > max)
				return min - System.Random.Shared.Next (min - max);
			return min;
		}

		// A point uniformly inside the sphere of radius 1.
		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					Vector3 p = new Vector3 (Next01 () * 2f - 1f, Next01 () * 2f - 1f, Next01 () * 2f - 1f);
					if (p.sqrMagnitude <= 1f)
						return p;
				}
			}
		}

		// A point uniformly inside the circle of radius 1.
		public static Vector2 insideUnitCircle {
			get {
				while (true) {
					Vector2 p = new Vector2 (Next01 () * 2f - 1f, Next01 () * 2f - 1f);
					if (p.x * p.x + p.y * p.y <= 1f)
						return p;
				}
			}
		}

		// A uniformly distributed rotation.
		public static Quaternion rotation {
			get {
				double u1 = System.Random.Shared.NextDouble ();
				double u2 = System.Random.Shared.NextDouble () * 2.0 * System.Math.PI;
				double u3 = System.Random.Shared.NextDouble () * 2.0 * System.Math.PI;
				double s1 = System.Math.Sqrt (1.0 - u1), s2 = System.Math.Sqrt (u1);
				return new Quaternion ((float)(s1 * System.Math.Sin (u2)), (float)(s1 * System.Math.Cos (u2)),
					(float)(s2 * System.Math.Sin (u3)), (float)(s2 * System.Math.Cos (u3)));
			}
		}
	}
}
