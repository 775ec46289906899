// Stand-in for the Unity player's loop and its static services (Time, Input, SceneManager, PlayerPrefs, ...), written for this game.
// The host (example/) registers a builder for each scene, loads one, holds keys and runs frames; tests reset it between runs.
// A frame is 1/50 s of game time: loading a pending scene, Awake/OnEnable, Start, FixedUpdate with a physics step per fixed step
// of scaled time, Update, due Invoke calls and coroutines, then destruction. Inactive objects and disabled behaviours get no calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        public static readonly Dictionary<int, Action> Scenes = new();
        public static bool Quit;
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> toDestroy = new();
        static readonly List<(MonoBehaviour behaviour, double at, string method, IEnumerator routine)> waiting = new();
        static double now, fixedTime;

        public static void Reset() {
            objects.ForEach(g => g.destroyed = true);
            objects.Clear();
            toDestroy.Clear();
            waiting.Clear();
            SceneManager.Reset();
            PlayerPrefs.prefs.Clear();
            Hold();
            now = fixedTime = Time.time = 0;
            Time.timeScale = AudioListener.volume = 1;
            Cursor.visible = true;
            Quit = false;
        }

        public static void Hold(params KeyCode[] keys) {
            Input.held = new HashSet<KeyCode>(keys);
            Input.down = new HashSet<KeyCode>(keys);
        }

        public static void Frame() {
            if (SceneManager.pending >= 0) {
                SceneManager.Load(Scenes[SceneManager.pending]);
            }
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            now += Time.deltaTime;
            Time.time = (float)now;
            Wake();
            foreach (var b in Behaviours().Where(b => !b.started)) {
                if (Runs(b)) { b.started = true; b.Send("Start"); }
            }
            while (fixedTime + Time.fixedDeltaTime <= now + 1e-6) {
                fixedTime += Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics.Step();
            }
            Call("Update");
            var due = waiting.Where(w => w.at <= now + 1e-6).ToList();
            waiting.RemoveAll(due.Contains);
            // Invoke calls and coroutines go on while their behaviour is undestroyed, even on an
            // inactive object; Unity stops a GameObject's coroutines when it is deactivated.
            foreach (var (b, _, method, routine) in due.Where(w => w.behaviour)) {
                if (method != null) { b.Send(method); } else { Resume(b, routine); }
            }
            Input.down.Clear();
            foreach (var o in toDestroy) {
                // No OnDestroy is sent here, unlike Unity.
                o.destroyed = true;
                (o as Component)?.gameObject.components.Remove((Component)o);
            }
            toDestroy.Clear();
            objects.RemoveAll(g => !g.Alive);
        }

        internal static void Wake() {
            foreach (var b in Behaviours().Where(b => !b.awoken)) {
                // Awake and OnEnable are sent together, once, and only to an enabled behaviour;
                // Unity also wakes a disabled script on an active object and sends OnEnable again
                // on each re-enable.
                if (Runs(b)) { b.awoken = true; b.Send("Awake"); b.Send("OnEnable"); }
            }
        }

        internal static IEnumerable<GameObject> Active() => objects.Where(g => g.Alive && g.activeInHierarchy);
        static List<MonoBehaviour> Behaviours() => Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        internal static bool Runs(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        static void Call(string method) {
            foreach (var b in Behaviours()) {
                if (Runs(b)) { b.Send(method); }
            }
        }

        internal static void Wait(MonoBehaviour b, float seconds, string method, IEnumerator routine) => waiting.Add((b, now + seconds, method, routine));

        internal static void Resume(MonoBehaviour b, IEnumerator routine) {
            if (routine.MoveNext()) {
                Wait(b, (routine.Current as WaitForSeconds)?.seconds ?? 0, null, routine);
            }
        }
    }

    public static class Time {
        public static float deltaTime, time, timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public enum KeyCode { W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, Escape, Tab, LeftControl, Return }

    // The keys that the host holds this frame; GetAxis is not smoothed, it answers as GetAxisRaw.
    public static class Input {
        internal static HashSet<KeyCode> held = new(), down = new();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal" ? Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow)
            : axisName == "Vertical" ? Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow) : 0;
        static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) =>
            (GetKey(plus) || GetKey(plus2) ? 1 : 0) - (GetKey(minus) || GetKey(minus2) ? 1 : 0);
    }

    public static class Cursor {
        public static bool visible = true;
    }

    public static class Application {
        /// <summary>
        /// Only sets the flag the host loop checks, where Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.Quit = true;
    }

    public static class Debug {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class PlayerPrefs {
        internal static readonly Dictionary<string, object> prefs = new();
        /// <summary>
        /// Values live in memory until Engine.Reset, unlike Unity's PlayerPrefs, which are saved
        /// between runs.
        /// </summary>
        public static int GetInt(string key, int defaultValue) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetFloat(string key, float value) => prefs[key] = value;
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class ContextMenu : Attribute {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single }

    public struct Scene {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager {
        internal static int active = -1, pending = -1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { buildIndex = active };

        internal static void Load(Action build) {
            foreach (var g in Engine.objects.Where(g => g.transform.parent is null && !g.kept)) {
                g.destroyed = true;
            }
            Engine.objects.RemoveAll(g => !g.Alive);
            build();
            active = pending;
            pending = -1;
            Engine.Wake();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Reset() {
            sceneLoaded = null;
            active = pending = -1;
        }
    }
}
