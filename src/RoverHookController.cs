/*
 * Runs a grappling hook mounted on the rover. A fire press launches the hook from the mount toward
 * the point the view aims at. FixedUpdate then moves it in fixed steps until it hits something,
 * meets tagged cargo or reaches its range, and then reels it back to the mount. Cargo grabbed
 * while fire is held is pulled along by setting its velocity each physics step, and it is handed
 * to the RoverCargoBed if it arrives close enough. LateUpdate places the hook and mount visuals,
 * draws a wobbling LineRenderer rope and advances the animator states. Hook colliders ignore
 * collisions with held or bed-loaded cargo, and these collisions are restored once that cargo
 * leaves both groups.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Runs the Update, FixedUpdate and LateUpdate callbacks after scripts that have the default
/// execution order of zero.
/// </summary>
[DefaultExecutionOrder(300)]
[RequireComponent(typeof(RoverCargoBed))]
public sealed class RoverHookController : MonoBehaviour
{
    /// <summary>
    /// Ready means the hook rests on the mount, Flying means it moves outward and Returning means
    /// it is reeled back in; IsBusy is true in every state except Ready.
    /// </summary>
    private enum HookState
    {
        Ready,
        Flying,
        Returning
    }

    [SerializeField] private PlayerInput _input;
    [SerializeField] private Transform _view;
    [SerializeField] private Transform _hook;
    [SerializeField] private Transform _mount;
    [SerializeField] private Animator _animator;

    /// <summary>
    /// _range caps the distance flown outward; _cargoGrabRadius serves both as the capsule radius
    /// for nearby cargo and as the tolerance for delivering cargo into the bed.
    /// </summary>
    [SerializeField, Min(1f)] private float _range = 25f;
    [SerializeField, Min(1f)] private float _flightSpeed = 60f;
    [SerializeField, Min(1f)] private float _returnSpeed = 40f;
    [SerializeField, Min(0.05f)] private float _hitRadius = 0.3f;
    [SerializeField, Min(0.05f)] private float _cargoGrabRadius = 1.2f;
    [SerializeField] private LayerMask _hitMask = ~0;
    [Header("Hook Rope")]
    [SerializeField] private Transform _roverRopePoint;
    [SerializeField] private Transform _hookRopePoint;
    [SerializeField] private Material _ropeMaterial;
    [SerializeField, Min(0.01f)] private float _ropeWidth = 0.055f;
    [SerializeField, Min(0f)] private float _ropeWobbleAmplitude = 1.1f;
    [SerializeField, Min(0.01f)] private float _ropeWobbleDuration = 0.38f;

    private LineRenderer _rope;
    /// <summary>
    /// One point at the rover end, one at the hook end and 31 sway points between them.
    /// </summary>
    private const int RopePointCount = 33;
    private readonly System.Random _ropeRandom = new System.Random();
    private Vector3[] _ropePoints;
    /// <summary>
    /// Chosen per launch from the range 0 to 256, so each throw samples a different part of the
    /// Perlin noise.
    /// </summary>
    private Vector2 _ropeNoiseSeed;
    /// <summary>
    /// The view rotation at launch fixes the sway axes for the whole throw, so the rope does not
    /// swing with later aiming.
    /// </summary>
    private Quaternion _ropeLaunchView;
    private float _ropeLaunchTime;
    private InputAction _fire;
    private HookState _state;
    /// <summary>
    /// The simulated world pose of the hook, advanced in FixedUpdate and applied to the transform
    /// in LateUpdate.
    /// </summary>
    private Vector3 _position;
    private Vector3 _direction;
    private Quaternion _rotation;
    /// <summary>
    /// The rest pose is in mount-local space and is read once in Awake.
    /// </summary>
    private Vector3 _restPosition;
    private Quaternion _restRotation;
    private float _travelled;
    private Rigidbody _cargo;
    /// <summary>
    /// Keeps the held cargo's own useGravity setting so that ReleaseCargo can put it back.
    /// </summary>
    private bool _cargoGravity;
    /// <summary>
    /// The offset of the cargo from the hook when it was grabbed; Return keeps the cargo trailing
    /// at this same offset.
    /// </summary>
    private Vector3 _cargoOffset;
    private Rigidbody _rover;
    private RoverCargoBed _cargoBed;
    private RoverAimController _aimController;
    private RoverInfoPanel _infoPanel;
    private Rigidbody _mountBody;
    /// <summary>
    /// Bodies whose colliders are currently set to ignore the hook colliders.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<Rigidbody> _ignoredHookCargo = new System.Collections.Generic.HashSet<Rigidbody>();
    /// <summary>
    /// A scratch list that exists because _ignoredHookCargo cannot be changed while it is being
    /// iterated.
    /// </summary>
    private readonly System.Collections.Generic.List<Rigidbody> _restoreHookCargo = new System.Collections.Generic.List<Rigidbody>();
    private readonly System.Collections.Generic.List<Rigidbody> _loadedCargo = new System.Collections.Generic.List<Rigidbody>();
    private Collider[] _hookColliders;
    private Vector3 _mountRoverLocalPosition;
    /// <summary>
    /// The physics rotation of the mount body relative to the rover, which the visual rotation of
    /// the following field eases toward.
    /// </summary>
    private Quaternion _mountPhysicsLocalRotation;
    private Quaternion _mountVisualLocalRotation;
    private Quaternion _visualRotation;
    /// <summary>
    /// Applied after LookRotation, so the hook model's local up axis points along the given
    /// direction.
    /// </summary>
    private static readonly Quaternion HookAxisCorrection = Quaternion.Euler(90f, 0f, 0f);

    public bool IsBusy => _state != HookState.Ready;
    /// <summary>
    /// Reads the mount transform, which LateUpdate sets, so it reflects the visual pose rather than
    /// the physics pose.
    /// </summary>
    public Vector3 MountPosition => _mount.TransformPoint(_restPosition);
    // The mount visual is corrected in LateUpdate, after physics. Use this
    // physics-step pose for anything that must not inherit that visual lag.
    public Vector3 StableMountPosition => transform.TransformPoint(_mountRoverLocalPosition);

    private void Awake()
    {
        // Passing true makes a missing action throw here instead of failing later.
        _fire = _input.actions.FindAction("Rover/Fire", true);
        _rover = GetComponent<Rigidbody>();
        _cargoBed = GetComponent<RoverCargoBed>();
        _aimController = GetComponentInChildren<RoverAimController>();
        _infoPanel = GetComponentInChildren<RoverInfoPanel>();
        _mountBody = _mount.GetComponent<Rigidbody>();
        _hookColliders = _mount.GetComponentsInChildren<Collider>(true);
        // The offset of the mount from the rover is captured once; LateUpdate and RestoreMountPose
        // reuse it to hold the mount fixed relative to the rover.
        _mountRoverLocalPosition = transform.InverseTransformPoint(_mount.position);
        _mountVisualLocalRotation = Quaternion.Inverse(transform.rotation) * _mount.rotation;
        _restPosition = _hook.localPosition;
        _restRotation = _hook.localRotation;
        _visualRotation = _hook.rotation;
        CacheMountPhysicsPose();
        CreateRope();
        PlayAnimation("Hook_Idle");
    }

    private void Update()
    {
        // Refreshed before LateUpdate eases the visual rotation toward it.
        CacheMountPhysicsPose();
        // A mouse press is ignored while the info panel captures the mouse; presses from other
        // devices still fire.
        if (_fire.enabled &&
            _fire.WasPressedThisFrame() &&
            !IsBusy &&
            !(_infoPanel != null && _infoPanel.CapturesMouse && _fire.activeControl?.device is Mouse))
        {
            Launch();
        }

        // Holding cargo requires holding fire, so releasing the button drops the cargo without
        // delivering it.
        if (_cargo != null && (!_fire.enabled || !_fire.IsPressed()))
        {
            ReleaseCargo(false);
        }
    }

    private void Launch()
    {
        _position = MountPosition;
        // Aims along the view for the range plus the view-to-mount distance; with the view 3 units
        // from the mount and a range of 25, the far point lies 28 units ahead.
        Vector3 aim = _view.position + _view.forward * (_range + Vector3.Distance(_view.position, _position));
        // A sphere cast from the view, skipping the rover itself, pulls the aim point in to the
        // first surface, so the hook path from the mount converges on what the view is centred on.
        if (FindHit(_view.position, _view.forward, Vector3.Distance(_view.position, aim), out RaycastHit target, true)) aim = target.point;
        _direction = (aim - _position).normalized;
        _rotation = GetHookRotation(_direction);
        _ropeLaunchView = _view.rotation;
        _ropeNoiseSeed = new Vector2((float)_ropeRandom.NextDouble() * 256f,
                                    (float)_ropeRandom.NextDouble() * 256f);
        // The start time from which DrawRope fades the wobble.
        _ropeLaunchTime = Time.time;
        _travelled = 0f;
        _state = HookState.Flying;
        PlayAnimation("Hook_Idle");
    }

    private void FixedUpdate()
    {
        // Runs on every physics step, even while the hook is Ready, so bed cargo keeps ignoring
        // the hook.
        UpdateBedCargoCollisions();

        if (_state == HookState.Flying)
        {
            Fly();
        }
        else if (_state == HookState.Returning)
        {
            Return();
        }
    }

    private void Fly()
    {
        // The step is cut to the remaining range; at 60 units/s and a 0.02 s step it is 1.2, but
        // with 24.5 of 25 already travelled it is 0.5.
        float step = Mathf.Min(_flightSpeed * Time.fixedDeltaTime, _range - _travelled);
        bool hitSomething = FindHit(_position, _direction, step, out RaycastHit hit);
        // The search for nearby cargo stops at an obstacle, so cargo behind a wall is not grabbed.
        float reachable = hitSomething ? Mathf.Min(step, hit.distance) : step;

        // Check along the whole segment, so a fast-moving hook cannot step over
        // a small package between physics updates.
        if (_fire.IsPressed() && FindNearbyCargo(reachable, out Rigidbody nearby, out float nearbyDistance))
        {
            // The hook jumps to the point along the path nearest the cargo and turns back at once.
            _position += _direction * nearbyDistance;
            GrabCargo(nearby);
            _state = HookState.Returning;
        }
        else if (hitSomething)
        {
            // Stops 0.02 short of the surface, clamped so it never moves backward.
            _position += _direction * Mathf.Max(0f, hit.distance - 0.02f);
            Rigidbody body = hit.rigidbody;
            // Any hit ends the flight; the body is grabbed only if it is non-kinematic, tagged as
            // cargo and fire is held.
            if (body != null && !body.isKinematic && HasCargoTag(hit.collider.transform) && _fire.IsPressed())
                GrabCargo(body);
            _state = HookState.Returning;
        }
        else
        {
            _position += _direction * step;
            // Only free steps count toward the range, because a hit always ends the flight.
            _travelled += step;
            if (_travelled >= _range) _state = HookState.Returning;
        }
    }

    /// <summary>
    /// Sweeps a capsule along the step segment and picks the reachable tagged cargo with the
    /// smallest distance along the path; cargo that is kinematic, part of the rover or already in
    /// the bed is skipped.
    /// </summary>
    private bool FindNearbyCargo(float distance, out Rigidbody cargo, out float alongPath)
    {
        cargo = null;
        alongPath = float.PositiveInfinity;
        Collider[] colliders = Physics.OverlapCapsule(
            _position,
            _position + _direction * distance,
            _cargoGrabRadius,
            _hitMask,
            QueryTriggerInteraction.Ignore);

        foreach (Collider nearby in colliders)
        {
            Rigidbody body = nearby.attachedRigidbody;
            if (body == null || body.isKinematic || nearby.transform.IsChildOf(transform) ||
                !HasCargoTag(nearby.transform) || IsCargoInBed(body))
                continue;

            // A target counts as visible if it is almost touching the hook, if nothing blocks the
            // line to it, or if the first blocker is the cargo itself.
            Vector3 toTarget = nearby.ClosestPoint(_position) - _position;
            if (toTarget.sqrMagnitude <= 0.001f ||
                !FindHit(_position, toTarget.normalized, toTarget.magnitude, out RaycastHit blocker) ||
                blocker.rigidbody == body)
            {
                // Projects onto the flight direction, clamped so the hook never moves backward or
                // past the reachable distance; cargo slightly behind the hook gives 0.
                float along = Mathf.Clamp(Vector3.Dot(toTarget, _direction), 0f, distance);
                if (along < alongPath)
                {
                    cargo = body;
                    alongPath = along;
                }
            }
        }
        return cargo != null;
    }

    /// <summary>
    /// Returns the nearest sphere-cast hit, skipping the hook mount, the held cargo, cargo in the
    /// bed and, if requested, the rover.
    /// </summary>
    private bool FindHit(Vector3 origin, Vector3 direction, float distance,
                         out RaycastHit closest, bool ignoreRover = false)
    {
        closest = default;
        float closestDistance = float.PositiveInfinity;
        RaycastHit[] hits = Physics.SphereCastAll(
            origin,
            _hitRadius,
            direction,
            distance,
            _hitMask,
            QueryTriggerInteraction.Ignore);

        foreach (RaycastHit hit in hits)
        {
            if (hit.transform.IsChildOf(_mount)) continue;
            if (ignoreRover && hit.transform.IsChildOf(transform)) continue;
            if (_cargo != null && hit.rigidbody == _cargo) continue;
            if (hit.rigidbody != null && HasCargoTag(hit.collider.transform) && IsCargoInBed(hit.rigidbody))
                continue;

            if (hit.distance < closestDistance)
            {
                closestDistance = hit.distance;
                closest = hit;
            }
        }

        // The distance still being infinite means every hit was filtered out.
        return !float.IsPositiveInfinity(closestDistance);
    }

    public bool HasCargoTag(Transform target)
    {
        return _cargoBed.HasCargoTag(target);
    }

    public bool IsCargoInBed(Rigidbody body)
    {
        // The held cargo never counts as in the bed, so UpdateBedCargoCollisions keeps its
        // collisions ignored while it is held.
        return body != _cargo && _cargoBed.Contains(body);
    }

    private void GrabCargo(Rigidbody body)
    {
        // When the bed reports no space, nothing is grabbed and the hook returns empty.
        if (!_cargoBed.HasSpace(1)) return;
        _cargo = body;
        _cargoGravity = body.useGravity;
        _cargoOffset = body.position - _position;
        // Gravity and the existing motion are cleared so that only the velocity Return sets moves
        // the cargo.
        body.useGravity = false;
        body.linearVelocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        SetHookCargoCollision(body, true);
        PlayAnimation("Drag");
    }

    private void Return()
    {
        // Targets the physics pose of the mount body rather than its eased visual transform,
        // scaling the rest offset by hand because a Rigidbody pose carries no scale.
        Vector3 mountPos = _mountBody != null
            ? _mountBody.position + _mountBody.rotation * Vector3.Scale(_restPosition, _mount.lossyScale)
            : MountPosition;
        Vector3 toMount = _position - mountPos;
        // The hook keeps pointing away from the mount; very short vectors are skipped to avoid an
        // unstable direction.
        if (toMount.sqrMagnitude > 0.001f) _rotation = GetHookRotation(toMount.normalized);
        float step = _returnSpeed * Time.fixedDeltaTime;
        Vector3 next = Vector3.MoveTowards(_position, mountPos, step);
        if (_cargo != null)
        {
            // Clamped to one step, so cargo that lagged behind cannot move faster than the hook.
            Vector3 delta = Vector3.ClampMagnitude(next + _cargoOffset - _cargo.position, step);
            if (FindCargoObstruction(delta, out RaycastHit obstruction))
            {
                // A blocked cargo is dropped, and it counts as delivered only when the obstacle is
                // a body the bed already contains.
                ReleaseCargo(_cargoBed.Contains(obstruction.rigidbody));
            }
            else
            {
                // Moves the cargo by exactly delta over the next step; for example, 0.8 units over
                // 0.02 s gives 40 units/s.
                _cargo.linearVelocity = delta / Time.fixedDeltaTime;
            }
        }
        _position = next;
        if (Vector3.Distance(_position, mountPos) <= 0.05f)
        {
            if (_cargo != null)
                ReleaseCargo(Vector3.Distance(_cargo.position, mountPos + _cargoOffset) <= _cargoGrabRadius);

            _state = HookState.Ready;
            _hook.localPosition = _restPosition;
            _hook.localRotation = _restRotation;
        }
    }

    /// <summary>
    /// Sweeps the held cargo's rigidbody along delta and reports the nearest hit outside the rover
    /// hierarchy; a zero move never counts as obstructed.
    /// </summary>
    private bool FindCargoObstruction(Vector3 delta, out RaycastHit closest)
    {
        closest = default;
        float distance = delta.magnitude;
        if (distance <= Mathf.Epsilon)
            return false;

        float closestDistance = float.PositiveInfinity;
        RaycastHit[] hits = _cargo.SweepTestAll(
            delta / distance,
            distance,
            QueryTriggerInteraction.Ignore);
        foreach (RaycastHit hit in hits)
        {
            if (hit.transform.IsChildOf(transform) || hit.distance >= closestDistance)
                continue;
            closest = hit;
            closestDistance = hit.distance;
        }
        return closest.collider != null;
    }

    private Quaternion GetHookRotation(Vector3 direction)
    {
        // When the direction is within about 8 degrees of vertical, forward is used as the up
        // hint, because LookRotation is ill-defined when the up hint is parallel to the direction.
        Vector3 up = Mathf.Abs(Vector3.Dot(direction, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
        return Quaternion.LookRotation(direction, up) * HookAxisCorrection;
    }

    private void ReleaseCargo(bool delivered)
    {
        // Returns early when nothing is held, so OnDisable and repeated releases do nothing.
        if (_cargo == null) return;

        // After a successful load the bed's state stands; otherwise collisions and velocity are
        // set by whether the bed holds the cargo.
        if (!delivered || !_cargoBed.TryLoad(new[] { _cargo }))
        {
            bool loaded = _cargoBed.Contains(_cargo);
            SetHookCargoCollision(_cargo, loaded);
            // Loaded cargo takes the rover's velocity at its position so it does not slide in the
            // moving bed.
            _cargo.linearVelocity = loaded ? _rover.GetPointVelocity(_cargo.position) : Vector3.zero;
            _cargo.angularVelocity = Vector3.zero;
        }
        _cargo.useGravity = _cargoGravity;
        _cargo.WakeUp();
        _cargo = null;
        PlayAnimation("Drop");
    }

    private void LateUpdate()
    {
        if (_mountBody != null)
        {
            // Eases at a frame-rate-independent rate; at 60 fps the blend factor 1 −
            // e^(−20·0.0167) is about 0.28 per frame.
            _mountVisualLocalRotation = Quaternion.Slerp(
                _mountVisualLocalRotation,
                _mountPhysicsLocalRotation,
                1f - Mathf.Exp(-20f * Time.deltaTime));
            _mount.SetPositionAndRotation(
                transform.TransformPoint(_mountRoverLocalPosition),
                transform.rotation * _mountVisualLocalRotation);
        }

        if (IsBusy)
        {
            _hook.SetPositionAndRotation(_position, _rotation);
        }
        else
        {
            _hook.localPosition = _restPosition;
            // At rest while aiming, the hook turns from last frame's rotation toward the aim
            // direction by at most HookTurnSpeed × deltaTime degrees.
            if (_aimController != null && _aimController.IsAiming)
                _hook.rotation = Quaternion.RotateTowards(
                    _visualRotation,
                    GetHookRotation(_aimController.AimDirection),
                    _aimController.HookTurnSpeed * Time.deltaTime);
            else
                _hook.localRotation = _restRotation;
        }
        _visualRotation = _hook.rotation;
        DrawRope();

        // Skipping frames mid-crossfade keeps the checks below from firing again before the new
        // state starts.
        if (_animator == null || _animator.IsInTransition(0)) return;

        AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
        // When Drag finishes it goes to Hook_Grab_Idle if cargo is still held and to Drop
        // otherwise; a finished Drop goes to Hook_Idle.
        if (state.normalizedTime >= 1f && state.IsName("Drag"))
        {
            PlayAnimation(_cargo != null ? "Hook_Grab_Idle" : "Drop");
        }
        else if (state.normalizedTime >= 1f && state.IsName("Drop"))
        {
            PlayAnimation("Hook_Idle");
        }
    }

    private void CreateRope()
    {
        // Without a material no rope is made, and DrawRope returns early on the null renderer.
        if (_ropeMaterial == null) return;
        var ropeObject = new GameObject("Hook Rope");
        ropeObject.layer = gameObject.layer;
        ropeObject.transform.SetParent(transform, false);
        _rope = ropeObject.AddComponent<LineRenderer>();
        _rope.enabled = false;
        _rope.useWorldSpace = true;
        _rope.sharedMaterial = _ropeMaterial;
        _rope.widthMultiplier = _ropeWidth;
        _rope.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _rope.receiveShadows = false;
        // The point buffer is allocated once and reused on every frame.
        _ropePoints = new Vector3[RopePointCount];
    }

    private void DrawRope()
    {
        if (_rope == null) return;
        _rope.enabled = IsBusy;
        if (!IsBusy) return;

        Vector3 roverPoint = _roverRopePoint != null ? _roverRopePoint.position : MountPosition;
        Vector3 hookPoint = _hookRopePoint != null ? _hookRopePoint.position : _hook.position;
        Vector3 span = hookPoint - roverPoint;
        // Progress runs from 0 to 1 over the wobble duration; with an amplitude of 1.1, a span of
        // 2 and progress 0.5, the result is 1.1 × 0.5 × 0.5 = 0.275.
        float progress = Mathf.Clamp01((Time.time - _ropeLaunchTime) / _ropeWobbleDuration);
        float amplitude = _ropeWobbleAmplitude * Mathf.Clamp01(span.magnitude / 4f) *
            Mathf.SmoothStep(1f, 0f, progress);
        // Once the wobble has faded, the rope is drawn as a straight two-point line.
        if (amplitude <= 0f)
        {
            _rope.positionCount = 2;
            _rope.SetPosition(0, roverPoint);
            _rope.SetPosition(1, hookPoint);
            return;
        }

        // The launch view's right and up axes are projected perpendicular to the rope, so the sway
        // stays sideways to it.
        Vector3 x = Vector3.ProjectOnPlane(_ropeLaunchView * Vector3.right, span);
        Vector3 y = Vector3.ProjectOnPlane(_ropeLaunchView * Vector3.up, span);
        // Shifting the noise input by the remaining time animates the wobble as it fades.
        float remaining = 1f - progress;
        _rope.positionCount = RopePointCount;
        _ropePoints[0] = roverPoint;
        for (int segment = 1; segment < RopePointCount - 1; segment++)
        {
            float t = (float)segment / (RopePointCount - 1);
            float horizontal = Mathf.PerlinNoise(3.2f * t + 1.7f * remaining,
                                                 _ropeNoiseSeed.x) * 2f - 1f;
            float vertical = Mathf.PerlinNoise(2.1f * t + 1.1f * remaining,
                                               _ropeNoiseSeed.y) * 2f - 1f;
            // Zero at both anchors keeps continuity while the aim also swings.
            float envelope = Mathf.Sin(Mathf.PI * t) * Mathf.Lerp(1.4f, 0.4f, t);
            // Vertical sway is damped to 0.55 of the horizontal sway, and the envelope makes it
            // larger near the rover than near the hook.
            Vector3 sway = x * horizontal + y * (0.55f * vertical);
            _ropePoints[segment] = roverPoint + span * t + sway * (envelope * amplitude);
        }
        _ropePoints[RopePointCount - 1] = hookPoint;
        _rope.SetPositions(_ropePoints);
    }

    private void PlayAnimation(string state)
    {
        // Cross-fades over 0.08 s on layer 0 and does nothing when no animator is assigned.
        if (_animator != null) _animator.CrossFadeInFixedTime(state, 0.08f, 0);
    }

    private void CacheMountPhysicsPose()
    {
        if (_mountBody == null) return;
        // The mount's rotation relative to the rover rigidbody, read from the physics bodies.
        _mountPhysicsLocalRotation = Quaternion.Inverse(_rover.rotation) * _mountBody.rotation;
    }

    /// <summary>
    /// Snaps the mount transform and body to the pose relative to the rover, matches the rover's
    /// motion and clears the visual easing so no lag remains.
    /// </summary>
    internal void RestoreMountPose()
    {
        if (_mountBody == null) return;
        Vector3 position = _rover.position +
            _rover.rotation * Vector3.Scale(_mountRoverLocalPosition, transform.lossyScale);
        Quaternion rotation = _rover.rotation * _mountPhysicsLocalRotation;
        _mount.SetPositionAndRotation(position, rotation);
        _mountBody.position = position;
        _mountBody.rotation = rotation;
        _mountBody.linearVelocity = _rover.GetPointVelocity(_mountBody.worldCenterOfMass);
        _mountBody.angularVelocity = _rover.angularVelocity;
        _mountVisualLocalRotation = _mountPhysicsLocalRotation;
    }

    private void SetHookCargoCollision(Rigidbody cargo, bool ignore)
    {
        if (cargo == null || _hookColliders == null) return;
        // The set mirrors the state passed to IgnoreCollision, so later passes know which bodies
        // to restore.
        if (ignore) _ignoredHookCargo.Add(cargo);
        else _ignoredHookCargo.Remove(cargo);
        Collider[] cargoColliders = cargo.GetComponentsInChildren<Collider>(true);
        // Toggles collision for every pair of a hook collider and a cargo collider, inactive ones
        // included.
        foreach (Collider hookCollider in _hookColliders)
        foreach (Collider cargoCollider in cargoColliders)
        { if (hookCollider != null && cargoCollider != null) Physics.IgnoreCollision(hookCollider, cargoCollider, ignore); }
    }

    private void UpdateBedCargoCollisions()
    {
        // Newly loaded bed cargo starts ignoring the hook.
        _cargoBed.CollectLoaded(_loadedCargo);
        foreach (Rigidbody body in _loadedCargo)
            if (!_ignoredHookCargo.Contains(body)) SetHookCargoCollision(body, true);

        _restoreHookCargo.Clear();
        // Bodies that were destroyed, or that are neither held nor in the bed, are collected first
        // and restored afterwards because the set cannot change during iteration.
        foreach (Rigidbody body in _ignoredHookCargo)
            if (body == null || (body != _cargo && !IsCargoInBed(body)))
                _restoreHookCargo.Add(body);
        foreach (Rigidbody body in _restoreHookCargo)
        {
            if (body != null) SetHookCargoCollision(body, false);
            else _ignoredHookCargo.Remove(body);
        }
    }

    private void OnDisable()
    {
        // Return the held package with its physical state restored.
        ReleaseCargo(false);
        // Resetting the state after the release keeps the rope hidden and the hook at rest once
        // the component is re-enabled.
        _state = HookState.Ready;
        if (_rope != null) _rope.enabled = false;
        if (_hook != null)
        {
            _hook.localPosition = _restPosition;
            _hook.localRotation = _restRotation;
        }
    }

    private void OnDestroy()
    {
        // The rope object was created at runtime, so it is destroyed along with the component.
        if (_rope != null) Destroy(_rope.gameObject);
    }
}
