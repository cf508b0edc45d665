/*
 * Tilts this transform to follow the vehicle's pitch during the braking gameplay, smoothing the
 * pitch by a coefficient that eases toward 0 while gas is held and toward 1 otherwise.
 * OnStartBrakingGameplay arms it and sets the coefficient to 0.5, while OnEndRace and Reset disarm
 * it. ControlWheel does its work only while armed and while Gameplay's brakeControlling is set.
 */
using UnityEngine;

public class DriftWheelController : MonoBehaviour
{
    protected VehiclePhysics vehiclePhysics;
    protected bool pDriftGameplay;
    protected float? prevRot;
    protected float intCoeff;
    private bool _aiEnabled;

    void Awake()
    {
        pDriftGameplay = false;
        prevRot = null;
        intCoeff = 0;
    }

    void Start()
    {
        Transform vehiclesGroup = transform.parent.parent.parent;
        // Each pass overwrites vehiclePhysics, so after the loop it holds the result for the last
        // child of the group three parents up.
        for (int v = 0; v < vehiclesGroup.childCount; ++v)
        {
            vehiclePhysics = vehiclesGroup.GetChild(v).GetComponentInChildren<VehiclePhysics>();

            if (vehiclePhysics == null)
                continue;
        }
    }

    public void ControlWheel()
    {
        if (pDriftGameplay && Gameplay.Instance.brakeControlling)
        {
            bool g = HotRodInterface.Instance.gas;
            Vector3 actualEuler = vehiclePhysics.transform.rotation.eulerAngles - transform.parent.eulerAngles;
            // Each component of the difference lies between -360 and 360 and is wrapped once into
            // 0 to 360.
            if (actualEuler.x < 0) actualEuler.x += 360;
            else if (actualEuler.x > 360) actualEuler.x -= 360;

            if (actualEuler.y < 0) actualEuler.y += 360;
            else if (actualEuler.y > 360) actualEuler.y -= 360;

            if (actualEuler.z < 0) actualEuler.z += 360;
            else if (actualEuler.z > 360) actualEuler.z -= 360;

            // The first call after arming only records prevRot, so there is something to blend
            // from next time.
            if (prevRot != null)
            {
                float t = Time.fixedDeltaTime;

                // Holding gas moves the coefficient toward 0 by 0.15 per second, releasing it
                // moves it toward 1 by 0.25 per second.
                if (g)
                    intCoeff = Mathf.MoveTowards(intCoeff, 0, t * 0.15f);
                else
                    intCoeff = Mathf.MoveTowards(intCoeff, 1, t * 0.25f);

                // Blends from the stored x toward the negated x: with prevRot 10, x 20 and
                // intCoeff 0.5 this gives 10 + (-20 - 10) × 0.5 = -5.
                transform.localEulerAngles = new Vector3((float)prevRot + (-actualEuler.x - (float)prevRot) * intCoeff, -actualEuler.y, -actualEuler.z);
            }

            prevRot = actualEuler.x;
        }
    }

    void IsPlayerAiEnabled(bool flag)
    {
        _aiEnabled = flag;
    }

    void OnStartBrakingGameplay()
    {
        pDriftGameplay = true;
        prevRot = null;
        intCoeff = 0.5f;
    }

    void OnEndRace()
    {
        pDriftGameplay = false;
    }

    void Reset()
    {
        pDriftGameplay = false;
    }
}
