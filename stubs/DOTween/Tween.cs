// Stands in for DOTween's tween types: Tween, Tweener, TweenerCore and Sequence, run on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only four eases exist in this stub; DOTween's Ease enum defines many more.
    /// </summary>
    public enum Ease
    {
        Linear,
        InCirc,
        OutCubic,
        OutQuad
    }

    public enum ShakeRandomnessMode
    {
        Full
    }

    public abstract class Tween : ABSSequentiable
    {
        internal float duration;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled;
        internal TweenCallback onComplete, onPlay;
        internal Sequence sequenceParent;
        internal UnityEngine.Object target;
        internal bool started, completed, killed;
        internal int loop;
        float elapsed;

        internal Tween()
        {
            Engine.AddUpdater(Update);
        }

        bool Update()
        {
            if (killed || sequenceParent != null) return false;
            if (target is object && target == null)
            {
                killed = true;
                return false;
            }
            elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            try
            {
                Goto(elapsed);
            }
            catch
            {
                killed = true;
                throw;
            }
            return !killed;
        }

        /// <summary>Moves to a time since the start (loops included); nested tweens play their loops once each, and an infinite root loop restarts forever.</summary>
        internal void Goto(float total)
        {
            Begin();
            int count = loops < 0 && sequenceParent == null && duration > 0f ? -1 : Math.Max(loops, 1);
            while (!killed && !completed)
            {
                if (total < (loop + 1) * duration)
                {
                    Render(Evaluate((total - loop * duration) / duration));
                    return;
                }
                Render(1f);
                if (killed) return;
                if (count >= 0 && loop + 1 >= count)
                {
                    Complete();
                    return;
                }
                loop++;
                Restart();
            }
        }

        internal void Begin()
        {
            if (started) return;
            started = true;
            Startup();
            onPlay?.Invoke();
        }

        internal void Complete()
        {
            completed = true;
            if (sequenceParent == null) killed = true;
            onComplete?.Invoke();
        }

        internal void Stop(bool complete)
        {
            if (killed || completed) return;
            if (complete)
            {
                Begin();
                Render(1f);
                if (!killed) Complete();
            }
            killed = true;
        }

        internal float FullDuration => duration * Math.Max(loops, 1);

        float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.OutQuad: return t * (2f - t);
                default: return t;
            }
        }

        internal virtual void Startup() { }
        internal virtual void Restart() { }

        /// <summary>Shows the eased point of the current loop, 0 at its start and 1 at its end.</summary>
        internal abstract void Render(float fraction);
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, float end, Tween tween, TweenCallback callback)> items = new List<(float, float, Tween, TweenCallback)>();
        int next;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(Tween tween)
        {
            tween.sequenceParent = this;
            items.Add((duration, duration + tween.FullDuration, tween, null));
            duration += tween.FullDuration;
        }

        internal void Add(TweenCallback callback) => items.Add((duration, duration, null, callback));

        internal override void Restart()
        {
            next = 0;
            foreach (var item in items)
            {
                if (item.tween == null) continue;
                item.tween.loop = 0;
                item.tween.completed = false;
                item.tween.Restart();
            }
        }

        internal override void Render(float fraction)
        {
            float position = fraction >= 1f ? duration : fraction * duration;
            while (next < items.Count && !killed)
            {
                var (at, end, tween, callback) = items[next];
                if (at > position) return;
                if (tween == null)
                {
                    next++;
                    callback?.Invoke();
                    continue;
                }
                if (!tween.killed) tween.Goto(position >= end ? float.PositiveInfinity : position - at);
                if (!tween.killed && !tween.completed) return;
                next++;
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public abstract class ABSSequentiable
    {
    }

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Func<T1> getter;
        readonly Action<T1> setter;
        readonly Func<T1, float, T1> evaluate;
        T1 start;

        /// <summary>evaluate gives the value at an eased fraction from the start value read when the tween starts.</summary>
        internal TweenerCore(UnityEngine.Object target, float duration, Func<T1> getter, Action<T1> setter, Func<T1, float, T1> evaluate)
        {
            this.target = target;
            this.duration = duration;
            this.getter = getter;
            this.setter = setter;
            this.evaluate = evaluate;
        }

        internal override void Startup() => start = getter();

        internal override void Render(float fraction) => setter(evaluate(start, fraction));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct VectorOptions
    {
    }
}
