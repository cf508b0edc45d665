using UnityEngine;

/// <summary>
/// The solid top of a ramp, for the vehicle model's ground: a wedge centred on the object and running
/// along its forward axis, length long and width wide, rising from the ground at its near end to height
/// at its far end, where a car running up it leaves the ground.
/// </summary>
public class RampSurface : MonoBehaviour
{
	public float length = 8.0f;
	public float width = 6.0f;
	public float height = 1.5f;

	/// <summary>
	/// The highest ground at a point: the ramps' tops over it, else the flat ground at groundHeight.
	/// </summary>
	public static float GroundAt(Vector3 point, float groundHeight)
	{
		float ground = groundHeight;
		foreach (Object o in FindObjectsOfType(typeof(RampSurface)))
		{
			RampSurface r = (RampSurface)o;
			Vector3 p = r.transform.InverseTransformPoint(point);
			if (Mathf.Abs(p.x) <= r.width * 0.5f && Mathf.Abs(p.z) <= r.length * 0.5f)
				ground = Mathf.Max(ground, r.transform.position.y + r.height * (p.z / r.length + 0.5f));
		}
		return ground;
	}
}
