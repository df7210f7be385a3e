// Stands in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents that keep and call their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Holds only listeners added in code; this stub has no persistent, inspector-set
        /// listeners, which Unity's events also invoke.
        /// </summary>
        readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate listener) { if (listener != null) _listeners.Add(listener); }
        protected void RemoveDelegate(Delegate listener) { _listeners.Remove(listener); }
        protected List<Delegate> Snapshot() { return new List<Delegate>(_listeners); }

        public void RemoveAllListeners() { _listeners.Clear(); }
        public int GetListenerCount() { return _listeners.Count; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
