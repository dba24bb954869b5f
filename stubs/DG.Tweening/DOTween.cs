// Small working replacement for DOTween (DG.Tweening: DOTween, Tween, Tweener, Sequence, Ease,
// LoopType), written from the scripts' calls. Tweens advance once a frame by scaled time from a
// hidden updater kept across scenes; only the members that the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public enum Ease { Linear, InQuad, OutQuad, InBack, OutBack, OutCubic, InOutSine }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal Sequence parent;
        internal float duration, delay, clock = -1f;
        internal bool finished, killed;
        private int loops = 1;
        private LoopType loopType;
        private bool started;
        private Action onComplete;
        private GameObject link;
        protected Ease ease;

        public Tween SetEase(Ease e) { ease = e; return this; }
        /// <summary>-1 loops without end.</summary>
        public Tween SetLoops(int count, LoopType type = LoopType.Restart) { loops = count; loopType = type; return this; }
        public Tween SetDelay(float seconds) { delay = seconds; return this; }
        /// <summary>Runs once, at the natural end.</summary>
        public Tween OnComplete(Action action) { onComplete = action; return this; }
        /// <summary>The tween is killed when go is destroyed.</summary>
        public Tween SetLink(GameObject go) { link = go; return this; }
        /// <summary>Stops where it is, without completing.</summary>
        public virtual void Kill() => killed = true;

        /// <summary>Delay and loops included.</summary>
        internal float Length => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        /// <summary>Puts the tween at time t since its placing; it takes its start values when t passes the delay.</summary>
        internal void Goto(float t)
        {
            if (killed || finished) return;
            if (link is not null && link.destroyed || target is Object o && o.destroyed) { Kill(); return; }
            if (t < delay) return;
            if (!started) { started = true; Begin(); }
            float local = t - delay;
            if (local >= Length - delay)
            {
                Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : duration);
                finished = true;
                onComplete?.Invoke();
                return;
            }
            int loop = (int)(local / duration);
            float within = local - loop * duration;
            Apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - within : within);
        }

        internal abstract void Begin();
        internal abstract void Apply(float time);
    }

    public sealed class Tweener : Tween
    {
        private readonly Func<Action<float>> begin;
        private Action<float> set;

        /// <summary>begin reads the start value and returns the setter of the eased progress.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            DOTween.Add(this);
        }

        internal override void Begin() => set = begin();
        internal override void Apply(float time) => set(DOTween.Evaluate(ease, duration > 0f ? time / duration : 1f));
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        private float lastStart;

        internal Sequence() => DOTween.Add(this);

        /// <summary>After all that the sequence holds.</summary>
        public Sequence Append(Tween t) => Insert(duration, t);
        /// <summary>At the start of the last tween added.</summary>
        public Sequence Join(Tween t) => Place(lastStart, t);
        public Sequence Insert(float atPosition, Tween t)
        {
            lastStart = atPosition;
            return Place(atPosition, t);
        }
        public Sequence AppendCallback(Action callback) => Place(duration, new Callback(callback));

        public override void Kill()
        {
            base.Kill();
            foreach (var item in items) item.tween.Kill();
        }

        private Sequence Place(float at, Tween t)
        {
            t.parent = this;
            items.Add((at, t));
            duration = Math.Max(duration, at + t.Length);
            return this;
        }

        internal override void Begin() { }

        // Items that start at the same time run in the order they were added.
        internal override void Apply(float time)
        {
            foreach (var (at, tween) in items)
                if (time >= at) tween.Goto(time - at);
        }

        private sealed class Callback : Tween
        {
            private readonly Action action;
            internal Callback(Action action) => this.action = action;
            internal override void Begin() => action();
            internal override void Apply(float time) { }
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>DOKill on target then reaches this tween, a sequence too.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
    }

    public static class DOTween
    {
        private static readonly List<Tween> live = new List<Tween>();
        private static Updater updater;

        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            new Tweener(null, duration, () => { float from = getter(); return e => setter(from + (endValue - from) * e); });

        internal static void Add(Tween t)
        {
            if (updater == null)
            {
                updater = new GameObject("[DOTween]").AddComponent<Updater>();
                Object.DontDestroyOnLoad(updater);
            }
            live.Add(t);
        }

        /// <summary>Every tween on target that stands alone; one inside a sequence goes only with its sequence.</summary>
        internal static void Kill(object target)
        {
            foreach (Tween t in live)
                if (t.parent == null && ReferenceEquals(t.target, target)) t.Kill();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            float u = t - 1f;
            return ease switch
            {
                Ease.InQuad => t * t,
                Ease.OutQuad => t * (2f - t),
                Ease.InBack => t * t * ((s + 1f) * t - s),
                Ease.OutBack => u * u * ((s + 1f) * u + s) + 1f,
                Ease.OutCubic => u * u * u + 1f,
                Ease.InOutSine => (1f - MathF.Cos(MathF.PI * t)) / 2f,
                _ => t
            };
        }

        private sealed class Updater : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tween t in live.ToArray())
                {
                    if (t.parent != null) continue;
                    t.clock = t.clock < 0f ? 0f : t.clock + Time.deltaTime;
                    t.Goto(t.clock);
                }
                live.RemoveAll(t => t.killed || t.finished);
            }
        }
    }
}
