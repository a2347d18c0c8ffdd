/*
 * Shifts and tilts a transform toward the mouse pointer, around the pose it had on Awake, to make
 * a parallax effect. Each LateUpdate maps the pointer into the range −1..1 on each axis and
 * offsets the start position and rotation by that amount. It then eases the transform toward that
 * target with smoothing that does not depend on frame rate. Without a mouse the pointer stays at
 * zero, so the transform eases back to its start pose.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Scripts.Menu
{
    public class CameraParallax : MonoBehaviour
    {
        [Header("Camera")]
        [SerializeField] private Transform target;

        [Header("Settings")]
        [SerializeField] private float positionAmount = 0.15f;
        [SerializeField] private float rotationAmount = 1.5f;
        [SerializeField] private float smoothSpeed = 5f;

        private Vector3 startPosition;
        private Quaternion startRotation;

        private void Awake()
        {
            if (target == null)
            {
                target = transform;
            }

            startPosition = target.localPosition;
            startRotation = target.localRotation;
        }

        private void LateUpdate()
        {
            Vector2 pointer = Vector2.zero;

            if (Mouse.current != null)
            {
                Vector2 mousePosition = Mouse.current.position.ReadValue();

                // The screen centre maps to 0 and the edges map to ±1. On a screen 1920 pixels
                // wide, x = 1440 gives (0.75 − 0.5)·2 = 0.5.
                pointer.x = (mousePosition.x / Screen.width - 0.5f) * 2f;
                pointer.y = (mousePosition.y / Screen.height - 0.5f) * 2f;

                // Clamping the length keeps corners at distance 1 instead of √2. It also bounds
                // the value when the pointer is outside the window.
                pointer = Vector2.ClampMagnitude(pointer, 1f);
            }

            Vector3 targetPosition =
                startPosition + new Vector3(
                    pointer.x * positionAmount,
                    pointer.y * positionAmount,
                    0f
                );

            // Moving the pointer up tilts the transform by a negative angle around X, and moving
            // it right turns it around Y. Both angles are in degrees scaled by rotationAmount.
            Quaternion targetRotation =
                startRotation * Quaternion.Euler(
                    -pointer.y * rotationAmount,
                    pointer.x * rotationAmount,
                    0f
                );

            // This exponential factor keeps the easing rate the same at any frame rate. With
            // smoothSpeed 5 and a 1/60 s frame, t ≈ 0.08. Unscaled time keeps it moving when
            // timeScale is 0.
            float t = 1f - Mathf.Exp(
                -smoothSpeed * Time.unscaledDeltaTime
            );

            target.localPosition = Vector3.Lerp(
                target.localPosition,
                targetPosition,
                t
            );

            target.localRotation = Quaternion.Slerp(
                target.localRotation,
                targetRotation,
                t
            );
        }
    }
}
