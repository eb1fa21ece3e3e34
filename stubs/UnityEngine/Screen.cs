// Stand-in for Unity's clock, screen, cursor and cameras. The frame loop in World.cs moves the clock.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void Advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            unscaledTime += seconds;
        }

        internal static void Reset()
        {
            time = 0f;
            unscaledTime = 0f;
            deltaTime = 0f;
        }
    }

    /// <summary>1920 x 1080 unless the host sets another size.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first live, enabled camera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in World.Components<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>The vertical field of view, in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The ray from the camera through that pixel; (0, 0) is the bottom left.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float aspect = Screen.width / (float)Screen.height;
            float x = (2f * pos.x / Screen.width - 1f) * tan * aspect;
            float y = (2f * pos.y / Screen.height - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }
}
