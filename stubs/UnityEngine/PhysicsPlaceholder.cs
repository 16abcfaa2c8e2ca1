namespace UnityEngine
{
    public static class Physics
    {
        internal static void Simulate(float dt) { }
        internal static void Reset() { }
    }
}
