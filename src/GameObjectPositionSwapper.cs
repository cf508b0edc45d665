/*
 * Moves each configured GameObject to a randomly chosen transform from its list, copying both
 * position and rotation. It then waits delayRandom seconds of TimeManager master time before
 * moving that object again. Nothing moves until OnGarageStarted or OnStartPageEnter runs while at
 * least one entry is configured.
 */
using UnityEngine;

/// <summary>
/// Manages the gameObject swapping position every X seconds
/// </summary>
public class GameObjectPositionSwapper : MonoBehaviour
{
	[System.Serializable]
	public class GameObjectPositionSwapperData
	{
		public GameObject go;
		public float delayRandom = 2.0f;

		[HideInInspector]
		public float 		lastSwapTime;
		public Transform[]	goPosList;
	}

	public GameObjectPositionSwapperData[] positionSwapperData;

	protected bool				started;


	void Awake()
	{
		started 				= false;	
	}

	
	void OnGarageStarted()
	{
		if (positionSwapperData.Length <= 0.0f)
			return;

		started = true;
	}	

	void OnStartPageEnter()
	{
		if (positionSwapperData.Length <= 0.0f)
			return;

		started = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (started)
		{
			float elapsed = TimeManager.Instance.MasterSource.TotalTime;
			
			for (int i = 0; i < positionSwapperData.Length; ++i)
			{
				if (elapsed > positionSwapperData[i].lastSwapTime)
				{
					
					// The data type is a class, so setting lastSwapTime through this local updates
					// the array element itself.
					GameObjectPositionSwapperData data = positionSwapperData[i];
					
					// The integer overload excludes the upper bound: three positions give an index
					// from 0 to 2.
					int randomIndex 	= Random.Range(0, data.goPosList.Length);
					Transform randomPos = data.goPosList[randomIndex];
					
					data.go.transform.position = randomPos.position;				
					data.go.transform.rotation = randomPos.rotation;			
					
					data.lastSwapTime	= elapsed + data.delayRandom;
				}
			}
		}
	}	
}
