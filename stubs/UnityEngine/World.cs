// Stand-in for Unity's player loop and Time: the scene's objects, the MonoBehaviour messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), deferred
// Destroy and rigidbody integration. World.Run(seconds) is the one entry point for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Each frame here is one fixed step, so deltaTime always equals fixedDeltaTime and Update
        /// runs once per FixedUpdate, whereas Unity's frame time varies.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float time { get; internal set; }
        public static float fixedTime => time;
    }

    public static class World
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<GameObject> Live => objects.Where(o => o && o.Live);

        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        /// <summary>Awake then OnEnable, as Unity does when a behaviour becomes active.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b && b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (var t = b.GetType(); t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            mi?.Invoke(b, null);
        }

        /// <summary>Runs the scene for the given seconds in fixed steps; returns the frames run.</summary>
        public static int Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < frames; i++) Step();
            return frames;
        }

        private static void Step()
        {
            foreach (var b in Behaviours())
                if (!b.started && b) { b.started = true; Send(b, "Start"); }
            Tick("FixedUpdate");
            foreach (var rb in Live.SelectMany(o => o.GetComponents<Rigidbody>()).ToList()) rb.Integrate(Time.fixedDeltaTime);
            Tick("Update");
            Tick("LateUpdate");
            Time.time += Time.fixedDeltaTime;
            foreach (var d in pendingDestroy.Where(d => d.at <= Time.time + 1e-4f).ToList())
            {
                pendingDestroy.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
            objects.RemoveAll(o => !o);
        }

        private static void Tick(string message)
        {
            foreach (var b in Behaviours())
                if (b && b.started && b.enabled && b.gameObject.Live) Send(b, message);
        }

        private static List<MonoBehaviour> Behaviours() =>
            Live.SelectMany(o => o.GetComponents<MonoBehaviour>()).Where(b => b.enabled && b.awoken).ToList();
    }
}
