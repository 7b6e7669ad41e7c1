// Stand-in for the Unity engine: the frame driver that runs messages, coroutines, invokes and destroys.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        private sealed class PendingDestroy
        {
            public Object target;
            public float due;
        }

        private sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
            public bool cancelled;
        }

        // Raised in the fixed step after FixedUpdate: the physics moves bodies here.
        public static event Action PhysicsStep;

        // Raised by Clear after every object is gone, so other parts of the stand-ins reset their static state.
        public static event Action Cleared;

        // Advances one frame by dt seconds (unscaled).
        public static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            // The scaled step is taken in full with no cap, while in Unity Time.deltaTime never
            // exceeds Time.maximumDeltaTime, so one long dt moves Time.time, Time.fixedDeltaTime
            // and the single fixed step further here than Unity would in one frame.
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            RunStarts();

            if (Time.timeScale > 0f)
            {
                // One fixed step per frame, as long as the frame's scaled time (dt at the normal time scale).
                Time.fixedDeltaTime = Time.deltaTime;
                ForEachRunning("FixedUpdate");
                PhysicsStep?.Invoke();
                ResumeCoroutines(Coroutine.Wait.FixedUpdate);
            }

            ForEachRunning("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            ForEachRunning("LateUpdate");
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
        }

        // Destroys every object at once and resets time: each test starts clean.
        public static void Clear()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed && go.transform != null && go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.isDestroyed)
                {
                    DestroyNow(go);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            Time.Reset();
            Cleared?.Invoke();
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static List<GameObject> AllGameObjects()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (!go.isDestroyed)
                {
                    result.Add(go);
                }
            }
            return result;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            bool wantsGameObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (wantsGameObjects)
                {
                    result.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result;
        }

        // ---- messages ----

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (c.owner.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (!mb.isDestroyed && mb.enabledFlag && !mb.enableNotified && mb.owner.activeInHierarchy)
            {
                mb.enableNotified = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (mb.enableNotified)
            {
                mb.enableNotified = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.isDestroyed || mb.owner == null || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (mb.enabledFlag)
            {
                Wake(mb);
            }
            else
            {
                Sleep(mb);
            }
        }

        internal static void ActiveChanged(GameObject root, bool nowActive)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree)
            {
                if (go.isDestroyed)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.isDestroyed)
                    {
                        continue;
                    }
                    if (nowActive && go.activeInHierarchy)
                    {
                        Wake(mb);
                    }
                    else if (!nowActive && !go.activeInHierarchy)
                    {
                        Sleep(mb);
                        StopCoroutines(mb, co => true);
                    }
                }
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            if (go.transform != null)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    CollectTree(child.gameObject, tree);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        private static void ForEachRunning(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            coroutines.Add(c);
            Advance(c);
        }

        // Runs a coroutine to its next yield; when it ends, those that waited on it go on at once, as in Unity.
        private static void Advance(Coroutine c)
        {
            c.Advance();
            if (!c.finished)
            {
                return;
            }
            coroutines.Remove(c);
            foreach (Coroutine waiter in coroutines.ToArray())
            {
                if (waiter.awaited == c && !waiter.finished && !waiter.owner.isDestroyed && waiter.owner.owner != null && waiter.owner.owner.activeInHierarchy)
                {
                    Advance(waiter);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner && match(c))
                {
                    c.finished = true;
                    coroutines.Remove(c);
                }
            }
        }

        private static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished)
                {
                    coroutines.Remove(c);
                    continue;
                }
                if (c.owner.isDestroyed || c.owner.owner == null || !c.owner.owner.activeInHierarchy)
                {
                    c.finished = true;
                    coroutines.Remove(c);
                    continue;
                }
                if (c.Ready(phase))
                {
                    Advance(c);
                }
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new PendingInvoke { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            foreach (PendingInvoke p in invokes)
            {
                if (p.target == target && (method == null || p.method == method))
                {
                    p.cancelled = true;
                }
            }
            invokes.RemoveAll(p => p.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            foreach (PendingInvoke p in invokes)
            {
                if (!p.cancelled && p.target == target && (method == null || p.method == method))
                {
                    return true;
                }
            }
            return false;
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke p in invokes.ToArray())
            {
                if (p.cancelled || Time.time < p.due)
                {
                    continue;
                }
                if (p.target.isDestroyed)
                {
                    p.cancelled = true;
                    continue;
                }
                if (p.repeat > 0f)
                {
                    p.due += p.repeat;
                }
                else
                {
                    p.cancelled = true;
                }
                if (!p.target.owner.activeInHierarchy)
                {
                    continue;
                }
                MethodInfo m = Messages.Find(p.target.GetType(), p.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + p.target.GetType().Name + "." + p.method + " couldn't be called.");
                    continue;
                }
                Messages.Call(m, p.target, null);
            }
            invokes.RemoveAll(p => p.cancelled);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add(new PendingDestroy { target = obj, due = Time.time + Mathf.Max(0f, t) });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy p in pendingDestroys.ToArray())
            {
                if (Time.time >= p.due)
                {
                    pendingDestroys.Remove(p);
                    if (!p.target.isDestroyed)
                    {
                        DestroyNow(p.target);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                if (t.owner != null && t.owner.transform == t)
                {
                    Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                obj.DestroyInternal();
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.DestroyInternal();
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            // OnDisable then OnDestroy for each behaviour of the tree, parents first.
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.isDestroyed)
                    {
                        Sleep(mb);
                    }
                }
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.isDestroyed && mb.awoken)
                    {
                        Messages.Send(mb, "OnDestroy");
                    }
                }
            }
            Transform parent = go.transform != null ? go.transform.parentTransform : null;
            if (parent != null)
            {
                parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
            }
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components)
                {
                    Forget(c);
                    c.DestroyInternal();
                }
                g.DestroyInternal();
                gameObjects.Remove(g);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Sleep(mb);
                if (mb.awoken && !mb.isDestroyed)
                {
                    Messages.Send(mb, "OnDestroy");
                }
            }
            Forget(c);
            c.DestroyInternal();
            if (c.owner != null)
            {
                c.owner.components.Remove(c);
            }
        }

        private static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
        }
    }
}
