// Stand-in for Unity's Cinemachine package: one live camera runs Body, Aim, Noise and Finalize after LateUpdate and drives the main Camera.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Unity.Cinemachine.TargetTracking;

namespace Unity.Cinemachine.TargetTracking
{
    public enum BindingMode { LockToTarget, WorldSpace }

    [Serializable]
    public struct TrackerSettings
    {
        public BindingMode BindingMode;
    }
}

namespace Unity.Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane;
    }

    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 ReferenceUp, RawPosition, PositionCorrection;
        public Quaternion RawOrientation, OrientationCorrection;

        public Vector3 GetFinalPosition() => RawPosition + PositionCorrection;
        public Quaternion GetFinalOrientation() => RawOrientation * OrientationCorrection;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = new() { FieldOfView = 40f, NearClipPlane = .1f, FarClipPlane = 5000f };
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        [NonSerialized] private bool _live;

#pragma warning disable CA2255 // the engine's own hook-up
        [ModuleInitializer]
        internal static void Hook() => Engine.AfterLateUpdate += Run;

        /// <summary>The first enabled camera of the loaded scenes drives the main Camera.</summary>
        private static void Run()
        {
            var vcam = Engine.AllObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<CinemachineCamera>()).FirstOrDefault(c => c.enabled);
            if (vcam == null) return;
            var state = vcam.Pipeline();
            var camera = Camera.main;
            if (camera == null) return;
            camera.transform.SetPositionAndRotation(state.GetFinalPosition(), state.GetFinalOrientation());
            camera.fieldOfView = state.Lens.FieldOfView;
            camera.nearClipPlane = state.Lens.NearClipPlane;
            camera.farClipPlane = state.Lens.FarClipPlane;
        }

        private CameraState Pipeline()
        {
            // The first frame a camera is live it snaps (deltaTime -1), as in Cinemachine.
            float deltaTime = _live ? Time.deltaTime : -1f;
            _live = true;
            var state = new CameraState
            {
                Lens = Lens, ReferenceUp = Vector3.up,
                RawPosition = transform.position, RawOrientation = transform.rotation, OrientationCorrection = Quaternion.identity
            };
            var extensions = GetComponents<CinemachineExtension>().Where(e => e.enabled).ToArray();
            void Stage(CinemachineCore.Stage stage)
            {
                foreach (var e in extensions) e.Callback(this, stage, ref state, deltaTime);
            }

            var follow = GetComponent<CinemachineFollow>();
            if (follow != null && follow.enabled && Follow != null)
                state.RawPosition = Follow.position + (follow.TrackerSettings.BindingMode == BindingMode.WorldSpace
                    ? follow.FollowOffset
                    : Follow.rotation * follow.FollowOffset);
            Stage(CinemachineCore.Stage.Body);

            var composer = GetComponent<CinemachineRotationComposer>();
            var target = LookAt != null ? LookAt : Follow;
            if (composer != null && composer.enabled && target != null && target.position != state.RawPosition)
                state.RawOrientation = Quaternion.LookRotation(target.position - state.RawPosition, state.ReferenceUp);
            Stage(CinemachineCore.Stage.Aim);
            Stage(CinemachineCore.Stage.Noise);
            Stage(CinemachineCore.Stage.Finalize);
            transform.SetPositionAndRotation(state.RawPosition, state.RawOrientation);
            return state;
        }
    }

    /// <summary>Body: keeps the camera at FollowOffset from the Follow target (turned with it unless WorldSpace).</summary>
    public class CinemachineFollow : MonoBehaviour
    {
        public Vector3 FollowOffset = new(0f, 0f, -10f);
        public TrackerSettings TrackerSettings;
    }

    /// <summary>Aim: looks at the LookAt target, or the Follow target without one.</summary>
    public class CinemachineRotationComposer : MonoBehaviour
    {
    }

    /// <summary>Works on the camera of its own object, after each pipeline stage.</summary>
    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected virtual void Awake() { }

        internal void Callback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime) =>
            PostPipelineStageCallback(vcam, stage, ref state, deltaTime);

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage,
            ref CameraState state, float deltaTime);
    }
}
