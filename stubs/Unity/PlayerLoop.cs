// Stands in for Unity's player loop and clock (UnityEngine): Time, and PlayerLoop.Step, one frame of the
// behaviour life cycle (FixedUpdate, the physics step, Update, LateUpdate).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>The clock that PlayerLoop.Step advances; realtimeSinceStartup follows the steps too.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class PlayerLoop
    {
        private static readonly string[] s_names = { "Awake", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDestroy" };
        private const int AwakeMessage = 0, StartMessage = 1, FixedUpdateMessage = 2, UpdateMessage = 3, LateUpdateMessage = 4;
        internal const int OnDestroyMessage = 5;

        private static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();
        // In creation order.
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();

        /// <summary>
        /// One frame: the clock moves on (deltaTime capped at 1/3 s), then FixedUpdate on every live
        /// behaviour (deltaTime reads fixedDeltaTime meanwhile, as in Unity), every live Rigidbody
        /// integrated by fixedDeltaTime, Update, LateUpdate. A behaviour gets Start before its first
        /// message. An exception in a message propagates.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            float dt = Math.Min(deltaTime, 1f / 3f);
            Time.time += dt;
            Time.frameCount++;

            Time.deltaTime = Time.fixedDeltaTime;
            Run(FixedUpdateMessage);
            foreach (Rigidbody body in s_bodies.ToArray())
                if (!body.m_destroyed && body.gameObject.activeInHierarchy) body.Integrate(Time.fixedDeltaTime);
            Time.deltaTime = dt;
            Run(UpdateMessage);
            Run(LateUpdateMessage);
        }

        private static bool Live(MonoBehaviour b) => b.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy;

        private static void Run(int message)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!Live(b)) continue;
                if (!b.m_started)
                {
                    b.m_started = true;
                    Send(b, StartMessage);
                    if (!Live(b)) continue;
                }
                Send(b, message);
            }
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour b) s_behaviours.Add(b);
            else if (c is Rigidbody r) s_bodies.Add(r);
            else if (c is Camera cam) Camera.s_all.Add(cam);
        }

        internal static void Unregister(Component c)
        {
            if (c is MonoBehaviour b) s_behaviours.Remove(b);
            else if (c is Rigidbody r) s_bodies.Remove(r);
            else if (c is Camera cam) Camera.s_all.Remove(cam);
        }

        internal static void Awake(MonoBehaviour b)
        {
            b.m_awoken = true;
            Send(b, AwakeMessage);
        }

        /// <summary>Calls the message if the behaviour's type or a base declares it, public or not.</summary>
        internal static void Send(MonoBehaviour b, int message)
        {
            Type type = b.GetType();
            if (!s_methods.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = new MethodInfo[s_names.Length];
                for (int i = 0; i < methods.Length; i++)
                    for (Type t = type; methods[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        methods[i] = t.GetMethod(s_names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                            | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[type] = methods;
            }

            if (methods[message] == null) return;
            try
            {
                methods[message].Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
