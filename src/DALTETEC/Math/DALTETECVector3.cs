/*
 * A float three-component vector that is a value type, so Normalize and IncrementBy change only
 * the variable they are called on. It carries the vector arithmetic, dot and cross products and
 * straight-line interpolation. Rotate builds a DALTETECQuaternion from an angle in degrees and an
 * axis and applies it. The implicit conversions let it stand wherever the engine's Vector3 is
 * expected, and the other way round.
 */
using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// Three-component vector of the library; converts freely to and from the engine's Vector3.
	/// </summary>
	public struct DALTETECVector3
	{
		public float x, y, z;

		public DALTETECVector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static DALTETECVector3 up { get { return new DALTETECVector3(0f, 1f, 0f); } }
		public static DALTETECVector3 forward { get { return new DALTETECVector3(0f, 0f, 1f); } }
		public static DALTETECVector3 right { get { return new DALTETECVector3(1f, 0f, 0f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return DALTETECMath.Sqrt(sqrMagnitude); } }

		/// <summary>
		/// Scales to unit length; a vector shorter than Epsilon is left as it is.
		/// </summary>
		public void Normalize()
		{
			float m = magnitude;
			// A vector of length Epsilon (1e-5) or less is left unchanged rather than divided by a
			// near-zero length, so the result is then not of unit length.
			if (m > DALTETECMath.Epsilon)
			{
				x /= m;
				y /= m;
				z /= m;
			}
		}

		public void IncrementBy(DALTETECVector3 v)
		{
			x += v.x;
			y += v.y;
			z += v.z;
		}

		public static float Dot(DALTETECVector3 a, DALTETECVector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static DALTETECVector3 Cross(DALTETECVector3 a, DALTETECVector3 b)
		{
			// Right-handed: Cross(right, up) gives (0*0 - 0*1, 0*0 - 1*0, 1*1 - 0*0) = (0, 0, 1),
			// which is forward.
			return new DALTETECVector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static DALTETECVector3 Lerp(DALTETECVector3 a, DALTETECVector3 b, float t)
		{
			// t is not clamped, so values outside 0..1 extrapolate: a = (0,0,0), b = (1,0,0), t =
			// 2 gives (2,0,0).
			return a + (b - a) * t;
		}

		/// <summary>
		/// Rotates v around axis by angle degrees.
		/// </summary>
		public static DALTETECVector3 Rotate(DALTETECVector3 v, DALTETECVector3 axis, float angle)
		{
			// AngleAxis normalizes its own copy of axis. A zero axis gives a quaternion with a
			// zero vector part, and that leaves v unchanged.
			return DALTETECQuaternion.AngleAxis(angle, axis) * v;
		}

		public static DALTETECVector3 operator +(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a) { return new DALTETECVector3(-a.x, -a.y, -a.z); }
		public static DALTETECVector3 operator *(DALTETECVector3 a, float k) { return new DALTETECVector3(a.x * k, a.y * k, a.z * k); }
		public static DALTETECVector3 operator *(float k, DALTETECVector3 a) { return a * k; }

		public static implicit operator Vector3(DALTETECVector3 v) { return new Vector3(v.x, v.y, v.z); }
		public static implicit operator DALTETECVector3(Vector3 v) { return new DALTETECVector3(v.x, v.y, v.z); }

		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}
}
