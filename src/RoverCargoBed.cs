/*
 * Packs tagged cargo rigidbodies into fixed slots on a rover's bed. Loaded cargo is found with a
 * physics box overlap that matches the bed area in the rover's frame, keeping only tagged,
 * non-kinematic bodies whose centre of mass lies inside. TryLoad merges that set with the incoming
 * bodies and refuses if the total exceeds Capacity. Otherwise it teleports every piece, in list
 * order, into a slot with the rover's velocity. It records the tops of the first two pieces so the
 * two stacked slots rest on them.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody))]
public sealed class RoverCargoBed : MonoBehaviour
{
    [Tooltip("Six floor slots, then two stacked above the first two. Stacked height follows the package below.")]
    [SerializeField] private Vector3[] _slots =
    {
        new(-.49f, .755f, -1.16f), new(.49f, .755f, -1.16f),
        new(-.49f, .755f, -1.97f), new(.49f, .755f, -1.97f),
        new(-.49f, .755f, -.35f), new(.49f, .755f, -.35f),
        new(-.49f, 1.75f, -1.16f), new(.49f, 1.75f, -1.16f)
    };
    [SerializeField] private string _cargoTag = "Cargo";
    [SerializeField] private Bounds _area = new(
        new Vector3(0f, 2.05f, -1.16f), new Vector3(2.12f, 2.74f, 2.5f));
	private static readonly Quaternion UprightBlock =
        Quaternion.AngleAxis(90f, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.forward);
	private const int LowerSlotCount = 6;
	private const float Clearance = .025f;
    private Rigidbody _rover;
    private readonly List<Rigidbody> _packing = new();
    /// <summary>
    /// Holds the top heights of the pieces in slots 0 and 1. Place writes them during TryLoad, and
    /// they are read back as the y of slots 6 and 7.
    /// </summary>
    private readonly float[] _supportHeight = new float[2];
    /// <summary>
    /// At most eight: six floor slots plus one stacked slot per support height, or fewer if _slots
    /// is shorter.
    /// </summary>
    private int Capacity => Mathf.Min(_slots.Length, LowerSlotCount + _supportHeight.Length);

    private void Awake() => _rover = GetComponent<Rigidbody>();

    public bool HasCargoTag(Transform target)
    {
        // Walks up through the parents, so a collider on an untagged child of a tagged root still
        // counts.
        for (var t = target; t != null; t = t.parent)
        {
            if (t.CompareTag(_cargoTag)) return true;
        }
        return false;
    }

    public bool Contains(Rigidbody body)
    {
        // Only pieces physically inside the visible bed count as cargo.
        if (body == null || !body.gameObject.activeInHierarchy) return false;
        // Undoes the rover's rotation and then its per-axis scale, so the centre of mass can be
        // compared with _area, which is in unscaled local units.
        var local = Quaternion.Inverse(_rover.rotation) *
            (body.worldCenterOfMass - _rover.position);
        var scale = transform.lossyScale;
        return _area.Contains(new Vector3(
            local.x / scale.x, local.y / scale.y, local.z / scale.z));
    }

    public void CollectLoaded(List<Rigidbody> loaded)
    {
        loaded.Clear();
        var scale = transform.lossyScale;
        // The box is _area carried into world space with the same rotation and scale. Contains
        // then still rejects bodies whose collider touches the box but whose centre of mass is
        // outside it.
        var center = _rover.position + _rover.rotation *
            Vector3.Scale(_area.center, scale);
        var extents = Vector3.Scale(_area.extents, scale);
        foreach (var collider in Physics.OverlapBox(
            center, extents, _rover.rotation, ~0,
            QueryTriggerInteraction.Ignore))
        {
            var body = collider.attachedRigidbody;
            if (body && !body.isKinematic &&
                HasCargoTag(collider.transform) &&
                Contains(body) && !loaded.Contains(body)) loaded.Add(body);
        }
    }

    public bool HasSpace(int count)
    {
        // _packing is shared scratch for HasSpace and TryLoad, so its contents only hold right
        // after CollectLoaded.
        CollectLoaded(_packing);
        return _packing.Count + count <= Capacity;
    }

    public bool TryLoad(IReadOnlyList<Rigidbody> incoming)
    {
        CollectLoaded(_packing);
        foreach (var body in incoming)
        {
            // Incoming bodies already on the bed are not counted twice.
            if (!_packing.Contains(body)) _packing.Add(body);
        }

        if (_packing.Count > Capacity)
        {
            return false;
        }

        // Slots are refilled in list order, so cargo already loaded may move to a different slot.
        // Index 6 reads the height written when index 0 was placed earlier in this same loop.
        for (var i = 0; i < _packing.Count; i++)
        {
            var slot = _slots[i];
            if (i >= LowerSlotCount) slot.y = _supportHeight[i - LowerSlotCount];
            var top = Place(_packing[i], slot);
            if (i < _supportHeight.Length) _supportHeight[i] = top;
        }
        return true;
    }

    private float Place(Rigidbody body, Vector3 slot)
    {
        Bounds bounds;
        if (body.TryGetComponent(out BoxCollider box))
        {
            bounds = new Bounds(box.center, box.size);
        }
        else
        {
            bounds = CargoBody.CalculateLocalBounds(body.transform);
        }
        // Parallelogram blocks are stood upright before placement.
        var rotation = body.TryGetComponent(out Item item) &&
            item.Type == ItemType.ParallelogramCargo ? UprightBlock : Quaternion.identity;

        var scale = body.transform.lossyScale;
        var extents = Vector3.Scale(bounds.extents, scale);
        var orientation = Quaternion.Inverse(rotation) * Vector3.up;
        // This is the half height along the rover's up axis: up is expressed in the body's frame,
        // and the absolute components are weighted by the extents. Example: extents (0.3, 0.2,
        // 0.4) unrotated give 0.2. If the rotation turns body x to up, the result is 0.3.
        var halfHeight = Mathf.Abs(orientation.x) * extents.x +
            Mathf.Abs(orientation.y) * extents.y +
            Mathf.Abs(orientation.z) * extents.z;
        var localCenter = rotation * Vector3.Scale(bounds.center, scale);
        // The slot is scaled to world units and raised so the piece's bottom sits Clearance above
        // it. The rotated bounds centre is then subtracted, so the bounds rather than the pivot
        // land on the slot.
        var target = Vector3.Scale(slot, transform.lossyScale) +
            Vector3.up * (halfHeight + Clearance) - localCenter;
        var destination = _rover.position + _rover.rotation * target;
        body.position = destination;
        body.rotation = _rover.rotation * rotation;
        body.linearVelocity = _rover.GetPointVelocity(destination);
        body.angularVelocity = _rover.angularVelocity;
        body.WakeUp();
        // Returns the piece's top in the bed's unscaled units plus another Clearance. Example:
        // slot y 0.755, halfHeight 0.4 and scale 1 give 0.755 + 0.825 = 1.58.
        return slot.y + (2f * halfHeight + Clearance) / transform.lossyScale.y;
    }

    private void OnDrawGizmosSelected()
    {
        var previous = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(_area.center, _area.size);
        for (var i = 0; i < _slots.Length; i++)
        {
            Gizmos.color = i < LowerSlotCount ? Color.cyan : Color.yellow;
            Gizmos.DrawWireSphere(_slots[i], .08f);
        }
        Gizmos.matrix = previous;
    }
}
