/*
 * Models radiation as rings on the horizontal XZ plane around the corner of a map mesh's bounds
 * that lies on the side of _helios. Awake fixes the radii from the _helios and _photon positions.
 * Positions are then classed as High, Medium, Low or Normal by squared distance, and each band
 * gives a reading value that falls with distance.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class RadiationZone : MonoBehaviour
{
    [SerializeField] private MeshCollider _map;
    [SerializeField] private Transform _helios;
    [SerializeField] private Transform _photon;
    [SerializeField, Range(0, 1)] private float _highReach = 0.7f;
    [SerializeField, Min(0)] private float _photonCoverage = 70f;
    [SerializeField, Min(0)] private float _lowBandWidth = 110f;

    private Vector2 _center;
    private float _highRadius;
    private float _mediumRadius;
    private float _lowRadius;

    private void Awake()
    {
        var bounds = _map.bounds;
        var helios = Horizontal(_helios.position);
        var photon = Horizontal(_photon.position);

        // Each axis picks the bounds edge on the side of _helios, and helios.y holds the world z;
        // for example, a helios x below the center x takes min x.
        _center = new Vector2(
            helios.x <= bounds.center.x ? bounds.min.x : bounds.max.x,
            helios.y <= bounds.center.z ? bounds.min.z : bounds.max.z);

        // With _highReach at 0.7, the inner edge sits 70% of the way from _helios toward _photon,
        // and its distance is measured from the corner.
        _highRadius = Vector2.Distance(_center, Vector2.Lerp(helios, photon, _highReach));
        _mediumRadius = Vector2.Distance(_center, photon) + _photonCoverage;
        _lowRadius = _mediumRadius + _lowBandWidth;
    }

    internal RadiationLevel GetLevel(Vector3 position) => GetLevel((Horizontal(position) - _center).sqrMagnitude);

    internal (RadiationLevel level, float value) GetReading(Vector3 position)
    {
        var offset = Horizontal(position) - _center;
        var distanceSquared = offset.sqrMagnitude;
        var level = GetLevel(distanceSquared);
        var distance = Mathf.Sqrt(distanceSquared);

        // Each band falls linearly from its inner to its outer edge: High from 25 to 5, Medium
        // from 5 to 1, Low from 1 to 0.2, and 0.2 otherwise.
        var value = level switch
        {
            RadiationLevel.High => Mathf.Lerp(25f, 5f, Mathf.InverseLerp(0f, _highRadius, distance)),
            RadiationLevel.Medium => Mathf.Lerp(5f, 1f, Mathf.InverseLerp(_highRadius, _mediumRadius, distance)),
            RadiationLevel.Low => Mathf.Lerp(1f, 0.2f, Mathf.InverseLerp(_mediumRadius, _lowRadius, distance)),
            _ => 0.2f
        };

        return (level, value);
    }

    private RadiationLevel GetLevel(float distanceSquared)
    {
        // A disabled or inactive zone reports Normal everywhere.
        if (!isActiveAndEnabled)
            return RadiationLevel.Normal;

        if (distanceSquared <= _highRadius * _highRadius)
            return RadiationLevel.High;

        if (distanceSquared <= _mediumRadius * _mediumRadius)
            return RadiationLevel.Medium;

        return distanceSquared <= _lowRadius * _lowRadius ? RadiationLevel.Low : RadiationLevel.Normal;
    }

    private static Vector2 Horizontal(Vector3 position) => new(position.x, position.z);
}
