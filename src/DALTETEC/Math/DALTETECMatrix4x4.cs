namespace DALTETEC.Math
{
	/// <summary>
	/// Rigid transform kept as three axis columns and a position: a point p maps to
	/// p.x * xAxis + p.y * yAxis + p.z * zAxis + position.
	/// </summary>
	public struct DALTETECMatrix4x4
	{
		public DALTETECVector3 xAxis, yAxis, zAxis, position;

		/// <summary>
		/// The rotation of the axes (taken as orthonormal); setting it rewrites the axes.
		/// </summary>
		public DALTETECQuaternion rotation
		{
			get
			{
				float m00 = xAxis.x, m11 = yAxis.y, m22 = zAxis.z, tr = m00 + m11 + m22;
				DALTETECQuaternion q;
				if (tr > 0f)
				{
					float s = DALTETECMath.Sqrt(tr + 1f) * 2f;
					q = new DALTETECQuaternion((yAxis.z - zAxis.y) / s, (zAxis.x - xAxis.z) / s, (xAxis.y - yAxis.x) / s, 0.25f * s);
				}
				else if (m00 > m11 && m00 > m22)
				{
					float s = DALTETECMath.Sqrt(1f + m00 - m11 - m22) * 2f;
					q = new DALTETECQuaternion(0.25f * s, (yAxis.x + xAxis.y) / s, (zAxis.x + xAxis.z) / s, (yAxis.z - zAxis.y) / s);
				}
				else if (m11 > m22)
				{
					float s = DALTETECMath.Sqrt(1f + m11 - m00 - m22) * 2f;
					q = new DALTETECQuaternion((yAxis.x + xAxis.y) / s, 0.25f * s, (zAxis.y + yAxis.z) / s, (zAxis.x - xAxis.z) / s);
				}
				else
				{
					float s = DALTETECMath.Sqrt(1f + m22 - m00 - m11) * 2f;
					q = new DALTETECQuaternion((zAxis.x + xAxis.z) / s, (zAxis.y + yAxis.z) / s, 0.25f * s, (xAxis.y - yAxis.x) / s);
				}
				q.Normalize();
				return q;
			}
			set
			{
				xAxis = value * DALTETECVector3.right;
				yAxis = value * DALTETECVector3.up;
				zAxis = value * DALTETECVector3.forward;
			}
		}

		/// <summary>
		/// Rotates v by the axes without the translation.
		/// </summary>
		public DALTETECVector3 MultiplyVector(DALTETECVector3 v)
		{
			return v.x * xAxis + v.y * yAxis + v.z * zAxis;
		}

		public static DALTETECVector3 operator *(DALTETECMatrix4x4 m, DALTETECVector3 p)
		{
			return m.MultiplyVector(p) + m.position;
		}
	}
}
