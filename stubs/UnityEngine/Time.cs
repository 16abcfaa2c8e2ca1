// Stand-in for Unity (not Unity): frame time. The host's frame step advances it; deltaTime is
// scaled by timeScale, and inside FixedUpdate it is the fixed step.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static bool inFixedStep;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta * scale;
        public static float unscaledDeltaTime => frameDelta;
        /// <summary>
        /// Inside FixedUpdate this stays the frame time; Unity gives fixedTime there.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        /// <summary>
        /// Grows by host steps here, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => Engine.Frame;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        static float frameDelta;

        internal static void Advance(float dt)
        {
            frameDelta = dt;
            time += dt * scale;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            scale = 1f;
            frameDelta = 0f;
            time = unscaledTime = fixedTime = realtimeSinceStartup = 0f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }
    }
}
