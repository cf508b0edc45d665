using UnityEngine;
using DALTETEC.Math;

/// <summary>
/// Where an object (a car or a marker) is on the track: its track position, trasversal and the track
/// direction there. Refreshed every frame and physics step while alwaysUpdate is set, and on the first
/// read; ForceUpdate refreshes at once.
/// </summary>
public class VehicleTrackData : MonoBehaviour
{
	public bool alwaysUpdate = true;
	public ushort branchesMask = 1;

	protected float trackPosition;
	protected float trasversal;
	protected Vector3 tokenTangent;
	protected int trackBranch;
	protected bool valid;

	public float TrackPosition
	{
		get { Refresh(); return trackPosition; }
	}

	public float Trasversal
	{
		get { Refresh(); return trasversal; }
	}

	public Vector3 TokenTangent
	{
		get { Refresh(); return tokenTangent; }
	}

	public int TrackBranch
	{
		get { return trackBranch; }
	}

	public void ForceUpdate()
	{
		RacingManager.Track track = RacingManager.Instance.track;
		track.Project(transform.position, out trackPosition, out trasversal);
		tokenTangent = track.direction;
		valid = true;
	}

	protected void Refresh()
	{
		if (!valid)
			ForceUpdate();
	}

	void Update()
	{
		if (alwaysUpdate)
			ForceUpdate();
	}

	void FixedUpdate()
	{
		if (alwaysUpdate)
			ForceUpdate();
	}
}
