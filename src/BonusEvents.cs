/*
 * Passes an OnBonus message on to Gameplay's singleton OnBonus.
 */
using UnityEngine;

public class BonusEvents : MonoBehaviour 
{

    public void OnBonus() {
		Gameplay.Instance.OnBonus();
	}
}
