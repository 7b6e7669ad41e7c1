// Stand-in for the Unity engine: Behaviour, MonoBehaviour (messages, Invoke, coroutines) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (this is MonoBehaviour mb)
                {
                    Engine.EnabledChanged(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && !isDestroyed && owner != null && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableNotified;

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("StartCoroutine: routine is null");
            }
            if (isDestroyed || owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, null);
            Engine.StartCoroutine(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Engine.StopCoroutines(this, c => c == routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null)
            {
                Engine.StopCoroutines(this, c => c.routine == routine);
            }
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time, -1f);
        }

        internal bool ReceiveMessage(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, 1) ?? Messages.Find(GetType(), methodName, 0);
            if (m == null)
            {
                return false;
            }
            object result = Messages.Call(m, this, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (result is IEnumerator routine && owner.activeInHierarchy)
            {
                Engine.StartCoroutine(new Coroutine(this, routine, methodName));
            }
            return true;
        }
    }

    // Finds a behaviour's messages (Awake, Update, ...) by name, private ones and those of base classes too.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, parameterCount), out MethodInfo found))
                {
                    return found;
                }
                MethodInfo result = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && result == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                        {
                            result = m;
                            break;
                        }
                    }
                }
                cache[(type, name, parameterCount)] = result;
                return result;
            }
        }

        internal static object Call(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // Calls a parameterless message on any object if its class has one.
        internal static void Call0(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m != null)
            {
                Call(m, target, null);
            }
        }

        // Runs a message if the class has one; a message that returns IEnumerator (Start) runs as a coroutine.
        internal static void Send(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m == null)
            {
                return;
            }
            object result = Call(m, mb, null);
            if (result is IEnumerator routine && !mb.isDestroyed && mb.owner != null && mb.owner.activeInHierarchy)
            {
                Engine.StartCoroutine(new Coroutine(mb, routine, name));
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < waitUntil;
                if (!wait)
                {
                    waitUntil = -1f;
                }
                return wait;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            Frame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Other
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal float resumeTime;
        internal int yieldFrame;
        internal Coroutine awaited;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Ready(Wait phase)
        {
            if (finished)
            {
                return false;
            }
            if (awaited != null)
            {
                return phase == Wait.Frame && awaited.finished;
            }
            switch (wait)
            {
                case Wait.Frame:
                    return phase == Wait.Frame && yieldFrame < Time.frameCount;
                case Wait.Seconds:
                    return phase == Wait.Frame && yieldFrame < Time.frameCount && Time.time >= resumeTime;
                default:
                    return phase == wait;
            }
        }

        // Runs the coroutine to its next yield.
        internal void Advance()
        {
            awaited = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                    stack.Clear();
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                yieldFrame = Time.frameCount;
                switch (current)
                {
                    case null:
                        wait = Wait.Frame;
                        return;
                    case WaitForSeconds w:
                        wait = Wait.Seconds;
                        resumeTime = Time.time + w.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        wait = Wait.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        wait = Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.finished)
                        {
                            continue;
                        }
                        awaited = other;
                        wait = Wait.Other;
                        return;
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    default:
                        wait = Wait.Frame;
                        return;
                }
            }
            finished = true;
        }
    }
}
