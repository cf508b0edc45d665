/*
 * Turns the vehicle engine's throttle and nitro readings into edge-triggered messages. Once
 * OnInitRace enables it, Update looks up the child VehiclePhysics and its Engine, retrying each
 * frame until both exist. It then broadcasts IsAccelerating, IsBraking and IsBoosting to this
 * object and its children only when one of those states flips.
 */
using UnityEngine;

public class VehicleInputSignaler : MonoBehaviour {

    protected DALTETEC.Racing.Engine engine;
    protected VehiclePhysics vehiclePhysics;
    /// <summary>
    /// One flag per message, each holding the last value broadcast, so a message goes out only on a
    /// change and not every frame.
    /// </summary>
    protected bool isAccelerating;
    protected bool isBraking;
    protected bool initialized;
    /// <summary>
    /// Stays false until OnInitRace, so nothing is looked up or sent before the race starts.
    /// </summary>
    protected bool isEnabled;
    protected bool isBoosting;

    void Awake() {
        initialized = false;
        isEnabled = false;
        isAccelerating = false;
        isBraking = false;
        isBoosting = false;
    }

    void Update() {

        if (!isEnabled) {
            return;
        }

        if (!initialized) {

            vehiclePhysics = GetComponentInChildren<VehiclePhysics>();

            if (vehiclePhysics != null) {

                GameObject vehicleGraphics = vehiclePhysics.gameObject;
                engine = vehicleGraphics.GetComponent<VehiclePhysics>().Engine;

                if (engine != null) {
                    initialized = true;
                }
            }

            // Returns even after a successful lookup, so the first messages go out on the
            // following frame.
            return;
        }

        // is accelerating ?
        if (engine.Throttle > 0.5f) {
            // Throttle above 0.5 counts as accelerating and below -0.5 as braking; values in
            // between clear both, e.g. a throttle of 0.2 sends IsAccelerating false only if it was
            // true before.
            if (!isAccelerating) {
                gameObject.BroadcastMessage("IsAccelerating", true, SendMessageOptions.DontRequireReceiver);
                isAccelerating = true;
            }
        }
        else {
            if (isAccelerating) {
                gameObject.BroadcastMessage("IsAccelerating", false, SendMessageOptions.DontRequireReceiver);
                isAccelerating = false;
            }
        }
        // is braking?
        if (engine.Throttle < -0.5f) {
            if (!isBraking) {
                gameObject.BroadcastMessage("IsBraking", true, SendMessageOptions.DontRequireReceiver);
                isBraking = true;
            }
        }
        else {
            if (isBraking) {
                gameObject.BroadcastMessage("IsBraking", false, SendMessageOptions.DontRequireReceiver);
                isBraking = false;
            }
        }
        // is boosting?
        if (vehiclePhysics.EngineNitroPower > 0.0f) {
            if (!isBoosting) {
                gameObject.BroadcastMessage("IsBoosting", true, SendMessageOptions.DontRequireReceiver);
                isBoosting = true;
            }
        }
        else {
            if (isBoosting) {
                gameObject.BroadcastMessage("IsBoosting", false, SendMessageOptions.DontRequireReceiver);
                isBoosting = false;
            }
        }
    }

    public void OnInitRace() {
        isEnabled = true;
    }
}
