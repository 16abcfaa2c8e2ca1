// Stand-in for Unity (not Unity): Renderer, MeshRenderer and LineRenderer. Nothing is drawn; a
// renderer keeps its material, the colours of its property block and, for a line, its points.
// Written from the calls in src/.
using System.Collections.Generic;

namespace UnityEngine
{
    // Abstract here as Unity never lets a bare Renderer be added: a scene adds a MeshRenderer.
    public abstract class Renderer : Component
    {
        Dictionary<int, Color> blockColors = new Dictionary<int, Color>();

        public bool enabled
        {
            get => SelfEnabled;
            set => SetEnabled(value);
        }

        public Material sharedMaterial { get; set; }

        // The first read swaps the shared material for a copy of it that only this renderer uses.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.instanceOf != this)
                    sharedMaterial = new Material(sharedMaterial) { instanceOf = this };
                return sharedMaterial;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.colors.Clear();
            foreach (var pair in blockColors) properties.colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
            => blockColors = new Dictionary<int, Color>(properties.colors);

        // The colour drawn for a property: the property block's over the material's.
        internal Color ShownColor(string property)
        {
            if (blockColors.TryGetValue(Shader.PropertyToID(property), out Color c)) return c;
            return sharedMaterial != null ? sharedMaterial.GetColor(property) : default;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };

        // Growing keeps the points there are and adds points at the origin.
        public int positionCount
        {
            get => points.Length;
            set => System.Array.Resize(ref points, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }
}
