// Stand-in for Unity's LayerMask and the project's layer-name table (Unity's default names).
using System;

namespace UnityEngine
{
    // Serialized (JSON) as its value.
    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];

        static LayerMask()
        {
            Names[0] = "Default";
            Names[1] = "TransparentFX";
            Names[2] = "Ignore Raycast";
            Names[4] = "Water";
            Names[5] = "UI";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new() { value = bits };

        internal static void SetLayerName(int layer, string name) => Names[layer] = name;

        public static int NameToLayer(string layerName) =>
            string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);

    }
}
