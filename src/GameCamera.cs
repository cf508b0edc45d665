/*
 * Keeps the one GameCamera instance, set in Awake and cleared in OnDestroy, with asserts guarding
 * both steps. It also declares the data types for initialization and shake requests, and the
 * camera state numbers.
 */
using UnityEngine;
using DALTETEC.Core;

public class GameCamera : MonoBehaviour
{

    public class InitializationData
    {
        public GameObject playerRef;
        public GameObject aiRef;
    }
	
    public class ShakeData
    {
        public ShakeData(float _time, float _duration, float _intensity, bool _progressive)
        {
            time = _time;
            duration = _duration;
            intensity = _intensity;
            progressive = _progressive;
        }

        public float time;
        public float duration;
        public float intensity;
        public bool progressive;
    }

    public enum State
    {
        VoidState = -1,

        FollowVehicleClassic = 0,
        FollowVehicleLateral = 1,
        FinishCam = 2,
        FollowVehicleBack = 3,
        SlideShow = 4,
        PhotoFinishCam = 5,
        BrakeFinishCam = 6,
        FixedCam = 7,
    };

    // Store the one single instance of the class
    protected static GameCamera instance = null;

    // Properties
    public static GameCamera Instance
    {
        get { return instance; }
    }

    // Functions
    public void StartShake(ShakeData shakeData)
    {
        // Sent without DontRequireReceiver, so Unity reports an error when no component on this
        // object handles StartCamShake.
        gameObject.SendMessage("StartCamShake", shakeData);
    }

    // procedures
    void Awake()
    {
        // A second GameCamera in the scene fails this check.
        Asserts.Assert(null == instance);
        instance = this;
    }

    void OnDestroy()
    {
        Asserts.Assert(this == instance);
        instance = null;
    }

    void OnVoidEnter(float time)
    {

    }

    void OnVoidExec(float time)
    {

    }

    void OnVoidExit(float time)
    {

    }
}
