/*
 * Holds the rover tuning values that RoverMovement.Initialize copies into the rigidbody, the
 * suspension springs and the wheel friction curves, and can be created from the asset menu.
 * Friction and Spring are serializable groups holding the numbers for a WheelFrictionCurve and a
 * JointSpring.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "RoverSettings", menuName = "Rover/Movement Settings")]
public class ScriptableObjRoverMovement : ScriptableObject
{
    [Header("RB Settings")]
    public float massRover = 1000f;
    public float maxVelocity = 2f;

    [Space]
    [Header("Angle")]
    public float maxAngularVelocity = 2f;
    public float angle = 35f;
    /// <summary>
    /// The number of degrees per physics step that the front steer angle moves toward its target.
    /// </summary>
    public float wheelTurningRatio = 0.15f;

    public Vector3 centerMass;

    [Space]
    [Header("AssistInFly")]
    public float forceAssistUpDown = 0.45f;
    public float forceAssistLeftRight = 1.5f;

    [Space]
    [Header("WheelSettings")]
    public Spring frontSettings;
    public Spring backSettings;

    [Space]
    [Header("MotorTorque")]
    public float maxRPM = 2000f;
    public float motorTorqueFront = 1000f;
    public float maxMotorTorqueFront = 5000f;

    [Space]
    [Header("BrakeValue")]
    public float brakeTorqueFront = 2000f;
    public float brakeTorqueBack = 4000f;

    [Space]
    [Header("ForwardFriction")]
    public Friction FrontForwardFriction;
    [Header("SidewaysFriction")]
    public Friction FrontSidewaysFriction;

    [Space]
    [Header("ForwardFriction")]
    public Friction BackForwardFriction;
    [Header("SidewaysFriction")]
    public Friction BackSidewaysFriction;

    [Space]
    [Header("ForwardFrictionBrake")]
    public bool isUseOtherFrictionBrake = false;
    public Friction ForwardFrictionBrake;
    [Space]
    [Header("SidewaysFrictionBrake")]
    public Friction SidewaysFrictionBrake;
}

[Serializable]
public class Friction
{
    public float extremumSlip = 0.2f;
    public float extremumValue = 2f;
    public float asymptoteSlip = 0.7f;
    public float asymptoteValue = 1.5f;
    public float stiffness = 1.7f;
}

[Serializable]
public class Spring
{
    /// <summary>
    /// Applied as the WheelCollider mass of both wheels on the axle.
    /// </summary>
    public float massWheel = 20f;
    public float spring = 25000f;
    public float damper = 4000f;
    public float targetPosition = 0.5f;
}
