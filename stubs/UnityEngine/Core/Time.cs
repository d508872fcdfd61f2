// Stand-in for UnityEngine.Time (Unity is not available here): scaled and unscaled clocks that
// the frame loop advances; inside FixedUpdate deltaTime is the fixed step, as in the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        static float scaledTime, realTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        public static float time { get { return Runtime.inFixedUpdate ? fixedTime : scaledTime; } }
        public static float deltaTime { get { return Runtime.inFixedUpdate ? fixedDeltaTime : scaledDelta; } }
        public static float unscaledTime { get { return realTime; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        internal static float levelLoadTime;

        internal static void Reset()
        {
            scaledDelta = unscaledDelta = scaledTime = realTime = fixedTime = levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        internal static void BeginFrame(float delta)
        {
            unscaledDelta = delta;
            realTime += delta;
            scaledDelta = Math.Min(delta, maximumDeltaTime) * timeScale;
            scaledTime += scaledDelta;
        }

        internal static void EndFrame() { frameCount++; }
    }

    // The per-frame steps of the tween stand-ins; each returns false when it has finished.
    internal static class Tweens
    {
        internal static readonly List<Func<bool>> running = new List<Func<bool>>();

        internal static void Step()
        {
            foreach (var step in running.ToArray())
            {
                bool more;
                try
                {
                    more = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more)
                    running.Remove(step);
            }
        }
    }
}
