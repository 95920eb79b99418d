// Part of the engine stand-in (stubs/Engine): plain stand-ins for the engine's sound player,
// camera manager and physics simulator. Nothing is heard, drawn or simulated: sounds are listed
// on the text screen, cameras keep the values the game sets, the simulator keeps its switches.
using System.Collections.Generic;
using Engine.Games;

namespace Engine.Audio.API
{
    public static class SoundPlayer
    {
        // The sounds played since the screen was last printed.
        internal static readonly List<string> Played = new List<string>();

        public static void PlaySound(string name)
        {
            Played.Add(name);
        }
    }
}

namespace Engine.Graphics.API
{
    public static class CameraManager
    {
        internal static readonly Dictionary<string, CCamera> Cameras = new Dictionary<string, CCamera>();

        public static bool AllowMultipleCameras { get; set; }

        // The camera of that name, made on first use.
        public static T GetCamera<T>(string name) where T : class
        {
            CCamera camera;
            if (!Cameras.TryGetValue(name, out camera))
            {
                camera = new CCamera();
                Cameras[name] = camera;
            }
            return camera as T;
        }

        public static void EnableCamera(string name, bool enable)
        {
            GetCamera<CCamera>(name).Enabled = enable;
        }
    }
}

namespace Engine.Physics.API
{
    public static class Simulator
    {
        private static readonly HashSet<(int, int)> sDisabledCollisions = new HashSet<(int, int)>();

        // Clears the race's physics state: every group collides again.
        public static void Reset()
        {
            sDisabledCollisions.Clear();
        }

        public static void EnableCollisions(int group1, int group2, bool enable)
        {
            if (enable)
                sDisabledCollisions.Remove(Key(group1, group2));
            else
                sDisabledCollisions.Add(Key(group1, group2));
        }

        public static bool CollisionsEnabled(int group1, int group2)
        {
            return !sDisabledCollisions.Contains(Key(group1, group2));
        }

        private static (int, int) Key(int group1, int group2)
        {
            return (System.Math.Min(group1, group2), System.Math.Max(group1, group2));
        }
    }
}
