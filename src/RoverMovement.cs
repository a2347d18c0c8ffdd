/*
 * Drives a four-wheeled rover through WheelColliders. Awake copies tuning from a
 * ScriptableObjRoverMovement into the rigidbody, the suspension and the friction curves. Update
 * samples the move and brake actions, and FixedUpdate turns those readings into rear friction,
 * front motor torque, brake torque, front steering and airborne torque assists, then moves the
 * wheel meshes to match. The two loops share the raw input fields, so physics uses the latest
 * frame's reading. When an assigned RadiationZone reports High at the rover's position, steering
 * is inverted.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class RoverMovement : MonoBehaviour
{
    [SerializeField] private float _debugRadiusCenterMass = 0.2f;

    [SerializeField] private ScriptableObjRoverMovement _dataRover;

    [Space]
    [SerializeField] private InputActionReference _actionMoveRover;
    [SerializeField] private InputActionReference _actionBreake;

    [Space]
    [SerializeField] private bool _isDebugGizmo;

    [Space]
    [Header("Wheels")]
    [SerializeField] private WheelCollider _frontRightWheel;
    [SerializeField] private WheelCollider _frontLeftWheel;
    [SerializeField] private WheelCollider _backRightWheel;
    [SerializeField] private WheelCollider _backLeftWheel;

    [Space]
    [Header("ModelWheels")]
    [SerializeField] private GameObject _frontRightWheelModel;
    [SerializeField] private GameObject _frontLeftWheelModel;
    [SerializeField] private GameObject _backRightWheelModel;
    [SerializeField] private GameObject _backLeftWheelModel;

    private float _maxRPM;
    private float _motorTorqueFront;
    private float _maxMotorTorqueFront;
    private float _brakeTorqueFront;
    private float _brakeTorqueBack;
    private float _angle;
    private float _wheelTurningRatio;
    /// <summary>
    /// Initialize overwrites these defaults.
    /// </summary>
    private float _forceAssistUpDown = 0.45f;
    private float _forceAssistLeftRight = 1.5f;
    private Rigidbody _rb;

    private Vector2 _rawDirection;
    private float _rawBrake;

    /// <summary>
    /// The steer angle is kept between steps so ApplyAngle can move it toward the target gradually.
    /// </summary>
    private float _currentAngle;

    private WheelFrictionCurve _baseFrontForwardFriction;
    private WheelFrictionCurve _baseFrontSidewaysFriction;

    private WheelFrictionCurve _baseBackForwardFriction;
    private WheelFrictionCurve _baseBackSidewaysFriction;

    /// <summary>
    /// These rear curves are swapped in while braking; they equal the base rear curves unless the
    /// settings ask for separate brake friction.
    /// </summary>
    private WheelFrictionCurve _backForwardFrictionToBrake;
    private WheelFrictionCurve _backSidewaysFrictionToBrake;

    /// <summary>
    /// This is set from outside; while it is null, radiation has no effect on steering.
    /// </summary>
    internal RadiationZone Radiation { private get; set; }

    /// <summary>
    /// True only when all four wheels touch the ground; RotateAssist acts only while this is false.
    /// </summary>
    public bool IsGround => _frontRightWheel.isGrounded && _frontLeftWheel.isGrounded && _backLeftWheel.isGrounded && _backRightWheel.isGrounded;

    private void Awake()
    {
        Initialize(_dataRover);
    }

    /// <summary>
    /// Public, so it can be called again with other settings; each call resets the rigidbody
    /// limits, mass, center of mass, suspension and every wheel's friction curves. All four
    /// WheelColliders must be assigned. The friction values are copied field by field into
    /// WheelFrictionCurve structs built here.
    /// </summary>
    public void Initialize(ScriptableObjRoverMovement data)
    {
        _rb = GetComponent<Rigidbody>();
        _rb.maxLinearVelocity = data.maxVelocity;
        _rb.maxAngularVelocity = data.maxAngularVelocity;
        // Replaces the automatically computed center of mass with the one from the settings.
        _rb.centerOfMass = data.centerMass;
        _rb.mass = data.massRover;

        _angle = data.angle;
        _wheelTurningRatio = data.wheelTurningRatio;

        _forceAssistUpDown = data.forceAssistUpDown;
        _forceAssistLeftRight = data.forceAssistLeftRight;

        _maxRPM = data.maxRPM;
        _motorTorqueFront = data.motorTorqueFront;
        _maxMotorTorqueFront = data.maxMotorTorqueFront;

        _brakeTorqueFront = data.brakeTorqueFront;
        _brakeTorqueBack = data.brakeTorqueBack;

        _baseFrontForwardFriction = new WheelFrictionCurve()
        {
            extremumSlip = data.FrontForwardFriction.extremumSlip,
            extremumValue = data.FrontForwardFriction.extremumValue,
            asymptoteValue = data.FrontForwardFriction.asymptoteValue,
            asymptoteSlip = data.FrontForwardFriction.asymptoteSlip,
            stiffness = data.FrontForwardFriction.stiffness
        };

        _baseFrontSidewaysFriction = new WheelFrictionCurve()
        {
            extremumSlip = data.FrontSidewaysFriction.extremumSlip,
            extremumValue = data.FrontSidewaysFriction.extremumValue,
            asymptoteValue = data.FrontSidewaysFriction.asymptoteValue,
            asymptoteSlip = data.FrontSidewaysFriction.asymptoteSlip,
            stiffness = data.FrontSidewaysFriction.stiffness
        };

        _baseBackForwardFriction = new WheelFrictionCurve()
        {
            extremumSlip = data.BackForwardFriction.extremumSlip,
            extremumValue = data.BackForwardFriction.extremumValue,
            asymptoteValue = data.BackForwardFriction.asymptoteValue,
            asymptoteSlip = data.BackForwardFriction.asymptoteSlip,
            stiffness = data.BackForwardFriction.stiffness
        };

        _baseBackSidewaysFriction = new WheelFrictionCurve()
        {
            extremumSlip = data.BackSidewaysFriction.extremumSlip,
            extremumValue = data.BackSidewaysFriction.extremumValue,
            asymptoteValue = data.BackSidewaysFriction.asymptoteValue,
            asymptoteSlip = data.BackSidewaysFriction.asymptoteSlip,
            stiffness = data.BackSidewaysFriction.stiffness
        };

        // Without separate brake curves, the brake fields reuse the base rear curves, so braking
        // changes only torque and not grip.
        if (data.isUseOtherFrictionBrake)
        {
            _backForwardFrictionToBrake = new WheelFrictionCurve()
            {
                extremumSlip = data.ForwardFrictionBrake.extremumSlip,
                extremumValue = data.ForwardFrictionBrake.extremumValue,
                asymptoteValue = data.ForwardFrictionBrake.asymptoteValue,
                asymptoteSlip = data.ForwardFrictionBrake.asymptoteSlip,
                stiffness = data.ForwardFrictionBrake.stiffness
            };

            _backSidewaysFrictionToBrake = new WheelFrictionCurve()
            {
                extremumSlip = data.SidewaysFrictionBrake.extremumSlip,
                extremumValue = data.SidewaysFrictionBrake.extremumValue,
                asymptoteValue = data.SidewaysFrictionBrake.asymptoteValue,
                asymptoteSlip = data.SidewaysFrictionBrake.asymptoteSlip,
                stiffness = data.SidewaysFrictionBrake.stiffness
            };
        }
        else
        {
            _backSidewaysFrictionToBrake = _baseBackSidewaysFriction;
            _backForwardFrictionToBrake = _baseBackForwardFriction;
        }

        // One JointSpring per axle serves both its left and right wheels; the struct is copied
        // when assigned.
        var frontSpringSettings = new JointSpring()
        {
            spring = data.frontSettings.spring,
            damper = data.frontSettings.damper,
            targetPosition = data.frontSettings.targetPosition
        };

        var backSpringSettings = new JointSpring()
        {
            spring = data.backSettings.spring,
            damper = data.backSettings.damper,
            targetPosition = data.backSettings.targetPosition
        };

        _frontLeftWheel.mass = data.frontSettings.massWheel;
        _frontLeftWheel.suspensionSpring = frontSpringSettings;

        _frontRightWheel.mass = data.frontSettings.massWheel;
        _frontRightWheel.suspensionSpring = frontSpringSettings;

        _backLeftWheel.mass = data.backSettings.massWheel;
        _backLeftWheel.suspensionSpring = backSpringSettings;

        _backRightWheel.mass = data.backSettings.massWheel;
        _backRightWheel.suspensionSpring = backSpringSettings;

        _frontLeftWheel.sidewaysFriction = _baseFrontSidewaysFriction;
        _frontLeftWheel.forwardFriction = _baseFrontForwardFriction;

        _frontRightWheel.sidewaysFriction = _baseFrontSidewaysFriction;
        _frontRightWheel.forwardFriction = _baseFrontForwardFriction;

        _backLeftWheel.sidewaysFriction = _baseBackSidewaysFriction;
        _backLeftWheel.forwardFriction = _baseBackForwardFriction;

        _backRightWheel.sidewaysFriction = _baseBackSidewaysFriction;
        _backRightWheel.forwardFriction = _baseBackForwardFriction;
    }

    private void Update()
    {
        UpdateInput();
    }

    /// <summary>
    /// Steering is copied into a local, so inverting it leaves the stored input unchanged.
    /// </summary>
    private void FixedUpdate()
    {
        var steering = _rawDirection.x;
        // High radiation mirrors the steering input; for example, -1 becomes +1.
        if (Radiation != null && Radiation.GetLevel(_rb.position) == RadiationLevel.High)
            steering = -steering;

        // All wheel settings are written here before the physics step that follows uses them.
        UpdateFriction();
        ApplyMotorTorque();
        ApplyBrakeTorque();
        ApplyAngle(steering);

        RotateAssist(steering);

        // The meshes are placed after the new steer angle is set.
        UpdateModelPosition();
    }

    /// <summary>
    /// Works only in the air: steering rolls the body about its forward axis, and forward or back
    /// input pitches it about its right axis. Acceleration mode keeps the rover's mass from scaling
    /// the effect.
    /// </summary>
    private void RotateAssist(float stering)
    {
        if (!IsGround)
        {
            // The sign of the steering picks the roll direction, and zero adds no torque.
            if (stering < 0f)
            {
                _rb.AddTorque(transform.forward * _forceAssistLeftRight, ForceMode.Acceleration);
            }

            if (stering > 0f)
            {
                _rb.AddTorque(-transform.forward * _forceAssistLeftRight, ForceMode.Acceleration);
            }

            if (_rawDirection.y < 0f)
            {
                _rb.AddTorque(-transform.right * _forceAssistUpDown, ForceMode.Acceleration);
            }

            if (_rawDirection.y > 0f)
            {
                _rb.AddTorque(transform.right * _forceAssistUpDown, ForceMode.Acceleration);
            }
        }
    }

    /// <summary>
    /// Read every frame; FixedUpdate uses whatever was read last.
    /// </summary>
    private void UpdateInput()
    {
        _rawDirection = _actionMoveRover.action.ReadValue<Vector2>();
        // Any non-zero brake reading counts as braking elsewhere in this class.
        _rawBrake = _actionBreake.action.ReadValue<float>();
    }

    private void ApplyMotorTorque()
    {
        // Drive goes to the front wheels only and is cut at _maxRPM in either direction; for
        // example, with _maxRPM at 2000, a wheel at -2100 rpm gets no torque.
        if (Mathf.Abs(_frontLeftWheel.rpm) < _maxRPM)
        {
            // Any brake input removes drive, so throttle and brake never act together.
            _frontLeftWheel.motorTorque = _motorTorqueFront * (_rawBrake != 0 ? 0f : _rawDirection.y);
        }
        else
        {
            _frontLeftWheel.motorTorque = 0f;
        }

        if (Mathf.Abs(_frontRightWheel.rpm) < _maxRPM)
        {
            _frontRightWheel.motorTorque = _motorTorqueFront * (_rawBrake != 0 ? 0f : _rawDirection.y);
        }
        else
        {
            _frontRightWheel.motorTorque = 0f;
        }
    }

    private void ApplyBrakeTorque()
    {
        // Brake torque scales with the analog brake reading, and a reading of 0 releases the
        // brakes.
        _frontRightWheel.brakeTorque = _brakeTorqueFront * _rawBrake;
        _frontLeftWheel.brakeTorque = _brakeTorqueFront * _rawBrake;

        _backRightWheel.brakeTorque = _brakeTorqueBack * _rawBrake;
        _backLeftWheel.brakeTorque = _brakeTorqueBack * _rawBrake;
    }

    private void ApplyAngle(float steering)
    {
        // The target is the full _angle times the steering; for example, 35 * -0.5 = -17.5
        // degrees.
        float targetAngle = _angle * steering;

        // The steer angle changes by at most _wheelTurningRatio degrees per physics step; for
        // example, at 0.15 it takes about 117 steps to go from 0 to 17.5.
        _currentAngle = Mathf.MoveTowards(_currentAngle, targetAngle, _wheelTurningRatio);

        _frontRightWheel.steerAngle = _currentAngle;
        _frontLeftWheel.steerAngle = _currentAngle;
    }

    private void UpdateFriction()
    {
        // Only the rear wheels change grip when braking; the front curves stay as Initialize set
        // them.
        if (_rawBrake != 0)
        {
            _backRightWheel.sidewaysFriction = _backSidewaysFrictionToBrake;
            _backLeftWheel.sidewaysFriction = _backSidewaysFrictionToBrake;

            _backRightWheel.forwardFriction = _backForwardFrictionToBrake;
            _backLeftWheel.forwardFriction = _backForwardFrictionToBrake;
        }
        else
        {
            _backRightWheel.sidewaysFriction = _baseBackSidewaysFriction;
            _backLeftWheel.sidewaysFriction = _baseBackSidewaysFriction;

            _backRightWheel.forwardFriction = _baseBackForwardFriction;
            _backLeftWheel.forwardFriction = _baseBackForwardFriction;
        }
    }

    private void UpdateModelPosition()
    {
        // GetWorldPose gives the wheel's position and rotation, including suspension travel and
        // spin, and the visual model copies them.
        _frontRightWheel.GetWorldPose(out var pos, out var rot);
        _frontRightWheelModel.transform.SetPositionAndRotation(pos, rot);

        _frontLeftWheel.GetWorldPose(out pos, out rot);
        _frontLeftWheelModel.transform.SetPositionAndRotation(pos, rot);

        _backRightWheel.GetWorldPose(out pos, out rot);
        _backRightWheelModel.transform.SetPositionAndRotation(pos, rot);

        _backLeftWheel.GetWorldPose(out pos, out rot);
        _backLeftWheelModel.transform.SetPositionAndRotation(pos, rot);
    }
}
