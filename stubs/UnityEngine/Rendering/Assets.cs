// Stand-in for Unity (not Unity): the asset types the scripts name, holding no data of their own.
// Written from the calls in src/.
namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public class Texture2D : Object { }
}
