// Stand-in for Unity (not Unity): Application, Cursor, Screen and Gizmos. Gizmos draw nothing
// here; the rest keep the state the scripts set so the host can read it back.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Application
    {
        internal static bool quitRequested;
        public static bool isPlaying => true;
        public static void Quit() => quitRequested = true;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
