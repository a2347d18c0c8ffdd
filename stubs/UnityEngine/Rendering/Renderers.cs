// Stand-in for Unity's renderers: state and geometry only, no pixels are drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material _shared;
        [NonSerialized] private Material _instance;
        [NonSerialized] private MaterialPropertyBlock _block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The mesh's box in local space; a blank placeholder mesh is a unit cube at the origin.</summary>
        public Bounds localBounds { get; set; } = new(Vector3.zero, Vector3.one);
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        /// <summary>World-space box around localBounds' eight corners.</summary>
        public virtual Bounds bounds
        {
            get
            {
                var m = localToWorldMatrix;
                var lb = localBounds;
                var result = new Bounds(m.MultiplyPoint3x4(lb.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    result.Encapsulate(m.MultiplyPoint3x4(new Vector3(
                        (i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
                return result;
            }
        }

        public Material sharedMaterial
        {
            get => _instance ?? _shared;
            set { _shared = value; _instance = null; }
        }

        /// <summary>The renderer's own copy of the shared material, made on first use.</summary>
        public Material material => _instance ??= _shared != null
            ? new Material(_shared) { name = _shared.name + " (Instance)" }
            : new Material((Shader)null) { name = "Default-Material (Instance)" };

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block ??= new MaterialPropertyBlock();
            _block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = { Vector3.zero, Vector3.forward };

        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));

        /// <summary>The box around the line's points, widened by its width.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 World(Vector3 p) => useWorldSpace ? p : transform.TransformPoint(p);
                var result = new Bounds(_positions.Length > 0 ? World(_positions[0]) : transform.position, Vector3.zero);
                foreach (var p in _positions) result.Encapsulate(World(p));
                result.extents += Vector3.one * (widthMultiplier * 0.5f);
                return result;
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        [NonSerialized] private bool _playing;

        public bool isPlaying => _playing;
        public void Play(bool withChildren = true) => Set(true, withChildren);
        public void Stop(bool withChildren = true) => Set(false, withChildren);

        private void Set(bool playing, bool withChildren)
        {
            if (!withChildren) _playing = playing;
            else foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps._playing = playing;
        }

        /// <summary>
        /// Unity's MainModule carries the system's duration, looping and start settings; this one
        /// holds nothing.
        /// </summary>
        public struct MainModule { }
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
