// Stand-in for Unity (not Unity): Material, MaterialPropertyBlock and Shader property ids. A
// material holds colours by property; the properties it has are those its shader declares, which
// the host names when it makes one. Written from the calls in src/.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        // The same id for the same name for the whole run.
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        HashSet<int> shaderProperties;
        Dictionary<int, Color> colors;

        // The renderer this material is the own copy of (see Renderer.material).
        internal Renderer instanceOf;

        internal Material(string name, (string property, Color value)[] properties)
        {
            this.name = name;
            shaderProperties = new HashSet<int>();
            colors = new Dictionary<int, Color>();
            foreach (var (property, value) in properties)
            {
                int id = Shader.PropertyToID(property);
                shaderProperties.Add(id);
                colors[id] = value;
            }
        }

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            shaderProperties = new HashSet<int>(source.shaderProperties);
            colors = new Dictionary<int, Color>(source.colors);
        }

        // The "_Color" property.
        public Color color
        {
            get => GetColor("_Color");
            set => colors[Shader.PropertyToID("_Color")] = value;
        }

        public bool HasProperty(string name) => shaderProperties.Contains(Shader.PropertyToID(name));

        public Color GetColor(string name)
            => colors.TryGetValue(Shader.PropertyToID(name), out Color c) ? c : default;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }
}
