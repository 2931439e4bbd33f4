// Stand-in for DOTween (DG.Tweening): tweens advanced by Engine.Step, linear, with loops, sequences and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Kept on the tween, not applied: every tween runs linearly.
    public enum Ease { Linear, OutBounce, OutElastic }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, LocalAxisAdd }

    public enum PathType { Linear }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.TweenStep += Step;
            Engine.ResetHooks += Clear;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        // Kills the running (not nested) tweens on target; complete first moves them to their end.
        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || t.completed || !ReferenceEquals(t.target, target)) continue;
                if (complete && t.loops >= 0) t.Goto(t.FullDuration);
                t.killed = true;
                n++;
            }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        static void Step(float dt)
        {
            // Snapshot: tweens made by callbacks during this step start on the next one.
            foreach (var t in tweens.ToArray())
            {
                if (t.nested || t.killed || t.completed) continue;
                t.elapsed += dt;
                t.Goto(t.elapsed);
            }
            tweens.RemoveAll(t => t.nested || t.killed || t.completed);
        }

        static void Clear()
        {
            foreach (var t in tweens) t.killed = true;
            tweens.Clear();
        }
    }

    public abstract class Tween
    {
        internal const double Eps = 1e-6;

        internal object target;
        internal double duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType;
        internal TweenCallback onComplete, onStepComplete;
        internal bool started, completed, killed, nested;
        internal double elapsed;
        internal int loopsDone;

        internal Tween()
        {
            DOTween.Add(this);
        }

        internal double FullDuration
        {
            get { return loops < 0 ? double.PositiveInfinity : duration * Math.Max(loops, 1); }
        }

        // Moves the tween to time t from its start (after its first Goto it reads its start values).
        internal void Goto(double t)
        {
            if (killed || completed) return;
            if (target is UnityEngine.Object o && !o) { killed = true; return; }
            if (!started) { started = true; Begin(); }
            while (t + Eps >= (loopsDone + 1.0) * duration)
            {
                Apply(loopsDone, duration);
                loopsDone++;
                onStepComplete?.Invoke();
                if (killed) return;
                if (loops >= 0 && loopsDone >= Math.Max(loops, 1))
                {
                    completed = true;
                    onComplete?.Invoke();
                    return;
                }
                if (duration <= 0) return;
            }
            Apply(loopsDone, loopsDone == 0 ? t : t - loopsDone * duration);
        }

        internal abstract void Begin();

        // Sets the target for time (0..duration) within loop number loop.
        internal abstract void Apply(int loop, double time);
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;
        Action<float> set;

        // begin reads the start value and returns the setter for a position (0 = start, 1 = end).
        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override void Begin()
        {
            set = begin();
        }

        internal override void Apply(int loop, double time)
        {
            float p = duration > 0 ? (float)Math.Min(time / duration, 1.0) : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            else if (loopType == LoopType.Incremental) p += loop;
            set(p);
        }
    }

    public sealed class Sequence : Tween
    {
        class Item
        {
            public double at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        int armedLoop;

        internal Sequence() { }

        internal void Add(Tween t, TweenCallback callback, double length)
        {
            items.Add(new Item { at = duration, tween = t, callback = callback });
            duration += length;
        }

        internal override void Begin() { }

        // Children run in time order (they are only ever appended, so the list is in time order).
        internal override void Apply(int loop, double time)
        {
            // Sequences ignore loopType here: every loop replays the children forward from the
            // start, whereas DOTween plays the odd loops of a Yoyo sequence backwards.
            if (loop != armedLoop)
            {
                armedLoop = loop;
                foreach (var it in items)
                {
                    it.fired = false;
                    if (it.tween != null) { it.tween.completed = false; it.tween.loopsDone = 0; }
                }
            }
            foreach (var it in items.ToArray())
            {
                if (killed || it.at > time + Eps) break;
                if (it.tween != null) it.tween.Goto(time - it.at);
                else if (!it.fired) { it.fired = true; it.callback?.Invoke(); }
            }
        }
    }

    public class TweenParams
    {
        internal int loops = 1;
        internal LoopType loopType;

        public TweenParams SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            return t;
        }

        public static T SetAs<T>(this T t, TweenParams p) where T : Tween
        {
            return t.SetLoops(p.loops, p.loopType);
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            t.nested = true;
            DOTween.Remove(t);
            s.Add(t, null, t.FullDuration);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.Add(null, callback, 0);
            return s;
        }
    }

    public static class TweenExtensions
    {
        // The engine's coroutines wait on this until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTween(t);
        }

        class WaitForTween : CustomYieldInstruction
        {
            readonly Tween tween;
            public WaitForTween(Tween t) { tween = t; }
            public override bool keepWaiting { get { return !tween.completed && !tween.killed; } }
        }
    }
}
