// Stand-in for DOTween (DG.Tweening): tweens, sequences, loops and eases, advanced once a frame
// by the stand-in engine (StubEngine.FrameTick). A tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease has many more values than the three this stub defines.
    /// </summary>
    public enum Ease { Linear, OutQuad, InQuart }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public abstract class Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal Action onUpdate, onComplete;
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal bool started, killed, lost;

        /// <summary>Captures the start values when the tween first runs.</summary>
        internal virtual void Begin() {}

        /// <summary>Shows the tween at position (0..duration) of loop number loop.</summary>
        internal abstract void Apply(float position, int loop);

        internal float FullDuration => duration * Math.Max(loops, 1);

        /// <summary>Moves to time t since the start; true once finished (completed or lost).</summary>
        internal bool Goto(float t)
        {
            if (target is not null && target == null) {
                lost = killed = true;
                return true;
            }
            if (!started) {
                started = true;
                Begin();
            }
            bool done = duration <= 0 || loops >= 0 && t >= duration * loops;
            int loop = done ? Math.Max(loops - 1, 0) : (int) (t / duration);
            float position = done ? duration : t - loop * duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) position = duration - position;
            Apply(position, loopType == LoopType.Incremental ? loop : 0);
            if (killed) return true;
            onUpdate?.Invoke();
            if (done) {
                killed = true;
                onComplete?.Invoke();
            }
            return done;
        }
    }

    /// <summary>A tween of one value; setup runs at the start and returns the setter for a
    /// progress f (0..1 per loop, loop + f for incremental loops).</summary>
    public class Tweener : Tween
    {
        private readonly Func<Action<float>> setup;
        private Action<float> set;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            DOTween.Add(this);
        }

        internal override void Begin() { set = setup(); }

        internal override void Apply(float position, int loop)
        {
            set(loop + Evaluate(ease, duration > 0 ? position / duration : 1));
        }

        private static float Evaluate(Ease ease, float x)
        {
            switch (ease) {
                case Ease.Linear: return x;
                case Ease.InQuart: return x * x * x * x;
                default: return 1 - (1 - x) * (1 - x); // OutQuad, DOTween's default
            }
        }
    }

    /// <summary>Plays its tweens and callbacks at their places on its own timeline.</summary>
    public class Sequence : Tween
    {
        private class Item
        {
            public float at;
            public Tween tween;
            public Action callback;
            public bool done;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsert;

        internal Sequence() { DOTween.Add(this); }

        private Sequence Insert(float at, Tween tween, Action callback)
        {
            if (tween != null) DOTween.Remove(tween);
            items.Add(new Item { at = at, tween = tween, callback = callback });
            duration = Math.Max(duration, at + (tween != null ? tween.FullDuration : 0));
            return this;
        }

        public Sequence Append(Tween tween)
        {
            lastInsert = duration;
            return Insert(duration, tween, null);
        }

        /// <summary>Starts with the last tween, callback or interval appended.</summary>
        public Sequence Join(Tween tween) { return Insert(lastInsert, tween, null); }

        public Sequence AppendInterval(float interval)
        {
            lastInsert = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(Action callback)
        {
            lastInsert = duration;
            return Insert(duration, null, callback);
        }

        public Sequence InsertCallback(float atPosition, Action callback) { return Insert(atPosition, null, callback); }

        /// <summary>
        /// In this stub, each item's done flag is set on its first play and never cleared, so a
        /// looped or yoyo Sequence plays its tweens and callbacks only once, unlike DOTween, which
        /// replays them every loop. The position also reaches this method without Evaluate, so
        /// SetEase has no effect on a Sequence here, although DOTween eases a Sequence's whole
        /// timeline.
        /// </summary>
        internal override void Apply(float position, int loop)
        {
            foreach (var item in items.OrderBy(i => i.at).ToList()) {
                if (item.done || position < item.at) continue;
                if (item.callback != null) {
                    item.done = true;
                    item.callback();
                } else {
                    item.done = item.tween.Goto(position - item.at);
                    if (item.tween.lost) lost = killed = true;
                }
                if (killed) return;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() { StubEngine.FrameTick += Tick; }

        internal static void Add(Tween tween) { tweens.Add(tween); }

        internal static void Remove(Tween tween) { tweens.Remove(tween); }

        private static void Tick(float deltaTime)
        {
            foreach (var tween in tweens.ToArray()) {
                if (!tween.killed) {
                    tween.elapsed += deltaTime;
                    try {
                        tween.Goto(tween.elapsed);
                    } catch (Exception e) {
                        // As DOTween's safe mode: a failing tween is killed and reported.
                        tween.killed = true;
                        Debug.LogWarning("DOTween: tween killed after an error: " + e);
                    }
                }
                if (tween.killed) tweens.Remove(tween);
            }
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, () => {
                float a = getter();
                return f => setter(a + (endValue - a) * f);
            });
        }

        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            return new Tweener(null, duration, () => {
                int a = getter();
                return f => setter((int) Math.Round(a + (endValue - a) * (double) f));
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>loops -1 repeats forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnUpdate<T>(this T t, Action action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Null-safe, as DOTween's: killing a tween never set does nothing.</summary>
        public static void Kill(this Tween t)
        {
            if (t != null) t.killed = true;
        }
    }
}
