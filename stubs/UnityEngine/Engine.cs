// Part of the stand-in for the Unity engine: the player loop (frames, lifecycle calls, Invoke, coroutines, fades, Destroy).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs the player loop over the object tree held in roots. Each Frame advances game time by
    /// the real time since the previous frame, or by one frame interval the first time. It then
    /// calls Start and Update on running behaviours, followed by due Invoke calls, coroutine steps,
    /// alpha fades and queued destroys, in that order. RunFor, RunUntil and ConsoleScreen pace
    /// frames through Pace against Application.targetFrameRate. Script messages are found by
    /// reflection and cached per type, name and parameter count, and an exception they throw is
    /// logged so the frame goes on. Reset clears this shared static state together with that of the
    /// other engine classes.
    /// </summary>
    public static class Engine
    {
        private const BindingFlags DeclaredMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class Fade
        {
            public CanvasRenderer Renderer;
            public float From;
            public float To;
            public float Duration;
            public float Elapsed;
        }

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        private static readonly List<Fade> fades = new List<Fade>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        private static int frameCount;
        private static double gameTime;
        private static double lastFrameAt = -1;

        private static int FrameRate
        {
            get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30; }
        }

        // Fresh engine state: every object is forgotten (without callbacks) and the statics go back to their defaults.
        public static void Reset()
        {
            foreach (GameObject go in Traverse(false))
            {
                go.destroyed = true;
                foreach (Component component in go.components)
                {
                    component.destroyed = true;
                }
            }
            roots.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            invokes.Clear();
            fades.Clear();
            frameCount = 0;
            gameTime = 0;
            lastFrameAt = -1;
            Time.deltaTime = 0f;
            Time.time = 0f;
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            Camera.Reset();
            Resources.Reset();
            ConsoleScreen.Reset();
        }

        public static void Frame()
        {
            frameCount++;
            double now = clock.Elapsed.TotalSeconds;
            // The delta has no cap here, whereas Unity limits Time.deltaTime to
            // Time.maximumDeltaTime after a long stall.
            double delta = lastFrameAt < 0 ? 1.0 / FrameRate : now - lastFrameAt;
            lastFrameAt = now;
            gameTime += delta;
            Time.deltaTime = (float)delta;
            Time.time = (float)gameTime;
            Input.BeginFrame();

            // Frame has no FixedUpdate or LateUpdate pass as Unity does; scripts get only Start
            // and Update from it.
            foreach (MonoBehaviour behaviour in RunningBehaviours())
            {
                if (!behaviour.started && behaviour.IsRunning && behaviour.awakened)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in RunningBehaviours())
            {
                if (behaviour.started && behaviour.IsRunning)
                {
                    Call(behaviour, "Update");
                }
            }
            RunInvokes();
            RunCoroutines();
            RunFades();
            Input.EndFrame();
            RunDestroys();
        }

        // Frames paced by Application.targetFrameRate for that long in real time.
        public static void RunFor(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            double next = 0;
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                Frame();
                next = Pace(watch, next);
            }
        }

        // Paced frames until condition() holds after a frame; false on timeout.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            double next = 0;
            while (true)
            {
                Frame();
                if (condition())
                {
                    return true;
                }
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                next = Pace(watch, next);
            }
        }

        // OnApplicationQuit on every behaviour that has been awake.
        public static void Quit()
        {
            // Only OnApplicationQuit is sent; Unity goes on to send OnDisable and OnDestroy as the
            // application shuts down.
            foreach (GameObject go in Traverse(false))
            {
                foreach (Component component in go.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.awakened && Object.IsAlive(behaviour))
                    {
                        Call(behaviour, "OnApplicationQuit");
                    }
                }
            }
        }

        // Sleeps until the next frame is due; returns when that is.
        internal static double Pace(Stopwatch watch, double next)
        {
            next += 1.0 / FrameRate;
            double wait = next - watch.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
                return next;
            }
            return watch.Elapsed.TotalSeconds;
        }

        // Objects depth first in sibling order; activeOnly skips inactive objects and what lies below them.
        internal static List<GameObject> Traverse(bool activeOnly)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (Transform root in roots)
            {
                Collect(root, activeOnly, found);
            }
            return found;
        }

        // The object itself and everything below it.
        internal static List<GameObject> Subtree(GameObject go, bool activeSelfOnly)
        {
            List<GameObject> found = new List<GameObject>();
            found.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child, activeSelfOnly, found);
            }
            return found;
        }

        private static void Collect(Transform transform, bool activeOnly, List<GameObject> found)
        {
            if (activeOnly && !transform.owner.activeSelfValue)
            {
                return;
            }
            found.Add(transform.owner);
            foreach (Transform child in transform.children)
            {
                Collect(child, activeOnly, found);
            }
        }

        private static List<MonoBehaviour> RunningBehaviours()
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject go in Traverse(true))
            {
                foreach (Component component in go.components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.enabledValue)
                    {
                        found.Add(behaviour);
                    }
                }
            }
            return found;
        }

        private static List<MonoBehaviour> BehavioursBelow(GameObject go)
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject member in Subtree(go, true))
            {
                foreach (Component component in member.components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        found.Add(behaviour);
                    }
                }
            }
            return found;
        }

        // go has just become active in the hierarchy: Awake (first time) and OnEnable below it.
        internal static void Activate(GameObject go)
        {
            foreach (MonoBehaviour behaviour in BehavioursBelow(go))
            {
                if (Object.IsAlive(behaviour) && behaviour.owner.activeInHierarchy)
                {
                    Awaken(behaviour);
                }
            }
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (!behaviour.awakened)
            {
                behaviour.awakened = true;
                Call(behaviour, "Awake");
            }
            if (Object.IsAlive(behaviour) && behaviour.enabledValue && !behaviour.onEnableCalled && behaviour.owner.activeInHierarchy)
            {
                behaviour.onEnableCalled = true;
                Call(behaviour, "OnEnable");
            }
        }

        // go has just become inactive in the hierarchy: OnDisable below it, and its coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            List<MonoBehaviour> behaviours = BehavioursBelow(go);
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Object.IsAlive(behaviour) && behaviour.onEnableCalled && !behaviour.owner.activeInHierarchy)
                {
                    behaviour.onEnableCalled = false;
                    Call(behaviour, "OnDisable");
                }
            }
            StopCoroutines(behaviours);
        }

        private static void StopCoroutines(List<MonoBehaviour> behaviours)
        {
            HashSet<MonoBehaviour> stopped = new HashSet<MonoBehaviour>(behaviours, ReferenceEqualityComparer.Instance);
            foreach (Coroutine coroutine in coroutines)
            {
                if (stopped.Contains(coroutine.owner) && !coroutine.owner.owner.activeInHierarchy)
                {
                    coroutine.done = true;
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component component = obj as Component;
            if (component == null)
            {
                obj.destroyed = true;
                return;
            }
            if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
                return;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Call(behaviour, "OnDisable");
                }
                if (behaviour.awakened)
                {
                    Call(behaviour, "OnDestroy");
                }
            }
            component.owner.components.Remove(component);
            component.destroyed = true;
        }

        // OnDisable and OnDestroy for the object and its children, then the whole subtree is gone.
        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> members = Subtree(go, false);
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject member in members)
            {
                foreach (Component component in member.components)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Call(behaviour, "OnDisable");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.awakened)
                {
                    Call(behaviour, "OnDestroy");
                }
            }
            go.transform.Siblings.Remove(go.transform);
            foreach (GameObject member in members)
            {
                member.destroyed = true;
                foreach (Component component in member.components)
                {
                    component.destroyed = true;
                }
            }
        }

        private static void RunDestroys()
        {
            // Destroys asked for by OnDestroy are done in the same frame.
            for (int round = 0; round < 100 && pendingDestroy.Count > 0; round++)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    if (Object.IsAlive(obj))
                    {
                        DestroyNow(obj);
                    }
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, Type[] parameters)
        {
            MethodInfo method;
            if (methods.TryGetValue((type, name, parameters.Length), out method))
            {
                return method;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(name, DeclaredMethods, null, parameters, null);
                if (method != null)
                {
                    break;
                }
            }
            methods[(type, name, parameters.Length)] = method;
            return method;
        }

        internal static void Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), name, Type.EmptyTypes);
            if (method != null)
            {
                // The return value is dropped, so a Start written as an IEnumerator never runs its
                // body here, while Unity starts such a Start as a coroutine.
                Invoke(method, behaviour, null);
            }
        }

        // An exception from a script is logged as Unity does, and the frame goes on.
        internal static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            catch (Exception e)
            {
                LogScriptException(e);
            }
        }

        internal static void LogScriptException(Exception e)
        {
            Debug.Write(LogType.Error, e.GetType().Name + ": " + e.Message, e.StackTrace ?? string.Empty);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            MethodInfo method = FindMethod(owner.GetType(), methodName, Type.EmptyTypes);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            InvokeCall call = new InvokeCall();
            call.Owner = owner;
            call.MethodName = methodName;
            call.Method = method;
            call.Due = gameTime + time;
            call.Rate = repeatRate;
            invokes.Add(call);
        }

        // Due calls run for running behaviours; a one-shot call due while its behaviour is not running is dropped.
        private static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.Cancelled || call.Due > gameTime)
                {
                    continue;
                }
                if (!Object.IsAlive(call.Owner))
                {
                    call.Cancelled = true;
                    continue;
                }
                if (call.Rate > 0)
                {
                    call.Due += call.Rate;
                    if (call.Due <= gameTime)
                    {
                        call.Due = gameTime + call.Rate;
                    }
                }
                else
                {
                    call.Cancelled = true;
                }
                // A disabled script gets no call here, though Unity still runs Invoke calls on a
                // script that has only been disabled.
                if (call.Owner.IsRunning)
                {
                    Invoke(call.Method, call.Owner, null);
                }
            }
            invokes.RemoveAll(call => call.Cancelled);
        }

        // Runs the routine to its next yield and records what it waits for.
        internal static void Step(Coroutine coroutine)
        {
            coroutine.lastStepFrame = frameCount;
            coroutine.resumeAt = 0;
            coroutine.waitFor = null;
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                LogScriptException(e);
                more = false;
            }
            if (!more)
            {
                coroutine.done = true;
                return;
            }
            object yielded = coroutine.routine.Current;
            if (yielded is WaitForSeconds wait)
            {
                coroutine.resumeAt = gameTime + wait.seconds;
            }
            else if (yielded is Coroutine other)
            {
                coroutine.waitFor = other;
            }
            else if (yielded is System.Collections.IEnumerator nested)
            {
                coroutine.waitFor = coroutine.owner.StartCoroutine(nested);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done)
                {
                    continue;
                }
                if (!Object.IsAlive(coroutine.owner))
                {
                    coroutine.done = true;
                    continue;
                }
                // A disabled script's coroutines pause here until it is enabled again, whereas
                // Unity keeps running them and stops them only when the object is deactivated or
                // destroyed.
                if (!coroutine.owner.IsRunning || coroutine.lastStepFrame >= frameCount || gameTime < coroutine.resumeAt)
                {
                    continue;
                }
                if (coroutine.waitFor != null && !coroutine.waitFor.done)
                {
                    continue;
                }
                Step(coroutine);
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        internal static void StartFade(CanvasRenderer renderer, float alpha, float duration)
        {
            fades.RemoveAll(fade => fade.Renderer == renderer);
            if (duration <= 0f)
            {
                renderer.SetAlpha(alpha);
                return;
            }
            Fade added = new Fade();
            added.Renderer = renderer;
            added.From = renderer.GetAlpha();
            added.To = alpha;
            added.Duration = duration;
            fades.Add(added);
        }

        private static void RunFades()
        {
            foreach (Fade fade in fades.ToArray())
            {
                if (!Object.IsAlive(fade.Renderer))
                {
                    fades.Remove(fade);
                    continue;
                }
                fade.Elapsed += Time.deltaTime;
                float progress = Math.Min(1f, fade.Elapsed / fade.Duration);
                fade.Renderer.SetAlpha(fade.From + (fade.To - fade.From) * progress);
                if (progress >= 1f)
                {
                    fades.Remove(fade);
                }
            }
        }
    }
}
