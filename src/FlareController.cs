/*
 * When a slide show ends, turns each lens flare under this object's parent off and back on.
 */
using UnityEngine;

public class FlareController : MonoBehaviour
{
	private LensFlare[] lensFlares;
	
	void Start()
	{
		lensFlares = transform.parent.GetComponentsInChildren<LensFlare>();
	}
	
	void OnEndSlideShow()
	{
		foreach (LensFlare flare in lensFlares)
		{
			flare.enabled = false;
			flare.enabled = true;
		}
	}
}
