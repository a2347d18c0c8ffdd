/*
 * Gives a rigidbody object a BoxCollider when neither it nor any child has a collider. At wake it
 * fits the box to the combined bounds of all child renderers, measured in the root's local space.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public sealed class CargoBody : MonoBehaviour
{
    private void Awake()
    {
        if (GetComponentInChildren<Collider>() != null)
            return;

        var bounds = CalculateLocalBounds(transform);
        // A zero size covers the case of no renderers, where the default Bounds is returned
        // unchanged.
        if (bounds.size == Vector3.zero)
            return;

        var collider = gameObject.AddComponent<BoxCollider>();
        collider.center = bounds.center;
        collider.size = bounds.size;
    }

    internal static Bounds CalculateLocalBounds(Transform root)
    {
        var bounds = default(Bounds);
        var hasBounds = false;

        foreach (var renderer in root.GetComponentsInChildren<Renderer>())
        {
            var localToRoot = root.worldToLocalMatrix * renderer.localToWorldMatrix;
            var localBounds = renderer.localBounds;

            // Each of the 8 corners takes min or max per axis from bits 0, 1 and 2 of i; for
            // example, i = 5 picks max x, min y and max z.
            for (var i = 0; i < 8; i++)
            {
                var point = new Vector3(
                    (i & 1) == 0 ? localBounds.min.x : localBounds.max.x,
                    (i & 2) == 0 ? localBounds.min.y : localBounds.max.y,
                    (i & 4) == 0 ? localBounds.min.z : localBounds.max.z);
                var rootPoint = localToRoot.MultiplyPoint3x4(point);

                if (hasBounds)
                    bounds.Encapsulate(rootPoint);
                else
                {
                    bounds = new Bounds(rootPoint, Vector3.zero);
                    hasBounds = true;
                }
            }
        }

        return bounds;
    }
}
