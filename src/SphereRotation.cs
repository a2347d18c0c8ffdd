/*
 * Spins the object about a world-space axis at rotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class SphereRotation : MonoBehaviour
{
    [Header("Rotation Settings")]
    [SerializeField] private Vector3 axis = Vector3.up;
    [SerializeField] private float rotationSpeed = 5f;

    private void Update() => transform.Rotate(axis, rotationSpeed * Time.deltaTime, Space.World);
}
