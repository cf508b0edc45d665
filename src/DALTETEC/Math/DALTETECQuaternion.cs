using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// Rotation quaternion (x, y, z vector part, w scalar part); angles are in degrees, as in
	/// the engine. Converts freely to and from the engine's Quaternion.
	/// </summary>
	public struct DALTETECQuaternion
	{
		public float x, y, z, w;

		public DALTETECQuaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public void Normalize()
		{
			float m = DALTETECMath.Sqrt(x * x + y * y + z * z + w * w);
			if (m < DALTETECMath.Epsilon)
			{
				x = y = z = 0f;
				w = 1f;
				return;
			}
			x /= m;
			y /= m;
			z /= m;
			w /= m;
		}

		/// <summary>
		/// Makes this the rotation of angle degrees around axis.
		/// </summary>
		public void SetAngleAxis(float angle, DALTETECVector3 axis)
		{
			axis.Normalize();
			float h = angle * DALTETECMath.PI / 360f;
			float s = DALTETECMath.Sin(h);
			x = axis.x * s;
			y = axis.y * s;
			z = axis.z * s;
			w = DALTETECMath.Cos(h);
		}

		public void Rotate(DALTETECVector3 v, out DALTETECVector3 res)
		{
			res = this * v;
		}

		public static DALTETECQuaternion AngleAxis(float angle, DALTETECVector3 axis)
		{
			DALTETECQuaternion q = new DALTETECQuaternion();
			q.SetAngleAxis(angle, axis);
			return q;
		}

		/// <summary>
		/// Spherical interpolation along the shorter arc; t is clamped to [0, 1].
		/// </summary>
		public static DALTETECQuaternion Slerp(DALTETECQuaternion a, DALTETECQuaternion b, float t)
		{
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			float cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (cos < 0f)
			{
				cos = -cos;
				b = new DALTETECQuaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float ka = 1f - t, kb = t;
			if (cos < 0.9995f)
			{
				float angle = (float)System.Math.Acos(cos);
				float sin = DALTETECMath.Sin(angle);
				ka = DALTETECMath.Sin(ka * angle) / sin;
				kb = DALTETECMath.Sin(kb * angle) / sin;
			}
			DALTETECQuaternion r = new DALTETECQuaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);
			r.Normalize();
			return r;
		}

		public static DALTETECQuaternion operator *(DALTETECQuaternion a, DALTETECQuaternion b)
		{
			return new DALTETECQuaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static DALTETECVector3 operator *(DALTETECQuaternion q, DALTETECVector3 v)
		{
			// v + 2w(u x v) + 2u x (u x v), with u the vector part.
			DALTETECVector3 u = new DALTETECVector3(q.x, q.y, q.z);
			DALTETECVector3 t = 2f * DALTETECVector3.Cross(u, v);
			return v + q.w * t + DALTETECVector3.Cross(u, t);
		}

		public static implicit operator Quaternion(DALTETECQuaternion q) { return new Quaternion(q.x, q.y, q.z, q.w); }
		public static implicit operator DALTETECQuaternion(Quaternion q) { return new DALTETECQuaternion(q.x, q.y, q.z, q.w); }
	}
}
