// Stand-in for Unity's scripting runtime (headless): messages called by name on the script's runtime type, private
// ones too; the coroutine runner; Invoke. An exception in a script is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        // The method `name` of the type or its bases (the most derived one; fewest parameters first).
        internal static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            MethodInfo found;
            if (s_cache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                        && (found == null || m.GetParameters().Length < found.GetParameters().Length))
                        found = m;
            s_cache[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                IEnumerator routine = result as IEnumerator;
                if (routine != null && target.m_gameObject.activeInHierarchy) Coroutines.Start(target, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine();
            c.m_owner = owner;
            c.m_methodName = methodName;
            c.m_stack.Push(routine);
            s_running.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until it waits on something (nested enumerators run in place) or ends.
        static void Step(Coroutine c)
        {
            c.m_stepFrame = Time.frameCount;
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.m_stack.Push((IEnumerator)y);
                    continue;
                }
                c.m_waitingOn = y;
                if (y is WaitForSeconds) c.m_resumeTime = Time.time + ((WaitForSeconds)y).m_seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_running.Remove(c);
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_done) continue;
                if (!c.m_owner || !c.m_owner.m_gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                object w = c.m_waitingOn;
                bool ready;
                // Yield values other than those tested here, WaitForFixedUpdate included, resume
                // on the next frame in this stub, while Unity resumes WaitForFixedUpdate after the
                // next physics step.
                if (endOfFrame) ready = w is WaitForEndOfFrame;
                else if (w is WaitForEndOfFrame || c.m_stepFrame == Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.m_resumeTime;
                else if (w is Coroutine) ready = ((Coroutine)w).m_done;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else ready = true;
                if (ready) Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_running.ToArray())
                if ((object)c.m_owner == owner && match(c)) Finish(c);
        }
    }

    internal static class Invokes
    {
        class Entry
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due;
        }

        static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time)
        {
            s_entries.Add(new Entry { owner = owner, method = method, due = Time.time + time });
        }

        internal static void Cancel(MonoBehaviour owner)
        {
            s_entries.RemoveAll(e => (object)e.owner == owner);
        }

        internal static void Run()
        {
            foreach (Entry e in s_entries.ToArray())
            {
                if (!s_entries.Contains(e) || e.due > Time.time) continue;
                if (!e.owner)
                {
                    s_entries.Remove(e);
                    continue;
                }
                s_entries.Remove(e);
                if (Messages.Find(e.owner.GetType(), e.method) == null)
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Messages.Send(e.owner, e.method);
            }
        }
    }
}
