// Stand-in for the game engine's math types (UnityEngine); not the real engine, only the members the project calls.
using System;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x; this.y = y; this.z = z;
		}

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }
		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }
		public static Vector3 right { get { return new Vector3 (1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }

		public float magnitude { get { return Mathf.Sqrt (Dot (this, this)); } }
		public Vector3 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1e-5f ? this / m : zero;
			}
		}

		public static Vector3 operator + (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator - (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator - (Vector3 a)
		{
			return new Vector3 (-a.x, -a.y, -a.z);
		}

		public static Vector3 operator * (Vector3 a, float d)
		{
			return new Vector3 (a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator * (float d, Vector3 a)
		{
			return a * d;
		}

		public static Vector3 operator / (Vector3 a, float d)
		{
			return new Vector3 (a.x / d, a.y / d, a.z / d);
		}

		public static float Dot (Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross (Vector3 a, Vector3 b)
		{
			return new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Project (Vector3 vector, Vector3 onNormal)
		{
			float sqr = Dot (onNormal, onNormal);
			return sqr < 1e-10f ? zero : onNormal * (Dot (vector, onNormal) / sqr);
		}

		public static Vector3 ProjectOnPlane (Vector3 vector, Vector3 planeNormal)
		{
			return vector - Project (vector, planeNormal);
		}

		public static float Angle (Vector3 from, Vector3 to)
		{
			float m = from.magnitude * to.magnitude;
			return m < 1e-10f ? 0 : Mathf.Acos (Mathf.Clamp (Dot (from, to) / m, -1, 1)) * Mathf.Rad2Deg;
		}

		internal N.Vector3 ToNumerics ()
		{
			return new N.Vector3 (x, y, z);
		}

		internal static Vector3 From (N.Vector3 v)
		{
			return new Vector3 (v.X, v.Y, v.Z);
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x; this.y = y;
		}

		public float sqrMagnitude { get { return x * x + y * y; } }

		public void Normalize ()
		{
			float m = Mathf.Sqrt (sqrMagnitude);
			// A vector of length 1e-5 or less is left unchanged here, whereas Unity's
			// Vector2.Normalize sets it to zero.
			if (m > 1e-5f)
			{
				x /= m; y /= m;
			}
		}
	}

	/// Rotations as unit quaternions; the engine's left-handed axes make Euler turn about z, then x, then y.
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x; this.y = y; this.z = z; this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion (0, 0, 0, 1); } }

		N.Quaternion ToNumerics ()
		{
			return new N.Quaternion (x, y, z, w);
		}

		static Quaternion From (N.Quaternion q)
		{
			return new Quaternion (q.X, q.Y, q.Z, q.W);
		}

		public static Quaternion operator * (Quaternion a, Quaternion b)
		{
			return From (a.ToNumerics () * b.ToNumerics ());
		}

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			return Vector3.From (N.Vector3.Transform (v.ToNumerics (), q.ToNumerics ()));
		}

		public static Quaternion Inverse (Quaternion q)
		{
			return From (N.Quaternion.Inverse (q.ToNumerics ()));
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			return n.magnitude == 0 ? identity : From (N.Quaternion.CreateFromAxisAngle (n.ToNumerics (), angle * Mathf.Deg2Rad));
		}

		public static Quaternion Euler (float x, float y, float z)
		{
			return AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);
		}

		public static Quaternion LookRotation (Vector3 forward)
		{
			Vector3 f = forward.normalized;
			Vector3 r = Vector3.Cross (Vector3.up, f).normalized;
			if (f.magnitude == 0)
			{
				return identity;
			}
			if (r.magnitude == 0)
			{
				return AngleAxis (f.y > 0 ? -90 : 90, Vector3.right);
			}
			Vector3 u = Vector3.Cross (f, r);
			N.Matrix4x4 m = new N.Matrix4x4 (r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
			return From (N.Quaternion.CreateFromRotationMatrix (m));
		}

		public void ToAngleAxis (out float angle, out Vector3 axis)
		{
			float s = Mathf.Sqrt (1 - Mathf.Clamp (w * w, 0, 1));
			angle = 2 * Mathf.Acos (Mathf.Clamp (w, -1, 1)) * Mathf.Rad2Deg;
			axis = s < 1e-5f ? Vector3.right : new Vector3 (x / s, y / s, z / s);
		}

		public Vector3 eulerAngles
		{
			get
			{
				float r12 = 2 * (y * z - w * x);
				float ex, ey, ez = 0;
				if (Mathf.Abs (r12) > 0.99999f)
				{
					ex = -Mathf.Sign (r12) * 90;
					ey = Mathf.Atan2 (-2 * (x * z - w * y), 1 - 2 * (y * y + z * z)) * Mathf.Rad2Deg;
				}
				else
				{
					ex = Mathf.Asin (-r12) * Mathf.Rad2Deg;
					ey = Mathf.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y)) * Mathf.Rad2Deg;
					ez = Mathf.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z)) * Mathf.Rad2Deg;
				}
				return new Vector3 (Mathf.Repeat (ex, 360), Mathf.Repeat (ey, 360), Mathf.Repeat (ez, 360));
			}
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray (Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct Color
	{
		public float r, g, b, a;
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)Math.PI / 180;
		public const float Rad2Deg = 180 / (float)Math.PI;

		public static float Sqrt (float f)
		{
			return (float)Math.Sqrt (f);
		}

		public static float Acos (float f)
		{
			return (float)Math.Acos (f);
		}

		public static float Asin (float f)
		{
			return (float)Math.Asin (f);
		}

		public static float Atan2 (float y, float x)
		{
			return (float)Math.Atan2 (y, x);
		}

		public static float Abs (float f)
		{
			return Math.Abs (f);
		}

		public static float Sign (float f)
		{
			return f >= 0 ? 1 : -1;
		}

		public static int RoundToInt (float f)
		{
			return (int)Math.Round (f, MidpointRounding.ToEven);
		}

		public static float Clamp (float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01 (float value)
		{
			return Clamp (value, 0, 1);
		}

		public static float Lerp (float a, float b, float t)
		{
			return a + (b - a) * Clamp01 (t);
		}

		public static float InverseLerp (float a, float b, float value)
		{
			return a == b ? 0 : Clamp01 ((value - a) / (b - a));
		}

		public static float Repeat (float t, float length)
		{
			return Clamp (t - (float)Math.Floor (t / length) * length, 0, length);
		}

		public static float MoveTowards (float current, float target, float maxDelta)
		{
			return Math.Abs (target - current) <= maxDelta ? target : current + Sign (target - current) * maxDelta;
		}

		public static float DeltaAngle (float current, float target)
		{
			float delta = Repeat (target - current, 360);
			return delta > 180 ? delta - 360 : delta;
		}
	}
}
