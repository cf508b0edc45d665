/*
 * Switches a list of light objects on or off together, setting each object and all of its children
 * active or inactive.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurnOnOffLight : MonoBehaviour {
    protected  List<GameObject> lightGoList;
    public void TurnOffLights() {
        foreach(GameObject go in lightGoList) {
            go.SetActiveRecursively(false);
        }
    }
    public void TurnOnLights() {
        foreach(GameObject go in lightGoList) {
            go.SetActiveRecursively(true);
        }
    }
    void Awake() {
        
    }
}
