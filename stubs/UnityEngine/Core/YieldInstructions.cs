// Stand-in for Unity's yield instructions (YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine,
// AsyncOperation): headless; EngineLoop's coroutine runner waits on them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A running coroutine; yield it to wait until it ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waitingOn;
        internal float m_resumeTime;
        internal bool m_done;
        internal int m_stepFrame;

        internal Coroutine() { }
    }

    // Work that finishes later (a web request's Send()); the coroutine runner polls isDone.
    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;

        public virtual bool isDone
        {
            get { return m_isDone; }
            internal set { m_isDone = value; }
        }
    }
}
