// Stands in for the Unity engine: its frame loop and scene loading, its clock and the small helpers the
// scripts in src/ call. Its state is static, as the engine's is.
using System;
using System.Linq;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class DisallowMultipleComponentAttribute : Attribute
    {
    }

    public static class Engine
    {
        // Runs one frame: Start once on each live component not yet started, then Update on each
        // live component whose object is active.
        public static void RunFrame(double seconds)
        {
            Time.deltaTime = (float)seconds;
            AudioSettings.dspTime += seconds;
            Component[] components = GameObject.all.SelectMany(o => o.components).ToArray();
            foreach (Component component in components)
            {
                if (component && !component.started)
                {
                    component.started = true;
                    component.Send("Start");
                }
            }
            foreach (Component component in components)
            {
                if (component && component.gameObject.activeSelf)
                {
                    component.Send("Update");
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float InverseLerp(float a, float b, float value)
        {
            return a == b ? 0 : Math.Clamp((value - a) / (b - a), 0, 1);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random
    {
        public static int Range(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene()
        {
            return active;
        }

        // Destroys the old scene's objects that DontDestroyOnLoad did not keep, then makes the new one
        // active.
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject obj in GameObject.all.ToArray())
            {
                if (!obj.kept && obj.transform.parent == null)
                {
                    Object.Destroy(obj);
                }
            }
            Scene old = active;
            active = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(old, active);
        }
    }
}
