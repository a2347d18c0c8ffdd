/*
 * Tracks a rover's oxygen as seconds of travel. It drains only while the rigidbody moves above a
 * speed threshold and refills inside refill zones or active home and pickup triggers. Each physics
 * step takes exactly one path: refill, advance the suffocation timer once empty, or drain. Once
 * HasSuffocated is true, nothing changes until RestoreOxygen resets the values. The remaining
 * fraction is written to a renderer's shader property through a property block, but only when it
 * changes.
 */
using UnityEngine;

// Keeps enough oxygen for only a few minutes of deliberate driving.
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public sealed class RoverOxygen : MonoBehaviour
{
    /// <summary>
    /// Equals 0.25 squared, a threshold of 0.25 units per second. It is compared with sqrMagnitude
    /// so no square root is needed.
    /// </summary>
    private const float MinimumTravelSpeedSquared = 0.0625f;
    private const float SuffocationDuration = 10f;
    /// <summary>
    /// IsLow holds below 20% of capacity, which is 60 s with the default 300.
    /// </summary>
    private const double LowOxygenFraction = 0.2;

    [SerializeField]
    private Renderer _oxygenRenderer;

    [SerializeField]
    [Min(1f)]
    private float _capacitySeconds = 300f;

    [SerializeField]
    [Min(0.1f)]
    private float _refillDurationSeconds = 10f;

    [SerializeField]
    [Min(0.1f)]
    private float _refillRadius = 6f;

    /// <summary>
    /// Reused buffer for the overlap query. It has 32 slots before the allocating fallback is
    /// needed.
    /// </summary>
    private readonly Collider[] _nearbyColliders = new Collider[32];

    private Rigidbody _body;
    private MaterialPropertyBlock _indicatorProperties;
    private static readonly int FillAmountId = Shader.PropertyToID("_FillAmount");
    private float _displayedFill = -1f;
    private double _secondsRemaining;
    private double _suffocationElapsed;

    public float SecondsRemaining => (float)_secondsRemaining;
    public bool IsLow => _secondsRemaining < _capacitySeconds * LowOxygenFraction;
    public float SuffocationElapsed => (float)_suffocationElapsed;
    public bool HasSuffocated => SuffocationElapsed >= SuffocationDuration;

    /// <summary>
    /// Clamps oxygen to 0..capacity. A suffocation time is kept only when oxygen is zero, and is
    /// clamped to 10 s, so passing 10 restores a suffocated state.
    /// </summary>
    public void RestoreOxygen(float seconds, float suffocationElapsed = 0f)
    {
        _secondsRemaining = Mathf.Clamp(seconds, 0f, _capacitySeconds);
        _suffocationElapsed = _secondsRemaining > 0d
            ? 0f
            : Mathf.Clamp(suffocationElapsed, 0f, SuffocationDuration);
        UpdateIndicator();
    }

    private void Awake()
    {
        _body = GetComponent<Rigidbody>();
        _indicatorProperties = new MaterialPropertyBlock();
        _secondsRemaining = _capacitySeconds;
        UpdateIndicator();
    }

    private void FixedUpdate()
    {
        if (HasSuffocated)
            return;

        var moving = _body.linearVelocity.sqrMagnitude >= MinimumTravelSpeedSquared;
        // A still rover with a full tank skips the overlap query. A still rover that is not full
        // can still refill in a zone or keep suffocating when empty.
        if (!moving && _secondsRemaining >= _capacitySeconds)
            return;

        if (IsInRefillZone())
        {
            // With the defaults, 300 / 10 = 30 seconds of oxygen per second, so an empty tank
            // fills in 10 s.
            var refillPerSecond = (double)_capacitySeconds / _refillDurationSeconds;
            _secondsRemaining = System.Math.Min(
                _capacitySeconds,
                _secondsRemaining + Time.fixedDeltaTime * refillPerSecond);
            _suffocationElapsed = 0d;
        }
        else if (_secondsRemaining <= 0d)
        {
            _suffocationElapsed = System.Math.Min(
                SuffocationDuration,
                _suffocationElapsed + Time.fixedDeltaTime);
        }
        else if (moving)
        {
            _secondsRemaining = System.Math.Max(
                0d, _secondsRemaining - Time.fixedDeltaTime);
        }
    }

    private bool IsInRefillZone()
    {
        var center = _body.worldCenterOfMass;
        var colliders = _nearbyColliders;
        var found = Physics.OverlapSphereNonAlloc(
            center,
            _refillRadius,
            colliders,
            ~0,
            QueryTriggerInteraction.Collide);

        // A full buffer may mean more colliders exist, so the query is repeated with an allocating
        // call that returns all of them.
        if (found == colliders.Length)
        {
            colliders = Physics.OverlapSphere(
                center,
                _refillRadius,
                ~0,
                QueryTriggerInteraction.Collide);
            found = colliders.Length;
        }

        for (var i = 0; i < found; i++)
        {
            var collider = colliders[i];
            // A refill zone counts from any collider on it or its parents. Home and pickup points
            // count only as triggers on the collider's own object.
            var zone = collider.GetComponentInParent<OxygenRefillZone>();
            if (zone != null && zone.isActiveAndEnabled)
                return true;

            if (collider.isTrigger
                && ((collider.TryGetComponent<Home>(out var home) && home.isActiveAndEnabled)
                    || (collider.TryGetComponent<PickupPoint>(out var pickup)
                        && pickup.isActiveAndEnabled)))
                return true;
        }
        return false;
    }

    private void LateUpdate() => UpdateIndicator();

    private void UpdateIndicator()
    {
        // Compared exactly with the last written value. The initial -1 forces the first write.
        var fill = Mathf.Clamp01((float)(_secondsRemaining / _capacitySeconds));
        if (_oxygenRenderer == null || fill == _displayedFill)
            return;

        _oxygenRenderer.GetPropertyBlock(_indicatorProperties);
        _indicatorProperties.SetFloat(FillAmountId, fill);
        _oxygenRenderer.SetPropertyBlock(_indicatorProperties);
        _displayedFill = fill;
    }
}
