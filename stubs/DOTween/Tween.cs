// Stand-in for DOTween's DG.Tweening tweens (Tween, Tweener, Sequence): a tween is a position on a timeline
// (delay, then its loops), moved by the player loop's clock; a tweener sets its value along its ease, a sequence
// moves its nested tweens and fires its callbacks as its position passes them. A killed tween does nothing more.
// As in DOTween's safe mode, an error in a callback is logged and the tween goes on; a tween whose target is
// destroyed (or whose getter/setter fails) is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal AnimationCurve easeCurve;
        internal bool isRelative;
        internal bool independentUpdate;
        internal UnityEngine.Object target;
        internal GameObject link;
        internal TweenCallback onComplete, onUpdate;
        internal Sequence parent;
        internal bool active = true, playing = true, started;
        internal float position;          // time since the tween began, delay included
        int currentLoop;
        bool completeFired;

        internal Tween(Ease defaultEase) { ease = defaultEase; }

        internal abstract float Duration { get; }   // one loop, without the delay
        internal abstract void Startup();
        internal abstract void Apply(float loopPosition, int loop);
        internal virtual void OnNewLoop(int loop) { }
        internal virtual void OnKill() { }

        internal int LoopCount { get { return parent != null && loops < 0 ? 1 : loops; } }

        internal float FullDuration
        {
            get { return LoopCount < 0 ? float.PositiveInfinity : delay + Duration * LoopCount; }
        }

        internal bool IsComplete { get { return LoopCount >= 0 && position >= FullDuration; } }

        internal float Eased(float fraction)
        {
            if (easeCurve != null)
                return easeCurve.length > 0 ? easeCurve.Evaluate(fraction) : fraction;
            return EaseEquations.Evaluate(ease, fraction);
        }

        // Moves the tween to a time (delay included): loops passed on the way are finished in order, the
        // value or the nested tweens are set, then onUpdate and, on reaching the end, onComplete fire.
        internal void Goto(float time)
        {
            if (!active) return;
            position = time;
            float t = time - delay;
            if (t < 0)
            {
                if (!started) return;
                t = 0;
            }
            if (!started)
            {
                started = true;
                Startup();
                if (!active) return;
            }

            float d = Duration;
            int n = LoopCount;
            bool complete = n >= 0 && t >= d * n;
            int loop;
            float local;
            if (complete) { loop = Math.Max(n - 1, 0); local = d; }
            else if (d <= 0) { loop = 0; local = 0; }
            else { loop = (int)Math.Floor(t / d); local = t - loop * d; }

            while (currentLoop < loop)
            {
                ApplyLoop(currentLoop, d);
                if (!active) return;
                currentLoop++;
                OnNewLoop(currentLoop);
                if (!active) return;
            }
            if (currentLoop > loop) currentLoop = loop;

            ApplyLoop(loop, local);
            if (!active) return;
            Fire(onUpdate);
            if (!active) return;

            if (complete && !completeFired)
            {
                completeFired = true;
                Fire(onComplete);
            }
            else if (!complete) completeFired = false;
        }

        // DOTween's safe mode: an error inside a callback is logged and the tween goes on.
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e); }
        }

        void ApplyLoop(int loop, float local)
        {
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(backwards ? Duration - local : local, loop);
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            playing = false;
            OnKill();
            TweenManager.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(Ease.OutQuad) { }
    }

    // A tweener of one value of type T: reads the start through the getter when it begins, then writes
    // start + (end - start) * ease through the setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;     // a + (b - a) * t, unclamped
        readonly Func<T, T, T> add;             // for relative ends and incremental loops
        readonly Func<T, T, T> adjustEnd;       // (start, end) -> end, e.g. the shortest way round
        readonly T endValue;
        readonly float duration;
        T start, end;

        internal ValueTweener(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> adjustEnd = null)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
            this.add = add;
            this.adjustEnd = adjustEnd;
        }

        internal override float Duration { get { return duration; } }

        bool TargetGone { get { return !ReferenceEquals(target, null) && target == null; } }

        internal override void Startup()
        {
            if (TargetGone) { DoKill(); return; }
            try { start = getter(); }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target failed, the tween is killed: " + e.Message);
                DoKill();
                return;
            }
            end = isRelative ? add(start, endValue) : endValue;
            if (adjustEnd != null) end = adjustEnd(start, end);
        }

        internal override void Apply(float loopPosition, int loop)
        {
            if (TargetGone) { DoKill(); return; }      // DOTween's safe mode: a tween on a destroyed target dies
            float fraction = duration > 0 ? loopPosition / duration : 1f;
            T from = start, to = end;
            if (loopType == LoopType.Incremental && loop > 0)
            {
                from = lerp(start, end, loop);         // start + (end - start) * loop
                to = lerp(start, end, loop + 1);
            }
            try { setter(lerp(from, to, Eased(fraction))); }
            catch (Exception e)                        // safe mode again: a tween whose target fails dies
            {
                Debug.LogWarning("DOTween: a tween's target failed, the tween is killed: " + e.Message);
                DoKill();
            }
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public int order;
        }

        readonly List<Item> items = new List<Item>();
        Item[] ordered;
        float duration;
        float lastTweenStart;
        float rendered = -1f;     // the position within the current loop last rendered; -1 before the start

        internal Sequence() : base(Ease.Linear) { }

        internal override float Duration { get { return duration; } }

        public Sequence Append(Tween t)
        {
            return Add(t, duration, true);
        }

        public Sequence Join(Tween t)
        {
            return Add(t, lastTweenStart, false);
        }

        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            items.Add(new Item { start = duration, callback = callback, order = items.Count });
            return this;
        }

        // Instance form as well as the extension, for callers without `using DG.Tweening`.
        public Sequence OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        Sequence Add(Tween t, float at, bool append)
        {
            if (t == null || !t.active || t.parent != null) return this;
            t.parent = this;
            TweenManager.Remove(t);
            items.Add(new Item { start = at, tween = t, order = items.Count });
            lastTweenStart = at;
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal override void Startup()
        {
            ordered = items.OrderBy(i => i.start).ThenBy(i => i.order).ToArray();
        }

        internal override void Apply(float loopPosition, int loop)
        {
            float p = loopPosition;
            if (ease != Ease.Linear || easeCurve != null)
                p = duration > 0 ? duration * Eased(loopPosition / duration) : loopPosition;
            float from = rendered;
            rendered = p;
            if (p >= from)
            {
                foreach (var item in ordered)
                {
                    if (item.callback != null)
                    {
                        if (from < item.start && item.start <= p) Fire(item.callback);
                    }
                    else MoveChild(item, p);
                    if (!active) return;
                }
            }
            else
            {
                for (int i = ordered.Length - 1; i >= 0; i--)
                {
                    var item = ordered[i];
                    if (item.callback != null)
                    {
                        if (p < item.start && item.start <= from) Fire(item.callback);
                    }
                    else MoveChild(item, p);
                    if (!active) return;
                }
            }
        }

        static void MoveChild(Item item, float p)
        {
            Tween t = item.tween;
            if (!t.active) return;
            float local = p - item.start;
            if (local < 0 && !t.started) return;
            local = Math.Max(0f, Math.Min(local, t.FullDuration));
            if (t.started && local == t.position) return;
            t.Goto(local);
        }

        // A new Restart or Incremental loop winds the nested tweens back to their starts, last first.
        internal override void OnNewLoop(int loop)
        {
            if (loopType == LoopType.Yoyo) return;
            for (int i = ordered.Length - 1; i >= 0; i--)
            {
                Tween t = ordered[i].tween;
                if (t != null && t.active && t.started) t.Goto(0f);
                if (!active) return;
            }
            rendered = -1f;
        }

        internal override void OnKill()
        {
            foreach (var item in items)
                if (item.tween != null) item.tween.DoKill();
        }
    }
}
