// Stand-in for the Unity engine: the frame loop, time, the keyboard, the log, layers and the
// camera, written for this project so that the game's scripts build and run without Unity.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

    // The engine's part: what Unity itself does each frame.
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        private static readonly Dictionary<System.Type, MethodInfo[]> messages = new Dictionary<System.Type, MethodInfo[]>();

        // One frame: Start once on each live script before its first Update, then Update on each;
        // then the frame count goes on.
        public static void Step() {
            MonoBehaviour[] frame = behaviours.ToArray();
            foreach (var b in frame) {
                if (!b.started && Live(b)) {
                    b.started = true;
                    Call(b, 0);
                }
            }
            foreach (var b in frame) {
                if (b.started && Live(b)) {
                    Call(b, 1);
                }
            }
            Time.frameCount++;
        }

        // Empties the scene and the keyboard, so that the next scene begins from nothing.
        public static void Reset() {
            foreach (var go in objects) {
                go.MarkDestroyed();
            }
            Forget();
            Input.axes.Clear();
            Time.frameCount = 0;
        }

        internal static void Forget() {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
        }

        private static bool Live(MonoBehaviour b) {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void Call(MonoBehaviour b, int message) {
            System.Type type = b.GetType();
            if (!messages.TryGetValue(type, out MethodInfo[] methods)) {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                methods = new[] { type.GetMethod("Start", flags, null, System.Type.EmptyTypes, null), type.GetMethod("Update", flags, null, System.Type.EmptyTypes, null) };
                messages[type] = methods;
            }
            methods[message]?.Invoke(b, null);
        }
    }

    public static class Time {
        public static int frameCount { get; internal set; }

        public static float deltaTime {
            get { return 1f / 60f; }
        }

        public static float fixedDeltaTime {
            get { return 0.02f; }
        }
    }

    public static class Input {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) {
            return axes.TryGetValue(axisName, out float value) ? value : 0;
        }

        // The keyboard: holds an axis at a value until it is set again.
        public static void SetAxis(string axisName, float value) {
            axes[axisName] = value;
        }
    }

    public enum LogType {
        Error,
        Log,
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Write(object message, LogType type) {
            string text = message == null ? "Null" : message.ToString();
            System.Console.WriteLine(text);
            logMessageReceived?.Invoke(text, "", type);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Application.Write(message, LogType.Log);
        }

        public static void LogError(object message) {
            Application.Write(message, LogType.Error);
        }
    }

    public static class LayerMask {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>();

        // A layer gets its number the first time it is named, from 8 up, as Unity's user layers.
        public static int NameToLayer(string layerName) {
            if (!layers.TryGetValue(layerName, out int layer)) {
                layer = 8 + layers.Count;
                layers[layerName] = layer;
            }
            return layer;
        }

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) {
                mask |= 1 << NameToLayer(n);
            }
            return mask;
        }
    }

    public class Camera : Behaviour {
        // The camera whose GameObject is tagged MainCamera.
        public static Camera main {
            get {
                foreach (var go in Engine.objects) {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && go.tag == "MainCamera" && go.activeInHierarchy) {
                        return c;
                    }
                }
                return null;
            }
        }
    }
}
