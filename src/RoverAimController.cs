using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Unity.Cinemachine;
using Unity.Cinemachine.TargetTracking;

[DisallowMultipleComponent]
[DefaultExecutionOrder(200)]
public sealed class RoverAimController : CinemachineExtension
{
	const float MinDriveDistanceScale = 0.5f;
    const float DriveZoomStep = 0.1f;

	[SerializeField] private PlayerInput _playerInput;
    [SerializeField] private CinemachineCamera _camera;
    [SerializeField] private Transform _view;
    [SerializeField] private Transform _hookVisual;
    [Range(10f, 90f)]
    [SerializeField] private float _aimFieldOfView = 35f;
    [Min(.01f)]
    [SerializeField] private float _zoomTime = .25f;
    [Min(0f)]
    [SerializeField] private float _hookTurnSpeed = 360f;
    [Min(0f)]
    [SerializeField] private float _mouseSensitivity = .15f;
    [SerializeField] private LayerMask _cameraObstacles = ~0;
    [Min(.05f)]
    [SerializeField] private float _cameraRadius = .35f;
    [Min(0f)]
    [SerializeField] private float _collisionPadding = .1f;
    [Min(0f)]
    [SerializeField] private float _cameraReturnSpeed = 5f;
    [Min(.01f)]
    [SerializeField] private float _aimReturnTime = .35f;

    private InputAction _aimAction;
    private RoverHookController _hookController;
    private InputAction _lookAction;
    private InputAction _driveZoomAction;
    private float _targetDriveDistanceScale = 1f;
    private float _driveDistanceScale = 1f;
    private float _driveZoomVelocity;
    private float _unzoomedDriveDistanceToAimPivot;
    private float _yaw;
    private float _pitch;
    private float _orbitDistance;
    private float _collisionDistance;
    private CinemachineRotationComposer _composer;
    private CinemachineFollow _follow;
    private BindingMode _normalBindingMode;
    private Vector3 _normalFollowOffset;
    private CursorLockMode _previousCursorLock;
    private bool _previousCursorVisible;
    private float _normalFieldOfView;
    private float _zoomVelocity;
    private bool _isAiming;
    private bool _isReturning;
    private float _returnElapsed;
    private Vector3 _returnStartPosition;
    private Quaternion _returnStartRotation;

    /// <summary>
    /// Falls back to the hook visual when the rover has no RoverHookController.
    /// </summary>
    private Vector3 AimPivot => _hookController != null ? _hookController.StableMountPosition : _hookVisual.position;
    public bool IsAiming => _isAiming;
    public Vector3 AimDirection => Quaternion.Euler(_pitch, _yaw, 0f) * Vector3.forward;
    public float HookTurnSpeed => _hookTurnSpeed;

    protected override void Awake()
    {
        base.Awake();
        _hookController = _playerInput.GetComponent<RoverHookController>();
        _aimAction = _playerInput.actions.FindAction("Rover/Aim", true);
        _lookAction = _playerInput.actions.FindAction("Rover/Look", true);
        _driveZoomAction = _playerInput.actions.FindAction("Rover/DriveZoom", true);
        _composer = _camera.GetComponent<CinemachineRotationComposer>();
        _follow = _camera.GetComponent<CinemachineFollow>();
        _normalFieldOfView = _camera.Lens.FieldOfView;
    }

    private void Update()
    {
        // Aiming is held input; it is ignored while gameplay is paused.
        bool desiredAiming = Time.timeScale > 0f && _aimAction.enabled && _aimAction.IsPressed();
        if (desiredAiming != _isAiming)
        {
            SetAiming(desiredAiming);
        }

        if (_isAiming && _lookAction.enabled)
        {
            // Look input is a pointer delta fed straight into the orbit angles.
            var look = _lookAction.ReadValue<Vector2>() * _mouseSensitivity;
            // Wraps yaw into [-180, 180); for example 170 + 20 becomes -170.
            _yaw = Mathf.Repeat(_yaw + look.x + 180f, 360f) - 180f;
            _pitch = Mathf.Clamp(_pitch - look.y, -80f, 80f);
        }

        // Free-camera zoom. Scrolling over UI is ignored, scrolling outside the
        // UI keeps working.
        if (!_isAiming && Time.timeScale > 0f && _driveZoomAction.enabled)
        {
            float zoomDelta = _driveZoomAction.ReadValue<float>();
            if (zoomDelta != 0f)
            {
                // The device id of the scroll control decides which pointer is tested against UI.
                bool pointerOverUi = EventSystem.current != null &&
                    EventSystem.current.IsPointerOverGameObject(
                        _driveZoomAction.activeControl.device.deviceId);
                if (!pointerOverUi)
                {
                _targetDriveDistanceScale = Mathf.Clamp(
                    _targetDriveDistanceScale - zoomDelta * DriveZoomStep,
                    MinDriveDistanceScale,
                    1f);
                }
            }
        }

        // SmoothDamp is skipped when the frame has no elapsed time, so pausing neither advances
        // nor corrupts the velocity.
        if (Time.deltaTime > 0f)
        {
            _driveDistanceScale = Mathf.SmoothDamp(
                _driveDistanceScale,
                _targetDriveDistanceScale,
                ref _driveZoomVelocity,
                _zoomTime);
            // Snaps the last thousandth so the scale settles exactly on the target instead of
            // approaching it forever.
            if (Mathf.Abs(_driveDistanceScale - _targetDriveDistanceScale) < .001f)
            {
                _driveDistanceScale = _targetDriveDistanceScale;
                _driveZoomVelocity = 0f;
            }
        }

        // Zoom is an optical change only. The hook distance, sway and cargo
        // placement are still supplied by RoverHookController.
        var lens = _camera.Lens;
        lens.FieldOfView = Mathf.SmoothDamp(
            lens.FieldOfView,
            _isAiming ? _aimFieldOfView : _normalFieldOfView,
            ref _zoomVelocity,
            _zoomTime);
        _camera.Lens = lens;
    }

    private void SetAiming(bool aiming)
    {
        _isAiming = aiming;
        if (aiming)
        {
            // Aiming again before the previous return finishes cancels that return.
            _isReturning = false;
            // Preserve the current third-person view on the first frame, then
            // switch to a free pitch/yaw orbit around the visible hook mount.
            var fromMount = _view.position - AimPivot;
            // Never starts closer than DriveZoomStep, keeping the orbit from collapsing onto the
            // pivot.
            _collisionDistance = Mathf.Max(DriveZoomStep, fromMount.magnitude);
            // Uses the unzoomed distance when it was recorded, so aiming from a zoomed-in drive
            // view starts from the full orbit radius.
            _orbitDistance = Mathf.Max(_collisionDistance, _unzoomedDriveDistanceToAimPivot);
            // The view looks back toward the mount, so -fromMount gives the current facing as yaw
            // and pitch.
            var look = Quaternion.LookRotation(-fromMount, Vector3.up).eulerAngles;
            _yaw = Mathf.DeltaAngle(0f, look.y);
            _pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, look.x), -80f, 80f);

            _normalBindingMode = _follow.TrackerSettings.BindingMode;
            _normalFollowOffset = _follow.FollowOffset;
            // WorldSpace ignores the rover's current pose, so the aim anchor
            // always stays on the hook even if the rover body rolls mid-drag.
            _follow.TrackerSettings.BindingMode = BindingMode.WorldSpace;
            // Freezes the current camera offset so the first aim frame matches the previous view.
            _follow.FollowOffset = _view.position - _camera.Follow.position;
            _composer.enabled = false;
            _previousCursorLock = Cursor.lockState;
            _previousCursorVisible = Cursor.visible;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            // Release keeps the current bound world pose alive for one smooth
            // return delta, then hands it back to Follow/RotationComposer.
            _isReturning = true;
            // The return blends from the exact pose at release toward the restored Follow result.
            _returnElapsed = 0f;
            _returnStartPosition = _view.position;
            _returnStartRotation = _view.rotation;
            _composer.enabled = true;
            _follow.TrackerSettings.BindingMode = _normalBindingMode;
            _follow.FollowOffset = _normalFollowOffset;
            Cursor.lockState = _previousCursorLock;
            Cursor.visible = _previousCursorVisible;
        }
    }

    /// <summary>
    /// Body stage: applies drive zoom. Finalize stage: overrides the pose for aiming, return blend
    /// and collision.
    /// </summary>
    protected override void PostPipelineStageCallback(
        CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage,
        ref CameraState state, float deltaTime)
    {
        if (stage == CinemachineCore.Stage.Body && !_isAiming)
        {
            // Reset every non-aiming frame so a stale distance is not used after zooming back to
            // full.
            _unzoomedDriveDistanceToAimPivot = 0f;
            if (_driveDistanceScale < 1f)
            {
                // Aim distance is measured from the unzoomed view, never from the
                // currently closer view. Rotation direction is unchanged because
                // its pipeline runs after this extension can move the pivot.
                _unzoomedDriveDistanceToAimPivot = Vector3.Distance(
                    state.RawPosition, AimPivot);

                // Translate the unzoomed pose toward the follow target.
                // Only the position is interpolated; rotations are untouched.
                state.RawPosition = Vector3.Lerp(
                    _camera.Follow.position, state.RawPosition, _driveDistanceScale);
            }
        }

        if (stage != CinemachineCore.Stage.Finalize)
        {
            return;
        }

        // Collision is tested from the hook while aiming and from the follow target otherwise.
        var pivot = _isAiming ? AimPivot : _camera.Follow.position;
        var desiredPosition = state.GetFinalPosition();

        if (_isAiming)
        {
            var rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            // The orbit is built in world space so it does not roll with the
            // rover body.
            desiredPosition = pivot - rotation * Vector3.forward * _orbitDistance;
            state.RawOrientation = rotation;
            state.OrientationCorrection = Quaternion.identity;
            state.ReferenceUp = Vector3.up;
        }

        if (_isReturning)
        {
            if (deltaTime > 0f)
            {
                _returnElapsed += deltaTime;
            }

            // Smoothstep eases the hand-off instead of moving at a constant speed.
            var blend = Mathf.Clamp01(_returnElapsed / _aimReturnTime);
            // Smoothstep: blend 0.5 gives 0.5, but blend 0.25 gives about 0.156, easing both ends.
            var eased = blend * blend * (3f - 2f * blend);
            desiredPosition = Vector3.Lerp(
                _returnStartPosition, desiredPosition, eased);
            state.RawOrientation = Quaternion.Slerp(
                _returnStartRotation, state.GetFinalOrientation(), eased);
            state.OrientationCorrection = Quaternion.identity;
            if (blend >= 1f)
            {
                _isReturning = false;
            }
        }

        state.RawPosition = ResolveCameraPosition(
            pivot, desiredPosition, state.Lens, deltaTime);
        // The resolved position already contains all corrections, so stale ones must not be added
        // again.
        state.PositionCorrection = Vector3.zero;
    }

    private Vector3 ResolveCameraPosition(
        Vector3 pivot, Vector3 desiredPosition, LensSettings lens, float deltaTime)
    {
        var offset = desiredPosition - pivot;
        var maxDistance = offset.magnitude;
        // With the camera on the pivot there is no direction to cast along.
        if (maxDistance < .001f) return pivot;
        var direction = offset / maxDistance;

        // A sphere cast is far more reliable than a thin ray at grazing angles
        // against the rover body. Its radius also has to cover the frustum: a
        // small near-plane corner otherwise pokes through the body when the
        // resolved camera inevitably stops slightly in front of the obstacle.
        var frustumHeight = lens.NearClipPlane * Mathf.Tan(
            lens.FieldOfView * Mathf.Deg2Rad * .5f);
        // Requires a Camera component on _view.
        var frustumWidth = frustumHeight * _view.GetComponent<Camera>().aspect;
        var cornerDistance = new Vector3(
            frustumWidth, frustumHeight, lens.NearClipPlane).magnitude;
        var sphereRadius = Mathf.Max(_cameraRadius, cornerDistance);

        float measuredDistance = maxDistance;
        foreach (var hit in Physics.SphereCastAll(
            pivot, sphereRadius, direction, maxDistance,
            _cameraObstacles, QueryTriggerInteraction.Ignore))
        {
            // The rover, loose cargo bodies and tagged cargo are ignored so carried items never
            // push the camera in.
            if (hit.transform.IsChildOf(_playerInput.transform)
                || hit.collider.GetComponentInParent<CargoBody>() != null)
            {
                continue;
            }
            if (_hookController != null && _hookController.HasCargoTag(hit.transform))
            {
                continue;
            }

            measuredDistance = Mathf.Min(
                measuredDistance, Mathf.Max(0f, hit.distance - _collisionPadding));
        }

        // Obstructions are taken immediately; a negative deltaTime also snaps. Distance is only
        // recovered gradually.
        if (deltaTime < 0f || measuredDistance < _collisionDistance)
        {
            _collisionDistance = measuredDistance;
        }
        else
        {
            _collisionDistance = Mathf.Lerp(
                _collisionDistance, measuredDistance,
                1f - Mathf.Exp(-_cameraReturnSpeed * deltaTime));
        }
        // Collision can only shorten the desired distance, never lengthen it.
        return pivot + direction * Mathf.Min(maxDistance, _collisionDistance);
    }

    private void OnDisable()
    {
        // Restores the cursor and Follow settings if the component is disabled mid-aim.
        if (_isAiming) SetAiming(false);
        if (_camera != null)
        {
            var lens = _camera.Lens;
            lens.FieldOfView = _normalFieldOfView;
            _camera.Lens = lens;
        }
        _zoomVelocity = 0f;
        _isReturning = false;
    }
}
