// Stand-in for Unity's Rigidbody: its pose is its transform's; forces wait for the next physics step (Simulation).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        internal Vector3 customCenterOfMass;
        internal bool hasCustomCenterOfMass;
        private float _mass = 1f;

        // Velocity changes and angular impulses gathered since the last step.
        [NonSerialized] internal Vector3 pendingVelocity, pendingAngularVelocity, pendingAngularImpulse;

        public Rigidbody() { Physics.Changed(); }

        public float mass { get => _mass; set => _mass = Mathf.Max(1e-7f, value); }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxLinearVelocity { get; set; } = 1e16f;
        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>
        /// Setting position or rotation moves the transform at once in this stub; in Unity a
        /// Rigidbody.position set reaches the transform only after the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>In the body's unscaled local frame; computed from its colliders until set.</summary>
        public Vector3 centerOfMass
        {
            get => hasCustomCenterOfMass ? customCenterOfMass : Simulation.MassFrame(this, out _);
            set
            {
                customCenterOfMass = value;
                hasCustomCenterOfMass = true;
            }
        }

        public Vector3 worldCenterOfMass => position + rotation * centerOfMass;

        public Vector3 GetPointVelocity(Vector3 worldPoint) => linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            pendingVelocity += mode switch
            {
                ForceMode.Force => force * (Time.fixedDeltaTime / _mass),
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / _mass,
                _ => force
            };
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAngularImpulse += torque * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: pendingAngularImpulse += torque; break;
                case ForceMode.Acceleration: pendingAngularVelocity += torque * Time.fixedDeltaTime; break;
                default: pendingAngularVelocity += torque; break;
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which wakes a sleeping body.
        /// </summary>
        public void WakeUp() { }

        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Physics.Sweep(this, direction, maxDistance, queryTriggerInteraction);
    }
}
