// Stands in for Unity's UnityEngine.Animator: remembers the state it was told to play and its parameters;
// no animation runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly HashSet<string> _triggers = new HashSet<string>();

        public float speed = 1f;

        // The state last asked for by Play or CrossFade.
        public string currentState { get; private set; }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }

        public void CrossFade(string stateName, float transitionDuration) { currentState = stateName; }

        public void SetTrigger(string name) { _triggers.Add(name); }
        public void ResetTrigger(string name) { _triggers.Remove(name); }
        public void SetBool(string name, bool value) { _bools[name] = value; }
        public bool GetBool(string name) { bool v; return _bools.TryGetValue(name, out v) && v; }
        public float GetFloat(string name) { float v; _floats.TryGetValue(name, out v); return v; }
    }
}
