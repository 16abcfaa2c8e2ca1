// Stand-in for Unity (not Unity): layer bit mask and the names of the built-in layers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] LayerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
        };

        private int mask;

        // Bit n set means layer n is included.
        public int value => mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        // Built-in names for layers 0, 1, 2, 4 and 5; every other layer has no name here.
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < LayerNames.Length ? LayerNames[layer] : "";
        }
    }
}
