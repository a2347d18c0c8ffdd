// Stand-in for Unity's materials, shaders, textures and sprites: property stores and blank placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static int PropertyToID(string name) => Ticks.Fnv(name);
        /// <summary>
        /// Gives a new shader for any name, never null; Unity's Shader.Find returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        private Dictionary<int, float> _floats = new();
        private Dictionary<int, Color> _colors = new();
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _floats = new(source._floats);
            _colors = new(source._colors);
        }

        public Color color { get => _colors.TryGetValue(ColorId, out var c) ? c : Color.white; set => _colors[ColorId] = value; }
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var v) ? v : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, float> _floats = new();

        public void Clear() => _floats.Clear();
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var v) ? v : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (ReferenceEquals(other, this)) return;
            _floats.Clear();
            if (other != null) foreach (var pair in other._floats) _floats[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A blank placeholder image of the given size.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored here; Unity's sprite keeps it and reports it through its pivot
        /// property.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
    }
}
