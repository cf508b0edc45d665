using UnityEngine;

/// <summary>
/// Graphics of one wheel (index in the VehiclePhysics tyre order): rolls with the car's speed.
/// </summary>
public class HotRodWheelGraphics : MonoBehaviour
{
	public int index;
	public VehiclePhysics vehiclePhysics;

	protected Quaternion restRotation;
	protected float angle;

	void Start()
	{
		restRotation = transform.localRotation;
	}

	void Update()
	{
		if (vehiclePhysics == null)
			return;
		angle = (angle + vehiclePhysics.CurrentSpeed / vehiclePhysics.Tyres[index].Radius * Mathf.Rad2Deg * Time.deltaTime) % 360.0f;
		transform.localRotation = restRotation * Quaternion.Euler(angle, 0.0f, 0.0f);
	}
}
