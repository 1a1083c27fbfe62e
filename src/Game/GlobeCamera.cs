/*
 * Drives an orbiting camera around a globe. On each update from the camera listener it moves the
 * position by drift or by a timed fly-to animation, applies height limits, and eases the roll
 * heading toward a target. It then folds the coordinates back across the poles and writes a world
 * position and rotation onto the camera. Position is stored as one Vector3: x and y are globe
 * coordinates and z is distance from the surface, and the speed vector uses the same layout.
 * Callers start a fly-to with StartTargettingWithAnimationDuration and then set target and
 * targetDistance. While targetting, drift speed is cleared every frame and the height limits are
 * skipped.
 */
using UnityEngine;
using Utils;
using GameViews.Globe;
using Vector3 = UnityEngine.Vector3;
using Time = UnityEngine.Time;

namespace Game
{
    public class GlobeCamera : MonoBehaviour
    {
        
        /// <summary>
        /// Containers whose Result holds the listener and globe view. The properties below read and
        /// write through them, so the listener container must be assigned before Awake runs.
        /// </summary>
        public ICameraListenerContainer _cameraListener;
        public IGlobeViewContainer _globeView;

        public ICameraListener cameraListener
        {
            get { return _cameraListener.Result; }
            set { _cameraListener.Result = value; }
        }
		
		public IGlobeView globeView
		{
			get { return _globeView.Result; }
			set { _globeView.Result = value; }
		}

        public Camera targetCamera
        {
            get { return cameraListener.camera; }
        }

        /// <summary>
        /// Setting Vector2.zero is ignored, so the coordinates (0,0) cannot be set through this
        /// property. The distance in z is left untouched either way.
        /// </summary>
        public Vector2 lookAtCoordinates 
        {
            get
            {
                return _lookAtCoordinates3;
            }
            set
            {
                if (value == Vector2.zero) return;
                        
                _lookAtCoordinates3.x = value.x;
                _lookAtCoordinates3.y = value.y;
            }
        }

        public float distanceFromSurface 
        {
            get
            {
                return _lookAtCoordinates3.z;
            }
            set
            {
                _lookAtCoordinates3.z = value;
            }
        }

        /// <summary>
        /// Both values are fractions of a quarter turn: a value of 1 becomes PI/2 radians in
        /// BaseTiltRadians and totalTiltRadians.
        /// </summary>
        public float distanceBasedMaximumTilt { get; set; }
        public float tiltOffset { get; set; }

        /// <summary>
        /// Setting the duration also refills the remaining time, so assigning it restarts the
        /// animation from its beginning.
        /// </summary>
        public float animationDuration
        {
            get
            {
                return _animationDuration;
            }
            set
            {
                _animationDuration = value;
                _animationTimeRemaining = value;
            }
        }

        /// <summary>
        /// Used only for the look-down rotation in CalculateFinalTransform. The camera position is
        /// swung by the base tilt alone, without tiltOffset.
        /// </summary>
        public float totalTiltRadians
        {
            get
            {
                float tiltOffsetRadians = tiltOffset * 0.5f * Mathf.PI;
                return BaseTiltRadians() + tiltOffsetRadians;
            }
        }

        /// <summary>
        /// Coordinates moved per scaled step. UpdateAnimationWithT adds speed times 30 times
        /// deltaTime to the position each frame.
        /// </summary>
        public Vector2 driftSpeed
        {
            get
            {
                return _lookAtCoordinates3Speed;
            }
            set
            {
                _lookAtCoordinates3Speed.x = value.x;
                _lookAtCoordinates3Speed.y = value.y;
            }
        }

        public float distanceDriftSpeed
        {
            get
            {
                return _lookAtCoordinates3Speed.z;
            }
            set
            {
                _lookAtCoordinates3Speed.z = value;
            }
        }

        /// <summary>
        /// Fraction of speed kept per scaled step. It is applied as a power of ds so the decay over
        /// one second does not depend on frame rate.
        /// </summary>
        public float driftDamping { get; set; }
        public float distanceDriftDamping { get; set; }

        public bool targetting
        {
            get; 
            private set;
        }

        /// <summary>
        /// Follows the same rule as lookAtCoordinates: Vector2.zero is ignored.
        /// </summary>
        public Vector2 target
        {
            get 
            {
                return _target3;
            }
            set
            {
                if (value == Vector2.zero) return;
                _target3.x = value.x;
                _target3.y = value.y;
            }
        }

        public float targetDistance
        {
            get
            {
                return _target3.z;
            }
            set
            {
                _target3.z = value;
            }
        }
        
        public float turn { get; set; }
        public float localRoll { get; set; }
        
        /// <summary>
        /// The setter keeps the value in the range from -PI to PI, so adding PI at a pole crossing
        /// stays in range.
        /// </summary>
        public float rollHeading 
        {
            get
            {
                return _rollHeading;
            }
            set
            {
                _rollHeading = Utils.Maths.Wrap(value, -Mathf.PI, Mathf.PI);
            }
        }
        public float targetRollHeading { get; set; }
        public float rollSpeedMultiplier { get; set; }
        public float rollAcceleration { get; set; }

        /// <summary>
        /// Floor and ceiling are soft limits that a spring pushes back against. The zoomed heights
        /// below are hard clamps applied after the spring.
        /// </summary>
        public const float kUserCameraFloor = 0.05f;
        private const float kDefaultDriftDamping = 0.98f;
        private const float kDefaultDistanceDriftDamping = 0.7f;
        private const float kUserCameraCeiling = 5.0f;
        private const float kZoomedCameraHeight = 0.04f;
        private const float kZoomedOutCameraHeight = 10f;
        public const float kDeltaTimeToOrigTimeStepMultiplier = 30f;   /* The drift damping and drift speed here 
                                                                                 used to be in terms of per-update step, but 
                                                                                 it was rewritten to be in terms of per second. 
                                                                                 This value derived from the ratio of targetted framerate 
                                                                                 of 30 -- originally the fixed update() rate -- and 
                                                                                 1/dt in seconds, ie framerate */ 
        
        private Vector3 _lookAtCoordinates3;
        private Vector3 _lookAtCoordinates3Speed;
        private float _animationDuration;
        private float _animationTimeRemaining;
        private Vector3 _target3; 
        private float _rollHeading;
        private float _rollSpeed;
        private Vector3 _animatedInitialCoordinates3;

        /// <summary>
        /// Snapshots the current position and distance as the animation start and points the target
        /// at the same place. The camera therefore holds still until the caller assigns a new
        /// target and targetDistance.
        /// </summary>
        public void StartTargettingWithAnimationDuration(float duration)
        {
            targetting = true;
            animationDuration = duration;
            _animatedInitialCoordinates3 = _lookAtCoordinates3;
            target = lookAtCoordinates;
            targetDistance = distanceFromSurface;
        }

        public void StopTargetting()
        {
            targetting = false;
        }

        /// <summary>
        /// Places the camera at coordinates (0.5, 0.25) and distance 3 with default damping. Drift
        /// speed, roll heading and roll speed keep whatever values they had.
        /// </summary>
        public void Reset()
        {
            _lookAtCoordinates3 = new Vector3(0.5f, 0.25f, 3f);
            targetting = false;
            driftDamping = kDefaultDriftDamping;
            distanceDriftDamping = kDefaultDistanceDriftDamping;
            rollSpeedMultiplier = 1.0f;
        }

        /// <summary>
        /// Centers on the midpoint of the given coordinates and picks a distance from how far they
        /// spread. maxRadius is normalized between 0.05 and 0.2, and t is floored at 0, so a spread
        /// below 0.05 gives the minimum distance of 0.1.
        /// </summary>
        public Vector3 LookAtPointForCoords(Vector2[] coordinates)
        {
            GlobeMaths.PointsSeparation sep = GlobeMaths.SeparationOfCoordintes(coordinates);
            const float scale = kUserCameraFloor;
            const float distanceScale = 0.2f;
            float t = Utils.Maths.Norm(sep.maxRadius, scale, distanceScale);
            t = Mathf.Max(0f, t);
            const float minD = 0.1f;
            float maxD = 0.5f;
            float distance = Utils.Maths.Lerp(minD, maxD, t);
            return new Vector3(sep.midPoint.x,sep.midPoint.y, distance);

        }

        public static float ceiling
        {
            get { return kUserCameraCeiling; }
        }

        public static float floor
        {
            get { return kUserCameraFloor; }
        }

        public static float defaultDistanceDriftDamping
        {
            get { return kDefaultDistanceDriftDamping; }
        }
        
        /// <summary>
        /// When descending, t is first bent by 1-(1-t)^2 so most of the drop happens early. For
        /// example, t = 0.5 becomes 0.75 before Maths.Ease.
        /// </summary>
        public static float EaseDistanceAnimation(float t, bool descending)
        {
            if (descending)
            {
                t = 1f - Mathf.Pow(1f - t, 2f);
            }
            return Maths.Ease(t);
        }

        /// <summary>
        /// Used to refuse a final transform with any NaN or infinite component.
        /// </summary>
        bool IsValid(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
        
        bool IsValid(Vector3 vec)
        {
            return IsValid(vec.x) && IsValid(vec.y) && IsValid(vec.z);
        }
        
        bool IsValid(Quaternion quat)
        {
            return IsValid(quat.x) && IsValid(quat.y) && IsValid(quat.z) && IsValid(quat.w);
        }
        
        /// <summary>
        /// t is the frame's delta time in seconds. While targetting, the remaining time never drops
        /// below zero, so progress holds at 1 once the duration has passed.
        /// </summary>
        void UpdateAnimationWithT(float t)
        {
            if (targetting)
            {
                _animationTimeRemaining = Mathf.Max(_animationTimeRemaining - t, 0f);
                AccelerateCameraToLookAt(target, targetDistance);
                _lookAtCoordinates3Speed = new Vector3(0,0,0);  // reset any extra speed, so we don't overshoot
            }
            else
            {                               
                // ds rescales seconds to the old step. At 60 fps ds is 0.5, so damping 0.98 keeps
                // 0.98^0.5, about 0.99, of the speed each frame, and two frames equal one old
                // step.
                float ds = kDeltaTimeToOrigTimeStepMultiplier * t;
                float dampingMultFactor = Mathf.Pow(driftDamping, ds);
                float distanceMultFactor = Mathf.Pow(distanceDriftDamping, ds);
                _lookAtCoordinates3Speed.x *= dampingMultFactor;
                _lookAtCoordinates3Speed.y *= dampingMultFactor;
                _lookAtCoordinates3Speed.z *= distanceMultFactor;       
                // Advances coordinates and distance together, since z of the speed is the distance
                // speed.
                _lookAtCoordinates3 += ds * _lookAtCoordinates3Speed;
            }
        }

        /// <summary>
        /// Outside the range from floor to ceiling, the distance speed gets a push back
        /// proportional to the overshoot, scaled by 0.05. For example, height 6 adds -0.05 per
        /// scaled step. heightBreachLimit stays 0 while in range and works as a flag, because
        /// neither limit is zero.
        /// </summary>
        void UpdateCameraHeightConstraints(float t)
        {
            float ds = kDeltaTimeToOrigTimeStepMultiplier * t;

            // Constrain camera height and damp speed when max and min limits are reached            

            const float hardUpperHeightCap = kUserCameraFloor;
            const float hardLowerHeightCap = kUserCameraFloor;

            float height = distanceFromSurface;

            float heightBreachLimit = 0f;

            float heightBreachSpeedMultFactor = 0f;    // for things like elasticity 

            if (height > kUserCameraCeiling)
            {
                heightBreachLimit = kUserCameraCeiling;
                heightBreachSpeedMultFactor = hardUpperHeightCap;
                
            }

            else if (height < kUserCameraFloor)
            {
                heightBreachLimit = kUserCameraFloor;
                heightBreachSpeedMultFactor = hardLowerHeightCap;
            }

            if (heightBreachLimit != 0f)
            {
                float heightBreach = -heightBreachSpeedMultFactor * (height - heightBreachLimit);
                distanceDriftSpeed += heightBreach * ds;
            }

            // Hard clamp to the range 0.04 to 10 every frame. Between 5 and 10 only the spring
            // above pulls the camera back.
            distanceFromSurface = Mathf.Clamp(height, kZoomedCameraHeight, kZoomedOutCameraHeight);
        }
        
        /// <summary>
        /// Progress is the elapsed fraction of the animation, eased and used to lerp both
        /// coordinates and distance from the snapshot toward the target. A zero target skips the
        /// step and leaves the camera where it is.
        /// </summary>
        void AccelerateCameraToLookAt(Vector2 target, float targetDist)
        {
            if (target == Vector2.zero) return;
            float t = Mathf.Clamp01(Utils.Maths.Norm(_animationDuration - _animationTimeRemaining, 0, _animationDuration));
            // Uses the descending curve when the target is closer to the surface than the start
            // distance.
            t = EaseDistanceAnimation(t, targetDist < animatedInitialSurfaceDistance);
            Vector2 lerpCoords = GlobeMaths.LerpCoordinates(animatedInitialCoordinates, target, t);
            lookAtCoordinates = lerpCoords;
            distanceFromSurface = Utils.Maths.Lerp(animatedInitialSurfaceDistance, targetDist, t);

        }

        /// <summary>
        /// Reflects y back across a pole: y = -0.1 becomes 0.1 and y = 1.1 becomes 0.9. Crossing a
        /// pole also moves x half a turn, reverses y drift so motion carries on away from the pole,
        /// and adds PI to the heading. x is then wrapped with bounds 0 and 1.
        /// </summary>
        void UpdateCoordinateWrapping()
        {
            bool crossedPole = false;
            if (lookAtCoordinates.y < 0f)
            {
                lookAtCoordinates = new Vector2(lookAtCoordinates.x, -1f * lookAtCoordinates.y);
                crossedPole = true;
            }
            else if (lookAtCoordinates.y > 1f)
            {
                lookAtCoordinates = new Vector2(lookAtCoordinates.x, 2f - lookAtCoordinates.y);
                crossedPole = true;
            }
  
            if (crossedPole)
            {
                driftSpeed = new Vector2(driftSpeed.x, -driftSpeed.y);  // need the drift change before changing coords so acceleration is applied to correct speed.
                lookAtCoordinates = new Vector2(lookAtCoordinates.x + 0.5f, lookAtCoordinates.y);
                rollHeading += Mathf.PI;
            }
            lookAtCoordinates = new Vector2(Utils.Maths.Wrap(lookAtCoordinates.x, 0, 1f), lookAtCoordinates.y);
        }

        /// <summary>
        /// The heading error is wrapped into the range -PI to PI before use, so the roll turns
        /// toward the target through the smaller angle. Roll speed approaches the multiplier times
        /// that error and changes by at most rollAcceleration times ds per frame.
        /// </summary>
        void UpdateRollAndHeading(float t)
        {
            float ds = kDeltaTimeToOrigTimeStepMultiplier * t;
            float heading = targetRollHeading - rollHeading;
            heading = Utils.Maths.Wrap(heading, -Mathf.PI, Mathf.PI);
            float targetRollSpeed = rollSpeedMultiplier * heading;
            this.rollSpeed = Utils.Maths.MoveTowards(this.rollSpeed, targetRollSpeed, rollAcceleration * ds);
            rollHeading += this.rollSpeed * ds;
        }
        
        /// <summary>
        /// Tilt grows as the camera nears the surface: (1 - clamp01(d/3))^2 times the maximum. So d
        /// = 1.5 gives a quarter of it, and any d of 3 or more gives none.
        /// </summary>
        float BaseTiltRadians()
        {
            float distanceMaximumTiltRadians = distanceBasedMaximumTilt * 0.5f * Mathf.PI;
            return Mathf.Pow(1 - Mathf.Clamp01(distanceFromSurface / 3f), 2) * distanceMaximumTiltRadians;
        }

        // Here we begin to consider radians in terms of rotation around
        // a unit vector  (the "rotation axis")
        Transform3 CalculateFinalTransform()
        {
            // Builds the pose in globe space. The camera sits at look plus look scaled by distance
            // and swung by the base tilt about the east-facing axis. The rotation combines heading
            // roll, total tilt, turn and localRoll.
            Vector3 look = GlobeMaths.CoordinatesToWorld(lookAtCoordinates);
            Vector3 lookDirection = -look;

            Vector3 axis = Vector3.up;
            Quaternion lookRotation = Quaternion.LookRotation(lookDirection, axis);

            // Positive heading (rollHeading) is a clockwise heading from north, looking away from the satellite

            // To roll the satelite, we rotate around the forward axis (the viewpoint of the satelite)
            Quaternion roll = Quaternion.AngleAxis(Mathf.Rad2Deg * rollHeading, Vector3.forward);
            
            lookRotation *= roll;

            float tiltRadians = BaseTiltRadians();
            // UP now rotates locally with lookDirection rotation, + roll
            Vector3 worldUp = lookRotation * Vector3.up;
            Vector3 tiltAxis = Vector3.Cross(lookDirection, worldUp);
            tiltAxis.Normalize();

            // Distance multiplies the look vector, so it is measured in units of that vector's
            // length.
            Vector3 basePosition = Quaternion.AngleAxis(Mathf.Rad2Deg * tiltRadians, tiltAxis) * look * distanceFromSurface;

            // tilt axis here is effectively "East"

            Quaternion lookDownRotation = Quaternion.AngleAxis(Mathf.Rad2Deg * totalTiltRadians, tiltAxis) * lookRotation;

            Vector3 localUp = lookDownRotation * Vector3.up;
            Vector3 localForward = lookDownRotation * Vector3.forward;
            // turn spins about the camera's local up axis and localRoll about its forward axis,
            // both taken after the tilt is applied.
            Quaternion turnRot = Quaternion.AngleAxis(Mathf.Rad2Deg * turn, -localUp);
            lookDownRotation = Quaternion.AngleAxis(Mathf.Rad2Deg * localRoll, localForward) * turnRot * lookDownRotation;

            Vector3 translation = look + basePosition;

            // Guard against NaN values in the resulting transform
            if (IsValid(translation) && IsValid(lookDownRotation)) {
                return Transform3.TR(translation, lookDownRotation);
            }
            else {
                // Falls back to identity, so a bad frame puts the camera at the globe's origin
                // instead of writing NaN into the Transform.
                return Transform3.identity;
            }
        }

        /// <summary>
        /// Subscribes before Reset, so the first update already sees the reset position and damping
        /// values.
        /// </summary>
        private void Awake()
        {
            cameraListener.onUpdateEvent += OnCameraUpdate;
            Reset();
        }
        
        /// <summary>
        /// Order matters. Animation or drift moves the position first, height limits act only when
        /// not targetting, and wrapping runs after all movement, before the transform is built from
        /// the coordinates.
        /// </summary>
        private void OnCameraUpdate(Camera camera)
        {
            float deltaTime = Time.deltaTime;
            
            UpdateAnimationWithT(deltaTime);

            if (!targetting)
            {
                UpdateCameraHeightConstraints(deltaTime);
            }

            UpdateRollAndHeading(deltaTime);
            UpdateCoordinateWrapping();

            Transform3 myTransform3 = CalculateFinalTransform();
            
            // Note: Transformations are not commutative.
            Transform3 worldTransform3 = (globeView != null? globeView.transform.ToTransform3() : Transform3.identity) * myTransform3;
            
            // Writes into the camera passed by the listener's event, which need not be this
            // component's GameObject.
            Transform cameraTransform = camera.transform;
            cameraTransform.position = worldTransform3.translation;
            cameraTransform.rotation = worldTransform3.rotation;
        }

        /// <summary>
        /// Start point of the fly-to, stored in the same packed layout as the position: x and y are
        /// coordinates and z is distance.
        /// </summary>
        private Vector2 animatedInitialCoordinates
        {
            get
            {
                return _animatedInitialCoordinates3;
            }
            set
            {
                _animatedInitialCoordinates3.x = value.x;
                _animatedInitialCoordinates3.y = value.y;
            }
        }

        private float animatedInitialSurfaceDistance
        {
            get
            {
                return _animatedInitialCoordinates3.z;
            }
            set
            {
                _animatedInitialCoordinates3.z = value;
            }
        }


        /// <summary>
        /// Current roll rate per scaled step. Only UpdateRollAndHeading changes it.
        /// </summary>
        private float rollSpeed
        {
            get
            {
                return _rollSpeed;
            }
            set
            {
                _rollSpeed = value;
            }
        }
    }
}
