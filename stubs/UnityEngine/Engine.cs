// Stand-in for the Unity engine's player loop and its static services (Time, Input, KeyCode,
// coroutines, Application, Debug). Plain: Engine is the host's side, through which the player and the
// tests register the scenes, press keys and run frames; the rest is what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The scenes by build index, each a builder that makes the scene's objects.</summary>
        public static Action[] scenes = new Action[0];
        private static int frameCount;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int? sceneToLoad;
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The key counts as down in the next frame only.</summary>
        public static void Press(KeyCode key) => Input.down.Add(key);

        public static void Frame(float seconds)
        {
            frameCount++;
            // Unity caps deltaTime at its maximum delta time; this stub takes seconds as given, so
            // any cap must come from the caller.
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Runs(b) && b.started) Send(b, "Update");
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) routines.Remove(c);
                else if (frameCount > c.frame && Time.time >= c.wakeAt) Advance(c);
            }
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                // Only GameObjects leave the queue destroyed here, and a queued component is
                // dropped without effect, unlike Unity, where Destroy removes a component too.
                foreach (GameObject go in queue.OfType<GameObject>()) DestroyNow(go);
            }
            if (sceneToLoad is int index)
            {
                sceneToLoad = null;
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.parent is null && !go.kept) DestroyNow(go);
                scenes[index]();
            }
            Input.down.Clear();
        }

        private static bool Runs(MonoBehaviour b) => b.awoken && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (on) Awake(b);
                else if (b.awoken && b.enabled) Send(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            bool wasActive = go.activeInHierarchy;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                if (wasActive && b.enabled) Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            go.transform.SetParent(null, false);
            objects.Remove(go);
            behaviours.RemoveAll(b => ReferenceEquals(b.gameObject, go));
        }

        /// <summary>Calls a message by name, private ones too, as the engine does.</summary>
        private static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo m))
                messages[key] = m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Advance(c);
            return c;
        }

        // Runs the routine to its next yield: null waits a frame, WaitForSeconds scaled time.
        private static void Advance(Coroutine c)
        {
            if (!c.routine.MoveNext()) { routines.Remove(c); return; }
            c.frame = frameCount;
            c.wakeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal float wakeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float timeScale = 1f;
        /// <summary>The frame's time times timeScale.</summary>
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>Quit tells the host to end; it does not end the process.</summary>
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
        internal static void Log(object message, LogType type) => logMessageReceived?.Invoke(message?.ToString(), "", type);
    }

    public static class Debug
    {
        /// <summary>
        /// These only raise Application.logMessageReceived in this stub, unlike Unity, which also
        /// writes the message to its log.
        /// </summary>
        public static void Log(object message) => Application.Log(message, LogType.Log);
        public static void LogWarning(object message) => Application.Log(message, LogType.Warning);
        public static void LogError(object message) => Application.Log(message, LogType.Error);
    }
}
