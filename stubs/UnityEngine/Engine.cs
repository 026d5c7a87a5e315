// Stand-in for the Unity engine's player loop (UnityEngine): the scene's objects, messages as Unity sends
// them, a fixed-step frame loop, Invoke and coroutines, taps and keys, 2D triggers and gravity, and
// Time, Input, Debug, Application and Screen. The host (Play/) drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(double at, bool scaled, Action action, Object owner)> timers = new List<(double, bool, Action, Object)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();
        internal static int suspended;

        /// <summary>Raised after Quit has torn the scene down, so stand-ins can forget a session's state.</summary>
        public static event Action Cleared;
        public static bool IsQuitting { get; private set; }
        /// <summary>Every error and exception logged, for the host and tests to check.</summary>
        public static readonly List<string> Errors = new List<string>();

        internal static void Register(GameObject g) => objects.Add(g);
        internal static void Unregister(GameObject g) => objects.Remove(g);

        public static IEnumerable<GameObject> Objects() => objects.Where(g => !g.destroyed && g.inScene).ToList();
        internal static IEnumerable<Component> AllComponents() => Objects().SelectMany(g => g.components).ToList();
        static IEnumerable<MonoBehaviour> Live() => AllComponents().OfType<MonoBehaviour>();

        /// <summary>Finds a scene object by name, active or not.</summary>
        public static GameObject Find(string name) =>
            Objects().Where(g => g.name == name).OrderByDescending(g => g.activeInHierarchy).FirstOrDefault();

        /// <summary>Takes a built object out of the scene: it becomes a prefab that Instantiate copies.</summary>
        public static void MakePrefab(GameObject prefab)
        {
            var before = prefab.Tree().Select(g => g.activeInHierarchy).ToList();
            foreach (var g in prefab.Tree()) g.inScene = false;
            prefab.SetActive(true);
            ActivationChanged(prefab.Tree(), before);
        }

        #region Messages
        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        internal static void Send(Object target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null || target.destroyed) return;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Activate(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake", null);
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable", null);
        }

        internal static void Deactivate(Behaviour b, bool destroying)
        {
            if (b.awoken && b.enabled) Send(b, "OnDisable", null);
            if (destroying && b.awoken) Send(b, "OnDestroy", null);
        }

        internal static void ActivationChanged(IEnumerable<GameObject> tree, List<bool> before, bool destroying = false)
        {
            if (suspended > 0) return;
            int i = 0;
            foreach (var g in tree.ToList())
            {
                bool was = before[i++], now = !destroying && g.activeInHierarchy;
                foreach (var b in g.components.OfType<Behaviour>().ToList())
                {
                    if (now && !was) Activate(b);
                    else if (was && !now) Deactivate(b, destroying);
                    else if (destroying && b.awoken) Send(b, "OnDestroy", null);
                    if (!now) StopCoroutines(b as MonoBehaviour);
                }
            }
        }

        /// <summary>Sends an application message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit) to every script.</summary>
        public static void SendToAll(string name, object arg = null)
        {
            foreach (var b in Live().Where(b => b.gameObject.activeInHierarchy)) Send(b, name, arg);
        }
        #endregion

        #region Timers and coroutines
        internal static void After(float seconds, Action action, bool scaled, Object owner = null) =>
            timers.Add(((scaled ? Time.time : Time.unscaledTime) + seconds, scaled, action, owner));

        /// <summary>Runs an action after the given real seconds of frames (the stand-ins' own delays).</summary>
        public static void After(float seconds, Action action) => After(seconds, action, false);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner != null) coroutines.RemoveAll(c => c.owner == owner);
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more) { coroutines.Remove(c); return; }
            // Only WaitForSecondsRealtime delays a coroutine; any other yielded value, including a
            // nested IEnumerator or Coroutine that Unity would wait for, resumes it in the next
            // frame.
            c.resumeAt = c.routine.Current is WaitForSecondsRealtime w ? Time.unscaledTime + w.seconds : 0;
        }
        #endregion

        #region Frames
        /// <summary>Runs one fixed step: input, physics and triggers, Start, Update, timers, coroutines, OnGUI.</summary>
        public static void Frame()
        {
            Time.Advance();
            Input.NextFrame();
            Physics2D.Step();
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in Live().Where(b => !b.started && b.isActiveAndEnabled))
                {
                    b.started = again = true;
                    Send(b, "Start", null);
                }
            }
            foreach (var b in Live()) if (b.isActiveAndEnabled) Send(b, "Update", null);
            foreach (var t in timers.Where(t => t.at <= (t.scaled ? Time.time : Time.unscaledTime)).ToList())
            {
                timers.Remove(t);
                if (t.owner is null || !t.owner.destroyed) t.action();
            }
            foreach (var c in coroutines.ToList())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                if (Time.unscaledTime >= c.resumeAt) Step(c);
            }
            GUI.BeginFrame();
            // OnGUI runs once per frame here; Unity calls it at least twice a frame, for the
            // layout and repaint events.
            foreach (var b in Live()) if (b.isActiveAndEnabled) Send(b, "OnGUI", null);
            GUI.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Run(float seconds) => Frames((int)Math.Round(seconds / FrameTime));

        /// <summary>Quits the game: OnApplicationQuit, then every object is destroyed and the stand-ins reset.</summary>
        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            IsQuitting = true;
            foreach (var g in Objects().Where(g => g.transform.parent is null)) g.DestroyTree();
            objects.Clear();
            coroutines.Clear();
            timers.Clear();
            touching.Clear();
            Input.Clear();
            Cleared?.Invoke();
            IsQuitting = false;
        }
        #endregion

        #region Physics
        internal static class Physics2D
        {
            internal static void Step()
            {
                foreach (var body in AllComponents().OfType<Rigidbody2D>().Where(r => r.gameObject.activeInHierarchy).ToList())
                {
                    // A body with a gravityScale of zero or less is held still; in Unity it keeps
                    // its velocity, and a negative scale pulls it upward.
                    if (body.gravityScale <= 0f) { body.velocity = Vector2.zero; continue; }
                    body.velocity += new Vector2(0, -9.81f * body.gravityScale * Time.deltaTime);
                    // One integration step per rendered frame, with no collision response; Unity
                    // steps 2D physics on its own fixed timestep.
                    body.position += body.velocity * Time.deltaTime;
                }
                var colliders = AllComponents().OfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();
                var now = new HashSet<(int, int)>();
                var entered = new List<(Collider2D, Collider2D)>();
                for (int i = 0; i < colliders.Count; i++)
                    for (int j = i + 1; j < colliders.Count; j++)
                    {
                        Collider2D a = colliders[i], b = colliders[j];
                        if (a.gameObject == b.gameObject || !a.Overlaps(b)) continue;
                        var key = (Math.Min(a.GetInstanceID(), b.GetInstanceID()), Math.Max(a.GetInstanceID(), b.GetInstanceID()));
                        now.Add(key);
                        // Any overlapping pair counts as a trigger, with or without a Rigidbody2D;
                        // Unity sends trigger messages only when one of the pair has a rigidbody
                        // and one is a trigger, and also sends OnTriggerStay2D and
                        // OnTriggerExit2D, which are never sent here.
                        if (!touching.Contains(key)) entered.Add((a, b));
                    }
                touching = now;
                foreach (var (a, b) in entered)
                {
                    Notify(a, b);
                    Notify(b, a);
                }
            }

            static void Notify(Collider2D self, Collider2D other)
            {
                if (!self.isActiveAndEnabled || !other.isActiveAndEnabled) return;
                self.gameObject.SendMessage("OnTriggerEnter2D", other);
                var body = self.GetComponentInParent<Rigidbody2D>();
                if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage("OnTriggerEnter2D", other);
            }
        }
        #endregion
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void Advance()
        {
            // Each frame lasts exactly FrameTime, whereas Unity's deltaTime follows the real frame
            // rate.
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }
    }

    public enum KeyCode { None, Space, Return, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, A, D, S, W }
    public enum TouchPhase { Began }
    public struct Touch { public TouchPhase phase; }

    /// <summary>Taps and key presses queued by the host reach the scripts in the next frame.</summary>
    public static class Input
    {
        static bool tapQueued, tapped;
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        public static void QueueTap() => tapQueued = true;
        public static void QueueKey(KeyCode key) => queued.Add(key);

        public static bool GetMouseButtonDown(int button) => button == 0 && tapped;
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        /// <summary>
        /// No touches are ever reported; a queued tap reaches scripts only as mouse button 0.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];

        internal static void NextFrame()
        {
            tapped = tapQueued;
            tapQueued = false;
            pressed.Clear();
            pressed.UnionWith(queued);
            queued.Clear();
        }

        internal static void Clear()
        {
            tapQueued = tapped = false;
            queued.Clear();
            pressed.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message)
        {
            Engine.Errors.Add(message?.ToString());
            Console.WriteLine("error: " + message);
        }

        public static void LogException(Exception e)
        {
            Engine.Errors.Add(e.ToString());
            Console.WriteLine("exception: " + e);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Prints the URL, while Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("url: " + url);
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, settable fields; Unity's width and height are read-only and report the display's
        /// size.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }
}
