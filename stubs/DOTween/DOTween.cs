// Stand-in for DOTween's DG.Tweening entry points (DOTween, DOVirtual, the Ease/LoopType/RotateMode/UpdateType
// enums, DOGetter/DOSetter) and its update: the running tweens advance each frame by Time.deltaTime (or
// Time.unscaledDeltaTime after SetUpdate(true)), driven by a "[DOTween]" object's Update made on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    /// <summary>
    /// Only some of DOTween's eases are defined here. DOTween also has Unset as its first member,
    /// plus eases such as InQuart, InOutQuart, OutQuint, Flash and the rest of the In/Out/InOut
    /// sets, so the integer values here differ from DOTween's.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        OutQuart,
        InQuint,
        OutExpo, InOutExpo,
        InElastic, OutElastic,
        OutBack,
        InBounce, OutBounce,
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// Only Fast and FastBeyond360 exist here. DOTween also has WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }

    /// <summary>
    /// Only Normal exists here. DOTween also has Late, Fixed and Manual.
    /// </summary>
    public enum UpdateType { Normal }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(null, () => getter(), v => setter(v), endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<int>(null, () => getter(), v => setter(v), endValue, duration,
                (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b));
        }

        public static int KillAll(bool complete = false)
        {
            return TweenManager.KillWhere(t => true, complete);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence().AppendInterval(delay);
            s.onComplete = callback;
            s.independentUpdate = ignoreTimeScale;
            return s;
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> running = new List<Tween>();
        static DOTweenDriver driver;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenDriver>();
            }
            running.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) { running.Remove(tween); }

        // Kills the running (not nested) tweens that match; with `complete` they first jump to their end.
        internal static int KillWhere(Func<Tween, bool> match, bool complete)
        {
            int count = 0;
            foreach (var t in running.ToArray())
            {
                if (!t.active || !match(t)) continue;
                if (complete && t.LoopCount >= 0) t.Goto(t.FullDuration);
                t.DoKill();
                count++;
            }
            return count;
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active) continue;
                if (!ReferenceEquals(t.link, null) && t.link == null) { t.DoKill(); continue; }
                if (!t.playing) continue;
                t.Goto(t.position + (t.independentUpdate ? unscaledDeltaTime : deltaTime));
                if (t.active && t.IsComplete) t.DoKill();
            }
        }
    }

    // The hidden object whose Update moves the tweens.
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        /// <summary>
        /// Only Update advances tweens here. DOTween's own component also advances tweens in
        /// LateUpdate and FixedUpdate.
        /// </summary>
        void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}

// Named in a `using` only.
namespace DG.Tweening.Core.Easing
{
    internal static class NamespaceMarker
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    internal static class NamespaceMarker
    {
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    internal static class NamespaceMarker
    {
    }
}
