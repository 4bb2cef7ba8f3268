// Stand-in for the frame loop that the Unity engine runs: Awake, Start, Update, coroutines and
// rigidbodies, one frame at each Step. Reset clears the world, the stand-ins' static state included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        class Routine
        {
            public IEnumerator body;
            public float resumeTime;
            public int frame;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> added = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;

        public static IReadOnlyList<GameObject> Objects => objects;

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        internal static void Added(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                added.Add(behaviour);
            }
        }

        public static void Reset()
        {
            objects.Clear();
            added.Clear();
            behaviours.Clear();
            routines.Clear();
            frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            PlayerPrefs.values.Clear();
            UltimateJoystick.joysticks.Clear();
            AdColony.Ads.Clear();
            AppLovin.Clear();
        }

        public static void Step(float seconds)
        {
            frameCount++;
            // Awake and Start run together at the next Step after a component is added; Unity
            // calls Awake inside AddComponent on an active object and skips Start while a
            // behaviour is disabled.
            List<MonoBehaviour> waking = added.Where(b => b.gameObject.activeInHierarchy).ToList();
            added.RemoveAll(waking.Contains);
            waking.ForEach(b => Call(b, "Awake"));
            waking.ForEach(b => Call(b, "Start"));
            behaviours.AddRange(waking);

            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour behaviour in behaviours.ToList())
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "Update");
                }
            }

            foreach (Routine routine in routines.ToList())
            {
                if (routine.frame < frameCount && Time.time >= routine.resumeTime)
                {
                    Advance(routine);
                }
            }

            foreach (GameObject gameObject in objects.Where(o => o.activeInHierarchy))
            {
                Rigidbody body = gameObject.GetComponent<Rigidbody>();
                if (body != null)
                {
                    // Velocity alone moves the body, with no gravity or collisions, unlike Unity's
                    // physics.
                    body.transform.position += body.velocity * Time.deltaTime;
                }
            }
        }

        // Runs the routine up to its first yield at once.
        internal static Coroutine StartCoroutine(IEnumerator body)
        {
            var routine = new Routine { body = body };
            // Routines are not tied to their behaviour, so deactivating its object does not stop
            // them as in Unity.
            routines.Add(routine);
            Advance(routine);
            return new Coroutine();
        }

        static void Advance(Routine routine)
        {
            bool running = false;
            try
            {
                running = routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Log(e);
            }
            if (!running)
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = frameCount;
            routine.resumeTime = Time.time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0f);
        }

        static void Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException);
            }
        }

        // An exception is logged and the frame goes on, as in Unity.
        static void Log(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
    }
}
