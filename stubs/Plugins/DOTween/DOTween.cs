// Stands in for DOTween (DG.Tweening): tweens and sequences that advance with the engine's frames (a
// hidden runner object's Update, by Time.deltaTime), change their values over their duration with
// their ease, and call OnUpdate each step and OnComplete at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InQuad, OutQuad, InCubic, OutCubic }

    public enum PathType { Linear, CatmullRom }

    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal bool started;
        internal bool completed;
        internal bool killed;

        // Kills the tween; with complete, it first jumps to its end (and calls OnComplete).
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete && !completed) Goto(duration);
            killed = true;
        }

        // Sets the tween to the time (0..duration) from its start, as a frame step or its sequence does.
        internal void Goto(float time)
        {
            if (killed || completed) return;
            if (!TargetAlive())
            {
                killed = true;
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed = Math.Min(Math.Max(time, 0f), duration);
            Apply(elapsed);
            if (onUpdate != null) onUpdate();
            if (elapsed >= duration && !killed)
            {
                completed = true;
                if (onComplete != null) onComplete();
            }
        }

        // A tween on a destroyed object dies silently.
        bool TargetAlive()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return (object)unityTarget == null || unityTarget != null;
        }

        internal abstract void Startup();

        internal abstract void Apply(float time);

        internal float Eased(float time)
        {
            float t = duration <= 0f ? 1f : time / duration;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return t * (2f - t); // OutQuad, also the default ease
            }
        }
    }

    // A tween of one value: startup reads where it starts from, apply sets the value for the eased position.
    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() { startup(); }

        internal override void Apply(float time) { apply(Eased(time)); }
    }

    // Tweens and intervals one after another on a linear timeline.
    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { }

        internal void Add(Tween tween)
        {
            DOTween.Unregister(tween);
            items.Add(new KeyValuePair<float, Tween>(duration, tween));
            duration += tween.duration;
        }

        internal void AddInterval(float interval) { duration += interval; }

        internal override void Startup() { }

        internal override void Apply(float time)
        {
            foreach (KeyValuePair<float, Tween> item in items)
                if (item.Key <= time) item.Value.Goto(time - item.Key);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        static TweenRunner runner;

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return Register(new Tweener(null, duration, () => from = getter(), t => setter(from + (endValue - from) * t)));
        }

        // Kills the running tweens of the target; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in active.ToArray())
            {
                if (tween.killed || !Equals(tween.target, targetOrId)) continue;
                tween.Kill(complete);
                count++;
            }
            active.RemoveAll(t => t.killed);
            return count;
        }

        internal static T Register<T>(T tween) where T : Tween
        {
            active.Add(tween);
            if (runner == null)
            {
                GameObject holder = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                runner = holder.AddComponent<TweenRunner>();
            }
            return tween;
        }

        internal static void Unregister(Tween tween)
        {
            active.Remove(tween);
        }

        // One frame step of every running tween.
        internal static void Step(float deltaTime)
        {
            foreach (Tween tween in active.ToArray())
            {
                try
                {
                    tween.Goto(tween.elapsed + deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.killed = true;
                }
                if (tween.completed) tween.killed = true;
            }
            active.RemoveAll(t => t.killed);
        }
    }

    // The hidden object whose frames move the tweens.
    internal class TweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }
    }
}
