using UnityEngine;
using DALTETEC.Math;

/// <summary>
/// Holds the race track. The track is straight: it runs from origin along direction (world +Z unless
/// changed), track position is the distance from origin along it, and trasversal is the sideways offset
/// in units of halfWidth (positive to the right, 0 on the centre line).
/// </summary>
public class RacingManager
{
	protected static RacingManager instance;

	public static RacingManager Instance
	{
		get
		{
			if (instance == null)
				instance = new RacingManager();
			return instance;
		}
	}

	public Track track = new Track();

	public class Track
	{
		public Vector3 origin = Vector3.zero;
		public Vector3 direction = Vector3.forward;
		public float halfWidth = 10.0f;

		protected Vector3 right = Vector3.right;

		/// <summary>
		/// Levels and normalises the direction and derives the sideways axis from it.
		/// </summary>
		public void Build()
		{
			direction.y = 0.0f;
			direction = direction.sqrMagnitude > 0.0f ? direction.normalized : Vector3.forward;
			right = Vector3.Cross(Vector3.up, direction);
		}

		/// <summary>
		/// The point at a track position and trasversal, on the track's plane, and the track's direction
		/// there. A straight track has one branch, so branch and mask change nothing.
		/// </summary>
		public void EvaluateAt(int branch, float trackPos, float trasversal, ushort mask, out DALTETECVector3 pos, out DALTETECVector3 tangent)
		{
			pos = origin + direction * trackPos + right * (trasversal * halfWidth);
			tangent = direction;
		}

		/// <summary>
		/// Track position and trasversal of a world point.
		/// </summary>
		public void Project(Vector3 point, out float trackPos, out float trasversal)
		{
			Vector3 d = point - origin;
			trackPos = Vector3.Dot(d, direction);
			trasversal = Vector3.Dot(d, right) / halfWidth;
		}
	}
}
