/// <summary>
/// Unit conversions and drive layouts of the vehicle model.
/// </summary>
public static class VehicleUtils
{
	/// <summary>m/s to km/h.</summary>
	public const float ToKmh = 3.6f;
	/// <summary>m/s to mph.</summary>
	public const float ToMph = 2.2369363f;
	/// <summary>km/h to m/s.</summary>
	public const float ToMetersPerSecs = 1.0f / 3.6f;

	public enum Traction
	{
		FrontWheelDrive,
		RearWheelDrive,
		All4x4,
	}
}
