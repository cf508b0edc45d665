/*
 * Handles vehicle-to-vehicle collisions. On any contact it broadcasts the first contact point and
 * restores the angular velocity from before the impact. If the other body is also a vehicle, it
 * estimates how hard each car was driving into the contact, biased by their strength difference,
 * and turns that into damage. Damage is applied only if more than two seconds have passed since
 * the last vehicle hit. When it is applied, the car is slowed along the track, pushed sideways and
 * an ApplyDamage message goes to the parent. FixedUpdate records velocities every physics step, so
 * this handler and the opponent's can read values from before the impact.
 */
using UnityEngine;
using DALTETEC.Math;

public class VehicleCollisionHandler : MonoBehaviour
{
    protected VehiclePhysics vehiclePhysics;
    protected VehicleTrackData vehicleTrackData;
    protected HotRodsVehicleSounds vehicleSounds;
    protected VehicleController vehicleController;
    protected VehicleSetupController vehicleSetupController;
    protected Vector3 prevVel = Vector3.zero;
    /// <summary>
    /// Starting at -1 lets the first vehicle hit pass the two-second cooldown once master time
    /// exceeds 1.
    /// </summary>
    protected float lastHitTimer = -1.0f;    
    protected Vector3 prevAngVel = Vector3.zero;
    protected float vehicleWidth;
    protected float vehicleHeight;
    protected string cheatStr = string.Empty;
    
    public enum Region { Unknown = -1, FrontLeft, FrontCenter, FrontRight,Left, Right, RearLeft, RearCenter, RearRight };
    
    public Vector3 PrevVel                { get {return prevVel;}  }

    void Start()
    {
        vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
        vehicleController = gameObject.GetComponent<VehicleController>();
        vehicleTrackData = gameObject.GetComponent<VehicleTrackData>();
        vehicleSounds = gameObject.GetComponent<HotRodsVehicleSounds>();
        vehicleSetupController = transform.parent.gameObject.GetComponent<VehicleSetupController>();
        prevVel = Vector3.zero;
        lastHitTimer = -1.0f;
        // Both fields hold half the collider's world-space bounds: x across the car, z along it.
        // GetCollisionRegion halves them again.
        vehicleWidth = rigidbody.collider.bounds.size.x * 0.5f;
        vehicleHeight = rigidbody.collider.bounds.size.z * 0.5f;
    }

    /// <summary>
    /// Works in local space. A point whose |z| is under a quarter of the length is a side hit.
    /// Otherwise it is front or rear, and counts as centre if |x| is at most a quarter of the
    /// width. Example: a car 4 long and 2 wide gives thresholds of 1 and 0.5, so local (0.3, 0,
    /// 1.5) is FrontCenter.
    /// </summary>
    protected Region GetCollisionRegion(Vector3 collPoint)
    {
        Region ret = Region.Unknown;

        Vector3 relPos = transform.InverseTransformPoint(collPoint);
        if (DALTETECMath.Abs(relPos.z) < vehicleHeight * 0.5f)
        {
            if (relPos.x >= 0.0f)
                ret = Region.Right;
            else
                ret = Region.Left;
        }
        else if (relPos.z >= 0.0f)
        {
            if (DALTETECMath.Abs(relPos.x) <= vehicleWidth * 0.5f)
                ret = Region.FrontCenter;
            else if (relPos.x >= 0.0f)
                ret = Region.FrontRight;
            else
                ret = Region.FrontLeft;
        }
        else
        {
            if (DALTETECMath.Abs(relPos.x) <= vehicleWidth * 0.5f)
                ret = Region.RearCenter;
            else if (relPos.x >= 0.0f)
                ret = Region.RearRight;
            else
                ret = Region.RearLeft;
        }
        // Every branch assigns a region, so Unknown is never returned.
        return ret;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Without VehiclePhysics cached by Start, the whole handler does nothing.
        if (vehiclePhysics== null)
        {
            return;
        }

        // The broadcast runs before the opponent check, so receivers also hear about walls and
        // other non-vehicle hits.
        gameObject.BroadcastMessage("Collision", collision.contacts[0], SendMessageOptions.DontRequireReceiver);

        // Try to avoid vehicle spinning...
        vehiclePhysics.rigidbody.angularVelocity = prevAngVel;

        VehiclePhysics opponentPhysics = collision.transform.gameObject.GetComponent<VehiclePhysics>();

        bool hit = (opponentPhysics != null);
        // Time is read even for non-vehicle hits, but lastHitTimer only changes for vehicle hits.
        float currentTime = TimeManager.Instance.MasterSource.TotalTime;

        if (!hit)
            return;


        cheatStr = string.Empty;

        bool applyDamage = false;

        VehicleCollisionHandler opponentHandler = collision.transform.gameObject.GetComponent<VehicleCollisionHandler>();

        VehicleSetupController opponentSetup = opponentPhysics.transform.parent.gameObject.GetComponent<VehicleSetupController>();

        // We will use dot product to determine which vehicle was moving towards each other and which one was moving away.
        Vector3 relPos = collision.contacts[0].point - transform.position;
        // Flattening y keeps the direction in the ground plane.
        relPos.y = 0.0f;

        Vector3 opponentRelPos = collision.contacts[0].point - opponentHandler.transform.position;
        opponentRelPos.y = 0.0f;
        
        if ( GameCore.Instance._tutorialTilt )
        {
            Gameplay.Instance.ShowTutorialTilt();
        }

        // Strength now effects collisions (0 - 1)
        float myStrength = vehicleSetupController.Strength;
        if ( vehicleSetupController.vehicleInfo._strengthConsumableLevel > 0 )
        {
            myStrength = 1;
        }
        
        float oppStrength = opponentSetup.Strength;
        if ( opponentSetup.vehicleInfo._strengthConsumableLevel > 0 )
        {
            oppStrength = 1;
        }
        
        // Example: strengths of 0.8 against 0.4 give 1.4. This raises speed1 and lowers speed2,
        // which favours this vehicle in the damage split.
        float strengthVal = ( myStrength * 3.5f ) - ( oppStrength * 3.5f );


        // Negative world x and z parts are zeroed, so only the positive-axis parts of the contact
        // direction count in the dot product.
        Vector3 normVec = relPos.normalized;
        if (normVec.x < 0.0f)
            normVec.x = 0.0f;
        if (normVec.z < 0.0f)
            normVec.z = 0.0f;

        float prod1 = Vector3.Dot(normVec, prevVel);
        float speed1 = prod1 + strengthVal * collision.relativeVelocity.magnitude;

        Vector3 opponentNormVec = opponentRelPos.normalized;
        if (opponentNormVec.x < 0.0f)
            opponentNormVec.x = 0.0f;
        if (opponentNormVec.z < 0.0f)
            opponentNormVec.z = 0.0f;
        float prod2 = Vector3.Dot(opponentNormVec, opponentHandler.PrevVel);
        float speed2 = prod2 - strengthVal * collision.relativeVelocity.magnitude;


        Region collRegion = GetCollisionRegion(collision.contacts[0].point);

        // Do not allow other player to lead for too long.
        if (collRegion == Region.RearCenter && !vehicleController.isAiControlled)
            speed1 = -10.0f;

        float damage = 0.0f;
        // If this car was not driving into the contact, it takes full damage of twice the relative
        // speed. Otherwise it takes the opponent's share. Example: relative speed 10, speed1 3,
        // speed2 1 gives 20 × 1 / 4 = 5. If neither car was driving in, damage is zero.
        if (speed1 <= 0.0f)
        {
            damage = collision.relativeVelocity.magnitude*2.0f;
        }
        else if (speed2 > 0)
        {
            damage = collision.relativeVelocity.magnitude * 2.0f * speed2 / (speed1 + speed2);
        }

        if (damage > 0.0f && currentTime - lastHitTimer > 2.0f)
        {
            applyDamage = true;
        }

        if (applyDamage)
        {
            // Clamp damage point
            damage = Mathf.Clamp(damage, 0.0f, 20.0f);

            //Pull back slightly to avoid borders
            Vector3 backComponent = vehicleTrackData.TokenTangent * Vector3.Dot(vehiclePhysics.rigidbody.velocity, vehicleTrackData.TokenTangent)*0.15f*(damage*0.05f);
            // Removes a fraction of velocity along the track tangent equal to 0.0075 × damage. At
            // the clamped maximum of 20, that is 15%.
            vehiclePhysics.rigidbody.velocity = vehiclePhysics.rigidbody.velocity - backComponent;


            // Send some strong impulse to the center of mass, but does not rotate object too much.
            Vector3 contactPoint = collision.contacts[0].point;
            // Moving the contact to centre-of-mass height limits the pitch and roll torque from
            // the impulse.
            contactPoint.y = rigidbody.worldCenterOfMass.y;
            
            // Get direction of impact
            Vector3 strongForce = -relPos.normalized * damage * 5.5f;            
            // Drops the tangent part, so the push away from the contact acts only across the
            // track.
            strongForce -= Vector3.Dot(strongForce, vehicleTrackData.TokenTangent)*vehicleTrackData.TokenTangent;
            vehiclePhysics.rigidbody.AddForceAtPosition(strongForce, contactPoint, ForceMode.Acceleration);
            // Adds half the push again as a plain force at the centre of mass, with no torque.
            vehiclePhysics.rigidbody.AddForce(strongForce*0.5f);
            GameCore.DamageMsg msg = new GameCore.DamageMsg(damage);
            msg.pos = collision.contacts[0].point;
            gameObject.transform.parent.BroadcastMessage("ApplyDamage", msg);
        }
        
        // With the strength consumable active, CollisionWithOpponent is sent on every vehicle hit,
        // regardless of cooldown or damage.
        if ( vehicleSetupController.vehicleInfo._strengthConsumableLevel > 0 )
        {
            GameCore.DamageMsg msg = new GameCore.DamageMsg(100f);
            msg.pos = collision.contacts[0].point;
            gameObject.transform.parent.BroadcastMessage("CollisionWithOpponent", msg);
        }
        
        // The timer resets on every vehicle contact, so contacts less than two seconds apart never
        // deal damage.
        lastHitTimer = currentTime;
    }

    void FixedUpdate()
    {
        // FixedUpdate runs before the physics step whose collisions trigger OnCollisionEnter, so
        // these are pre-impact values.
        prevVel = vehiclePhysics.rigidbody.velocity;
        prevAngVel = vehiclePhysics.rigidbody.angularVelocity;
    }
}
