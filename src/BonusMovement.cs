/*
 * Spins and bobs the first child as a pickup, hides its mesh on OnBonus and shows it again on
 * OnRestart.
 */
using UnityEngine;

public class BonusMovement : MonoBehaviour 
{
	protected Transform gfx;
	protected Vector3 startPos;
	protected float posDifferent;
	
	void Awake()
	{
		gfx = transform.GetChild(0);
		startPos = gfx.position;
		// The integer Range excludes 10, so the phase is one of 10, 20 … 90 and nearby pickups bob
		// out of step.
		posDifferent = Random.Range(1, 10) * 10.0f;
	}
	
	
	// Update is called once per frame
	void Update () 
	{
		gfx.rotation *= Quaternion.AngleAxis(TimeManager.Instance.MasterSource.DeltaTime * 125.0f, Vector3.up);
		gfx.position = startPos + new Vector3(0.0f, Mathf.Sin(posDifferent + TimeManager.Instance.MasterSource.TotalTime * 5.0f)*0.25f, 0.0f);
	}
	
	public void OnBonus() 
	{
		gfx.gameObject.GetComponent<MeshRenderer>().enabled = false;
	}
	
	public void OnRestart() 
    {
		gfx.gameObject.GetComponent<MeshRenderer>().enabled = true;
    }
}
