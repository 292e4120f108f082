// Stand-in for the Unity engine, not Unity itself: the frame loop, time, input, logging and the
// other static services src/ calls. The host (example/ or a test) builds the scene and calls
// PlayerLoop.Frame once a frame, always on the same thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static float fixedTime;

        // Host side: the active scene objects, roots first, depth first.
        public static List<GameObject> ActiveObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray()) list.AddRange(ActiveTree(root));
            return list;
        }

        // Host side: one frame of deltaTime seconds.
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            List<MonoBehaviour> list = Behaviours();
            foreach (MonoBehaviour b in list)
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            fixedTime += deltaTime;
            // Each frame runs as many FixedUpdate passes as whole fixedDeltaTime steps have built
            // up, with no cap, whereas Unity limits the catch-up by Time.maximumDeltaTime, so a
            // long frame here can run far more passes.
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                Call(list, "FixedUpdate");
            }
            Call(list, "Update");
            SceneManager.Progress();
            RunCoroutines();
            Call(list, "LateUpdate");
            Call(list, "OnGUI");

            foreach (Object o in destroyQueue.ToArray()) Object.DestroyImmediate(o);
            destroyQueue.Clear();
            SceneManager.UnloadIfPending();
        }

        static bool Live(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        static void Call(List<MonoBehaviour> list, string message)
        {
            foreach (MonoBehaviour b in list)
            {
                if (b.started && Live(b)) Send(b, message);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in ActiveObjects())
            {
                foreach (Component c in go.components)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && b.awoken) list.Add(b);
                }
            }
            return list;
        }

        // The objects of go's tree that are active in the hierarchy.
        internal static List<GameObject> ActiveTree(GameObject go)
        {
            var list = new List<GameObject>();
            if (go.activeInHierarchy) AddActive(go, list);
            return list;
        }

        static void AddActive(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform t in go.transform.children.ToArray())
            {
                if (t.gameObject.activeFlag) AddActive(t.gameObject, list);
            }
        }

        internal static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject> { go };
            foreach (Transform t in go.transform.children.ToArray()) list.AddRange(Tree(t.gameObject));
            return list;
        }

        internal static void SetInScene(GameObject go, bool inScene)
        {
            foreach (GameObject o in Tree(go)) o.inScene = inScene;
        }

        // OnDisable for what left the active hierarchy, Awake and OnEnable for what joined it.
        internal static void Transition(List<GameObject> before, List<GameObject> after)
        {
            var was = new HashSet<GameObject>(before);
            var now = new HashSet<GameObject>(after);
            foreach (GameObject go in before)
            {
                if (now.Contains(go)) continue;
                foreach (Component c in go.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.awoken && b.enabled) Send(b, "OnDisable");
                }
            }
            foreach (GameObject go in after)
            {
                if (was.Contains(go)) continue;
                foreach (Component c in go.components.ToArray()) Enable(c);
            }
        }

        internal static void Enable(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        // Calls a message method by name, the most derived one, as Unity does; an exception is
        // printed and the frame goes on.
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!(b is MonoBehaviour)) return;
            Type type = b.GetType();
            string key = type.FullName + "." + message;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == message && mi.GetParameters().Length == args.Length) { m = mi; break; }
                    }
                }
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        internal static void LogException(Exception e)
        {
            Console.WriteLine("Exception: " + e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                LogException(e);
                co.done = true;
                return;
            }
            co.waitFor = co.routine.Current;
            co.yieldFrame = Time.frameCount;
            WaitForSeconds w = co.waitFor as WaitForSeconds;
            if (w != null) co.resumeTime = Time.time + w.seconds;
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitFor is WaitForSeconds) return Time.time >= co.resumeTime;
            AsyncOperation op = co.waitFor as AsyncOperation;
            if (op != null) return op.isDone;
            Coroutine other = co.waitFor as Coroutine;
            if (other != null) return other.done;
            // Any other yielded value resumes on the next frame's pass after Update, while Unity
            // resumes WaitForFixedUpdate after FixedUpdate and WaitForEndOfFrame at the end of the
            // frame.
            return Time.frameCount > co.yieldFrame;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                // Stopped with its behaviour or its object's deactivation, as in Unity.
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// The result lies in [min, max), so max never comes back, unlike Unity's float Range,
        /// which includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
        // max excluded
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
    }

    public static class Screen
    {
        /// <summary>
        /// The host may set these, unlike Unity, where width and height are read-only and follow
        /// the real screen or window.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }

    public enum KeyCode
    {
        None = 0, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();

        // Host side, between frames: holds or releases a key.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) downFrame[key] = Time.frameCount + 1;
            if (!down) held.Remove(key);
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        // Only in the first frame the key is held.
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && downFrame[key] == Time.frameCount; }

        // Arrows and WASD, -1, 0 or 1.
        public static float GetAxis(string axisName)
        {
            if (axisName == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            // Any other axis name gives 0 here, and the two known axes are not smoothed, whereas
            // Unity throws for an axis not set up and eases keyboard axes toward their value.
            return 0;
        }

        static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2)
        {
            float v = 0;
            if (GetKey(plus) || GetKey(plus2)) v += 1;
            if (GetKey(minus) || GetKey(minus2)) v -= 1;
            return v;
        }
    }

    public static class GUI
    {
        // Host side: the label of the button pressed for the next OnGUI; taken by the button.
        public static string pressed;

        public static bool Button(Rect position, string text)
        {
            // Position is ignored and nothing is drawn: Unity tests the mouse against the rect,
            // but here a click needs a label equal to pressed, and clearing it lets only the first
            // such button in the pass report it.
            if (pressed == null || pressed != text) return false;
            pressed = null;
            return true;
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Bullet" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }
}
