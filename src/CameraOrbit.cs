/*
 * Orbits a camera around a target transform, keeping its place as a unit direction (offset) times
 * a distance, and the direction also as pitch alpha and yaw beta. Each Update reads touches into a
 * drag state. It then turns the direction from an active drag, or, when neither dragging nor
 * interpolating, coasts it with the damped angular velocity the last drag left. An interpolation
 * started by InterpolateTo eases angles and distance toward a goal. ClampSourceOffsetAndDistance
 * then enforces the limits, and the transform is placed in target space, aimed at targetOffset,
 * adjusted by AdjustPanning, optionally blended with a mix pose, and kept above a height floor.
 */
using UnityEngine;

[AddComponentMenu("CameraTools/CameraOrbit")]
public class CameraOrbit : MonoBehaviour
{
	public Transform target;

    public Vector3 pivotOffset = Vector3.zero;
    public Vector3 targetOffset = Vector3.zero;
    public Vector3 sourceOffset = Vector3.back;

    /// <summary>
    /// The x components bound beta (yaw, Euler y) and the y components bound alpha (pitch, Euler
    /// x), in degrees within -180..180.
    /// </summary>
    public Vector2 minAngle = Vector2.one * -180.0f;
    public Vector2 maxAngle = Vector2.one * 180.0f;
    public float minDistance = 1.0f;
    public float maxDistance = 10.0f;

    /// <summary>
    /// LimitOnY bounds how far a drag may move alpha and LimitOnX bounds beta.
    /// ClampSourceOffsetAndDistance clamps both angles every frame whatever these flags say.
    /// </summary>
    public Limits limits;
    public Rect screenArea;
    /// <summary>
    /// Touches only start a drag inside this rect, which is tested with y measured down from the
    /// top of the screen.
    /// </summary>
    public Rect dragArea;

    /// <summary>
    /// Fraction of angular velocity lost per second after a drag ends. With 0.2, w keeps 0.8 of its
    /// size after one second and 0.64 after two.
    /// </summary>
    public float damping = 0.2f;
    public Vector2 dragScale = Vector2.one;
    public float angularVelocityMultiplier = 0.1f;
    public float maxAngularVelocity = 90.0f;

    protected int dragFingerId = -1;
    protected bool isDragging;

    protected Vector2 dragStartPoint;
    protected Vector2 dragLastPoint;
    protected Vector2 dragStartAlphaBeta;
    protected Vector2 dragMinDelta;
    protected Vector2 dragMaxDelta;

    protected float distance;
    /// <summary>
    /// offset is the unit direction from the pivot to the camera, and sourceOffset is offset times
    /// distance. Most steps rewrite both together so they stay in step.
    /// </summary>
    protected Vector3 offset;
    protected Quaternion r;
    protected float alpha;
    protected float beta;
    /// <summary>
    /// Angular velocity, with its axis as direction and its length in radians per second. It is set
    /// while dragging and carries the camera on after release.
    /// </summary>
    protected Vector3 w = Vector3.zero;

    protected bool isInterpolating;
    protected float startTime;
    protected float endTime;
    protected float startDistance;
    protected float endDistance;
    protected float startAlpha;
    protected float endAlpha;
    protected float startBeta;
    protected float endBeta;

    /// <summary>
    /// Pose blended over the orbit result in Update while mixWeight is above float.Epsilon.
    /// </summary>
    protected Vector3 mixPosition;
    protected Quaternion mixRotation;
    protected float mixWeight;

    [System.Flags]
    public enum Limits
    {
        None = 0,
        LimitOnX = 1,
        LimitOnY = 2,
        LimitOnXY = 3,
    }

    public bool IsDragging
    {
        get { return isDragging; }
    }

    public float Distance
    {
        get
        {
            return distance;
        }

        set
        {
            distance = Mathf.Clamp(value, minDistance, maxDistance);
            // Only the distance changes here; alpha, beta and r are left as they are.
            sourceOffset = offset * distance;
        }
    }

    public Vector3 AngularVelocity
    {
        get
        {
            return w;
        }

        set
        {
            w = value;
        }
    }

    public float Alpha
    {
        get
        {
            return alpha;
        }
    }

    public float Beta
    {
        get
        {
            return beta;
        }
    }

    protected float ClampAngle(float angle, float min, float max)
    {
        // A single wrap is enough for eulerAngles output in 0..360. For example, 350 becomes -10
        // before the clamp.
        if(angle < -180.0f) angle += 360.0f;
        if(angle >  180.0f) angle -= 360.0f;
        return Mathf.Clamp(angle, min, max);
    }

    protected void UpdateDragging()
    {
        Vector3 oldOffset = this.offset;

        float dt = TimeManager.Instance.MasterSource.DeltaTime;

        // Angles come from the total drag since StartDragging rather than per-frame steps:
        // vertical movement drives alpha and horizontal drives beta, each clamped to the range
        // StartDragging computed.
        float deltaAlpha = Mathf.Clamp((dragLastPoint.y - dragStartPoint.y) * dragScale.y, dragMinDelta.x, dragMaxDelta.x);
        float deltaBeta  = Mathf.Clamp((dragLastPoint.x - dragStartPoint.x) * dragScale.x, dragMinDelta.y, dragMaxDelta.y);

        this.offset = Quaternion.Euler(dragStartAlphaBeta.x + deltaAlpha, dragStartAlphaBeta.y + deltaBeta, 0.0f) * Vector3.forward;

        // The rotation axis from the previous to the new direction; parallel directions give a
        // zero cross product, so w stays zero when the drag has not moved. Example: a 2° turn in
        // dt 0.02 with multiplier 0.1 gives 2·0.1·0.01745/0.02 ≈ 0.17 rad/s.
        this.w = Vector3.Cross(oldOffset, this.offset).normalized;
        this.w *= Vector3.Angle(oldOffset, this.offset) * angularVelocityMultiplier * Mathf.Deg2Rad / dt;

        this.sourceOffset = this.offset * this.distance;
    }

    protected void ClampSourceOffsetAndDistance()
    {
        // sourceOffset's length is clamped into minDistance..maxDistance. The division can leave
        // offset off unit length, but only its direction is used next.
        this.distance = Mathf.Clamp(this.sourceOffset.magnitude, this.minDistance, this.maxDistance);
        this.offset = this.sourceOffset / this.distance;

        this.r = Quaternion.FromToRotation(Vector3.forward, this.offset);
        Vector3 euler = this.r.eulerAngles;

        // Any roll that FromToRotation introduced is dropped when r is rebuilt from alpha and beta
        // alone.
        this.alpha = ClampAngle(euler.x, this.minAngle.y, this.maxAngle.y);
        this.beta  = ClampAngle(euler.y, this.minAngle.x, this.maxAngle.x);

        this.r = Quaternion.Euler(this.alpha, this.beta, 0.0f);

        // The offset takes the clamped direction from r, so the angle limits reach the camera.
        this.offset = this.r * Vector3.forward;
        this.sourceOffset = this.offset * this.distance;
    }

    /**
     * @brief Enable the touch drag by inputs
     * @param The initial point of the touch on screen
    **/
    protected void StartDragging(Vector2 point)
    {
        this.isDragging = true;

        this.dragStartPoint = point;
        this.dragLastPoint = point;
        this.dragStartAlphaBeta.x = this.alpha;
        this.dragStartAlphaBeta.y = this.beta;

        // The allowed deltas keep start angle plus delta inside the limits. For example, alpha 30
        // with minAngle.y -10 gives a lowest delta of -40; without the flag the range is
        // unbounded.
        this.dragMinDelta.x = (this.limits & Limits.LimitOnY) == Limits.LimitOnY ? this.minAngle.y - this.alpha : float.MinValue;
        this.dragMinDelta.y = (this.limits & Limits.LimitOnX) == Limits.LimitOnX ? this.minAngle.x - this.beta  : float.MinValue;

        this.dragMaxDelta.x = (this.limits & Limits.LimitOnY) == Limits.LimitOnY ? this.maxAngle.y - this.alpha : float.MaxValue;
        this.dragMaxDelta.y = (this.limits & Limits.LimitOnX) == Limits.LimitOnX ? this.maxAngle.x - this.beta  : float.MaxValue;

        // Clearing w stops any coasting as soon as a new drag begins.
        this.w = Vector3.zero;
    }

    /**
     * @brief Continue the dragging moving
    **/
    protected void ContinueDragging(Vector2 point)
    {
        // Only the point is stored; UpdateDragging turns it into angles on the next Update.
        this.dragLastPoint = point;
    }

    /**
     * @brief End the dragging moving
    **/
    protected void EndDragging(Vector2 point)
    {
        // w is kept, so the velocity from the last UpdateDragging becomes the coasting spin.
        this.isDragging = false;
    }

    /**
     * @brief It is invoke on component update
     * @desc It takes input
    **/
    protected void UpdateInputs()
    {
        // One finger at a time controls the drag, tracked by dragFingerId (-1 when none); touches
        // from other fingers are ignored for Moved and Ended.
        for(int i = 0, l = Input.touchCount; i < l; i++)
        {
            Touch t = Input.GetTouch(i);
            bool isControlFinger = t.fingerId == this.dragFingerId;

            switch(t.phase)
            {
                case TouchPhase.Began:
                    if(!this.isDragging)
                    {
                        // Touch positions grow upward from the bottom, so y is flipped before
                        // testing dragArea. The drag itself keeps the unflipped positions.
                        if(this.dragArea.Contains(new Vector2(t.position.x, Screen.height - t.position.y)))
                        {
                            this.dragFingerId = t.fingerId;
                            this.StartDragging(t.position);
                        }
                    }
                    break;

                case TouchPhase.Moved:
                    if(this.isDragging && isControlFinger)
                    {
                        this.ContinueDragging(t.position);
                    }
                    break;

                case TouchPhase.Stationary:
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if(this.isDragging && isControlFinger)
                    {
                        this.dragFingerId = -1;
                        this.EndDragging(t.position);
                    }
                    break;

                default:
                    break;
            }
        }
    }

    /**
     * @brief Make sure the game area is well viewed
    **/
    protected void AdjustPanning()
    {
        // Half extents of the view are found from the vertical field of view: vp values are spans
        // at unit depth and vh values at the orbit distance. The requested values scale the vh
        // spans by the camera's pixel size over screenArea's size.
        float fovRx = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        float vpHeightTanHalfFovRx = Mathf.Tan(fovRx);
        float vpWidthTanHalfFovRx = camera.aspect * vpHeightTanHalfFovRx;

        float vhheightTanHalfFovRx = vpHeightTanHalfFovRx * distance;
        float vhWidthTanHalfFovRx = camera.aspect * vhheightTanHalfFovRx;

        float requestdVpHeightTanHalfFovRx = vhheightTanHalfFovRx * camera.pixelWidth / this.screenArea.width;
        float requestdVpWidthTanHalfFovRx = vhWidthTanHalfFovRx * camera.pixelHeight / this.screenArea.height;

        // Dividing the extra span by the unit-depth span gives how far back along forward the
        // camera must move to see that much more, since the half span grows by tan per unit of
        // depth.
        float dvphd = (requestdVpWidthTanHalfFovRx - vhWidthTanHalfFovRx)/ vpWidthTanHalfFovRx;
        float dvhd = (requestdVpHeightTanHalfFovRx - vhheightTanHalfFovRx)/ vpHeightTanHalfFovRx;

        // The larger pull-back is applied, and the other requested span is recomputed from it
        // through the aspect ratio so both axes agree.
        if(dvhd >= dvphd)
        {
            requestdVpWidthTanHalfFovRx = camera.aspect * requestdVpHeightTanHalfFovRx;
            transform.position -= transform.forward * dvhd;
        }
        else
        {
            requestdVpHeightTanHalfFovRx = requestdVpWidthTanHalfFovRx / camera.aspect;
            transform.position -= transform.forward * dvphd;
        }

        float screenBorderOffsetWidth = -(Screen.width - this.screenArea.width) * 0.5f;
        float screenBorderOffsetHeight = -(Screen.height - this.screenArea.height) * 0.5f;

        // The shift factor depends on where screenArea sits. A centered area has x equal to
        // (Screen.width - width)/2, the ratio is -1 and the factor 0, so there is no shift. An
        // area at the left edge has x 0, giving factor 1 and a full shift. A full-width area skips
        // the ratio.
        transform.position += transform.right * (requestdVpWidthTanHalfFovRx - vhWidthTanHalfFovRx) * (1.0f + (Mathf.Abs(screenBorderOffsetWidth) > float.Epsilon ? this.screenArea.x / screenBorderOffsetWidth : 0.0f));
        transform.position -= transform.up * (requestdVpHeightTanHalfFovRx - vhheightTanHalfFovRx) * (1.0f + (Mathf.Abs(screenBorderOffsetHeight) > float.Epsilon ? this.screenArea.y / screenBorderOffsetHeight : 0.0f));
    }

    protected void UpdateInterpolation()
    {
        float currentTime = TimeManager.Instance.MasterSource.TotalTime;
        // Elapsed time is held to 0..duration, then eased to a 0..1 weight.
        float interpolationTime = Mathf.Max(0.0f, Mathf.Min(this.endTime, currentTime) - this.startTime);

        interpolationTime = DALTETEC.Math.DALTETECEasing.EaseInOutQuad(interpolationTime, 0.0f, 1.0f, this.endTime - this.startTime);

        // A drag keeps control of the angles, while the distance still interpolates.
        if(!this.isDragging)
        {
            this.alpha = Mathf.Lerp(this.startAlpha, this.endAlpha, interpolationTime);
            this.beta = Mathf.Lerp(this.startBeta, this.endBeta, interpolationTime);

            this.r = Quaternion.Euler(this.alpha, this.beta, 0.0f);

            this.offset = this.r * Vector3.forward;
        }

        this.distance = Mathf.Lerp(this.startDistance,   this.endDistance, interpolationTime);
        this.sourceOffset = this.offset * this.distance;

        if(currentTime >= this.endTime)
        {
            // Ending only when the clock passes endTime leaves the last frame at weight 1, exactly
            // on the targets.
            this.isInterpolating = false;
        }
    }

    /**
     * @brief Component awake
    **/
    public void Awake()
    {
        // Derives distance, alpha, beta and r from the inspector's sourceOffset before the first
        // Update.
        this.ClampSourceOffsetAndDistance();
    }

    /**
     * @brief Component Update function
    **/
    void Update()
	{
        // Without a target, or while the master time source is paused, the camera is left
        // untouched, including input.
        if(null == this.target) return;
        if(TimeManager.Instance.MasterSource.IsPaused) return;

        this.UpdateInputs();

        float dt = TimeManager.Instance.MasterSource.DeltaTime;
		
        if(this.isDragging)
        {
            this.UpdateDragging();
        }
        else if(!this.isInterpolating)
        {
            // One explicit step of dq/dt = ½·ω·q, with w used as a pure quaternion (scalar 0). The
            // step moves r off unit length, so r is renormalized below unless its squared length
            // is near zero.
            Quaternion q = new Quaternion(this.w.x, this.w.y, this.w.z, 0.0f) * this.r;

            float deltaTimeHalf = dt * 0.5f;
            this.r.x += q.x * deltaTimeHalf;
            this.r.y += q.y * deltaTimeHalf;
            this.r.z += q.z * deltaTimeHalf;
            this.r.w += q.w * deltaTimeHalf;

            float d = this.r.x * this.r.x + this.r.y * this.r.y + this.r.z * this.r.z + this.r.w * this.r.w;
            if(d > float.Epsilon)
            {
                d = 1.0f / Mathf.Sqrt(d);
                this.r.x *= d;
                this.r.y *= d;
                this.r.z *= d;
                this.r.w *= d;
            }

            this.offset = this.r * Vector3.forward;
            this.sourceOffset = this.offset * this.distance;

            // Raising the per-second keep factor to dt makes the decay the same whatever the frame
            // rate.
            this.w *= Mathf.Pow(1.0f - Mathf.Clamp01(this.damping), dt);

            // Very small spin is snapped to zero so coasting ends instead of fading forever.
            if(Vector3.Dot(this.w, this.w) < float.Epsilon)
            {
                this.w = Vector3.zero;
            }
        }

        if(this.isInterpolating)
        {
            this.UpdateInterpolation();
        }

        // Runs after every branch so drag, coasting and interpolation results all pass through the
        // distance and angle limits.
        this.ClampSourceOffsetAndDistance();

        // The pivot and look-at offsets are in the target's local space, so the camera follows the
        // target's rotation as well as its position.
        Vector3 pivot = this.target.TransformPoint(this.pivotOffset + this.sourceOffset);
        Vector3 lookAt = this.target.TransformPoint(this.targetOffset);

        transform.position = pivot;
        transform.LookAt(lookAt, Vector3.up);

        this.AdjustPanning();

        if(this.mixWeight > float.Epsilon)
        {
            transform.position = Vector3.Lerp(transform.position, this.mixPosition, this.mixWeight);
            transform.rotation = Quaternion.Slerp(transform.rotation, this.mixRotation, this.mixWeight);
        }

		Vector3 p = transform.position;
		// The floor applies after mixing, so even a mixed pose stays at world y 0.16 or above.
		p.y = Mathf.Max(p.y, 0.16f);
		transform.position = p;
    }

    /**
     * @brief Reset the dragging motion
     * @desc It clear all potential velocity and isDragging flag
    **/
    public void ResetDragging()
    {
        this.isDragging = false;
        this.w = Vector3.zero;
    }

    /**
     * @brief Reset the source offset (without damping or any other considerations)
     * @param newSourceOffset The new desired source offset
     * @see ResetDragging
    **/
    public void ResetSourceOffset(Vector3 newSourceOffset)
    {
        // No velocity, drag or interpolation state is touched; only the limits are applied.
        this.sourceOffset = newSourceOffset;
        this.ClampSourceOffsetAndDistance();
    }

    /**
     * @brief Start an interpolation to the desired values
     * @param distance The final distance for the camera
     * @param alpha The final alpha (vertical) for the camera
     * @param beta The final beta (horizontal) for the camera
     * @param duration How long the interpolation should take
    **/
    public void InterpolateTo(float newDistance, float newAlpha, float newBeta, float duration)
    {
        this.isInterpolating = true;

        this.startTime = TimeManager.Instance.MasterSource.TotalTime;
        this.endTime = this.startTime + duration;

        this.startAlpha = this.alpha;
        // Targets go through the same limits as ClampSourceOffsetAndDistance, so clamping does not
        // pull the end pose.
        this.endAlpha = Mathf.Clamp(newAlpha, this.minAngle.y, this.maxAngle.y);

        this.startBeta = this.beta;
        this.endBeta = Mathf.Clamp(newBeta, this.minAngle.x, this.maxAngle.x);

        this.startDistance = this.distance;
        this.endDistance = Mathf.Clamp(newDistance, this.minDistance, this.maxDistance);

        // Clearing w stops coasting, which would otherwise resume once the interpolation ends.
        this.w = Vector3.zero;
    }

    public void InterpolateImmediateTo(float newDistance, float newAlpha, float newBeta, float duration)
    {
        // duration is not used. isInterpolating is left as is, so a running interpolation goes on
        // from its start values toward these new targets.
        this.endAlpha = Mathf.Clamp(newAlpha, this.minAngle.y, this.maxAngle.y);
        this.endBeta = Mathf.Clamp(newBeta, this.minAngle.x, this.maxAngle.x);
        this.endDistance = Mathf.Clamp(newDistance, this.minDistance, this.maxDistance);

        this.alpha = this.endAlpha;
        this.beta = this.endBeta;
        this.distance = this.endDistance;

        this.r = Quaternion.Euler(this.alpha, this.beta, 0.0f);

        this.offset = this.r * Vector3.forward;
        this.sourceOffset = this.offset * this.distance;

        this.w = Vector3.zero;
    }

    public void MixWith(Vector3 position, Quaternion rotation, float weight)
    {
        this.mixPosition = position;
        this.mixRotation = rotation;
        // Weight 1 replaces the orbit pose entirely; 0 makes Update skip the blend.
        this.mixWeight = Mathf.Clamp01(weight);
    }

    public void UndoMix()
    {
        this.mixWeight = 0.0f;
    }
}
