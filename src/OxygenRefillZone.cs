using UnityEngine;

/// <summary>
/// Marks a zone where the rover's oxygen refills: any collider on this object or under it counts
/// while the component is active and enabled.
/// </summary>
public class OxygenRefillZone : MonoBehaviour
{
}
