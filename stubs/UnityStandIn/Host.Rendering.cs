// Stand-in for Unity (not Unity): the host's side of rendering: making a material asset whose
// shader has the given colour properties, and reading the colour a renderer shows.
using UnityEngine;

namespace UnityStandIn
{
    public static partial class Host
    {
        public static Material NewMaterial(string name, params (string property, Color value)[] properties)
            => new Material(name, properties);

        // The property block's colour if it has one for the property, else the material's.
        public static Color ShownColor(Renderer renderer, string property = "_Color") => renderer.ShownColor(property);
    }
}
