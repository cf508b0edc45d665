using UnityEngine;

public class CheatsManager : MonoBehaviour {
	
	void Update() {
		HandleCheats();
	}
	
	/// <summary>
	/// Debug keys K and H end the race well or badly; nothing happens without a Gameplay instance.
	/// </summary>
	private void HandleCheats() {
		if(Gameplay.Instance != null) {
			if(Input.GetKeyDown(KeyCode.K))
				Gameplay.Instance.SendMessage("CheatEndGood");
			
			if(Input.GetKeyDown(KeyCode.H))
				Gameplay.Instance.SendMessage("CheatEndBad");
		}
	}
}
