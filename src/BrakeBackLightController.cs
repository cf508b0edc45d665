/*
 * Shows the brake light by shifting the material's texture offset, with y at 0.5 for off and 0 for
 * on. Awake forces it off, and IsBraking is ignored until OnWaitForStart enables it.
 */
using UnityEngine;
using DALTETEC.Math;

public class BrakeBackLightController : MonoBehaviour
{
	protected Material mat = null;
	
	protected bool isEnabled = false;
	
	void Awake()
	{
		mat = gameObject.GetComponent<MeshRenderer>().material;
		SetLightOnOff(false);
		
		isEnabled = false;
	}

	private void SetLightOnOff(bool value)
	{
		Vector2 offset = Vector2.zero;
		Vector2 scale = mat.mainTextureScale;
		
		offset = new Vector2(0.0f, 0.5f);
		if (value)
		{
			offset.y = 0.0f;
		}
		
		// An axis whose texture scale is zero or below gets offset 0; otherwise Frac keeps the
		// offset's fractional part.
		mat.mainTextureOffset = new Vector2(scale.x > 0 ? DALTETECMath.Frac(offset.x) : 0,
											scale.y > 0 ? DALTETECMath.Frac(offset.y) : 0);
	}

	public void OnWaitForStart()
	{
		isEnabled = true;
	}
	
	public void IsBraking(bool value)
	{
		if (isEnabled)
		{
			SetLightOnOff(value);
		}
	}
}
